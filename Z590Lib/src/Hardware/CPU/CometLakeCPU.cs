/*
 * Reads and controls one CPU's clocks, core and ring ratios, voltages and temperatures through
 * Ring0 register reads and writes and overclocking mailbox calls, and saves and loads these
 * settings as "Name=value" profile strings. The constructor reads the limits and current ratios
 * first, then allocates the monitor arrays, then calls Update, which refreshes clocks,
 * temperatures and voltages in that order. Ratio setters check the requested values against the
 * ranges built at construction, write them, read the hardware back, and store the current values
 * in slot 2 of each range array. Voltage controls exist only after CreateVoltageCtrl runs, and
 * Load and Save walk that list. Per-core profiles, when a per-core controller is present, take
 * over from the plain core and ring ratio entries.
 */
using MyNetLibrary;
using MyNetLibrary.WinRing0;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System;
using System.Linq;
using System.Windows.Threading;
using Z590Lib.Hardware.LPC;
using Z590Lib.Hardware.Mainboard;
using Z590Lib.Models;
using static Z590Lib.Models.ProfileSetting;

namespace Z590Lib.Hardware.CPU
{
    /// <summary>
    /// Holds state for a single processor package; every per-core loop reads from and writes to
    /// CPUIDs[i][0], so per-core arrays are indexed by core, not by thread.
    /// </summary>
    class CometLakeCPU : IHardware, ISupportCPU, IProfile
    {
        private SMBIOS _smbios;
        private SMBUS.SMBUS _smbus;
        private IMainboard _mainboard;
        /// <summary>
        /// Filled on the first getRevision call and reused after that.
        /// </summary>
        private List<ProcessorRevision> _processorRevisionTable = new List<ProcessorRevision>();
        /// <summary>
        /// Set equal to CoreCount in initialRatios; setCoreRatiosByRange uses it as the core count
        /// of the final group.
        /// </summary>
        private int _supportCoreCount;
        /// <summary>
        /// True when the ratio group end register can be read; selects range encoding over one
        /// ratio per byte when writing.
        /// </summary>
        private bool _isCoreRangeEnable;
        private int[] _defaultCoreRatios;
        /// <summary>
        /// Current per-core ratios; updateCoreRatios replaces this list only when a decode yields
        /// exactly one entry per core.
        /// </summary>
        private List<int> _coreRatios;
        private int _defaultMeshRatio;
        private float[] _tjMax;
        private int _coreCount;
        /// <summary>
        /// Three slots: minimum, maximum, and the current first-core ratio, which SetCoreRatios
        /// refreshes.
        /// </summary>
        private int[] _coreRatioRange;
        /// <summary>
        /// Three slots: minimum, maximum, and the current last-core ratio; SetMeshRatio uses slot 2
        /// as its upper bound.
        /// </summary>
        private int[] _meshRatioRange;
        private List<IVoltageCtrl> _voltageContorls;
        private bool _isSupportOC;

        private const string CORE_RATIOS = "CoreRatios";
        private const string MESH_RATIOS = "MeshRatios";

        /// <summary>
        /// Null until Load parses a CoreRatios entry; GetCoreRatios with Profile reports false
        /// while it is null.
        /// </summary>
        private List<int> _profileCoreRatios;
        private int _profileMeshRatios;
        private ProfileType _profileType;
        private Hardware.PerCore.IPerCoreCtrl _perCore;

        /// <summary>
        /// Returns without setting any field when ELeetXCtrl has no mainboard, so every later
        /// member call on such an object meets null fields. The order of the calls matters:
        /// _coreCount must be set before initialRatios because CoreCount reads it, and
        /// initialInformation must allocate the monitor arrays before Update fills them.
        /// </summary>
        public CometLakeCPU(int processorIndex, CPUID[][] cpuid)
        {
            ELeetXCtrl ectCtrl = ELeetXCtrl.Instance;
            if (ectCtrl.Mainboard == null)
                return;
            _mainboard = ectCtrl.Mainboard;
            SupportMicroArchitecture = MicroArchitecture.CometLake;
            CPUIDs = cpuid;
            _smbios = SMBIOS.Instance;
            _smbus = SMBUS.SMBUS.Instance;
            _coreCount = cpuid.Length;
            initialRatios();
            initialInformation();
            Update();
        }

        #region ratio
        /// <summary>
        /// The ranges are built last because both read _coreRatios, and the mesh range also reads
        /// _defaultCoreRatios.
        /// </summary>
        private void initialRatios()
        {
            _supportCoreCount = CoreCount;

            // Mailbox command 1 returns capability flags, and bit 8 of the result decides
            // IsSupportOC. If the read fails, the flag keeps its default false value.
            if (Ring0.getOverclockingMailbox(1, 0, 0, out uint eax))
            {
                _isSupportOC = ((eax & (1 << 8)) > 0);
            }

            _isCoreRangeEnable = isCoreRangeEnable();

            getDefaultCoreRatios();
            updateCoreRatios();

            initialCoreRatioRange();
            initialMeshRatioRange();
        }

        /// <summary>
        /// Reports only whether the read at 0x1AE succeeds; the register's value is ignored.
        /// </summary>
        private bool isCoreRangeEnable()
        {
            if (Ring0.Rdmsr(0x1AE, out uint eax, out uint edx))
                return true;
            return false;
        }

        /// <summary>
        /// Falls back to 8..83 when SMBIOS has no Core0Ratio entry. Slot 2 holds the current
        /// first-core ratio, so updateCoreRatios must already have set _coreRatios.
        /// </summary>
        private void initialCoreRatioRange()
        {
            int[] coreRatioRange = new int[3];

            var systemInfos = _smbios.SystemInfos;
            var mode = SMBIOS.SystemInfoMode.Core0Ratio;
            if (systemInfos.ContainsKey(mode))
            {
                coreRatioRange[0] = systemInfos[mode].Min;
                coreRatioRange[1] = systemInfos[mode].Max;
            }
            else
            {
                coreRatioRange[0] = 8;
                coreRatioRange[1] = 83;
            }
            coreRatioRange[2] = _coreRatios[0];
            _coreRatioRange = coreRatioRange;
        }

        /// <summary>
        /// Each successful mailbox command 2 call with parameter n returns four default ratios, one
        /// per byte, lowest byte first. For 10 cores, parameters 0, 1 and 2 are read, and only
        /// bytes 0 and 1 of the third result are used. A failed call stops the loop and leaves the
        /// remaining cores at 0.
        /// </summary>
        private void getDefaultCoreRatios()
        {
            int coreSeq = 0;
            byte NumExtParam = 0;

            _defaultCoreRatios = new int[CoreCount];
            while (coreSeq < CoreCount)
            {
                if (Ring0.getOverclockingMailbox(2, NumExtParam, 0, out uint eax))
                {
                    for (int byteOffset = 0; byteOffset < 4; byteOffset++)
                    {
                        _defaultCoreRatios[coreSeq] = (int)(((eax >> (byteOffset * 8)) & 0xFF));
                        if (++coreSeq == CoreCount)
                            break;
                    }
                }
                else
                    break;
                ++NumExtParam;
            }
        }

        /// <summary>
        /// Decodes the packed ratio register in one of two layouts. With 8 or fewer cores and a
        /// zero index, each byte is one core's ratio, and a zero byte repeats the previous nonzero
        /// ratio: for 6 cores, bytes 50,50,49,0,0,0 give 50,50,49,49,49,49. Otherwise the index
        /// bytes give the 1-based last core of each group, and the value bytes give that group's
        /// ratio.
        /// </summary>
        private void updateCoreRatios()
        {
            if (readCoreRatio(out ulong value, out ulong index))
            {
                List<int> ratios = new List<int>();
                if (_coreCount <= 8 && index == 0)
                {
                    int firstValue = 0;
                    for (int i = 0; i < _coreCount; ++i)
                    {
                        int indexValue = (int)((value >> (i * 8)) & 0xFF);
                        if (indexValue == 0)
                            indexValue = firstValue;
                        else
                            firstValue = indexValue;
                        ratios.Add(indexValue);
                    }
                    _coreRatios = ratios;
                }
                else
                {
                    // lastIndex starts at 1 because the group ends are 1-based. For 10 cores with
                    // ends 2,4,10 and ratios 53,52,50, this adds cores 1-2 at 53, cores 3-4 at 52
                    // and cores 5-10 at 50.
                    int lastIndex = 1;
                    for (int i = 0; i < 8; ++i)
                    {
                        int indexEnd = (int)((index >> (i * 8)) & 0xFF);
                        int indexValue = (int)((value >> (i * 8)) & 0xFF);
                        // A value byte of zero with an end byte of 0 or 255 marks the end of the
                        // groups; the padding below then fills the remaining cores with the last
                        // ratio.
                        if ((indexEnd == 255 && indexValue == 0) || (indexEnd == 0 && indexValue == 0))
                        {
                            lastIndex = ratios.Count;
                            indexEnd = _coreCount;
                            indexValue = ratios[ratios.Count - 1];
                            break;
                        }
                        else if (indexEnd > _coreCount)
                            indexEnd = _coreCount;

                        for (int j = lastIndex; j <= indexEnd; ++j)
                            ratios.Add(indexValue);

                        lastIndex = indexEnd + 1;
                        if (lastIndex > _coreCount)
                            break;
                    }
                    if (ratios.Count < _coreCount)
                    {
                        int lastValue = ratios[ratios.Count - 1];
                        while (ratios.Count < _coreCount)
                            ratios.Add(lastValue);
                    }
                    if (ratios.Count == _coreCount)
                        _coreRatios = ratios;
                }
            }
        }

        /// <summary>
        /// Joins each 64-bit register from its edx (high) and eax (low) halves. If the group end
        /// register can't be read, it still succeeds on parts with 8 or fewer cores by reporting a
        /// zero index, which selects the one-byte-per-core layout.
        /// </summary>
        private bool readCoreRatio(out ulong value, out ulong index)
        {
            index = value = 0;
            if (Ring0.Rdmsr(0x1AD, out uint eax, out uint edx))
            {
                value = (((ulong)edx) << 32) | eax;
                if (Ring0.Rdmsr(0x1AE, out eax, out edx))
                {
                    index = (((ulong)edx) << 32) | eax;
                    return true;
                }
                else if (_coreCount <= 8)
                {
                    index = 0;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts only non-increasing ratios, with the first one inside CoreRatioRange[0..1] and
        /// every later one at or above the minimum. values gets each distinct ratio in order.
        /// indexs gets the 0-based start of each later group, then the core count. For
        /// [53,53,52,52,50 x6] this gives values 53,52,50 and indexs 2,4,10. These indexs equal the
        /// 1-based group ends that updateCoreRatios decodes. More than 8 groups can't be encoded,
        /// so the check fails.
        /// </summary>
        private bool isCorrectCoreRatios(List<int> ratios, out List<int> values, out List<int> indexs)
        {
            values = new List<int>();
            indexs = new List<int>();
            if (ratios[0] > CoreRatioRange[1] || ratios[0] < CoreRatioRange[0])
                return false;
            int value = ratios[0];
            values.Add(value);
            // Only the first CoreCount entries are checked.
            for (int i = 1; i < _coreCount && i < ratios.Count; ++i)
            {
                if (ratios[i] > value || ratios[i] < CoreRatioRange[0])
                    return false;
                else if (ratios[i] != value)
                {
                    values.Add(ratios[i]);
                    indexs.Add(i);
                }
                value = ratios[i];
            }
            indexs.Add(_coreCount);
            if (values.Count > 8)
                return false;
            return true;
        }

        /// <summary>
        /// Packs ratio i into byte i of one 64-bit value, then writes the low half as eax and the
        /// high half as edx.
        /// </summary>
        private bool setCoreRatios(List<int> ratios)
        {
            ulong valueULL = 0, temp;
            for (int i = 0; i < ratios.Count; i++)
            {
                temp = ((ulong)ratios[i]) << (i * 8);
                valueULL |= temp;
            }
            uint eax = (uint)valueULL;
            uint edx = (uint)(valueULL >> 32);
            if (!Ring0.Wrmsr(0x1AD, eax, edx))
                return false;
            return true;
        }

        /// <summary>
        /// Stretches the last group to all supported cores when the caller passed fewer ratios than
        /// that. Writes byte i of the value register from values[i] and byte i of the group end
        /// register from indexs[i], for at most 8 groups, and writes the value register first.
        /// </summary>
        private bool setCoreRatiosByRange(List<int> ratios, List<int> values, List<int> indexs)
        {
            if (_supportCoreCount > ratios.Count)
                indexs[indexs.Count - 1] = _supportCoreCount;
            ulong value = 0, index = 0;
            ulong cnt = (ulong)values.Count;
            ulong temp = 0;
            for (int i = 0; i < 8; i++)
            {
                // values and indexs always have the same count, so cnt bounds the reads of both
                // lists.
                if (cnt <= 0)
                    break;
                temp = (ulong)values[i] << (i * 8);
                value |= temp;
                temp = (ulong)indexs[i] << (i * 8);
                index |= temp;
                cnt--;
            }

            uint eax = (uint)value;
            uint edx = (uint)(value >> 32);
            if (!Ring0.Wrmsr(0x1AD, eax, edx))
                return false;
            eax = (uint)index;
            edx = (uint)(index >> 32);
            if (!Ring0.Wrmsr(0x1AE, eax, edx))
                return false;
            return true;
        }

        /// <summary>
        /// Falls back to 8..83 when SMBIOS has no RingMesh entry. A missing or zero SMBIOS default
        /// becomes the last core's default ratio. Slot 2 becomes the current last-core ratio.
        /// </summary>
        private void initialMeshRatioRange()
        {
            int[] meshRatioRange = new int[3];

            var systemInfos = _smbios.SystemInfos;
            var mode = SMBIOS.SystemInfoMode.RingMesh;
            if (systemInfos.ContainsKey(mode))
            {
                meshRatioRange[0] = systemInfos[mode].Min;
                meshRatioRange[1] = systemInfos[mode].Max;
                _defaultMeshRatio = systemInfos[mode].Default;
                if (_defaultMeshRatio == 0)
                    _defaultMeshRatio = _defaultCoreRatios[_coreCount - 1];
            }
            else
            {
                meshRatioRange[0] = 8;
                meshRatioRange[1] = 83;
                _defaultMeshRatio = _defaultCoreRatios[_coreCount - 1];
            }
            meshRatioRange[2] = _coreRatios[_coreCount - 1];
            _meshRatioRange = meshRatioRange;
        }
        #endregion

        #region update
        /// <summary>
        /// A successful mailbox command 5 call sets BusClock to the result divided by 1000, so
        /// 100000 gives 100.0. Each core's ratio comes from bits 8-15 of register 0x198, read on
        /// that core's first thread through the affinity mask; ratio 50 at a 100 bus clock gives
        /// 5000.
        /// </summary>
        private void updateClock()
        {
            uint eax;
            if (Ring0.getOverclockingMailbox(5, 0, 0, out eax))
                BusClock = (float)eax / 1000.0f;
            float busClock = BusClock;
            uint ratioIndex = 0, eax1, edx1;
            float coreClock = 100.0f;
            for (int i = 0; i < CoreCount; ++i)
            {
                Thread.Sleep(1);
                if (Ring0.RdmsrTx(0x198, out eax, out uint edx, 1UL << CPUIDs[i][0].Thread))
                {
                    ratioIndex = ((eax >> 8) & 0xFF);
                    coreClock = (float)(ratioIndex * busClock);
                }
                Multipliers[i] = (int)ratioIndex;
                CoreClocks[i] = coreClock;
            }

            // Ring clock is the low 7 bits of register 0x621 times the bus clock, and it is
            // skipped while the bus clock is not positive.
            if (busClock > 0 && Ring0.Rdmsr(0x621, out eax1, out edx1))
            {
                MeshClock = (float)busClock * (int)(eax1 & 0x7F);
            }
        }

        /// <summary>
        /// The low 16 bits of edx are in units of 1/8192 V and are truncated to whole millivolts:
        /// 9830 gives 9830000/8192 = 1199, stored as 1.199.
        /// </summary>
        private void updateVoltages()
        {
            int vid = 0;
            for (int i = 0; i < CoreCount; ++i)
            {
                if (Ring0.RdmsrTx(0x198, out _, out uint edx, 1UL << CPUIDs[i][0].Thread))
                {
                    vid = (int)(((edx & 0xFFFF) * 1000) / (1 << 13));
                    CoreVoltages[i] = vid / 1000.0f;
                }
            }
        }

        /// <summary>
        /// Loops over CoreTemperatures, which is empty when the sensor flag is clear, so nothing is
        /// read then. Bit 31 marks a valid reading, and bits 16-22 give degrees below the core's
        /// TjMax: TjMax 100 and reading 35 give 65. An invalid reading or a failed read stores 0.
        /// </summary>
        private void updateTemperatures()
        {
            float temp = 0.0f;
            for (int i = 0; i < CoreTemperatures.Length; ++i)
            {
                if (Ring0.RdmsrTx(0x19C, out uint eax, out uint edx, 1UL << CPUIDs[i][0].Thread))
                {
                    if ((eax & 0x80000000) != 0)
                    {
                        float dts = (float)((eax & 0x007F0000) >> 16);
                        float tjMax = _tjMax[i];
                        float SLOPE = 1.0f;
                        temp = tjMax - SLOPE * dts;
                    }
                    else
                        temp = 0;
                }
                else
                    temp = 0;

                CoreTemperatures[i] = temp;
            }
        }

        /// <summary>
        /// Reads bits 16-23 of register 0x1A2 on each core's first thread, and uses 100 for any
        /// core whose read fails.
        /// </summary>
        private float[] getTjMaxFromMSR()
        {
            float[] tjMax = new float[_coreCount];
            for (int i = 0; i < _coreCount; i++)
            {
                if (Ring0.RdmsrTx(0x1A2, out uint eax, out uint edx, 1UL << CPUIDs[i][0].Thread))
                    tjMax[i] = (float)((eax >> 16) & 0xFF);
                else
                    tjMax[i] = 100.0f;
            }
            return tjMax;
        }
        #endregion

        #region voltage control
        /// <summary>
        /// Must run before Load, Save or VoltageControls are used, because it creates the list they
        /// iterate. The Vcore control is added only when mailbox domain 0 answers. Its override
        /// range goes to the ISL69269 device, and its adaptive target and offset ranges go to the
        /// combined control.
        /// </summary>
        public void CreateVoltageCtrl()
        {
            _voltageContorls = new List<IVoltageCtrl>();
            var systemInfos = _smbios.SystemInfos;

            var superIO = _mainboard.SuperIO;

            MailboxVolCtrl vcoreMailboxVol = new MailboxVolCtrl(0);
            if (vcoreMailboxVol.GetVoltage(out bool isOverride, out ushort adaptiveTarget, out ushort OverrideTarget))
            {
                ISL69269 isl69269 = new ISL69269("Vcore", 202, 0x02, superIO, 0x2, ControlMode.OverrideTarget);
                var mode = SMBIOS.SystemInfoMode.VcoreOverrideTarget;
                if (systemInfos.ContainsKey(mode))
                {
                    var info = systemInfos[mode];
                    isl69269.SetControlRange(info.Min, info.Max, 1, info.Default);
                }
                else
                    isl69269.SetControlRange(800, _smbios.IsExtremeOCMode ? 2000 : 1500, 1, 1200);

                ComboVoltage2 vcoreComboVol = new ComboVoltage2("Vcore", vcoreMailboxVol, isl69269);

                mode = SMBIOS.SystemInfoMode.VcoreAdaptiveTarget;
                var mode2 = SMBIOS.SystemInfoMode.VcoreAdaptiveOffset;
                if (systemInfos.ContainsKey(mode) && systemInfos.ContainsKey(mode2))
                {
                    var info = systemInfos[mode];
                    vcoreComboVol.SetControlRange(ControlMode.AdaptiveTarget, info.Min, info.Max, 1, info.Default);
                    vcoreComboVol.VoltageLimit = info.Max;

                    info = systemInfos[mode2];
                    // The SMBIOS offset minimum keeps its magnitude in the low 15 bits, so a Min
                    // of 0x81F4 becomes -500.
                    int offsetMin = -(info.Min & 0x7FFF);
                    vcoreComboVol.SetControlRange(ControlMode.AdaptiveOffset, offsetMin, info.Max, 1, info.Default);
                }
                else
                {
                    vcoreComboVol.SetControlRange(ControlMode.AdaptiveTarget, 800, _smbios.IsExtremeOCMode ? 1720 : 1500, 1, 0);
                    vcoreComboVol.VoltageLimit = _smbios.IsExtremeOCMode ? 1720 : 1500;
                    vcoreComboVol.SetControlRange(ControlMode.AdaptiveOffset, -500, _smbios.IsExtremeOCMode ? 500 : 300, 1, 0);
                }
                _voltageContorls.Add(vcoreComboVol);
            }

            //read VGT
            //Support VGT
            if (Ring0.ReadPciConfigWord(Ring0.GetPciAddress(0, 2, 0), 0, out ushort vendorID))
            {
                // The VGT control is built only when the word read from PCI device 0:2.0 matches
                // 0x8086 and mailbox domain 1 answers; otherwise the list holds only Vcore, or
                // nothing.
                if (vendorID == 0x8086)
                {
                    MailboxVolCtrl vgtMailboxVol = new MailboxVolCtrl(1);
                    if (vgtMailboxVol.GetVoltage(out isOverride, out adaptiveTarget, out OverrideTarget))
                    {
                        ComboVoltage vgtComboVol = new ComboVoltage("VGT", vgtMailboxVol, superIO, 13);
                        var mode = SMBIOS.SystemInfoMode.VGTAdaptiveTarget;
                        var mode2 = SMBIOS.SystemInfoMode.VGTAdaptiveOffset;
                        var mode3 = SMBIOS.SystemInfoMode.VGTOverrideTarget;
                        // SMBIOS ranges are used only when all three VGT entries exist; otherwise
                        // every range falls back to fixed values.
                        if (systemInfos.ContainsKey(mode) && systemInfos.ContainsKey(mode2) && systemInfos.ContainsKey(mode3))
                        {
                            var info = systemInfos[mode];
                            vgtComboVol.SetControlRange(ControlMode.AdaptiveTarget, info.Min, info.Max, 1, info.Default);
                            vgtComboVol.VoltageLimit = info.Max;

                            info = systemInfos[mode2];
                            int offsetMin = -(info.Min & 0x7FFF);
                            vgtComboVol.SetControlRange(ControlMode.AdaptiveOffset, offsetMin, info.Max, 1, info.Default);

                            info = systemInfos[mode3];
                            vgtComboVol.SetControlRange(ControlMode.OverrideTarget, info.Min, info.Max, 1, info.Default);
                        }
                        else
                        {
                            vgtComboVol.SetControlRange(ControlMode.AdaptiveTarget, 1200, 1500, 1, 0);
                            vgtComboVol.VoltageLimit = 1500;
                            vgtComboVol.SetControlRange(ControlMode.AdaptiveOffset, -500, _smbios.IsExtremeOCMode ? 500 : 300, 1, 0);
                            vgtComboVol.SetControlRange(ControlMode.OverrideTarget, 1000, _smbios.IsExtremeOCMode ? 1500 : 1400, 1, 1000);
                        }
                        _voltageContorls.Add(vgtComboVol);
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Allocates one slot per core for each monitor array. CoreTemperatures gets zero length
        /// when bit 0 of the CPUID leaf 6 EAX data is clear. TjMax falls back to 100 if register
        /// 0x1A2 can't be read.
        /// </summary>
        private void initialInformation()
        {
            BusClock = 100.0f;
            Multipliers = new int[CoreCount];
            CoreClocks = new float[CoreCount];
            CoreVoltages = new float[CoreCount];
            if ((CPUIDs[0][0].Data[6, 0] & 1) != 0)//isEnableTemperatureSensor
            {
                CoreTemperatures = new float[CoreCount];
            }
            else
            {
                CoreTemperatures = new float[0];
            }

            _tjMax = getTjMaxFromMSR();
            TjMax = 100;
            uint eax, edx;
            if (Ring0.Rdmsr(0x1A2, out eax, out edx))
            {
                TjMax = (int)(eax >> 16) & 0xFF;
            }

            Technology = 14;

            Revision = getRevision();

            MaxTDP = getMaxTDP();
        }

        /// <summary>
        /// The CPUID leaf 1 EAX value must equal the table's base signature plus the stepping; for
        /// example, 0x000A0655 maps to "Q0". Returns an empty string when nothing matches.
        /// </summary>
        private string getRevision()
        {
            if (_processorRevisionTable.Count == 0)
            {
                _processorRevisionTable.Add(new ProcessorRevision { cpuidData = 0x000A0650, revision = (byte)0x0, revisionStr = "G0" });
                _processorRevisionTable.Add(new ProcessorRevision { cpuidData = 0x000A0650, revision = (byte)0x1, revisionStr = "P0" });
                _processorRevisionTable.Add(new ProcessorRevision { cpuidData = 0x000A0650, revision = (byte)0x2, revisionStr = "R1" });
                _processorRevisionTable.Add(new ProcessorRevision { cpuidData = 0x000A0650, revision = (byte)0x3, revisionStr = "G1" });
                _processorRevisionTable.Add(new ProcessorRevision { cpuidData = 0x000A0650, revision = (byte)0x4, revisionStr = "P1" });
                _processorRevisionTable.Add(new ProcessorRevision { cpuidData = 0x000A0650, revision = (byte)0x5, revisionStr = "Q0" });
            }
            string revision = "";

            uint cpuidData = CPUIDs[0][0].Data[1, 0];
            foreach (var pr in _processorRevisionTable)
            {
                if (cpuidData == pr.cpuidData + pr.revision)
                {
                    revision = pr.revisionStr;
                    break;
                }
            }
            return revision;
        }

        /// <summary>
        /// The low 4 bits of register 0x606 are used as a right shift on the low 15 bits of
        /// register 0x614: a shift of 3 on 1000 gives 125. Returns 0 if either read fails.
        /// </summary>
        private int getMaxTDP()
        {
            int maxTDP = 0;
            if (Ring0.Rdmsr(0x606, out uint eax, out uint _))
            {
                int maxRatio = (int)(eax & 0xF);
                if (Ring0.Rdmsr(0x614, out eax, out _))
                {
                    maxTDP = ((int)(eax & 0x7FFF)) >> maxRatio;
                }
            }
            return maxTDP;
        }
        /// <summary>
        /// One row of the revision lookup table used by getRevision.
        /// </summary>
        public struct ProcessorRevision
        {
            public uint cpuidData;
            public byte revision;
            public string revisionStr;
        }
        public string Name
        {
            get { return CPUIDs[0][0].Name; }
        }

        public HardwareType HardwareType
        {
            get { return HardwareType.CPU; }
        }

        public IHardware[] SubHardware
        {
            get { return new IHardware[0]; }
        }

        public void Close() { }
        /// <summary>
        /// Refreshes clocks, temperatures and voltages in place; the arrays must already exist from
        /// initialInformation.
        /// </summary>
        public void Update()
        {
            updateClock();
            updateTemperatures();
            updateVoltages();
        }

        //SupportCPU
        #region interface ISupportCPU
        /// <summary>
        /// The Default MicroArchitecture
        /// </summary>
        public MicroArchitecture SupportMicroArchitecture
        {
            get; private set;
        }

        /// <summary>
        /// MaxTDP
        /// </summary>
        public int MaxTDP
        {
            get; private set;
        }

        /// <summary>
        /// CPUID struct
        /// CPUID[CPU_Count][Thread_Count]
        /// </summary>
        public CPUID[][] CPUIDs
        {
            get; private set;
        }

        public int CoreCount
        {
            get { return _coreCount; }
        }
        /// <summary>
        /// Core count times the thread entries listed for the first core.
        /// </summary>
        public int ThreadCount
        {
            get { return _coreCount * CPUIDs[0].Length; }
        }

        public int CoreRatioStage
        {
            get; private set;
        }

        public int[] CoreRatioRange
        {
            get { return _coreRatioRange; }
        }

        public int[] MeshRatioRange
        {
            get { return _meshRatioRange; }
        }

        public string MeshName
        {
            get { return "Ring"; }
        }

        public List<IVoltageCtrl> VoltageControls
        {
            get { return _voltageContorls; }
        }

        public bool IsSupportOC
        {
            get { return _isSupportOC; }
        }

        public bool IsSupportOV
        {
            get { return true; }
        }

        /// <summary>
        /// Returns whole millivolts with the same scaling as updateVoltages, or 0 if the read
        /// fails. No thread mask is given here, unlike the per-core reads.
        /// </summary>
        public int ReadVcoreVoltage()
        {
            int vid = 0;

            if (Ring0.Rdmsr(0x198, out _, out uint edx))
            {
                vid = (int)(((edx & 0xFFFF) * 1000) / (1 << 13));
            }
            return vid;
        }
        #endregion

        //for Monitor
        #region interface ISupportMonitor
        //Clock
        public int[] Multipliers
        {
            get; private set;
        }
        public float[] CoreClocks
        {
            get; private set;
        }
        public float[] CoreVoltages
        {
            get; private set;
        }
        //Temperature
        public float[] CoreTemperatures
        {
            get; private set;
        }
        //fix or user define
        public float BusClock
        {
            get; private set;
        }
        public float MeshClock
        {
            get; private set;
        }

        public void UpdateMonitor()
        {
            Update();
        }
        #endregion

        #region interface IProcessorInformation
        public int Technology
        {
            get; private set;
        }
        public int TjMax
        {
            get; private set;
        }
        public string Revision
        {
            get; private set;
        }
        #endregion

        #region interface IOverclock
        //Core
        public bool GetCoreRatios(out List<int> ratios, ValueType valueType = ValueType.Current)
        {
            // Every case returns a new list, so callers can't change the stored ratios. Current
            // reads the hardware again first, and Profile gives an empty list with false when no
            // profile has been loaded.
            switch (valueType)
            {
                case ValueType.Default:
                    ratios = new List<int>(_defaultCoreRatios);
                    return true;
                case ValueType.Profile:
                    ratios = _profileCoreRatios == null ? new List<int>() : new List<int>(_profileCoreRatios);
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
        /// The steps run in order and stop at the first failure; earlier register writes are not
        /// undone. The 0xCE read must succeed with bit 28 set before any ratio is validated.
        /// </summary>
        public bool SetCoreRatios(List<int> ratios)
        {
            if (!IsSupportOC)
                return false;
            if (!Ring0.Rdmsr(0xCE, out uint eax, out uint edx))
                return false;
            if ((eax & (1 << 28)) == 0)
                return false;

            if (!isCorrectCoreRatios(ratios, out List<int> values, out List<int> indexs))
                return false;

            // Range mode writes both group registers; otherwise each core gets its own byte, which
            // holds at most 8 cores.
            if (_isCoreRangeEnable)
            {
                if (!setCoreRatiosByRange(ratios, values, indexs))
                    return false;
            }
            else
            {
                if (!setCoreRatios(ratios))
                    return false;
            }

            //Enable Core > 3.1G RacetoHalt
            if (!CpuUtility.SetRaceToHalt(ratios[0], CPUIDs))
                return false;
            //OC Mailbox Core PLL RATIO
            if (!CpuUtility.SetRatioMailbox(0x0, ratios[0]))
                return false;

            // Reads the ratios back so that slot 2 of both range arrays shows what the hardware
            // now reports.
            updateCoreRatios();
            _coreRatioRange[2] = _coreRatios[0];
            _meshRatioRange[2] = _coreRatios[_coreCount - 1];
            return true;
        }

        //Mesh
        public bool GetMeshRatio(out int ratio, ValueType valueType = ValueType.Current)
        {
            // Profile returns true even when no profile was loaded, giving 0. Current, and any
            // other value, reads the low byte of register 0x621.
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
                    if (Ring0.Rdmsr(0x621, out uint eax, out _))
                    {
                        ratio =(int)(eax & 0xFF);
                        return true;
                    }
                    return false;
            }
           
        }
        /// <summary>
        /// Accepts ratios from MeshRatioRange[0] up to slot 2, the current last-core ratio. It then
        /// rewrites only the low byte of register 0x620 and sends the ratio to mailbox domain 2.
        /// </summary>
        public bool SetMeshRatio(int ratio)
        {
            if (!IsSupportOC)
                return false;
            if (ratio < MeshRatioRange[0] || ratio > MeshRatioRange[2])
                return false;
            if (!Ring0.Rdmsr(0x620, out uint eax, out uint edx))
                return false;

            eax &= 0xFFFFFF00;
            eax |= ((uint)ratio & 0xFF);
            if (!Ring0.Wrmsr(0x620, eax, edx))
                return false;
            //OC Mailbox Ring PLL RATIO
            if (!CpuUtility.SetRatioMailbox(0x2, ratio))
                return false;

            //If Mesh Ratio could not set, disable Ring to Core Offset RATIO
            if (GetMeshRatio(out int realRatio))
            {
                if (ratio == realRatio)
                    return true;
                else
                {
                    if (disableRingToCoreOffset())//disable ring to core offset
                    {
                        if (GetMeshRatio(out realRatio))
                        {
                            return true;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Reads mailbox command 0x18 and, only when bit 1 is clear, writes the result back with
        /// bit 1 set using command 0x19. Returns false when the bit is already set or either call
        /// fails.
        /// </summary>
        private bool disableRingToCoreOffset()
        {
            if (Ring0.getOverclockingMailbox((byte)0x18, 0, 0, out uint eax))
            {
                uint edx = eax;
                if ((eax & (1 << 1)) == 0)
                {
                    edx |= (1 << 1);
                    if (Ring0.setOverclockingMailbox((byte)0x19, 0, 0, edx))
                        return true;
                }
            }
            return false;
        }
        #endregion

        #region Save Profile
        /// <summary>
        /// Built once on first access, for example Type from the architecture name with conditions
        /// "IsSupportOC=True" and "CoreCount=10".
        /// </summary>
        public ProfileType ProfileType
        {
            get
            {
                if (_profileType.Type == null)
                {
                    _profileType.Type = SupportMicroArchitecture.ToString();
                    _profileType.Conditions = new List<string>();
                    _profileType.Conditions.Add("IsSupportOC=" + IsSupportOC);
                    _profileType.Conditions.Add("CoreCount=" + _coreCount);
                }
                return _profileType;
            }
        }
        /// <summary>
        /// Every entry must contain '=' and keys must be unique, because Dictionary.Add throws on a
        /// repeated key. Voltage entries have the form "IsOverride,Voltage,Offset", where
        /// IsOverride matches the string "True". A non-numeric ratio makes int.Parse throw.
        /// </summary>
        public void Load(List<string> profile)
        {
            Dictionary<string, string> profileData = new Dictionary<string, string>();
            foreach (string p in profile)
            {
                var v = p.Split('=');
                profileData.Add(v[0], v[1]);
            }

            if (IsSupportOV)
            {
                foreach (var vc in _voltageContorls)
                {
                    if (profileData.ContainsKey(vc.Name))
                    {
                        var v = profileData[vc.Name].Split(',');
                        vc.IsOverrideUI = (v[0] == "True");
                        vc.VoltageUI = v[1];
                        vc.OffsetUI = v[2];
                    }
                }
            }

            // When the per-core controller accepts the profile, its ring value replaces
            // MeshRatios, and the CoreRatios entries are never read.
            if (loadPerCore(profile, out string ring))
            {
                if (ring.Length > 0)
                    _profileMeshRatios = int.Parse(ring);

                //offical core ratio could not set vcore offset 
                if (!profileData.ContainsKey("Vcore"))
                {
                    foreach (var vc in _voltageContorls)
                    {
                        if (vc.Name == "Vcore")
                        {
                            vc.IsOverrideUI = false;
                            vc.VoltageUI = "Default";
                            vc.OffsetUI = "0.000";
                            break;
                        }
                    }
                }
                return;
            }

            // CoreRatios is a comma list such as "53,53,52" and is stored as given; it is checked
            // only when applied through SetCoreRatios.
            if (IsSupportOC)
            {

                if (profileData.ContainsKey(CORE_RATIOS))
                {
                    string[] coreRatios = profileData[CORE_RATIOS].Split(',');
                    List<int> lint = new List<int>();
                    for (int i = 0; i < coreRatios.Length; ++i)
                    {
                        lint.Add(int.Parse(coreRatios[i]));
                    }
                    _profileCoreRatios = new List<int>(lint);

                }

                if (profileData.ContainsKey(MESH_RATIOS))
                {
                    _profileMeshRatios = int.Parse(profileData[MESH_RATIOS]);
                }
            }
        }
        /// <summary>
        /// Writes what Load reads. Each voltage control becomes "Name=IsOverride,target,offset",
        /// with the target taken from the override or adaptive items depending on IsOverride, or 0
        /// when there are no items.
        /// </summary>
        public void Save(out List<string> profile)
        {
            profile = new List<string>();

            string profileStr;
            if (IsSupportOV)
            {
                foreach (var vc in _voltageContorls)
                {
                    profileStr = vc.Name + "=";
                    profileStr += vc.IsOverride + ",";
                    ControlMode controlMode = vc.IsOverride ? ControlMode.OverrideTarget : ControlMode.AdaptiveTarget;
                    var items = vc.GetItems(controlMode);
                    if (items == null)
                        profileStr += "0,";
                    else
                    {
                        int index = vc.GetItemsIndex(controlMode);
                        profileStr += items[index] + ",";
                    }
                    items = vc.GetItems(ControlMode.AdaptiveOffset);
                    int index2 = vc.GetItemsIndex(ControlMode.AdaptiveOffset);
                    profileStr += items[index2];
                    profile.Add(profileStr);
                }
            }
            List<string> perCoreProfile;
            // Per-core output replaces the CoreRatios and MeshRatios entries, matching how Load
            // gives the per-core path priority.
            if (savePerCore(out perCoreProfile))
            {
                profile.AddRange(perCoreProfile);
                return;
            }

            if (IsSupportOC)
            {
                // GetCoreRatios with Current refreshes the ratios itself, so this call only
                // repeats that read.
                updateCoreRatios();
                if (GetCoreRatios(out List<int> ratios))
                {
                    profileStr = CORE_RATIOS + "=";
                    for (int i = 0; i < ratios.Count; i++)
                    {
                        profileStr += ratios[i].ToString();
                        if (i < ratios.Count - 1)
                            profileStr += ",";
                    }
                    profile.Add(profileStr);
                }

                if (GetMeshRatio(out int ratio))
                {
                    profileStr = MESH_RATIOS + "=" + ratio.ToString();
                    profile.Add(profileStr);
                }
            }
        }

        #region PerCore
        /// <summary>
        /// Fetched from the ELeetXCtrl singleton on first use. While the singleton has none, it
        /// stays null and is looked up again on each access.
        /// </summary>
        public Hardware.PerCore.IPerCoreCtrl PerCore
        {
            get
            {
                if (_perCore == null)
                {
                    ELeetXCtrl ectCtrl = ELeetXCtrl.Instance;
                    _perCore = ectCtrl.PerCoreCtrl;
                }
                return _perCore;
            }
        }
        private bool loadPerCore(List<string> profile, out string ring)
        {
            // A CPU without overclocking has no per-core control.
            ring = "";
            return this.PerCore != null && this.PerCore.SetProfile(profile, out ring);
        }
        /// <summary>
        /// Reports false, with an empty list, unless a controller exists and IsPerCore is true.
        /// </summary>
        private bool savePerCore(out List<string> profile)
        {
            profile = new List<string>();

            if (PerCore?.IsPerCore != true)
                return false;
            return this.PerCore.GetProfile(out profile);
        }
        #endregion
        #endregion
    }
}
