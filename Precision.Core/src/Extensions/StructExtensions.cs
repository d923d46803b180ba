using System;
using System.Runtime.InteropServices;

namespace Precision.Core.Extensions;

/// <summary>
/// Moves a [StructLayout] class or struct to and from its marshalled bytes, as a device page
/// holds them; arrays inside must be allocated to their SizeConst before Serialize.
/// </summary>
public static class StructExtensions
{
    public static byte[] Serialize<T>(this T obj)
    {
        int size = Marshal.SizeOf(obj);
        byte[] bytes = new byte[size];
        IntPtr ptr = Marshal.AllocHGlobal(size);
        try
        {
            Marshal.StructureToPtr(obj, ptr, false);
            Marshal.Copy(ptr, bytes, 0, size);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
        return bytes;
    }

    public static T Deserialize<T>(this byte[] bytes)
    {
        IntPtr ptr = Marshal.AllocHGlobal(bytes.Length);
        try
        {
            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            return Marshal.PtrToStructure<T>(ptr);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
    }
}
