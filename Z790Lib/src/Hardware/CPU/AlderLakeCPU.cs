/*
 * Alder Lake hybrid CPU model, handing its CPUID table and enum value to CpuHybridBase.
 */
using ELeetX.Core.Enums;
using MyNetLibrary;
using MyNetLibrary.WinRing0;

namespace Z790Lib.Hardware.CPU
{
    public class AlderLakeCPU : CpuHybridBase
    {
        public AlderLakeCPU(CPUID[][] cpuids) : base(CpuEnum.AlderLake, cpuids)
        {
        }
    }

}
