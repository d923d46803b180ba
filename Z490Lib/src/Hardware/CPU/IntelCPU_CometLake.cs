/*
 * Reads and changes per-core turbo ratios, the ring ratio and the core and graphics voltage
 * controls of one Intel processor through Ring0 MSR access and the overclocking mailbox, and
 * reports its clocks, voltages and temperatures. The constructor takes the shared mainboard,
 * SMBIOS and SMBUS instances, then runs initialRatios, initialVoltageCtrl and initialInformation
 * in that order before the first Update. The ratio ranges depend on ratios read just before them,
 * and Update writes into arrays that initialInformation allocates. Setters check against the
 * SMBIOS-derived ranges, write the MSRs, copy the ratio into the mailbox and re-read the hardware
 * so the cached ratios and range limits stay current. Load turns "key=value" profile lines into
 * pending profile values, and Save writes lines in the same format from the current hardware
 * state.
 */
using MyNetLibrary.WinRing0;
using System;
using System.Collections.Generic;
using System.Linq;
using MyNetLibrary;
using Z590Lib.Hardware;
using Z590Lib.Hardware.CPU;
using Z590Lib.Hardware.LPC;
using SMBUS = Z590Lib.Hardware.SMBUS;
using Z490Lib.Models;

namespace Z490Lib.Hardware.CPU
{
    class IntelCPU_CometLake : GenericCPU, ISupportCPU, IProfile
    {
        /// <summary>
        /// One known stepping: a CPUID signature matches this entry when it equals cpuidData plus
        /// revision, and revisionStr is the label getRevision then reports.
        /// </summary>
        public struct ProcessorRevision
        {
            public uint cpuidData;
            public byte revision;
            public string revisionStr;
        }

        /// <summary>
        /// Shared singletons fetched in the constructor; _smbios supplies the min/max/default
        /// limits for ratios and voltages, with hard-coded fallbacks when an entry is absent.
        /// </summary>
        private SMBIOS _smbios;
        private SMBUS.SMBUS _smbus;
        private Mainboard.IMainboard _mainboard;
        /// <summary>
        /// Filled lazily by getRevision on its first call and kept for later calls.
        /// </summary>
        private List<ProcessorRevision> _processorRevisionTable = new List<ProcessorRevision>();
        /// <summary>
        /// Set to coreCount in initialRatios; setCoreRatiosByRange uses it as the last group
        /// boundary when the caller passes fewer ratios than this.
        /// </summary>
        private int _supportCoreCount;
        /// <summary>
        /// Chooses the ratio encoding: when true, ratios are written as up to eight value/boundary
        /// pairs across two MSRs, otherwise as one byte per active-core count in a single MSR.
        /// </summary>
        private bool _isCoreRangeEnable;
        /// <summary>
        /// Per-core default ratios read from the mailbox once at startup; also the fallback for the
        /// default ring ratio.
        /// </summary>
        private int[] _defaultCoreRatios;
        /// <summary>
        /// Current per-core ratios decoded from the turbo ratio MSRs, refreshed by
        /// updateCoreRatios; stays null if the first read fails.
        /// </summary>
        private List<int> _coreRatios;
        private int _defaultMeshRatio;
        /// <summary>
        /// Per-core TjMax values read once at startup and used by updateTemperatures.
        /// </summary>
        private float[] _tjMax;
        /// <summary>
        /// Three entries: minimum, maximum, and the current ratio of the first core, refreshed
        /// after every successful SetCoreRatios.
        /// </summary>
        private int[] _coreRatioRange;
        /// <summary>
        /// Three entries: minimum, maximum, and the current ratio of the last core; SetMeshRatio
        /// uses entry 2, not entry 1, as its upper bound.
        /// </summary>
        private int[] _meshRatioRange;
        private List<IVoltageCtrl> _voltageContorls;
        private bool _isSupportOC;
        /// <summary>
        /// Profile keys shared by Load and Save, so a saved profile can be read back with the same
        /// names.
        /// </summary>
        private const string CORE_RATIOS = "CoreRatios";
        private const string MESH_RATIOS = "MeshRatios";
        /// <summary>
        /// Values parsed by Load and only handed out through the Profile value type; nothing here
        /// writes them to hardware.
        /// </summary>
        private List<int> _profileCoreRatios;
        private int _profileMeshRatios;
        private ELeetXSetting.ProfileType _profileType;

        /// <summary>
        /// Returns early when no mainboard is known, so every later field stays unset, the arrays
        /// stay null, and the first Update is skipped.
        /// </summary>
        public IntelCPU_CometLake(int processorIndex, CPUID[][] cpuid, ISettings settings)
            :base(processorIndex, cpuid, settings)
        {
            var core = ELeetXCtrl.Instance;
            if (core.Mainboard == null)
                return;
            _mainboard = core.Mainboard;
            SupportMicroArchitecture = GenericCPU.GetSupportMicroarchitecture(cpuid[0][0]);
            CPUIDs = cpuid;

            _smbios = SMBIOS.Instance;
            _smbus = SMBUS.SMBUS.Instance;

            // Ratios come first because initialCoreRatioRange and initialMeshRatioRange read
            // _coreRatios and _defaultCoreRatios; initialInformation must come before Update
            // because it allocates the arrays that Update fills.
            initialRatios();
            initialVoltageCtrl();
            initialInformation();

            Update();
        }

        /// <summary>
        /// Refreshes the base class first, then clocks, temperatures and voltages; each step writes
        /// only its own properties.
        /// </summary>
        public override void Update()
        {
            base.Update();

            updateClock();
            updateTemperatures();
            updateVoltages();
        }

        //
        //imp of interface ISupportCPU
        //
        public GenericCPU GenericCPU
        {
            get
            {
                return this;
            }
        }

        public CPUID[][] CPUIDs { get; private set; }

        public int CoreCount
        {
            get
            {
                return this.coreCount;
            }
        }

        public int ThreadCount
        {
            get
            {
                // Threads per core come from the first core's CPUID entries, so the count assumes
                // every core has the same thread count.
                return this.coreCount * this.cpuid[0].Length;
            }
        }

        private void initialRatios()
        {
            /*
            0x1AD
                bit 0~7		Maximum Ratio Limit for 1C
                bit 8~15	Maximum Ratio Limit for 2C
                bit 16~23	Maximum Ratio Limit for 3C
                bit 24~31	Maximum Ratio Limit for 4C
                bit 32~39	Maximum Ratio Limit for 5C
                bit 40~47	Maximum Ratio Limit for 6C
                bit 48~55	Maximum Ratio Limit for 7C
                bit 56~63	Maximum Ratio Limit for 8C
            0x1AE
                bit 0~7		Maximum Ratio Limit for 9C
                bit 8~15	Maximum Ratio Limit for 10C
         */

            _supportCoreCount = coreCount;
            // Overclocking support is bit 8 of the mailbox reply to CMD80; if the mailbox read
            // fails, _isSupportOC keeps its default false and both setters refuse to write.
            uint ctlLow;
            if (Ring0.getOverclockingMailbox((byte)Mailbox.CMD80, (byte)0, 0, out ctlLow))
            {
                _isSupportOC = (ctlLow & 0x100) > 0;
            }
            _isCoreRangeEnable = isCoreRangeEnable();
            // Defaults and the current ratios must be read before the two range methods, which
            // copy values out of them.
            getDefaultCoreRatios();
            updateCoreRatios();
            initialCoreRatioRange();
            initialMeshRatioRange();
        }

        /// <summary>
        /// Sets a ratio of a domain through the overclocking mailbox.
        /// </summary>
        /// <param name="domainID"></param>
        /// <param name="ratio"></param>
        /// <returns></returns>
        private bool setMailbox(byte domainID, int ratio)
        {
            uint ctlLow;

            if (Ring0.getOverclockingMailbox((byte)Mailbox.RATIO_RW, domainID, 0, out ctlLow))
            {
                uint originalRatio = ctlLow;
                // Clears the old ratio byte so the addition below fills it instead of adding to
                // it; a ratio above 255 would carry into the next byte.
                ctlLow &= 0xFFFFFF00;

                ctlLow += (uint)ratio;
                if (ctlLow == originalRatio)
                    return true;

                if (Ring0.setOverclockingMailbox((byte)Mailbox.RATIO_WRITE_RAW, domainID, 0, ctlLow))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true exactly when MSR_TURBO_RATIO_LIMIT1 can be read, and false when the read
        /// fails, so its presence alone selects range encoding.
        /// </summary>
        private bool isCoreRangeEnable()
        {
            uint ctlLow, ctlHigh;
            if (Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_TURBO_RATIO_LIMIT1, out ctlLow, out ctlHigh))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds [min, max, current]. The SMBIOS Core0Ratio entry supplies min and max, with 8 and
        /// 83 as fallbacks. Requires _coreRatios, so updateCoreRatios must have succeeded first.
        /// </summary>
        private void initialCoreRatioRange()
        {
            int[] data = new int[3];
            Dictionary<SMBIOS.SystemInfoMode, SMBIOS.InfoStruct> systemInfos = _smbios.SystemInfos;
            if (systemInfos.ContainsKey(SMBIOS.SystemInfoMode.Core0Ratio))
            {
                data[0] = systemInfos[SMBIOS.SystemInfoMode.Core0Ratio].Min;
                data[1] = systemInfos[SMBIOS.SystemInfoMode.Core0Ratio].Max;
            }
            else
            {
                data[0] = 8;
                data[1] = 83;
            }
            data[2] = _coreRatios[0];

            _coreRatioRange = data;
        }

        /// <summary>
        /// Each DefaultRatio mailbox reply packs four ratios, one per byte, so successive domain
        /// IDs cover cores 0-3, 4-7 and so on. With 10 cores, domains 0, 1 and 2 are read, and only
        /// the low two bytes of the third reply are used.
        /// </summary>
        private void getDefaultCoreRatios()
        {
            int index = 0;
            byte domainID = 0;
            _defaultCoreRatios = new int[coreCount];

            while (index < coreCount)
            {
                uint lowOutput;
                if (Ring0.getOverclockingMailbox((byte)Mailbox.DefaultRatio, domainID, 0, out lowOutput))
                {
                    for (int i = 0; i < 4; i++)
                    {
                        // The cast binds before the shift, and the 0xFF mask keeps only the wanted
                        // byte, so a sign from the cast does not leak into the result.
                        _defaultCoreRatios[index] = (int)lowOutput >> (i * 8) & 0xFF;
                        index++;
                        if (index == coreCount)
                            break;
                    }
                }
                // A failed read still moves to the next domain without filling cores, and the byte
                // wrap to 0 ends the loop after 256 domains, so it cannot spin forever.
                domainID++;
                if (domainID == 0)
                    break;
            }
        }

        /// <summary>
        /// Decodes the turbo ratio MSRs into one ratio per core. With eight or fewer cores and no
        /// boundary word, byte i is the ratio for i+1 active cores. Otherwise byte i of the
        /// boundary word is the highest core count (1-based) that uses ratio byte i. The list
        /// replaces _coreRatios only when its length equals coreCount.
        /// </summary>
        private void updateCoreRatios()
        {
            ulong ratios, indexs;
            if (readCoreRatio(out ratios, out indexs))
            {
                List<int> ratiosList = new List<int>();
                int start;
                if (coreCount <= 8 && indexs == 0)
                {
                    int lastRatio = 0;
                    for (int i = 0; i < coreCount; i++)
                    {
                        int ratio = (int)(ratios >> (i * 8) & 0xFF);
                        if (ratio == 0)
                        {
                            // A zero byte repeats the previous ratio; for example, bytes 50,49,0,0
                            // on four cores give 50,49,49,49.
                            ratio = lastRatio;
                        }
                        else
                        {
                            lastRatio = ratio;
                        }
                        ratiosList.Add(ratio);
                    }

                    _coreRatios = ratiosList;

                    return;
                }

                // Example with 10 cores, ratio bytes 51,49,0 and boundary bytes 2,8,0: cores 1-2
                // get 51 and cores 3-8 get 49, then the zero pair stops the loop and the fill
                // below adds 49 for cores 9-10.
                start = 1;
                for (int i = 0; i < 8; i++)
                {
                    int index = (int)(indexs >> (i * 8) & 0xFF);
                    int ratio = (int)(ratios >> (i * 8) & 0xFF);
                    // A zero ratio with a boundary of 0 or 0xFF marks the end of the used groups.
                    if (index == 0xFF && ratio == 0 || index == 0 && ratio == 0)
                    {
                        start = ratiosList.Count;
                        index = coreCount;
                        ratio = ratiosList[ratiosList.Count - 1];
                        break;
                    }

                    // Clamps boundaries beyond the core count so a group never adds more entries
                    // than there are cores.
                    if (index > coreCount)
                    {
                        index = coreCount;
                    }
                    for (int j = start; j <= index; j++)
                    {
                        ratiosList.Add(ratio);
                    }
                    start = index + 1;
                    if (start > coreCount)
                    {
                        break;
                    }
                }
                // Cores after the last listed boundary inherit the last group's ratio.
                if (ratiosList.Count < coreCount)
                {
                    int ratio = ratiosList[ratiosList.Count - 1];
                    while (ratiosList.Count < coreCount)
                    {
                        ratiosList.Add(ratio);
                    }
                }

                if (ratiosList.Count == coreCount)
                    _coreRatios = ratiosList;
            }
        }

        /// <summary>
        /// Combines each MSR's high and low halves into one 64-bit word. When only the first MSR
        /// can be read, this still succeeds on parts with at most eight cores and reports a zero
        /// boundary word, which selects the simple per-byte decoding.
        /// </summary>
        private bool readCoreRatio(out ulong value, out ulong index)
        {
            uint ctlLow, ctlHigh;
            value = index = 0;
            if (Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_TURBO_RATIO_LIMIT, out ctlLow, out ctlHigh))
            {
                value = ((ulong)ctlHigh) << 32 | ctlLow;
                if (Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_TURBO_RATIO_LIMIT1, out ctlLow, out ctlHigh))
                {
                    index = ((ulong)ctlHigh) << 32 | ctlLow;
                    return true;
                }
                else if (coreCount <= 8)
                {
                    index = 0;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// isCorrectCoreRatios
        /// </summary>
        /// <param name="ratios"></param>
        /// <param name="values"></param>
        /// <param name="indexs"></param>
        /// <returns></returns>
        private bool isCorrectCoreRatios(List<int> ratios, out List<int> values, out List<int> indexs)
        {
            values = new List<int>();
            indexs = new List<int>();

            //check ratios
            if (ratios[0] > CoreRatioRange[1] || ratios[0] < CoreRatioRange[0])
            {
                return false;
            }

            int lastRatio = ratios[0];
            values.Add(lastRatio);
            // Entries beyond coreCount are ignored; a list shorter than coreCount is checked only
            // as far as it goes.
            for (int i = 1; i < coreCount && i < ratios.Count; i++)
            {
                if (ratios[i] > lastRatio || ratios[i] < CoreRatioRange[0])
                    return false;

                if (ratios[i] != lastRatio)
                {
                    values.Add(ratios[i]);
                    indexs.Add(i);
                }
                lastRatio = ratios[i];
            }

            // The closing boundary is always the full core count, so the last group covers every
            // remaining core.
            indexs.Add(this.coreCount);

            if (values.Count > 8)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Puts the ratio into bits 8-15 of MSR 0x199 on every logical thread by pinning each
        /// access to that thread's affinity bit, and writes only when the value changes. It stops
        /// at the first failed read or write, and threads already written keep the new value.
        /// </summary>
        private bool setRaceToHalt(int ratio)
        {
            for (int core = 0; core < cpuid.Length; core++)
            {
                for (int thread = 0; thread < cpuid[0].Length; thread++)
                {
                    ulong num = 1UL << cpuid[core][thread].Thread;
                    uint ctlLow, ctlHigh;
                    if (!Ring0.RdmsrTx(0x199, out ctlLow, out ctlHigh, num))
                    {
                        return false;
                    }

                    uint originalHigh = ctlLow;
                    ctlLow &= 0xFFFF00FF;
                    ctlLow += (uint)(ratio << 8);

                    if (originalHigh != ctlLow)
                    {
                        if (!Ring0.WrmsrTx(0x199, ctlLow, ctlHigh, num))
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// setCoreRatios
        /// </summary>
        /// <param name="ratios"></param>
        /// <returns></returns>
        private bool setCoreRatios(List<int> ratios)
        {
            ulong ratio = 0;
            ulong ratio2 = 0;
            for (int i = 0; i < ratios.Count; i++)
            {
                ratio2 = (ulong)ratios[i] << i * 8;
                ratio = ratio | ratio2;
            }

            uint ctlLow, ctlHigh;
            ctlLow = (uint)ratio;
            ctlHigh = (uint)(ratio >> 32);
            if (!Ring0.Wrmsr((uint)MSR_PROCESSOR.MSR_TURBO_RATIO_LIMIT,
                ctlLow,
                ctlHigh))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the group ratios into MSR_TURBO_RATIO_LIMIT and their core-count boundaries into
        /// MSR_TURBO_RATIO_LIMIT1, byte for byte. Example: values 51,49 with indexs 2,10 give ratio
        /// bytes 51,49 and boundary bytes 2,10. Unused upper bytes stay zero, which
        /// updateCoreRatios reads as the end marker.
        /// </summary>
        private bool setCoreRatiosByRange(List<int> ratios, List<int> values, List<int> indexs)
        {
            // Stretches the last group to the full core count when fewer ratios were supplied, so
            // cores past the list keep running at the last ratio.
            if (_supportCoreCount > ratios.Count)
            {
                indexs[indexs.Count - 1] = _supportCoreCount;
            }

            ulong ratio = 0;
            ulong ratio2 = 0;
            int count = values.Count;
            ulong num = 0;
            for (int i = 0; i < 8; i++)
            {
                if (count <= 0)
                    break;

                num = (ulong)values[i] << i * 8;
                ratio = ratio | num;

                num = (ulong)indexs[i] << i * 8;
                ratio2 = ratio2 | num;

                count--;
            }

            uint ctlLow, ctlHigh;
            ctlLow = (uint)ratio;
            ctlHigh = (uint)(ratio >> 32);
            if (!Ring0.Wrmsr((uint)MSR_PROCESSOR.MSR_TURBO_RATIO_LIMIT,
                ctlLow,
                ctlHigh))
            {
                return false;
            }

            ctlLow = (uint)ratio2;
            ctlHigh = (uint)(ratio2 >> 32);
            if (!Ring0.Wrmsr((uint)MSR_PROCESSOR.MSR_TURBO_RATIO_LIMIT1,
                ctlLow,
                ctlHigh))
            {
                return false;
            }
            return true;
        }

        public int CoreRatioStage { get; private set; }

        public int[] CoreRatioRange
        {
            get
            {
                return _coreRatioRange;
            }
        }

        /// <summary>
        /// Default and Profile return copies so callers cannot change the stored lists. Profile
        /// yields an empty list and false before any Load, and Current re-reads the MSRs first.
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
                case ValueType.Current:
                    updateCoreRatios();
                    ratios = new List<int>(_coreRatios);
                    return true;
                default:
                    ratios = new List<int>();
                    return false;
            }
        }

        /// <summary>
        /// Requires overclocking support and bit 28 of MSR_PLATFORM_INFO. It validates the list,
        /// writes the turbo ratios in the encoding chosen at startup, applies the first ratio
        /// through setRaceToHalt and mailbox domain 0, then re-reads the hardware. Any failed step
        /// returns false, and writes already made stay in place.
        /// </summary>
        public bool SetCoreRatios(List<int> ratios)
        {
            if (!IsSupportOC)
                return false;

            uint lowOutput, highOutput;
            if (!Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_PLATFORM_INFO, out lowOutput, out highOutput))
            {
                return false;
            }

            if ((lowOutput & 0x10000000) == 0)
                return false;

            List<int> values;
            List<int> indexs;
            if (!isCorrectCoreRatios(ratios, out values, out indexs))
            {
                return false;
            }

            if (_isCoreRangeEnable)
            {
                if (!setCoreRatiosByRange(ratios, values, indexs))
                {
                    return false;
                }
            }
            else
            {
                if (!setCoreRatios(ratios))
                {
                    return false;
                }
            }

            if (!setRaceToHalt(ratios[0]))
            {
                return false;
            }
            if (!setMailbox((byte)0, ratios[0]))
            {
                return false;
            }

            updateCoreRatios();
            // After a change, the core range's current value follows the first core, and the
            // highest ring ratio SetMeshRatio accepts follows the last core's ratio.
            _coreRatioRange[2] = _coreRatios[0];
            _meshRatioRange[2] = _coreRatios[coreCount - 1];
            return true;
        }

        public string MeshName
        {
            get
            {
                return "Ring";
            }
        }

        public int[] MeshRatioRange
        {
            get
            {
                return _meshRatioRange;
            }
        }

        /// <summary>
        /// Builds [min, max, last-core ratio]. The SMBIOS RingMesh entry supplies min, max and
        /// default, with 8 and 83 as fallbacks. A missing or zero default ratio falls back to the
        /// last core's default ratio.
        /// </summary>
        private void initialMeshRatioRange()
        {
            int[] data = new int[3];
            Dictionary<SMBIOS.SystemInfoMode, SMBIOS.InfoStruct> systemInfos = _smbios.SystemInfos;
            if (systemInfos.ContainsKey(SMBIOS.SystemInfoMode.RingMesh))
            {
                data[0] = systemInfos[SMBIOS.SystemInfoMode.RingMesh].Min;
                data[1] = systemInfos[SMBIOS.SystemInfoMode.RingMesh].Max;
                _defaultMeshRatio = systemInfos[SMBIOS.SystemInfoMode.RingMesh].Default;
                if (_defaultMeshRatio == 0)
                    _defaultMeshRatio = _defaultCoreRatios[coreCount - 1];
            }
            else
            {
                data[0] = 8;
                data[1] = 83;

                _defaultMeshRatio = _defaultCoreRatios[coreCount - 1];
            }
            data[2] = _coreRatios[coreCount - 1];

            _meshRatioRange = data;
        }

        /// <summary>
        /// Profile returns whatever Load stored, which is 0 if nothing was loaded, and still
        /// reports true. Every other type reads the low byte of MSR 0x621 and returns false only if
        /// that read fails.
        /// </summary>
        public bool GetMeshRatio(out int ratio, ValueType valueType = ValueType.Current)
        {
            ratio = 0;
            switch (valueType)
            {
                case ValueType.Default:
                    ratio = _defaultMeshRatio;
                    return true;
                case ValueType.Profile:
                    ratio = _profileMeshRatios;
                    return true;
                default:
                    uint ctlLow, ctlHigh;
                    if (Ring0.Rdmsr(0x621, out ctlLow, out ctlHigh))
                    {
                        ratio = (int)ctlLow & 0xFF;
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Accepts ratios from MeshRatioRange[0] up to the last core's current ratio. It replaces
        /// only the low byte of MSR_RING_RATIO_LIMIT and keeps its other bits, then copies the
        /// ratio into mailbox domain 2.
        /// </summary>
        public bool SetMeshRatio(int ratio)
        {
            if (!IsSupportOC)
                return false;

            if (ratio < MeshRatioRange[0] || ratio > MeshRatioRange[2])
            {
                return false;
            }

            uint ctlLow, ctlHigh;
            if (!Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_RING_RATIO_LIMIT, out ctlLow, out ctlHigh))
            {
                return false;
            }

            ctlLow &= 0xFFFFFF00;
            ctlLow |= (uint)(ratio & 0xFF);

            if (!Ring0.Wrmsr((uint)MSR_PROCESSOR.MSR_RING_RATIO_LIMIT, ctlLow, ctlHigh))
            {
                return false;
            }

            if (!setMailbox(2, ratio))
                return false;

            // Reads the effective ring ratio back; if it differs from the request, the
            // ring-to-core offset is switched off and the ratio is read again.
            if (GetMeshRatio(out int oCRatio, ValueType.Current))
            {
                if (ratio == oCRatio)
                    return true;

                if (disableRingToCoreOffset())
                {
                    if (GetMeshRatio(out oCRatio, ValueType.Current))
                    {
                        return true;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Sets bit 1 of the OFFSET_DISABLE mailbox word and keeps its other bits. Returns true
        /// only when the bit was clear and the write succeeded; an already set bit, or any failed
        /// access, returns false.
        /// </summary>
        private bool disableRingToCoreOffset()
        {
            uint ctlLow;
            if (Ring0.getOverclockingMailbox((byte)Mailbox.OFFSET_DISABLE, 0, 0, out ctlLow))
            {
                uint offsetDisableCtrl = ctlLow;
                if ((ctlLow & 2) == 0)
                {
                    offsetDisableCtrl |= 2;
                    if (Ring0.setOverclockingMailbox((byte)Mailbox.OFFSET_DISABLE_RAW, (byte)0, 0, offsetDisableCtrl))
                        return true;
                }
            }
            return false;
        }

        public List<IVoltageCtrl> VoltageControls
        {
            get
            {
                return _voltageContorls;
            }
        }

        public bool IsSupportOC
        {
            get
            {
                return _isSupportOC;
            }
        }

        public bool IsSupportOV
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Adds a Vcore control only when a mailbox voltage read for domain 0 succeeds, and a VGT
        /// control only when the PCI word at bus 0, device 2, function 0 equals 0x8086 and a domain
        /// 1 read succeeds. So the list may hold zero, one or two controls. Ranges come from SMBIOS
        /// when all needed entries exist, otherwise from fixed fallbacks that widen in extreme OC
        /// mode.
        /// </summary>
        private void initialVoltageCtrl()
        {
            _voltageContorls = new List<IVoltageCtrl>();
            Dictionary<SMBIOS.SystemInfoMode, SMBIOS.InfoStruct> systemInfo = _smbios.SystemInfos;
            var superIO = _mainboard.SuperIO;
            var coreMailboxCtrl = new MailboxVolCtrl(0);
            bool isOverride;
            ushort targetVoltage, offsetVoltage;
            if (coreMailboxCtrl.GetVoltage(out isOverride, out targetVoltage, out offsetVoltage))
            {
                var voltage = new ISL69138("Vcore", 0xCA, 1, superIO, 2, ControlMode.OverrideTarget);
                if (systemInfo.ContainsKey(SMBIOS.SystemInfoMode.VcoreOverrideTarget))
                {
                    var getInfo = systemInfo[SMBIOS.SystemInfoMode.VcoreOverrideTarget];
                    // Step size is 1 here and in every range below; the last argument is the
                    // default value.
                    voltage.SetControlRange(getInfo.Min, getInfo.Max, 1, getInfo.Default);
                }
                else
                {
                    voltage.SetControlRange(800, _smbios.IsExtremeOCMode ? 2000 : 1500, 1, 1200);
                }

                var combo2 = new ComboVoltage2("Vcore", coreMailboxCtrl, voltage, ControlMode.Default);
                if (systemInfo.ContainsKey(SMBIOS.SystemInfoMode.VcoreAdaptiveTarget)
                    && systemInfo.ContainsKey(SMBIOS.SystemInfoMode.VcoreAdaptiveOffset)
                    )
                {
                    var getInfo = systemInfo[SMBIOS.SystemInfoMode.VcoreAdaptiveTarget];
                    combo2.SetControlRange(ControlMode.AdaptiveTarget, getInfo.Min, getInfo.Max, 1, getInfo.Default);
                    combo2.VoltageLimit = getInfo.Max;
                    var getInfo2 = systemInfo[SMBIOS.SystemInfoMode.VcoreAdaptiveOffset];
                    // The offset minimum is stored as a magnitude in the low 15 bits and negated
                    // here; for example, 0x81F4 masks to 500 and becomes -500.
                    int min = -(getInfo2.Min & 0x7FFF);
                    combo2.SetControlRange(ControlMode.AdaptiveOffset, min, getInfo2.Max, 1, getInfo2.Default);
                }
                else
                {
                    // Fallback adaptive target range is 800 to 1500, or 800 to 1720 in extreme OC
                    // mode, and VoltageLimit follows the same upper bound.
                    combo2.SetControlRange(ControlMode.AdaptiveTarget, 800, _smbios.IsExtremeOCMode ? 1720 : 1500, 1, 0);
                    combo2.VoltageLimit = _smbios.IsExtremeOCMode ? 1720 : 1500;
                    combo2.SetControlRange(ControlMode.AdaptiveOffset, -500, _smbios.IsExtremeOCMode ? 500 : 300, 1, 0);
                }
                _voltageContorls.Add(combo2);
            }

            ushort vendorID;
            if (Ring0.ReadPciConfigWord(Ring0.GetPciAddress(0, 2, 0), 0, out vendorID))
            {
                if (vendorID == 0x8086)
                {
                    var gtMailboxCtrl = new MailboxVolCtrl(1);
                    if (gtMailboxCtrl.GetVoltage(out isOverride, out targetVoltage, out offsetVoltage))
                    {
                        var gtVoltage = new ComboVoltage("VGT", gtMailboxCtrl, superIO, 13, ControlMode.Default);
                        // All three VGT entries must exist; if any one is missing, all three
                        // ranges use the fallbacks below.
                        if (systemInfo.ContainsKey(SMBIOS.SystemInfoMode.VGTAdaptiveTarget)
                            && systemInfo.ContainsKey(SMBIOS.SystemInfoMode.VGTAdaptiveOffset)
                            && systemInfo.ContainsKey(SMBIOS.SystemInfoMode.VGTOverrideTarget)
                            )
                        {
                            var getInfo = systemInfo[SMBIOS.SystemInfoMode.VGTAdaptiveTarget];
                            gtVoltage.SetControlRange(ControlMode.AdaptiveTarget, getInfo.Min, getInfo.Max, 1, getInfo.Default);
                            gtVoltage.VoltageLimit = getInfo.Max;
                            var getInfo2 = systemInfo[SMBIOS.SystemInfoMode.VGTAdaptiveOffset];
                            int min = -(getInfo2.Min & 0x7FFF);
                            gtVoltage.SetControlRange(ControlMode.AdaptiveOffset, min, getInfo2.Max, 1, getInfo2.Default);
                            getInfo2 = systemInfo[SMBIOS.SystemInfoMode.VGTOverrideTarget];
                            gtVoltage.SetControlRange(ControlMode.OverrideTarget, getInfo2.Min, getInfo2.Max, 1, getInfo2.Default);
                        }
                        else
                        {
                            gtVoltage.SetControlRange(ControlMode.AdaptiveTarget, 1200, 1500, 1, 0);
                            gtVoltage.VoltageLimit = 1500;
                            gtVoltage.SetControlRange(ControlMode.AdaptiveOffset, -500, _smbios.IsExtremeOCMode ? 500 : 300, 1, 0);
                            gtVoltage.SetControlRange(ControlMode.OverrideTarget, 800, _smbios.IsExtremeOCMode ? 1500 : 1400, 1, 1000);
                        }
                        _voltageContorls.Add(gtVoltage);
                    }
                }
            }
        }

        public float PackageTemperature { get; private set; }

        public int[] Multipliers { get; private set; }

        public float[] CoreClocks { get; private set; }

        public float[] CoreVoltages { get; private set; }

        public float[] CoreTemperatures { get; private set; }

        public float BusClock { get; private set; }

        public float MeshClock { get; private set; }

        public void UpdateMonitor()
        {
            this.Update();
        }

        public int Technology { get; private set; }

        public int TjMax { get; private set; }

        public string Revision { get; private set; }

        /// <summary>
        /// Sizes the per-core arrays that Update fills. CoreTemperatures stays empty when bit 0 of
        /// cpuid Data[6, 0] is clear, which makes updateTemperatures do nothing. BusClock starts at
        /// 100 until updateClock reads the mailbox.
        /// </summary>
        private void initialInformation()
        {
            BusClock = 100;
            Multipliers = new int[coreCount];
            CoreClocks = new float[coreCount];
            CoreVoltages = new float[coreCount];
            if ((cpuid[0][0].Data[6, 0] & 1) != 0)
                CoreTemperatures = new float[coreCount];
            else
                CoreTemperatures = new float[0];

            _tjMax = getTjMaxFromMSR();
            // TjMax defaults to 100 and is replaced by bits 16-23 of IA32_TEMPERATURE_TARGET read
            // on whatever thread runs this code; per-core values live separately in _tjMax.
            TjMax = 100;
            uint ctlLow, ctlHigh;
            if (Ring0.Rdmsr((uint)MSR_PROCESSOR.IA32_TEMPERATURE_TARGET, out ctlLow, out ctlHigh))
            {
                TjMax = (int)ctlLow >> 16 & 0xFF;
            }
            // Set to a fixed 14, not read from hardware.
            Technology = 14;

            Revision = getRevision();
        }

        /// <summary>
        /// //tjmax = 100, according to ark.intel.com to fill tj_max information.
        /// </summary>
        /// <returns></returns>
        private float[] getTjMaxFromMSR()
        {
            uint ctlLow, ctlHigh;
            float[] fArray = new float[coreCount];
            for (int i = 0; i < coreCount; i++)
            {
                if (Ring0.RdmsrTx((uint)MSR_PROCESSOR.IA32_TEMPERATURE_TARGET, out ctlLow, out ctlHigh,
                    1UL << cpuid[i][0].Thread))
                {
                    fArray[i] = ctlLow >> 16 & 0xFF;
                }
                else
                {
                    fArray[i] = 100;
                }
            }
            return fArray;
        }

        /// <summary>
        /// The bus clock comes from the EBLCK_F_OUT mailbox reply divided by 1000, so 100000 gives
        /// 100. Each core's clock is its multiplier from bits 8-15 of IA32_PERF_STATUS times that
        /// value; multiplier 49 at 100 gives 4900. A failed read reports the time stamp counter
        /// frequency instead.
        /// </summary>
        private void updateClock()
        {
            uint ctlLow;
            if (Ring0.getOverclockingMailbox((byte)Mailbox.EBLCK_F_OUT, 0, 0, out ctlLow))
            {
                BusClock = ctlLow / 1000f;
            }

            float busClock = BusClock;
            uint ctlLow2;
            uint ctlHigh;
            uint lowOutput = 0;
            for (int i = 0; i < coreCount; i++)
            {
                System.Threading.Thread.Sleep(1);
                float core;
                if (Ring0.RdmsrTx((uint)MSR_PROCESSOR.IA32_PERF_STATUS, out ctlLow2, out ctlHigh, 1UL << cpuid[i][0].Thread))
                {
                    lowOutput = ctlLow2 >> 8 & 0xFF;
                    core = lowOutput * busClock;
                }
                else
                {
                    core = (float)TimeStampCounterFrequency;
                }

                Multipliers[i] = (int)lowOutput;
                CoreClocks[i] = core;
            }

            // The ring clock uses only the low 7 bits of MSR 0x621; 45 at bus clock 100 gives
            // 4500. It is skipped when the bus clock is not positive.
            if (busClock > 0 && Ring0.Rdmsr(0x621, out ctlLow, out ctlHigh))
            {
                MeshClock = busClock * ((byte)ctlLow & 127);
            }
        }

        /// <summary>
        /// The voltage is bits 32-47 of IA32_PERF_STATUS in units of 1/8192 V, taken to whole
        /// millivolts first: 10240 gives 1250 mV, stored as 1.25. A core whose read fails keeps its
        /// previous value.
        /// </summary>
        private void updateVoltages()
        {
            int vcore = 0;
            for (int i = 0; i < coreCount; i++)
            {
                uint ctlLow, ctlHigh;
                if (Ring0.RdmsrTx((uint)MSR_PROCESSOR.IA32_PERF_STATUS, out ctlLow, out ctlHigh, 1UL << cpuid[i][0].Thread))
                {
                    vcore = (int)((ctlHigh & 0xFFFF) * 1000) / 8192;
                    CoreVoltages[i] = vcore / 1000f;
                }
            }
        }

        /// <summary>
        /// A core's temperature is its TjMax minus the distance-to-TjMax in bits 16-22 of
        /// IA32_THERM_STATUS, taken only when the valid bit 31 is set; TjMax 100 and distance 35
        /// give 65. Otherwise 0 is reported.
        /// </summary>
        private void updateTemperatures()
        {
            float temperature = 0;
            for (int i = 0; i < CoreTemperatures.Length; i++)
            {
                uint ctlLow, ctlHigh;
                if (Ring0.RdmsrTx((uint)MSR_PROCESSOR.IA32_THERM_STATUS, out ctlLow, out ctlHigh, 1UL << cpuid[i][0].Thread)
                    && (ctlLow & 0x80000000) != 0)
                {
                    float deltaT = (ctlLow & 0x7F0000) >> 16;
                    float tjMax = _tjMax[i];
                    float tSlope = 1;
                    temperature = tjMax - tSlope * deltaT;
                }
                else
                {
                    temperature = 0;
                }
                CoreTemperatures[i] = temperature;
            }
        }

        /// <summary>
        /// Compares the CPUID signature in Data[1, 0] with each table entry's base plus revision
        /// and returns the first matching label, or an empty string when none matches.
        /// </summary>
        private string getRevision()
        {
            if (_processorRevisionTable.Count == 0)
            {
                _processorRevisionTable.Add(new ProcessorRevision() { cpuidData = 0xA0650, revision = 0, revisionStr = "G0" });
                _processorRevisionTable.Add(new ProcessorRevision() { cpuidData = 0xA0650, revision = 1, revisionStr = "P0" });
                _processorRevisionTable.Add(new ProcessorRevision() { cpuidData = 0xA0650, revision = 2, revisionStr = "R1" });
                _processorRevisionTable.Add(new ProcessorRevision() { cpuidData = 0xA0650, revision = 3, revisionStr = "G1" });
                _processorRevisionTable.Add(new ProcessorRevision() { cpuidData = 0xA0650, revision = 4, revisionStr = "P1" });
                _processorRevisionTable.Add(new ProcessorRevision() { cpuidData = 0xA0650, revision = 5, revisionStr = "Q0" });
            }
            string value = "";
            uint ctlLow;
            ctlLow = cpuid[0][0].Data[1, 0];
            foreach (ProcessorRevision rev in _processorRevisionTable)
            {
                if (ctlLow == rev.cpuidData + rev.revision)
                {
                    value = rev.revisionStr;
                    break;
                }
            }

            return value;
        }

        /// <summary>
        /// Same decoding as updateVoltages but returns whole millivolts, read on whichever thread
        /// runs the call, with 0 if the read fails.
        /// </summary>
        public int ReadVcoreVoltage()
        {
            int vcore = 0;
            uint ctlLow, ctlLow2;
            if (Ring0.Rdmsr((uint)MSR_PROCESSOR.IA32_PERF_STATUS, out ctlLow, out ctlLow2))
            {
                vcore = (int)((ctlLow2 & 0xFFFF) * 1000) / 8192;
            }
            return vcore;
        }

        #region Profile

        /// <summary>
        /// Built on first access from the microarchitecture name plus IsSupportOC and the core
        /// count, then cached; the cached conditions do not change if IsSupportOC changes later.
        /// </summary>
        public ELeetXSetting.ProfileType ProfileType
        {
            get
            {
                if (_profileType.Type == null)
                {
                    _profileType.Type = this.GenericCPU.SupportMicroArchitecture.ToString();
                    _profileType.Conditions = new List<string>();
                    _profileType.Conditions.Add("IsSupportOC=" + IsSupportOC.ToString());
                    _profileType.Conditions.Add("CoreCount=" + coreCount.ToString());
                }

                return _profileType;
            }
        }

        /// <summary>
        /// LoadProfile
        /// </summary>
        /// <param name="profile">VID_C0=False,None,Auto
        /// VID_GT=True,None,Auto
        /// CoreRatios=49,49,51,51,49,49,49,49
        /// MeshRatios=45</param>
        public void Load(List<string> profile)
        {
            Dictionary<string, string> profile2 = new Dictionary<string, string>();
            string[] items, value;
            foreach (string item in profile)
            {
                items = item.Split('=');
                profile2.Add(items[0], items[1]);
            }

            if (IsSupportOV)
            {
                foreach (IVoltageCtrl ctrl in _voltageContorls)
                {
                    if (profile2.ContainsKey(ctrl.Name))
                    {
                        value = profile2[ctrl.Name].Split(',');
                        ctrl.IsOverrideUI = (value[0] == "True") ? true : false;
                        ctrl.VoltageUI = value[1];
                        ctrl.OffsetUI = value[2];
                    }
                }
            }

            if (IsSupportOC)
            {
                if (profile2.ContainsKey(CORE_RATIOS))
                {
                    value = profile2[CORE_RATIOS].Split(',');
                    List<int> ratios = new List<int>();
                    for (int i = 0; i < value.Length; i++)
                    {
                        ratios.Add(int.Parse(value[i]));
                    }
                    _profileCoreRatios = new List<int>(ratios);
                }

                if (profile2.ContainsKey(MESH_RATIOS))
                {
                    _profileMeshRatios = int.Parse(profile2[MESH_RATIOS]);
                }
            }
        }

        /// <summary>
        /// Writes one "name=override,voltage,offset" line per voltage control, followed by the core
        /// ratio list and the ring ratio when overclocking is supported, in the format Load reads
        /// back.
        /// </summary>
        public void Save(out List<string> profile)
        {
            profile = new List<string>();

            string value;
            if (IsSupportOV)
            {
                foreach (IVoltageCtrl ctrl in _voltageContorls)
                {
                    value = ctrl.Name + "=";
                    value += ctrl.IsOverride.ToString() + ",";

                    // The voltage part comes from the override target when the control is in
                    // override mode, otherwise from the default mode; with no items for that mode,
                    // "0" is written.
                    ControlMode mode = ctrl.IsOverride ? ControlMode.OverrideTarget : ControlMode.Default;
                    List<string> uiTags = ctrl.GetItems(mode);
                    if (uiTags == null)
                    {
                        value += "0,";
                    }
                    else
                    {
                        int index = ctrl.GetItemsIndex(mode, false);
                        value += uiTags[index] + ",";
                    }

                    List<string> uiTags2 = ctrl.GetItems(ControlMode.AdaptiveOffset);
                    int index2 = ctrl.GetItemsIndex(ControlMode.AdaptiveOffset, false);
                    value += uiTags2[index2];
                    profile.Add(value);
                }
            }

            if (IsSupportOC)
            {
                updateCoreRatios();
                List<int> core;
                // Uses the Current value type, so the saved list is what the MSRs hold now, not
                // any loaded profile.
                if (GetCoreRatios(out core))//break down the core ratios.
                {
                    value = CORE_RATIOS + "=";
                    for (int i = 0; i < core.Count; i++)
                    {
                        value += core[i].ToString();
                        if (i < core.Count - 1)
                        {
                            value += ",";
                        }
                    }
                    profile.Add(value);
                }

                // Saves the ratio read live from MSR 0x621; if that read fails, no MeshRatios line
                // is written.
                if (GetMeshRatio(out int mesh))
                {
                    value = MESH_RATIOS + "=" + mesh.ToString();
                    profile.Add(value);
                }
            }
        }

        #endregion
    }
}
