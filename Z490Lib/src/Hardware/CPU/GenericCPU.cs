using MyNetLibrary;
using MyNetLibrary.WinRing0;
using Z590Lib.Hardware;
using CPUGroup = Z590Lib.Hardware.CPU.CPUGroup;

namespace Z490Lib.Hardware
{
    /// <summary>
    /// The settings store the Computer hands to its hardware; the CPUs only pass it on.
    /// </summary>
    public interface ISettings
    {
    }
}

namespace Z490Lib.Hardware.CPU
{
    /// <summary>
    /// Commands of the overclocking mailbox (MSR 0x150), by the numbers the other CPU classes use.
    /// </summary>
    public enum Mailbox : byte
    {
        CMD80 = 0x01,
        DefaultRatio = 0x02,
        EBLCK_F_OUT = 0x05,
        RATIO_RW = 0x10,
        RATIO_WRITE_RAW = 0x11,
        OFFSET_DISABLE = 0x18,
        OFFSET_DISABLE_RAW = 0x19,
    }

    public enum MSR_PROCESSOR : uint
    {
        MSR_PLATFORM_INFO = 0xCE,
        IA32_PERF_STATUS = 0x198,
        IA32_THERM_STATUS = 0x19C,
        IA32_TEMPERATURE_TARGET = 0x1A2,
        MSR_TURBO_RATIO_LIMIT = 0x1AD,
        MSR_TURBO_RATIO_LIMIT1 = 0x1AE,
        MSR_RING_RATIO_LIMIT = 0x620,
    }

    /// <summary>
    /// One processor as the Computer finds it: its threads grouped by core (cpuid[core][thread]).
    /// CPUCreate builds the supported model from it; the IntelCPU_* classes derive from it.
    /// </summary>
    public class GenericCPU : IHardware
    {
        public enum MicroArchitecture
        {
            None,
            CoffeeLake,
            CometLake,
            RocketLake,
        }

        protected internal readonly int processorIndex;
        protected internal readonly CPUID[][] cpuid;
        protected internal readonly ISettings settings;
        protected readonly int coreCount;

        public GenericCPU(int processorIndex, CPUID[][] cpuid, ISettings settings)
        {
            this.processorIndex = processorIndex;
            this.cpuid = cpuid;
            this.settings = settings;
            coreCount = cpuid.Length;

            // The time stamp counter runs at the base ratio (MSR_PLATFORM_INFO bits 8-15) of the
            // 100 MHz reference clock.
            if (Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_PLATFORM_INFO, out uint eax, out _))
                TimeStampCounterFrequency = ((eax >> 8) & 0xFF) * 100f;

            // The package power (MSR 0x614 bits 0-14) in the unit of MSR 0x606 bits 0-3, 1/2^n W:
            // 1000 with n = 3 gives 125.
            if (Ring0.Rdmsr(0x606, out eax, out _))
            {
                int unit = (int)(eax & 0xF);
                if (Ring0.Rdmsr(0x614, out eax, out _))
                    MaxTDP = (int)(eax & 0x7FFF) >> unit;
            }
        }

        /// <summary>
        /// Comet Lake and Rocket Lake as CPUGroup tells them, and Coffee Lake (family 6, model 0x9E).
        /// </summary>
        public static MicroArchitecture GetSupportMicroarchitecture(CPUID cpuid)
        {
            switch (CPUGroup.GetSupportMicroarchitecture(cpuid))
            {
                case Z590Lib.Hardware.CPU.MicroArchitecture.CometLake:
                    return MicroArchitecture.CometLake;
                case Z590Lib.Hardware.CPU.MicroArchitecture.RocketLake:
                    return MicroArchitecture.RocketLake;
            }
            if (cpuid.Vendor == Vendor.Intel && cpuid.ExtFamily == 0x6 && cpuid.ExtModel == 0x9E)
                return MicroArchitecture.CoffeeLake;
            return MicroArchitecture.None;
        }

        public MicroArchitecture SupportMicroArchitecture { get; protected set; }

        /// <summary>
        /// In watts; 0 when the power MSRs cannot be read.
        /// </summary>
        public int MaxTDP { get; private set; }

        /// <summary>
        /// In MHz; 0 when MSR_PLATFORM_INFO cannot be read.
        /// </summary>
        protected float TimeStampCounterFrequency { get; private set; }

        public string Name => cpuid[0][0].Name;
        public HardwareType HardwareType => HardwareType.CPU;
        public IHardware[] SubHardware => new IHardware[0];

        public virtual void Update()
        {
        }

        public void Close()
        {
        }
    }
}
