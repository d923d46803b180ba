using Z590Lib.Hardware;

namespace Z490Lib.Hardware.CPU
{
    internal static class CPUCreate
    {
        /// <summary>
        /// Builds the model of a processor the Computer found, by its microarchitecture; null for
        /// any other, which marks the product unsupported.
        /// </summary>
        public static ISupportCPU CreateCPU(IHardware hardware)
        {
            var cpu = hardware as GenericCPU;
            if (cpu == null)
                return null;
            switch (GenericCPU.GetSupportMicroarchitecture(cpu.cpuid[0][0]))
            {
                case GenericCPU.MicroArchitecture.CoffeeLake:
                    return new IntelCPU_CoffeeLake(cpu.processorIndex, cpu.cpuid, cpu.settings);
                case GenericCPU.MicroArchitecture.CometLake:
                    return new IntelCPU_CometLake(cpu.processorIndex, cpu.cpuid, cpu.settings);
                case GenericCPU.MicroArchitecture.RocketLake:
                    return new IntelCPU_RocketLake(cpu.processorIndex, cpu.cpuid, cpu.settings);
            }
            return null;
        }
    }
}
