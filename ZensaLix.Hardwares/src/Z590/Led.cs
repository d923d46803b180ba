/*
 * Drives an LED controller through an IHidDevice. Each operation builds a feature report, computes
 * its checksum, sends it with SetAndGetFeature, and reads the reply back from the same report
 * variable. Success needs both a completed transfer and a ResponseCommand.Success reply. Per-zone
 * settings for every lighting effect are cached in dictionaries: Initial* methods fill a cache
 * from the device, Get* methods fill an empty cache on first use, and Set* methods patch the cache
 * only after the device accepts the change. Effect speeds travel as 16-bit cycle times and are
 * converted to and from a 0–100 scale using per-effect minimum, default and maximum cycles, which
 * the constructor can refresh from the device.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace ZensaLix.Hardwares.Z590
{
    /// <summary>
    /// One instance wraps one device. Its caches reflect only what this instance has read or
    /// written, so changes made to the device some other way appear only after the matching
    /// Initial* method runs again. Every public method returns false, or returns without doing
    /// anything, when IsInitialized was false at construction.
    /// </summary>
    public class Led
    {
        /// <summary>
        /// Transport for every report. Reports are passed by ref, and each method reads the
        /// device's reply from the same variable after the call returns.
        /// </summary>
        private readonly IHidDevice _hidDevice;

        /// <summary>
        /// The order of this list matters. Each Initial* method pairs reply slot i with
        /// LEDZones[i], and LEDZones.Count sets the payload length of every report here except
        /// ColorStack.
        /// </summary>
        public List<LEDZone> LEDZones { get; private set; }

        /// <summary>
        /// Copied once from the device in the constructor and never refreshed, so a later change in
        /// the device's own flag is not seen by this class.
        /// </summary>
        public bool IsInitialized { get; private set; }
        /// <summary>
        /// Fixed at 7 in the constructor. It sizes the color arrays of Pulse and ColorStack
        /// payloads and is the number of entries SetPulse and SetColorStack read from the caller's
        /// list.
        /// </summary>
        public int ColorsCount { get; private set; }

        /// <summary>
        /// Set only when the device is initialized at construction; otherwise it stays null.
        /// </summary>
        public string McuVersion { get; private set; }

        /// <summary>
        /// Fixed at 4. It is the payload slot count for ColorStack reports, used in place of
        /// LEDZones.Count.
        /// </summary>
        public int ArgbZonesCount { get; private set; }

        #region For Default/Profile

        /// <summary>
        /// Current mode per zone. InitialLEDMode fills it with LEDZones entries as keys;
        /// updateZonesLEDMode patches it with single-bit keys.
        /// </summary>
        private Dictionary<LEDZone, LEDMode> _zonesLEDMode = new Dictionary<LEDZone, LEDMode>();
        /// <summary>
        /// Default LED number per zone, read with the init sub-command. Only GetDefaultLEDNumber
        /// fills it lazily; LoadDefaultProfile does not re-read it.
        /// </summary>
        private Dictionary<LEDZone, byte> _zonesDefaultLEDNumber = new Dictionary<LEDZone, byte>();

        /// <summary>
        /// Current LED number per zone, filled by InitialLEDNumber and patched by SetLEDNumber
        /// after a Success reply.
        /// </summary>
        private Dictionary<LEDZone, byte> _zonesLEDNumber = new Dictionary<LEDZone, byte>();

        /// <summary>
        /// Static color per zone. The stored ARGB keeps the brightness byte alongside red, green
        /// and blue.
        /// </summary>
        private Dictionary<LEDZone, ARGB> _zonesStaticOn = new Dictionary<LEDZone, ARGB>();

        /// <summary>
        /// Breathing cycle limits used by getSpeed and getCycleTime. These literals apply until
        /// initialSpeedRange overwrites them with device values, and they remain if that read
        /// fails.
        /// </summary>
        private int BreathingMin = 1000;
        private int BreathingMax = 20000;
        private int BreathingDef = 5000;
        /// <summary>
        /// Breathing payload per zone: brightness, two colors and a cycle split into low and high
        /// bytes.
        /// </summary>
        private Dictionary<LEDZone, Color2Speed> _zoneBreathing = new Dictionary<LEDZone, Color2Speed>();

        /// <summary>
        /// Rainbow cycle limits. Like every other limit here except RainbowWaveMinOnboard, they are
        /// overwritten by initialSpeedRange when the device answers.
        /// </summary>
        private int RainbowMin = 1000;
        private int RainbowMax = 20000;
        private int RainbowDef = 5000;
        /// <summary>
        /// Rainbow payload per zone: brightness plus cycle.
        /// </summary>
        private Dictionary<LEDZone, ASpeed> _zoneRainbow = new Dictionary<LEDZone, ASpeed>();

        /// <summary>
        /// Pulse cycle limits, replaceable by initialSpeedRange.
        /// </summary>
        private int PulseMin = 1000;
        private int PulseMax = 20000;
        private int PulseDef = 5000;
        /// <summary>
        /// Pulse payload per zone: color count, a ColorsCount-long color array and the cycle.
        /// </summary>
        private Dictionary<LEDZone, Color7Speed> _zonePulse = new Dictionary<LEDZone, Color7Speed>();

        /// <summary>
        /// RainbowWaveMinOnboard replaces RainbowWaveMin for any zone mask with a bit of 0x0C.
        /// initialSpeedRange never overwrites it, so it stays 112 even when the other RainbowWave
        /// limits come from the device.
        /// </summary>
        private int RainbowWaveMinOnboard = 112;
        private int RainbowWaveMin = 1008;
        private int RainbowWaveMax = 10000;
        private int RainbowWaveDef = 3000;
        /// <summary>
        /// Rainbow wave payload per zone. Zones with a 0x0C bit hold cycles computed with the
        /// onboard minimum.
        /// </summary>
        private Dictionary<LEDZone, ASpeed> _zoneRainbowWave = new Dictionary<LEDZone, ASpeed>();

        /// <summary>
        /// Wave limits use a much smaller cycle scale than the other effects: 10 to 500, with 40 as
        /// the default, until replaced by device values.
        /// </summary>
        private int WaveMin = 10;
        private int WaveMax = 500;
        private int WaveDef = 40;
        /// <summary>
        /// Wave payload per zone: one ARGB color plus cycle.
        /// </summary>
        private Dictionary<LEDZone, ArgbSpeed> _zoneWave = new Dictionary<LEDZone, ArgbSpeed>();

        /// <summary>
        /// Star cycle limits, replaceable by initialSpeedRange.
        /// </summary>
        private int StarMin = 500;
        private int StarMax = 10000;
        private int StarDef = 2000;
        /// <summary>
        /// Star payload per zone: brightness plus cycle.
        /// </summary>
        private Dictionary<LEDZone, ASpeed> _zoneStar = new Dictionary<LEDZone, ASpeed>();

        /// <summary>
        /// ColorStack cycle limits, the last of the seven records read by initialSpeedRange.
        /// </summary>
        private int ColorStackMin = 10;
        private int ColorStackMax = 500;
        private int ColorStackDef = 40;
        /// <summary>
        /// ColorStack payload per zone. InitialColorStack fills it only for the first
        /// ArgbZonesCount entries of LEDZones.
        /// </summary>
        private Dictionary<LEDZone, ColorDirectionSpeed> _zoneColorStack = new Dictionary<LEDZone, ColorDirectionSpeed>();

        #endregion

        /// <summary>
        /// Reads the firmware version and the speed ranges only when the device reports itself
        /// initialized. Otherwise McuVersion stays null and the literal speed limits stay in force.
        /// </summary>
        public Led(IHidDevice hidDevice)
        {
            _hidDevice = hidDevice;

            // Must be set before initialSpeedRange runs, because that method returns early while
            // IsInitialized is false.
            IsInitialized = _hidDevice.IsInitialized;

            ColorsCount = 7;
            ArgbZonesCount = 4;

            // The listed order is the reply order the Initial* methods assume: slot 0 belongs to
            // ARGB3, slot 1 to ARGB4, slot 2 to ARGB1, and so on through RGB2 in slot 5.
            LEDZones = new List<LEDZone>
            {
                LEDZone.ARGB3,
                LEDZone.ARGB4,
                LEDZone.ARGB1,
                LEDZone.ARGB2,
                LEDZone.RGB1,
                LEDZone.RGB2
            };

            if (IsInitialized)
            {
                // The firmware number minus 0xA000 is printed as at least three uppercase hex
                // digits, with a dot inserted after the first digit. For example, 0xA123 gives
                // 0x123, then "123", then "1.23".
                int version = (_hidDevice.VersionNumber - 0xA000);
                string ver = version.ToString("X3");
                McuVersion = ver.Insert(1, ".");

                initialSpeedRange();
            }
        }

        /// <summary>
        /// Sends the DarkMode Get sub-command with a zero data byte. On a Success reply, data byte
        /// 0 means dark and any other value means not dark. isDark stays true whenever the method
        /// returns false.
        /// </summary>
        public bool GetDarkMode(out bool isDark)
        {
            isDark = true;

            if (!IsInitialized)
                return false;

            Data1Report report = new Data1Report(new GeneralUsbCommand(GeneralMainCommand.DarkMode, GeneralSubCommand.Get, GeneralSubCommand.Empty), 0);

            // The return value of SetAndGetFeature covers only the transfer, so the reply's
            // ResponseCommand is checked separately before any data is trusted.
            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                isSuccess = (report.Command.ResponseCommand == ResponseCommand.Success);

                if (isSuccess)
                {
                    // Only a Success reply reaches this point, so the default of true is replaced
                    // only by a value the device actually returned.
                    isDark = ((report.Data == 0) ? true : false);
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Encodes true as data byte 0 and false as 1, which is the same mapping GetDarkMode reads
        /// back. No cache is kept for this setting, so GetDarkMode always asks the device.
        /// </summary>
        public bool SetDarkMode(bool isDark = true)
        {
            if (!IsInitialized)
                return false;

            GeneralUsbCommand usbCommand = new GeneralUsbCommand(GeneralMainCommand.DarkMode, GeneralSubCommand.Empty, GeneralSubCommand.Empty);

            // Example: SetDarkMode(false) sends 1, and a later GetDarkMode reads 1 as not dark.
            int d = ((isDark == true) ? 0 : 1);
            Data1Report report = new Data1Report(usbCommand, (byte)d);

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                isSuccess = (report.Command.ResponseCommand == ResponseCommand.Success);
            }

            return isSuccess;
        }

        /// <summary>
        /// Sends LoadDefault, then re-reads LED mode, LED number and every effect cache, so later
        /// Get* calls reflect the device's defaults without another round trip.
        /// </summary>
        public bool LoadDefaultProfile()
        {
            if (!IsInitialized)
                return false;

            CommandReport report = new CommandReport(new GeneralUsbCommand(GeneralMainCommand.LoadDefault, GeneralSubCommand.Empty, GeneralSubCommand.Empty));

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                // The cache refresh below runs whenever the transfer succeeded, even if this reply
                // code is not Success. Each Initial* call replaces its own cache only when its own
                // read succeeds, and otherwise keeps the old contents.
                isSuccess = (report.Command.ResponseCommand == ResponseCommand.Success);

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

            return isSuccess;
        }

        /// <summary>
        /// Sends the Save command only. The caches are left unchanged, since each Set* method has
        /// already recorded what it sent.
        /// </summary>
        public bool SaveProfile()
        {
            if (!IsInitialized)
                return false;

            CommandReport report = new CommandReport(new GeneralUsbCommand(GeneralMainCommand.Save, GeneralSubCommand.Empty, GeneralSubCommand.Empty));

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                isSuccess = (report.Command.ResponseCommand == ResponseCommand.Success);
            }

            return isSuccess;
        }

        /// <summary>
        /// Reads seven SpeedRange records in a fixed order: Breathing, Rainbow, Pulse, RainbowWave,
        /// Wave, Star, ColorStack. Each record's Min, Def and Max are copied into the matching
        /// fields. On any failure every field keeps its initializer value. This method is called
        /// only from the constructor.
        /// </summary>
        private void initialSpeedRange()
        {
            if (!IsInitialized)
                return;

            int speedRangeCount = 7;

            // The init sub-command asks for the ranges. The seven empty records sent in the
            // request are replaced by the reply's records through the ref argument.
            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.SpeedRange, LEDSubCommand.init, LEDSubCommand.Empty);

            SpeedRange[] datas = new SpeedRange[speedRangeCount];
            SpeedRangeReport report = new SpeedRangeReport(usbCommand, datas);
            // Every report in this class follows the same order: the payload is completed first,
            // then the checksum is calculated, then the report is sent.
            report.CalculateCheckSum();

            bool b = _hidDevice.SetAndGetFeature(ref report, 5);

            if (b)
            {
                if (report.Command.ResponseCommand == ResponseCommand.Success)
                {
                    // The reply is expected to hold at least seven records; fewer would make the
                    // indexing below throw.
                    SpeedRange[] dd = report.Datas;
                    int index = 0;

                    // Breathing
                    BreathingMin = dd[index].SpeedMin;
                    BreathingDef = dd[index].SpeedDef;
                    // index++ sits on the Max read, so all three reads of a record use the same
                    // index before moving on to the next record.
                    BreathingMax = dd[index++].SpeedMax;

                    // Rainbow
                    RainbowMin = dd[index].SpeedMin;
                    RainbowDef = dd[index].SpeedDef;
                    RainbowMax = dd[index++].SpeedMax;

                    // Pulse
                    PulseMin = dd[index].SpeedMin;
                    PulseDef = dd[index].SpeedDef;
                    PulseMax = dd[index++].SpeedMax;

                    // RainbowWave
                    RainbowWaveMin = dd[index].SpeedMin;
                    RainbowWaveDef = dd[index].SpeedDef;
                    RainbowWaveMax = dd[index++].SpeedMax;

                    // Wave
                    WaveMin = dd[index].SpeedMin;
                    WaveDef = dd[index].SpeedDef;
                    WaveMax = dd[index++].SpeedMax;

                    // Star
                    StarMin = dd[index].SpeedMin;
                    StarDef = dd[index].SpeedDef;
                    StarMax = dd[index++].SpeedMax;

                    // ColorStack
                    ColorStackMin = dd[index].SpeedMin;
                    ColorStackDef = dd[index].SpeedDef;
                    ColorStackMax = dd[index++].SpeedMax;
                }
            }
        }

        /// <summary>
        /// Requests the modes of all zones with zone LEDZone.Empty and a zeroed payload of
        /// LEDZones.Count bytes. On a Success reply it rebuilds the cache, mapping reply byte i to
        /// LEDZones[i]. On any failure the previous cache is kept.
        /// </summary>
        public void InitialLEDMode()
        {
            if (!IsInitialized)
                return;

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.LEDMode, LEDSubCommand.get, LEDSubCommand.Empty);

            byte[] datas = new byte[dataReportCount];
            LEDModeReport report = new LEDModeReport(usbCommand, LEDZone.Empty, datas);
            report.CalculateCheckSum();

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                if (report.Command.ResponseCommand == ResponseCommand.Success)
                {
                    // Cleared only after a Success reply. Clearing first also keeps Add from
                    // meeting a key that is already present.
                    _zonesLEDMode.Clear();

                    byte[] d = report.Datas;
                    // The loop follows the reply's length, so a reply holding more entries than
                    // LEDZones would make LEDZones[index] throw.
                    for (int index = 0; index < d.Length; index++)
                    {
                        _zonesLEDMode.Add(LEDZones[index], (LEDMode)d[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the cache on first use. If that read fails, the lookup below misses and the method
        /// returns false with mode left as StaticOff.
        /// </summary>
        public bool GetLEDMode(LEDZone zone, out LEDMode mode)
        {
            mode = LEDMode.StaticOff;

            if (!IsInitialized)
                return false;

            if (_zonesLEDMode.Count == 0)
            {
                InitialLEDMode();
            }

            if (_zonesLEDMode.ContainsKey(zone))
            {
                mode = _zonesLEDMode[zone];
                return true;
            }

            return false;
        }

        /// <summary>
        /// With rgbMode negative (the default), mode is written into each payload slot whose bit is
        /// set in zone. With rgbMode zero or above, zone is still sent in the report header, but
        /// the payload ignores it: every All_ARGB slot gets mode and every All_RGB slot gets
        /// rgbMode. The cache is patched the same way, and only after a Success reply.
        /// </summary>
        public bool SetLEDMode(LEDZone zone, LEDMode mode, int rgbMode = -1)
        {
            if (!IsInitialized)
                return false;

            int dataReportCount = LEDZones.Count;

            // The write uses LEDSubCommand.Empty where InitialLEDMode uses get. The report shape
            // is otherwise the same.
            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.LEDMode, LEDSubCommand.Empty, LEDSubCommand.Empty);

            byte[] datas = new byte[dataReportCount];
            LEDModeReport report;
            if (rgbMode < 0)
            {
                for (int index = 0; index < dataReportCount; index++)
                {
                    // Payload slot index corresponds to bit 1 << index, so slot 0 is bit 0x01 and
                    // slot 5 is bit 0x20. For example, a zone value of 0x05 fills slots 0 and 2
                    // and leaves the other slots at 0.
                    LEDZone index_zone = (LEDZone)(1 << index);

                    if ((zone & index_zone) == index_zone)
                        datas[index] = (byte)mode;
                }

                report = new LEDModeReport(usbCommand, zone, datas);
            }
            else
            {
                // ARGB
                LEDZone argbZones = LEDZone.All_ARGB;
                // The ARGB loop runs before the RGB loop. If the two masks shared a bit, that slot
                // would end up holding rgbMode.
                for (int index = 0; index < dataReportCount; index++)
                {
                    LEDZone index_zone = (LEDZone)(1 << index);

                    if ((argbZones & index_zone) == index_zone)
                        datas[index] = (byte)mode;
                }

                // RGB
                LEDZone rgbZones = LEDZone.All_RGB;
                for (int index = 0; index < dataReportCount; index++)
                {
                    LEDZone index_zone = (LEDZone)(1 << index);

                    if ((rgbZones & index_zone) == index_zone)
                        datas[index] = (byte)rgbMode;
                }

                report = new LEDModeReport(usbCommand, zone, datas);
            }

            report.CalculateCheckSum();

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                isSuccess = (report.Command.ResponseCommand == ResponseCommand.Success);

                if (isSuccess)
                {
                    if (rgbMode < 0)
                    {
                        // Only the bits present in zone are recorded, matching the slots that were
                        // filled.
                        updateZonesLEDMode(zone, mode);
                    }
                    else
                    {
                        // Both masks are recorded whatever zone was passed, mirroring the payload
                        // that was sent.
                        updateZonesLEDMode(LEDZone.All_ARGB, mode);
                        updateZonesLEDMode(LEDZone.All_RGB, (LEDMode)rgbMode);
                    }
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Walks the first LEDZones.Count bit positions and stores mode under each single-bit key
        /// present in zone, adding any key not yet cached. Every update* helper below follows this
        /// same pattern for its own cache.
        /// </summary>
        private void updateZonesLEDMode(LEDZone zone, LEDMode mode)
        {
            for (int i = 0; i < LEDZones.Count; i++)
            {
                // Keys stored here are the single-bit values 1 << i, while Initial* methods use
                // LEDZones entries as keys. A Get* lookup matches whichever key value was stored
                // last.
                LEDZone index_zone = (LEDZone)(1 << i);
                if ((zone & index_zone) == index_zone)
                {
                    if (_zonesLEDMode.ContainsKey(index_zone))
                    {
                        _zonesLEDMode[index_zone] = mode;
                    }
                    else
                    {
                        _zonesLEDMode.Add(index_zone, mode);
                    }
                }
            }
        }

        /// <summary>
        /// Sends zone as a single data byte; the cast keeps only the low eight bits of zone. No
        /// cache is touched, and the result depends only on the transfer and the reply code.
        /// </summary>
        public bool SetLEDSync(LEDZone zone)
        {
            if (!IsInitialized)
                return false;

            GeneralUsbCommand usbCommand = new GeneralUsbCommand(GeneralMainCommand.Sync, GeneralSubCommand.Empty, GeneralSubCommand.Empty);

            Data1Report report = new Data1Report(usbCommand, (byte)zone);

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                isSuccess = (report.Command.ResponseCommand == ResponseCommand.Success);
            }

            return isSuccess;
        }

        /// <summary>
        /// Same request shape as InitialLEDNumber but with the init sub-command, and the result is
        /// stored in _zonesDefaultLEDNumber. LEDModeReport is used as the container for any
        /// one-byte-per-zone payload.
        /// </summary>
        public void InitialDefaultLEDNumber()
        {
            if (!IsInitialized)
                return;

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.LEDNumber, LEDSubCommand.init, LEDSubCommand.Empty);

            byte[] datas = new byte[dataReportCount];
            LEDModeReport report = new LEDModeReport(usbCommand, LEDZone.Empty, datas);
            report.CalculateCheckSum();

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                if (report.Command.ResponseCommand == ResponseCommand.Success)
                {
                    _zonesDefaultLEDNumber.Clear();

                    byte[] d = report.Datas;
                    for (int index = 0; index < d.Length; index++)
                    {
                        _zonesDefaultLEDNumber.Add(LEDZones[index], d[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the default numbers on first use. number stays 1 when the device is not
        /// initialized, the read fails, or the zone key is missing.
        /// </summary>
        public bool GetDefaultLEDNumber(LEDZone zone, out byte number)
        {
            number = 1;

            if (!IsInitialized)
                return false;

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
        /// Reads the current LED number for each zone with the get sub-command and maps reply byte
        /// i to LEDZones[i]. The cache is rebuilt only on a Success reply.
        /// </summary>
        public void InitialLEDNumber()
        {
            if (!IsInitialized)
                return;

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.LEDNumber, LEDSubCommand.get, LEDSubCommand.Empty);

            byte[] datas = new byte[dataReportCount];
            LEDModeReport report = new LEDModeReport(usbCommand, LEDZone.Empty, datas);
            report.CalculateCheckSum();

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                if (report.Command.ResponseCommand == ResponseCommand.Success)
                {
                    _zonesLEDNumber.Clear();

                    byte[] d = report.Datas;
                    for (int index = 0; index < d.Length; index++)
                    {
                        _zonesLEDNumber.Add(LEDZones[index], d[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors GetDefaultLEDNumber but for the current number. number defaults to 1 on any
        /// failure.
        /// </summary>
        public bool GetLEDNumber(LEDZone zone, out byte number)
        {
            number = 1;

            if (!IsInitialized)
                return false;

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
        /// Writes number into each slot whose bit is in zone and sends zone in the report header.
        /// The cache is patched only on a Success reply.
        /// </summary>
        public bool SetLEDNumber(LEDZone zone, byte number)
        {
            if (!IsInitialized)
                return false;

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.LEDNumber, LEDSubCommand.Empty, LEDSubCommand.Empty);

            byte[] datas = new byte[dataReportCount];
            // Every bit position is filled from zone in this loop.
            for (int index = 0; index < dataReportCount; index++)
            {
                LEDZone index_zone = (LEDZone)(1 << index);

                // Slots whose bit is absent from zone keep the array default of 0.
                if ((zone & index_zone) == index_zone)
                    datas[index] = number;
            }

            LEDModeReport report = new LEDModeReport(usbCommand, zone, datas);
            report.CalculateCheckSum();

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                isSuccess = (report.Command.ResponseCommand == ResponseCommand.Success);

                if (isSuccess)
                {
                    updateZonesLEDNumber(zone, number);
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Same walk as updateZonesLEDMode, storing number under each single-bit key present in
        /// zone.
        /// </summary>
        private void updateZonesLEDNumber(LEDZone zone, byte number)
        {
            for (int i = 0; i < LEDZones.Count; i++)
            {
                LEDZone index_zone = (LEDZone)(1 << i);
                if ((zone & index_zone) == index_zone)
                {
                    if (_zonesLEDNumber.ContainsKey(index_zone))
                    {
                        _zonesLEDNumber[index_zone] = number;
                    }
                    else
                    {
                        _zonesLEDNumber.Add(index_zone, number);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a cycle time onto the 0–100 scale in two linear pieces: def maps to 50, min to 100
        /// and max to 0, so a longer cycle reads as a lower speed. With min 1000, def 5000 and max
        /// 20000, cycle 3000 gives (3000-10000+1000)*50/(1000-5000) = 75, and cycle 12500 gives
        /// (20000-12500)*50/15000 = 25.
        /// </summary>
        private int getSpeed(int cycle, int min, int max, int def)
        {
            int speed = 0;

            // The arithmetic is integer: the quotient truncates toward zero before the float cast.
            // min must differ from def for cycles below def, and max must differ from def for
            // cycles above it, or the integer division throws DivideByZeroException.
            if (cycle == def)
                speed = 50;
            else if (cycle < def)  // (value < 50)
                speed = (int)((float)((cycle - (2 * def) + min) * 50 / (min - def)));
            else  // (value > 50)
                speed = (int)((float)((max - cycle) * 50 / (max - def)));

            // Clamping handles cycles outside min to max. For example, 25000 under the limits
            // above gives -250000/15000 = -16, which becomes 0.
            speed = (speed < 0) ? 0 : speed;
            speed = (speed > 100) ? 100 : speed;

            return speed;
        }

        /// <summary>
        /// Inverse of getSpeed using float arithmetic: speed 50 gives def, 0 gives max and 100
        /// gives min. With limits 1000/5000/20000, speed 25 gives 20000 - 15000*25/50 = 12500, and
        /// speed 75 gives (1000-5000)*75/50 + 10000 - 1000 = 3000. Nothing clamps speed, so values
        /// outside 0–100 produce cycles outside min to max, which callers then cast to ushort.
        /// </summary>
        private int getCycleTime(int speed, int min, int max, int def)
        {
            int cycle = 0;

            if (speed == 50)
                cycle = def;
            else if (speed < 50)  // (value < 50)
                cycle = (int)((float)max - ((((float)max - (float)def) * (float)speed) / 50));
            else  // (value > 50)
                cycle = (int)((((float)min - (float)def) * (float)speed / 50) + (2 * def) - min);

            // The int cast truncates, so a round trip can shift by one. For example, with Wave
            // limits 10/40/500, speed 99 gives cycle 10.6, stored as 10, which getSpeed reads back
            // as 100.
            return cycle;
        }

        ////////////////////////////////////////////////////////////////
        /// Static ON           
        public void InitialStaticOn()
        {
            // Reads an ARGB value for each zone in LEDZones order with the get sub-command. The
            // cache is rebuilt only after a Success reply.
            if (!IsInitialized)
                return;

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.StaticOn, LEDSubCommand.get, LEDSubCommand.Empty);

            ARGB[] datas = new ARGB[dataReportCount];
            StaticOnReport report = new StaticOnReport(usbCommand, LEDZone.Empty, datas);
            report.CalculateCheckSum();

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                if (report.Command.ResponseCommand == ResponseCommand.Success)
                {
                    _zonesStaticOn.Clear();

                    ARGB[] d = report.Datas;
                    for (int index = 0; index < d.Length; index++)
                    {
                        _zonesStaticOn.Add(LEDZones[index], d[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike GetLEDMode, returns false as soon as the lazy load leaves the cache empty. The
        /// brightness byte is returned separately, and the color is rebuilt from red, green and
        /// blue through Color.FromRgb, so its alpha is always 255.
        /// </summary>
        public bool GetStaticOn(LEDZone zone, out byte brightness, out Color color)
        {
            brightness = 0;
            color = Colors.Black;

            if (!IsInitialized)
                return false;

            if (_zonesStaticOn.Count == 0)
            {
                InitialStaticOn();
                if (_zonesStaticOn.Count == 0)
                    return false;
            }

            if (_zonesStaticOn.ContainsKey(zone))
            {
                ARGB argb = _zonesStaticOn[zone];

                brightness = argb.Brightness;
                color = Color.FromRgb(argb.Red, argb.Green, argb.Blue);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The brightness byte sent is color.A, so the caller's alpha channel carries brightness. A
        /// color built with Color.FromRgb therefore sends 255.
        /// </summary>
        public bool SetStaticOn(LEDZone zone, Color color)
        {
            if (!IsInitialized)
                return false;

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.StaticOn, LEDSubCommand.Empty, LEDSubCommand.Empty);

            ARGB[] datas = new ARGB[dataReportCount];
            ARGB argb = new ARGB(color.A, color.R, color.G, color.B);
            for (int index = 0; index < dataReportCount; index++)
            {
                LEDZone index_zone = (LEDZone)(1 << index);

                if ((zone & index_zone) == index_zone)
                {
                    // The same ARGB value goes into every selected slot; unselected slots keep a
                    // default ARGB.
                    datas[index] = argb;
                }
            }

            StaticOnReport report = new StaticOnReport(usbCommand, zone, datas);
            report.CalculateCheckSum();

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                isSuccess = (report.Command.ResponseCommand == ResponseCommand.Success);

                if (isSuccess)
                {
                    updateZonesStaticOn(zone, argb);
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Same walk as updateZonesLEDMode, storing the ARGB value under each single-bit key in
        /// zone.
        /// </summary>
        private void updateZonesStaticOn(LEDZone zone, ARGB color)
        {
            for (int i = 0; i < LEDZones.Count; i++)
            {
                LEDZone index_zone = (LEDZone)(1 << i);
                if ((zone & index_zone) == index_zone)
                {
                    if (_zonesStaticOn.ContainsKey(index_zone))
                    {
                        _zonesStaticOn[index_zone] = color;
                    }
                    else
                    {
                        _zonesStaticOn.Add(index_zone, color);
                    }
                }
            }
        }

        ////////////////////////////////////////////////////////////////
        /// BREATHING
        public void InitialBreathing()
        {
            // Reads a Color2Speed value for each zone in LEDZones order. On a Success reply the
            // cache is cleared and refilled; otherwise it is left unchanged.
            if (!IsInitialized)
                return;

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.Breathing, LEDSubCommand.get, LEDSubCommand.Empty);
            Color2Speed[] datas = new Color2Speed[dataReportCount];

            BreathingReport report = new BreathingReport(usbCommand, LEDZone.Empty, datas);
            report.CalculateCheckSum();

            if (_hidDevice.SetAndGetFeature(ref report, 5))
            {
                if (report.Command.ResponseCommand == ResponseCommand.Success)
                {
                    _zoneBreathing.Clear();

                    Color2Speed[] d = report.Datas;
                    for (int index = 0; index < d.Length; index++)
                    {
                        _zoneBreathing.Add(LEDZones[index], d[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns brightness, both colors and speed for one zone, loading the cache on first use.
        /// All outputs stay 0 or black when the method returns false.
        /// </summary>
        public bool GetBreathing(LEDZone zone, out byte brightness, out Color color1, out Color color2, out int speed)
        {
            brightness = 0;
            color1 = color2 = Colors.Black;
            speed = 0;

            if (!IsInitialized)
                return false;

            if (_zoneBreathing.Count == 0)
            {
                InitialBreathing();
                if (_zoneBreathing.Count == 0)
                    return false;
            }

            if (_zoneBreathing.ContainsKey(zone))
            {
                Color2Speed breathing = _zoneBreathing[zone];
                brightness = breathing.Brightness;

                RGB rgb = breathing.Color1;
                color1 = Color.FromRgb(rgb.Red, rgb.Green, rgb.Blue);

                rgb = breathing.Color2;
                color2 = Color.FromRgb(rgb.Red, rgb.Green, rgb.Blue);

                // The cycle is a 16-bit little-endian value split into SpeedL and SpeedH. For
                // example, SpeedL 0x88 with SpeedH 0x13 gives 136 + 19*256 = 5000, which getSpeed
                // maps to 50 under the default Breathing limits.
                int cycle = breathing.SpeedL + (breathing.SpeedH * 256);
                speed = getSpeed(cycle, BreathingMin, BreathingMax, BreathingDef);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts speed to a cycle with the current Breathing limits, casts it to ushort, and
        /// copies one Color2Speed value into each slot whose bit is in zone. The alpha channels of
        /// color1 and color2 are dropped, since each RGB is built from red, green and blue only.
        /// </summary>
        public bool SetBreathing(LEDZone zone, byte brightness, Color color1, Color color2, int speed)
        {
            if (!IsInitialized)
                return false;

            // Cycle
            int cycle = getCycleTime(speed, BreathingMin, BreathingMax, BreathingDef);

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.Breathing, LEDSubCommand.Empty, LEDSubCommand.Empty);

            Color2Speed[] datas = new Color2Speed[dataReportCount];
            Color2Speed breathing = new Color2Speed(brightness, new RGB(color1.R, color1.G, color1.B), new RGB(color2.R, color2.G, color2.B), (ushort)cycle);

            for (int index = 0; index < dataReportCount; index++)
            {
                LEDZone index_zone = (LEDZone)(1 << index);

                if ((zone & index_zone) == index_zone)
                {
                    datas[index] = breathing;
                }
            }

            BreathingReport report = new BreathingReport(usbCommand, zone, datas);
            report.CalculateCheckSum();

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                isSuccess = (report.Command.ResponseCommand == ResponseCommand.Success);

                if (isSuccess)
                {
                    updateZonesBreathing(zone, breathing);
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Same walk as updateZonesLEDMode, storing the Breathing payload under each single-bit key
        /// in zone.
        /// </summary>
        private void updateZonesBreathing(LEDZone zone, Color2Speed mode)
        {
            for (int i = 0; i < LEDZones.Count; i++)
            {
                LEDZone index_zone = (LEDZone)(1 << i);
                if ((zone & index_zone) == index_zone)
                {
                    if (_zoneBreathing.ContainsKey(index_zone))
                    {
                        _zoneBreathing[index_zone] = mode;
                    }
                    else
                    {
                        _zoneBreathing.Add(index_zone, mode);
                    }
                }
            }
        }

        ////////////////////////////////////////////////////////////////
        /// Rainbow
        public void InitialRainbow()
        {
            // Reads an ASpeed value (brightness plus cycle) for each zone in LEDZones order,
            // rebuilding the cache only on a Success reply.
            if (!IsInitialized)
                return;

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.Rainbow, LEDSubCommand.get, LEDSubCommand.Empty);
            ASpeed[] datas = new ASpeed[dataReportCount];

            ASpeedReport report = new ASpeedReport(usbCommand, LEDZone.Empty, datas);
            report.CalculateCheckSum();

            if (_hidDevice.SetAndGetFeature(ref report, 5))
            {
                if (report.Command.ResponseCommand == ResponseCommand.Success)
                {
                    _zoneRainbow.Clear();

                    ASpeed[] d = report.Datas;
                    for (int index = 0; index < d.Length; index++)
                    {
                        _zoneRainbow.Add(LEDZones[index], d[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Loads on first use, then converts the stored low and high cycle bytes to speed with the
        /// current Rainbow limits.
        /// </summary>
        public bool GetRainbow(LEDZone zone, out byte brightness, out int speed)
        {
            brightness = 0;
            speed = 0;

            if (!IsInitialized)
                return false;

            if (_zoneRainbow.Count == 0)
            {
                InitialRainbow();
                if (_zoneRainbow.Count == 0)
                    return false;
            }

            if (_zoneRainbow.ContainsKey(zone))
            {
                ASpeed rainbow = _zoneRainbow[zone];

                brightness = rainbow.Brightness;

                int cycle = rainbow.SpeedL + (rainbow.SpeedH * 256);
                speed = getSpeed(cycle, RainbowMin, RainbowMax, RainbowDef);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one ASpeed from brightness and the cycle for speed, puts it in each selected
        /// slot, and records it for those zones after a Success reply. The local named argb holds
        /// only brightness and cycle.
        /// </summary>
        public bool SetRainbow(LEDZone zone, byte brightness, int speed)
        {
            if (!IsInitialized)
                return false;

            // Cycle
            int cycle = getCycleTime(speed, RainbowMin, RainbowMax, RainbowDef);

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.Rainbow, LEDSubCommand.Empty, LEDSubCommand.Empty);

            ASpeed[] datas = new ASpeed[dataReportCount];
            ASpeed argb = new ASpeed(brightness, (ushort)cycle);

            for (int index = 0; index < dataReportCount; index++)
            {
                LEDZone index_zone = (LEDZone)(1 << index);

                if ((zone & index_zone) == index_zone)
                {
                    datas[index] = argb;
                }
            }

            ASpeedReport report = new ASpeedReport(usbCommand, zone, datas);
            report.CalculateCheckSum();

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                isSuccess = (report.Command.ResponseCommand == ResponseCommand.Success);

                if (isSuccess)
                {
                    updateZonesRainbow(zone, argb);
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Same walk as updateZonesLEDMode, storing the Rainbow payload under each single-bit key
        /// in zone.
        /// </summary>
        private void updateZonesRainbow(LEDZone zone, ASpeed mode)
        {
            for (int i = 0; i < LEDZones.Count; i++)
            {
                LEDZone index_zone = (LEDZone)(1 << i);
                if ((zone & index_zone) == index_zone)
                {
                    if (_zoneRainbow.ContainsKey(index_zone))
                    {
                        _zoneRainbow[index_zone] = mode;
                    }
                    else
                    {
                        _zoneRainbow.Add(index_zone, mode);
                    }
                }
            }
        }

        ////////////////////////////////////////////////////////////////
        /// Pulse
        public void InitialPulse()
        {
            // Reads a Color7Speed value for each zone in LEDZones order. The cache is rebuilt only
            // on a Success reply.
            if (!IsInitialized)
                return;

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.Pulse, LEDSubCommand.get, LEDSubCommand.Empty);
            Color7Speed[] datas = new Color7Speed[dataReportCount];

            // Each request slot gets a zeroed color array of ColorsCount entries, so no slot's
            // Colors is null when the report is built and checksummed.
            for (int index = 0; index < datas.Length; index++)
            {
                datas[index].Colors = new ARGB[ColorsCount];
            }

            ColorsReport report = new ColorsReport(usbCommand, LEDZone.Empty, datas);
            report.CalculateCheckSum();

            if (_hidDevice.SetAndGetFeature(ref report, 5))
            {
                if (report.Command.ResponseCommand == ResponseCommand.Success)
                {
                    _zonePulse.Clear();

                    Color7Speed[] d = report.Datas;
                    for (int index = 0; index < d.Length; index++)
                    {
                        _zonePulse.Add(LEDZones[index], d[index]);
                    }
                }
            }
        }

        /// <summary>
        /// colorNumber is returned as stored. The colors list holds every entry of the cached
        /// array, not just the first colorNumber entries. Brightness is taken from the first color
        /// only.
        /// </summary>
        public bool GetPulse(LEDZone zone, out byte colorNumber, out byte brightness, out List<Color> colors, out int speed)
        {
            colorNumber = (byte)ColorsCount;
            brightness = 0;
            colors = new List<Color>();
            speed = 0;

            if (!IsInitialized)
                return false;

            if (_zonePulse.Count == 0)
            {
                InitialPulse();
                if (_zonePulse.Count == 0)
                    return false;
            }

            if (_zonePulse.ContainsKey(zone))
            {
                Color7Speed pulse = _zonePulse[zone];
                colorNumber = pulse.ColorNumber;

                // Requires a non-empty Colors array; an empty one would make this index throw.
                ARGB argb = pulse.Colors[0];
                brightness = argb.Brightness;

                for (int index = 0; index < pulse.Colors.Length; index++)
                {
                    argb = pulse.Colors[index];

                    Color color = Color.FromRgb(argb.Red, argb.Green, argb.Blue);
                    colors.Add(color);
                }

                int cycle = pulse.SpeedL + (pulse.SpeedH * 256);
                speed = getSpeed(cycle, PulseMin, PulseMax, PulseDef);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads exactly ColorsCount entries from colors, so the list needs at least 7 items or its
        /// indexer throws ArgumentOutOfRangeException; extra items are ignored. All colors take the
        /// single brightness argument, and the cycle comes from the current Pulse limits.
        /// </summary>
        public bool SetPulse(LEDZone zone, byte colorNumber, byte brightness, List<Color> colors, int speed)
        {
            if (!IsInitialized)
                return false;

            // Cycle
            int cycle = getCycleTime(speed, PulseMin, PulseMax, PulseDef);

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.Pulse, LEDSubCommand.Empty, LEDSubCommand.Empty);

            Color7Speed[] datas = new Color7Speed[dataReportCount];
            // Unselected slots still carry a zeroed color array of ColorsCount entries, like the
            // request built in InitialPulse.
            for (int index = 0; index < datas.Length; index++)
            {
                datas[index].Colors = new ARGB[ColorsCount];
            }

            ARGB[] argbs = new ARGB[ColorsCount];
            for (int index = 0; index < ColorsCount; index++)
            {
                Color color = colors[index];
                // Every color gets the same brightness, which is why GetPulse can read brightness
                // back from the first color alone.
                argbs[index].Brightness = brightness;
                argbs[index].Red = color.R;
                argbs[index].Green = color.G;
                argbs[index].Blue = color.B;
            }

            Color7Speed pulse = new Color7Speed(colorNumber, argbs, (ushort)cycle);

            for (int index = 0; index < dataReportCount; index++)
            {
                LEDZone index_zone = (LEDZone)(1 << index);

                if ((zone & index_zone) == index_zone)
                {
                    datas[index] = pulse;
                }
            }

            ColorsReport report = new ColorsReport(usbCommand, zone, datas);
            report.CalculateCheckSum();

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                isSuccess = (report.Command.ResponseCommand == ResponseCommand.Success);

                if (isSuccess)
                {
                    updateZonesPulse(zone, pulse);
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Same walk as updateZonesLEDMode, storing the Pulse payload under each single-bit key in
        /// zone.
        /// </summary>
        private void updateZonesPulse(LEDZone zone, Color7Speed mode)
        {
            for (int i = 0; i < LEDZones.Count; i++)
            {
                LEDZone index_zone = (LEDZone)(1 << i);
                if ((zone & index_zone) == index_zone)
                {
                    if (_zonePulse.ContainsKey(index_zone))
                    {
                        _zonePulse[index_zone] = mode;
                    }
                    else
                    {
                        _zonePulse.Add(index_zone, mode);
                    }
                }
            }
        }

        ////////////////////////////////////////////////////////////////
        /// Rainbow wave
        public void InitialRainbowWave()
        {
            // Reads an ASpeed value for each zone in LEDZones order, rebuilding the cache only on
            // a Success reply.
            if (!IsInitialized)
                return;

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.RainbowWave, LEDSubCommand.get, LEDSubCommand.Empty);
            ASpeed[] datas = new ASpeed[dataReportCount];

            ASpeedReport report = new ASpeedReport(usbCommand, LEDZone.Empty, datas);
            report.CalculateCheckSum();

            if (_hidDevice.SetAndGetFeature(ref report, 5))
            {
                if (report.Command.ResponseCommand == ResponseCommand.Success)
                {
                    _zoneRainbowWave.Clear();

                    ASpeed[] d = report.Datas;
                    for (int index = 0; index < d.Length; index++)
                    {
                        _zoneRainbowWave.Add(LEDZones[index], d[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Loads on first use, then converts the stored cycle to speed. The minimum used depends on
        /// whether the requested zone has a 0x0C bit.
        /// </summary>
        public bool GetRainbowWave(LEDZone zone, out byte brightness, out int speed)
        {
            brightness = 0;
            speed = 0;

            if (!IsInitialized)
                return false;

            if (_zoneRainbowWave.Count == 0)
            {
                InitialRainbowWave();
                if (_zoneRainbowWave.Count == 0)
                    return false;
            }

            if (_zoneRainbowWave.ContainsKey(zone))
            {
                ASpeed rainbowWave = _zoneRainbowWave[zone];

                brightness = rainbowWave.Brightness;

                int cycle = rainbowWave.SpeedL + (rainbowWave.SpeedH * 256);

                // Any bit of 0x0C in the requested zone selects RainbowWaveMinOnboard as the
                // minimum. For example, under the default limits cycle 1008 reads as 84 with
                // minimum 112, but as 100 with RainbowWaveMin 1008.
                int min = ((((byte)zone & 0x0C) > 0) ? RainbowWaveMinOnboard : RainbowWaveMin);
                speed = getSpeed(cycle, min, RainbowWaveMax, RainbowWaveDef);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Computes two payloads from the same speed: argb using RainbowWaveMin, and argb_onboard
        /// using RainbowWaveMinOnboard, the latter only when zone has a 0x0C bit. Under the default
        /// limits, speed 100 gives cycle 1008 for the first and 112 for the second. Each slot
        /// receives the payload that matches its own bit.
        /// </summary>
        public bool SetRainbowWave(LEDZone zone, byte brightness, int speed)
        {
            if (!IsInitialized)
                return false;

            // Cycle
            int cycle = getCycleTime(speed, RainbowWaveMin, RainbowWaveMax, RainbowWaveDef);

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.RainbowWave, LEDSubCommand.Empty, LEDSubCommand.Empty);

            ASpeed[] datas = new ASpeed[dataReportCount];
            ASpeed argb = new ASpeed(brightness, (ushort)cycle);

            // Stays a default ASpeed when zone has no 0x0C bit. In that case it goes into no slot,
            // and the second cache update below receives an empty mask and changes nothing.
            ASpeed argb_onboard = new ASpeed();

            if (((byte)zone & 0x0C) > 0)
            {
                int cycle_onboard = getCycleTime(speed, RainbowWaveMinOnboard, RainbowWaveMax, RainbowWaveDef);
                argb_onboard = new ASpeed(brightness, (ushort)cycle_onboard);
            }

            for (int index = 0; index < dataReportCount; index++)
            {
                LEDZone index_zone = (LEDZone)(1 << index);

                if ((zone & index_zone) == index_zone)
                {
                    // The choice is made per slot, so a mask mixing 0x0C bits with other bits
                    // sends both payloads in one report.
                    datas[index] = ((((byte)index_zone & 0x0C) > 0) ? argb_onboard : argb);
                }
            }

            ASpeedReport report = new ASpeedReport(usbCommand, zone, datas);
            report.CalculateCheckSum();

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                isSuccess = (report.Command.ResponseCommand == ResponseCommand.Success);

                if (isSuccess)
                {
                    // The cache is patched with the same payload each requested zone received.
                    updateZonesRainbowWave(zone & ~(LEDZone)0x0C, argb);
                    updateZonesRainbowWave(zone & (LEDZone)0x0C, argb_onboard);
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Same walk as updateZonesLEDMode, storing the RainbowWave payload under each single-bit
        /// key in zone.
        /// </summary>
        private void updateZonesRainbowWave(LEDZone zone, ASpeed mode)
        {
            for (int i = 0; i < LEDZones.Count; i++)
            {
                LEDZone index_zone = (LEDZone)(1 << i);
                if ((zone & index_zone) == index_zone)
                {
                    if (_zoneRainbowWave.ContainsKey(index_zone))
                    {
                        _zoneRainbowWave[index_zone] = mode;
                    }
                    else
                    {
                        _zoneRainbowWave.Add(index_zone, mode);
                    }
                }
            }
        }

        ////////////////////////////////////////////////////////////////
        /// Wave
        public void InitialWave()
        {
            // Reads an ArgbSpeed value (one ARGB color plus cycle) for each zone in LEDZones
            // order, rebuilding the cache only on a Success reply.
            if (!IsInitialized)
                return;

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.Wave, LEDSubCommand.get, LEDSubCommand.Empty);
            ArgbSpeed[] datas = new ArgbSpeed[dataReportCount];

            ArgbSpeedReport report = new ArgbSpeedReport(usbCommand, LEDZone.Empty, datas);
            report.CalculateCheckSum();

            if (_hidDevice.SetAndGetFeature(ref report, 5))
            {
                if (report.Command.ResponseCommand == ResponseCommand.Success)
                {
                    _zoneWave.Clear();

                    ArgbSpeed[] d = report.Datas;
                    for (int index = 0; index < d.Length; index++)
                    {
                        _zoneWave.Add(LEDZones[index], d[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Splits the cached ARGB into its brightness byte and an opaque Color, and converts the
        /// cycle with the Wave limits.
        /// </summary>
        public bool GetWave(LEDZone zone, out byte brightness, out Color color, out int speed)
        {
            brightness = 0;
            color = Colors.Black;
            speed = 0;

            if (!IsInitialized)
                return false;

            if (_zoneWave.Count == 0)
            {
                InitialWave();
                if (_zoneWave.Count == 0)
                    return false;
            }

            if (_zoneWave.ContainsKey(zone))
            {
                ArgbSpeed wave = _zoneWave[zone];

                ARGB argb = wave.Color;
                brightness = argb.Brightness;
                color = Color.FromRgb(argb.Red, argb.Green, argb.Blue);

                int cycle = wave.SpeedL + (wave.SpeedH * 256);
                speed = getSpeed(cycle, WaveMin, WaveMax, WaveDef);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike SetStaticOn, brightness comes from the argument and color's alpha is ignored. One
        /// ArgbSpeed value is copied into each selected slot.
        /// </summary>
        public bool SetWave(LEDZone zone, byte brightness, Color color, int speed)
        {
            if (!IsInitialized)
                return false;

            // Cycle
            int cycle = getCycleTime(speed, WaveMin, WaveMax, WaveDef);

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.Wave, LEDSubCommand.Empty, LEDSubCommand.Empty);

            ArgbSpeed[] datas = new ArgbSpeed[dataReportCount];
            ArgbSpeed wave = new ArgbSpeed(new ARGB(brightness, color.R, color.G, color.B), (ushort)cycle);

            for (int index = 0; index < dataReportCount; index++)
            {
                LEDZone index_zone = (LEDZone)(1 << index);

                if ((zone & index_zone) == index_zone)
                {
                    datas[index] = wave;
                }
            }

            ArgbSpeedReport report = new ArgbSpeedReport(usbCommand, zone, datas);
            report.CalculateCheckSum();

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                isSuccess = (report.Command.ResponseCommand == ResponseCommand.Success);

                if (isSuccess)
                {
                    updateZonesWave(zone, wave);
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Same walk as updateZonesLEDMode, storing the Wave payload under each single-bit key in
        /// zone.
        /// </summary>
        private void updateZonesWave(LEDZone zone, ArgbSpeed mode)
        {
            for (int i = 0; i < LEDZones.Count; i++)
            {
                LEDZone index_zone = (LEDZone)(1 << i);
                if ((zone & index_zone) == index_zone)
                {
                    if (_zoneWave.ContainsKey(index_zone))
                    {
                        _zoneWave[index_zone] = mode;
                    }
                    else
                    {
                        _zoneWave.Add(index_zone, mode);
                    }
                }
            }
        }

        ////////////////////////////////////////////////////////////////
        /// Star
        public void InitialStar()
        {
            // Reads an ASpeed value for each zone in LEDZones order, rebuilding the cache only on
            // a Success reply.
            if (!IsInitialized)
                return;

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.Star, LEDSubCommand.get, LEDSubCommand.Empty);
            ASpeed[] datas = new ASpeed[dataReportCount];

            ASpeedReport report = new ASpeedReport(usbCommand, LEDZone.Empty, datas);
            report.CalculateCheckSum();

            if (_hidDevice.SetAndGetFeature(ref report, 5))
            {
                if (report.Command.ResponseCommand == ResponseCommand.Success)
                {
                    _zoneStar.Clear();

                    ASpeed[] d = report.Datas;
                    for (int index = 0; index < d.Length; index++)
                    {
                        _zoneStar.Add(LEDZones[index], d[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Loads on first use, then returns brightness and the speed converted with the Star
        /// limits.
        /// </summary>
        public bool GetStar(LEDZone zone, out byte brightness, out int speed)
        {
            brightness = 0;
            speed = 0;

            if (!IsInitialized)
                return false;

            if (_zoneStar.Count == 0)
            {
                InitialStar();
                if (_zoneStar.Count == 0)
                    return false;
            }

            if (_zoneStar.ContainsKey(zone))
            {
                ASpeed star = _zoneStar[zone];

                brightness = star.Brightness;

                int cycle = star.SpeedL + (star.SpeedH * 256);
                speed = getSpeed(cycle, StarMin, StarMax, StarDef);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one ASpeed from brightness and the Star cycle for speed, fills each selected
        /// slot, and records it after a Success reply.
        /// </summary>
        public bool SetStar(LEDZone zone, byte brightness, int speed)
        {
            if (!IsInitialized)
                return false;

            // Cycle
            int cycle = getCycleTime(speed, StarMin, StarMax, StarDef);

            int dataReportCount = LEDZones.Count;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.Star, LEDSubCommand.Empty, LEDSubCommand.Empty);

            ASpeed[] datas = new ASpeed[dataReportCount];
            ASpeed argb = new ASpeed(brightness, (ushort)cycle);

            for (int index = 0; index < dataReportCount; index++)
            {
                LEDZone index_zone = (LEDZone)(1 << index);

                if ((zone & index_zone) == index_zone)
                {
                    datas[index] = argb;
                }
            }

            ASpeedReport report = new ASpeedReport(usbCommand, zone, datas);
            report.CalculateCheckSum();

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                isSuccess = (report.Command.ResponseCommand == ResponseCommand.Success);

                if (isSuccess)
                {
                    updateZonesStar(zone, argb);
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Same walk as updateZonesLEDMode, storing the Star payload under each single-bit key in
        /// zone.
        /// </summary>
        private void updateZonesStar(LEDZone zone, ASpeed mode)
        {
            for (int i = 0; i < LEDZones.Count; i++)
            {
                LEDZone index_zone = (LEDZone)(1 << i);
                if ((zone & index_zone) == index_zone)
                {
                    if (_zoneStar.ContainsKey(index_zone))
                    {
                        _zoneStar[index_zone] = mode;
                    }
                    else
                    {
                        _zoneStar.Add(index_zone, mode);
                    }
                }
            }
        }

        ////////////////////////////////////////////////////////////////
        /// Color Stack
        public void InitialColorStack()
        {
            // Uses ArgbZonesCount (4) slots rather than LEDZones.Count, and maps reply slot i to
            // LEDZones[i]. As a result, only ARGB3, ARGB4, ARGB1 and ARGB2, the first four list
            // entries, receive ColorStack entries.
            if (!IsInitialized)
                return;

            int dataReportCount = ArgbZonesCount;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.ColorStack, LEDSubCommand.get, LEDSubCommand.Empty);

            ColorDirectionSpeed[] datas = new ColorDirectionSpeed[dataReportCount];
            // Each request slot gets a zeroed color array of ColorsCount entries before the report
            // is built.
            for (int index = 0; index < datas.Length; index++)
            {
                datas[index].Colors = new ARGB[ColorsCount];
            }

            ColorStackReport report = new ColorStackReport(usbCommand, LEDZone.Empty, datas);
            report.CalculateCheckSum();

            if (_hidDevice.SetAndGetFeature(ref report, 5))
            {
                if (report.Command.ResponseCommand == ResponseCommand.Success)
                {
                    _zoneColorStack.Clear();

                    ColorDirectionSpeed[] d = report.Datas;
                    for (int index = 0; index < d.Length; index++)
                    {
                        _zoneColorStack.Add(LEDZones[index], d[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Works like GetPulse with an added direction byte. The colors list holds every cached
        /// entry, and brightness comes from the first color only.
        /// </summary>
        public bool GetColorStack(LEDZone zone, out byte direction, out byte colorNumber, out byte brightness, out List<Color> colors, out int speed)
        {
            direction = 0;
            colorNumber = (byte)ColorsCount;
            brightness = 0;
            colors = new List<Color>();
            speed = 0;

            if (!IsInitialized)
                return false;

            if (_zoneColorStack.Count == 0)
            {
                InitialColorStack();
                if (_zoneColorStack.Count == 0)
                    return false;
            }

            if (_zoneColorStack.ContainsKey(zone))
            {
                ColorDirectionSpeed cdspeed = _zoneColorStack[zone];

                direction = cdspeed.Direction;
                colorNumber = cdspeed.ColorNumber;

                ARGB argb = cdspeed.Colors[0];
                brightness = argb.Brightness;

                for (int index = 0; index < cdspeed.Colors.Length; index++)
                {
                    argb = cdspeed.Colors[index];

                    Color color = Color.FromRgb(argb.Red, argb.Green, argb.Blue);
                    colors.Add(color);
                }

                int cycle = cdspeed.SpeedL + (cdspeed.SpeedH * 256);
                speed = getSpeed(cycle, ColorStackMin, ColorStackMax, ColorStackDef);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fills only four payload slots, so only bit positions 0 to 3 of zone are checked here.
        /// Bits above those reach the device only through the zone field of the report, while the
        /// cache update below walks all LEDZones.Count positions.
        /// </summary>
        public bool SetColorStack(LEDZone zone, byte direction, byte colorNumber, byte brightness, List<Color> colors, int speed)
        {
            if (!IsInitialized)
                return false;

            // Cycle
            int cycle = getCycleTime(speed, ColorStackMin, ColorStackMax, ColorStackDef);

            int dataReportCount = ArgbZonesCount;

            LEDUsbCommand usbCommand = new LEDUsbCommand(LEDMainCommand.ColorStack, LEDSubCommand.Empty, LEDSubCommand.Empty);

            ColorDirectionSpeed[] datas = new ColorDirectionSpeed[dataReportCount];
            for (int index = 0; index < datas.Length; index++)
            {
                datas[index].Colors = new ARGB[ColorsCount];
            }

            ARGB[] argbs = new ARGB[ColorsCount];
            for (int index = 0; index < ColorsCount; index++)
            {
                // The colors list needs at least ColorsCount (7) entries or this indexer throws;
                // every color takes the same brightness.
                Color color = colors[index];
                argbs[index].Brightness = brightness;
                argbs[index].Red = color.R;
                argbs[index].Green = color.G;
                argbs[index].Blue = color.B;
            }

            ColorDirectionSpeed cdspeed = new ColorDirectionSpeed(direction, colorNumber, argbs, (ushort)cycle);

            for (int index = 0; index < dataReportCount; index++)
            {
                LEDZone index_zone = (LEDZone)(1 << index);

                if ((zone & index_zone) == index_zone)
                {
                    datas[index] = cdspeed;
                }
            }

            ColorStackReport report = new ColorStackReport(usbCommand, zone, datas);
            report.CalculateCheckSum();

            bool isSuccess = _hidDevice.SetAndGetFeature(ref report, 5);

            if (isSuccess)
            {
                isSuccess = (report.Command.ResponseCommand == ResponseCommand.Success);

                if (isSuccess)
                {
                    updateZonesColorStack(zone, cdspeed);
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Same walk as updateZonesLEDMode, storing the ColorStack payload under each single-bit
        /// key in zone.
        /// </summary>
        private void updateZonesColorStack(LEDZone zone, ColorDirectionSpeed mode)
        {
            for (int i = 0; i < LEDZones.Count; i++)
            {
                LEDZone index_zone = (LEDZone)(1 << i);
                if ((zone & index_zone) == index_zone)
                {
                    if (_zoneColorStack.ContainsKey(index_zone))
                    {
                        _zoneColorStack[index_zone] = mode;
                    }
                    else
                    {
                        _zoneColorStack.Add(index_zone, mode);
                    }
                }
            }
        }
    }
}
