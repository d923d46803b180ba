/*
 * Reads and writes per-fan settings kept in three register pages reached through an IEC instance,
 * and can save them to flash. Each accessor checks the fan index and turns marshalled field
 * offsets of the protocol structs into a one-byte register number. It then reads or writes that
 * register directly, often as a read-modify-write that touches only its own bits. Initialize loads
 * all three pages into cached structs and sets IsInitialized from FanVer. ApplyToFlash reads the
 * ROM copy, reloads the pages, merges live settings into the ROM struct, fixes its checksum and
 * writes it back.
 */
namespace SmartFan.Hardware
{
    using SmartFan;
    using SmartFan.Enumerations;
    using SmartFan.Interfaces;
    using SmartFan.Protocols;
    using Precision.Core.Extensions;
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;

    public class MySmartFan : ISmartFan
    {
        /// <summary>
        /// The accessors check this for null and return false before touching registers.
        /// </summary>
        private IEC _ec;
        /// <summary>
        /// Built on the first read of Instance through the private constructor, which creates an
        /// EC. Lazy&lt;T&gt; by default creates the value once, even when several threads read
        /// Instance.
        /// </summary>
        private static readonly Lazy<ISmartFan> _lazyInstance = new Lazy<ISmartFan>(() => { return new MySmartFan(); });

        /// <summary>
        /// This is a global ISmartFan.
        /// </summary>
        public static ISmartFan Instance => _lazyInstance.Value;

        /// <summary>
        /// Set only by Initialize; true when the AcpiRam page reports FanVer of 3 or more.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Eight fans fill both packed fields exactly: FanMode uses two bits per fan across 16
        /// bits, and AdvancedMode uses one bit per fan across a byte.
        /// </summary>
        private const Int32 _fanCount = 8;

        /// <summary>
        /// Points per curve. Each fan's curve block holds this many temperature bytes followed by
        /// this many PWM bytes.
        /// </summary>
        private const Int32 _fanCurvePointCount = 8;

        /// <summary>
        /// The cached page structs change only in Initialize, ApplyToFlash and the ROM address
        /// mirroring. The accessors below go straight to registers, so these can lag behind the
        /// hardware.
        /// </summary>
        private AcpiRamProtocol _acpiRamPage;

        public AcpiRamProtocol AcpiRamPage
        {
            get => _acpiRamPage;
            set => _acpiRamPage = value;
        }

        private SmartFanProtocol _smartFanPage;

        public SmartFanProtocol SmartFanPage
        {
            get => _smartFanPage;
            set => _smartFanPage = value;
        }

        private SmartFanRomProtocol _smartFanRomPage;

        public SmartFanRomProtocol SmartFanRomPage
        {
            get => _smartFanRomPage;
            set => _smartFanRomPage = value;
        }

        private MySmartFan()
        {
            this._ec = new EC();

            this.Initialize();
        }

        /// <summary>
        /// Initialize runs at once. A null ec makes it return false and leaves the page structs
        /// null.
        /// </summary>
        public MySmartFan(IEC ec)
        {
            this._ec = ec;

            this.Initialize();
        }

        /// <summary>
        /// Can be called again: existing structs are reused and passed by ref, so GetProtocol can
        /// fill them in place or replace them.
        /// </summary>
        public bool Initialize()
        {
            if (this._ec == null)
            {
                return false;
            }

            if (this._acpiRamPage == null)
            {
                this._acpiRamPage = new AcpiRamProtocol();
            }

            this._ec.GetProtocol(ECPage.AcpiRam, ref this._acpiRamPage);

            if (this._smartFanPage == null)
            {
                this._smartFanPage = new SmartFanProtocol();
            }

            this._ec.GetProtocol(ECPage.SmartFan, ref this._smartFanPage);

            if (this._smartFanRomPage == null)
            {
                this._smartFanRomPage = new SmartFanRomProtocol();
            }

            this._ec.GetProtocol(ECPage.SmartFanRom, ref this._smartFanRomPage);

            // The version field alone decides success; all three pages are loaded either way.
            this.IsInitialized = this._acpiRamPage.FanVer >= 3;

            return this.IsInitialized;
        }

        public bool GetFanMode(Int32 fanIndex, out Int32 fanModeIndex)
        {
            fanModeIndex = 0;

            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount)
            {
                return false;
            }

            const ECPage page = ECPage.AcpiRam;
            // Register numbers are byte offsets of fields in the marshalled struct, cast down to
            // one byte.
            Byte reg = (Byte)(Int32)Marshal.OffsetOf<AcpiRamProtocol>(nameof(AcpiRamProtocol.FanMode));
            // Shift binds tighter than &, so this is (word >> 2*fanIndex) & 3; for fan 3 that is
            // bits 6-7. A value of 3 comes back as is, though FanMode defines no such member.
            FanMode result = (FanMode)(this._ec.ReadWord(page, reg) >> (fanIndex * 2) & 0b_0000_0011);

            fanModeIndex = (UInt16)result;

            return true;
        }

        public bool SetFanMode(Int32 fanIndex, Int32 fanModeIndex)
        {
            // The IsDefined check lets only 0, 1 and 2 through.
            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount || !Enum.IsDefined(typeof(FanMode), (UInt16)fanModeIndex))
            {
                return false;
            }

            const ECPage page = ECPage.AcpiRam;
            Byte reg = (Byte)(Int32)Marshal.OffsetOf<AcpiRamProtocol>(nameof(AcpiRamProtocol.FanMode));
            UInt16 data = this._ec.ReadWord(page, reg);
            // Example: fan 2 gives mask 0x0030, and PWM (2) becomes 0x0020. The bits of the other
            // fans survive the read-modify-write.
            UInt16 mask = (UInt16)(0b_0000_0011 << (fanIndex * 2));
            UInt16 setValue = (UInt16)(fanModeIndex << (fanIndex * 2));

            data = (UInt16)((data & ~mask) | setValue);

            this._ec.WriteWord(page, reg, data);

            return true;
        }

        /// <summary>
        /// Splits the fan's control byte into three fields: bit 7 is the manual flag, bits 4-6 the
        /// SensorSource and bits 0-3 the Sensor. The public control and sensor accessors share it,
        /// so they can rewrite one field and keep the rest.
        /// </summary>
        private Boolean GetFanControl(Int32 fanIndex, out Boolean isManual, out SensorSource sensorSource, out Sensor sensor)
        {
            isManual = false;
            sensorSource = SensorSource.MB;
            sensor = Sensor.CPU;

            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount)
            {
                return false;
            }

            const ECPage page = ECPage.AcpiRam;

            Int32 fanControlPWMsOffset = (Int32)Marshal.OffsetOf<AcpiRamProtocol>(nameof(AcpiRamProtocol.FanControlPWMs));
            Int32 fanControlPWMDefinSize = Marshal.SizeOf<FanControlPWMDefine>();
            Int32 fanControlOffset = (Int32)Marshal.OffsetOf<FanControlPWMDefine>(nameof(FanControlPWMDefine.FanControl));
            // Each fan has a two-byte FanControlPWMDefine record. Fan 2's control byte therefore
            // sits 4 bytes past the start of FanControlPWMs.
            Byte reg = (Byte)(fanControlPWMsOffset + (fanIndex * fanControlPWMDefinSize) + fanControlOffset);
            Byte fanControl = this._ec.Read(page, reg);

            isManual = (fanControl & 0b_1000_0000) == 0b_1000_0000;
            // Masking without a shift matches SensorSource values 0x00-0x70 as stored.
            sensorSource = (SensorSource)(Byte)(fanControl & 0b_0111_0000);
            sensor = (Sensor)(Byte)(fanControl & 0b_0000_1111);

            return true;
        }

        public Boolean GetFanControl(Int32 fanIndex, out Boolean isManual)
        {
            return this.GetFanControl(fanIndex, out isManual, out _, out _);
        }

        /// <summary>
        /// Rebuilds the whole control byte from three fields and writes it. Callers must pass the
        /// current values of any fields they mean to keep.
        /// </summary>
        private Boolean SetFanControl(Int32 fanIndex, Boolean isManual, SensorSource sensorSource, Sensor sensor)
        {
            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount)
            {
                return false;
            }

            Byte fanControl = 0;

            if (isManual)
            {
                fanControl |= 0b_1000_0000;
            }

            // OR-ing assumes the source uses only bits 4-6 and the sensor only bits 0-3; values
            // decoded by GetFanControl meet this.
            fanControl |= (Byte)sensorSource;
            fanControl |= (Byte)sensor;

            const ECPage page = ECPage.AcpiRam;

            Int32 fanControlPWMsOffset = (Int32)Marshal.OffsetOf<AcpiRamProtocol>(nameof(AcpiRamProtocol.FanControlPWMs));
            Int32 fanControlPWMDefinSize = Marshal.SizeOf<FanControlPWMDefine>();
            Int32 fanControlOffset = (Int32)Marshal.OffsetOf<FanControlPWMDefine>(nameof(FanControlPWMDefine.FanControl));
            Byte reg = (Byte)(fanControlPWMsOffset + (fanIndex * fanControlPWMDefinSize) + fanControlOffset);

            this._ec.Write(page, reg, fanControl);

            return true;
        }

        /// <summary>
        /// Writes only when the manual flag changes. The source and sensor read just before are
        /// kept.
        /// </summary>
        public bool SetFanControl(Int32 fanIndex, Boolean isManual)
        {
            Boolean result = this.GetFanControl(fanIndex, out Boolean oldIsManual, out SensorSource sensorSource, out Sensor sensor);

            if (result)
            {
                if (isManual != oldIsManual)
                {
                    result = this.SetFanControl(fanIndex, isManual, sensorSource, sensor);
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        public bool GetSmartFanMode(Int32 fanIndex, out Boolean isAdvanced)
        {
            isAdvanced = false;

            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount)
            {
                return false;
            }

            const ECPage page = ECPage.SmartFan;
            // AdvancedMode holds one bit per fan: bit n is fan n.
            Byte data = this._ec.Read<SmartFanProtocol>(page, nameof(SmartFanProtocol.AdvancedMode));

            isAdvanced = ((data >> fanIndex) & 0b_0000_0001) == 0b_0000_0001;

            return true;
        }

        public bool SetSmartFanMode(Int32 fanIndex, Boolean isAdvanced)
        {
            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount)
            {
                return false;
            }

            const ECPage page = ECPage.SmartFan;
            Byte data = this._ec.Read<SmartFanProtocol>(page, nameof(SmartFanProtocol.AdvancedMode));
            // Example: fan 5 gives 0x20. That bit is cleared, then set again only for advanced
            // mode.
            Byte curValue = (Byte)(0b_0000_0001 << fanIndex);

            data = (Byte)(data & ~curValue);

            if (isAdvanced)
            {
                data |= curValue;
            }

            this._ec.Write<SmartFanProtocol>(page, nameof(SmartFanProtocol.AdvancedMode), data);

            return true;
        }

        public bool GetFanSensor(Int32 fanIndex, out Int32 sensorIndex)
        {
            bool result = this.GetFanControl(fanIndex, out _, out _, out Sensor sensor);

            // If the read fails, sensor keeps its default, so sensorIndex comes back as 0.
            sensorIndex = (Byte)sensor;

            return result;
        }

        public bool SetFanSensor(Int32 fanIndex, Int32 sensorIndex)
        {
            bool result = this.GetFanControl(fanIndex, out Boolean isManual, out SensorSource sensorSource, out Sensor sensor);

            // The check runs on the value cast to a byte; Sensor members cover 0 to 15.
            if (result && Enum.IsDefined(typeof(Sensor), (Byte)sensorIndex))
            {
                // Parsing the decimal string gives the Sensor with that numeric value, which the
                // line above confirmed exists.
                Enum.TryParse<Sensor>(sensorIndex.ToString(), out sensor);
                result = this.SetFanControl(fanIndex, isManual, sensorSource, sensor);
            }
            else
            {
                result = false;
            }

            return result;
        }

        public bool GetFanSpeed(Int32 fanIndex, out byte speed)
        {
            speed = 0;

            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount)
            {
                return false;
            }

            const ECPage page = ECPage.AcpiRam;
            Int32 fanControlPWMsOffset = (Int32)Marshal.OffsetOf<AcpiRamProtocol>(nameof(AcpiRamProtocol.FanControlPWMs));
            Int32 fanControlPWMDefinSize = Marshal.SizeOf<FanControlPWMDefine>();
            Int32 pwmOffset = (Int32)Marshal.OffsetOf<FanControlPWMDefine>(nameof(FanControlPWMDefine.PWM));
            // The PWM byte is in the same record as the control byte, one byte further on. Fan 2's
            // PWM is at FanControlPWMs + 5.
            Byte reg = (Byte)(fanControlPWMsOffset + (fanIndex * fanControlPWMDefinSize) + pwmOffset);

            speed = this._ec.Read(page, reg);

            return true;
        }

        public bool SetFanSpeed(Int32 fanIndex, byte speed)
        {
            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount)
            {
                return false;
            }

            const ECPage page = ECPage.AcpiRam;
            Int32 fanControlPWMsOffset = (Int32)Marshal.OffsetOf<AcpiRamProtocol>(nameof(AcpiRamProtocol.FanControlPWMs));
            Int32 fanControlPWMDefinSize = Marshal.SizeOf<FanControlPWMDefine>();
            Int32 pwmOffset = (Int32)Marshal.OffsetOf<FanControlPWMDefine>(nameof(FanControlPWMDefine.PWM));
            Byte reg = (Byte)(fanControlPWMsOffset + (fanIndex * fanControlPWMDefinSize) + pwmOffset);

            // The raw byte is written without a range check.
            this._ec.Write(page, reg, speed);

            return true;
        }

        public bool GetFanCurve(Int32 fanIndex, Int32 pointIndex, out byte temp, out byte pwm)
        {
            temp = 0;
            pwm = 0;

            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount || pointIndex < 0 || pointIndex >= _fanCurvePointCount)
            {
                return false;
            }

            const ECPage page = ECPage.SmartFan;
            Int32 fansOffset = (Int32)Marshal.OffsetOf<SmartFanProtocol>(nameof(SmartFanProtocol.Fans));
            Int32 curveSize = Marshal.SizeOf<CurvePointDefine>();
            // Each fan owns one CurvePointDefine-sized block. A point's temperature is at block +
            // pointIndex and its PWM eight registers later, so fan 1, point 3 reads block + 3 and
            // block + 11.
            Byte reg = (Byte)(fansOffset + (fanIndex * curveSize) + pointIndex);

            temp = this._ec.Read(page, reg);
            pwm = this._ec.Read(page, (Byte)(reg + _fanCurvePointCount));

            return true;
        }

        public bool GetFanCurve(Int32 fanIndex, out byte[] temps, out byte[] pwms)
        {
            // The arrays are allocated before the checks, so a failed call still returns two
            // zero-filled eight-element arrays.
            temps = new Byte[_fanCurvePointCount];
            pwms = new Byte[_fanCurvePointCount];

            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount)
            {
                return false;
            }

            const ECPage page = ECPage.SmartFan;
            Int32 fansOffset = (Int32)Marshal.OffsetOf<SmartFanProtocol>(nameof(SmartFanProtocol.Fans));
            Int32 curveSize = Marshal.SizeOf<CurvePointDefine>();
            Byte reg = (Byte)(fansOffset + (fanIndex * curveSize));

            // reg carries on from the temperature loop into the PWM loop, so the two loops cover
            // sixteen consecutive registers.
            for (Int32 i = 0; i < _fanCurvePointCount; i++)
            {
                temps[i] = this._ec.Read(page, reg++);
            }

            for (Int32 i = 0; i < _fanCurvePointCount; i++)
            {
                pwms[i] = this._ec.Read(page, reg++);
            }

            return true;
        }

        public bool SetFanCurve(Int32 fanIndex, Int32 pointIndex, byte temp, byte pwm)
        {
            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount || pointIndex < 0 || pointIndex >= _fanCurvePointCount)
            {
                return false;
            }

            const ECPage page = ECPage.SmartFan;
            Int32 fansOffset = (Int32)Marshal.OffsetOf<SmartFanProtocol>(nameof(SmartFanProtocol.Fans));
            Int32 curveSize = Marshal.SizeOf<CurvePointDefine>();
            Byte reg = (Byte)(fansOffset + (fanIndex * curveSize) + pointIndex);

            // Temperature and PWM go out as two separate writes, temperature first.
            this._ec.Write(page, reg, temp);
            this._ec.Write(page, (Byte)(reg + _fanCurvePointCount), pwm);

            return true;
        }

        public bool SetFanCurve(Int32 fanIndex, byte[] temps, byte[] pwms)
        {
            // Both arrays must hold exactly eight entries.
            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount || temps.Length != _fanCurvePointCount || pwms.Length != _fanCurvePointCount)
            {
                return false;
            }

            const ECPage page = ECPage.SmartFan;
            Int32 fansOffset = (Int32)Marshal.OffsetOf<SmartFanProtocol>(nameof(SmartFanProtocol.Fans));
            Int32 curveSize = Marshal.SizeOf<CurvePointDefine>();
            Byte reg = (Byte)(fansOffset + (fanIndex * curveSize));

            for (Int32 i = 0; i < _fanCurvePointCount; i++)
            {
                this._ec.Write(page, reg++, temps[i]);
            }

            for (Int32 i = 0; i < _fanCurvePointCount; i++)
            {
                this._ec.Write(page, reg++, pwms[i]);
            }

            return true;
        }

        public bool GetFanTolerance(Int32 fanIndex, out byte tolerance)
        {
            tolerance = 0;

            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount)
            {
                return false;
            }

            const ECPage page = ECPage.SmartFan;
            // One tolerance byte per fan, starting at FanTolerance.
            Byte reg = (Byte)(Int32)Marshal.OffsetOf<SmartFanProtocol>(nameof(SmartFanProtocol.FanTolerance));

            reg += (Byte)fanIndex;

            tolerance = this._ec.Read(page, reg);

            return true;
        }

        public bool SetFanTolerance(Int32 fanIndex, byte tolerance)
        {
            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount)
            {
                return false;
            }

            const ECPage page = ECPage.SmartFan;
            Byte reg = (Byte)(Int32)Marshal.OffsetOf<SmartFanProtocol>(nameof(SmartFanProtocol.FanTolerance));

            reg += (Byte)fanIndex;

            this._ec.Write(page, reg, tolerance);

            return true;
        }

        public bool GetFanStepUpMode(Int32 fanIndex, out byte stepUp)
        {
            stepUp = 0;

            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount)
            {
                return false;
            }

            const ECPage page = ECPage.SmartFan;
            // Each fan has one step-mode byte: bits 4-6 hold step-up and bits 0-2 step-down.
            Byte reg = (Byte)((Int32)Marshal.OffsetOf<SmartFanProtocol>(nameof(SmartFanProtocol.Fan_Step_Modes)) + fanIndex);
            Byte stepModes = this._ec.Read(page, reg);

            stepUp = (Byte)((stepModes >> 4) & 0b_0000_0111);

            return true;
        }

        public bool SetFanStepUpMode(Int32 fanIndex, byte stepUp)
        {
            // Any value up to 15 passes this check.
            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount || stepUp > 0b_0000_1111)
            {
                return false;
            }

            const ECPage page = ECPage.SmartFan;
            Byte reg = (Byte)((Int32)Marshal.OffsetOf<SmartFanProtocol>(nameof(SmartFanProtocol.Fan_Step_Modes)) + fanIndex);
            Byte stepModes = this._ec.Read(page, reg);
            Byte stepModesMask = 0b_0111_0000;

            stepUp = (Byte)(stepUp << 4);
            // Clears bits 4-6, then ORs in the shifted value. Example: old byte 0x75 with stepUp 3
            // gives 0x05 | 0x30 = 0x35.
            stepModes = (Byte)((stepModes & ~stepModesMask) | stepUp);

            this._ec.Write(page, reg, stepModes);

            return true;
        }

        public bool GetFanStepDownMode(Int32 fanIndex, out byte stepDown)
        {
            stepDown = 0;

            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount)
            {
                return false;
            }

            const ECPage page = ECPage.SmartFan;
            Byte reg = (Byte)((Int32)Marshal.OffsetOf<SmartFanProtocol>(nameof(SmartFanProtocol.Fan_Step_Modes)) + fanIndex);
            Byte stepModes = this._ec.Read(page, reg);

            stepDown = (Byte)(stepModes & 0b_0000_0111);

            return true;
        }

        public bool SetFanStepDownMode(Int32 fanIndex, byte stepDown)
        {
            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount || stepDown > 0b_0000_1111)
            {
                return false;
            }

            const ECPage page = ECPage.SmartFan;
            Byte reg = (Byte)((Int32)Marshal.OffsetOf<SmartFanProtocol>(nameof(SmartFanProtocol.Fan_Step_Modes)) + fanIndex);
            Byte stepModes = this._ec.Read(page, reg);
            Byte stepModesMask = 0b_0000_0111;

            // Example: old byte 0x35 with stepDown 2 gives 0x30 | 0x02 = 0x32, and the high nibble
            // is unchanged.
            stepModes = (Byte)((stepModes & ~stepModesMask) | stepDown);

            this._ec.Write(page, reg, stepModes);

            return true;
        }

        public bool GetFanLevel(Int32 fanIndex, out byte fanLevel)
        {
            fanLevel = 0;

            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount)
            {
                return false;
            }

            const ECPage page = ECPage.SmartFan;
            // FanLevel is a per-fan byte array indexed by fanIndex and is only read here.
            Byte reg = (Byte)((Int32)Marshal.OffsetOf<SmartFanProtocol>(nameof(SmartFanProtocol.FanLevel)) + fanIndex);

            fanLevel = this._ec.Read(page, reg);

            return true;
        }

        public bool GetCurrentPWM(int fanIndex, out byte pwm)
        {
            pwm = 0;

            if (this._ec == null || fanIndex < 0 || fanIndex >= _fanCount)
            {
                return false;
            }

            const ECPage page = ECPage.SmartFan;
            // Current_PWM is also a per-fan byte array indexed by fanIndex.
            Byte reg = (Byte)((Int32)Marshal.OffsetOf<SmartFanProtocol>(nameof(SmartFanProtocol.Current_PWM)) + fanIndex);

            pwm = this._ec.Read(page, reg);

            return true;
        }

        /// <summary>
        /// Writes the address bytes, issues Read_Action and polls the command register until bit 7
        /// clears. Returns true only if it clears within the polling window and the final value
        /// isn't Function_Error.
        /// </summary>
        public bool ReadROM(UInt32 addr)
        {
            bool result = false;

            if (this._ec == null || this._acpiRamPage == null)
            {
                return result;
            }

            const ECPage page = ECPage.AcpiRam;
            Byte reg = (Byte)(Int32)Marshal.OffsetOf<AcpiRamProtocol>(nameof(AcpiRamProtocol.ROM_Addr));
            Int32 retryCount = 10;

            // Address bytes go out least significant first, one per ROM_Addr element, and are
            // mirrored into the cached struct. With three elements, 0x1E000 is written as 0x00,
            // 0xE0, 0x01.
            for (int i = 0; i < this._acpiRamPage.ROM_Addr.Length; i++)
            {
                Byte lowAddr = (Byte)(addr & 0xFF);

                this._acpiRamPage.ROM_Addr[i] = lowAddr;
                this._ec.Write(page, reg++, lowAddr);
                addr = addr >> 8;
            }

            // Only the cached struct changes here; the register is written by the call below.
            this._acpiRamPage.ROM_CMD = ROM_CMD.Action_Busy;

            string lable = nameof(AcpiRamProtocol.ROM_CMD);

            this._ec.Write<AcpiRamProtocol>(page, lable, (Byte)ROM_CMD.Read_Action);

            // The body runs at most eleven times, as retryCount goes from 10 down to 0, each after
            // a 10 ms sleep. A register still busy after about 110 ms leaves result false.
            do
            {
                Thread.Sleep(10);

                ROM_CMD romCmd = (ROM_CMD)this._ec.Read<AcpiRamProtocol>(page, lable);

                if ((romCmd & ROM_CMD.Action_Busy) != ROM_CMD.Action_Busy)
                {
                    // Busy is already known to be clear here, so success comes down to the value
                    // not being Function_Error.
                    result = ((romCmd & ROM_CMD.Action_Busy) != ROM_CMD.Action_Busy) && (romCmd != ROM_CMD.Function_Error);
                    break;
                }
            }
            while (--retryCount >= 0);

            return result;
        }

        /// <summary>
        /// Same address-then-poll sequence as ReadROM, but with EraseAndWrite_Action; success is
        /// judged the same way.
        /// </summary>
        public bool WriteROM(UInt32 addr)
        {
            bool result = false;

            if (this._acpiRamPage == null)
            {
                return result;
            }

            const ECPage page = ECPage.AcpiRam;
            Byte reg = (Byte)(Int32)Marshal.OffsetOf<AcpiRamProtocol>(nameof(AcpiRamProtocol.ROM_Addr));
            Int32 retryCount = 10;

            for (int i = 0; i < this._acpiRamPage.ROM_Addr.Length; i++)
            {
                Byte lowAddr = (Byte)(addr & 0xFF);

                this._acpiRamPage.ROM_Addr[ i ] = lowAddr;
                this._ec.Write(page, reg++, lowAddr);
                addr = addr >> 8;
            }

            this._acpiRamPage.ROM_CMD = ROM_CMD.EraseAndWrite_Action;

            string lable = nameof(AcpiRamProtocol.ROM_CMD);

            this._ec.Write<AcpiRamProtocol>(page, lable, (Byte)ROM_CMD.EraseAndWrite_Action);

            do
            {
                Thread.Sleep(10);

                ROM_CMD romCmd = (ROM_CMD)this._ec.Read<AcpiRamProtocol>(page, lable);

                if ((romCmd & ROM_CMD.Action_Busy) != ROM_CMD.Action_Busy)
                {
                    result = ((romCmd & ROM_CMD.Action_Busy) != ROM_CMD.Action_Busy) && (romCmd != ROM_CMD.Function_Error);
                    break;
                }
            }
            while (--retryCount >= 0);

            return result;
        }

        /// <summary>
        /// Saves the current settings to flash at 0x1E000. It stops with false at the first step
        /// that fails. It also stops with false, writing nothing, when UpdateData finds no
        /// difference.
        /// </summary>
        public bool ApplyToFlash()
        {
            bool result = false;

            if (this._ec == null || this._acpiRamPage == null || this._smartFanPage == null || this._smartFanRomPage == null)
            {
                return result;
            }

            UInt32 romAddr = 0x1_E000;

            result = this.ReadROM(romAddr);

            if (!result) return false;

            // Reloading after ReadROM makes the caches match the registers as they stand after the
            // read command, including direct writes made by the accessors.
            this._ec.GetProtocol(ECPage.AcpiRam, ref this._acpiRamPage);
            this._ec.GetProtocol(ECPage.SmartFan, ref this._smartFanPage);
            this._ec.GetProtocol(ECPage.SmartFanRom, ref this._smartFanRomPage);

            if (!this.UpdateData()) return false;

            // UpdateData has already zeroed Checksum, so the old checksum is not counted in the
            // sum.
            byte[] bytes = this._smartFanRomPage.Serialize();
            Byte sum = 0;

            for (int i = 0; i < bytes.Length; i++)
            {
                // Byte addition wraps, so sum ends up as the total mod 256.
                sum += bytes[i];
            }

            // Negating makes the byte sum of the whole struct zero mod 256. Example: sum 0x37
            // gives checksum 0xC9, and 0x37 + 0xC9 = 0x100.
            this._smartFanRomPage.Checksum = (Byte)(0x0 - sum);

            this._ec.SetProtocol(ECPage.SmartFanRom, this._smartFanRomPage);

            // The struct must already be in the SmartFanRom page before the erase-and-write
            // command is issued.
            result = this.WriteROM(romAddr);

            return result;
        }

        /// <summary>
        /// Copies live settings into the cached ROM struct: FanMode and FanControlPWMs from the
        /// AcpiRam page, the rest from the SmartFan page. Returns true if any copied field
        /// differed; setting AvailableReg and Checksum doesn't count.
        /// </summary>
        private bool UpdateData()
        {
            bool result = false;

            // These run on every call, so the checksum step in ApplyToFlash starts from zero.
            this._smartFanRomPage.AvailableReg = 0xAA;
            this._smartFanRomPage.Checksum = 0;

            if (this._smartFanRomPage.FanMode != this._acpiRamPage.FanMode)
            {
                this._smartFanRomPage.FanMode = this._acpiRamPage.FanMode;
                result = true;
            }

            if (this._smartFanRomPage.AdvancedMode != this._smartFanPage.AdvancedMode)
            {
                this._smartFanRomPage.AdvancedMode = this._smartFanPage.AdvancedMode;
                result = true;
            }

            // SequenceEqual compares element by element, and CopyTo overwrites the ROM array in
            // place from index 0.
            if (!this._smartFanPage.FanTolerance.SequenceEqual(this._smartFanRomPage.FanTolerance))
            {
                this._smartFanPage.FanTolerance.CopyTo(this._smartFanRomPage.FanTolerance, 0);
                result = true;
            }

            if (!this._smartFanPage.Fans.SequenceEqual(this._smartFanRomPage.Fans))
            {
                this._smartFanPage.Fans.CopyTo(this._smartFanRomPage.Fans, 0);
                result = true;
            }

            if (!this._smartFanPage.Fan_Step_Modes.SequenceEqual(this._smartFanRomPage.Fan_Step_Modes))
            {
                this._smartFanPage.Fan_Step_Modes.CopyTo(this._smartFanRomPage.Fan_Step_Modes, 0);
                result = true;
            }

            if (!this._acpiRamPage.FanControlPWMs.SequenceEqual(this._smartFanRomPage.FanControlPWMs))
            {
                this._acpiRamPage.FanControlPWMs.CopyTo(this._smartFanRomPage.FanControlPWMs, 0);
                result = true;
            }

            return result;
        }
    }
}
