/*
 * Drives a Rocket Lake processor through model-specific registers and the overclocking mailbox,
 * reached via Ring0. It reads per-core clocks, voltages and temperatures, and it reads and writes
 * the per-core turbo ratios and the ring ratio. The constructor reads the ratios and ranges, then
 * the fixed information, then the first sample, and Update refreshes the sample. CreateVoltageCtrl
 * builds the Vcore and VGT controls, which Load and Save use, so it must run before either.
 * Profiles are lines of the form key=value, handed to the per-core controller when one accepts
 * them. CpuUtility holds the ratio writes done per thread or through the mailbox.
 */
using MyNetLibrary;
using MyNetLibrary.WinRing0;
using Z590Lib.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Z590Lib.Hardware.PerCore;
using Z590Lib.Hardware.Mainboard;

namespace Z590Lib.Hardware.CPU
{
    /// <summary>
    /// Acts as the CPU hardware node, the overclocking target and a profile source. All hardware
    /// access goes through Ring0, and results are cached in the fields below.
    /// </summary>
    class RocketLakeCPU : IHardware, ISupportCPU, IProfile
    {
        /// <summary>
        /// One entry of the stepping table that getRevision searches. An entry matches when the
        /// CPUID signature equals cpuidData plus revision.
        /// </summary>
        public struct ProcessorRevision
        {
            public uint cpuidData;
            public byte revision;
            public string revisionStr;
        }

        /// <summary>
        /// Every initialisation step is skipped when the controller has no mainboard, which leaves
        /// the arrays null and the ranges unset. Otherwise the order matters: initialRatios fills
        /// _coreRatios, which the range setup reads. initialInformation allocates the sample arrays
        /// and _tjMax, which Update writes into and reads.
        /// </summary>
        public RocketLakeCPU(int processorIndex, CPUID[][] cpuid)
        {
            var control = ELeetXCtrl.Instance;
            if (control.Mainboard == null)
            {
                return;
            }
            _mainboard = control.Mainboard;
            SupportMicroArchitecture = MicroArchitecture.RocketLake;
            CPUIDs = cpuid;
            _smbios = SMBIOS.Instance;
            _smbus = SMBUS.SMBUS.Instance;
            // Each element of the outer CPUID array is one core, and its inner array holds that
            // core's threads.
            _coreCount = cpuid.Length;
            initialRatios();
            initialInformation();
            Update();
        }

        private SMBIOS _smbios;
        private SMBUS.SMBUS _smbus;
        private IMainboard _mainboard;

        

        public string Name => CPUIDs[0][0].Name;

        public HardwareType HardwareType => HardwareType.CPU;

        public IHardware[] SubHardware => new IHardware[0];

        /// <summary>
        /// Set equal to _coreCount. setCoreRatiosByRange uses it to stretch the last run so it
        /// covers every core.
        /// </summary>
        private int _supportCoreCount;
        /// <summary>
        /// Holds true when the run-index register can be read. SetCoreRatios then writes ratios as
        /// runs with end indexes rather than as one byte per core.
        /// </summary>
        private bool _isCoreRangeEnable;


        /// <summary>
        /// Factory default ratio per core, read from the mailbox. Any slot the mailbox did not fill
        /// stays 0.
        /// </summary>
        private int[] _defaultCoreRatios;

        /// <summary>
        /// The live per-core ratios. updateCoreRatios replaces this list only when it decodes
        /// exactly _coreCount entries.
        /// </summary>
        private List<int> _coreRatios = new List<int>();

        private int _defaultMeshRatio;

        /// <summary>
        /// TjMax per core, read once at start. updateTemperatures subtracts each sensor reading
        /// from it.
        /// </summary>
        private float[] _tjMax;

        private List<ProcessorRevision> _processorRevisionTable = new List<ProcessorRevision>();

        private int _coreCount;

        /// <summary>
        /// Holds three values: index 0 is the minimum, index 1 the maximum, and index 2 the current
        /// ratio of the first core.
        /// </summary>
        private int[] _coreRatioRange;

        /// <summary>
        /// Laid out like _coreRatioRange, except index 2 is the current ratio of the last core.
        /// SetMeshRatio uses that value as its upper bound.
        /// </summary>
        private int[] _meshRatioRange;

        /// <summary>
        /// Stays null until CreateVoltageCtrl runs. Load and Save iterate this list without a null
        /// check.
        /// </summary>
        private List<IVoltageCtrl> _voltageContorls;

        private bool _isSupportOC;

        private const string CORE_RATIOS = "CoreRatios";
        private const string MESH_RATIOS = "MeshRatios";

        /// <summary>
        /// Filled only by Load. GetCoreRatios reports failure for ValueType.Profile while this is
        /// null.
        /// </summary>
        private List<int> _profileCoreRatios;
        private int _profileMeshRatios;

        private ProfileSetting.ProfileType _profileType;

        private IPerCoreCtrl _perCore;

        public void Close()
        {
        }

        public void Update()
        {
            updateClock();
            updateTemperatures();
            updateVoltages();
        }

        #region [Common]
        public MicroArchitecture SupportMicroArchitecture { get; private set; }
        public int MaxTDP { get; private set; }

        public CPUID[][] CPUIDs { get; private set; }
        public int CoreCount => _coreCount;

        /// <summary>
        /// Assumes that every core has as many threads as core 0.
        /// </summary>
        public int ThreadCount => _coreCount * CPUIDs[0].Length;

        #endregion

        #region [CPU overclock]

        public int CoreRatioStage { get; private set; }

        public int[] CoreRatioRange => _coreRatioRange;

        public int[] MeshRatioRange => _meshRatioRange;

        public string MeshName => "Ring";

        public List<IVoltageCtrl> VoltageControls => _voltageContorls;

        public bool IsSupportOC => _isSupportOC;

        public bool IsSupportOV => true;
        #endregion

        /// <summary>
        /// Returns millivolts from bits 32 to 47 of MSR 198h, scaled by 1000/8192 with integer
        /// division. For example, a field of 9830 gives 9830000 / 8192 = 1199.
        /// </summary>
        public int ReadVcoreVoltage()
        {
            var result = 0;
            uint lowerV;
            uint HigherV;
            if (Ring0.Rdmsr(0x198, out lowerV, out HigherV))
            {
                result = (int)((HigherV & 0xFFFF) * 1000) / 8192;
            }
            return result;
        }

        public int[] Multipliers { get; private set; }

        public float[] CoreClocks { get; private set; }

        public float[] CoreVoltages { get; private set; }

        public float[] CoreTemperatures { get; private set; }

        public float BusClock { get; private set; }
        public float MeshClock { get; private set; }

        public void UpdateMonitor()
        {
            Update();
        }

        public int Technology { get; private set; }
        public int TjMax { get; private set; }
        public string Revision { get; private set; }

        #region [Core Ratio]
        /// <summary>
        /// Reads the overclocking capability first. If the mailbox query fails, _isSupportOC stays
        /// false. The ratio reads must come before the range setup, because both ranges take their
        /// third value from _coreRatios.
        /// </summary>
        private void initialRatios()
        {
            _supportCoreCount = _coreCount;
            uint eax;
            var isSupport = Ring0.getOverclockingMailbox(0x1, 0x0, 0x0, out eax);
            if (isSupport)
            {
                // Bit 8 of the mailbox reply marks overclocking as supported.
                this._isSupportOC = (eax & 0x100) > 0;
            }
            _isCoreRangeEnable = isCoreRangeEnable();
            getDefaultCoreRatios();
            updateCoreRatios();
            initialCoreRatioRange();
            initialMeshRatioRange();
        }

        /// <summary>
        /// Only checks whether the register can be read at all. Its contents are ignored.
        /// </summary>
        private bool isCoreRangeEnable()
        {
            uint eax, edx;
            if (Ring0.Rdmsr(0x1AE, out eax, out edx))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The minimum starts from SMBIOS, or 8 when SMBIOS has no entry. When MSR_PLATFORM_INFO
        /// can be read, bits 8 to 15 of its low half replace that minimum. For example, a low half
        /// of 0x00000800 gives a minimum of 8.
        /// </summary>
        private void initialCoreRatioRange()
        {
            var result = new int[3];
            var infos = _smbios.SystemInfos;
            if (infos.ContainsKey(SMBIOS.SystemInfoMode.Core0Ratio))
            {
                result[0] = infos[SMBIOS.SystemInfoMode.Core0Ratio].Min;
                result[1] = infos[SMBIOS.SystemInfoMode.Core0Ratio].Max;
            }
            else
            {
                result[0] = 8;
                result[1] = 83;
            }
            uint eax, edx;
            if (Ring0.Rdmsr(0xCE, out eax, out edx)) //MSR_PLATFORM_INFO(CEh)
            {
                result[0] = (int)(eax >> 8) & 0xFF;
            }
            // Requires _coreRatios to be filled, so updateCoreRatios must have run before this.
            result[2] = _coreRatios[0];
            _coreRatioRange = result;
        }

        /// <summary>
        /// Each mailbox segment returns four ratios, one per byte with the lowest byte first.
        /// Segment 0 covers cores 0 to 3, segment 1 covers cores 4 to 7, and so on. The loop stops
        /// once every core is filled or the first time the mailbox fails.
        /// </summary>
        private void getDefaultCoreRatios()
        {
            int ratioIndex = 0;
            byte indexSeg = 0;
            _defaultCoreRatios = new int[_coreCount];
            while (ratioIndex < _coreCount)
            {
                uint edx;
                if (Ring0.getOverclockingMailbox(0x2, indexSeg, 0x0, out edx))
                {
                    for (int i = 0; i < 4; i++)
                    {
                        _defaultCoreRatios[ratioIndex] = (int)(edx >> (i * 8)) & 0xFF;
                        ratioIndex++;
                        if (ratioIndex == _coreCount)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    break;
                }
                indexSeg++;
            }
        }

        /// <summary>
        /// Decodes two layouts. With at most eight cores and an index of 0, byte i of the value is
        /// core i's ratio. Otherwise byte i of the value is the ratio of run i, and byte i of the
        /// index is the 1-based last core of that run.
        /// </summary>
        private void updateCoreRatios()
        {
            ulong value, index;
            if (readCoreRatio(out value, out index))
            {
                var tempRatios = new List<int>();
                // In the per-core layout a zero byte repeats the previous core's ratio. For
                // example, bytes 50,50,48,0 give 50,50,48,48.
                if (_coreCount <= 8 && index == 0)
                {
                    int lastRatio = 0;
                    for (int i = 0; i < _coreCount; i++)
                    {
                        int currentRatio = (int)((value >> (i * 8)) & 0xFF);
                        if (currentRatio == 0)
                        {
                            currentRatio = lastRatio;
                        }
                        else
                        {
                            lastRatio = currentRatio;
                        }
                        tempRatios.Add(currentRatio);
                    }
                    _coreRatios = tempRatios;
                    return;
                }
                // Traces the run layout: with 8 cores, values 50,48,46 and index 2,4,8 give cores
                // 1 to 2 at 50, cores 3 to 4 at 48 and cores 5 to 8 at 46. An end beyond
                // _coreCount is clamped to it. An end below indexStart adds nothing.
                int indexStart = 1;
                for (int i = 0; i < 8; i++)
                {
                    int indexEnd = (int)((index >> (i * 8)) & 0xFF);
                    int tempValue = (int)((value >> (i * 8)) & 0xFF);
                    // A run with a zero ratio and an end of 0 or FFh ends the decoding. The
                    // remaining cores are then filled by the padding step below.
                    if ((indexEnd == 0xFF && tempValue == 0) || (indexEnd == 0 && tempValue == 0)) // invalid segment
                    {
                        indexStart = tempRatios.Count;
                        indexEnd = _coreCount;
                        tempValue = tempRatios[tempRatios.Count - 1];
                        break;
                    }
                    if (indexEnd > _coreCount)
                    {
                        indexEnd = _coreCount;
                    }
                    for (int valueIndex = indexStart; valueIndex <= indexEnd; valueIndex++)
                    {
                        tempRatios.Add(tempValue);
                    }
                    indexStart = indexEnd + 1;
                    if (indexStart > _coreCount)
                    {
                        break;
                    }

                }
                // Cores after the last valid run take the last decoded ratio.
                if (tempRatios.Count < _coreCount)
                {
                    int lastRatio = tempRatios[tempRatios.Count - 1];
                    while (tempRatios.Count < _coreCount)
                    {
                        tempRatios.Add(lastRatio);
                    }
                }
                if (tempRatios.Count == _coreCount)
                {
                    _coreRatios = tempRatios;
                }
            }
        }

        /// <summary>
        /// Reads the ratio register (1ADh) and the run-index register (1AEh), joining each pair of
        /// halves with the second half as the upper 32 bits. When the index cannot be read but
        /// there are at most eight cores, it still succeeds with an index of 0, which selects the
        /// per-core layout.
        /// </summary>
        private bool readCoreRatio(out ulong value, out ulong index)
        {
            value = index = 0;
            uint eaxValue, edxValue, eaxIndex, edxIndex;
            if (Ring0.Rdmsr(429, out eaxValue, out edxValue)) //0x1AD
            {
                value = (((ulong)edxValue) << 32) | eaxValue;

                if (Ring0.Rdmsr(430, out eaxIndex, out edxIndex)) //0x1AE
                {
                    index = (((ulong)edxIndex) << 32) | eaxIndex;
                    return true;
                }
                if (_coreCount <= 8)
                {
                    index = 0;
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Builds the segment form of a per-core list. Ratios must never rise from one core to the
        /// next, the first must lie within the range minimum and maximum, and the others must be at
        /// least the minimum. Each run start index is also the 1-based end of the run before it.
        /// For example, 50,50,48,48,46,46,46,46 gives values 50,48,46 and indexs 2,4,8.
        /// </summary>
        private bool isCorrectCoreRatios(List<int> ratios, out List<int> values, out List<int> indexs)
        {
            values = new List<int>();
            indexs = new List<int>();
            if (ratios[0] > CoreRatioRange[1] || ratios[0] < CoreRatioRange[0])  // check range
            {
                return false;
            }
            int tempValue = ratios[0];
            values.Add(tempValue);
            for (int i = 1; i < _coreCount && i < ratios.Count; i++)
            {
                if (ratios[i] > tempValue || ratios[i] < CoreRatioRange[0])  // check range
                {
                    return false;
                }
                if (ratios[i] != tempValue)  // find value
                {
                    values.Add(ratios[i]);
                    indexs.Add(i);
                }
                tempValue = ratios[i];
            }
            indexs.Add(_coreCount);
            // The value and index registers each hold eight bytes, so at most eight distinct runs
            // can be written.
            if (values.Count > 8)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Packs ratio i into byte i, with the first core in the lowest byte. For example, 50,50,48
        /// becomes 0x303232. The low 32 bits are passed first and the high 32 bits second.
        /// </summary>
        private bool setCoreRatios(List<int> ratios)
        {
            ulong value = 0; ulong ratio = 0;
            for (int i = 0; i < ratios.Count; i++)
            {
                ratio = (ulong)(ratios[i]) << (i * 8);
                value = value | ratio;
            }
            uint edxValue = (uint)value;
            uint edxIndex = (uint)(value >> 32);
            if (!Ring0.Wrmsr(429, edxValue, edxIndex))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Packs each run's ratio into the value register and its 1-based end into the index
        /// register, one byte per run. For example, values 50,48,46 give 0x2E3032 and indexs 2,4,8
        /// give 0x080402. The value register is written first, so a failed index write leaves the
        /// new value in place.
        /// </summary>
        private bool setCoreRatiosByRange(List<int> ratios, List<int> values, List<int> indexs)
        {
            // When the caller passed fewer ratios than there are cores, the last run is widened to
            // every core. This changes the caller's indexs list.
            if (_supportCoreCount > ratios.Count)
            {
                indexs[indexs.Count - 1] = _supportCoreCount;
            }
            ulong value = 0; ulong index = 0;
            int count = values.Count;
            ulong mask = 0;
            for (int i = 0; i < 8; i++)
            {
                if (count <= 0)
                {
                    break;
                }
                mask= (ulong)(values[i])<<(i*8);
                value |= mask;
                mask = (ulong)(indexs[i]) << (i * 8);
                index |= mask;
                count--;
            }
            uint edxValue = (uint)value;
            uint edxIndex = (uint)(value >> 32);
            if (!Ring0.Wrmsr(429,edxValue , edxIndex))
            {
                return false;
            }
            edxValue = (uint)index;
            edxIndex = (uint)(index >> 32);
            if (!Ring0.Wrmsr(430, edxValue, edxIndex))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The default comes from SMBIOS. When SMBIOS has no entry, or its default is 0, the last
        /// core's factory ratio is used instead. The third value is the last core's current ratio,
        /// so with a minimum of 8 and a current ratio of 46, SetMeshRatio accepts 8 to 46.
        /// </summary>
        private void initialMeshRatioRange()
        {
            var result = new int[3];
            var infos = _smbios.SystemInfos;
            if (infos.ContainsKey(SMBIOS.SystemInfoMode.RingMesh))
            {
                result[0] = infos[SMBIOS.SystemInfoMode.RingMesh].Min;
                result[1] = infos[SMBIOS.SystemInfoMode.RingMesh].Max;
                _defaultMeshRatio = infos[SMBIOS.SystemInfoMode.RingMesh].Default;
                if (_defaultMeshRatio == 0)
                {
                    _defaultMeshRatio = _defaultCoreRatios[_coreCount - 1];
                }
            }
            else
            {
                result[0] = 8;
                result[1] = 83;
                _defaultMeshRatio = _defaultCoreRatios[_coreCount - 1];
            }
            result[2] = _coreRatios[_coreCount - 1];
            _meshRatioRange = result;
        }
        #endregion


        #region [Clocks, Voltage, and Temperature]
        /// <summary>
        /// Mailbox command 5 gives the bus clock, with the reply divided by 1000. For example,
        /// 100000 gives 100. Each core's ratio is read from bits 8 to 15 of MSR 198h on that core's
        /// first thread. As elsewhere, the first out argument receives the low 32 bits.
        /// </summary>
        private void updateClock()
        {
            uint eax;
            if (Ring0.getOverclockingMailbox(0x5, 0x0, 0x0, out eax))
            {
                BusClock = (float)eax / 1000f;
            }
            float clock = BusClock;
            uint ratio = 0;
            uint edxValue, eaxValue;
            // ratio and coreClock are declared outside the loop. A core whose read fails therefore
            // repeats the previous core's values, or 0 and 100 for the first core.
            float coreClock = 100;
            for (int processor = 0; processor < _coreCount; processor++)
            {
                // Waits one millisecond before each per-thread read.
                System.Threading.Thread.Sleep(1);
                if (Ring0.RdmsrTx(0x198, out edxValue, out eaxValue, 1ul << this.CPUIDs[processor][0].Thread))
                {
                    ratio = ((edxValue >> 8) & 0xFF);
                    coreClock = (float)ratio * clock;
                }
                Multipliers[processor] = (int)ratio;
                CoreClocks[processor] = coreClock;
            }
            // The ring clock is the bus clock times the low seven bits of MSR 621h. For example,
            // 100 × 43 = 4300.
            if (clock > 0 && Ring0.Rdmsr(0x621, out edxValue, out eaxValue))
            {
                MeshClock = clock * (float)(edxValue & 0x7F);
            }
        }

        /// <summary>
        /// Uses the same scaling as ReadVcoreVoltage, but per core and stored in volts. For
        /// example, a field of 9830 stores 1.199. A core whose read fails keeps its last value.
        /// </summary>
        private void updateVoltages()
        {
            int voltage = 0;
            for (int core = 0; core < _coreCount; core++)
            {
                uint lo, hi;
                if (Ring0.RdmsrTx(0x198, out lo, out hi, 1ul << this.CPUIDs[core][0].Thread))
                {
                    voltage = (int)(((hi + 0) & 0xFFFF) * 1000) / 8192;
                    CoreVoltages[core] = voltage / 1000f;
                }
            }
        }

        /// <summary>
        /// The loop runs for zero cores when the CPUID check in initialInformation found no core
        /// sensor. Bit 31 of the low half marks the reading as valid, and bits 16 to 22 give how
        /// far the core is below TjMax. For example, 100 − 35 gives 65. An invalid reading stores
        /// 0.
        /// </summary>
        private void updateTemperatures()
        {
            float temperature = 0;
            for (int core = 0; core < CoreTemperatures.Length; core++)
            {
                uint lo, hi;

                bool result = false;
                result = Ring0.RdmsrTx(0x19C, out lo, out hi, 1ul << this.CPUIDs[core][0].Thread);
                if (result && (lo & 0x80000000) != 0)
                {
                    float degreesC = (int)((lo & 0x7F0000) >> 16);
                    float offset = _tjMax[core];
                    var factor = 1f;
                    temperature = offset - factor * degreesC;
                }
                else
                {
                    temperature = 0;
                }
                CoreTemperatures[core] = temperature;
            }
        }

        /// <summary>
        /// TjMax is taken from bits 16 to 23 of the low half of MSR 1A2h on each core's first
        /// thread. If that read fails, 100 is used.
        /// </summary>
        private float[] getTjMaxFromMSR()
        {
            uint lo, hi;
            var result = new float[_coreCount];
            for (int core = 0; core < _coreCount; core++)
            {
                if (Ring0.RdmsrTx(0x1A2, out lo, out hi, 1ul << this.CPUIDs[core][0].Thread))
                {
                    result[core] = (float)((lo >> 16) & 0xFF);
                }
                else
                {
                    result[core] = 100;
                }
            }
            return result;
        }
        #endregion

        #region [Voltage Control]
        /// <summary>
        /// Rebuilds the list on every call. Vcore is added only when mailbox domain 0 answers, and
        /// VGT only when the PCI check and mailbox domain 1 both pass. Any range SMBIOS lacks falls
        /// back to fixed limits, which are wider in extreme overclocking mode.
        /// </summary>
        public void CreateVoltageCtrl()
        {
            _voltageContorls = new List<IVoltageCtrl>();
            var infos = _smbios.SystemInfos;
            ComboVoltage comboVoltage;
            ComboVoltage2 comboVoltage2;
            MailboxVolCtrl vrMailbox;
            bool isEnabled;
            ushort busy, voltage;
            var superIO = _mainboard.SuperIO;
            vrMailbox = new MailboxVolCtrl(0);
            if (vrMailbox.GetVoltage(out isEnabled, out busy, out voltage))
            {
                // The override target of Vcore goes through this regulator on the super I/O.
                // ComboVoltage2 below pairs it with the mailbox, which handles the adaptive modes.
                var isl69269 = new LPC.ISL69269("Vcore", 0xCA, 0x02, superIO, 2, ControlMode.OverrideTarget);
                var key = SMBIOS.SystemInfoMode.VcoreOverrideTarget;
                if (infos.ContainsKey(key))
                {
                    var item = infos[key];
                    isl69269.SetControlRange(item.Min, item.Max, 1, item.Default);
                }
                else
                {
                    isl69269.SetControlRange(800, _smbios.IsExtremeOCMode ? 2000 : 1500, 1, 1200);
                }
                comboVoltage2 = new ComboVoltage2("Vcore", vrMailbox, isl69269, ControlMode.Default);
                key = SMBIOS.SystemInfoMode.VcoreAdaptiveTarget;
                var key2 = SMBIOS.SystemInfoMode.VcoreAdaptiveOffset;
                if (infos.ContainsKey(key) && infos.ContainsKey(key2))
                {
                    var item = infos[key];
                    comboVoltage2.SetControlRange(ControlMode.AdaptiveTarget, item.Min, item.Max, 1, item.Default);
                    comboVoltage2.VoltageLimit = item.Max;
                    item = infos[key2];
                    // Only the low 15 bits of the SMBIOS minimum are used, as a magnitude, and the
                    // result is negated. For example, 0x81F4 becomes -500.
                    int itemMin = -(item.Min & 0x7FFF);
                    comboVoltage2.SetControlRange(ControlMode.AdaptiveOffset, itemMin, item.Max, 1, item.Default);
                }
                else
                {
                    comboVoltage2.SetControlRange(ControlMode.AdaptiveTarget, 800, _smbios.IsExtremeOCMode ? 1720 : 1500, 1, 0);
                    comboVoltage2.VoltageLimit = _smbios.IsExtremeOCMode ? 1720 : 1500;
                    comboVoltage2.SetControlRange(ControlMode.AdaptiveOffset, -500, _smbios.IsExtremeOCMode ? 500 : 300, 1, 0);
                }
                _voltageContorls.Add(comboVoltage2);
            }
            ushort reg;
            // Reads the first configuration word of PCI device 0:2.0. The VGT control is built
            // only when that word matches the fixed value.
            if (Ring0.ReadPciConfigWord(Ring0.GetPciAddress(0x00, 0x02, 0x00), 0, out reg) &&
                        reg == 0x8086)
            {
                vrMailbox = new MailboxVolCtrl(1);
                if (vrMailbox.GetVoltage(out isEnabled, out busy, out voltage))
                {
                    comboVoltage = new ComboVoltage("VGT", vrMailbox, superIO, 0x0D, ControlMode.Default);
                    var key = SMBIOS.SystemInfoMode.VGTAdaptiveTarget;
                    var key2 = SMBIOS.SystemInfoMode.VGTAdaptiveOffset;
                    var key3 = SMBIOS.SystemInfoMode.VGTOverrideTarget;
                    // All three SMBIOS entries are required. If any one is missing, all three
                    // ranges use the fixed limits.
                    if (infos.ContainsKey(key) && infos.ContainsKey(key2) && infos.ContainsKey(key3))
                    {
                        var item = infos[key];
                        comboVoltage.SetControlRange(ControlMode.AdaptiveTarget, item.Min, item.Max, 1, item.Default);
                        comboVoltage.VoltageLimit = item.Max;
                        item = infos[key2];
                        int itemMin = -(item.Min & 0x7FFF);
                        comboVoltage.SetControlRange(ControlMode.AdaptiveOffset, itemMin, item.Max, 1, item.Default);
                        item = infos[key3];
                        comboVoltage.SetControlRange(ControlMode.OverrideTarget, item.Min, item.Max, 1, item.Default);
                    }
                    else
                    {
                        comboVoltage.SetControlRange(ControlMode.AdaptiveTarget, 1200, 1500, 1, 0);
                        comboVoltage.VoltageLimit = 1500;
                        comboVoltage.SetControlRange(ControlMode.AdaptiveOffset, -500, _smbios.IsExtremeOCMode ? 500 : 300, 1, 0);
                        comboVoltage.SetControlRange(ControlMode.OverrideTarget, 1000, _smbios.IsExtremeOCMode ? 1500 : 1400, 1, 1000);
                    }
                    _voltageContorls.Add(comboVoltage);
                }
            }
        }
        #endregion

        #region [Information]
        /// <summary>
        /// Runs after initialRatios and allocates the sample arrays that Update writes. TjMax is
        /// read once per core into _tjMax and once more, on whichever thread executes, for the
        /// TjMax property.
        /// </summary>
        private void initialInformation()
        {
            BusClock = 100;
            this.Multipliers = new int[_coreCount];
            this.CoreClocks = new float[_coreCount];
            this.CoreVoltages = new float[_coreCount];
            if ((CPUIDs[0][0].Data[0x6, 0] & 0x1) != 0)//检测是否支持核心温度传感器
            {
                this.CoreTemperatures = new float[_coreCount];
            }
            else
            {
                this.CoreTemperatures = new float[0];
            }

            _tjMax = getTjMaxFromMSR();
            TjMax = 100;
            uint lo, hi;
            if (Ring0.Rdmsr(0x1A2, out lo, out hi))
            {
                TjMax = (int)((lo >> 16) & 0xFF);
            }
            Technology = 14;
            Revision = getRevision();
            MaxTDP = getMaxTDP();
        }

        /// <summary>
        /// Fills the table only on the first call. It returns the name whose signature plus
        /// stepping equals the signature in CPUID leaf 1, so 0xA0671 gives B0. With no match it
        /// returns an empty string.
        /// </summary>
        private string getRevision()
        {
            if (_processorRevisionTable.Count == 0) // Rocket Lake
            {
                _processorRevisionTable.Add(new ProcessorRevision() { cpuidData = 0xA0670, revision = 0, revisionStr = "A0" });
                _processorRevisionTable.Add(new ProcessorRevision() { cpuidData = 0xA0670, revision = 1, revisionStr = "B0" });
            }
            string result = "";
            var cpuidValue = this.CPUIDs[0][0].Data[1, 0];
            foreach (var p in _processorRevisionTable)
            {
                if (cpuidValue == (p.cpuidData + p.revision))
                {
                    result = p.revisionStr;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// The low four bits of MSR 606h act as a shift, applied to the low 15 bits of
        /// PACKAGE_POWER_INFO. For example, 1000 with a shift of 3 gives 125. If either read fails,
        /// the result is 0.
        /// </summary>
        private int getMaxTDP()
        {
            int result = 0;
            uint lo, hi;
            if (Ring0.Rdmsr(0x606, out lo, out hi))
            {
                int k = (int)lo & 0xF;
                if (Ring0.Rdmsr(0x614, out lo, out hi)) // PACKAGE_POWER_INFO
                {
                    result = (int)(lo & 0x7FFF) >> k;
                }
            }
            return result;
        }
        #endregion

        #region [External Function]
        /// <summary>
        /// Every branch returns a copy, so callers cannot change the cached lists. Only Current
        /// reads the hardware again.
        /// </summary>
        public bool GetCoreRatios(out List<int> ratios, ValueType valueType = ValueType.Current)
        {
            switch (valueType)
            {
                case ValueType.Default:
                    ratios = new List<int>(_defaultCoreRatios);
                    return true;
                case ValueType.Profile:
                    if (_profileCoreRatios == null)
                    {
                        ratios = new List<int>();
                        return false;
                    }
                    ratios = new List<int>(_profileCoreRatios);
                    return true;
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
        /// Has three gates: overclocking support, bit 28 of MSR_PLATFORM_INFO, and the ordering and
        /// range checks. Then come the register write, the per-thread target ratios, mailbox domain
        /// 0 and the per-thread mailbox. Any step can fail and return false, but writes already
        /// done are not undone.
        /// </summary>
        public bool SetCoreRatios(List<int> ratios)
        {
            if (!IsSupportOC)
            {
                return false;
            }
            uint eax, edx;
            if (!Ring0.Rdmsr(0xCE, out eax, out edx))
            {
                return false;
            }
            if ((eax & (1 << 28)) == 0)
            {
                return false;
            }
            List<int> values, indexs;
            if (!isCorrectCoreRatios(ratios, out values, out indexs))
            {
                return false;
            }

            if (this._isCoreRangeEnable)
            {
                if (!this.setCoreRatiosByRange(ratios, values, indexs))
                {
                    return false;
                }
            }
            else
            {
                if (!this.setCoreRatios(ratios))
                {
                    return false;
                }
            }
            //Race to Halt (RTH) for OC only (RTH=0). No use if with default state (RTH=1) 
            if (!CpuUtility.SetRaceToHalt(ratios[0], CPUIDs))
            {
                return false;
            }

            if (!CpuUtility.SetRatioMailbox(0, ratios[0]))
            {
                return false;
            }
            if (!CpuUtility.SetRatioMailboxTx(ratios[0], CPUIDs))
            {
                return false;
            }

            // Reads the ratios back so that both range maxima follow what the hardware accepted,
            // not what was requested.
            this.updateCoreRatios();
            _coreRatioRange[2] = _coreRatios[0];
            _meshRatioRange[2] = _coreRatios[_coreCount - 1];    
            return true;
        }

        /// <summary>
        /// Profile returns true even when no profile was loaded, with a value of 0. Current takes
        /// the low byte of MSR 621h.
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
                default: // current value
                    uint eax, edx;
                    if (Ring0.Rdmsr(0x621, out eax, out edx))
                    {
                        ratio = (int)(eax & 0xFF);
                        return true;
                    }
                    return false;
            }
        }

        /// <summary>
        /// The upper bound is index 2 of the range, the last core's current ratio, not the maximum
        /// at index 1.
        /// </summary>
        public bool SetMeshRatio(int ratio)
        {
            if (!IsSupportOC)
            {
                return false;
            }
            if (ratio<MeshRatioRange[0] || ratio > MeshRatioRange[2])
            {
                return false;
            }
            uint eax, edx;
            if (!Ring0.Rdmsr(0x620, out eax, out edx))
            {
                return false;
            }
            // Replaces only the low byte of MSR 620h and keeps every other bit. For example,
            // 0x0000082E with a ratio of 40 becomes 0x00000828.
            eax = eax & 0xFFFFFF00;
            eax = eax | (uint)(ratio & 0xFF);
            if (!Ring0.Wrmsr(0x620, eax, edx))
            {
                return false;
            }
            if (!CpuUtility.SetRatioMailbox(0x2, ratio))
            {
                return false;
            }
            if (!disableRingToCoreOffset())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads mailbox command 18h. If bit 1 is already set it succeeds without writing.
        /// Otherwise it sets that bit and writes it back through command 19h.
        /// </summary>
        private bool disableRingToCoreOffset()
        {
            uint eax;
            if (Ring0.getOverclockingMailbox(0x18, 0x0, 0x0, out eax))
            {
                uint eax2 = eax;
                if ((eax & 0x2) == 0)
                {
                    eax2 |= 0x2u;
                    if (Ring0.setOverclockingMailbox(0x19, 0x0, 0x0, eax2))
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Built once, when Type is still null. For example, on eight cores with overclocking the
        /// conditions are IsSupportOC=True and CoreCount=8.
        /// </summary>
        public ProfileSetting.ProfileType ProfileType
        {
            get
            {
                if (_profileType.Type == null)
                {
                    _profileType.Type = SupportMicroArchitecture.ToString(); //约束条件1：cpu测试
                    _profileType.Conditions = new List<string>();
                    _profileType.Conditions.Add($"IsSupportOC={IsSupportOC.ToString()}"); // 约束条件2：超频能力测试
                    _profileType.Conditions.Add($"CoreCount={_coreCount.ToString()}"); // 约束条件3:内核数量
                }
                return _profileType;
            }
        }

        /// <summary>
        /// Each line is split on '=' and its first two parts are kept. A repeated key makes
        /// Dictionary.Add throw, and a line without '=' throws an index error. A voltage line
        /// carries three comma-separated fields: override flag, voltage and offset.
        /// </summary>
        public void Load(List<string> profile)
        {
            var pairs = new Dictionary<string, string>();
            foreach (var item in profile)
            {
                var _item = item.Split('=');
                pairs.Add(_item[0], _item[1]);
            }
            if (IsSupportOV)
            {
                foreach (var p in _voltageContorls)
                {
                    if (pairs.ContainsKey(p.Name))
                    {
                        var values = pairs[p.Name].Split(',');
                        p.IsOverrideUI = (values[0] == "True" ? true : false);
                        p.VoltageUI = values[1];
                        p.OffsetUI = values[2];
                    }
                }
            }
            // When the per-core controller accepts the profile, its ring value and the Vcore reset
            // apply. The CoreRatios and MeshRatios lines are then ignored.
            if (loadPerCore(profile, out string ring))
            {
                if (ring.Length > 0)
                {
                    _profileMeshRatios = int.Parse(ring);
                }
                // A profile without a Vcore line puts Vcore back to default, with no override and
                // a zero offset.
                if (!pairs.ContainsKey("Vcore"))
                {
                    foreach (var p in _voltageContorls)
                    {
                        if (p.Name == "Vcore")
                        {
                            p.IsOverrideUI = false;
                            p.VoltageUI = "Default";
                            p.OffsetUI = "0.000";
                            break;
                        }
                    }
                }
                return;
            }
            if (IsSupportOC)
            {
                if (pairs.ContainsKey(CORE_RATIOS))
                {
                    var tempValues = pairs[CORE_RATIOS].Split(',');
                    var list = new List<int>();
                    for (int i = 0; i < tempValues.Length; i++)
                    {
                        list.Add(int.Parse(tempValues[i]));
                    }
                    _profileCoreRatios = new List<int>(list);
                }
                if (pairs.ContainsKey(MESH_RATIOS))
                {
                    _profileMeshRatios = int.Parse(pairs[MESH_RATIOS]);
                }
            }
        }

        /// <summary>
        /// Each voltage line is name=override,value,offset. The value comes from the override items
        /// when override is on and from the default items otherwise, or is 0 when no items exist.
        /// The order mirrors what Load parses.
        /// </summary>
        public void Save(out List<string> profile)
        {
            profile = new List<string>();
            if (IsSupportOV)
            {
                foreach (var p in _voltageContorls)
                {
                    var line = p.Name + "=";
                    line += p.IsOverride.ToString() + ",";
                    var mode = p.IsOverride ? ControlMode.OverrideTarget : ControlMode.Default;
                    var tempItems = p.GetItems(mode);
                    if (tempItems == null)
                    {
                        line += "0,";
                    }
                    else
                    {
                        var index = p.GetItemsIndex(mode, false);
                        line += tempItems[index] + ",";
                    }
                    tempItems = p.GetItems(ControlMode.AdaptiveOffset);
                    var index2 = p.GetItemsIndex(ControlMode.AdaptiveOffset, false);
                    line += tempItems[index2];
                    profile.Add(line);
                }
            }
            // Per-core output replaces the ratio lines, just as Load skips them when per-core
            // loading succeeds.
            if (this.savePerCore(out var list))
            {
                profile.AddRange(list);
                return;
            }
            if (IsSupportOC)
            {
                this.updateCoreRatios();
                if (GetCoreRatios(out var ratios, ValueType.Current))
                {
                    // Writes one comma-separated list, for example CoreRatios=50,50,48,48, which
                    // Load splits back into integers.
                    var line = CORE_RATIOS + "=";
                    for (int i = 0; i < ratios.Count; i++)
                    {
                        line += ratios[i].ToString();
                        if (i < ratios.Count - 1)
                        {
                            line += ",";
                        }
                    }
                    profile.Add(line);
                }
                if (GetMeshRatio(out var ratio, ValueType.Current))
                {
                    var line = MESH_RATIOS + "=" + ratio.ToString();
                    profile.Add(line);
                }
            }
        }

        /// <summary>
        /// Fetched lazily from the controller. While it returns null, each access tries again.
        /// </summary>
        public IPerCoreCtrl PerCore
        {
            get
            {
                if (_perCore == null)
                {
                    var control = ELeetXCtrl.Instance;
                    _perCore = control.PerCoreCtrl;
                }
                return _perCore;
            }
        }


        /// <summary>
        /// ring is empty unless the per-core controller supplies it. A false result lets Load fall
        /// through to the ratio lines.
        /// </summary>
        private bool loadPerCore(List<string> profile, out string ring)
        {
            // A CPU without overclocking has no per-core control.
            ring = "";
            return PerCore != null && PerCore.SetProfile(profile, out ring);
        }

        /// <summary>
        /// Succeeds only when per-core mode is active. A missing controller counts as inactive.
        /// </summary>
        private bool savePerCore(out List<string> profile)
        {
            profile = new List<string>();
            if (this.PerCore?.IsPerCore != true)
            {
                return false;
            }
            return this.PerCore.GetProfile(out profile);
        }
    }

    public class CpuUtility
    {
        /// <summary>
        /// A size in KB as text, as Utility.ShowSize gives it.
        /// </summary>
        public static string ShowSize(ulong size) => Models.Utility.ShowSize(size);

        /// <summary>
        /// For each thread of each core, replaces bits 8 to 15 of the low half of MSR 199h with the
        /// ratio, writing only when the value changes. For example, 0x00002A00 with a ratio of 50
        /// becomes 0x00003200. The first failure stops the loop, and earlier threads stay changed.
        /// </summary>
        public static bool SetRaceToHalt(int ratio, CPUID[][] cpuids)
        {
            var affinity = new ulong();
            
            //Race to Halt (RTH) for OC only (RTH=0). No use if with default state (RTH=1) 
            for (int processor = 0; processor < cpuids.Length; processor++)
            {
                // Every core is assumed to have as many threads as core 0.
                for (int thread = 0; thread < cpuids[0].Length; thread++)
                { 
                    affinity = 1ul << cpuids[processor][thread].Thread;
                    uint eaxValue, edxValue;
                    if (!Ring0.RdmsrTx(0x199, out eaxValue, out edxValue, affinity))
                    {
                        return false;
                    }
                    uint eaxValueCopy = eaxValue;
                    eaxValue &= 0xffff00ff;
                    eaxValue += (uint)(ratio << 8);
                    if (eaxValueCopy != eaxValue)
                    {
                        if (!Ring0.WrmsrTx(0x199, eaxValue, edxValue, affinity))
                        {
                            return false;
                        };
                    }
                }
            }    
            return true;
        }

        /// <summary>
        /// Reads command 10h for the domain, puts the ratio in the low byte, and writes through
        /// command 11h only when the value differs. An unchanged value counts as success.
        /// </summary>
        public static bool SetRatioMailbox(byte domainID, int ratio)
        {
            uint eax;
            if (Ring0.getOverclockingMailbox(0x10, domainID, 0x0, out eax))
            {
                uint eaxCopy = eax;
                eax &= 0xFFFFFF00;
                eax += (uint)ratio;
                if (eax == eaxCopy)
                {
                    return true;
                }
                if (Ring0.setOverclockingMailbox(0x11, domainID, 0x0, eax))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// First tries up to three times to take the mailbox mutex, passing 1000 to each wait. It
        /// then makes up to three passes over every thread. A failure ends the pass and starts the
        /// next one from the first thread, where threads already at the ratio are skipped. The
        /// mutex is released once, whatever the outcome.
        /// </summary>
        public static bool SetRatioMailboxTx(int ratio, CPUID[][] cpuids)
        {
            bool isSuccess = false;
            var retries = 3;
            for (var i = 0; i < retries; i++) // try get mutex
            {
                if (Ring0.WaitOcMailboxMutex(1000))
                {
                    isSuccess = true;
                    break;
                }
            }
          
            if (isSuccess == false)
            {
                return isSuccess;
            }

            for (var i = 0; i < retries; i++)
            {
                isSuccess = true;
                {
                    ulong affinity = 0;
                    for (int core = 0; core < cpuids.Length; core++)
                    {
                        for (int thread = 0; thread < cpuids[0].Length; thread++)
                        {
                            uint eax;
                            affinity = 1ul << cpuids[core][thread].Thread;
                            if (Ring0.getOverclockingMailboxTx(0x1C, 0x0, 0x0, out eax, affinity))
                            {
                                uint cpy = eax;
                                eax &= 0xFFFFFF00;
                                eax += (byte)ratio;
                                if (eax == cpy)
                                {
                                    continue;
                                }
                                // Only the ratio byte is written back through command 1Dh, and the
                                // upper 24 bits of the reply are dropped.
                                eax &= 0xFF;
                                if (Ring0.setOverclockingMailboxTx(0x1D, 0x0, 0x0, eax, affinity))
                                {
                                    continue;
                                }
                                else
                                {
                                    isSuccess = false;
                                    break;
                                }
                            }
                            else
                            {
                                isSuccess = false;
                                break;
                            }
                        }
                        if (!isSuccess)
                        {
                            break;
                        }
                    };
                }
                if (isSuccess)
                {
                    break;
                }
            }
            Ring0.ReleaseOcMailboxMutex();
            return isSuccess;
        }
    }
}
