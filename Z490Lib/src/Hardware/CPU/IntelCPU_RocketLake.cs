/*
 * Drives the CPU through Ring0 MSR reads and writes and the overclocking mailbox, exposing ratio,
 * voltage, clock and temperature state through ISupportCPU and saving or loading it as IProfile
 * text. The constructor reads the default and current turbo ratios, derives [min, max, current]
 * ranges for core and ring ratios, builds the Vcore and VGT voltage controls, allocates the
 * monitor arrays and then takes a first reading. Update refreshes clocks, temperatures and
 * voltages into those arrays, reading each core by pinning to the first thread of that core.
 * SetCoreRatios and SetMeshRatio write hardware and then re-read it, and SetCoreRatios refreshes
 * the current slot of both ranges. Load only stores profile values, which GetCoreRatios and
 * GetMeshRatio return for ValueType.Profile.
 */
using System.Collections.Generic;
using MyNetLibrary;
using Z590Lib.Hardware;
using Z590Lib.Hardware.CPU;
using Z590Lib.Hardware.LPC;
using Z490Lib.Hardware.Mainboard;
using SMBUS = Z590Lib.Hardware.SMBUS;
using Z490Lib.Models;
using MyNetLibrary.WinRing0;
using System.Threading;
using ELeetX.Core;

namespace Z490Lib.Hardware.CPU
{
    internal class IntelCPU_RocketLake : GenericCPU, ISupportCPU, IProfile
    {
        /// <summary>
        /// Pairs a CPUID signature base with a stepping offset; getRevision matches when the first
        /// CPUID leaf 1 value equals cpuidData plus revision.
        /// </summary>
        public struct ProcessorRevision
        {
            public uint cpuidData;
            public byte revision;
            public string revisionStr;
        }

        private SMBIOS _smbios;
        private SMBUS.SMBUS _smbus;
        private IMainboard _mainboard;
        private int _supportCoreCount;
        /// <summary>
        /// True when MSR_TURBO_RATIO_LIMIT1 is readable; SetCoreRatios then writes grouped (ratio,
        /// last core) pairs instead of one byte per core.
        /// </summary>
        private bool _isCoreRangeEnable = false;
        private int[] _defaultCoreRatios;
        /// <summary>
        /// Last decoded turbo ratio per core; it is replaced only when decoding yields exactly
        /// coreCount entries, while _defaultCoreRatios is read once from the mailbox at startup.
        /// </summary>
        private List<int> _coreRatios;
        private int _defaultMeshRatio;
        private List<ProcessorRevision> _processorRevisionTable = new List<ProcessorRevision>();
        private float[] _tjMax;
        /// <summary>
        /// Both range arrays hold [minimum, maximum, current]; slot 2 is refreshed after each
        /// successful SetCoreRatios.
        /// </summary>
        private int[] _coreRatioRange;
        private int[] _meshRatioRange;
        private List<IVoltageCtrl> _voltageContorls;
        private bool _isSupportOC = false;
        private const string CORE_RATIOS = "CoreRatios";
        private const string MESH_RATIOS = "MeshRatios";

        /// <summary>
        /// Filled only by Load; these stay null and 0 until a profile containing their keys has
        /// been loaded.
        /// </summary>
        private List<int> _profileCoreRatios;
        private int _profileMeshRatios;
        private ELeetXSetting.ProfileType _profileType;

        public IntelCPU_RocketLake(int processorIndex, CPUID[][] cpuid, ISettings settings) : base(processorIndex, cpuid, settings)
        {
            var ctrl = ELeetXCtrl.Instance;
            // Without a mainboard the constructor stops here, leaving ratios, ranges, voltage
            // controls and monitor arrays unset.
            if (ctrl.Mainboard == null)
            {
                return;
            }
            _mainboard = ctrl.Mainboard;

            this.SupportMicroArchitecture = GenericCPU.GetSupportMicroarchitecture(cpuid[0][0]);

            CPUIDs = cpuid;
            _smbios = SMBIOS.Instance;
            _smbus = SMBUS.SMBUS.Instance;
            // Order matters: initialRatios needs _smbios, and initialInformation must allocate the
            // monitor arrays and _tjMax before Update writes into them.
            initialRatios();
            initialVoltageCtrl();
            initialInformation();
            Update();
        }

        public override void Update()
        {
            base.Update();
            this.updateClock();
            this.updateTemperatures();
            this.updateVoltages();
        }

        private void initialRatios()
        {
            _supportCoreCount = coreCount;
            // Bit 8 of the CMD80 mailbox reply marks overclocking support; if the mailbox read
            // fails, _isSupportOC stays false and both ratio setters refuse.
            if (Ring0.getOverclockingMailbox((byte)Mailbox.CMD80, 0, 0, out var value))
            {
                _isSupportOC = (value & (1 << 8)) > 0;
            }

            // Current ratios must be decoded before the range setup, which copies _coreRatios[0]
            // and the last core's ratio into slot 2.
            _isCoreRangeEnable = isCoreRangeEnable();
            getDefaultCoreRatios();
            updateCoreRatios();
            initialCoreRatioRange();
            initialMeshRatioRange();
        }

        private bool isCoreRangeEnable()
        {
            // Only readability is tested; the value read is ignored.
            if (Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_TURBO_RATIO_LIMIT1, out uint value, out uint pValue))
            {
                return true;
            }
            return false;
        }

        private void initialCoreRatioRange()
        {
            var ratioRange = new int[3];
            var systemInfos = _smbios.SystemInfos;
            var mode = SMBIOS.SystemInfoMode.Core0Ratio;
            // SMBIOS limits take precedence; otherwise the range falls back to 8..83.
            if (systemInfos.ContainsKey(mode))
            {
                ratioRange[0] = systemInfos[mode].Min;
                ratioRange[1] = systemInfos[mode].Max;
            }
            else
            {
                ratioRange[0] = 8;
                ratioRange[1] = 83;
            }
            ratioRange[2] = _coreRatios[0];
            _coreRatioRange = ratioRange;
        }

        private void getDefaultCoreRatios()
        {
            var i = 0;
            byte domainIndex = 0;
            _defaultCoreRatios = new int[coreCount];
            // Each mailbox domain returns four default ratios, one per byte, lowest byte first;
            // with 10 cores, domains 0 and 1 fill cores 0-7 and domain 2 fills cores 8-9 from its
            // two low bytes. A failed read stops the loop, leaving the remaining entries 0.
            while (i < coreCount)
            {
                if (Ring0.getOverclockingMailbox((byte)Mailbox.DefaultRatio, domainIndex, 0, out var value))
                {
                    for (int j = 0; j < 4; j++)
                    {
                        _defaultCoreRatios[i] = (int)(value >> j * 8) & 0xff;
                        i++;
                        if (i == coreCount)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    break;
                }
                domainIndex++;
            }
        }

        /// <summary>
        /// Decodes the turbo ratio MSRs into one ratio per core, choosing the per-core or the
        /// grouped layout from what readCoreRatio returns.
        /// </summary>
        private void updateCoreRatios()
        {
            if (readCoreRatio(out ulong value, out ulong index))
            {
                List<int> ratios = new List<int>();
                // Per-core layout: byte i of MSR_TURBO_RATIO_LIMIT is core i's ratio and a zero
                // byte repeats the previous ratio, so bytes 51,51,0,49 give 51,51,51,49.
                if (coreCount <= 8 && index == 0)
                {
                    int preRatio = 0;
                    for (int i = 0; i < coreCount; i++)
                    {
                        int ratio = (int)((value >> (i * 8)) & 0xff);
                        if(ratio == 0)
                        {
                            ratio = preRatio;
                        }else
                        {
                            preRatio = ratio;
                        }
                        
                        ratios.Add(ratio);
                    }
                    _coreRatios = ratios;
                    return;
                }

                // Grouped layout: byte i of the index MSR is the 1-based number of the last core
                // that runs at byte i of the ratio MSR. With indexes 2,4,6 and ratios 50,48,46 on
                // six cores, cores 1-2 get 50, cores 3-4 get 48 and cores 5-6 get 46.
                int startIndex = 1;
                for (int i = 0; i < 8; i++)
                {
                    int tIndex = (int)((index >> (i * 8)) & 0xff);
                    int vRatio = (int)((value >> (i * 8)) & 0xff);

                    // A zero ratio paired with index 0 or 0xff ends the list.
                    if ((tIndex == 0xff && vRatio == 0) || (tIndex == 0 && vRatio == 0))
                    {
                        startIndex = ratios.Count;
                        tIndex = coreCount;
                        vRatio = ratios[ratios.Count - 1];
                        break;
                    }

                    // Clamping keeps a group from running past the last core.
                    if (tIndex > coreCount)
                    {
                        tIndex = coreCount;
                    }
                    for (int s = startIndex; s <= tIndex; s++)
                    {
                        ratios.Add(vRatio);
                    }
                    startIndex = tIndex + 1;
                    if (startIndex > coreCount)
                    {
                        break;
                    }
                }
                // Cores not covered by any group take the last decoded ratio.
                if (ratios.Count < coreCount)
                {
                    var rr = ratios[ratios.Count - 1];
                    while (ratios.Count < coreCount)
                    {
                        ratios.Add(rr);
                    }
                }
                if (ratios.Count == coreCount)
                {
                    _coreRatios = ratios;
                }

            }
        }

        /// <summary>
        /// Returns the ratio MSR as value and the index MSR as index; false when the ratio MSR is
        /// unreadable, or when the index MSR is unreadable on more than eight cores.
        /// </summary>
        private bool readCoreRatio(out ulong value, out ulong index)
        {
            index = value = 0;
            if (Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_TURBO_RATIO_LIMIT, out uint low, out uint high))
            {
                // Joins the high and low halves of the MSR into one 64-bit value.
                value = ((ulong)high << 32) | low;
                if (Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_TURBO_RATIO_LIMIT1, out low, out high))
                {
                    index = ((ulong)high << 32) | low;
                    return true;
                }
                else
                {
                    // Without the index MSR, parts with up to eight cores still decode with index
                    // 0, which selects the per-core layout in updateCoreRatios.
                    if (coreCount <= 8)
                    {
                        index = 0;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Validates a requested ratio list and compresses it into groups for setCoreRatiosByRange.
        /// The first ratio must lie within CoreRatioRange[0..1], later ratios must not rise or drop
        /// below the minimum, and at most eight distinct ratios are allowed. values gets each new
        /// ratio and indexs the position where the next group starts, ending with coreCount, so
        /// 50,50,48,48,46,46 on six cores yields values 50,48,46 and indexs 2,4,6, the layout
        /// updateCoreRatios decodes.
        /// </summary>
        private bool isCorrectCoreRatios(List<int> ratios, out List<int> values, out List<int> indexs)
        {
            values = new List<int>();
            indexs = new List<int>();
            if (ratios[0] > CoreRatioRange[1] || ratios[0] < CoreRatioRange[0])
            {
                return false;
            }
            int highestRatio = ratios[0];
            values.Add(highestRatio);
            for (int i = 1; i < coreCount && i < ratios.Count; i++)
            {
                if (ratios[i] > highestRatio || ratios[i] < CoreRatioRange[0])
                {
                    return false;
                }
                if (ratios[i] != highestRatio)
                {
                    values.Add(ratios[i]);
                    indexs.Add(i);
                }
                highestRatio = ratios[i];
            }
            indexs.Add(coreCount);

            if (values.Count > 8)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// For every thread in the cpuid table, pinned by affinity mask, replaces bits 8-15 of MSR
        /// 0x199 with the ratio and writes back only when the value changed; the first failed read
        /// or write returns false, leaving threads already written changed.
        /// </summary>
        private bool setRaceToHalt(int ratio)
        {
            for (int i = 0; i < cpuid.Length; i++)
            {
                for (int j = 0; j < cpuid[0].Length; j++)
                {
                    ulong affinityMask = (ulong)1 << cpuid[i][j].Thread;
                    if (Ring0.RdmsrTx(0x199, out uint low, out uint high, affinityMask)  //get RaceToHalt from msr
                        )
                    {
                        uint v = low;
                        // Clearing bits 8-15 before adding the ratio keeps the old ratio from
                        // mixing with the new one.
                        low &= 0xffff00ff;
                        low += (uint)ratio << 8;
                        if (v != low)
                        {
                            if (!Ring0.WrmsrTx(0x199, low, high, affinityMask))  //write RaceToHalt to msr
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Per-core layout: ratio i goes into byte i, lowest first, so 50,49 packs to 0x3132.
        /// </summary>
        private bool setCoreRatios(List<int> ratios)
        {
            ulong value = 0;
            ulong valuetemp = 0;
            for (int i = 0; i < ratios.Count; i++)
            {
                valuetemp = (ulong)ratios[i] << (i * 8);
                value |= valuetemp;
            }
            uint low = (uint)value;
            uint high = (uint)(value >> 32);
            if (!Ring0.Wrmsr((uint)MSR_PROCESSOR.MSR_TURBO_RATIO_LIMIT, low, high))
            {
                return false;
            }
            return true;
        }

        private bool setCoreRatiosByRange(List<int> ratios, List<int> values, List<int> indexs)
        {
            // If fewer ratios than supported cores were given, the last group is stretched to
            // cover all supported cores.
            if (_supportCoreCount > ratios.Count)
            {
                indexs[indexs.Count - 1] = _supportCoreCount;
            }
            ulong value = 0;
            ulong index = 0;
            int count = values.Count;
            ulong valuetemp = (ulong)0;
            // Packs the groups, one byte each, into the ratio value and the matching index value
            // at the same byte position.
            for (int i = 0; i < 8; i++)
            {
                if (count <= 0)
                {
                    break;
                }
                valuetemp = (ulong)values[i] << (i * 8);
                value |= valuetemp;
                valuetemp = (ulong)indexs[i] << (i * 8);
                index |= valuetemp;
                count--;
            }
            uint low, high;
            low = (uint)value;
            high = (uint)(value >> 32);
            // The ratio MSR is written before the index MSR; a failure on the second leaves the
            // first already written.
            if (!Ring0.Wrmsr((uint)MSR_PROCESSOR.MSR_TURBO_RATIO_LIMIT, low, high))        //core boost ratio
            {
                return false;
            }
            low = (uint)index;
            high = (uint)(index >> 32);
            if (!Ring0.Wrmsr((uint)MSR_PROCESSOR.MSR_TURBO_RATIO_LIMIT1, low, high))    //core boost index
            {
                return false;
            }
            return true;
        }

        private void initialMeshRatioRange()
        {
            var ratioRange = new int[3];
            var systemInfos = _smbios.SystemInfos;
            var mode = SMBIOS.SystemInfoMode.RingMesh;
            if (systemInfos.ContainsKey(mode))
            {
                ratioRange[0] = systemInfos[mode].Min;
                ratioRange[1] = systemInfos[mode].Max;
                _defaultMeshRatio = systemInfos[mode].Default;
                if (_defaultMeshRatio == 0)
                {
                    // A zero SMBIOS default falls back to the last core's default turbo ratio.
                    _defaultMeshRatio = _defaultCoreRatios[coreCount - 1];
                }
            }
            else
            {
                ratioRange[0] = 8;
                ratioRange[1] = 83;
                _defaultMeshRatio = _defaultCoreRatios[coreCount - 1];
            }
            // Slot 2 is the last core's current ratio.
            ratioRange[2] = _coreRatios[coreCount - 1];
            _meshRatioRange = ratioRange;
        }

        private void updateClock()
        {
            // The mailbox value is divided by 1000, so 100000 becomes a BusClock of 100; on
            // failure the previous BusClock, initially 100, is kept.
            if (Ring0.getOverclockingMailbox((byte)Mailbox.EBLCK_F_OUT, 0, 0, out var value))
            {
                BusClock = value / 1000.0f;
            }
            float busClock = BusClock;

            uint ratio = 0;
            for (int i = 0; i < coreCount; i++)
            {
                Thread.Sleep(1);
                // Bits 8-15 of IA32_PERF_STATUS, read on the first thread of core i, give the
                // current ratio; ratio 48 at bus clock 100 gives 4800.
                if (Ring0.RdmsrTx((uint)MSR_PROCESSOR.IA32_PERF_STATUS, out uint low, out uint high, (ulong)1 << cpuid[i][0].Thread))
                {
                    ratio = (low >> 8) & 0xff;
                    CoreClocks[i] = ratio * busClock;
                }
                else
                {
                    CoreClocks[i] = TimeStampCounterFrequency;
                }
                Multipliers[i] = (int)ratio;
            }

            if (busClock > 0)
            {
                // The low 7 bits of MSR 0x621 times the bus clock give MeshClock; it keeps its
                // last value when the bus clock is 0 or the read fails.
                if(Ring0.Rdmsr(0x621, out uint low, out uint high))
                {
                    MeshClock = busClock * (low & 0x7F);
                }
            }
        }

        private void updateVoltages()
        {
            int vcoreVoltage = 0;
            for (int i = 0; i < coreCount; i++)
            {
                if (Ring0.RdmsrTx((uint)MSR_PROCESSOR.IA32_PERF_STATUS, out uint low, out uint high, (ulong)1 << cpuid[i][0].Thread))
                {
                    // The low 16 bits of the high half divided by 8192 give volts; integer
                    // millivolts are computed first, so 0x2000 gives 1000 and then 1.0, and
                    // anything below a millivolt is truncated.
                    vcoreVoltage = (int)(((high & 0xFFFF) * 1000) / 8192);
                    CoreVoltages[i] = vcoreVoltage / 1000.0f;
                }
            }
        }

        private void updateTemperatures()
        {
            float temperature = 0;
            // Loops over CoreTemperatures, which is empty when the CPUID leaf 6 bit tested in
            // initialInformation is clear, so no sensor is read then.
            for (int i = 0; i < CoreTemperatures.Length; i++)
            {
                if (Ring0.RdmsrTx((uint)MSR_PROCESSOR.IA32_THERM_STATUS, out uint low, out uint high, (ulong)1 << cpuid[i][0].Thread))
                {
                    // Bit 31 marks the readout valid; bits 16-22 are degrees below the core's
                    // TjMax, so TjMax 100 and readout 35 give 65. Invalid or failed reads report
                    // 0.
                    if ((low & 0x80000000) != 0)
                    {
                        float deltaT = (float)((low & 0x007F0000) >> 16);
                        float delta = 1f;
                        temperature = _tjMax[i] - delta * deltaT;
                    }
                    else
                    {
                        temperature = 0;
                    }
                }
                else
                {
                    temperature = 0;
                }
                CoreTemperatures[i] = temperature;
            }
        }

        private float[] getTjMaxFromMSR()
        {
            uint eax, edx;
            float[] tjMax = new float[coreCount];
            for (int i = 0; i < coreCount; i++)
            {
                if (Ring0.RdmsrTx((uint)MSR_PROCESSOR.IA32_TEMPERATURE_TARGET, out eax, out edx, (ulong)1 << cpuid[i][0].Thread))
                {
                    // Bits 16-23 of IA32_TEMPERATURE_TARGET, read per core; 100 is used when the
                    // read fails.
                    tjMax[i] = (float)((eax >> 16) & 0xff);
                }
                else
                {
                    tjMax[i] = 100;
                }
            }
            return tjMax;
        }

        /// <summary>
        /// Builds the list behind VoltageControls: Vcore from mailbox domain 0 and VGT from domain
        /// 1, each added only if its mailbox read succeeds. Ranges come from SMBIOS entries when
        /// present and from fixed fallbacks otherwise, with extreme OC mode widening the upper
        /// limits.
        /// </summary>
        private void initialVoltageCtrl()
        {
            _voltageContorls = new List<IVoltageCtrl>();
            var systemInfos = _smbios.SystemInfos;
            {
                var mb = new MailboxVolCtrl(0);
                if (mb.GetVoltage(out bool isOverride, out ushort target, out ushort offset))
                {
                    // Vcore pairs the mailbox with an ISL69138 regulator control on the mainboard
                    // SuperIO, which carries the override-target range.
                    ISL69138 isl6913x = new ISL69138("Vcore", 0xCA, 1, _mainboard.SuperIO,2, ControlMode.OverrideTarget);  //Vcore

                    var mode = SMBIOS.SystemInfoMode.VcoreOverrideTarget;
                    if (systemInfos.ContainsKey(mode))
                    {
                        var devolus = systemInfos[mode];
                        isl6913x.SetControlRange(devolus.Min, devolus.Max, 1, devolus.Default);
                    }
                    else
                    {
                        isl6913x.SetControlRange(800, _smbios.IsExtremeOCMode ? 2000 : 1500, 1, 1200);
                    }

                    var ctrl = new ComboVoltage2("Vcore", mb, isl6913x, ControlMode.Default);
                    mode = SMBIOS.SystemInfoMode.VcoreAdaptiveTarget;
                    var mode2 = SMBIOS.SystemInfoMode.VcoreAdaptiveOffset;
                    if (systemInfos.ContainsKey(mode) && systemInfos.ContainsKey(mode2))
                    {
                        var devolus = systemInfos[mode];
                        ctrl.SetControlRange(ControlMode.AdaptiveTarget, devolus.Min, devolus.Max, 1, devolus.Default);
                        ctrl.VoltageLimit = devolus.Max;
                        devolus = systemInfos[mode2];
                        // The offset minimum is stored as a magnitude in the low 15 bits and
                        // negated here, so Min 0x81F4 yields -500.
                        var min = -(devolus.Min & 0x7fff);
                        ctrl.SetControlRange(ControlMode.AdaptiveOffset, min, devolus.Max, 1, devolus.Default);
                    }
                    else
                    {
                        // In the fallback, the adaptive target default is 0 and VoltageLimit
                        // equals the range maximum.
                        ctrl.SetControlRange(ControlMode.AdaptiveTarget, 800, _smbios.IsExtremeOCMode ? 1720 : 1500, 1, 0);
                        ctrl.VoltageLimit = _smbios.IsExtremeOCMode ? 1720 : 1500;
                        ctrl.SetControlRange(ControlMode.AdaptiveOffset, -500, _smbios.IsExtremeOCMode ? 500 : 300, 1, 0);
                    }

                    _voltageContorls.Add(ctrl);
                }
            }
            // VGT is offered only when bus 0, device 2, function 0 reports vendor ID 0x8086
            // (Intel) and mailbox domain 1 answers.
            if (Ring0.ReadPciConfigWord(Ring0.GetPciAddress(0, 2, 0), 0, out ushort vendorId))
            {
                if (vendorId == 0x8086)
                {
                    var mb = new MailboxVolCtrl(1);
                    if (mb.GetVoltage(out bool isOverride, out ushort target, out ushort offset))
                    {
                        var ctrl = new ComboVoltage("VGT", mb, _mainboard.SuperIO, 13, ControlMode.Default);
                        var mode = SMBIOS.SystemInfoMode.VGTAdaptiveTarget;
                        var mode2 = SMBIOS.SystemInfoMode.VGTAdaptiveOffset;
                        var mode3 = SMBIOS.SystemInfoMode.VGTOverrideTarget;
                        if (systemInfos.ContainsKey(mode) && systemInfos.ContainsKey(mode2) && systemInfos.ContainsKey(mode3))
                        {
                            var devolus = systemInfos[mode];
                            ctrl.SetControlRange(ControlMode.AdaptiveTarget, devolus.Min, devolus.Max, 1, devolus.Default);
                            ctrl.VoltageLimit = devolus.Max;
                            devolus = systemInfos[mode2];
                            var min = -(devolus.Min & 0x7fff);
                            ctrl.SetControlRange(ControlMode.AdaptiveOffset, min, devolus.Max, 1, devolus.Default);
                            devolus = systemInfos[mode3];
                            ctrl.SetControlRange(ControlMode.OverrideTarget, devolus.Min, devolus.Max, 1, devolus.Default);
                        }
                        else
                        {
                            ctrl.SetControlRange(ControlMode.AdaptiveTarget, 1200, 1500, 1, 0);
                            ctrl.VoltageLimit = 1500;
                            ctrl.SetControlRange(ControlMode.AdaptiveOffset, -500, _smbios.IsExtremeOCMode ? 500 : 300, 1, 0);
                            ctrl.SetControlRange(ControlMode.OverrideTarget, 800, _smbios.IsExtremeOCMode ? 1500 : 1400, 1, 1000);
                        }
                        _voltageContorls.Add(ctrl);
                    }
                }
            }
        }

        private void initialInformation()
        {
            BusClock = 100.0f;
            Multipliers = new int[coreCount];
            CoreClocks = new float[coreCount];
            CoreVoltages = new float[coreCount];
            // Per-core temperatures are sized to coreCount only when bit 0 of the first CPUID leaf
            // 6 value is set; otherwise updateTemperatures has nothing to loop over.
            if ((cpuid[0][0].Data[0x6, 0] & (1 << 0)) != 0)
            {
                CoreTemperatures = new float[coreCount];
            }
            else
            {
                CoreTemperatures = new float[0];
            }
            // _tjMax holds per-core targets for the temperature math, while TjMax is a single
            // value read on whichever processor runs this call, defaulting to 100.
            _tjMax = getTjMaxFromMSR();
            TjMax = 100;
            if (Ring0.Rdmsr((uint)MSR_PROCESSOR.IA32_TEMPERATURE_TARGET, out uint low, out uint high))
            {
                TjMax = (int)(low >> 16) & 0xff;
            }
            Technology = 14;
            Revision = getRevision();
        }

        private string getRevision()
        {
            // The table is filled on first call; signature 0xA0670 maps to A0 and 0xA0671 to B0,
            // and any other gives an empty string.
            if (_processorRevisionTable.Count == 0)
            {
                _processorRevisionTable.Add(new ProcessorRevision() { cpuidData = 0xA0670, revision = 0, revisionStr = "A0" });
                _processorRevisionTable.Add(new ProcessorRevision() { cpuidData = 0xA0670, revision = 1, revisionStr = "B0" });
            }
            var rev = "";
            var cpuidData = CPUIDs[0][0].Data[0x1, 0];

            foreach (var r in _processorRevisionTable)
            {
                if (cpuidData == (r.cpuidData + r.revision))
                {
                    rev = r.revisionStr;
                    break;
                }
            }
            return rev;
        }

        public GenericCPU GenericCPU { get { return this; } }
        public CPUID[][] CPUIDs { get; private set; }
        public int CoreCount { get { return coreCount; } }
        /// <summary>
        /// Threads per core are taken from the first core's entry count.
        /// </summary>
        public int ThreadCount { get { return coreCount * cpuid[0].Length; } }

        public int CoreRatioStage { get; private set; }
        public int[] CoreRatioRange { get { return _coreRatioRange; } }

        /// <summary>
        /// Default and Profile return copies of stored lists, and Profile fails with an empty list
        /// until Load has stored ratios. Current re-reads the MSRs first, so it reflects hardware
        /// writes made elsewhere.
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
                        break;
                    }
                    ratios = new List<int>(_profileCoreRatios);
                    return true;
                case ValueType.Current:
                    updateCoreRatios();
                    ratios = new List<int>(_coreRatios);
                    return true;
            }

            ratios = new List<int>();
            return false;
        }

        public bool SetCoreRatios(List<int> ratios)
        {
            if (!IsSupportOC)
            {
                return false;
            }
            // Bit 28 of MSR_PLATFORM_INFO must be set, or the request is refused before anything
            // is written.
            if(!Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_PLATFORM_INFO, out uint low, out uint high))
            {
                return false;
            }
            if((low & (1 << 28)) == 0)
            {
                return false;
            }

            if (!isCorrectCoreRatios(ratios, out List<int> values, out List<int> indexs))
            {
                return false;
            }
            // Writes go in order: turbo ratio MSRs, race-to-halt, package mailbox, then per-thread
            // mailbox, the last three using ratios[0]; a failure returns false without undoing
            // earlier writes.
            if (_isCoreRangeEnable)
            {
                if(!setCoreRatiosByRange(ratios, values, indexs))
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
            if(!CpuUtility.SetRaceToHalt(ratios[0], CPUIDs))
            {
                return false;
            }
            if(!CpuUtility.SetRatioMailbox(0, ratios[0]))
            {
                return false;
            }
            if (!CpuUtility.SetRatioMailboxTx(ratios[0], CPUIDs))
            {
                return false;
            }
            // Re-reading hardware refreshes the current slot of both ranges.
            updateCoreRatios();
            _coreRatioRange[2] = _coreRatios[0];
            _meshRatioRange[2] = _coreRatios[coreCount - 1];
            return true;
        }


        public string MeshName { get { return "Ring"; } }
        public int[] MeshRatioRange { get { return _meshRatioRange; } }

        /// <summary>
        /// Profile returns true even if Load never set a mesh ratio, giving 0; Current reads the
        /// low byte of MSR 0x621.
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
                    if (Ring0.Rdmsr(0x621, out var low, out var high))
                    {
                        ratio = (int)low & 0xff;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
            }
        }

        public bool SetMeshRatio(int ratio)
        {
            if (!IsSupportOC)
            {
                return false;
            }
            // The ratio must lie between MeshRatioRange[0] and MeshRatioRange[2], the minimum and
            // the last core's current ratio.
            if (ratio < MeshRatioRange[0] || ratio > MeshRatioRange[2])
            {
                return false;
            }
            if (Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_RING_RATIO_LIMIT, out var low, out var high))
            {
                // Only the low byte of MSR_RING_RATIO_LIMIT is replaced; other bits are written
                // back unchanged.
                low &= 0xFFFFFF00;
                low |= (uint)(ratio & 0xff);
                if (Ring0.Wrmsr((uint)MSR_PROCESSOR.MSR_RING_RATIO_LIMIT, low, high))
                {
                    // If the read-back ratio differs from the request, the ring-to-core offset is
                    // disabled through the mailbox; the method reports success once the MSR write
                    // succeeded, whatever the read-back shows.
                    if(GetMeshRatio(out int oldRatio, ValueType.Current))
                    {
                        if(ratio == oldRatio)
                        {
                            return true;
                        }
                        if (disableRingToCoreOffset())
                        {
                            GetMeshRatio(out oldRatio, ValueType.Current);
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when bit 1 was clear and the mailbox write setting it succeeded; if
        /// the bit is already set, it returns false.
        /// </summary>
        private bool disableRingToCoreOffset()
        {
            if(Ring0.getOverclockingMailbox((byte)Mailbox.OFFSET_DISABLE, 0, 0, out var value))
            {
                uint newValue = value;
                if ((value & (1 << 1)) == 0)
                {
                    newValue |= (1u << 1);
                    if(Ring0.setOverclockingMailbox((byte)Mailbox.OFFSET_DISABLE_RAW, 0,0, newValue))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public List<IVoltageCtrl> VoltageControls { get { return _voltageContorls; } }
        public bool IsSupportOC { get { return _isSupportOC; } }
        public bool IsSupportOV { get { return true; } }

        public float PackageTemperature { get; private set; }
        public int[] Multipliers { get; private set; }
        public float[] CoreClocks { get; private set; }
        public float[] CoreVoltages { get; private set; }
        public float[] CoreTemperatures { get; private set; }
        public float BusClock { get; private set; }
        public float MeshClock { get; private set; }

        public void UpdateMonitor() { this.Update(); }

        public int Technology { get; private set; }
        public int TjMax { get; private set; }
        public string Revision { get; private set; }


        /// <summary>
        /// Same decoding as updateVoltages but in whole millivolts on the current processor; 0 when
        /// the read fails.
        /// </summary>
        public int ReadVcoreVoltage()
        {
            int vcoreVoltage = 0;
            if (Ring0.Rdmsr((uint)MSR_PROCESSOR.IA32_PERF_STATUS, out uint low, out uint high))
            {
                vcoreVoltage = (int)(((high & 0xFFFF) * 1000) / 8192);
            }
            return vcoreVoltage;
        }

        public ELeetXSetting.ProfileType ProfileType
        {
            get
            {
                // Built once on first access from the architecture name plus IsSupportOC and core
                // count conditions, so later changes are not reflected.
                if(_profileType.Type == null)
                {
                    _profileType.Type = GenericCPU.SupportMicroArchitecture.ToString();
                    _profileType.Conditions = new List<string>();
                    _profileType.Conditions.Add("IsSupportOC=" + IsSupportOC.ToString());
                    _profileType.Conditions.Add("CoreCount=" + coreCount.ToString());
                }
                return _profileType;
            }
        }

        /// <summary>
        /// Each entry must be Key=Value; a duplicate key makes Dictionary.Add throw and a missing
        /// '=' makes item[1] throw. Voltage entries are "True or False, voltage, offset" as Save
        /// writes them, and only the UI properties are set, not hardware.
        /// </summary>
        public void Load(List<string> profile)
        {
            var profiles = new Dictionary<string, string>();
            foreach (var p in profile)
            {
                var item = p.Split('=');
                profiles.Add(item[0], item[1]);
            }
            if (IsSupportOV)
            {
                foreach (var c in _voltageContorls)
                {
                    if (profiles.ContainsKey(c.Name))
                    {
                        var m = profiles[c.Name].Split(',');
                        c.IsOverrideUI = (m[0] == "True" ? 1 : 0) != 0;
                        c.VoltageUI = m[1];
                        c.OffsetUI = m[2];
                    }
                }
            }
            if(IsSupportOC)
            {
                if (profiles.ContainsKey(CORE_RATIOS))
                {
                    // Ratios are comma-separated and int.Parse throws on a non-numeric item; the
                    // stored list is what GetCoreRatios returns for ValueType.Profile.
                    var rs = profiles[CORE_RATIOS].Split(',');
                    var crs = new List<int>();
                    for (int i = 0; i < rs.Length; i++)
                    {
                        crs.Add(int.Parse(rs[i]));
                    }
                    _profileCoreRatios = new List<int>(crs);
                }
                if(profiles.ContainsKey(MESH_RATIOS))
                {
                    _profileMeshRatios = int.Parse(profiles[MESH_RATIOS]);
                }
            }
        }

        /// <summary>
        /// Writes one Name=override,target,offset line per voltage control, then CoreRatios and
        /// MeshRatios lines read from hardware when overclocking is supported, the format Load
        /// reads back.
        /// </summary>
        public void Save(out List<string> profile)
        {
            profile = new List<string>();

            if (IsSupportOV)
            {
                foreach (var c in _voltageContorls)
                {
                    string buffer = c.Name + "=";
                    buffer += c.IsOverride.ToString() + ",";
                    // The target item comes from the override or adaptive list matching the
                    // current override state; a missing list writes 0.
                    var items = c.GetItems(c.IsOverride ? ControlMode.OverrideTarget : ControlMode.AdaptiveTarget);
                    if (items == null)
                    {
                        buffer += "0,";
                    }
                    else
                    {
                        int index = c.GetItemsIndex(c.IsOverride ? ControlMode.OverrideTarget : ControlMode.AdaptiveTarget, false);
                        buffer += items[index] + ",";
                    }
                    items = c.GetItems(ControlMode.AdaptiveOffset);
                    var index2 = c.GetItemsIndex(ControlMode.AdaptiveOffset, false);
                    buffer += items[index2];
                    profile.Add(buffer);
                }
            }

            if (IsSupportOC)
            {
                updateCoreRatios();
                // Ratios are joined with commas and no trailing comma, e.g. CoreRatios=50,50,48.
                if (GetCoreRatios(out List<int> ratios))
                {
                    string buffer = CORE_RATIOS + "=";
                    for (int i = 0; i < ratios.Count; i++)
                    {
                        buffer += ratios[i].ToString();
                        if (i < ratios.Count - 1)
                        {
                            buffer += ",";
                        }
                    }
                    profile.Add(buffer);
                }
                if(GetMeshRatio(out int meshRatio, ValueType.Current))
                {
                    string buffer = MESH_RATIOS + "=" + meshRatio.ToString();
                    profile.Add(buffer);
                }
            }
        }
    }
}
