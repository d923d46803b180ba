/*
 * Controls the lighting zones of a HID-attached board by exchanging feature reports through an
 * IHidDevice and keeping a per-zone cache of what the device reported or accepted. Each request
 * builds a command report, sends it with SetAndGetFeature and counts as successful only when the
 * reply's ResponseCommand is Success. For each lighting effect an Initial method reads all zones
 * and rebuilds that effect's dictionary. Its getter calls that method lazily while the dictionary
 * is empty, and its setter fills one payload slot per selected zone bit and patches the cache
 * after success. Effect speeds travel as 16-bit cycle times and are converted to and from a 0–100
 * scale by getSpeed and getCycleTime, using min, default and max values that the constructor reads
 * from the device. Each public method does nothing, returning false where it returns a value, when
 * the device was not initialized at construction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace ZensaLix.Hardwares.Z690
{
    public class Led
    {
        /// <summary>
        /// The only channel to the hardware; every report in this class is sent and answered
        /// through it.
        /// </summary>
        private readonly IHidDevice _hidDevice;
        /// <summary>
        /// Order matters: the Initial methods store entry i of a device reply under LEDZones[i], so
        /// this list fixes which zone each reply slot belongs to.
        /// </summary>
        public List<LEDZone> LEDZones { get; private set; }
        /// <summary>
        /// Copied from the device once in the constructor and never reassigned here, so a device
        /// that becomes ready later is still treated as unavailable by this instance.
        /// </summary>
        public bool IsInitialized { get; private set; }
        /// <summary>
        /// Length of the color arrays in pulse and color-stack payloads; SetPulse and SetColorStack
        /// read exactly this many entries from the caller's list.
        /// </summary>
        public int ColorsCount { get; private set; }
        public string McuVersion { get; private set; }
        /// <summary>
        /// Slot count of the color-stack payload, smaller than LEDZones.Count, so only zone bit
        /// positions 0 through 4 can be carried in that payload.
        /// </summary>
        public int ArgbZonesCount { get; private set; }

        /// <summary>
        /// Per-zone caches keyed by zone values; they start empty, are filled by the matching
        /// Initial method and are patched by the setters after a Success reply.
        /// </summary>
        private Dictionary<LEDZone, LEDMode> _zonesLEDMode = new Dictionary<LEDZone, LEDMode>();
        private Dictionary<LEDZone, byte> _zonesDefaultLEDNumber = new Dictionary<LEDZone, byte>();
        private Dictionary<LEDZone, byte> _zonesLEDNumber = new Dictionary<LEDZone, byte>();
        private Dictionary<LEDZone, ARGB> _zonesStaticOn = new Dictionary<LEDZone, ARGB>();

        /// <summary>
        /// Each effect has a min, max and default cycle time; these literals apply until
        /// initialSpeedRange overwrites them from the device, and they stay in force if that
        /// request fails.
        /// </summary>
        private int BreathingMin = 1000;
        private int BreathingMax = 20000;
        private int BreathingDef = 5000;
        private Dictionary<LEDZone, Color2Speed> _zoneBreathing = new Dictionary<LEDZone, Color2Speed>();
        
        private int RainbowMin = 1000;
        private int RainbowMax = 20000;
        private int RainbowDef = 5000;
        private Dictionary<LEDZone, ASpeed> _zoneRainbow = new Dictionary<LEDZone, ASpeed>();

        private int PulseMin = 1000;
        private int PulseMax = 20000;
        private int PulseDef = 5000;
        private Dictionary<LEDZone, Color7Speed> _zonePulse = new Dictionary<LEDZone, Color7Speed>();

        /// <summary>
        /// Lower cycle limit used instead of RainbowWaveMin for zone bits 0x04 and 0x08;
        /// initialSpeedRange never overwrites it, so it stays at 0x70 even when the other limits
        /// come from the device.
        /// </summary>
        private int RainbowWaveMinOnboard = 0x70;
        private int RainbowWaveMin = 0x3F0;
        private int RainbowWaveMax = 10000;
        private int RainbowWaveDef = 3000;
        private Dictionary<LEDZone, ASpeed> _zoneRainbowWave = new Dictionary<LEDZone, ASpeed>();

        /// <summary>
        /// The wave and color-stack ranges are far narrower than the others, so the same 0–100
        /// speed means very different cycle values per effect: with these defaults speed 50 is a
        /// cycle of 40 for a wave but 5000 for breathing.
        /// </summary>
        private int WaveMin = 10;
        private int WaveMax = 500;
        private int WaveDef = 40;
        private Dictionary<LEDZone, ArgbSpeed> _zoneWave = new Dictionary<LEDZone, ArgbSpeed>();

        private int StarMin = 500;
        private int StarMax = 10000;
        private int StarDef = 2000;
        private Dictionary<LEDZone, ASpeed> _zoneStar = new Dictionary<LEDZone, ASpeed>();

        private int ColorStackMin = 10;
        private int ColorStackMax = 500;
        private int ColorStackDef = 40;
        private Dictionary<LEDZone, ColorDirectionSpeed> _zoneColorStack = new Dictionary<LEDZone, ColorDirectionSpeed>();

        public Led(IHidDevice hidDevice)
        {
            _hidDevice = hidDevice;
            IsInitialized = _hidDevice.IsInitialized;

            // Zone and color counts are fixed here rather than read from the device.
            ColorsCount = 7;
            ArgbZonesCount = 5;
            LEDZones = new List<LEDZone>()
            {
                LEDZone.CPU_Fan,LEDZone.D_LED1,LEDZone.D_LED2,LEDZone.Addr_1,LEDZone.Addr_2,LEDZone.Addr_3,LEDZone.Addr_4
            };
            if(IsInitialized)
            {
                // The version number minus 0xA000 is printed as at least three hex digits with a
                // dot inserted after the first: 0xA123 gives 0x123, then "123", then "1.23".
                int ver = _hidDevice.VersionNumber - 0xA000;
                string mcuVersion = ver.ToString("X" + 3);
                McuVersion = mcuVersion.Insert(1, ".");
                // Speed limits are requested only for an initialized device; otherwise the field
                // defaults remain.
                initialSpeedRange();
            }
        }
        public bool GetDarkMode(out bool isDark)
        {
            // isDark defaults to true and keeps that value whenever the method returns false.
            isDark = true;
            if (!IsInitialized) return false;
            Data1Report report = new Data1Report(new GeneralUsbCommand(GeneralMainCommand.Mode, GeneralSubCommand.Get, GeneralSubCommand.None), 0x00);
            // The same report variable is passed by ref and read afterwards, so it carries both
            // the request and the device's reply.
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret)
            {
                // A completed transfer is not enough; the reply must also carry Success before its
                // data is used.
                ret = report.Command.ResponseCommand == ResponseCommand.Success;
                if (ret)
                {
                    // A data byte of 0x00 means dark and any other value means not dark, matching
                    // SetDarkMode, which sends 0x00 for dark and 0x01 otherwise.
                    isDark = (report.Data == 0x00);
                }
            }
            return ret;
        }
        public bool SetDarkMode(bool isDark = true)
        {
            if (!IsInitialized) return false;
            var command = new GeneralUsbCommand(GeneralMainCommand.Mode, GeneralSubCommand.Set, GeneralSubCommand.None);
            var isDarkValue = isDark ? 0x00 : 0x01;
            Data1Report report = new Data1Report(command, (byte)isDarkValue);
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret)
            {
                ret = report.Command.ResponseCommand == ResponseCommand.Success;
            }
            return ret;
        }
        public bool LoadDefaultProfile()
        {
            if (!IsInitialized) return false;
            // Asks the device to load its default profile, after which the cached zone state no
            // longer matches the hardware.
            var report = new CommandReport(new GeneralUsbCommand(GeneralMainCommand.DefaultProfile, GeneralSubCommand.LoadProfile));
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret)
            {
                ret = report.Command.ResponseCommand == ResponseCommand.Success;
                // The caches are rebuilt whenever the transfer itself succeeds, even when the
                // response code is not Success. The default LED number cache is not refreshed
                // here. Each reload is a separate request whose failure leaves that cache as it
                // was.
                InitialLEDMode();
                InitialLEDNumber();
                InitialStaticOn();
                InitialBreathing();
                InitialPulse();
                InitialRainbow();
                InitialRainbowWave();
                InitialWave();
                InitialStar();
                InitialColorStack();
            }
            return ret;
        }
        /// <summary>
        /// Sends a single save command and reports whether the device replied Success; no cache is
        /// changed.
        /// </summary>
        public bool SaveProfile()
        {
            if (!IsInitialized) return false;
            var report = new CommandReport(new GeneralUsbCommand(GeneralMainCommand.Profile, GeneralSubCommand.Save));
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret)
            {
                ret = report.Command.ResponseCommand == ResponseCommand.Success;
            }
            return ret;
        }
        /// <summary>
        /// Reads one speed range per effect in a single request and assigns them in a fixed order:
        /// breathing, rainbow, pulse, rainbow wave, wave, star, color stack.
        /// </summary>
        private void initialSpeedRange()
        {
            if (!IsInitialized) return;
            // Fixed at seven to match the seven effects read below, independent of LEDZones.Count.
            int zonesCount = 7;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_SPEED_RANGE, LEDSubCommand.SpeedRange, LEDSubCommand.None);
            // The empty entries only size the request; the reply's values replace them.
            SpeedRange[] mode = new SpeedRange[zonesCount];
            SpeedRangeReport report = new SpeedRangeReport(ledCommand, mode);
            // The checksum is computed after the report is fully built and just before it is sent;
            // each LED report below keeps this order, while the general reports for dark mode,
            // profiles and sync are sent without it.
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            // On any failure nothing is assigned, so the field defaults stay in force.
            if (ret && report.Command.ResponseCommand == ResponseCommand.Success)
            {
                // The reply must hold at least seven entries; i advances only after each effect's
                // max is read, so each effect takes the next entry.
                SpeedRange[] datas = report.Datas;
                int i = 0;
                BreathingMin = datas[i].SpeedMin;
                BreathingDef = datas[i].SpeedDef;
                BreathingMax = datas[i++].SpeedMax;

                RainbowMin = datas[i].SpeedMin;
                RainbowDef = datas[i].SpeedDef;
                RainbowMax = datas[i++].SpeedMax;

                PulseMin = datas[i].SpeedMin;
                PulseDef = datas[i].SpeedDef;
                PulseMax = datas[i++].SpeedMax;

                RainbowWaveMin = datas[i].SpeedMin;
                RainbowWaveDef = datas[i].SpeedDef;
                RainbowWaveMax = datas[i++].SpeedMax;

                WaveMin = datas[i].SpeedMin;
                WaveDef = datas[i].SpeedDef;
                WaveMax = datas[i++].SpeedMax;

                StarMin = datas[i].SpeedMin;
                StarDef = datas[i].SpeedDef;
                StarMax = datas[i++].SpeedMax;

                ColorStackMin = datas[i].SpeedMin;
                ColorStackDef = datas[i].SpeedDef;
                ColorStackMax = datas[i++].SpeedMax;
            }
        }
        /// <summary>
        /// Reads the mode of all zones at once by sending a zeroed placeholder array addressed to
        /// LEDZone.All.
        /// </summary>
        public void InitialLEDMode()
        {
            if (!IsInitialized) return;
            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_Mode, LEDSubCommand.Get, LEDSubCommand.None);
            byte[] placeHolder = new byte[zonesCount];
            LEDModeReport report = new LEDModeReport(ledCommand, LEDZone.All, placeHolder);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret && report.Command.ResponseCommand == ResponseCommand.Success)
            {
                // Clearing first is needed because Dictionary.Add throws on a key already present;
                // on failure this branch is skipped and the old cache is kept.
                _zonesLEDMode.Clear();
                byte[] datas = report.Datas;
                // Entry i is stored under LEDZones[i], so the reply may hold no more entries than
                // LEDZones has.
                for (int i = 0; i < datas.Length; ++i)
                {
                    _zonesLEDMode.Add(LEDZones[i], (LEDMode)datas[i]);
                }
            }
        }
        public bool GetLEDMode(LEDZone zone, out LEDMode mode)
        {
            mode = LEDMode.StaticOff;
            if (!IsInitialized) return false;
            // The cache is loaded lazily on first use; if that load fails the lookup below simply
            // misses and false is returned with StaticOff.
            if(_zonesLEDMode.Count == 0)
            {
                InitialLEDMode();
            }
            // Lookup is by exact key, so a zone value that combines several bits finds nothing
            // unless that exact value was stored.
            if (_zonesLEDMode.ContainsKey(zone))
            {
                mode = _zonesLEDMode[zone];
                return true;
            }
            return false;
        }
        /// <summary>
        /// With rgbMode negative, every bit set in zone gets mode. With rgbMode zero or more, zone
        /// does not choose the slots: every All_ARGB bit gets mode and every All_RGB bit gets
        /// rgbMode, while zone is still passed to the report.
        /// </summary>
        public bool SetLEDMode(LEDZone zone, LEDMode mode, int rgbMode = -1)
        {
            if (!IsInitialized) return false;
            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_Mode, LEDSubCommand.Set, LEDSubCommand.None);
            // One byte per zone bit position; slots for unselected bits are sent as zero.
            byte[] mode_64bytes = new byte[zonesCount];
            if (rgbMode < 0)
            {
                for (int i = 0; i < zonesCount; ++i)
                {
                    // Bit i of the zone mask corresponds to payload slot i; a slot is filled only
                    // when that single bit is set in the mask.
                    LEDZone checkZone = (LEDZone)(0x01 << i);
                    if ((zone & checkZone) == checkZone)
                        mode_64bytes[i] = (byte)mode;
                }
            }
            else
            {
                var tmpZone = LEDZone.All_ARGB;
                for (int i = 0; i < zonesCount; ++i)
                {
                    LEDZone checkZone = (LEDZone)(0x01 << i);
                    if ((tmpZone & checkZone) == checkZone)
                        mode_64bytes[i] = (byte)mode;
                }
                // The RGB pass runs second, so a bit present in both All_ARGB and All_RGB ends up
                // with rgbMode.
                tmpZone = LEDZone.All_RGB;
                for (int i = 0; i < zonesCount; ++i)
                {
                    LEDZone checkZone = (LEDZone)(0x01 << i);
                    if ((tmpZone & checkZone) == checkZone)
                        mode_64bytes[i] = (byte)rgbMode;
                }
            }
            LEDModeReport report = new LEDModeReport(ledCommand, zone, mode_64bytes);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            // The cache is touched only on a Success reply, so a rejected value never enters it.
            if (ret)
            {
                ret = report.Command.ResponseCommand == ResponseCommand.Success;
                if (ret)
                {
                    if (rgbMode < 0)
                    {
                        updateZonesLEDMode(zone, mode);
                    }
                    else
                    {
                        // The cache mirrors the payload: ARGB bits record mode, then RGB bits
                        // record rgbMode, in the same order as the two filling passes.
                        updateZonesLEDMode(LEDZone.All_ARGB, mode);
                        updateZonesLEDMode(LEDZone.All_RGB, (LEDMode)rgbMode);
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Sets or adds the cached mode under the single-bit key (LEDZone)(1 &lt;&lt; i) for each
        /// set bit i below LEDZones.Count; bits at or above that count are ignored.
        /// </summary>
        private void updateZonesLEDMode(LEDZone zone,LEDMode mode)
        {
            for (int i = 0; i < LEDZones.Count; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                {
                    if (_zonesLEDMode.ContainsKey(checkZone))
                    {
                        _zonesLEDMode[checkZone] = mode;
                    }
                    else
                    {
                        _zonesLEDMode.Add(checkZone, mode);
                    }
                }
            }
        }
        public bool SetLEDSync(LEDZone zone)
        {
            if (!IsInitialized) return false;
            // The zone mask is sent as one data byte, so only its low eight bits reach the device.
            var report = new Data1Report(new GeneralUsbCommand(GeneralMainCommand.LED, GeneralSubCommand.Set, GeneralSubCommand.None), (byte)zone);
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret)
            {
                ret = report.Command.ResponseCommand == ResponseCommand.Success;
            }
            return ret;
        }
        /// <summary>
        /// Same all-zones read as InitialLEDNumber but with the DefaultSync subcommand, filling a
        /// separate cache that only GetDefaultLEDNumber reads.
        /// </summary>
        public void InitialDefaultLEDNumber()
        {
            if (!IsInitialized) return;
            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_Number, LEDSubCommand.DefaultSync, LEDSubCommand.None);
            byte[] placeHolder = new byte[zonesCount];
            LEDModeReport report = new LEDModeReport(ledCommand, LEDZone.All, placeHolder);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret && report.Command.ResponseCommand == ResponseCommand.Success)
            {
                _zonesDefaultLEDNumber.Clear();
                byte[] datas = report.Datas;
                for (int i = 0; i < datas.Length; ++i)
                {
                    _zonesDefaultLEDNumber.Add(LEDZones[i], datas[i]);
                }
            }
        }
        public bool GetDefaultLEDNumber(LEDZone zone, out byte number)
        {
            // number falls back to 0x01 whenever the method returns false.
            number = 0x01;
            if (!IsInitialized) return false;
            if (_zonesDefaultLEDNumber.Count == 0)
            {
                InitialDefaultLEDNumber();
            }
            if (_zonesDefaultLEDNumber.ContainsKey(zone))
            {
                number = _zonesDefaultLEDNumber[zone];
                return true;
            }
            return false;
        }
        /// <summary>
        /// Refreshed by LoadDefaultProfile and patched by SetLEDNumber; a failed read leaves the
        /// previous values.
        /// </summary>
        public void InitialLEDNumber()
        {
            if (!IsInitialized) return;
            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_Number, LEDSubCommand.Get, LEDSubCommand.None);
            byte[] placeHolder = new byte[zonesCount];
            LEDModeReport report = new LEDModeReport(ledCommand, LEDZone.All, placeHolder);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret && report.Command.ResponseCommand == ResponseCommand.Success)
            {
                _zonesLEDNumber.Clear();
                byte[] datas = report.Datas;
                for (int i = 0; i < datas.Length; ++i)
                {
                    _zonesLEDNumber.Add(LEDZones[i], datas[i]);
                }
            }
        }
        public bool GetLEDNumber(LEDZone zone, out byte number)
        {
            number = 0x01;
            if (!IsInitialized) return false;
            if (_zonesLEDNumber.Count == 0)
            {
                InitialLEDNumber();
            }
            if (_zonesLEDNumber.ContainsKey(zone))
            {
                number = _zonesLEDNumber[zone];
                return true;
            }
            return false;
        }
        /// <summary>
        /// Every bit in zone is filled into the payload, and the cache below is updated for the
        /// same bits.
        /// </summary>
        public bool SetLEDNumber(LEDZone zone, byte number)
        {
            if (!IsInitialized) return false;
            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_Number, LEDSubCommand.Set, LEDSubCommand.None);
            byte[] mode_64bytes = new byte[zonesCount];
            for (int i = 0; i < zonesCount; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                    mode_64bytes[i] = number;
            }
            LEDModeReport report = new LEDModeReport(ledCommand, zone, mode_64bytes);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret)
            {
                ret = report.Command.ResponseCommand == ResponseCommand.Success;
                if(ret)
                {
                    updateZonesLEDNumber(zone, number);
                }
            }
            return ret;
        }
        /// <summary>
        /// Same single-bit walk as updateZonesLEDMode, applied to the LED number cache.
        /// </summary>
        private void updateZonesLEDNumber(LEDZone zone, byte number)
        {
            for (int i = 0; i < LEDZones.Count; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                {
                    if (_zonesLEDNumber.ContainsKey(checkZone))
                    {
                        _zonesLEDNumber[checkZone] = number;
                    }
                    else
                    {
                        _zonesLEDNumber.Add(checkZone, number);
                    }
                }
            }
        }
        /// <summary>
        /// Maps a cycle time to a 0–100 speed that is piecewise linear with 50 at def. Cycles from
        /// min up to def map to 100 down to 50, and cycles from def up to max map to 50 down to 0,
        /// so shorter cycles mean higher speed.
        /// </summary>
        private int getSpeed(int cycle, int min,int max,int def)
        {
            int speed = 0;
            // The branch taken needs min different from def, or max different from def, since that
            // difference is its divisor.
            if (cycle == def)
            {
                speed = 50;
            }
            else if (cycle < def)
            {
                // With min 1000 and def 5000, cycle 3000 gives (3000 − 10000 + 1000) × 50 / (1000
                // − 5000) = −300000 / −4000 = 75.
                speed = (cycle - 2 * def + min) * 50 / (min - def);
            }
            else
            {
                // With def 5000 and max 20000, cycle 12500 gives 7500 × 50 / 15000 = 25; integer
                // division truncates, so an inexact result lands on the lower whole number.
                speed = (max - cycle) * 50 / (max - def);
            }
            // Cycles outside min..max give speeds past the ends, so the result is clamped: a
            // stored cycle of 0 with min 1000 and def 5000 yields −9000 × 50 / −4000 = 112,
            // returned as 100.
            return speed < 0 ? 0 : speed > 100 ? 100 : speed;
        }
        /// <summary>
        /// Inverse of getSpeed: speed 0 gives max, 50 gives def and 100 gives min, computed in
        /// float and truncated to int.
        /// </summary>
        private int getCycleTime(int speed, int min, int max, int def)
        {
            int cycle = 0;
            if(speed == 50)
            {
                cycle = def;
            }
            else if(speed < 50)
            {
                // With def 5000 and max 20000, speed 25 gives 20000 − 15000 × 0.5 = 12500, which
                // getSpeed maps back to 25.
                cycle = (int)(max - (max - def) * speed / 50f);
            }
            else
            {
                // With min 1000 and def 5000, speed 75 gives −4000 × 1.5 + 10000 − 1000 = 3000,
                // which getSpeed maps back to 75.
                cycle = (int)(((min - def) * speed / 50f) + 2 * def - min);
            }
            // Speed is not clamped, so values outside 0–100 extrapolate beyond max or min; callers
            // cast the result to ushort.
            return cycle;
        }

        /// <summary>
        /// Reads one ARGB value per zone for the static effect.
        /// </summary>
        public void InitialStaticOn()
        {
            if (!IsInitialized) return;

            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_STATIC, LEDSubCommand.Get, LEDSubCommand.None);
            ARGB[] mode = new ARGB[zonesCount];
            StaticOnReport report = new StaticOnReport(ledCommand, LEDZone.All, mode);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret && report.Command.ResponseCommand == ResponseCommand.Success)
            {
                _zonesStaticOn.Clear();
                ARGB[] datas = report.Datas;
                for (int i = 0; i < datas.Length; ++i)
                {
                    _zonesStaticOn.Add(LEDZones[i], datas[i]);
                }
            }
        }

        public bool GetStaticOn(LEDZone zone, out byte brightness, out Color color)
        {
            brightness = 0; color = Colors.Black;
            if (!IsInitialized) return false;
            if(_zonesStaticOn.Count == 0)
            {
                InitialStaticOn();
                // If the lazy load still leaves the cache empty, false is returned at once with
                // black and zero brightness.
                if (_zonesStaticOn.Count == 0) return false;
            }
            if (_zonesStaticOn.ContainsKey(zone))
            {
                var argb = _zonesStaticOn[zone];
                brightness = argb.Brightness;
                // Only the RGB part becomes the Color; brightness is returned separately.
                color = Color.FromRgb(argb.Red, argb.Green, argb.Blue);
                return true;
            }
            return false;
        }
        public bool SetStaticOn(LEDZone zone, Color color)
        {
            if (!IsInitialized) return false;
            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_STATIC, LEDSubCommand.Set, LEDSubCommand.None);
            ARGB[] mode = new ARGB[zonesCount];
            // The color's alpha channel fills the first ARGB argument, the slot SetWave fills with
            // brightness and the one GetStaticOn reads back as Brightness.
            ARGB argb = new ARGB(color.A, color.R, color.G, color.B);
            for (int i = 0; i < zonesCount; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                    mode[i] = argb;
            }
            StaticOnReport report = new StaticOnReport(ledCommand, zone, mode);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret)
            {
                ret = report.Command.ResponseCommand == ResponseCommand.Success;
                if(ret)
                {
                    updateZonesStaticOn(zone, argb);
                }
            }
            return ret;
        }
        /// <summary>
        /// Same single-bit walk as updateZonesLEDMode, applied to the static color cache.
        /// </summary>
        private void updateZonesStaticOn(LEDZone zone, ARGB color)
        {
            for (int i = 0; i < LEDZones.Count; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                {
                    if (_zonesStaticOn.ContainsKey(checkZone))
                    {
                        _zonesStaticOn[checkZone] = color;
                    }
                    else
                    {
                        _zonesStaticOn.Add(checkZone, color);
                    }
                }
            }
        }
        /// <summary>
        /// Each breathing entry holds a brightness, two RGB colors and a cycle time split into
        /// SpeedL and SpeedH.
        /// </summary>
        public void InitialBreathing()
        {
            if (!IsInitialized) return;
      
            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_BREATHING, LEDSubCommand.Get, LEDSubCommand.None);
            Color2Speed[] mode = new Color2Speed[zonesCount];
            BreathingReport report = new BreathingReport(ledCommand, LEDZone.All, mode);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret && report.Command.ResponseCommand == ResponseCommand.Success)
            {
                _zoneBreathing.Clear();
                Color2Speed[] datas = report.Datas;
                for (int i = 0; i < datas.Length; ++i)
                {
                    _zoneBreathing.Add(LEDZones[i], datas[i]);
                }
            }
        }

        public bool GetBreathing(LEDZone zone, out byte brightness, out Color color1, out Color color2, out int speed)
        {
            brightness = 0; color1 = color2 = Colors.Black; speed = 0;
            if (!IsInitialized) return false;
            if (_zoneBreathing.Count == 0)
            {
                InitialBreathing();
                if (_zoneBreathing.Count == 0) return false;
            }
            if (_zoneBreathing.ContainsKey(zone))
            {
                var mode = _zoneBreathing[zone];
                brightness = mode.Brightness;
                var RGB = mode.Color1;
                color1 = Color.FromRgb(RGB.Red, RGB.Green, RGB.Blue);
                RGB = mode.Color2;
                color2 = Color.FromRgb(RGB.Red, RGB.Green, RGB.Blue);
                // SpeedL is the low byte and SpeedH the high byte: SpeedL 0x88 with SpeedH 0x13
                // gives 0x1388 = 5000, which getSpeed turns into 50 under the default breathing
                // range.
                int cycleTime = mode.SpeedL + mode.SpeedH * 0x100;
                speed = getSpeed(cycleTime, BreathingMin, BreathingMax, BreathingDef);
                return true;
            }
            return false;
        }
        public bool SetBreathing(LEDZone zone, byte brightness, Color color1, Color color2, int speed)
        {
            if (!IsInitialized) return false;
            // Converts the 0–100 speed with the current breathing range; the ushort cast below
            // wraps any result outside 0 to 65535.
            int cycleTime = getCycleTime(speed, BreathingMin, BreathingMax, BreathingDef);
            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_BREATHING, LEDSubCommand.Set, LEDSubCommand.None);
            Color2Speed[] mode = new Color2Speed[zonesCount];
            // One value is built, placed in every selected slot and, after success, stored in the
            // cache for the same bits.
            Color2Speed cSpeed = new Color2Speed(brightness, new RGB(color1.R, color1.G, color1.B), new RGB(color2.R, color2.G, color2.B), (ushort)cycleTime);
            for (int i = 0; i < zonesCount; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                    mode[i] = cSpeed;
            }
            BreathingReport report = new BreathingReport(ledCommand, zone, mode);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret)
            {
                ret = report.Command.ResponseCommand == ResponseCommand.Success;
                if(ret)
                {
                    updateZonesBreathing(zone, cSpeed);
                }
            }
            return ret;
        }
        private void updateZonesBreathing(LEDZone zone, Color2Speed mode)
        {
            for (int i = 0; i < LEDZones.Count; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                {
                    if (_zoneBreathing.ContainsKey(checkZone))
                    {
                        _zoneBreathing[checkZone] = mode;
                    }
                    else
                    {
                        _zoneBreathing.Add(checkZone, mode);
                    }
                }
            }
        }
        public void InitialRainbow()
        {
            if (!IsInitialized) return;

            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_RAINBOW, LEDSubCommand.Get, LEDSubCommand.None);
            ASpeed[] mode = new ASpeed[zonesCount];
            ASpeedReport report = new ASpeedReport(ledCommand, LEDZone.All, mode);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret && report.Command.ResponseCommand == ResponseCommand.Success)
            {
                _zoneRainbow.Clear();
                ASpeed[] datas = report.Datas;
                for (int i = 0; i < datas.Length; ++i)
                {
                    _zoneRainbow.Add(LEDZones[i], datas[i]);
                }
            }
        }
        /// <summary>
        /// Like GetBreathing, but a rainbow entry carries only brightness and cycle time.
        /// </summary>
        public bool GetRainbow(LEDZone zone, out byte brightness, out int speed)
        {
            brightness = 0; speed = 0;
            if (!IsInitialized) return false;
            if (_zoneRainbow.Count == 0)
            {
                InitialRainbow();
                if (_zoneRainbow.Count == 0) return false;
            }
            if (_zoneRainbow.ContainsKey(zone))
            {
                var mode = _zoneRainbow[zone];
                brightness = mode.Brightness;
                int cycleTime = mode.SpeedL + mode.SpeedH * 0x100;
                speed = getSpeed(cycleTime, RainbowMin, RainbowMax, RainbowDef);
                return true;
            }
            return false;
        }
        public bool SetRainbow(LEDZone zone, byte brightness, int speed)
        {
            if (!IsInitialized) return false;
            // Speed 100 maps to RainbowMin and speed 0 to RainbowMax.
            int cycleTime = getCycleTime(speed, RainbowMin, RainbowMax, RainbowDef);
            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_RAINBOW, LEDSubCommand.Set, LEDSubCommand.None);
            ASpeed[] mode = new ASpeed[zonesCount];
            ASpeed cSpeed = new ASpeed(brightness, (ushort)cycleTime);
            for (int i = 0; i < zonesCount; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                    mode[i] = cSpeed;
            }
            ASpeedReport report = new ASpeedReport(ledCommand, zone, mode);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret)
            {
                ret = report.Command.ResponseCommand == ResponseCommand.Success;
                if(ret)
                {
                    updateZonesRainbow(zone, cSpeed);
                }
            }
            return ret;
        }
        private void updateZonesRainbow(LEDZone zone, ASpeed mode)
        {
            for (int i = 0; i < LEDZones.Count; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                {
                    if (_zoneRainbow.ContainsKey(checkZone))
                    {
                        _zoneRainbow[checkZone] = mode;
                    }
                    else
                    {
                        _zoneRainbow.Add(checkZone, mode);
                    }
                }
            }
        }
        public void InitialPulse()
        {
            if (!IsInitialized) return;

            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_PULSE, LEDSubCommand.Get, LEDSubCommand.None);
            Color7Speed[] mode = new Color7Speed[zonesCount];
            // Every slot, including those of unselected zones, gets its own ColorsCount-long
            // Colors array so no slot carries a null array.
            for (int i = 0; i < mode.Length; ++i)
            {
                mode[i].Colors = new ARGB[ColorsCount];
            }
            ColorsReport report = new ColorsReport(ledCommand, LEDZone.All, mode);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret && report.Command.ResponseCommand == ResponseCommand.Success)
            {
                _zonePulse.Clear();
                Color7Speed[] datas = report.Datas;
                for (int i = 0; i < datas.Length; ++i)
                {
                    _zonePulse.Add(LEDZones[i], datas[i]);
                }
            }
        }
        public bool GetPulse(LEDZone zone, out byte colorNumber, out byte brightness, out List<Color> colors, out int speed)
        {
            // colorNumber defaults to ColorsCount and colors to an empty list when false is
            // returned.
            colorNumber = (byte)ColorsCount; brightness = 0; colors = new List<Color>();
            speed = 0;
            if (!IsInitialized) return false;
            if (_zonePulse.Count == 0)
            {
                InitialPulse();
                if (_zonePulse.Count == 0) return false;
            }
            if (_zonePulse.ContainsKey(zone))
            {
                var mode = _zonePulse[zone];
                colorNumber = mode.ColorNumber;
                // Brightness is taken from the first color only; per-color brightness is not
                // returned.
                var argb = mode.Colors[0];
                brightness = argb.Brightness;
                // colors receives one entry per stored ARGB, whatever colorNumber says.
                for (int i = 0; i < mode.Colors.Length; i++)
                {
                    argb = mode.Colors[i];
                    Color color = Color.FromRgb(argb.Red, argb.Green, argb.Blue);
                    colors.Add(color);
                }
                int cycleTime = mode.SpeedL + mode.SpeedH * 0x100;
                speed = getSpeed(cycleTime, PulseMin, PulseMax, PulseDef);
                return true;
            }
            return false;
        }
        /// <summary>
        /// colors must hold at least ColorsCount entries, or the list indexer throws before
        /// anything is sent; extra entries are ignored.
        /// </summary>
        public bool SetPulse(LEDZone zone, byte colorNumber, byte brightness, List<Color> colors, int speed)
        {
            if (!IsInitialized) return false;
            int cycleTime = getCycleTime(speed, PulseMin, PulseMax, PulseDef);
            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_PULSE, LEDSubCommand.Set, LEDSubCommand.None);
            Color7Speed[] mode = new Color7Speed[zonesCount];
            for(int i = 0; i < mode.Length;++i)
            {
                mode[i].Colors = new ARGB[ColorsCount];
            }
            ARGB[] argbs = new ARGB[ColorsCount];
            for (int i = 0; i < ColorsCount; ++i)
            {
                Color color = colors[i];
                // The single brightness argument is copied into every color.
                argbs[i].Brightness = brightness;
                argbs[i].Red = color.R;
                argbs[i].Green = color.G;
                argbs[i].Blue = color.B;
            }
            // colorNumber is passed through as given; all ColorsCount colors are sent regardless
            // of it.
            Color7Speed cSpeed = new Color7Speed(colorNumber, argbs, (ushort)cycleTime);
            for (int i = 0; i < zonesCount; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                    mode[i] = cSpeed;
            }
            ColorsReport report = new ColorsReport(ledCommand, zone, mode);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret)
            {
                ret = report.Command.ResponseCommand == ResponseCommand.Success;
                if(ret)
                {
                    updateZonesPulse(zone, cSpeed);
                }
            }
            return ret;
        }
        /// <summary>
        /// Same single-bit walk as updateZonesLEDMode, applied to the pulse cache.
        /// </summary>
        private void updateZonesPulse(LEDZone zone, Color7Speed mode)
        {
            for (int i = 0; i < LEDZones.Count; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                {
                    if (_zonePulse.ContainsKey(checkZone))
                    {
                        _zonePulse[checkZone] = mode;
                    }
                    else
                    {
                        _zonePulse.Add(checkZone, mode);
                    }
                }
            }
        }
        /// <summary>
        /// Reads brightness and cycle time for every zone's rainbow wave entry.
        /// </summary>
        public void InitialRainbowWave()
        {
            if (!IsInitialized) return;

            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_RAINBOW_WAVE, LEDSubCommand.Get, LEDSubCommand.None);
            ASpeed[] mode = new ASpeed[zonesCount];
            ASpeedReport report = new ASpeedReport(ledCommand, LEDZone.All, mode);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret && report.Command.ResponseCommand == ResponseCommand.Success)
            {
                _zoneRainbowWave.Clear();
                ASpeed[] datas = report.Datas;
                for (int i = 0; i < datas.Length; ++i)
                {
                    _zoneRainbowWave.Add(LEDZones[i], datas[i]);
                }
            }
        }
        public bool GetRainbowWave(LEDZone zone, out byte brightness, out int speed)
        {
            brightness = 0; speed = 0;
            if (!IsInitialized) return false;
            if (_zoneRainbowWave.Count == 0)
            {
                InitialRainbowWave();
                if (_zoneRainbowWave.Count == 0) return false;
            }
            if (_zoneRainbowWave.ContainsKey(zone))
            {
                var mode = _zoneRainbowWave[zone];
                brightness = mode.Brightness;
                int cycleTime = mode.SpeedL + mode.SpeedH * 0x100;
                // Any overlap of zone's low eight bits with 0x0C selects the onboard minimum. With
                // def 3000, a stored cycle of 112 reads as 100 against min 0x70 = 112, while
                // against min 0x3F0 = 1008 it would compute 122 and be clamped.
                int zMin = ((byte)zone & 0x0C) > 0 ? RainbowWaveMinOnboard : RainbowWaveMin;
                speed = getSpeed(cycleTime, zMin, RainbowWaveMax, RainbowWaveDef);
                return true;
            }
            return false;
        }
        /// <summary>
        /// One report may carry two cycle times: zones with bit 0x04 or 0x08 get one computed with
        /// RainbowWaveMinOnboard, the others one computed with RainbowWaveMin.
        /// </summary>
        public bool SetRainbowWave(LEDZone zone, byte brightness, int speed)
        {
            if (!IsInitialized) return false;
            int cycleTime = getCycleTime(speed, RainbowWaveMin, RainbowWaveMax, RainbowWaveDef);
            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_RAINBOW_WAVE, LEDSubCommand.Set, LEDSubCommand.None);
            ASpeed[] mode = new ASpeed[zonesCount];
            ASpeed cSpeed = new ASpeed(brightness, (ushort)cycleTime);
            // Left as a default ASpeed when no 0x0C bit is selected; it is then placed in no slot,
            // and the cache update for the empty mask touches no zone.
            ASpeed onboardSpeed = new ASpeed();
            if (((byte)zone & 0x0C) > 0)
            {
                // At speed 100 this yields 112 for these zones against 1008 for the rest; at speed
                // 50 or below both cycles are equal, since min only enters the faster half of the
                // scale.
                int zCycleTime = getCycleTime(speed, RainbowWaveMinOnboard, RainbowWaveMax, RainbowWaveDef);
                onboardSpeed = new ASpeed(brightness, (ushort)zCycleTime);
            }
            for (int i = 0; i < zonesCount; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                    mode[i] = ((byte)checkZone & 0x0C) > 0 ? onboardSpeed : cSpeed;
            }
            ASpeedReport report = new ASpeedReport(ledCommand, zone, mode);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret)
            {
                ret = report.Command.ResponseCommand == ResponseCommand.Success;
                if (ret)
                {
                    // The cache stores cSpeed for selected zones outside 0x0C and onboardSpeed for
                    // selected 0x0C zones, matching what each was sent.
                    updateZonesRainbowWave(zone & ~(LEDZone)0x0C, cSpeed);
                    updateZonesRainbowWave(zone & (LEDZone)0x0C, onboardSpeed);
                }
            }
            return ret;
        }
        private void updateZonesRainbowWave(LEDZone zone, ASpeed mode)
        {
            for (int i = 0; i < LEDZones.Count; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                {
                    if (_zoneRainbowWave.ContainsKey(checkZone))
                    {
                        _zoneRainbowWave[checkZone] = mode;
                    }
                    else
                    {
                        _zoneRainbowWave.Add(checkZone, mode);
                    }
                }
            }
        }
        /// <summary>
        /// Reads one color with brightness and a cycle time per zone for the wave effect.
        /// </summary>
        public void InitialWave()
        {
            if (!IsInitialized) return;

            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_WAVE, LEDSubCommand.Get, LEDSubCommand.None);
            ArgbSpeed[] mode = new ArgbSpeed[zonesCount];
            ArgbSpeedReport report = new ArgbSpeedReport(ledCommand, LEDZone.All, mode);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret && report.Command.ResponseCommand == ResponseCommand.Success)
            {
                _zoneWave.Clear();
                ArgbSpeed[] datas = report.Datas;
                for (int i = 0; i < datas.Length; ++i)
                {
                    _zoneWave.Add(LEDZones[i], datas[i]);
                }
            }
        }
        public bool GetWave(LEDZone zone, out byte brightness, out Color color, out int speed)
        {
            brightness = 0; color = Colors.Black; speed = 0;
            if (!IsInitialized) return false;
            if (_zoneWave.Count == 0)
            {
                InitialWave();
                if (_zoneWave.Count == 0) return false;
            }
            if (_zoneWave.ContainsKey(zone))
            {
                var mode = _zoneWave[zone];
                // The wave's single color is an ARGB whose Brightness is returned apart from its
                // RGB.
                var argb = mode.Color;
                brightness = argb.Brightness;
                color = Color.FromRgb(argb.Red, argb.Green, argb.Blue);
                int cycleTime = mode.SpeedL + mode.SpeedH * 0x100;
                speed = getSpeed(cycleTime, WaveMin, WaveMax, WaveDef);
                return true;
            }
            return false;
        }
        public bool SetWave(LEDZone zone, byte brightness, Color color, int speed)
        {
            if (!IsInitialized) return false;
            int cycleTime = getCycleTime(speed, WaveMin, WaveMax, WaveDef);
            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_WAVE, LEDSubCommand.Set, LEDSubCommand.None);
            ArgbSpeed[] mode = new ArgbSpeed[zonesCount];
            // Unlike SetStaticOn, brightness here comes from the argument and the color's alpha is
            // dropped.
            ArgbSpeed cSpeed = new ArgbSpeed(new ARGB(brightness, color.R, color.G, color.B), (ushort)cycleTime);
            for (int i = 0; i < zonesCount; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                {
                    mode[i] = cSpeed;
                }
            }
            ArgbSpeedReport report = new ArgbSpeedReport(ledCommand, zone, mode);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret)
            {
                ret = report.Command.ResponseCommand == ResponseCommand.Success;
                if (ret)
                {
                    updateZonesWave(zone, cSpeed);
                }
            }
            return ret;
        }
        private void updateZonesWave(LEDZone zone, ArgbSpeed mode)
        {
            for (int i = 0; i < LEDZones.Count; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                {
                    if (_zoneWave.ContainsKey(checkZone))
                    {
                        _zoneWave[checkZone] = mode;
                    }
                    else
                    {
                        _zoneWave.Add(checkZone, mode);
                    }
                }
            }
        }
        /// <summary>
        /// Reads brightness and cycle time for every zone's star entry.
        /// </summary>
        public void InitialStar()
        {
            if (!IsInitialized) return;

            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_STAR, LEDSubCommand.Get, LEDSubCommand.None);
            ASpeed[] mode = new ASpeed[zonesCount];
            ASpeedReport report = new ASpeedReport(ledCommand, LEDZone.All, mode);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret && report.Command.ResponseCommand == ResponseCommand.Success)
            {
                _zoneStar.Clear();
                ASpeed[] datas = report.Datas;
                for (int i = 0; i < datas.Length; ++i)
                {
                    _zoneStar.Add(LEDZones[i], datas[i]);
                }
            }
        }
        public bool GetStar(LEDZone zone, out byte brightness, out int speed)
        {
            brightness = 0; speed = 0;
            if (!IsInitialized) return false;
            if (_zoneStar.Count == 0)
            {
                InitialStar();
                if (_zoneStar.Count == 0) return false;
            }
            if (_zoneStar.ContainsKey(zone))
            {
                var mode = _zoneStar[zone];
                brightness = mode.Brightness;
                int cycleTime = mode.SpeedL + mode.SpeedH * 0x100;
                // Star uses its own range, default 2000 within 500 to 10000 until the device
                // supplies values.
                speed = getSpeed(cycleTime, StarMin, StarMax, StarDef);
                return true;
            }
            return false;
        }
        public bool SetStar(LEDZone zone, byte brightness, int speed)
        {
            if (!IsInitialized) return false;
            // Speed 100 maps to StarMin and speed 0 to StarMax.
            int cycleTime = getCycleTime(speed, StarMin, StarMax, StarDef);
            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_STAR, LEDSubCommand.Set, LEDSubCommand.None);
            ASpeed[] mode = new ASpeed[zonesCount];
            ASpeed cSpeed = new ASpeed(brightness, (ushort)cycleTime);
            for (int i = 0; i < zonesCount; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                {
                    mode[i] = cSpeed;
                }
            }
            ASpeedReport report = new ASpeedReport(ledCommand, zone, mode);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret)
            {
                ret = report.Command.ResponseCommand == ResponseCommand.Success;
                if (ret)
                {
                    updateZonesStar(zone, cSpeed);
                }
            }
            return ret;
        }
        /// <summary>
        /// Same single-bit walk as updateZonesLEDMode, applied to the star cache.
        /// </summary>
        private void updateZonesStar(LEDZone zone, ASpeed mode)
        {
            for (int i = 0; i < LEDZones.Count; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                {
                    if (_zoneStar.ContainsKey(checkZone))
                    {
                        _zoneStar[checkZone] = mode;
                    }
                    else
                    {
                        _zoneStar.Add(checkZone, mode);
                    }
                }
            }
        }

        public void InitialColorStack()
        {
            if (!IsInitialized) return;

            int zonesCount = LEDZones.Count;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_COLOR_STACK, LEDSubCommand.Get, LEDSubCommand.None);
            // Sized by ArgbZonesCount rather than LEDZones.Count; as in InitialPulse, each slot
            // gets its own Colors array.
            ColorDirectionSpeed[] mode = new ColorDirectionSpeed[ArgbZonesCount];
            for (int i = 0; i < mode.Length; ++i)
            {
                mode[i].Colors = new ARGB[ColorsCount];
            }
            ColorStackReport report = new ColorStackReport(ledCommand, LEDZone.All, mode);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret && report.Command.ResponseCommand == ResponseCommand.Success)
            {
                _zoneColorStack.Clear();
                ColorDirectionSpeed[] datas = report.Datas;
                for (int i = 0; i < datas.Length; ++i)
                {
                    // Reply entry i is again keyed by LEDZones[i], so the reply entries map onto
                    // the front of that list.
                    _zoneColorStack.Add(LEDZones[i], datas[i]);
                }
            }
        }
        /// <summary>
        /// Returns the cached direction, color count, brightness of the first color, every stored
        /// color and the speed on the color-stack scale.
        /// </summary>
        public bool GetColorStack(LEDZone zone, out byte direction, out byte colorNumber, out byte brightness, out List<Color> colors,out int speed)
        {
            direction = 0; colorNumber = (byte)ColorsCount; brightness = 0; colors = new List<Color>();
            speed = 0;
            if (!IsInitialized) return false;
            if (_zoneColorStack.Count == 0)
            {
                InitialColorStack();
                if (_zoneColorStack.Count == 0) return false;
            }
            if (_zoneColorStack.ContainsKey(zone))
            {
                var mode = _zoneColorStack[zone];
                direction = mode.Direction;
                colorNumber = mode.ColorNumber;
                var argb = mode.Colors[0];
                brightness = argb.Brightness;
                for (int i = 0; i < mode.Colors.Length; i++)
                {
                    argb = mode.Colors[i];
                    Color color = Color.FromRgb(argb.Red, argb.Green, argb.Blue);
                    colors.Add(color);
                }
                int cycleTime = mode.SpeedL + mode.SpeedH * 0x100;
                speed = getSpeed(cycleTime, ColorStackMin, ColorStackMax, ColorStackDef);
                return true;
            }
            return false;
        }
        public bool SetColorStack(LEDZone zone, byte direction, byte colorNumber, byte brightness, List<Color> colors, int speed)
        {
            if (!IsInitialized) return false;
            int cycleTime = getCycleTime(speed, ColorStackMin, ColorStackMax, ColorStackDef);
            // Only ArgbZonesCount slots exist, so the loop below tests bit positions 0 to 4; set
            // bits above those are not placed in the payload.
            int zonesCount = ArgbZonesCount;
            LEDUsbCommand ledCommand = new LEDUsbCommand(LEDMainCommand.LED_COLOR_STACK, LEDSubCommand.Set, LEDSubCommand.None);
            ColorDirectionSpeed[] mode = new ColorDirectionSpeed[zonesCount];
            for (int i = 0; i < mode.Length; ++i)
            {
                mode[i].Colors = new ARGB[ColorsCount];
            }
            ARGB[] argbs = new ARGB[ColorsCount];
            for (int i = 0; i < ColorsCount; ++i)
            {
                // As in SetPulse, colors must hold at least ColorsCount entries, and brightness is
                // copied into each.
                Color color = colors[i];
                argbs[i].Brightness = brightness;
                argbs[i].Red = color.R;
                argbs[i].Green = color.G;
                argbs[i].Blue = color.B;
            }
            ColorDirectionSpeed cSpeed = new ColorDirectionSpeed(direction, colorNumber, argbs, (ushort)cycleTime);
            for (int i = 0; i < zonesCount; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                    mode[i] = cSpeed;
            }
            ColorStackReport report = new ColorStackReport(ledCommand, zone, mode);
            report.CalculateCheckSum();
            var ret = _hidDevice.SetAndGetFeature(ref report, 0x05);
            if (ret)
            {
                ret = report.Command.ResponseCommand == ResponseCommand.Success;
                if (ret)
                {
                    updateZonesColorStack(zone, cSpeed);
                }
            }
            return ret;
        }
        /// <summary>
        /// Walks all LEDZones.Count bit positions, not just the payload's ArgbZonesCount, so the
        /// cache is updated for every selected bit in that wider range.
        /// </summary>
        private void updateZonesColorStack(LEDZone zone, ColorDirectionSpeed mode)
        {
            for (int i = 0; i < LEDZones.Count; ++i)
            {
                LEDZone checkZone = (LEDZone)(0x01 << i);
                if ((zone & checkZone) == checkZone)
                {
                    if (_zoneColorStack.ContainsKey(checkZone))
                    {
                        _zoneColorStack[checkZone] = mode;
                    }
                    else
                    {
                        _zoneColorStack.Add(checkZone, mode);
                    }
                }
            }
        }
    }
}
