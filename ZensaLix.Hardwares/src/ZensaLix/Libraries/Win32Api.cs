/*
 * Thin wrappers over the user32 MapVirtualKeyA call that convert between scan codes and
 * virtual-key codes. Map type 3 turns a scan code into a virtual key and tells left and right keys
 * apart, while map type 0 goes the other way.
 */
namespace ZensaLix.Libraries
{
    using System;
    using System.Runtime.InteropServices;

    public static class Win32Api
    {
        [DllImport("user32.dll", SetLastError = false)]
        internal static extern byte MapVirtualKeyA(UInt32 code, UInt32 mapType);

        public static Byte VisualKeyFromScanKeyStatic(UInt32 scanKey)
        {
            return MapVirtualKeyA(scanKey, 3);
        }

        public static UInt32 ScanKeyFromVisualKeyStatic(Byte visualKey)
        {
            return MapVirtualKeyA(visualKey, 0);
        }

        /// <summary>
        /// Plainly forwards to the Static version.
        /// </summary>
        public static Byte VisualKeyFromScanKey(UInt32 scanKey)
        {
            return VisualKeyFromScanKeyStatic(scanKey);
        }

        public static UInt32 ScanKeyFromVisualKey(Byte visualKey)
        {
            return ScanKeyFromVisualKeyStatic(visualKey);
        }
    }
}
