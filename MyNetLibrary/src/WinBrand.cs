using System;
using System.Runtime.InteropServices;

namespace MyNetLibrary {
    /// <summary>
    /// Windows branding strings (winbrand.dll), e.g. "%WINDOWS_LONG%" gives the edition's full name.
    /// </summary>
    public static class WinBrand {
        public static string BrandingFormatString(string format) {
            // The returned buffer is read and left alone: winbrand documents no way to free it.
            return Marshal.PtrToStringUni(NativeMethods.BrandingFormatString(format)) ?? string.Empty;
        }

        private static class NativeMethods {
            [DllImport("winbrand.dll", CharSet = CharSet.Unicode)]
            public static extern IntPtr BrandingFormatString(string format);
        }
    }
}
