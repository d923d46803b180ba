/*
 * Monitors and adjusts DDR5 memory timings through two hardware paths: physical memory mapped at
 * the MCHBAR address, and an overclocking mailbox. Construction locates MCHBAR and the first
 * populated channel, then registers the read-only monitor timings and two frequency placeholders.
 * Next it checks a PCI flag for overclocking support, and only then builds the adjustable timings
 * from values that SMBIOS reports for them. Monitor reads use MCHBAR offsets. Adjustable reads and
 * writes go through mailbox commands, and writes are guarded by the mailbox mutex. The DRAM ratio
 * and frequency are recomputed at most once per 200 ms interval. Profiles round-trip the
 * adjustable timings as "Name=value" strings.
 */
using ELeetX.Core.Enums;
using ELeetX.Core.Structs;
using MyNetLibrary.WinRing0;
using System;
using System.Collections.Generic;
using System.Linq;
using Z790Lib.Enums;
using MyNetLibrary;
using SystemInfoEnum = MyNetLibrary.SMBIOS.SystemInfoMode;
using Z790Lib.Interfaces;
using static Z790Lib.Models.ProfileSetting;
using Z790Lib.Structs;

namespace Z790Lib.Hardware.Memory
{
    public class MemoryBase : IMemory,IProfile
    {
        #region 内存没有SIO芯片，直接读取通道地址

        /// <summary>
        /// 支持超频
        /// </summary>
        public bool IsSupportOC { get; protected set; }

        /// <summary>
        /// DDR5
        /// </summary>
        public string MemoryType => "DDR5";

        /// <summary>
        /// X x 32-bit
        /// </summary>
        public string MemoryChannels { get; }

        /// <summary>
        /// True 频率倍数
        /// </summary>
        public int DramMultiplier 
        {
            get {

                // Each read goes through getMemoryFrequency, which refreshes the cached values
                // only when the interval has elapsed. Repeated calls within 200 ms return the same
                // number.
                getMemoryFrequency();
                return (int)_dramMultiplier;
            }
            
        }

        /// <summary>
        /// 最小刷新间隔，毫秒
        /// </summary>
        protected static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(200);

        /// <summary>
        /// 存储内存频率
        /// </summary>
        public float DramFrequency 
        { 
            get 
            {
                // Shares the same throttled refresh as DramMultiplier, so one refresh updates both
                // values.
                getMemoryFrequency();
                return _dramFrequency;

            } 
        }
        #endregion

        #region 定义字段变量

        /// <summary>
        /// SMBIOS操作对象
        /// </summary>
        protected SMBIOS _smbios = SMBIOS.Instance;

        /// <summary>
        /// MCHBAR
        /// </summary>
        protected uint _mchbar;

        /// <summary>
        /// 第一个内存通道
        /// </summary>
        protected int _firstChannel;

        /// <summary>
        /// 时序监控参数名类型与时序结构体类型对
        /// </summary>
        protected Dictionary<PropertyNameEnum, Timing> _monitorTimingPairs = new Dictionary<PropertyNameEnum, Timing>();

        /// <summary>
        /// 支持调节的名称类型与名称范围类型对
        /// </summary>
        protected Dictionary<PropertyNameEnum, Range> _controlRangePairs = new Dictionary<PropertyNameEnum, Range>();

        /// <summary>
        /// 支持调节的名称类型与时序结构体对
        /// </summary>
        protected Dictionary<PropertyNameEnum, Timing> _controlTimingPairs = new Dictionary<PropertyNameEnum, Timing>();

        /// <summary>
        /// 支持调节的名称类型与默认值对
        /// </summary>
        protected Dictionary<PropertyNameEnum, int> _defaultTimings = new Dictionary<PropertyNameEnum, int>();

        /// <summary>
        /// CPU微架构枚举
        /// </summary>
        protected CpuEnum _cpuCodeName;

        /// <summary>
        /// DRAM频率倍数
        /// </summary>
        protected uint _dramMultiplier;

        /// <summary>
        /// DRAM频率
        /// </summary>
        protected float _dramFrequency;

        /// <summary>
        /// 调节时序结构体数组
        /// </summary>
        protected Timing[] ocTimings = new Timing[]{
            new Timing(PropertyNameEnum.DramRefreshInterval, 17,112,16,0x7F),
            new Timing(PropertyNameEnum.RefreshCycle, 7,4,19,0xFF), 
            new Timing(PropertyNameEnum.ReturnDataControl, 6,0,0, 0xFF),
            new Timing(PropertyNameEnum.DramCasLatency, 7,4,10, 0x1FF),
            new Timing(PropertyNameEnum.DramRasToCasDelay,8,8,9,0x3F),
            new Timing(PropertyNameEnum.DramRasPrecharge,8,8,15,0x7F),
            new Timing(PropertyNameEnum.DramRasActiveTime,8,8,0,0x1FF),
            new Timing(PropertyNameEnum.TrfcTime, 1,1084,18,0x3FFF),
            new Timing(PropertyNameEnum.TrcdTime, 22,1160,10,0x7FF),
            new Timing(PropertyNameEnum.TrcTime, 1,1084,0, 0x3FFFF),
            new Timing(PropertyNameEnum.GearDownMode, 15, 80,0,0x7F),
            new Timing(PropertyNameEnum.TrdrdscTime, 9,12,0,0x7F),
            new Timing(PropertyNameEnum.TrdrdscTimeD,9,12,8,0x7F),
            new Timing(PropertyNameEnum.TrdrdscTimeL,9,12,16,0xFF),
            new Timing(PropertyNameEnum.TrdrddTime,9,12,24,0xFF),
            new Timing(PropertyNameEnum.TwrwrscTime,10,16,0,0xFF),
            new Timing(PropertyNameEnum.TwrwrscTimeD,10,16,8,0xFF),
            new Timing(PropertyNameEnum.TwrwrscTimeL,10,16,16,0xFF),
            new Timing(PropertyNameEnum.TwrwrddTime,10,16,24,0xFF),
            new Timing(PropertyNameEnum.Twrrd_sg_Time,11,20,0,0x1FF),
            new Timing(PropertyNameEnum.Twrrd_dg_Time,11,20,9,0x1FF),
            new Timing(PropertyNameEnum.Twrrd_dr_Time,11,20,18,0x7F),
            new Timing(PropertyNameEnum.Twrrd_dd_Time,11,20,25,0x7F),
            new Timing(PropertyNameEnum.TrdwrSgTime,12,24,0,0x7F),
            new Timing(PropertyNameEnum.TrdwrDgTime,12,24,8,0x7F),
            new Timing(PropertyNameEnum.TrdwrDrTime,12,24,16,0x7F),
            new Timing(PropertyNameEnum.TrdwrDdTime,12,24,24,0xFF)
        };

        /// <summary>
        /// 内存通道地址
        /// </summary>
        protected uint[] ChannelAddresses =
        {
            0xE000,0xE800,
            0x1E000,0x1E800

        };

        /// <summary>
        /// 监控时序结构体数组
        /// </summary>
        protected Timing[] _monitorTimings = new Timing[]
        {
            new Timing(PropertyNameEnum.DramRefreshInterval, 255,112,16,0x7F),
            new Timing(PropertyNameEnum.RefreshCycle, 255,4,19,0xFF),
            new Timing(PropertyNameEnum.ReturnDataControl, 255,0,0,0xFF),
            new Timing(PropertyNameEnum.DramCasLatency, 255,4,10,0x1FF),
            new Timing(PropertyNameEnum.DramRasToCasDelay, 255,8,9,0x3F),
            new Timing(PropertyNameEnum.DramRasPrecharge, 255,8,15,0x7F),
            new Timing(PropertyNameEnum.DramRasActiveTime, 255,8,0,0x1FF),
            new Timing(PropertyNameEnum.ChannelCount,255,112,24,0xFF),
            new Timing(PropertyNameEnum.InterleaveMode,255,136,3,3),
            new Timing(PropertyNameEnum.TrfcTime, 255,1084,18,0x3FFF)
        };
        /// <summary>
        /// 上一次扫描时间
        /// </summary>
        protected DateTime _lastMemoryTime = DateTime.MinValue;
        #endregion

        #region 定义属性函数

        /// <summary>
        /// 配置文件类型类型
        /// </summary>
        public ProfileType ProfileType
        {
            // Filled lazily on first read. The Type becomes the CPU enum's name followed by
            // "Memory", and Conditions becomes an empty list. Later reads return the stored value
            // unchanged.
            get
            {
                if (_profileType.Type == null)
                {
                    _profileType.Type = _cpuCodeName.ToString() + "Memory";
                    _profileType.Conditions = new List<string>(); 
                }
                return _profileType;
            }
        }

        /// <summary>
        /// 配置文件类型
        /// </summary>
        protected ProfileType _profileType;

        #endregion

        #region 定义构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="cpuCodeName"></param>
        public MemoryBase(CpuEnum cpuCodeName)
        {
            // Order matters here. createMonitorTimings sets _mchbar and _firstChannel, which every
            // monitor read relies on. isSupportOC must come before createOCTimings, because the
            // adjustable tables are built only when the PCI flag reports support.
            _cpuCodeName = cpuCodeName;

            //创建监控属性名和时序
            createMonitorTimings();

            //创建DRAM频率监控属性名
            createDRAMFrequency();

            //通过超频邮箱获取通道
            MemoryChannels = getMemoryChannels();

            // IsSupportOC starts from the PCI flag alone. When that flag is set, it is narrowed to
            // the result of createOCTimings, which also needs at least one readable mailbox
            // timing.
            IsSupportOC = isSupportOC();
            //如果支持超频
            if (IsSupportOC)
                IsSupportOC = createOCTimings();
            
        }



        /// <summary>
        /// 创建可调节的属性名和时序
        /// </summary>
        /// <returns></returns>
        protected bool createOCTimings()
        {
           
            // Every name in ocTimings is parsed into SystemInfoMode by its text. A name that has
            // no member there makes Enum.Parse throw, and construction fails. Only names that
            // SMBIOS actually reports become adjustable, using the SMBIOS default, min and max
            // with a step of 1.
            foreach (Timing ts in ocTimings)
            {
                var name = ts.PropertyName;
                
                //如果SMBIOS中找到有调节属性名的值
                if (_smbios.SystemInfos.ContainsKey((SystemInfoEnum)Enum.Parse(typeof(SystemInfoEnum), name.ToString())))
                {
                    
                    //获取调节属性名的取值
                    var ts1 = _smbios.SystemInfos[(SystemInfoEnum)Enum.Parse(typeof(SystemInfoEnum), name.ToString())];
                    //创建最大值、最小值、默认值和步长结构体
                    var range = new Range() { DefaultValue = ts1.Default, Max = ts1.Max, Min = ts1.Min, Step = 1 };
                    //添加属性名类型与最大值、最小值、默认值和步长结构体到字典（调节属性）
                    _controlRangePairs.Add(name, range);
                    //添加属性名类型与时序结构体到字典（调节属性）
                    _controlTimingPairs.Add(name, ts);
                }
            }
            //统计无法读取的调节属性数量
            int count = 0;
            // A registered timing counts as unreadable when getOCTiming returns -1, either because
            // the mailbox read failed or because its register is the 0xff sentinel.
            foreach (var ts in _controlTimingPairs.Keys)
            {
                if(getOCTiming(_controlTimingPairs[ts]) == -1)
                {
                    count++;
                }
            }

            // When SMBIOS reported none of the names, both counts are zero and this returns false.
            // Overclocking support is therefore off both when there is nothing to adjust and when
            // every adjustable timing fails to read.
            if(count == _controlTimingPairs.Keys.Count)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 是否支持超频
        /// </summary>
        /// <returns></returns>
        protected bool isSupportOC()
        {
            //通过PCI配置空间0xE4查询是否解锁了内存倍频
            if(Ring0.ReadPciConfigDword(Ring0.GetPciAddress(0, 0, 0), 0xE4, out uint value))
            {
                // Only the single bit 0x8 of the dword is tested. A failed PCI read falls through
                // and returns false.
                if ((value & 0x8) > 0)
                    return true;
            }
            return false;

        }

        #endregion

        #region 定义方法函数



        /// <summary>
        /// 获取超频属性值
        /// </summary>
        /// <param name="timing"></param>
        /// <returns></returns>
        protected int getOCTiming(Timing timing)
        {
            //如果邮箱命令为0xff
            if (timing.Register == 0xff)
                return -1; //返回空值
                           //读取邮箱值
            if (Ring0.getOverclockingMailbox(0x1e, timing.Register, 0, out uint value))
            {
                // The field is extracted by shifting and masking. For example, with shift 10 and
                // mask 0x1FF, a mailbox value of 0xA003 gives (0xA003 >> 10) & 0x1FF = 40. The
                // result always fits in an int, so -1 can serve as the failure marker.
                value = (value >> timing.ShiftRight) & (timing.AndMask);
                return (int)value;
            }
            return -1;
        }

        /// <summary>
        /// 设置时序属性值
        /// </summary>
        /// <param name="timing"></param>
        /// <param name="value"></param>
        protected void setOCTiming(Timing timing, int value)
        {
            //如果邮箱命令为0xff
            if (timing.Register == 0xff)
                return;//返回空值
            //等待互斥元
            if (!Ring0.WaitOcMailboxMutex(1000))
                return;

            //获取邮箱值
            if (Ring0.getOverclockingMailbox(0x1e, timing.Register, 0, out uint original))
            {
                //邮箱值按位移动获取结果
                var temp = (original >> timing.ShiftRight) & (timing.AndMask);
                //如果值不等于传递参数值
                if (temp != value)
                {
                    //计算新的邮箱值
                    temp = (original & ~(timing.AndMask << timing.ShiftRight)) | (((uint)value & timing.AndMask) << timing.ShiftRight);
                    //设置值
                    Ring0.setOverclockingMailbox(0x1f, timing.Register, 0, temp);
                }
            }
            //释放互斥元
            Ring0.ReleaseOcMailboxMutex();
        }

        /// <summary>
        /// 创建时序监控属性名
        /// </summary>
        protected void createMonitorTimings()
        {
            //获取MCHBAR (Memory Controller Hub)地址
            Ring0.getMchbar(out _mchbar);


            //获取第一个内存通道
            _firstChannel = getFirstChannel();


            //添加属性名类型与时序结构体到字典（监控属性）
            foreach (var ts in _monitorTimings)
            {
                // Each entry of _monitorTimings is keyed by its own property name. The aliases
                // added below rely on these keys already being present.
                _monitorTimingPairs.Add(ts.PropertyName, ts);
            }
            // The summary asks the primary timings as P1-P4 and the command rate as Command_Rate;
            // the system information asks them as CAS, RCDRD, RP and RAS.
            _monitorTimingPairs.Add(PropertyNameEnum.P1, _monitorTimingPairs[PropertyNameEnum.DramCasLatency]);
            _monitorTimingPairs.Add(PropertyNameEnum.P2, _monitorTimingPairs[PropertyNameEnum.DramRasToCasDelay]);
            _monitorTimingPairs.Add(PropertyNameEnum.P3, _monitorTimingPairs[PropertyNameEnum.DramRasPrecharge]);
            _monitorTimingPairs.Add(PropertyNameEnum.P4, _monitorTimingPairs[PropertyNameEnum.DramRasActiveTime]);
            // The aliases store the same Timing as their source entry. As a result, Command_Rate
            // still carries the InterleaveMode property name, and getMonitorTiming applies the
            // interleave remapping to it as well.
            _monitorTimingPairs.Add(PropertyNameEnum.Command_Rate, _monitorTimingPairs[PropertyNameEnum.InterleaveMode]);
            _monitorTimingPairs.Add(PropertyNameEnum.CAS, _monitorTimingPairs[PropertyNameEnum.DramCasLatency]);
            _monitorTimingPairs.Add(PropertyNameEnum.RCDRD, _monitorTimingPairs[PropertyNameEnum.DramRasToCasDelay]);
            _monitorTimingPairs.Add(PropertyNameEnum.RP, _monitorTimingPairs[PropertyNameEnum.DramRasPrecharge]);
            _monitorTimingPairs.Add(PropertyNameEnum.RAS, _monitorTimingPairs[PropertyNameEnum.DramRasActiveTime]);
        }

        /// <summary>
        /// 获取第一个内存通道
        /// </summary>
        /// <returns></returns>
        protected int getFirstChannel()
        {
            // Starts at channel 0, so if no probe succeeds, or every byte read is 0xFF or 0x8, the
            // first address in ChannelAddresses is used.
            int dwChannel = 0x0;
            var value = (byte)0x0;
            for (int i = 0; i < ChannelAddresses.Length; i++)
            {
                // Reads one byte at MCHBAR plus each channel base in order. The first index whose
                // read succeeds with an acceptable byte wins, and later channels are not probed.
                if (Ring0.ReadPhysicalMemoryByte(_mchbar + ChannelAddresses[i], ref value, 1, 1) > 0)
                {
                    //如果值不等满足如下条件
                    if (value != 0xFF && value != 0x8)
                    {
                        ///设置第一个内存通道
                        dwChannel = i;
                        break;
                    }
                }
            }
            return dwChannel;
        }

        /// <summary>
        /// 获取监控时序的值
        /// </summary>
        /// <param name="timing"></param>
        /// <returns></returns>
        protected uint getMonitorTiming(Timing timing)
        {

            //从内存映射读取监控时序的值
            uint dwValue = (uint)0;
            // The address is MCHBAR plus the chosen channel base plus the timing's offset. If the
            // 32-bit read fails, dwValue stays 0 and that 0 is returned as the timing.
            if ((Ring0.ReadPhysicalMemory<uint>(_mchbar + ChannelAddresses[_firstChannel] + timing.Offset, ref dwValue, 1, 4) > 0))
            {
                dwValue = (dwValue >> timing.ShiftRight) & timing.AndMask;

                //如果时序名为交替模式，对不同交替模式设置对应交替模式的值
                if (timing.PropertyName == PropertyNameEnum.InterleaveMode)
                {
                    // The two-bit field is remapped: raw 0 or 3 gives 1, raw 1 gives 2, raw 2
                    // gives 3. Since the mask is 3, every raw value is covered.
                    switch (dwValue)
                    {
                        case 3:
                        case 0:
                            dwValue = 1;
                            break;
                        case 1:
                            dwValue = 2;
                            break;
                        case 2:
                            dwValue = 3;
                            break;
                    }
                }

            }
            // The returned value is the masked field, so callers see 0 both for a genuine zero
            // field and for a failed read.
            return dwValue;
        }

        /// <summary>
        /// 创建DRAM频率监控属性名
        /// </summary>
        protected void createDRAMFrequency()
        {
            // These placeholder entries carry a default Timing only so the two names appear among
            // the monitor keys. GetMonitorTiming intercepts both names before any lookup, so the
            // default Timing is never passed to getMonitorTiming.
            _monitorTimingPairs.Add(PropertyNameEnum.MemoryMultiplier, default);
            _monitorTimingPairs.Add(PropertyNameEnum.DramFrequency, default);
        }

        /// <summary>
        /// 获取内存频率
        /// </summary>
        protected void getMemoryFrequency()
        {
            // _lastMemoryTime starts at DateTime.MinValue, so the first call always refreshes.
            // Within the interval, the previously computed ratio and frequency stay as they are.
            var thisT = DateTime.Now;
            //如果当前时间 - 上一次时间大于扫描间隔
            if (thisT - _lastMemoryTime > Interval)
            {
                _lastMemoryTime = thisT;

                // Used as the base clock whenever the mailbox query below fails.
                var busFrequency = 100.0f;


                //获取总线频率
                if (Ring0.getOverclockingMailbox(0x05, 0, 0, out uint busRatio))
                {
                        // The mailbox reply is divided by 1000, so a reply of 100000 gives a base
                        // of 100.
                        busFrequency = (float)busRatio / 1000.0f;
                }


                //获取DRAM频率倍数
                var channels = 0;
                // busRatio is reused as the buffer for the register read. If this read fails, the
                // ratio and frequency keep their previous values, which are zero before any
                // successful read.
                if (Ring0.ReadPhysicalMemory<uint>(_mchbar + 0x5E00, ref busRatio, 1, 4) > 0)
                {
                    _dramMultiplier = (busRatio & 0xFF);
                    var divisor = (busRatio >> 8) & 0xF;

                    // Bits 12-13 select a factor of 1, 2 or 4, and a raw 3 leaves it at 0, making
                    // the frequency 0. Worked example: factor 2, multiplier 30, divisor field 1,
                    // base 100 gives 2 * 30 * 10000 * 100 / 10000 = 6000. Any other divisor value
                    // uses 13333 instead and gives 7999.8.
                    switch ((busRatio >> 12) & 0x3)
                    {
                        case 0:
                            channels = 1;
                            break;
                        case 1:
                            channels = 2;
                            break;
                        case 2:
                            channels = 4;
                            break;
                    }
                    //计算当前DRAM频率
                    _dramFrequency = channels * (float)_dramMultiplier * (divisor == 1 ? 10000.0f : 13333.0f) * busFrequency / 10000;
                   
                }
            }
        }

        /// <summary>
        /// 获取内存通道
        /// </summary>
        /// <returns></returns>
        protected string getMemoryChannels()
        {
            // Defaults to 0, so a failed mailbox query produces "0 x 32-bit".
            var channels = (uint)0;
            if(Ring0.getOverclockingMailbox(0x03,0,0,out uint value))
            {
                // Takes bits 10-12 of the reply. For example, 0x800 gives (0x800 & 0x1C00) >> 10 =
                // 2, which is reported as "2 x 32-bit".
                channels = (value & 0x1C00) >> 10;
            }
            return channels.ToString() + " x 32-bit";
        }

        #endregion

        #region 监控实现IMemory接口函数

        /// <summary>
        /// 获取时序监控值
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public int GetMonitorTiming(PropertyNameEnum propertyName)
        {

            // Unknown names fall through and return 0.
            var output = 0;
            if (propertyName == PropertyNameEnum.MemoryMultiplier)
                return DramMultiplier;
            // The frequency is truncated toward zero when cast, so 7999.8 is reported as 7999.
            if (propertyName == PropertyNameEnum.DramFrequency)
                return (int)DramFrequency;
            if (_monitorTimingPairs.ContainsKey(propertyName))
                output = (int)getMonitorTiming(_monitorTimingPairs[propertyName]);
            return output;
        }

        #endregion

        #region 控制实现IMemory接口函数

        /// <summary>
        /// 支持调节的属性名
        /// </summary>
        public PropertyNameEnum[] ControlPropertyNames()
        {
            // Callers must handle a null result here, as opposed to an empty array, when
            // overclocking is not supported.
            if (!IsSupportOC)
                return null;
            return _controlTimingPairs.Keys.ToArray();
        }

        /// <summary>
        /// 获取指定属性的值
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <returns></returns>
        public int GetProperty(PropertyNameEnum propertyName)
        {
            // Unknown names return 0, while a known name whose mailbox read fails returns -1 from
            // getOCTiming.
            var output = 0;
            if (_controlTimingPairs.ContainsKey(propertyName))
                output = getOCTiming( _controlTimingPairs[propertyName]);
            return output;
        }

        /// <summary>
        /// 获取指定属性的范围
        /// </summary>
        /// <param name="propertyName">属性名</param>
        public Range GetRange(PropertyNameEnum propertyName)
        {

            // Unknown names get a default-constructed Range.
            if (_controlRangePairs.ContainsKey(propertyName))
                return _controlRangePairs[propertyName];
            return new Range();
        }

        /// <summary>
        /// 设置指定属性名的
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="value">属性值</param>
        /// <returns></returns>
        public bool SetProperty(PropertyNameEnum propertyName, int value)
        {
            bool success = false;

            if (_controlTimingPairs.ContainsKey(propertyName))
            {
                var ts = _controlRangePairs[propertyName];
                // The bounds are inclusive. Both dictionaries are filled together in
                // createOCTimings, so a key found in the timing table is also present in the range
                // table.
                if (value < ts.Min || value > ts.Max)
                    return false;
                setOCTiming(_controlTimingPairs[propertyName], value);
                // True means the value passed the range check and setOCTiming was called.
                // setOCTiming returns nothing, so a mutex timeout or a failed mailbox read still
                // reports success.
                success = true;
            }
            return success;
        }
        #endregion

        #region 配置文件实现IProfile接口方法

        /// <summary>
        /// 从配置文件中获取属性记录,Save的反方法
        /// </summary>
        /// <param name="profile">配置记录</param>
        public void Load(List<string> profile)
        {
            //将配置记录解析为属性名与属性值的字典对
            var dict = new Dictionary<string, string>();
            // Each entry is split on '=' and its first two parts are used. A name that appears
            // twice makes Dictionary.Add throw, so every name must occur only once in the profile.
            foreach (var item in profile)
            {
                var pair = item.Split('=');
                dict.Add(pair[0], pair[1]);
            }
            //发送到设备
            foreach (PropertyNameEnum name in _controlTimingPairs.Keys)
            {
                // Only names that are adjustable on this instance are applied. Their text must
                // match the enum name exactly, and each value goes through SetProperty, so it is
                // range-checked before any write.
                var strName = name.ToString();
                if (dict.ContainsKey(strName))
                {
                    SetProperty(name, int.Parse(dict[strName]));
                }
            }
        }

        /// <summary>
        /// 保存当前配置记录到配置文件中，Load的反方法
        /// </summary>
        /// <param name="profile">配置记录</param>
        public void Save(out List<string> profile)
        {
            // The list is created even when overclocking is unsupported, so callers then receive
            // an empty profile rather than null.
            profile = new List<string>();
            if (IsSupportOC)
            {
                var str = string.Empty;
                foreach (PropertyNameEnum name in _controlTimingPairs.Keys)
                {
                    // The current mailbox value is written as "Name=value". A failed read stores
                    // -1, which Load would later reject whenever the range minimum is above -1.
                    str = name.ToString() + "=" + getOCTiming(_controlTimingPairs[name]).ToString();
                    profile.Add(str);
                }
            }
        }
        #endregion
    }
}
