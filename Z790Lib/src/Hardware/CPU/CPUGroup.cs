using System.Collections.Generic;
using System.Linq;
using ELeetX.Core.Enums;
using MyNetLibrary;

namespace Z790Lib.Hardware.CPU
{
    /// <summary>
    /// The threads of the first processor grouped by core: P cores first, then E cores (CPUID leaf
    /// 0x1A names each thread's core type), each in core order. CodeName is the Intel family the
    /// signature of the first thread names, else Unknown.
    /// </summary>
    public class CPUGroup
    {
        private const uint AtomCoreType = 0x20;

        public CpuEnum CodeName { get; }
        public CPUID[][] CPUIDs { get; }

        public CPUGroup()
        {
            var threads = new List<CPUID>();
            for (int i = 0; i < 64; i++)
            {
                var cpuid = CPUID.Get(0, i);
                if (cpuid != null && cpuid.ProcessorId == 0)
                    threads.Add(cpuid);
            }

            // A thread's core type is bits 31:24 of leaf 0x1A EAX: 0x40 P core, 0x20 E core.
            CPUIDs = threads.GroupBy(t => t.CoreId)
                .OrderBy(core => isAtom(core.First()) ? 1 : 0).ThenBy(core => core.Key)
                .Select(core => core.ToArray()).ToArray();
            CodeName = threads.Count > 0 ? getCodeName(threads[0]) : CpuEnum.Unknown;
        }

        internal static bool isAtom(CPUID cpuid)
        {
            return cpuid.Data.GetLength(0) > 0x1A && (cpuid.Data[0x1A, 0] >> 24) == AtomCoreType;
        }

        private static CpuEnum getCodeName(CPUID cpuid)
        {
            if (cpuid.Vendor != Vendor.Intel || cpuid.ExtFamily != 0x6)
                return CpuEnum.Unknown;
            switch (cpuid.ExtModel)
            {
                case 0xA7:
                    return CpuEnum.RocketLake;
                case 0x97:
                case 0x9A:
                    return CpuEnum.AlderLake;
                case 0xB7:
                case 0xBA:
                case 0xBF:
                    return CpuEnum.RaptorLake;
                case 0xC5:
                case 0xC6:
                    return CpuEnum.ArrowLake;
            }
            return CpuEnum.Unknown;
        }
    }
}
