namespace MyNetLibrary.WinRing0 {
    /// <summary>
    /// What the driver code asks of the system it runs on (the driver file to use depends on it).
    /// </summary>
    internal static class OperatingSystem {
        public static bool Is64BitOperatingSystem() {
            return System.Environment.Is64BitOperatingSystem;
        }
    }
}
