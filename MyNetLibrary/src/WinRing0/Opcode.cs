namespace MyNetLibrary.WinRing0 {
    /// <summary>
    /// The CPU code (RDTSC, CPUID) that the open backend runs from executable memory. Close
    /// releases it with the backend, when the program ends.
    /// </summary>
    public static class Opcode {
        public static void Close() {
            Ring0.Close();
        }
    }
}
