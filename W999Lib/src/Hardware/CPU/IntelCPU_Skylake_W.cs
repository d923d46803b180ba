/*
 * Monitors and tunes a multi-core processor through model-specific registers and an overclocking
 * mailbox reached via Ring0. The constructor builds the sensors, reads the ratio ranges and
 * voltage controls, and then calls Update, which refreshes per-core clocks, temperatures and
 * voltages into both the Sensor objects and the public float arrays. Core turbo ratios live in two
 * 64-bit registers read as a pair: each group has one byte of ratio and one byte of highest core
 * number. GetCoreRatios decodes them and SetCoreRatios encodes them. Profiles round-trip through
 * Save and Load as key=value strings.
 */
using MyNetLibrary;
using MyNetLibrary.WinRing0;
using System;
using System.Collections.Generic;
using System.Threading;
using W999Lib.Models;
using Z590Lib.Hardware;
using Z590Lib.Hardware.CPU;
using Z590Lib.Models;
using ELeetXSetting = Z590Lib.Models.ProfileSetting;
using SMBUS = Z590Lib.Hardware.SMBUS;
using ValueType = Z590Lib.Hardware.CPU.ValueType;

namespace W999Lib.Hardware.CPU
{
    internal class IntelCPU_Skylake_W : GenericCPU, ISupportCPU, IProfile
    {
        /// <summary>
        /// getRevision matches CPUID leaf 1 EAX against cpuidData plus revision to choose
        /// revisionStr.
        /// </summary>
        public struct ProcessorRevision { public uint cpuidData; public byte revision; public string revisionStr; };

        #region Fields
        /// <summary>
        /// Returned by GetCoreRatios for ValueType.Default; it holds 28 entries whatever coreCount
        /// is.
        /// </summary>
        int[] _defaultCoreRatios = new int[] { 43, 43, 41, 41, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 38, 38, 38, 38 };
        int _defaultMeshRatios = 0x18;

        SMBIOS _smbios;
        SMBUS.SMBUS _smbus;

        List<ProcessorRevision> _processorRevisionTable = new List<ProcessorRevision>();
        List<ComboVoltage> _voltageContorls;

        /// <summary>
        /// Set as a side effect of reading IsSupportOC. SetCoreRatios uses it to stretch the last
        /// group's core count.
        /// </summary>
        int _supportCoreCount;

        /// <summary>
        /// Per-core values from GetTjMaxFromMSR, used only as the default TjMax parameter of the
        /// temperature sensors.
        /// </summary>
        float[] _tjMax;
        Sensor[] _coreTemperatures;
        Sensor _packageTemperature;
        Sensor[] _coreClocks;
        Sensor _busClock;
        Sensor _meshClock;

        double _timeStampCounterMultiplier;

        const string CORE_RATIOS = "CoreRatios";
        const string MESH_RATIOS = "MeshRatios";

        /// <summary>
        /// Filled by Load from the CoreRatios entry. It stays null until then, and GetCoreRatios
        /// reports that as false for ValueType.Profile.
        /// </summary>
        List<int> _profileCoreRatios;
        /// <summary>
        /// Filled by Load. It is 0 until a profile with MeshRatios is loaded, and GetMeshRatio
        /// still returns true in that case.
        /// </summary>
        int _profileMeshRatios;

        ELeetXSetting.ProfileType _profileType = new ELeetXSetting.ProfileType();
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters here. initialIntelCPU creates the sensors and initialInformation allocates
        /// the arrays that Update writes into, so Update must run last. initialRatios reads
        /// IsSupportOC, which also sets _supportCoreCount.
        /// </summary>
        public IntelCPU_Skylake_W(int processorIndex, CPUID[][] cpuid, ISettings settings) : base(processorIndex, cpuid, settings)
        {
            // set the supported MicroArchitecture
            SupportMicroArchitecture = GetSupportMicroarchitecture(cpuid[0][0]);

            CPUIDs = cpuid;

            _smbios = SMBIOS.Instance;
            _smbus = SMBUS.SMBUS.Instance;

            initialIntelCPU(cpuid);
            initialRatios();
            initialVoltageCtrl();
            initialInformation();

            Update();
        }
        #endregion

        #region Properties
        public GenericCPU GenericCPU { get { return this; } }

        public CPUID[][] CPUIDs { get; private set; }

        public int CoreCount { get { return coreCount; } }

        /// <summary>
        /// Assumes every core has as many threads as core 0 lists in cpuid.
        /// </summary>
        public int ThreadCount { get { return coreCount * cpuid[0].Length; } }

        #region CoreRatio
        /// <summary>
        /// 8 when bit 1 of MSR 0x1FC is set and 1 otherwise; a failed read counts as clear. Fixed
        /// at construction.
        /// </summary>
        public int CoreRatioStage { get; private set; }

        /// <summary>
        /// Holds {minimum, 80, first-group turbo ratio}, or null when an MSR read fails. Rebuilt
        /// after SetCoreRatios.
        /// </summary>
        public int[] CoreRatioRange { get; private set; }

        /// <summary>
        /// Default and Profile return copies of stored lists. Current decodes the turbo registers
        /// and returns true only when exactly coreCount ratios result.
        /// </summary>
        public bool GetCoreRatios(out List<int> ratios, ValueType valueType = ValueType.Current)
        {
            switch (valueType)
            {
                case ValueType.Default:
                    ratios = new List<int>(_defaultCoreRatios);
                    return true;
                case ValueType.Profile:
                    ratios = new List<int>(_profileCoreRatios ?? new List<int>());
                    return _profileCoreRatios != null;
            }

            ratios = new List<int>();

            ulong value, index;
            if (readCoreRatio(out value, out index))
            {
                int startIndex = 1;
                for (int i = 0; i < 8; i++)
                {
                    // Byte i of index is the highest core number covered by group i, and byte i of
                    // value is that group's ratio; cores startIndex..count get that ratio. Example
                    // with coreCount 6: index bytes 2,5,6 and value bytes 45,43,40 decode to
                    // [45,45,43,43,43,40].
                    int count = (int)(index >> i * 8 & 0xff);
                    int r = (int)(value >> i * 8 & 0xff);

                    // A zero ratio paired with a count of 0 or 0xFF marks the end of the used
                    // groups and stops the walk.
                    if ((count == 0xff && r == 0) || (count == 0 && r == 0))
                    {
                        // default will be set to 29 cores if count == 255
                        startIndex = ratios.Count;
                        count = coreCount;
                        r = ratios[ratios.Count - 1];

                        break;
                    }

                    // Counts past coreCount are clamped, so the list never grows beyond coreCount
                    // entries.
                    if (count > coreCount)
                        count = coreCount;

                    for (int j = startIndex; j <= count; j++)
                        ratios.Add(r);

                    startIndex = count + 1;
                    // Stops once the last core is covered, and later bytes are not read.
                    if (startIndex > coreCount)
                        break;
                }
            }

            // Fewer entries, as after a failed read or an early end marker, return false together
            // with the partial list.
            if (ratios.Count == coreCount)
                return true;

            return false;
        }

        // ratios.Count == CoreCount
        public bool SetCoreRatios(List<int> ratios)
        {
            // Reading IsSupportOC here also sets _supportCoreCount, which is used further down.
            if (!IsSupportOC)
                return false;

            uint eax, edx;

            // Test if OC Mode enabled
            if (!Ring0.Rdmsr(0xCE, out eax, out edx))// MSR_PLATFORM_INFO
                return false;
            if ((eax & 0x10000000) == 0) //= PLATFORM_INFO_OCMode_Enable
                return false;

            // check the OC parameters
            if (!isCorrectCoreRatios(ratios, out List<int> value, out List<int> index))
                return false;

            // value and index always have equal length. Raising the final count to
            // _supportCoreCount lets the last group cover every core the register supports, even
            // when fewer ratios were given.
            if (_supportCoreCount > ratios.Count)
                index[index.Count - 1] = _supportCoreCount;

            ulong x = 0;
            ulong y = 0;
            int len = value.Count;
            ulong offset = 0;
            // Packs group i into byte i of each 64-bit word; isCorrectCoreRatios rejects more than
            // 8 groups. Example: values 45,43,40 with index 2,5,6 give x = 0x282B2D and y =
            // 0x060502.
            for (int i = 0; i < 8; i++)
            {
                if (len <= 0)
                    break;

                offset = (ulong)value[i] << i * 8;
                x |= offset;

                offset = (ulong)index[i] << i * 8;
                y |= offset;

                len--;
            }

            eax = (uint)x;
            edx = (uint)(x >> 32);
            // The value register is written before the index register. If the second write fails,
            // the first one stays applied.
            if (!Ring0.Wrmsr(0x1AD, eax, edx))   // MSR_TURBO_RATIO_LIMIT
                return false;

            eax = (uint)y;
            edx = (uint)(y >> 32);
            if (!Ring0.Wrmsr(0x1AE, eax, edx))   // MSR_TURBO_RATIO_LIMIT1
                return false;

            // Sets the ratio field of MSR 0x199 to 0xFF on every thread. A failure returns false
            // after both ratio registers have already been written.
            if (!setRaceToHalt(0xFF))
                return false;

            // Mailbox domain 0 receives the first ratio, which isCorrectCoreRatios guarantees is
            // the highest.
            if (!setMailbox(0x00, ratios[0]))
                return false;

            // Both ranges are derived from MSR 0x1AD, so they are rebuilt after writing it.
            CoreRatioRange = getCoreRatioRange();
            MeshRatioRange = getMeshRatioRange();

            return true;
        }

        #endregion

        #region Mesh
        /// <summary>
        /// Holds {8, 80, ratio of the group that reaches the last core}, or null. SetMeshRatio
        /// accepts only values from index 0 to index 2.
        /// </summary>
        public int[] MeshRatioRange { get; private set; }

        /// <summary>
        /// Current reads the low byte of MSR 0x620. Profile returns _profileMeshRatios and true
        /// even before any Load.
        /// </summary>
        public bool GetMeshRatio(out int ratio, ValueType valueType = ValueType.Current)
        {
            ratio = 0;

            switch (valueType)
            {
                case ValueType.Default:
                    ratio = _defaultMeshRatios;
                    return true;
                case ValueType.Profile:
                    ratio = _profileMeshRatios;
                    return true;
            }

            uint eax, edx;
            if (Ring0.Rdmsr(0x620, out eax, out edx)) // MSR_UNCORE_RATIO_LIMIT
            {
                ratio = (int)eax & 0xFF;
                return true;
            }
            return false;
        }

        // ratio == Ring::Domain Ratio
        public bool SetMeshRatio(int ratio)
        {
            if (!IsSupportOC)
                return false;

            // The upper bound is index 2, the ratio of the group covering the last core, not the
            // 80 cap at index 1.
            if (ratio < MeshRatioRange[0] || ratio > MeshRatioRange[2])
                return false;

            uint eax, edx;
            if (!Ring0.Rdmsr(0x620, out eax, out edx)) // MSR_UNCORE_RATIO_LIMIT
                return false;

            // 0x620 MSR_UNCORE_RATIO_LIMIT[7:0] : => maximum Ring::Domain Ratio

            eax &= 0xFFFFFF00;
            // Every other bit of both dwords is written back exactly as it was read.
            eax |= (uint)(ratio & 0xFF);

            if (!Ring0.Wrmsr(0x620, eax, edx))  // MSR_UNCORE_RATIO_LIMIT
                return false;

            // Mirrors the new ratio into mailbox domain 2 after the MSR write succeeds.
            if (!setMailbox(0x02, ratio))
                return false;

            return true;
        }
        #endregion

        #region Voltages
        public List<ComboVoltage> VoltageControls { get { return _voltageContorls; } }
        #endregion

        /// <summary>
        /// Decided by an exact match of Name against one model string. Each branch also sets
        /// _supportCoreCount, to 28 or to coreCount.
        /// </summary>
        public bool IsSupportOC
        {
            get
            {
                if (Name == "Intel Xeon W-3175X")
                {
                    _supportCoreCount = 28;
                    return true;
                }
                else
                {
                    _supportCoreCount = coreCount;
                    return false;
                }

            }
        }

        /// <summary>
        /// Always true, so Save and Load always process the voltage entries.
        /// </summary>
        public bool IsSupportOV { get { return true; } }

        #region update and read senser
        public float PackageTemperature { get; private set; }

        public int[] Multipliers { get; private set; }

        public float[] CoreClocks { get; private set; }

        public float[] CoreVoltages { get; private set; }

        public float[] CoreTemperatures { get; private set; }

        public float BusClock { get; private set; }

        public float MeshClock { get; private set; }

        public void UpdateMonitor() { Update(); }
        #endregion

        public int Technology { get; private set; }

        public int TjMax { get; private set; }

        public string Revision { get; private set; }
        #endregion

        private void initialRatios()
        {
            // getCoreRatioRange reads IsSupportOC to choose its minimum ratio.
            CoreRatioRange = getCoreRatioRange();
            CoreRatioStage = isCoreRatioStageEnabled() ? 8 : 1;
            MeshRatioRange = getMeshRatioRange();
        }

        /// <summary>
        /// Reads the domain word with command 0x10 and replaces its low byte with ratio. It writes
        /// back with command 0x11 only if the word changed, and an unchanged word counts as
        /// success.
        /// </summary>
        private bool setMailbox(byte domainID, int ratio)
        {
            uint tmp;
            if (Ring0.getOverclockingMailbox(0x10, domainID, 0x00, out tmp))
            {
                uint org = tmp;
                tmp &= 0xFFFFFF00;
                tmp += (uint)ratio;
                if (tmp == org) return true;

                if (Ring0.setOverclockingMailbox(0x11, domainID, 0, tmp))
                    return true;
            }
            return false;
        }

        // value and index are 64bit binary data
        private bool readCoreRatio(out ulong value, out ulong index)
        {
            // value is filled as edx:eax of 0x1AD after the first read, even if the second read
            // fails. The method returns true only when both reads succeed.
            value = index = 0;

            if (Ring0.Rdmsr(0x1AD, out uint eax, out uint edx))  // MSR_TURBO_RATIO_LIMIT
            {
                value = (ulong)edx << 32 | eax;
                if (Ring0.Rdmsr(0x1AE, out eax, out edx))    // MSR_TURBO_RATIO_LIMIT1
                {
                    index = (ulong)edx << 32 | eax;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The first entry must lie in [range0, range1], and the rest may not rise or drop below
        /// range0. It fails when there are more than 8 distinct groups, one register byte each.
        /// </summary>
        private bool isCorrectCoreRatios(List<int> ratios, out List<int> values, out List<int> indexs)
        {
            values = new List<int>();
            indexs = new List<int>();

            if (ratios[0] > CoreRatioRange[1] || ratios[0] < CoreRatioRange[0])
                return false;

            int t = ratios[0];
            values.Add(t);

            // Example with coreCount 6 and minimum 10: [45,45,43,43,43,40] gives values 45,43,40
            // and indexs 2,5. The final add below makes indexs 2,5,6, matching the encoding in
            // SetCoreRatios. Entries beyond coreCount are ignored.
            for (int i = 1; i < coreCount && i < ratios.Count; i++)
            {
                if (ratios[i] > t || ratios[i] < CoreRatioRange[0])
                    return false;

                if (ratios[i] != t)
                {
                    values.Add(ratios[i]);
                    indexs.Add(i);
                }

                t = ratios[i];
            }

            // The last group always ends at coreCount, which keeps values and indexs the same
            // length.
            indexs.Add(coreCount);

            if (values.Count > 8)
                return false;

            return true;
        }

        // ratio == 0xff (disable)
        private bool setRaceToHalt(int ratio)
        {
            {
                ulong mask;

                // Visits every thread of every core and pins each MSR 0x199 read and write to that
                // thread by affinity mask. It returns false at the first failure, leaving earlier
                // threads already changed.
                for (int i = 0; i < cpuid.Length; i++)
                {
                    for (int j = 0; j < cpuid[0].Length; j++)
                    {
                        mask = (ulong)1 << cpuid[i][j].Thread;

                        if (!Ring0.RdmsrTx(0x199, out uint eax, out uint edx, mask)) // Intel® Xeon® Processor W-3100 Series - MSR_TURBO_ACTIVATION_RATIO
                            return false;

                        uint org = eax;
                        eax &= 0xFFFF00FF;
                        // The ratio goes into bits 15:8 and all other bits are kept. Threads whose
                        // value is already correct are not written.
                        eax += (uint)(ratio << 8);

                        if (org != eax && !Ring0.WrmsrTx(0x199, eax, edx, mask)) // MSR_TURBO_ACTIVATION_RATIO
                            return false;
                    }
                }
            }

            return true;
        }

        private int[] getCoreRatioRange()
        {
            int[] range = new int[3];
            // The minimum is 10 when OC is supported. Otherwise it is byte 1 of the high dword of
            // MSR 0xCE, or 12 if that read fails.
            if (IsSupportOC)
            {
                range[0] = 10;
            }
            else
            {
                range[0] = 12;
                if (Ring0.Rdmsr(0xCE, out  _, out uint edx)) // MSR_PLATFORM_INFO
                {
                    range[0] = (int)(edx >> 8 & 0xFF);
                }   
            }

            // A fixed cap that isCorrectCoreRatios uses as the highest allowed first ratio.
            range[1] = 80;
            if (!Ring0.Rdmsr(0x1AD, out uint eax, out uint edx2)) // MSR_TURBO_RATIO_LIMIT
                return null;

            // The low byte of MSR 0x1AD is the ratio of the first group.
            range[2] = (int)eax & 0xFF;

            // A minimum above 80 yields null.
            if (range[0] <= range[1])
                return range;

            return null;
        }

        private bool isCoreRatioStageEnabled()
        {
            bool enable = false;

            if (Ring0.Rdmsr(0x1FC, out uint eax, out _) && (eax & 0x2u) > 0) // MSR_POWER_CTL[CIO Mask CR][bit1]
                enable = true;

            return enable;
        }

        /// <summary>
        /// Example: index bytes 2,5,6 with coreCount 6 stop at byte 2 and take value byte 2, such
        /// as 40, giving {8,80,40}. Returns null when no count byte reaches coreCount or a read
        /// fails.
        /// </summary>
        private int[] getMeshRatioRange()
        {
            int[] range = new int[3];
            range[0] = 8;
            range[1] = 80;

            if (readCoreRatio(out ulong value, out ulong index))
            {
                int n;
                for (int i = 0; i < 8; i++)
                {
                    n = (int)(index >> i * 8 & 0xff);

                    if (n >= coreCount)
                    {
                        range[2] = (int)(value >> i * 8 & 0xff);

                        if (range[0] <= range[1])
                            return range;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Probes mailbox domains 0, 2 and 3. Each control is added only if its first read
        /// succeeds, so the list can hold zero to three entries, and Save and Load see only those.
        /// Upper limits widen when the SMBIOS extreme OC flag is set.
        /// </summary>
        private void initialVoltageCtrl()
        {
            _voltageContorls = new List<ComboVoltage>();

            ComboVoltage cv;
            MailboxVolCtrl mailbox = new MailboxVolCtrl(0x00);
            if (mailbox.GetVoltage(out bool isOverride, out ushort target, out ushort offset))
            {
                // Only Vcore passes this object as its owner; the other two controls get null.
                cv = new ComboVoltage("Vcore", this, mailbox, ControlMode.Default);
                cv.SetControlRange(ControlMode.AdaptiveTarget, 1200, _smbios.IsExtremeOCMode ? 2000 : 1500, 1);
                cv.SetControlRange(ControlMode.AdaptiveOffset, -500, _smbios.IsExtremeOCMode ? 500 : 300, 1);
                cv.SetControlRange(ControlMode.OverrideTarget, 1000, _smbios.IsExtremeOCMode ? 2000 : 1500, 1, 1250);

                _voltageContorls.Add(cv);
            }

            mailbox = new MailboxVolCtrl(0x02);
            if (mailbox.GetVoltage(out isOverride, out target, out offset))
            {
                cv = new ComboVoltage("Vmesh", null, mailbox, ControlMode.Default);
                cv.SetControlRange(ControlMode.AdaptiveTarget, 900, _smbios.IsExtremeOCMode ? 2000 : 1400, 1);
                cv.SetControlRange(ControlMode.AdaptiveOffset, -500, _smbios.IsExtremeOCMode ? 500 : 300, 1);
                cv.SetControlRange(ControlMode.OverrideTarget, 900, _smbios.IsExtremeOCMode ? 2000 : 1400, 1, 1000);

                _voltageContorls.Add(cv);
            }

            mailbox = new MailboxVolCtrl(0x03);
            if (mailbox.GetVoltage(out isOverride, out target, out offset))
            {
                // Uncore starts in AdaptiveOffset mode and has only an offset range.
                cv = new ComboVoltage("Uncore", null, mailbox, ControlMode.AdaptiveOffset);
                cv.SetControlRange(ControlMode.AdaptiveOffset, 0, _smbios.IsExtremeOCMode ? 1000 : 600, 1, -1);

                _voltageContorls.Add(cv);
            }
        }

        /// <summary>
        /// Sizes the arrays that Update fills. TjMax comes from bits 23:16 of MSR 0x1A2, read
        /// without pinning to a core, and defaults to 100.
        /// </summary>
        private void initialInformation()
        {
            BusClock = 100.0f;

            Multipliers = new int[coreCount];
            CoreClocks = new float[coreCount];
            CoreVoltages = new float[coreCount];
            CoreTemperatures = new float[coreCount];

            Technology = 14;            // nm

            TjMax = 100;                // Max temperature
            if (Ring0.Rdmsr(0x1A2, out uint eax, out _))
            {
                TjMax = (int)(eax >> 16) & 0xFF;
            }

            Revision = getRevision();
        }

        /// <summary>
        /// Seeds the table once, then compares CPUID leaf 1 EAX with cpuidData + revision. It
        /// returns an empty string when no entry matches.
        /// </summary>
        private string getRevision()
        {
            if (_processorRevisionTable.Count == 0)
                _processorRevisionTable.Add(new ProcessorRevision { cpuidData = 0x050654, revision = 0x0, revisionStr = "H0" });

            string revisionStr = "";
            uint cpuidData = cpuid[0][0].Data[0x1, 0x0];
            foreach (var item in _processorRevisionTable)
            {
                if (cpuidData == item.cpuidData + item.revision)
                {
                    revisionStr = item.revisionStr;
                    break;
                }
            }
            return revisionStr;
        }

        // (Multi * busClock)
        private void updateClock()
        {
            double busClock = BusClock;
            uint clock = 0;
            float frequency;
            for (int i = 0; i < coreCount; i++)
            {
                Thread.Sleep(1);

                if (Ring0.RdmsrTx(0x198, out uint eax, out _, (UInt64)1 << cpuid[i][0].Thread)) // IA32_PERF_STATUS
                {
                    clock = eax >> 8 & 0xff;
                    frequency = (float)(clock * busClock);
                }
                else
                    frequency = (float)TimeStampCounterFrequency;

                Multipliers[i] = (int)clock;
                CoreClocks[i] = frequency;
            }

            if (busClock > 0)
            {
                _busClock.Value = (float)busClock;

                if (Ring0.Rdmsr(0x621, out uint eax, out _))  // MSR_UNCORE_PERF_STATUS
                {
                    // Mesh clock is bits 6:0 of MSR 0x621 times the bus clock, so a field of 24
                    // gives 2400.
                    MeshClock = (float)busClock * (float)(eax & 0x7F);
                    _meshClock.Value = MeshClock;
                }
            }
        }

        // Vcore(mV) = edx(bit15:0) * 1000 / (1 << 13)    // IA32_PERF_STATUS
        private void updateVoltages()
        {
            int voltage = 0;
            for (int i = 0; i < coreCount; i++)
            {
                if (Ring0.RdmsrTx(0x198, out _, out uint edx, (UInt64)1 << cpuid[i][0].Thread))      // IA32_PERF_STATUS
                {
                    voltage = (int)(((edx & 0xffff) * 1000) >> 13);

                    CoreVoltages[i] = voltage / 1000.0f;
                }
            }
        }

        // Vcore(mV) = edx(bit15:0) * 1000 / (1 << 13)    // IA32_PERF_STATUS
        public int ReadVcoreVoltage()
        {
            int voltage = 0;

            if (Ring0.Rdmsr(0x198, out _, out uint edx))      // IA32_PERF_STATUS
            {
                voltage = (int)(((edx & 0xffff) * 1000) >> 13);
            }

            return voltage;
        }

        // Vcore(mV) = edx(bit15:0) * 1000 / (1 << 13)    // IA32_PERF_STATUS
        public int ReadCoreVoltage(UInt32 index)
        {
            int voltage = 0;

            if (Ring0.RdmsrTx(0x198, out _, out uint edx, (UInt64)1 << cpuid[index][0].Thread))      // IA32_PERF_STATUS
            {
                voltage = (int)(((edx & 0xffff) * 1000) >> 13);
            }

            return voltage;
        }

        /// <summary>
        /// The readout in bits 22:16 counts degrees below TjMax, so temperature = TjMax − TSlope ×
        /// readout, for example 100 − 1 × 35 = 65. An invalid or failed read sets the sensor to
        /// null and the array entry to 0.
        /// </summary>
        private void updateTemperatures()
        {
            float temperature = 0.0f;
            for (int i = 0; i < _coreTemperatures.Length; i++)
            {
                if (Ring0.RdmsrTx(0x19C, out uint eax, out _, (UInt64)1 << cpuid[i][0].Thread))
                {
                    if ((eax & 0x80000000) != 0)    // bit[31] : is temperature reading valid
                    {
                        float tmp = (eax & 0x7F0000) >> 16;
                        float t0 = _coreTemperatures[i].Parameters[0].Value;
                        float t1 = _coreTemperatures[i].Parameters[1].Value;
                        _coreTemperatures[i].Value = t0 - t1 * tmp;
                        temperature = t0 - t1 * tmp;
                    }
                    else
                    {
                        _coreTemperatures[i].Value = null;
                        temperature = 0;
                    }
                }
                else
                {
                    _coreTemperatures[i].Value = null;
                    temperature = 0;
                }

                CoreTemperatures[i] = temperature;
            }

            // The package reading runs on core 0's first thread. It is skipped when no package
            // sensor exists, which leaves PackageTemperature unchanged.
            if (_packageTemperature != null)
            {
                if (Ring0.RdmsrTx(0x1B1, out uint eax, out _, (UInt64)1 << cpuid[0][0].Thread))
                {
                    if ((eax & 0x80000000) != 0)    // IA32_PACKAGE_THERM_STATUS[bit31] : is temperature reading valid
                    {
                        float tmp = (eax & 0x7F0000) >> 16;        // IA32_PACKAGE_THERM_STATUS[bit22:16] : temperature Readout = TjMax - Current Temperature
                        float t0 = _packageTemperature.Parameters[0].Value;
                        float t1 = _packageTemperature.Parameters[1].Value;
                        temperature = t0 - t1 * tmp;
                        _packageTemperature.Value = temperature;
                    }
                    else
                    {
                        temperature = 0;
                        _packageTemperature.Value = null;
                    }
                }
                else
                {
                    temperature = 0;
                    _packageTemperature.Value = null;
                }

                PackageTemperature = temperature;
            }
        }

        /// <summary>
        /// Refreshes only the sensor, not PackageTemperature. Returns 0 when there is no package
        /// sensor or the reading is invalid.
        /// </summary>
        public float ReadCorePackageTemp()
        {
            float temperature = 0;

            if (_packageTemperature != null)
            {
                if (Ring0.RdmsrTx(0x1B1, out uint eax, out _, (UInt64)1 << cpuid[0][0].Thread))
                {
                    if ((eax & 0x80000000) != 0)    // IA32_PACKAGE_THERM_STATUS[bit31] : is temperature reading valid
                    {
                        float tmp = (eax & 0x7F0000) >> 16;        // IA32_PACKAGE_THERM_STATUS[bit22:16] : temperature Readout = TjMax - Current Temperature
                        float t0 = _packageTemperature.Parameters[0].Value;
                        float t1 = _packageTemperature.Parameters[1].Value;
                        temperature = t0 - t1 * tmp;
                        _packageTemperature.Value = temperature;
                    }
                    else
                        _packageTemperature.Value = null;
                }
                else
                    _packageTemperature.Value = null;
            }

            return temperature;
        }

        /// <summary>
        /// Refreshes only _coreTemperatures[index], which exists only when CPUID reported per-core
        /// sensors. CoreTemperatures is left unchanged.
        /// </summary>
        public float ReadCoreTemperature(UInt32 index)
        {
            float temperature = 0;

            if (Ring0.RdmsrTx(0x19C, out uint eax, out _, (UInt64)1 << cpuid[index][0].Thread))
            {
                if ((eax & 0x80000000) != 0)    // bit[31] : is temperature reading valid
                {
                    float tmp = (eax & 0x7F0000) >> 16;
                    float t0 = _coreTemperatures[index].Parameters[0].Value;
                    float t1 = _coreTemperatures[index].Parameters[1].Value;
                    _coreTemperatures[index].Value = t0 - t1 * tmp;
                    temperature = t0 - t1 * tmp;
                }
                else
                    _coreTemperatures[index].Value = null;
            }
            else
                _coreTemperatures[index].Value = null;

            return temperature;
        }

        // Initial Intel CPU Sensor
        private void initialIntelCPU(CPUID[][] cpuid)
        {
            // TjMax values are read first because the temperature sensors take them as their
            // default parameters.
            _tjMax = GetTjMaxFromMSR();

            if (Ring0.Rdmsr(0x0CE, out uint eax, out _))                     // MSR_PLATFORM_INFO
                _timeStampCounterMultiplier = (eax >> 8) & 0xff;

            // if reports valid then we have per core temp sensor
            // Got this idea from OpenHardwareMonitor but modified to use value read directly from MSR
            if ((cpuid[0][0].Data[0x6, 0] & 1) != 0)
            {
                // Without this CPUID bit the array is empty, and updateTemperatures then processes
                // no cores.
                _coreTemperatures = new Sensor[coreCount];
                for (int i = 0; i < _coreTemperatures.Length; i++)
                {
                    // seems only the required bits for temperature (25:16, 22:16) are valid on Intel
                    _coreTemperatures[i] = new Sensor(CoreString(i), i, SensorType.Temperature, this,
                      new[] {
                            new ParameterDescription("TjMax [°C]", "TjMax temperature of the core sensor.\n" +
                              "Temperature = TjMax - TSlope * Value.", _tjMax[i]),
                            new ParameterDescription("TSlope [°C]", "Temperature slope of the digital thermal sensor.\n" +
                              "Temperature = TjMax - TSlope * Value.", 1) }, settings);
                    ActivateSensor(_coreTemperatures[i]);
                }
            }
            else
                _coreTemperatures = new Sensor[0];

            // check if processor supports a digital thermal sensor at package level
            if ((cpuid[0][0].Data[0x6, 0] & 0x40) != 0)
            {
                // Indexed after the core temperature sensors. Without CPUID bit 6,
                // _packageTemperature stays null, and both package readers check for that.
                _packageTemperature = new Sensor("CPU Package", _coreTemperatures.Length, SensorType.Temperature, this,
                  new[] {
                        new ParameterDescription("TjMax [°C]", "TjMax temperature of the package sensor.\n" +
                          "Temperature = TjMax - TSlope * Value.", _tjMax[0]),
                        new ParameterDescription("TSlope [°C]", "Temperature slope of the digital thermal sensor.\n" +
                          "Temperature = TjMax - TSlope * Value.", 1) }, settings);
                ActivateSensor(_packageTemperature);
            }

            // Clock sensor indices are 0 for the bus, 1 for the mesh and i + 2 for each core.
            _busClock = new Sensor("Bus Speed", 0, SensorType.Clock, this, settings);
            ActivateSensor(_busClock);

            _meshClock = new Sensor("NB Frequency", 1, SensorType.Clock, this, settings);
            ActivateSensor(_meshClock);

            _coreClocks = new Sensor[coreCount];
            for (int i = 0; i < _coreClocks.Length; i++)
            {
                _coreClocks[i] = new Sensor(CoreString(i), i + 2, SensorType.Clock, this, settings);
                // Core clock sensors are always created but activated only when a time stamp
                // counter exists.
                if (HasTimeStampCounter)
                    ActivateSensor(_coreClocks[i]);
            }
        }

        // TjMax is correct for most Intel CPUs if obtained from MSR but can be changed by BIOS or user
        float[] GetTjMaxFromMSR()
        {
            float[] newTjMax = new float[coreCount];
            for (int i = 0; i < coreCount; i++)
            {
                if (Ring0.RdmsrTx(0x1A2, out uint eax, out _, (UInt64)1 << cpuid[i][0].Thread))
                    newTjMax[i] = (eax >> 16) & 0xff;
                else
                    newTjMax[i] = 100.0f;
            }
            return newTjMax;
        }

        #region IProfile members
        /// <summary>
        /// The base update runs first, then clocks, temperatures and voltages, each writing into
        /// arrays allocated by initialInformation.
        /// </summary>
        public override void Update()
        {
            base.Update();
            updateClock();
            updateTemperatures();
            updateVoltages();
        }

        /// <summary>
        /// Filled only on first access, so the IsSupportOC condition reflects the value at that
        /// moment.
        /// </summary>
        public ELeetXSetting.ProfileType ProfileType
        {
            get
            {
                if (_profileType.Type == null)
                {
                    _profileType.Type = GenericCPU.SupportMicroArchitecture.ToString();
                    _profileType.Conditions = new List<string> { "IsSupportOC=" + IsSupportOC.ToString() };
                }

                return _profileType;
            }
        }

        /// <summary>
        /// Each line is split at '=' and stored by key; a repeated key makes Dictionary.Add throw.
        /// </summary>
        public void Load(List<string> profile)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (var item in profile)
            {
                string[] tmp = item.Split('=');

                dic.Add(tmp[0], tmp[1]);
            }

            if (IsSupportOV)
            {
                foreach (var item in _voltageContorls)
                {
                    if (dic.ContainsKey(item.Name))
                    {
                        // Voltage entries read as IsOverride,voltage,offset, the order Save writes
                        // them. Only the exact text True turns override on, and only the UI
                        // properties change here.
                        string[] tmpStr = dic[item.Name].Split(',');
                        item.IsOverrideUI = tmpStr[0] == "True" ? true : false;
                        item.VoltageUI = tmpStr[1];
                        item.OffsetUI = tmpStr[2];
                    }
                }
            }

            // Ratio entries are stored for GetCoreRatios and GetMeshRatio with ValueType.Profile,
            // not applied to hardware. They are ignored unless OC is supported, and int.Parse
            // throws on text that is not a number.
            if (IsSupportOC)
            {
                if (dic.ContainsKey(CORE_RATIOS))
                {
                    string[] tmpStr = dic[CORE_RATIOS].Split(',');
                    List<int> tmpInt = new List<int>();
                    for (int i = 0; i < tmpStr.Length; i++)
                    {
                        tmpInt.Add(int.Parse(tmpStr[i]));
                    }
                    _profileCoreRatios = new List<int>(tmpInt);
                }

                if (dic.ContainsKey(MESH_RATIOS))
                {
                    _profileMeshRatios = int.Parse(dic[MESH_RATIOS]);
                }
            }
        }
        /// <summary>
        /// Each voltage line takes its target from the override or adaptive list, depending on the
        /// current state, and writes 0 when that list is null; the offset comes from
        /// AdaptiveOffset. Example lines: CoreRatios=45,45,43,43,43,40 and MeshRatios=24.
        /// </summary>
        public void Save(out List<string> profile)
        {
            profile = new List<string>();

            string pStr;
            if (IsSupportOV)
            {
                foreach (var item in _voltageContorls)
                {
                    pStr = item.Name + "=";
                    pStr += item.IsOverride + ",";

                    List<string> vs;
                    int index;
                    ControlMode cm = item.IsOverride ? ControlMode.OverrideTarget : ControlMode.AdaptiveTarget;
                    vs = item.GetItems(cm);
                    if (vs == null)
                        pStr += "0,";
                    else
                    {
                        index = item.GetItemsIndex(cm, false);
                        pStr += vs[index] + ",";
                    }

                    vs = item.GetItems(ControlMode.AdaptiveOffset);
                    index = item.GetItemsIndex(ControlMode.AdaptiveOffset, false);
                    pStr += vs[index];

                    profile.Add(pStr);
                }
            }

            if (IsSupportOC)
            {
                // Core ratios are saved only when the current registers decode to exactly
                // coreCount entries.
                if(GetCoreRatios(out List<int> tmpCPUOCRatio))
                {
                    pStr = "CoreRatios=";
                    for (int i = 0; i < tmpCPUOCRatio.Count; i++)
                    {
                        pStr += tmpCPUOCRatio[i];

                        if (i < tmpCPUOCRatio.Count - 1)
                            pStr += ",";
                    }
                    profile.Add(pStr);
                }
                

                if (GetMeshRatio(out int tmpMeshOCRatio))
                {
                    pStr = "MeshRatios=" + tmpMeshOCRatio;
                    profile.Add(pStr);
                }
            }
        }
        #endregion
    }
}
