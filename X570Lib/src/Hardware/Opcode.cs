using MyNetLibrary;
using MyNetLibrary.WinRing0;

namespace X570Lib.Hardware
{
    /// <summary>
    /// The processor instructions the board's code runs itself: RDTSC on the calling thread's
    /// processor, CPUID on the first processor.
    /// </summary>
    public static class Opcode
    {
        public static ulong Rdtsc()
        {
            return Ring0.Rdtsc();
        }

        public static class Cpuid
        {
            public static bool Invoke(uint leaf, uint subleaf, out uint eax, out uint ebx, out uint ecx, out uint edx)
            {
                return Ring0.CpuidTx(leaf, subleaf, out eax, out ebx, out ecx, out edx, GroupAffinity.Single(0, 0).Mask);
            }
        }
    }
}
