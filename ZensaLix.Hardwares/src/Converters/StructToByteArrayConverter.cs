using System;
using System.Runtime.InteropServices;

namespace ZensaLix.Converters
{
    /// <summary>
    /// Turns a sequential-layout struct or class into the bytes it marshals to, and back.
    /// </summary>
    public static class StructToByteArrayConverter
    {
        public static byte[] Serialize(object obj)
        {
            int size = Marshal.SizeOf(obj);
            byte[] bytes = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, ptr, size);
                Marshal.StructureToPtr(obj, ptr, false);
                Marshal.Copy(ptr, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return bytes;
        }

        /// <summary>
        /// Bytes beyond the size of T are ignored; missing bytes read as 0.
        /// </summary>
        public static T Deserialize<T>(byte[] bytes)
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] buffer = new byte[size];
            Array.Copy(bytes, buffer, Math.Min(size, bytes.Length));
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(buffer, 0, ptr, size);
                return (T)Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
