/*
 * Reads and tunes an Intel desktop CPU through Ring0 access to MSRs, PCI configuration space and
 * the overclocking mailbox. The constructor reads ratio defaults and ranges, builds the voltage
 * controls, fills fixed information and then takes a first sample of clocks, temperatures and
 * voltages; Update and UpdateMonitor refresh those samples later. Setting core or ring ratios
 * writes the MSR first, then mirrors the value into the mailbox, and the core path also recomputes
 * both ratio ranges. Per-core reads pin to each core's first thread with a one-bit affinity mask.
 * Profile Load only parses text into fields and voltage UI values, while Save writes the current
 * hardware values in the same key=value form.
 */
using System;
using System.Collections.Generic;
using MyNetLibrary;
using Z590Lib.Hardware;
using Z590Lib.Hardware.CPU;
using Z590Lib.Hardware.LPC;
using SMBUS = Z590Lib.Hardware.SMBUS;
using Z490Lib.Models;
using static Z490Lib.Models.ELeetXSetting;
using MyNetLibrary.WinRing0;
using System.Threading;
using System.Linq;

namespace Z490Lib.Hardware.CPU
{
    internal class IntelCPU_CoffeeLake : GenericCPU, ISupportCPU, IProfile
    {
        #region FixValue
        /// <summary>
        /// Returned as-is for ValueType.Default in GetMeshRatio; nothing reads it from hardware.
        /// </summary>
        private int _defaultMeshRatios = 43;        // reference form 10900KF
        #endregion
        #region SMBIOS
        private SMBIOS _smbios;
        #endregion
        #region SMBUS
        private SMBUS.SMBUS _smbus;
        #endregion
        #region CoreRatio
        /// <summary>
        /// One entry per core, filled from the mailbox by getDefaultCoreRatios; a core whose
        /// mailbox read failed keeps 0.
        /// </summary>
        private int[] _defaultCoreRatios;
        #endregion
        #region TjMax
        /// <summary>
        /// Per-core TjMax read once at construction, used as the base that each core's thermal
        /// readout is subtracted from.
        /// </summary>
        private float[] _tjMax;
        #endregion
        #region Vcore, VGT... -> Vcore_VID
        // Adaptive Control
        // ISL69269(MPVR, Master VDDQ Regulation for Desktop CPU)
        private List<IVoltageCtrl> _voltageContorls;
        #endregion
        #region IsSupportOC
        /// <summary>
        /// Stays false unless bit 8 of the mailbox reply in initialRatios is set; it gates
        /// SetCoreRatios, SetMeshRatio and the ratio parts of Load and Save.
        /// </summary>
        private bool _isSupportOC;
        #endregion
        #region CoreRatios
        private const string CORE_RATIOS = "CoreRatios";
        #endregion
        #region MeshRatios
        private const string MESH_RATIOS = "MeshRatios";
        #endregion
        #region Profile
        /// <summary>
        /// Stays null until Load finds a CoreRatios entry, which is how GetCoreRatios(Profile)
        /// tells loaded from not loaded.
        /// </summary>
        private List<int> _profileCoreRatios;
        /// <summary>
        /// No null state, so GetMeshRatio(Profile) reports 0 with success when no profile has been
        /// loaded.
        /// </summary>
        private int _profileMeshRatios;
        #endregion
        #region ProcessorRevision
        /// <summary>
        /// One row of the stepping table: a CPUID signature plus the PCI revision byte that
        /// together map to a revision name.
        /// </summary>
        public struct ProcessorRevision
        {
            public uint cpuidData;
            public byte revision;
            public string revisionStr;
        }
        /// <summary>
        /// Left empty here and filled on the first getRevision call.
        /// </summary>
        private List<ProcessorRevision> _processorRevisionTable = new List<ProcessorRevision>
        {
        };
        #endregion
        #region ProfileType
        private ProfileType _profileType;
        #endregion
        /// <summary>
        /// Order matters: _smbios must be set before initialVoltageCtrl reads IsExtremeOCMode, and
        /// initialInformation must allocate the per-core arrays before Update writes into them.
        /// </summary>
        public IntelCPU_CoffeeLake(int processorIndex, CPUID[][] cpuid, ISettings settings) : base(processorIndex, cpuid, settings)
        {
            SupportMicroArchitecture = GenericCPU.GetSupportMicroarchitecture(cpuid[0][0]);
            CPUIDs = cpuid;

            _smbios = SMBIOS.Instance;
            _smbus = SMBUS.SMBUS.Instance;

            initialRatios();
            initialVoltageCtrl();

            initialInformation();

            Update();
        }

        /// <summary>
        /// Base state is refreshed first; updateClock, updateTemperatures and updateVoltages then
        /// overwrite the per-core arrays in place.
        /// </summary>
        public override void Update()
        {
            base.Update();
            updateClock();
            updateTemperatures();
            updateVoltages();
        }
        #region 1. CPU Turbo Ratio Mailbox Interface(MMIO)

        /// <summary>
        /// Fills the OC flag, default core ratios, the core ratio range and step, and the ring
        /// ratio range; CoreRatioRange must be set before anything validates ratios against it.
        /// </summary>
        private void initialRatios()
        {
            uint temp;
            if (Ring0.getOverclockingMailbox((byte)Mailbox.CMD80, 0x00, 0, out temp))
            {
                _isSupportOC = (temp & 0x100) > 0;
            }
            getDefaultCoreRatios();
            CoreRatioRange = getCoreRatioRange();
            CoreRatioStage = isCoreRatioStageEnabled() ? 8 : 1;

            MeshRatioRange = getMeshRatioRange();
        }

        /// <summary>
        /// Read-modify-write of a mailbox ratio domain: only the low byte changes and the upper 24
        /// bits are written back as read. Example: a read of 0x00012B30 with ratio 50 (0x32) gives
        /// 0x00012B32. When the new word equals the old one, no write is sent and the call still
        /// counts as success.
        /// </summary>
        private bool setMailbox(byte domainID, int ratio)
        {
            uint mailboxData;
            if (Ring0.getOverclockingMailbox((byte)Mailbox.RATIO_RW, domainID, 0, out mailboxData))
            {
                uint tempData = mailboxData;
                mailboxData = mailboxData & 0xffffff00;
                mailboxData = mailboxData + (uint)ratio;
                if (mailboxData == tempData)
                {
                    // value is not changed, no need to commit to hardware.
                    return true;
                }
                if (Ring0.setOverclockingMailbox((byte)Mailbox.RATIO_WRITE_RAW, domainID, 0, mailboxData))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region 2. CPU Turbo Core Ratio Limit
        /// <summary>
        /// Joins the two 32-bit halves into one 64-bit value whose byte n is the turbo ratio for
        /// n+1 active cores; value is 0 when the read fails.
        /// </summary>
        private bool readCoreRatio(out ulong value)
        {
            value = 0;
            uint lowRegister, highRegister;
            if (Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_TURBO_RATIO_LIMIT, out lowRegister, out highRegister))
            {
                value = ((ulong)highRegister << 32) | lowRegister;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Requires ratios to hold at least coreCount entries, since indexes up to coreCount-1 are
        /// read. The first ratio must lie within CoreRatioRange[0]..CoreRatioRange[1], and each
        /// later one must be at least the minimum and no higher than the one before it. Example
        /// with min 8 and max 53: [53,53,51,50] passes, [50,52,...] fails at index 1. On success
        /// values holds exactly coreCount entries.
        /// </summary>
        private bool isCorrectCoreRatios(List<int> ratios, out List<int> values)
        {
            values = new List<int>();
            if (ratios[0] > CoreRatioRange[1] || ratios[0] < CoreRatioRange[0])
            {
                return false; // range erro 
            }
            int lastValue = ratios[0];
            values.Add(lastValue);
            for (int i = 1; i < coreCount; i++)
            {
                if (ratios[i] > lastValue || ratios[i] < CoreRatioRange[0])
                {
                    return false;
                }
                values.Add(ratios[i]);
                lastValue = ratios[i];
            }
            return true;
        }

        /// <summary>
        /// Writes MSR 0x199 on every logical thread, each pinned by its own affinity bit, replacing
        /// only bits 8-15 with ratio. A thread whose field already matches is skipped, and the
        /// first failed read or write stops the loop and returns false, so threads already written
        /// stay changed.
        /// </summary>
        private bool setRaceToHalt(int ratio)
        {
            ulong affinity;
            uint lowRegister, highRegister;
            for (int i = 0; i < cpuid.Length; i++)
            {
                for (int j = 0; j < cpuid[0].Length; j++)
                {
                    affinity = (ulong)1 << cpuid[i][j].Thread;
                    if (!Ring0.RdmsrTx(0x199, out lowRegister, out highRegister, affinity))
                    {
                        return false;
                    }
                    uint tempData = lowRegister;
                    lowRegister &= 0xFFFF00FF;
                    lowRegister += (uint)(ratio << 8);
                    if (tempData == lowRegister)
                    {
                        continue; // value is not changed, no need to commit to hardware.
                    }
                    if (!Ring0.WrmsrTx(0x199, lowRegister, highRegister, affinity))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns [minimum, maximum, current single-core turbo] or null. The minimum comes from
        /// bits 8-15 of the high half of MSR_PLATFORM_INFO (default 8), the maximum from the low
        /// byte of the domain-0 mailbox reply (default 0x53 = 83), and the current value from byte
        /// 0 of MSR_TURBO_RATIO_LIMIT.
        /// </summary>
        private int[] getCoreRatioRange()
        {
            int[] result = new int[3];
            result[0] = 0x08; // cpu min ratio
            uint lowRegister, highRegister;
            if (Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_PLATFORM_INFO, out lowRegister, out highRegister))
            {
                result[0] = (int)(highRegister >> 8) & 0xff;
            }
            result[1] = 0x53; // cpu default max ratio
            if (Ring0.getOverclockingMailbox((byte)Mailbox.CMD80, 0x00, 0, out lowRegister))
            {
                result[1] = (int)lowRegister & 0xff;
            }
            // Only this read can make the method return null; the earlier two keep their defaults
            // on failure.
            if (!Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_TURBO_RATIO_LIMIT, out lowRegister, out highRegister))
            {
                return null;
            }
            result[2] = (int)lowRegister & 0xff;

            // Example: maximum 53 with a current turbo ratio of 55 gives null rather than an
            // inverted range.
            if (result[2] > result[1])
            {
                return null;
            }
            return result;
        }

        /// <summary>
        /// Bit 1 of the MSR's low half selects a ratio step of 8 instead of 1 in initialRatios.
        /// </summary>
        private bool isCoreRatioStageEnabled()
        {
            bool enabled = false;
            uint valueLow, valueHigh;
            if (Ring0.Rdmsr(0x1fc, out valueLow, out valueHigh))
            {
                if ((valueLow & 0x02) > 0)
                {
                    enabled = true;
                }
            }
            return enabled;
        }
        #endregion
        #region IA/GT/SA Ratios
        /// <summary>
        /// Each mailbox domain reply packs four per-core ratios, one per byte starting from the
        /// lowest. Example for 6 cores: domain 0 fills cores 0-3 and domain 1 fills cores 4-5, then
        /// the loop stops.
        /// </summary>
        private void getDefaultCoreRatios()
        {
            int index = 0;
            byte domain = 0;
            _defaultCoreRatios = new int[coreCount];
            while (index < coreCount)
            {
                uint mailboxData;
                if (Ring0.getOverclockingMailbox((byte)Mailbox.DefaultRatio, domain, 0, out mailboxData))
                {
                    for (int i = 0; i < 4; i++) // 0,1,2,3
                    {
                        _defaultCoreRatios[index] = (int)(mailboxData >> (i * 8) & 0xff);
                        index++;
                        if (index == coreCount)
                        {
                            break;
                        }
                    }
                }
                // A failed read still moves to the next domain without advancing index; the byte
                // counter wrapping back to 0 after 255 ends the loop, so it cannot spin forever.
                domain = (byte)(domain + 1);
                if (domain == 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Same shape as getCoreRatioRange for the ring: minimum from bits 8-15 of
        /// MSR_RING_RATIO_LIMIT (default 8), maximum from mailbox domain 2 (default 83). Returns
        /// null when the turbo limits cannot be read or the third value exceeds the maximum.
        /// </summary>
        private int[] getMeshRatioRange()
        {
            int[] result = new int[3];
            result[0] = 0x08; // cpu min ratio
            uint lowRegister, highRegister;
            if (Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_RING_RATIO_LIMIT, out lowRegister, out highRegister))
            {
                result[0] = (int)(lowRegister >> 8) & 0xff;
            }
            result[1] = 0x53; // cpu default max ratio
            if (Ring0.getOverclockingMailbox((byte)Mailbox.CMD80, 0x02, 0, out lowRegister))
            {
                result[1] = (int)lowRegister & 0xff;
            }

            ulong value;
            if (readCoreRatio(out value))
            {
                // The third entry is taken from byte coreCount-1 of the turbo limit value, the
                // ratio entry for all cores active; with 8 cores that is bits 56-63. SetMeshRatio
                // uses it as its upper bound.
                int index = coreCount - 1;
                result[2] = (int)((value >> 8 * index) & 0xff);

                if (result[2] > result[1])
                {
                    return null;
                }
                return result;
            }
            return null;
        }
        #endregion
        #region Voltage
        /// <summary>
        /// Builds up to two voltage controls; each is added only when its mailbox domain answers
        /// GetVoltage, so the list can be empty.
        /// </summary>
        private void initialVoltageCtrl()
        {
            _voltageContorls = new List<IVoltageCtrl>();
            MailboxVolCtrl mailboxVolCtrl;
            ISuperIO superIO = ELeetXCtrl.Instance.Mainboard.SuperIO;
            bool ocMailboxVoltageValid;
            ushort maxValue, stepValue;
            mailboxVolCtrl = new MailboxVolCtrl(0); // IA Override
            if (mailboxVolCtrl.GetVoltage(out ocMailboxVoltageValid, out maxValue, out stepValue))
            {
                // The MPVR handles the fixed override path of Vcore and is paired with mailbox
                // domain 0 in a ComboVoltage2.
                ISL69269 mpvr = new ISL69269("Vcore", 0xCA, 0x01, superIO, 2, ControlMode.OverrideTarget);
                mpvr.SetControlRange(800, _smbios.IsExtremeOCMode ? 2000 : 1500, 1, 900);

                ComboVoltage2 vddc = new ComboVoltage2("Vcore", mailboxVolCtrl, mpvr);
                // Extreme OC mode widens the adaptive target bound to 17200 for more than six
                // cores or 15200 otherwise, compared with 1500 normally; the offset bound rises
                // from 300 to 500.
                vddc.SetControlRange(ControlMode.AdaptiveTarget, 800, _smbios.IsExtremeOCMode ?
                    (coreCount > 6 ? 17200 : 15200) : 1500, 1, 0);
                vddc.SetControlRange(ControlMode.AdaptiveOffset, -500, _smbios.IsExtremeOCMode ? 500 : 300, 1, 0);
                _voltageContorls.Add(vddc);
            }
            ushort vendorID;
            // The GT control exists only when PCI device 0:2.0 reports the Intel vendor ID 0x8086
            // and mailbox domain 1 answers.
            if (Ring0.ReadPciConfigWord(Ring0.GetPciAddress(0, 2, 0), 0x00, out vendorID)) // cpu integrated graphics, 0:bus, 2:device, 0:function
            {
                if (vendorID == 0x8086)
                {
                    mailboxVolCtrl = new MailboxVolCtrl(1); // GT Override
                    if (mailboxVolCtrl.GetVoltage(out ocMailboxVoltageValid, out maxValue, out stepValue))
                    {
                        // VGT pairs mailbox domain 1 with a Super I/O reading at 0x0d and sets
                        // ranges for all three control modes.
                        ComboVoltage vccgt = new ComboVoltage("VGT", mailboxVolCtrl, superIO, 0x0d);

                        vccgt.SetControlRange(ControlMode.AdaptiveTarget, 1200, 1500, 1, 0);
                        vccgt.SetControlRange(ControlMode.AdaptiveOffset, -500, _smbios.IsExtremeOCMode ? 500 : 300, 1, 0);
                        vccgt.SetControlRange(ControlMode.OverrideTarget, 1000, _smbios.IsExtremeOCMode ? 1500 : 1400, 1, 1000);
                        _voltageContorls.Add(vccgt);
                    }
                }
            }
        }
        #endregion

        #region Basic Information
        /// <summary>
        /// Allocates every per-core array with coreCount slots except CoreTemperatures, whose
        /// length is decided by the CPUID check below.
        /// </summary>
        private void initialInformation()
        {
            BusClock = 100.0f;
            Multipliers = new int[coreCount];
            CoreClocks = new float[coreCount];
            CoreVoltages = new float[coreCount];
            // With bit 0 of the leaf-6 data clear, CoreTemperatures stays empty, so
            // updateTemperatures does nothing and _tjMax is never indexed.
            if ((cpuid[0][0].Data[6, 0] & 0x01) != 0)
            {
                CoreTemperatures = new float[coreCount];
            }
            else
            {
                // not support CPU core temperature.
                CoreTemperatures = new float[0];
            }
            _tjMax = getTjMaxFromMSR();
            // CPU maximum temperature from MSR 1A2.
            TjMax = 100;
            uint valueLow, valueHigh;
            // Package TjMax is bits 16-23 of the low half; it remains 100 when the read fails.
            if (Ring0.Rdmsr((uint)MSR_PROCESSOR.IA32_TEMPERATURE_TARGET, out valueLow, out valueHigh))
            {
                TjMax = (int)(valueLow >> 16) & 0xff;
            }
            Technology = 14; // process node in nm
            Revision = getRevision();
        }

        /// <summary>
        /// Matches the CPUID signature from leaf 1 together with the revision byte at offset 8 of
        /// PCI device 0:0.0 against the table. Returns an empty string when the PCI read fails or
        /// no row matches both values.
        /// </summary>
        private string getRevision()
        {
            if (_processorRevisionTable.Count == 0)
            {
                _processorRevisionTable.Add(new ProcessorRevision { cpuidData = 0x0906ED, revision = 0x0d, revisionStr = "R0" });
                _processorRevisionTable.Add(new ProcessorRevision { cpuidData = 0x0906EA, revision = 0x07, revisionStr = "U0" });
                _processorRevisionTable.Add(new ProcessorRevision { cpuidData = 0x0806EA, revision = 0x08, revisionStr = "D0" });
                _processorRevisionTable.Add(new ProcessorRevision { cpuidData = 0x0906EC, revision = 0x0a, revisionStr = "P0" });
            }
            string revision = "";
            uint signature = cpuid[0][0].Data[1, 0];
            byte coreRevision;
            // Note: In Intel doc, this register is called 'Core Revision ID'
            if (Ring0.ReadPciConfigByte(Ring0.GetPciAddress(0, 0, 0), 8, out coreRevision))
            {
                foreach (ProcessorRevision toFindItem in _processorRevisionTable)
                {
                    if (signature == toFindItem.cpuidData && coreRevision == toFindItem.revision)
                    {
                        revision = toFindItem.revisionStr;
                        break;
                    }
                }
            }
            return revision;
        }
        #endregion
        #region Current Information
        /// <summary>
        /// BusClock comes from the mailbox value divided by 1000, e.g. 100000 gives 100.0; on a
        /// failed read the previous BusClock is kept.
        /// </summary>
        private void updateClock()
        {
            uint valueLow, valueHigh;
            uint divider;
            float multiplier;
            uint mailboxData;
            if (Ring0.getOverclockingMailbox((byte)Mailbox.EBLCK_F_OUT, 0x00, 0, out mailboxData))
            {
                BusClock = (float)mailboxData / 1000f;
            }
            float busClock = BusClock;
            divider = 0;
            for (int i = 0; i < coreCount; i++)
            {
                // Each core read is spaced by a 1 ms sleep, so a full update takes at least
                // coreCount milliseconds.
                System.Threading.Thread.Sleep(1);
                if (Ring0.RdmsrTx((uint)MSR_PROCESSOR.IA32_PERF_STATUS, out valueLow, out valueHigh, (ulong)1 << cpuid[i][0].Thread))
                {
                    // Platform-specific method #1
                    divider = (valueLow >> 8) & 0xff;
                    multiplier = divider * busClock; // 0x2b = 43 * 100 = 4300Mhz
                }
                else
                {
                    // Without a perf-status reading the core clock falls back to the time stamp
                    // counter frequency.
                    multiplier = (float)TimeStampCounterFrequency; // REF clock
                }
                Multipliers[i] = (int)divider;
                CoreClocks[i] = multiplier;
            }
            // The ring clock is bus clock times the low 7 bits of MSR 0x621, e.g. 100 MHz times 43
            // is 4300 MHz; skipped when the bus clock is not positive.
            if (busClock > 0)
            {
                if (Ring0.Rdmsr(0x621, out valueLow, out valueHigh))
                {
                    MeshClock = busClock * ((int)(valueLow & 0x7F));
                }
            }
        }

        /// <summary>
        /// A core whose read fails keeps its previous CoreVoltages entry instead of being zeroed.
        /// </summary>
        private void updateVoltages()
        {
            int voltage = 0;
            for (int i = 0; i < coreCount; i++)
            {
                uint lowRegister, highRegister;
                if (Ring0.RdmsrTx((uint)MSR_PROCESSOR.IA32_PERF_STATUS, out lowRegister, out highRegister, (ulong)1 << cpuid[i][0].Thread))
                {
                    // The high half's low 16 bits count units of 1/8192 V, scaled here to
                    // millivolts. Example: 0x2000 (8192) gives 1000 mV, stored as 1.0 V.
                    voltage = (int)(((highRegister & 0xffff) * 1000) / 8192);
                    CoreVoltages[i] = voltage / 1000.0f;
                }
            }
        }

        /// <summary>
        /// Same conversion as updateVoltages, but without an affinity mask, so it reads whichever
        /// thread runs the call; returns millivolts, or 0 on failure.
        /// </summary>
        public int ReadVcoreVoltage() // Get Vcore value
        {
            int voltage = 0;
            uint lowRegister, highRegister;
            if (Ring0.Rdmsr((uint)MSR_PROCESSOR.IA32_PERF_STATUS, out lowRegister, out highRegister))
            {
                voltage = (int)(((highRegister & 0xffff) * 1000) / 8192);
            }
            return voltage;
        }

        /// <summary>
        /// Each core reads its own thermal status on its first thread; both an invalid reading and
        /// a failed read store 0.
        /// </summary>
        private void updateTemperatures()
        {
            float temperature = 0.0f;
            for (int i = 0; i < CoreTemperatures.Length; ++i)
            {
                uint lowRegister, highRegister;

                if (Ring0.RdmsrTx((uint)MSR_PROCESSOR.IA32_THERM_STATUS, out lowRegister, out highRegister, (ulong)1 << (cpuid[i][0].Thread)))
                {
                    if ((lowRegister & 0x80000000) != 0) // Reading is valid
                    {
                        // Bits 16-22 hold degrees below TjMax. Example: TjMax 100 and a readout of
                        // 35 give 65 °C.
                        float deg = (float)((lowRegister & 0x7f0000) >> 16);
                        float TjMAX = _tjMax[i];
                        float ReferenceTemperature = 1.0f;
                        temperature = TjMAX - ReferenceTemperature * deg;
                    }
                    else
                    {
                        temperature = 0.0f;
                    }
                }
                else
                {
                    temperature = 0.0f;
                }
                CoreTemperatures[i] = temperature;
            }
        }
        /// <summary>
        /// Reads bits 16-23 of the temperature target on each core's first thread; a failed read
        /// stores 100.
        /// </summary>
        private float[] getTjMaxFromMSR()
        {
            uint lowRegister, highRegister;
            float[] result = new float[coreCount];
            for (int i = 0; i < coreCount; i++)
            {
                if (Ring0.RdmsrTx((uint)MSR_PROCESSOR.IA32_TEMPERATURE_TARGET, out lowRegister, out highRegister, (UInt64)1 << cpuid[i][0].Thread))
                {
                    result[i] = ((lowRegister >> 16) & 0xff);
                }
                else
                {
                    result[i] = 100.0f; // Intel Default Tj max for unknown cpu. 
                }
            }
            return result;
        }
        #endregion
        #region ISupportCPU(implement)
        public GenericCPU GenericCPU
        {
            get => this;
        }
        public CPUID[][] CPUIDs { get; private set; }
        public int CoreCount
        {
            get => coreCount;
        }
        /// <summary>
        /// Threads per core come from the length of the first CPUID row, so every core is counted
        /// with the same thread count.
        /// </summary>
        public int ThreadCount
        {
            get => coreCount * cpuid[0].Length;
        }
        public int CoreRatioStage
        {
            get; private set;
        }

        public int[] CoreRatioRange
        {
            get; private set;
        }

        /// <summary>
        /// Default returns a copy of the mailbox defaults; Profile returns a copy of the loaded
        /// ratios, or an empty list with false when none were loaded; Current unpacks one byte per
        /// core from the turbo limit MSR, core 0 from the lowest byte.
        /// </summary>
        public bool GetCoreRatios(out List<int> ratios, ValueType valueType = ValueType.Current)
        {
            switch (valueType)
            {
                case ValueType.Default:
                    if (_defaultCoreRatios == null)
                    {
                        ratios = null;
                        return false;
                    }
                    ratios = new List<int>(_defaultCoreRatios);
                    return true;
                case ValueType.Profile:
                    ratios = new List<int>(_profileCoreRatios ?? new List<int>());
                    return _profileCoreRatios != null;
                case ValueType.Current:
                default:
                    ratios = new List<int>();
                    ulong item;
                    if (readCoreRatio(out item))
                    {
                        for (int i = 0; i < coreCount; i++)
                        {
                            int value = (int)((item >> (i * 8)) & 0xff);
                            ratios.Add(value);
                        }
                        return true;
                    }
                    return false;
            }
        }

        /// <summary>
        /// Order of steps: OC support, bit 28 of MSR_PLATFORM_INFO low half, validation, the packed
        /// MSR write, the per-thread 0xFF field, and then the mailbox for ratios[0]. A failure
        /// after the MSR write returns false but leaves earlier writes in place.
        /// </summary>
        public bool SetCoreRatios(List<int> ratios)
        {
            List<int> values;
            uint lowRegister, highRegister;
            if (!IsSupportOC)
            {
                return false;
            }
            if (!Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_PLATFORM_INFO, out lowRegister, out highRegister))
            {
                return false;
            }
            if ((lowRegister & 0x10000000) == 0)
            {
                return false;
            }
            if (!isCorrectCoreRatios(ratios, out values))
            {
                return false;
            }

            ulong item = 0, tempData;
            // Packs one ratio per byte, core 0 in the lowest byte. Example: [53,53,51] packs to
            // 0x333535.
            for (int i = 0; i < values.Count; i++)
            {
                tempData = ((ulong)values[i]) << (i * 8);
                item |= tempData;
            }
            lowRegister = (uint)(item);
            highRegister = (uint)(item >> 32);
            if (!Ring0.Wrmsr((uint)MSR_PROCESSOR.MSR_TURBO_RATIO_LIMIT, lowRegister, highRegister)) // MSR_TURBO_RATIO_LIMIT(0x1AD)
            {
                return false;
            }
            if (!setRaceToHalt(0xFF))
            {
                return false;
            }
            if (!setMailbox(0, ratios[0]))
            {
                return false;
            }
            // Both ranges are recomputed because their third entries come from the turbo limit
            // just written.
            CoreRatioRange = getCoreRatioRange();
            MeshRatioRange = getMeshRatioRange();
            return true;
        }
        public string MeshName
        {
            get => "Ring"; // the Ring bus connects all of the cores, integrated graphics, LLC cache
        }
        public int[] MeshRatioRange
        {
            get; private set;
        }
        /// <summary>
        /// Current is byte 0 of MSR_RING_RATIO_LIMIT; Default and Profile always report success,
        /// even with a profile value of 0.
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
                case ValueType.Current:
                default:
                    uint lowRegister, highRegister;
                    if (Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_RING_RATIO_LIMIT, out lowRegister, out highRegister))
                    {
                        ratio = (int)lowRegister & 0xff;
                        return true;
                    }
                    return false;
            }
        }
        public bool SetMeshRatio(int ratio)
        {
            if (!IsSupportOC)
            {
                return false;
            }
            // Bounds are the ring minimum and the third range entry, not the mailbox maximum;
            // ratio must lie inside that window.
            if (ratio < MeshRatioRange[0] || ratio > MeshRatioRange[2])
            {
                return false;
            }
            uint lowRegister, highRegister;
            if (!Ring0.Rdmsr((uint)MSR_PROCESSOR.MSR_RING_RATIO_LIMIT, out lowRegister, out highRegister))
            {
                return false;
            }
            // Replaces only the low byte of the ring limit, keeps the rest as read, and then
            // mirrors the ratio into mailbox domain 2.
            lowRegister &= 0xffffff00;
            lowRegister |= (uint)(ratio & 0xff);
            if (!Ring0.Wrmsr((uint)MSR_PROCESSOR.MSR_RING_RATIO_LIMIT, lowRegister, highRegister))
            {
                return false;
            }
            if (!setMailbox(2, ratio))
            {
                return false;
            }
            return true;
        }
        public List<IVoltageCtrl> VoltageControls
        {
            get => _voltageContorls;
        }
        public bool IsSupportOC
        {
            get => _isSupportOC;
        }
        public bool IsSupportOV
        {
            get => true;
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
            Update();
        }
        public int Technology { get; private set; }
        public int TjMax { get; private set; }
        public string Revision { get; private set; }
        #endregion
        #region IProfile
        /// <summary>
        /// Built on first access when Type is null and cached afterwards; the condition records the
        /// OC flag as text such as "IsSupportOC=True".
        /// </summary>
        public ProfileType ProfileType
        {
            get
            {
                if (_profileType.Type == null)
                {
                    _profileType.Type = GenericCPU.SupportMicroArchitecture.ToString();
                    _profileType.Conditions = new List<string>();
                    _profileType.Conditions.Add("IsSupportOC=" + IsSupportOC.ToString());
                }
                return _profileType;
            }
        }
        /// <summary>
        /// Each line must contain "=" and each key may appear only once: a line without "=" throws
        /// on temp[1] and a repeated key throws from Dictionary.Add. Parsed values only set voltage
        /// UI fields and profile fields; nothing is written to hardware.
        /// </summary>
        public void Load(List<string> profile)
        {
            Dictionary<string, string> block = new Dictionary<string, string>();
            foreach (string str in profile)
            {
                string[] temp = str.Split('=');
                block.Add(temp[0], temp[1]);
            }
            if (IsSupportOV)
            {
                foreach (IVoltageCtrl vc in _voltageContorls)
                {
                    if (block.ContainsKey(vc.Name))
                    {
                        // Voltage entries read as "override,voltage,offset", the same order Save
                        // writes them.
                        string[] temp = block[vc.Name].Split(',');
                        vc.IsOverrideUI = temp[0] == "True";
                        vc.VoltageUI = temp[1];
                        vc.OffsetUI = temp[2];
                    }
                }
            }

            if (IsSupportOC)
            {
                if (block.ContainsKey(CORE_RATIOS))
                {
                    // Every item must parse as an int or int.Parse throws; the list length is not
                    // checked against coreCount here.
                    string[] temp = block[CORE_RATIOS].Split(',');
                    List<int> ratios = new List<int>();
                    for (int i = 0; i < temp.Length; i++)
                    {
                        ratios.Add(int.Parse(temp[i]));
                    }
                    _profileCoreRatios = new List<int>(ratios);
                }
                if (block.ContainsKey(MESH_RATIOS))
                {
                    _profileMeshRatios = int.Parse(block[MESH_RATIOS]);
                }
            }
        }
        /// <summary>
        /// Writes current values in the format Load reads. A voltage line is
        /// Name=IsOverride,target,offset, where target comes from the override list when overriding
        /// and from the adaptive list otherwise.
        /// </summary>
        public void Save(out List<string> profile)
        {
            profile = new List<string>();
            string str;
            if (IsSupportOV)
            {
                List<string> items;
                int index;
                foreach (IVoltageCtrl vc in _voltageContorls)
                {
                    str = vc.Name + "=";
                    str += vc.IsOverride + ",";
                    ControlMode mode = vc.IsOverride ? ControlMode.OverrideTarget : ControlMode.AdaptiveTarget;
                    items = vc.GetItems(mode);
                    if (items != null)
                    {
                        index = vc.GetItemsIndex(mode);
                        str = str + items[index] + ",";
                    }
                    else
                    {
                        // for GT without offset, hard code.
                        str += "0,";
                    }

                    // The offset list is used without a null check, unlike the target list above.
                    items = vc.GetItems(ControlMode.AdaptiveOffset);
                    index = vc.GetItemsIndex(ControlMode.AdaptiveOffset);
                    str += items[index];
                    profile.Add(str);
                }
            }

            if (IsSupportOC)
            {
                List<int> ratios;
                int ratio;
                // Saves the current hardware ratios, not the loaded profile values, as a
                // comma-separated list with no trailing comma.
                if (GetCoreRatios(out ratios))
                {
                    str = CORE_RATIOS + "=";
                    for (int i = 0; i < ratios.Count; i++)
                    {
                        str += ratios[i];
                        if (i < ratios.Count - 1)
                        {
                            str += ",";
                        }
                    }
                    profile.Add(str);
                }


                if (GetMeshRatio(out ratio))
                {
                    str = MESH_RATIOS + "=" + ratio;
                    profile.Add(str);
                }
            }
        }
        #endregion
    }
}
