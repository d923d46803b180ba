using MyNetLibrary;
using MyNetLibrary.WinRing0;
using System.Collections.Generic;
using Z590Lib.Hardware;
using Z590Lib.Hardware.CPU;

namespace W999Lib.Hardware.CPU
{
    /// <summary>
    /// A processor as the CPU group finds it: its threads grouped by core, its name and the values
    /// every Intel processor reports (TDP, time stamp counter). The supported processors derive
    /// from it; any other stays a GenericCPU, which the board does not support.
    /// </summary>
    public class GenericCPU : IHardware
    {
        protected readonly CPUID[][] cpuid;
        protected readonly int coreCount;
        protected readonly ISettings settings;
        private readonly List<Sensor> _activeSensors = new List<Sensor>();

        public GenericCPU(int processorIndex, CPUID[][] cpuid, ISettings settings)
        {
            this.cpuid = cpuid;
            this.settings = settings;
            coreCount = cpuid.Length;
            Name = cpuid[0][0].Name;

            // CPUID.1:EDX bit 4.
            HasTimeStampCounter = (cpuid[0][0].Data[1, 3] & 0x10) != 0;
            // The counter runs at the maximum non-turbo ratio (MSR_PLATFORM_INFO bits 15:8) times
            // the 100 MHz bus clock.
            if (Ring0.Rdmsr(0xCE, out uint eax, out _))
                TimeStampCounterFrequency = ((eax >> 8) & 0xFF) * 100.0;

            // The power unit is 1/2^n W (MSR_RAPL_POWER_UNIT bits 3:0); the package's thermal
            // spec power is bits 14:0 of MSR_PKG_POWER_INFO. It stays 0 when either read fails.
            if (Ring0.Rdmsr(0x606, out eax, out _))
            {
                int powerUnit = (int)(eax & 0xF);
                if (Ring0.Rdmsr(0x614, out eax, out _))
                    MaxTDP = (int)(eax & 0x7FFF) >> powerUnit;
            }
        }

        public static MicroArchitecture GetSupportMicroarchitecture(CPUID cpuid)
        {
            return CPUGroup.GetSupportMicroarchitecture(cpuid);
        }

        public MicroArchitecture SupportMicroArchitecture { get; protected set; }

        public int MaxTDP { get; private set; }

        protected bool HasTimeStampCounter { get; private set; }

        /// <summary>
        /// In MHz; 0 when it cannot be read.
        /// </summary>
        protected double TimeStampCounterFrequency { get; private set; }

        /// <summary>
        /// "CPU Core #1" for the first of several cores.
        /// </summary>
        protected string CoreString(int i)
        {
            return coreCount == 1 ? "CPU Core" : "CPU Core #" + (i + 1);
        }

        protected void ActivateSensor(Sensor sensor)
        {
            if (!_activeSensors.Contains(sensor))
                _activeSensors.Add(sensor);
        }

        #region IHardware
        public string Name { get; private set; }

        public HardwareType HardwareType => HardwareType.CPU;

        public IHardware[] SubHardware => new IHardware[0];

        public virtual void Update()
        {
        }

        public void Close()
        {
        }
        #endregion
    }
}
