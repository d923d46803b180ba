using System;
using System.Collections.Generic;
using System.Linq;
using ELeetX.Core.Enums;
using ELeetX.Core.Structs;
using MyNetLibrary;
using MyNetLibrary.WinRing0;
using Z590Lib.Hardware.CPU;
using Z790Lib.Interfaces;
using Z790Lib.Models;
using Z790Lib.Models.OverClock;

namespace Z790Lib.Hardware.CPU
{
    /// <summary>
    /// A hybrid Intel processor: CPUIDs holds its P cores first, then its E cores, each core's
    /// threads in a row. Package ratios are turbo ratio limits, for P cores in MSR 0x1AD/0x1AE and
    /// for E cores in 0x650/0x651: byte i of the first register is a ratio, byte i of the second
    /// the 1-based number of the last core at that ratio, so 52,52,50,50 is 52,50 / 2,4. A core's
    /// own ratio limit goes through the overclocking mailbox (0x1C read, 0x1D write) on each of
    /// its threads; 0 means none, and the package limit applies. The ring ratio is bits 6:0 of
    /// MSR 0x620 and mailbox domain 2.
    /// </summary>
    public class CpuHybridBase : ICpuHybridControl, IPerCoreControl
    {
        private const uint PLATFORM_INFO = 0xCE;
        private const uint TURBO_RATIO_LIMIT = 0x1AD;
        private const uint TURBO_RATIO_LIMIT_CORES = 0x1AE;
        private const uint ATOM_RATIO_LIMIT = 0x650;
        private const uint ATOM_RATIO_LIMIT_CORES = 0x651;
        private const uint RING_RATIO_LIMIT = 0x620;

        private const string CORE_RATIOS = "CoreRatios";
        private const string ATOM_RATIOS = "AtomRatios";
        private const string PER_CORE_RATIOS = "PerCoreRatios";
        private const string PER_ATOM_RATIOS = "PerAtomRatios";
        private const string RING_RATIO = "RingRatio";

        private static readonly Dictionary<uint, string> _revisions = new Dictionary<uint, string>
        {
            { 0x90672, "C0" }, { 0x90675, "H0" },                    // Alder Lake
            { 0xB0671, "B0" }, { 0xB06F2, "C0" }, { 0xB06F5, "H0" }, // Raptor Lake
            { 0xC0652, "B0" }, { 0xC0662, "B0" },                    // Arrow Lake
        };

        // Name, register (0 leaf 1 ECX, 1 leaf 1 EDX, 2 leaf 0x80000001 EDX, 3 leaf 7 EBX), bit.
        private static readonly (string name, int register, int bit)[] _instructions =
        {
            ("MMX", 1, 23), ("SSE", 1, 25), ("SSE2", 1, 26), ("SSE3", 0, 0), ("SSSE3", 0, 9),
            ("SSE4.1", 0, 19), ("SSE4.2", 0, 20), ("EM64T", 2, 29), ("VT-x", 0, 5), ("AES", 0, 25),
            ("AVX", 0, 28), ("AVX2", 3, 5), ("FMA3", 0, 12), ("SHA", 3, 29),
        };

        private readonly SMBIOS _smbios = SMBIOS.Instance;
        private ProfileSetting.ProfileType _profileType;
        private IPerCoreVoltages _perCoreVoltages;

        public CpuHybridBase(CpuEnum codeName, CPUID[][] cpuids)
        {
            CodeName = codeName;
            CPUIDs = cpuids;
            CoreCount = cpuids.Count(core => !CPUGroup.isAtom(core[0]));
            AtomCount = cpuids.Length - CoreCount;
            ThreadCount = cpuids.Sum(core => core.Length);
            // Any other processor is not started: IsInitialized stays false.
            if (codeName == CpuEnum.Unknown || CoreCount == 0)
                return;

            initialInformation();
            initialRatios();
            CoreMonitors = new CoreHybridMonitors(cpuids, CoreCount, AtomCount);
            IsInitialized = true;
        }

        public bool IsInitialized { get; }
        public CpuEnum CodeName { get; }
        public CPUID[][] CPUIDs { get; }
        public int CoreCount { get; }
        public int AtomCount { get; }
        public int ThreadCount { get; }
        public ICoreHybridMonitors CoreMonitors { get; }
        public int ApplyMode { get; set; }

        #region Information
        public string CpuSpec { get; private set; }
        public int MaxTDP { get; private set; }
        public int TjMax { get; private set; }
        public int Technology { get; private set; }
        public string Revision { get; private set; }
        public string Package { get; private set; }
        public string Instructions { get; private set; }
        public string L1Data { get; private set; }
        public string L1Inst { get; private set; }
        public string Level2 { get; private set; }
        public string Level3 { get; private set; }
        public bool IsNonKCpu { get; private set; }

        private void initialInformation()
        {
            CPUID first = CPUIDs[0][0];
            CpuSpec = first.BrandString;
            Package = _smbios.Processor.Package;
            Technology = CodeName == CpuEnum.ArrowLake ? 3 : CodeName == CpuEnum.RocketLake ? 14 : 10;
            Revision = _revisions.TryGetValue(first.Data[1, 0], out string revision) ? revision : "";
            Instructions = getInstructions(first);
            // TjMax is bits 23:16 of IA32_TEMPERATURE_TARGET, or 100 when it cannot be read.
            TjMax = Ring0.Rdmsr(0x1A2, out uint eax, out _) ? (int)((eax >> 16) & 0xFF) : 100;
            MaxTDP = getMaxTDP();
            L1Data = getCache(1, 1);
            L1Inst = getCache(1, 2);
            Level2 = getCache(2, 3);
            Level3 = getCache(3, 3);
            // Bit 8 of mailbox 0x01 tells that the processor can be overclocked (a K processor).
            IsNonKCpu = !(Ring0.getOverclockingMailbox(0x01, 0, 0, out uint oc) && (oc & 0x100) != 0);
        }

        private static string getInstructions(CPUID cpuid)
        {
            uint[] registers =
            {
                cpuid.Data[1, 2], cpuid.Data[1, 3],
                cpuid.ExtData.GetLength(0) > 1 ? cpuid.ExtData[1, 3] : 0,
                cpuid.Data.GetLength(0) > 7 ? cpuid.Data[7, 1] : 0,
            };
            return string.Join(", ", _instructions.Where(i => ((registers[i.register] >> i.bit) & 1) != 0).Select(i => i.name));
        }

        /// <summary>
        /// Power = raw &gt;&gt; k, raw the low 15 bits of PACKAGE_POWER_INFO (0x614), k the low four
        /// bits of the power unit (0x606): 1000 with k = 3 gives 125. 0 when either read fails.
        /// </summary>
        private static int getMaxTDP()
        {
            if (Ring0.Rdmsr(0x606, out uint unit, out _) && Ring0.Rdmsr(0x614, out uint power, out _))
                return (int)(power & 0x7FFF) >> (int)(unit & 0xF);
            return 0;
        }

        /// <summary>
        /// One cache (CPUID leaf 4: type 1 data, 2 instruction, 3 unified) per core type, as its
        /// count and size, e.g. "8 x 1.25 MB + 2 x 2 MB" for the L2 of 8 P cores and 8 E cores in
        /// clusters of four; the L3, shared by all cores, once.
        /// </summary>
        private string getCache(uint level, uint type)
        {
            var parts = new List<string>();
            foreach (var cores in new[] { CPUIDs.Take(CoreCount).ToArray(), CPUIDs.Skip(CoreCount).ToArray() })
            {
                if (cores.Length == 0)
                    continue;
                ulong mask = 1ul << cores[0][0].Thread;
                for (uint sub = 0; Ring0.CpuidTx(4, sub, out uint eax, out uint ebx, out uint ecx, out _, mask) && (eax & 0x1F) != 0; sub++)
                {
                    if (((eax >> 5) & 0x7) != level || (eax & 0x1F) != type)
                        continue;
                    // Ways x partitions x line size x sets, each stored minus one.
                    uint size = (((ebx >> 22) & 0x3FF) + 1) * (((ebx >> 12) & 0x3FF) + 1) * ((ebx & 0xFFF) + 1) * (ecx + 1);
                    int sharing = (int)((eax >> 14) & 0xFFF) + 1;
                    string text = CpuUtility.ShowSize(size / 1024);
                    parts.Add(level == 3 ? text : Math.Max(1, cores.Sum(c => c.Length) / sharing) + " x " + text);
                }
                if (level == 3)
                    break;
            }
            return string.Join(" + ", parts);
        }
        #endregion

        #region Package ratios
        public Range CoreRatioRange { get; private set; }
        public Range AtomRatioRange { get; private set; }
        public Range RingRatioRange { get; private set; }
        public int[] DefaultCoreRatios { get; private set; }
        public int[] DefaultAtomRatios { get; private set; }

        /// <summary>
        /// The limits come from SMBIOS (Core0Ratio, RingMesh), else 8 to 83; the ring's default
        /// from SMBIOS too, else the last P core's default ratio.
        /// </summary>
        private void initialRatios()
        {
            DefaultCoreRatios = getDefaultRatios(0, CoreCount);
            DefaultAtomRatios = getDefaultRatios(1, AtomCount);
            var infos = _smbios.SystemInfos;
            int lastDefault = DefaultCoreRatios[CoreCount - 1];
            CoreRatioRange = infos.TryGetValue(SMBIOS.SystemInfoMode.Core0Ratio, out var core)
                ? new Range(core.Min, core.Max, 1, DefaultCoreRatios[0]) : new Range(8, 83, 1, DefaultCoreRatios[0]);
            AtomRatioRange = new Range(8, 83, 1, AtomCount > 0 ? DefaultAtomRatios[0] : 0);
            RingRatioRange = infos.TryGetValue(SMBIOS.SystemInfoMode.RingMesh, out var ring)
                ? new Range(ring.Min, ring.Max, 1, ring.Default != 0 ? ring.Default : lastDefault) : new Range(8, 83, 1, lastDefault);
        }

        /// <summary>
        /// Mailbox 0x02 gives four default ratios a reply, low byte first: parameter 1 the group of
        /// four, parameter 2 the core type (0 P cores, 1 E cores).
        /// </summary>
        private static int[] getDefaultRatios(byte coreType, int count)
        {
            var ratios = new int[count];
            uint value = 0;
            for (int i = 0; i < count; i++)
            {
                if (i % 4 == 0 && !Ring0.getOverclockingMailbox(0x02, (byte)(i / 4), coreType, out value))
                    value = 0;
                ratios[i] = (int)(value >> (i % 4 * 8)) & 0xFF;
            }
            return ratios;
        }

        /// <summary>
        /// Cores past the last group run at its ratio; all 0 when the registers cannot be read.
        /// </summary>
        private static int[] getRatioLimits(uint valueMsr, uint indexMsr, int count)
        {
            var ratios = new int[count];
            if (!Ring0.Rdmsr(valueMsr, out uint lo, out uint hi) || !Ring0.Rdmsr(indexMsr, out uint indexLo, out uint indexHi))
                return ratios;
            ulong value = (ulong)hi << 32 | lo, index = (ulong)indexHi << 32 | indexLo;
            int core = 0;
            for (int i = 0; i < 8 && core < count; i++)
            {
                int ratio = (int)(value >> (i * 8)) & 0xFF;
                if (ratio == 0)
                    break;
                for (int end = Math.Min((int)(index >> (i * 8)) & 0xFF, count); core < end; core++)
                    ratios[core] = ratio;
            }
            for (; core > 0 && core < count; core++)
                ratios[core] = ratios[core - 1];
            return ratios;
        }

        /// <summary>
        /// Refused when a ratio lies outside range, rises from one core to the next, or the ratios
        /// make more than eight groups.
        /// </summary>
        private static bool setRatioLimits(uint valueMsr, uint indexMsr, int[] ratios, Range range)
        {
            if (ratios.Length == 0 || ratios.Any(r => r < range.Min || r > range.Max))
                return false;
            ulong value = 0, index = 0;
            int group = 0;
            for (int i = 0; i < ratios.Length; i++)
            {
                if (i > 0 && ratios[i] > ratios[i - 1])
                    return false;
                if (i + 1 < ratios.Length && ratios[i + 1] == ratios[i])
                    continue;
                if (group == 8)
                    return false;
                value |= (ulong)ratios[i] << (group * 8);
                index |= (ulong)(i + 1) << (group * 8);
                group++;
            }
            return Ring0.Wrmsr(valueMsr, (uint)value, (uint)(value >> 32))
                && Ring0.Wrmsr(indexMsr, (uint)index, (uint)(index >> 32));
        }

        /// <summary>
        /// Ratio limits can be written only on a K processor whose MSR_PLATFORM_INFO bit 28 is set.
        /// </summary>
        private bool isRatioProgrammable()
        {
            return !IsNonKCpu && Ring0.Rdmsr(PLATFORM_INFO, out uint eax, out _) && (eax & (1 << 28)) != 0;
        }

        public int[] GetCoreRatios() => getRatioLimits(TURBO_RATIO_LIMIT, TURBO_RATIO_LIMIT_CORES, CoreCount);

        public int[] GetAtomRatios() => getRatioLimits(ATOM_RATIO_LIMIT, ATOM_RATIO_LIMIT_CORES, AtomCount);

        /// <summary>
        /// Package mode: the P cores' own limits are cleared; the first ratio also goes to the P
        /// threads' target (race to halt) and to the core domain of the mailbox.
        /// </summary>
        public bool SetCoreRatios(int[] ratios)
        {
            return isRatioProgrammable()
                && setRatioLimits(TURBO_RATIO_LIMIT, TURBO_RATIO_LIMIT_CORES, ratios, CoreRatioRange)
                && setPerCoreRatios(0, new int[CoreCount])
                && CpuUtility.SetRaceToHalt(ratios[0], CPUIDs.Take(CoreCount).ToArray())
                && CpuUtility.SetRatioMailbox(0, ratios[0]);
        }

        /// <summary>
        /// Package mode for the E cores: their own limits are cleared.
        /// </summary>
        public bool SetAtomRatios(int[] ratios)
        {
            return isRatioProgrammable()
                && setRatioLimits(ATOM_RATIO_LIMIT, ATOM_RATIO_LIMIT_CORES, ratios, AtomRatioRange)
                && setPerCoreRatios(CoreCount, new int[AtomCount]);
        }

        public int GetRingRatio()
        {
            return Ring0.Rdmsr(RING_RATIO_LIMIT, out uint eax, out _) ? (int)(eax & 0x7F) : 0;
        }

        /// <summary>
        /// Bits 6:0 of 0x620 take the highest ring ratio; the lowest (bits 14:8) is kept.
        /// </summary>
        public bool SetRingRatio(int ratio)
        {
            if (IsNonKCpu || ratio < RingRatioRange.Min || ratio > RingRatioRange.Max)
                return false;
            if (!Ring0.Rdmsr(RING_RATIO_LIMIT, out uint eax, out uint edx))
                return false;
            eax = (eax & ~0x7Fu) | ((uint)ratio & 0x7F);
            return Ring0.Wrmsr(RING_RATIO_LIMIT, eax, edx) && CpuUtility.SetRatioMailbox(0x2, ratio);
        }
        #endregion

        #region Per core
        public IPerCoreControl PerCore => this;
        public int[] DefaultPerCoreRatios => DefaultCoreRatios;
        public int[] DefaultPerAtomRatios => DefaultAtomRatios;

        /// <summary>
        /// The E cores in clusters of four: 0,0,0,0,1,1,1,1 for eight.
        /// </summary>
        public int[] AtomGroupIds => Enumerable.Range(0, AtomCount).Select(i => i / 4).ToArray();

        public bool CheckPerCore()
        {
            return CPUIDs.Any(core => Ring0.getOverclockingMailboxTx(0x1C, 0, 0, out uint value, 1ul << core[0].Thread) && (value & 0xFF) != 0);
        }

        /// <summary>
        /// Each core's own limit, read on its first thread; a core with none reads its package
        /// limit.
        /// </summary>
        private int[] getPerCoreRatios(int start, int[] package)
        {
            var ratios = new int[package.Length];
            for (int i = 0; i < ratios.Length; i++)
            {
                ratios[i] = Ring0.getOverclockingMailboxTx(0x1C, 0, 0, out uint value, 1ul << CPUIDs[start + i][0].Thread) ? (int)(value & 0xFF) : 0;
                if (ratios[i] == 0)
                    ratios[i] = package[i];
            }
            return ratios;
        }

        /// <summary>
        /// Writes each core's limit on every thread of it, holding the mailbox mutex.
        /// </summary>
        private bool setPerCoreRatios(int start, int[] ratios)
        {
            if (!Ring0.WaitOcMailboxMutex(1000))
                return false;
            bool result = true;
            for (int i = 0; i < ratios.Length && result; i++)
                foreach (var thread in CPUIDs[start + i])
                    result &= Ring0.setOverclockingMailboxTx(0x1D, 0, 0, (uint)ratios[i] & 0xFF, 1ul << thread.Thread);
            Ring0.ReleaseOcMailboxMutex();
            return result;
        }

        public int[] GetPerCoreRatios() => getPerCoreRatios(0, GetCoreRatios());

        public int[] GetPerAtomRatios() => getPerCoreRatios(CoreCount, GetAtomRatios());

        /// <summary>
        /// The package limit of every P core is raised to the fastest one first, so that each
        /// core's own limit can be reached.
        /// </summary>
        public bool SetPerCoreRatios(int[] ratios)
        {
            if (ratios.Length == 0)
                return false;
            int max = ratios.Max();
            return ratios.All(r => r >= CoreRatioRange.Min) && isRatioProgrammable()
                && setRatioLimits(TURBO_RATIO_LIMIT, TURBO_RATIO_LIMIT_CORES, Enumerable.Repeat(max, CoreCount).ToArray(), CoreRatioRange)
                && setPerCoreRatios(0, ratios)
                && CpuUtility.SetRatioMailbox(0, max);
        }

        public bool SetPerAtomRatios(int[] ratios)
        {
            if (ratios.Length == 0)
                return false;
            return ratios.All(r => r >= AtomRatioRange.Min) && isRatioProgrammable()
                && setRatioLimits(ATOM_RATIO_LIMIT, ATOM_RATIO_LIMIT_CORES, Enumerable.Repeat(ratios.Max(), AtomCount).ToArray(), AtomRatioRange)
                && setPerCoreRatios(CoreCount, ratios);
        }

        /// <summary>
        /// Each core's voltage, read on its first thread from mailbox 0x10 of the core domain in
        /// the layout CoreVoltage reads: target in bits 8-19, override bit 20, offset in bits
        /// 21-31 (signed).
        /// </summary>
        private CoreVoltage[] getPerCoreVoltages(int start, int count)
        {
            var voltages = new CoreVoltage[count];
            for (int i = 0; i < count; i++)
            {
                var voltage = new CoreVoltage();
                if (Ring0.getOverclockingMailboxTx(0x10, 0, 0, out uint value, 1ul << CPUIDs[start + i][0].Thread))
                {
                    ushort offset = (ushort)(value >> 21);
                    if ((offset & (1 << 10)) != 0)
                        offset |= 0xF800;
                    voltage.IsOverride = (value & (1 << 20)) != 0;
                    voltage.TargetVol = voltage.MailboxToVoltage((ushort)((value >> 8) & 0xFFF));
                    voltage.OffsetVol = voltage.MailboxToVoltage(offset);
                }
                voltages[i] = voltage;
            }
            return voltages;
        }

        /// <summary>
        /// Writes each core's voltage on every thread of it (mailbox 0x11), keeping the bits the
        /// voltage does not hold.
        /// </summary>
        private bool setPerCoreVoltages(int start, CoreVoltage[] voltages)
        {
            bool result = true;
            for (int i = 0; i < voltages.Length; i++)
            {
                var v = voltages[i];
                foreach (var thread in CPUIDs[start + i])
                {
                    ulong mask = 1ul << thread.Thread;
                    if (!Ring0.getOverclockingMailboxTx(0x10, 0, 0, out uint value, mask))
                    {
                        result = false;
                        continue;
                    }
                    value = (value & 0x000000FF) | ((uint)v.VoltageToMailbox(v.TargetVol) & 0xFFF) << 8
                        | ((uint)v.VoltageToMailbox(v.OffsetVol) & 0x7FF) << 21 | (v.IsOverride ? 1u << 20 : 0);
                    result &= Ring0.setOverclockingMailboxTx(0x11, 0, 0, value, mask);
                }
            }
            return result;
        }

        public CoreVoltage[] GetPerCoreVoltages() => getPerCoreVoltages(0, CoreCount);

        public bool SetPerCoreVoltages(CoreVoltage[] voltages) => setPerCoreVoltages(0, voltages);

        public CoreVoltage[] GetPerAtomVoltages() => getPerCoreVoltages(CoreCount, AtomCount);

        public bool SetPerAtomVoltages(CoreVoltage[] voltages) => setPerCoreVoltages(CoreCount, voltages);
        #endregion

        #region Voltages
        /// <summary>
        /// Made on first use: the processor's voltages and each core's.
        /// </summary>
        public IPerCoreVoltages PerCoreVoltages => _perCoreVoltages ?? (_perCoreVoltages = new PerCoreVoltages(this));

        public IHaveItems<IComboVoltage> CpuVoltages => PerCoreVoltages.CpuVoltages;
        #endregion

        #region IProfile
        /// <summary>
        /// The code name, with the overclocking ability and the core counts as conditions.
        /// </summary>
        public ProfileSetting.ProfileType ProfileType
        {
            get
            {
                if (_profileType.Type == null)
                {
                    _profileType.Type = CodeName.ToString();
                    _profileType.Conditions = new List<string> { $"IsNonKCpu={IsNonKCpu}", $"CoreCount={CoreCount}", $"AtomCount={AtomCount}" };
                }
                return _profileType;
            }
        }

        /// <summary>
        /// The ratios of the mode the cores run in (per core or package), the ring ratio, then
        /// the voltages' lines, e.g. "CoreRatios=52,52,50,50", "RingRatio=45", "Vcore=False,0,0".
        /// </summary>
        public void Save(out List<string> profile)
        {
            profile = new List<string>();
            bool isPerCore = CheckPerCore();
            profile.Add((isPerCore ? PER_CORE_RATIOS : CORE_RATIOS) + "=" + string.Join(",", isPerCore ? GetPerCoreRatios() : GetCoreRatios()));
            if (AtomCount > 0)
                profile.Add((isPerCore ? PER_ATOM_RATIOS : ATOM_RATIOS) + "=" + string.Join(",", isPerCore ? GetPerAtomRatios() : GetAtomRatios()));
            profile.Add(RING_RATIO + "=" + GetRingRatio());
            PerCoreVoltages.GetProfile(out string[] voltages);
            profile.AddRange(voltages);
        }

        /// <summary>
        /// Writes what Save wrote; each line must be "Name=Value" with a name of its own.
        /// </summary>
        public void Load(List<string> profile)
        {
            var pairs = profile.Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => pair[1]);
            Func<string, int[]> ratios = name => pairs[name].Split(',').Select(int.Parse).ToArray();
            if (pairs.ContainsKey(PER_CORE_RATIOS))
                SetPerCoreRatios(ratios(PER_CORE_RATIOS));
            else if (pairs.ContainsKey(CORE_RATIOS))
                SetCoreRatios(ratios(CORE_RATIOS));
            if (pairs.ContainsKey(PER_ATOM_RATIOS))
                SetPerAtomRatios(ratios(PER_ATOM_RATIOS));
            else if (pairs.ContainsKey(ATOM_RATIOS))
                SetAtomRatios(ratios(ATOM_RATIOS));
            if (pairs.ContainsKey(RING_RATIO))
                SetRingRatio(int.Parse(pairs[RING_RATIO]));
            PerCoreVoltages.SetProfile(profile.ToArray());
        }
        #endregion
    }
}
