/*
 * Represents one CPU for clock monitoring, core-ratio control and profile storage. The constructor
 * takes the mainboard from the ELeetXCtrl singleton and picks mailbox opcodes and addresses. It
 * then runs initialRatios, initialGeneric and initialInformation in that order. Ratio changes go
 * through smnRequest, which writes six arguments and an opcode over SMN and polls for a reply.
 * Ratios are held in all-core or per-CCX form, chosen by _isPerMode. Update derives the bus clock
 * from the measured counter rate and the BCLK controller, then per-core clocks from freshly read
 * multipliers. CreateVoltageCtrl must run before Load or Save, which iterate its list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyNetLibrary;
using MyNetLibrary.WinRing0;
using System.Diagnostics;
using X570Lib.Hardware.LPC;
using SMBUS = Z590Lib.Hardware.SMBUS;
using X570Lib.Models;
using X570Lib.Hardware.Mainboard;
using X570Lib.Hardware.BCLK;
using Z590Lib.Hardware;
using Z590Lib.Hardware.CPU;
using Z590Lib.Hardware.Mainboard;
using IProfile = Z590Lib.Models.IProfile;
using ProfileSetting = Z590Lib.Models.ProfileSetting;
using ValueType = Z590Lib.Hardware.CPU.ValueType;

namespace X570Lib.Hardware.CPU
{
    class RyzenCPU : IHardware, ISupportCPU, IProfile
    {
        #region value

        private SMBIOS _smbios;
        private SMBUS.SMBUS _smbus;
        private IMainboard _mainboard;
        private ISuperIO _superIO;
        private IBclkCtrl _bclk;
        /// <summary>
        /// Indexed [CCD][CCX]; SMBIOS per-CCX defaults, with the all-core default filling any CCX
        /// that has no SMBIOS entry.
        /// </summary>
        private List<List<int>> _defaultPerCCXRatios = new List<List<int>>();
        /// <summary>
        /// Same layout; replaced as a whole by initialRatios and SetPerRatios, and written by Save
        /// while _isPerMode is true.
        /// </summary>
        private List<List<int>> _currentPerCCXRatios = new List<List<int>>();
        private int _defaultAllCoreRatio;
        private int _currentAllCoreRatio = 0;

        private int _ccdCount;
        private int _ccxCount;
        private int _fuseCoreCount;
        private int _coreCount;

        /// <summary>
        /// Selects which current value is active: SetAllCoreRatio clears it, SetPerRatios sets it,
        /// and Save writes only the active form.
        /// </summary>
        private bool _isPerMode;

        private const uint MSR_FAMILY_17H_P_STATE = 0xC0010293;

        /// <summary>
        /// Default mailbox opcodes and addresses; the constructor replaces them for Cezanne and
        /// Renoir before any request is sent.
        /// </summary>
        private uint EnableOverClockCommand = 0x24;
        private uint SetAllCoreFreqCommand = 0x26;
        private uint SetPerCCXFreqCommand = 0x27;

        private uint ResponseAdr = 0x3B1057C;
        private uint ArgumentAdr = 0x3B109C4;

        /// <summary>
        /// smnRequest writes ArgumentCount words from ArgumentAdr, ArgumentStep bytes apart, so six
        /// words ending at ArgumentAdr + 20; every caller must pass exactly six values.
        /// </summary>
        private uint ArgumentCount = 6;
        private uint ArgumentStep = 4;

        private uint MessageAdr = 0x3B10530;

        /// <summary>
        /// Reference BCLK in the controller's units (10000 means 100). updateClock scales the bus
        /// clock by BCLK / _bclkBios. It replaces this with the SMBIOS default when that default
        /// does not exceed the SMBIOS maximum.
        /// </summary>
        private int _bclkBios = 10000;
        #endregion

        #region Constructor
        public RyzenCPU(int processorIndex, CPUID[][] cpuid, MicroArchitecture codeName)
        {
            var holtek = ELeetXCtrl.Instance;
            // Without a mainboard the constructor stops here, leaving CPUIDs, _smbios and
            // CoreClocks null, so members that read them throw.
            if (holtek.Mainboard == null) return;

            _mainboard = holtek.Mainboard;

            _smbios = SMBIOS.Instance;
            _smbus = SMBUS.SMBUS.Instance;

            CPUIDs = cpuid;
            // One CPUID row per core; each row has one entry per thread of that core, which
            // ThreadCount relies on.
            _coreCount = cpuid.Length;

            SupportMicroArchitecture = codeName;
            // Every branch sets _isSupportOC to true. Cezanne and Renoir also move the opcodes and
            // the response, argument and message addresses, while ArgumentCount and ArgumentStep
            // stay the same.
            switch (codeName)
            {
                case MicroArchitecture.Cezanne:
                case MicroArchitecture.Renoir:
                    _isSupportOC = true;

                    EnableOverClockCommand = 0x2F;
                    SetAllCoreFreqCommand = 0x31;
                    SetPerCCXFreqCommand = 0x32;

                    ResponseAdr = 0x3B10564;
                    ArgumentAdr = 0x3B10998;

                    MessageAdr = 0x3B10528;
                    break;
                default:
                    _isSupportOC = true;
                    break;
            }

            // Order matters: initialInformation sends a mailbox request, so the addresses chosen
            // above must already be set, and initialRatios and initialGeneric read _smbios and
            // CPUIDs.
            initialRatios();
            initialGeneric();
            initialInformation();
        }

        #endregion

        #region Properties

        public int CCDCount { get { return _ccdCount; } }
        public int CCXCount { get { return _ccxCount; } }
        public int FuseCoreCount { get { return _fuseCoreCount; } }
        public int CoreCount { get { return _coreCount; } }

        public bool IsPerMode { get { return _isPerMode; } set { if (_isPerMode != value) _isPerMode = value; } }
        #endregion

        /// <summary>
        /// Missing SMBIOS keys leave the CCD, CCX and fuse counts at 0 and _coreRatioRange null;
        /// with a zero count the default table stays empty and all-core mode is chosen.
        /// </summary>
        private void initialRatios()
        {
            var smbios = _smbios.SystemInfos;

            var key = SMBIOS.SystemInfoMode.CCDCount;
            if (smbios.ContainsKey(key))
            {
                var si = smbios[key];
                _ccdCount = si.Max;
            }

            key = SMBIOS.SystemInfoMode.CCXCount;
            if (smbios.ContainsKey(key))
            {
                var si = smbios[key];
                _ccxCount = si.Max;
            }

            key = SMBIOS.SystemInfoMode.FuseCoreCount;
            if (smbios.ContainsKey(key))
            {
                var si = smbios[key];
                _fuseCoreCount = si.Max;
            }

            key = SMBIOS.SystemInfoMode.AllCoreRatio;
            if (smbios.ContainsKey(key))
            {
                var si = smbios[key];
                _coreRatioRange = new int[2] { si.Min, si.Max };
                _defaultAllCoreRatio = si.Default;
                _currentAllCoreRatio = _defaultAllCoreRatio;
            }


            for (int ccdIndex = 0; ccdIndex < _ccdCount; ccdIndex++)
            {
                var ccxPerRatios = new List<int>();
                for (int ccxIndex = 0; ccxIndex < _ccxCount; ccxIndex++)
                {
                    // Keys are looked up by CCD * 10 + CCX, so CCD1 CCX0 gives 10; only 0, 1, 10
                    // and 11 have keys, and any other CCX takes the all-core default.
                    var perCCXIndex = ccdIndex * 10 + ccxIndex;
                    if (getSmbiosPerCCX(perCCXIndex, out int itemRatio))
                    {
                        ccxPerRatios.Add(itemRatio);
                    }
                    else
                    {
                        ccxPerRatios.Add(_defaultAllCoreRatio);
                    }
                }

                _defaultPerCCXRatios.Add(ccxPerRatios);
            }

            // Only the outer list is new. The inner lists are the same objects as in
            // _defaultPerCCXRatios; GetPerRatios hands out copies of them.
            _currentPerCCXRatios = new List<List<int>>(_defaultPerCCXRatios);

            _isPerMode = true;
            // A failed read or a missing CCD or CCX count falls back to all-core mode.
            if (getMultiplier() || _ccdCount == 0 || _ccxCount == 0)
            {
                _isPerMode = false;
                return;
            }

            //check all core
            var eachCore = _coreCount / (_ccdCount * _ccxCount);
            // eachCore is the number of cores per CCX, assuming an even split: 16 cores, 2 CCDs
            // and 1 CCX give 8. Both counts are non-zero and Multipliers is set here.
            var preFreq = Multipliers[0];
            // Walks the multipliers in groups of eachCore; each uniform group adds one ratio. With
            // eachCore 8, eight cores at 3600 then eight at 3800 give [3600, 3800]. A core that
            // differs within its group ends per-CCX mode.
            var count = 0;
            var ratios = new List<int>();
            for (int i = 0; i < Multipliers.Length; i++)
            {
                if (Multipliers[i] == preFreq)
                {
                    count++;
                    if (count == eachCore)
                    {
                        ratios.Add(preFreq);
                        if (i + 1 < Multipliers.Length)
                        {
                            preFreq = Multipliers[i + 1];
                            count = 0;
                        }
                    }
                }
                else
                {
                    _isPerMode = false;
                    break;
                }
            }

            if (_isPerMode)
            {
                // If every CCX got the same ratio, all-core mode is used at that value; [3600,
                // 3600] gives all-core 3600.
                var refValue = ratios[0];
                var isSame = true;
                int ll = 1;
                for (; ll < ratios.Count; ll++)
                {
                    if (refValue != ratios[ll])
                    {
                        isSame = false;
                        break;
                    }
                }

                if (isSame)
                {
                    _isPerMode = false;
                    _currentAllCoreRatio = refValue;
                    return;
                }

                //initial per mode 
                _currentPerCCXRatios = new List<List<int>>();
                // Fills CCD by CCD from ratios, so it needs _ccdCount * _ccxCount entries; 2 CCDs
                // of 1 CCX take ratios[0] and ratios[1].
                var index = 0;
                for (int ccdIndex = 0; ccdIndex < _ccdCount; ccdIndex++)
                {
                    var ccxRatios = new List<int>();
                    for (int ccxIndex = 0; ccxIndex < _ccxCount; ccxIndex++)
                    {
                        ccxRatios.Add(ratios[index++]);
                    }
                    _currentPerCCXRatios.Add(ccxRatios);
                }

                return;
            }
            else
            {
                // initial all core mode
                _currentAllCoreRatio = _defaultAllCoreRatio;
                return;
            }
        }

        /// <summary>
        /// Maps an index from initialRatios to its SMBIOS key and returns that entry's Default; it
        /// returns false with ratio 0 when the index has no key or SMBIOS lacks the entry.
        /// </summary>
        private bool getSmbiosPerCCX(int index, out int ratio)
        {
            var result = false;
            ratio = 0;

            var smbios = _smbios.SystemInfos;
            var key = SMBIOS.SystemInfoMode.CCD0_CCX0_Raito;
            switch (index)
            {
                case 0:
                    key = SMBIOS.SystemInfoMode.CCD0_CCX0_Raito;
                    result = true;
                    break;
                case 1:
                    key = SMBIOS.SystemInfoMode.CCD0_CCX1_Raito;
                    result = true;
                    break;
                case 10:
                    key = SMBIOS.SystemInfoMode.CCD1_CCX0_Raito;
                    result = true;
                    break;
                case 11:
                    key = SMBIOS.SystemInfoMode.CCD1_CCX1_Raito;
                    result = true;
                    break;
            }

            if (result)
            {
                result = false;
                if (smbios.ContainsKey(key))
                {
                    var si = smbios[key];
                    ratio = si.Default;
                    result = true;
                }
            }

            return result;
        }

        #region CPU Core Ratio Ctrl
        /// <summary>
        /// Reads one multiplier per core by pinning the thread to that core's first-thread
        /// affinity, reading MSR_FAMILY_17H_P_STATE and restoring the affinity. The value is 200 *
        /// (bits 0-7) / (bits 8-13): 144 and 8 give 3600. Returns true on the first failed read and
        /// leaves Multipliers unchanged; on success the whole array is replaced.
        /// </summary>
        private bool getMultiplier()
        {
            var result = new int[_coreCount];

            uint eax = 0, edx = 0;
            uint fid = 0;
            bool ret = false;
            for (int i = 0; i < _coreCount; i++)
            {
                GroupAffinity previousAffinity = ThreadAffinity.Set(CPUIDs[i][0].Affinity);
                if (Ring0.Rdmsr(MSR_FAMILY_17H_P_STATE, out eax, out edx))
                {
                    var curFid = (eax >> 8) & 0x3f;
                    var curDid = (eax) & 0xff;
                    fid = (200 * curDid) / curFid;
                }
                else
                {
                    ret = true;
                }
                // Affinity is restored before the failure check, so a failed read does not leave
                // the thread pinned.
                ThreadAffinity.Set(previousAffinity);

                if (ret) break;
                result[i] = (int)fid;
            }

            if(!ret) Multipliers = result;

            return ret;
        }
        #endregion

        #region SMN Ratio Ctrl

        #region Write SMN
        /// <summary>
        /// One mailbox exchange in a fixed order: clear the response word, write the arguments,
        /// write the opcode last, then poll. The response value is not returned, so callers get no
        /// status from it.
        /// </summary>
        private void smnRequest(uint request, List<uint> datas)
        {
            // A list of any other length is ignored and nothing is sent.
            if (datas.Count != ArgumentCount) return;

            var returnValue = EC.SMN_Read(ResponseAdr);
            // clear response
            returnValue = 0;
            // Clearing first lets the poll below tell a new reply from one left by an earlier
            // request.
            EC.SMN_Write(ResponseAdr, returnValue);

            // write Payload
            var argAdr = ArgumentAdr;
            for (int i = 0; i < ArgumentCount; i++)
            {
                EC.SMN_Write(argAdr, datas[i]);
                argAdr += ArgumentStep;
            }

            // write Opcode
            EC.SMN_Write(MessageAdr, request);


            // This busy-wait has no delay. The caller blocks until firmware writes a non-zero
            // response, or for one second when none comes or the response cannot be read.
            var timeout = Stopwatch.StartNew();
            do
            {
                returnValue = EC.SMN_Read(ResponseAdr);
            } while (returnValue == 0 && timeout.ElapsedMilliseconds < 1000);
        }

        #endregion

        #region Implement ISupportCPU.SetAllCoreRatio
        /// <summary>
        /// Profile succeeds only when the loaded profile is in all-core form; Current returns the
        /// stored all-core value even while per-CCX mode is active.
        /// </summary>
        public bool GetAllCoreRatio(out int ratio, ValueType valueType = ValueType.Current)
        {
            switch (valueType)
            {
                case ValueType.Default:
                    ratio = _defaultAllCoreRatio;
                    return true;
                case ValueType.Profile:
                    if (!_profileIsPerMode)
                    {
                        ratio = _profileAllCoreRatio;
                        return true;
                    }
                    break;
                case ValueType.Current:
                    ratio = _currentAllCoreRatio;
                    return true;
            }

            ratio = 0;
            return false;
        }

        /// <summary>
        /// Sends an enable request with six zero arguments, then the ratio in the first argument.
        /// It records the ratio and all-core mode whatever the reply, and always returns true.
        /// </summary>
        public bool SetAllCoreRatio(int ratio)
        {
            var datas = new List<uint>();

            for (int i = 0; i < ArgumentCount; i++)
            {
                datas.Add(0);
            }

            // OC Mode On
            smnRequest(EnableOverClockCommand, datas);

            // set Ratio
            datas[0] = (uint)ratio;
            smnRequest(SetAllCoreFreqCommand, datas);

            _currentAllCoreRatio = ratio;
            IsPerMode = false;

            return true;
        }
        #endregion

        #region Implement ISupportCPU.SetPerCCXRatios
        /// <summary>
        /// The copies are deep, so a caller's edits do not reach the internal tables.
        /// </summary>
        public bool GetPerRatios(out List<List<int>> ratios, ValueType valueType = ValueType.Current)
        {
            switch (valueType)
            {
                case ValueType.Default:
                    ratios = _defaultPerCCXRatios.Select(r => new List<int>(r)).ToList();
                    return true;
                case ValueType.Profile:
                    if (_profileIsPerMode)
                    {
                        ratios = _profilePerCCXRatios.Select(r => new List<int>(r)).ToList();
                        return true;
                    }
                    break;
                case ValueType.Current:
                    ratios = _currentPerCCXRatios.Select(r => new List<int>(r)).ToList();
                    return true;
            }

            ratios = new List<List<int>>();
            return false;
        }

        /// <summary>
        /// Only the outer count and the first inner list are checked against the CCD and CCX
        /// counts. Each CCX is set core by core for cores 0 to 7, with two requests per core. So 2
        /// CCDs of 1 CCX make 32 requests, each of which can wait up to one second.
        /// </summary>
        public bool SetPerRatios(List<List<int>> ratios)
        {
            if (ratios.Count != _ccdCount || ratios[0].Count != _ccxCount) return false;

            for (byte ccd = 0; ccd < _ccdCount; ccd++)
            {
                for (byte ccx = 0; ccx < _ccxCount; ccx++)
                {
                    for(byte core = 0; core < 8; core++)
                    {
                        setPerCCXRatio(ccd, ccx, core, (ushort)ratios[ccd][ccx]);
                    }
                }
            }

            // Only the outer list is copied; the inner lists stay shared with the caller, so later
            // edits by the caller show up in the current ratios.
            _currentPerCCXRatios = new List<List<int>>(ratios);
            IsPerMode = true;

            return true;
        }

        /// <summary>
        /// Packs the first argument with the CCD at bit 28, the CCX at bit 24, the core at bit 20
        /// and the ratio in the low 16 bits; CCD 1, CCX 0, core 3 and 4000 give 0x10300FA0.
        /// </summary>
        private void setPerCCXRatio(byte ccd, byte ccx, byte core, ushort freq)
        {
            var datas = new List<uint>();

            for (int i = 0; i < ArgumentCount; i++)
            {
                datas.Add(0);
            }

            // OC Mode On
            smnRequest(EnableOverClockCommand, datas);

            // set Ratio
            datas[0] = ((uint)ccd << 28) | ((uint)ccx << 24) | ((uint)core << 20) | ((uint)freq);
            smnRequest(SetPerCCXFreqCommand, datas);
        }

        #endregion

        #endregion

        #region Monitor Values
        /// <summary>
        /// BusClock starts at 100 until updateClock recalculates it; CoreClocks gets one slot per
        /// core.
        /// </summary>
        private void initialInformation()
        {
            BusClock = 100;
            Technology = 7;
            CoreClocks = new float[_coreCount];

            getTjMaxTDP();
        }

        /// <summary>
        /// Cezanne and Renoir report 0 for both. Otherwise opcode 0x23 is sent and the first
        /// argument word is read back; the address read is the default ArgumentAdr. Bits 0-7 become
        /// TjMax and bits 16-23 MaxTDP, so 0x00690055 gives 85 and 105.
        /// </summary>
        private void getTjMaxTDP()
        {
            if (SupportMicroArchitecture == MicroArchitecture.Cezanne || SupportMicroArchitecture == MicroArchitecture.Renoir)
            {
                TjMax = 0;
                MaxTDP = 0;
                return;
            }

            var datas = new List<uint>();

            for (int i = 0; i < ArgumentCount; i++)
            {
                datas.Add(0);
            }

            smnRequest(0x23, datas);
            datas[0] = EC.SMN_Read(0x3B109C4);
            TjMax = (int)(datas[0] & 0xFF);
            MaxTDP = (int)((datas[0] & (0xFF << 16)) >> 16);
        }

        /// <summary>
        /// The first call takes the BCLK controller from ELeetXCtrl, reads it once and sets
        /// _bclkBios from SMBIOS. Later calls reuse that reading, because GetBclk is not called
        /// again here.
        /// </summary>
        private void updateClock()
        {
            if(_bclk == null)
            {
                var core = ELeetXCtrl.Instance;
                _bclk = core.BclkCtrl;
                _bclk.GetBclk();

                var smbios = _smbios.SystemInfos;

                var key = SMBIOS.SystemInfoMode.BCLK;
                if (smbios.ContainsKey(key))
                {
                    var si = smbios[key];
                    if(si.Default <= si.Max)
                    {
                        _bclkBios = si.Default;
                    }
                }
            }

            genericUpdate();

            // Bus clock is the measured counter rate divided by the counter multiplier, then
            // scaled by BCLK: 3600 / 36 = 100, and BCLK 10500 against 10000 makes it 105. A zero
            // multiplier keeps the previous BusClock.
            double multiplier = GetTimeStampCounterMultiplier();
            if (multiplier > 0)
            {
                BusClock = (float)(timeStampCounterFrequency / multiplier);
                if(_bclk.BCLK != _bclkBios) BusClock = BusClock * _bclk.BCLK / _bclkBios;
            }

            float cpuBusClock = BusClock;
            float clock = 100;

            // A failed read keeps the previous Multipliers. Each clock is multiplier * bus clock /
            // 100, so 3600 at 100 gives 3600.
            getMultiplier();
            for (int index = 0; index < _coreCount; index++)
            {
                clock = (float)(Multipliers[index] * cpuBusClock) / 100;
                CoreClocks[index] = clock;
            }
        }

        /// <summary>
        /// Returns 2 * (bits 0-7) / (bits 8-13) of MSR 0xC0010064, so 72 and 4 give 36, or 0 when
        /// the read fails.
        /// </summary>
        private double GetTimeStampCounterMultiplier()
        {
            if (Ring0.Rdmsr(0xC0010064, out uint eax, out _))
            {
                uint curDiv = (eax >> 8) & 0x3F;
                uint curFid = eax & 0xFF;
                return 2.0 * curFid / curDiv;
            }
            return 0;
        }
        #endregion

        #region Generic
        /// <summary>
        /// lastTime of 0 means there is no earlier sample; timeStampCounterFrequency is in millions
        /// of counts per second.
        /// </summary>
        private bool hasTimeStampCounter;
        private bool isInvariantTimeStampCounter;
        private double estimatedTimeStampCounterFrequency;
        private double estimatedTimeStampCounterFrequencyError;
        private ulong lastTimeStampCount;
        private long lastTime;
        private double timeStampCounterFrequency;

        /// <summary>
        /// Counter presence comes from bit 4 of Data[1, 3] and invariance from bit 8 of ExtData[7,
        /// 3], both on the first core's first thread. When the counter is present, the rate is
        /// estimated while pinned to that thread; otherwise the rate stays 0.
        /// </summary>
        private void initialGeneric()
        {
            if ((CPUIDs[0][0].Data.GetLength(0) > 1) &&
  ((CPUIDs[0][0].Data[1, 3] & 0x10) != 0))
            {

                hasTimeStampCounter = true;
            }
            else
            {
                hasTimeStampCounter = false;
            }
            if ((CPUIDs[0][0].ExtData.GetLength(0) > 0x7) &&
  ((CPUIDs[0][0].ExtData[7, 3] & 0x100) != 0))
            {
                isInvariantTimeStampCounter = true;
            }
            else
            {
                isInvariantTimeStampCounter = false;
            }

            if (hasTimeStampCounter)
            {
                GroupAffinity previousAffinity =
          ThreadAffinity.Set(CPUIDs[0][0].Affinity);

                EstimateTimeStampCounterFrequency(
          out estimatedTimeStampCounterFrequency,
          out estimatedTimeStampCounterFrequencyError);

                ThreadAffinity.Set(previousAffinity);
            }
            else
            {
                estimatedTimeStampCounterFrequency = 0;
            }

            timeStampCounterFrequency = estimatedTimeStampCounterFrequency;
        }

        /// <summary>
        /// Works only with an invariant counter. A sample counts when the timestamps around the
        /// counter read are under 100 microseconds apart. The rate changes only if the previous
        /// sample was 0.5 to 2 seconds earlier: 3.6e9 counts over 1.0 s gives 3600. Every counted
        /// sample becomes the new reference, even when its interval is out of range.
        /// </summary>
        private void genericUpdate()
        {
            if (hasTimeStampCounter && isInvariantTimeStampCounter)
            {
                GroupAffinity previousAffinity =
          ThreadAffinity.Set(CPUIDs[0][0].Affinity);
                long time1 = Stopwatch.GetTimestamp();
                ulong newTimeStampCount = Opcode.Rdtsc();
                long time2 = Stopwatch.GetTimestamp();
                ThreadAffinity.Set(previousAffinity);

                double timeInterval =
          (double)(time2 - lastTime) /
          Stopwatch.Frequency;

                if ((double)(time2 - time1) /
            Stopwatch.Frequency < 0.0001)
                {
                    if ((lastTime != 0) &&
              (timeInterval > 0.5) &&
              (timeInterval < 2))
                    {
                        timeStampCounterFrequency =
                (newTimeStampCount - lastTimeStampCount) /
                (1E+6 * timeInterval);
                    }

                    lastTimeStampCount = newTimeStampCount;
                    lastTime = time2;
                }
            }
        }

        /// <summary>
        /// Two zero-width calls warm up and their results are dropped. Then up to five 25 ms
        /// windows are measured, keeping the rate with the smallest error and stopping once the
        /// error is below 1e-4.
        /// </summary>
        private void EstimateTimeStampCounterFrequency(
    out double frequency, out double error)
        {
            double f, e;

            // preheat the function
            EstimateTimeStampCounterFrequency(0, out f, out e);
            EstimateTimeStampCounterFrequency(0, out f, out e);

            error = double.MaxValue;
            frequency = 0;
            for (int i = 0; i < 5; i++)
            {
                EstimateTimeStampCounterFrequency(0.025, out f, out e);
                if (e < error)
                {
                    error = e;
                    frequency = f;
                }

                if (error < 1E-04)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Busy-waits to a start point one thousandth of the window ahead, reads the counter, then
        /// busy-waits to the end and reads again. The rate is counts per planned window, in
        /// millions per second. The error is how late each read came, as a share of the window.
        /// With 25 ms and a 10 MHz Stopwatch the window is 250000 ticks, starting 250 ticks ahead.
        /// </summary>
        private void EstimateTimeStampCounterFrequency(double timeWindow,
            out double frequency, out double error)
        {
            long ticks = (long)(timeWindow * Stopwatch.Frequency);

            ulong countBegin, countEnd;
            long timeBegin = Stopwatch.GetTimestamp() +
                       (long)Math.Ceiling(0.001 * ticks);
            long timeEnd = timeBegin + ticks;

            while (Stopwatch.GetTimestamp() < timeBegin) { }
            countBegin = Opcode.Rdtsc();
            long afterBegin = Stopwatch.GetTimestamp();

            while (Stopwatch.GetTimestamp() < timeEnd) { }
            countEnd = Opcode.Rdtsc();
            long afterEnd = Stopwatch.GetTimestamp();

            double delta = timeEnd - timeBegin;

            frequency =
                1e-6 * ((countEnd - countBegin) * (double)Stopwatch.Frequency) /
                delta;

            double beginError = (afterBegin - timeBegin) / delta;
            double endError = (afterEnd - timeEnd) / delta;
            error = beginError + endError;
        }
        #endregion

        #region IHardware
        public bool IsSupportOV { get { return true; } }

        public List<IVoltageCtrl> VoltageControls { get { return _voltageContorls; } }

        /// <summary>
        /// Builds a new list on each call with up to two RAA229004 rails, each added only if it
        /// initialized. Each rail gets override and offset ranges in steps of 1, from SMBIOS or a
        /// fallback whose maximum is higher in extreme OC mode. For example, the Vcore override
        /// fallback is 800 to 1550, or 1700, with a default of 1400.
        /// </summary>
        public void CreateVoltageCtrl()
        {
            _voltageContorls = new List<IVoltageCtrl>();
            ISuperIO superio = _mainboard.SuperIO;
            var smbios = _smbios.SystemInfos;
            RAA229004 a = new RAA229004("Vcore", 0xC0, 0, superio, 0x02);
            if (a.IsInitialized)
            {
                var key = SMBIOS.SystemInfoMode.VcoreOverride;
                if (smbios.ContainsKey(key))
                {
                    var si = smbios[key];
                    a.SetControlRange(ControlMode.OverrideTarget, si.Min, si.Max, 1, si.Default);
                }
                else
                {
                    a.SetControlRange(ControlMode.OverrideTarget, 800, _smbios.IsExtremeOCMode ? 1700 : 1550, 1, 1400);
                }

                key = SMBIOS.SystemInfoMode.VcoreOffset;
                if (smbios.ContainsKey(key))
                {
                    var si = smbios[key];
                    a.SetControlRange(ControlMode.AdaptiveOffset, si.Min, si.Max, 1, si.Default);
                }
                else
                {
                    a.SetControlRange(ControlMode.AdaptiveOffset, 0, _smbios.IsExtremeOCMode ? 500 : 250, 1, 0);
                }

                VoltageControls.Add(a);
            }
            a = new RAA229004("CPU_SOC", 0xC0, 1, superio, 0x0D);
            if (a.IsInitialized)
            {
                var key = SMBIOS.SystemInfoMode.CpuSocOverride;
                if (smbios.ContainsKey(key))
                {
                    var si = smbios[key];
                    a.SetControlRange(ControlMode.OverrideTarget, si.Min, si.Max, 1, si.Default);
                }
                else
                {
                    a.SetControlRange(ControlMode.OverrideTarget, 800, _smbios.IsExtremeOCMode ? 1800 : 1500, 1, 1200);
                }

                key = SMBIOS.SystemInfoMode.CpuSocOffset;
                if (smbios.ContainsKey(key))
                {
                    var si = smbios[key];
                    a.SetControlRange(ControlMode.AdaptiveOffset, si.Min, si.Max, 1, si.Default);
                }
                else
                {
                    a.SetControlRange(ControlMode.AdaptiveOffset, 0, _smbios.IsExtremeOCMode ? 500 : 350, 1, 0);
                }

                VoltageControls.Add(a);
            }
        }

        public string Name { get { return CPUIDs[0][0].Name; } }
        public HardwareType HardwareType { get { return HardwareType.CPU; } }
        public IHardware[] SubHardware { get { return new IHardware[0]; } }
        public void Close()
        {
            
        }

        public void Update()
        {
            updateClock();
        }

        #endregion

        #region Properties
        public MicroArchitecture SupportMicroArchitecture { get; private set; }
        public int MaxTDP { get; private set; }

        /// <summary>
        /// Assumes every core has as many threads as core 0: 8 cores with 2 entries each give 16.
        /// </summary>
        public int ThreadCount
        {
            get
            {
                return _coreCount * CPUIDs[0].Length;
            }
        }

        public CPUID[][] CPUIDs { get; private set; }

        public int CoreRatioStage { get; private set; }

        /// <summary>
        /// Null when SMBIOS has no all-core ratio entry.
        /// </summary>
        private int[] _coreRatioRange;
        public int[] CoreRatioRange { get { return _coreRatioRange; } }

        public bool IsSupportOC { get { return _isSupportOC; } }
        private bool _isSupportOC = true;

        public int[] Multipliers { get; private set; }

        public float[] CoreClocks { get; private set; }

        public float BusClock { get; private set; }

        public void UpdateMonitor()
        {
            Update();
        }

        public int Technology { get; private set; }

        public int TjMax { get; private set; }

        public string Revision { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// The SuperIO reference is fetched from the mainboard on first use and kept.
        /// </summary>
        public int ReadVcoreVoltage()
        {
            if (_superIO == null) _superIO = _mainboard.SuperIO;
            return _superIO.GetVoltage(0x02);
        }

        public int ReadVcoreTemperature()
        {
            if (_superIO == null) _superIO = _mainboard.SuperIO;
            return _superIO.GetTemperature(-1);
        }
        #endregion

        #region Profile 
        private List<IVoltageCtrl> _voltageContorls;

        private ProfileSetting.ProfileType _profileType;
        /// <summary>
        /// Filled on the first read while Type is null, from the microarchitecture name and
        /// conditions such as "CCDCount=2".
        /// </summary>
        public ProfileSetting.ProfileType ProfileType
        {
            get
            {
                if (_profileType.Type == null)
                {
                    _profileType.Type = SupportMicroArchitecture.ToString();
                    _profileType.Conditions = new List<string>();
                    _profileType.Conditions.Add($"IsSupportOC={IsSupportOC.ToString()}");
                    _profileType.Conditions.Add($"CCDCount={_ccdCount.ToString()}");
                    _profileType.Conditions.Add($"CCXCount={_ccxCount.ToString()}");
                    _profileType.Conditions.Add($"FuseCoreCount={_fuseCoreCount.ToString()}");
                }

                return _profileType;
            }
        }

        private const string CORE_RATIOS = "CoreRatios";
        private bool _profileIsPerMode;
        private int _profileAllCoreRatio;
        private List<List<int>> _profilePerCCXRatios = new List<List<int>>();
        /// <summary>
        /// Each entry is "Name=Value". A duplicate name throws from Dictionary.Add, an entry
        /// without '=' throws on ss[1], and text after a second '=' is dropped. A voltage entry
        /// such as "Vcore=True,x" sets IsOverrideUI and VoltageUI. "CoreRatios=True,40,42" fills
        /// the profile per-CCX table CCD by CCD, and "CoreRatios=False,40" sets its all-core ratio.
        /// Only profile fields change; nothing is sent to hardware.
        /// </summary>
        public void Load(List<string> profile)
        {
            Dictionary<string, string> p = new Dictionary<string, string>();
            foreach (string v in profile)
            {
                var ss = v.Split('=');
                p.Add(ss[0], ss[1]);
            }

            foreach (IVoltageCtrl v in _voltageContorls)
            {
                if (p.ContainsKey(v.Name))
                {
                    var ss = p[v.Name].Split(',');

                    v.IsOverrideUI = ss[0] == "True" ? true : false;
                    v.VoltageUI = ss[1];
                }
            }

            if(_isSupportOC && p.ContainsKey(CORE_RATIOS))
            {
                var ss = p[CORE_RATIOS].Split(',');

                _profileIsPerMode = ss[0] == "True" ? true : false;
                if (_profileIsPerMode)
                {
                    _profilePerCCXRatios = new List<List<int>>();
                    var index = 1;
                    for (int ccdIndex = 0; ccdIndex < _ccdCount; ccdIndex++)
                    {
                        var ccxPerRatios = new List<int>();
                        for (int ccxIndex = 0; ccxIndex < _ccxCount; ccxIndex++)
                        {
                            ccxPerRatios.Add(int.Parse(ss[index++]));
                        }
                        _profilePerCCXRatios.Add(ccxPerRatios);
                    }
                }
                else
                {
                    _profileAllCoreRatio = int.Parse(ss[1]);
                }
            }

            
        }

        /// <summary>
        /// Writes entries in the form Load reads. A voltage entry holds IsOverride and the selected
        /// item of whichever list is active, override or offset. The ratio entry holds the current
        /// state, such as "CoreRatios=True,40,42" or "CoreRatios=False,40".
        /// </summary>
        public void Save(out List<string> profile)
        {
            profile = new List<string>();

            string a;
            foreach (IVoltageCtrl v in _voltageContorls)
            {
                a = v.Name + "=";
                a += $"{v.IsOverride.ToString()},";

                if (v.IsOverride)
                {
                    var items = v.GetItems(ControlMode.OverrideTarget);
                    var index = v.GetItemsIndex(ControlMode.OverrideTarget);
                    a += items[index];
                }
                else
                {
                    var items = v.GetItems(ControlMode.AdaptiveOffset);
                    var index = v.GetItemsIndex(ControlMode.AdaptiveOffset);
                    a += items[index];
                }

                profile.Add(a);
            }

            // Core Ratio

            if (_isSupportOC)
            {
                a = CORE_RATIOS + "=";
                a += $"{_isPerMode.ToString()},";
                if (_isPerMode)
                {
                    for (int ccdIndex = 0; ccdIndex < _ccdCount; ccdIndex++)
                    {
                        for (int ccxIndex = 0; ccxIndex < _ccxCount; ccxIndex++)
                        {
                            a += $"{_currentPerCCXRatios[ccdIndex][ccxIndex].ToString()},";
                        }

                    }
                    // Removes the comma left after the last per-CCX value.
                    a = a.Substring(0, a.Length - 1);
                }
                else
                {
                    a += _currentAllCoreRatio.ToString();
                }

                profile.Add(a);
            }

        }

        #endregion
    }

    

}
