/*
 * Sets and reads per-zone LED effects on a HID device by exchanging feature reports, keeping one
 * cached report object for each effect and each part of an effect. The per-zone arrays in those
 * reports are indexed by bit position of the LedZone mask, bits 0 to 3. Each effect setter reads
 * the current report with CommandDirection 1, overwrites only the masked slots, and writes it back
 * with direction 2. It then switches those zones to the effect through SetLightEffectMode, which
 * does the same read-modify-write on the mode report. Getters do the same read and copy out the
 * slot of the lowest masked zone, while the SetDef methods request a report with direction 3 and
 * write the reply back with direction 2.
 */
namespace ZensaLix.Hardwares.X12
{
    /// <summary>
    /// All methods share the cached report fields below, so what a getter returns is whatever the
    /// latest read or default request on this instance left in them.
    /// </summary>
    public class Led
    {
        /// <summary>
        /// Every exchange goes through this device. Each public method returns false when
        /// IsInitialized is false, either through its own check or through the report reader it
        /// calls first.
        /// </summary>
        readonly IHidDevice _hidDevice;

        /// <summary>
        /// Holds the LedMode of each zone plus the Restart byte. SetLightEffectMode,
        /// GetLightEffectMode and the two default-mode requests all read into and write from this
        /// one object.
        /// </summary>
        private LedLightEffectModeFeatureReport _ledModeFeatureReport = new LedLightEffectModeFeatureReport();

        private StaticOnFeatureReport _staticOnFeatureReport = new StaticOnFeatureReport();

        private BreathingFeatureReport _breathingFeatureReport = new BreathingFeatureReport();
        /// <summary>
        /// An Ext report carries the per-zone start/stop and color modes of an effect, while its
        /// main report carries colors and timing. The two are read and written together, main
        /// report first.
        /// </summary>
        LightEffectExtFeatureReport _breathingExtFeatureReport = new LightEffectExtFeatureReport(LedLightEffectCommand.BreathingExt);
        private RainbowFeatureReport _rainbowFeatureReport = new RainbowFeatureReport();
        /// <summary>
        /// One report per zone, in slot order HeadLeft, HeadRight, Wheel, Logo as listed in
        /// getPulseReport. Entries are null until getPulseReport or SetDefPulse fills them with new
        /// objects, and SetPulse and GetPulse both call getPulseReport before touching them.
        /// </summary>
        PulseFeatureReport[] _pulseFeatureReports = new PulseFeatureReport[4];
        LightEffectExtFeatureReport _pulseExtFeatureReport = new LightEffectExtFeatureReport(LedLightEffectCommand.PulseExt);
        /// <summary>
        /// A further pulse report sent with the PulseLens command. This class sets only its
        /// Reserved byte, which SetPulse and GetPulse use to carry colorNumber.
        /// </summary>
        PulseFeatureReport _pulseLensFeatureReport = new PulseFeatureReport();
        /// <summary>
        /// Four per-zone trigger reports in the order listed in getTriggerReport. They stay null
        /// until getTriggerReport or SetDefTrigger fills them, and SetTrigger and GetTrigger both
        /// call getTriggerReport first.
        /// </summary>
        TriggerFeatureReport[] _triggerFeatureReports = new TriggerFeatureReport[4];
        LightEffectExtFeatureReport _triggerExtFeatureReport = new LightEffectExtFeatureReport(LedLightEffectCommand.TriggerExt);
        HeartbeatFeatureReport _heartbeatFeatureReport = new HeartbeatFeatureReport();
        LightEffectExtFeatureReport _heartbeatExtFeatureReport = new LightEffectExtFeatureReport(LedLightEffectCommand.HeartbeatExt);
        public Led(IHidDevice hidDevice)
        {
            _hidDevice = hidDevice;
        }

        /// <summary>
        /// Packs the start and stop choices into the single value stored per zone. An unknown start
        /// falls back to StartWithProfileAndNeverStop. An unknown stop keeps the chosen start but
        /// pairs it with never stopping. For example, (OnKeyPressed, OnKeyReleased) gives
        /// StartOnKeyPressedAndStopOnKeyReleased, and (OnKeyPressed, an unlisted stop) gives
        /// StartOnKeyPressedAndNverStop.
        /// </summary>
        private LedStartStopMode GetLedStartStopMode(LedStartMode start, LedStopMode stop)
        {
            LedStartStopMode mode;
            switch (start)
            {
                case LedStartMode.WithProfile:
                    switch (stop)
                    {
                        case LedStopMode.Never:
                            mode = LedStartStopMode.StartWithProfileAndNeverStop;
                            break;
                        case LedStopMode.OnKeyPressed:
                            mode = LedStartStopMode.StartWithProfileAndStopOnKeyPressed;
                            break;
                        case LedStopMode.OnKeyReleased:
                            mode = LedStartStopMode.StartWithProfileAndStopOnKeyReleased;
                            break;
                        default:
                            mode = LedStartStopMode.StartWithProfileAndNeverStop;
                            break;
                    }
                    break;

                case LedStartMode.OnKeyPressed:
                    switch (stop)
                    {
                        case LedStopMode.Never:
                            mode = LedStartStopMode.StartOnKeyPressedAndNverStop;
                            break;
                        case LedStopMode.OnKeyPressed:
                            mode = LedStartStopMode.StartOnKeyPressedAndStopOnKeyPressed;
                            break;
                        case LedStopMode.OnKeyReleased:
                            mode = LedStartStopMode.StartOnKeyPressedAndStopOnKeyReleased;
                            break;
                        default:
                            mode = LedStartStopMode.StartOnKeyPressedAndNverStop;
                            break;
                    }
                    break;

                default:
                    mode = LedStartStopMode.StartWithProfileAndNeverStop;
                    break;
            }

            return mode;
        }

        /// <summary>
        /// Unpacks the start half of the stored value. KeepBeforeSetting and any unlisted value
        /// read back as WithProfile. Combined with GetLedStopMode returning Never, a zone stored as
        /// KeepBeforeSetting that is read and then written back through a setter becomes
        /// StartWithProfileAndNeverStop.
        /// </summary>
        private LedStartMode GetLedStartMode(LedStartStopMode startStop)
        {
            switch (startStop)
            {
                case LedStartStopMode.KeepBeforeSetting:
                    return LedStartMode.WithProfile;
                case LedStartStopMode.StartWithProfileAndNeverStop:
                    return LedStartMode.WithProfile;
                case LedStartStopMode.StartWithProfileAndStopOnKeyPressed:
                    return LedStartMode.WithProfile;
                case LedStartStopMode.StartWithProfileAndStopOnKeyReleased:
                    return LedStartMode.WithProfile;
                case LedStartStopMode.StartOnKeyPressedAndNverStop:
                    return LedStartMode.OnKeyPressed;
                case LedStartStopMode.StartOnKeyPressedAndStopOnKeyPressed:
                    return LedStartMode.OnKeyPressed;
                case LedStartStopMode.StartOnKeyPressedAndStopOnKeyReleased:
                    return LedStartMode.OnKeyPressed;
                default:
                    return LedStartMode.WithProfile;
            }
        }

        /// <summary>
        /// Unpacks the stop half. The never-stop combinations and KeepBeforeSetting give Never; the
        /// other values give the key event named in them.
        /// </summary>
        private LedStopMode GetLedStopMode(LedStartStopMode startStop)
        {
            switch (startStop)
            {
                case LedStartStopMode.KeepBeforeSetting:
                    return LedStopMode.Never;
                case LedStartStopMode.StartWithProfileAndNeverStop:
                    return LedStopMode.Never;
                case LedStartStopMode.StartWithProfileAndStopOnKeyPressed:
                    return LedStopMode.OnKeyPressed;
                case LedStartStopMode.StartWithProfileAndStopOnKeyReleased:
                    return LedStopMode.OnKeyReleased;
                case LedStartStopMode.StartOnKeyPressedAndNverStop:
                    return LedStopMode.Never;
                case LedStartStopMode.StartOnKeyPressedAndStopOnKeyPressed:
                    return LedStopMode.OnKeyPressed;
                case LedStartStopMode.StartOnKeyPressedAndStopOnKeyReleased:
                    return LedStopMode.OnKeyReleased;
                default:
                    return LedStopMode.Never;
            }
        }

        /// <summary>
        /// Sends the mode command with direction 3 and leaves the device's reply in
        /// _ledModeFeatureReport. Nothing is written back, and the next getLightEffectModeReport
        /// overwrites the cache with a direction 1 read.
        /// </summary>
        public bool GetDefaultLightEffectMode()
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            _ledModeFeatureReport.CommandDirection = 3;
            _ledModeFeatureReport.LedCommand = LedLightEffectCommand.Mode;

            bRet = _hidDevice.SetAndGetFeature<LedLightEffectModeFeatureReport>(ref _ledModeFeatureReport, 5);

            return bRet;
        }

        /// <summary>
        /// Refreshes _ledModeFeatureReport from the device. Every mode change starts here, so zones
        /// outside the mask keep the modes they currently have.
        /// </summary>
        private bool getLightEffectModeReport()
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            _ledModeFeatureReport.CommandDirection = 1;
            _ledModeFeatureReport.LedCommand = LedLightEffectCommand.Mode;

            bRet = _hidDevice.SetAndGetFeature<LedLightEffectModeFeatureReport>(ref _ledModeFeatureReport, 5);

            return bRet;
        }

        /// <summary>
        /// Sets the LedMode of the masked zones and the Restart flag, keeping the other zones from
        /// the fresh read. With saveToHardware false, only the cache is updated and true is
        /// returned, which lets the effect setters stay cache-only from start to end.
        /// </summary>
        private bool SetLightEffectMode(LedZone zones, LedMode ledMode, bool restart, bool saveToHardware = true)
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            if (!getLightEffectModeReport())
                return bRet;

            // The read above leaves the device's reply in the cache, so command and direction are
            // set again before the write.
            _ledModeFeatureReport.LedCommand = LedLightEffectCommand.Mode;
            _ledModeFeatureReport.CommandDirection = 2;

            // Bit i of the mask selects slot i. A mask of 0b0101 updates slots 0 and 2 and leaves
            // slots 1 and 3 as read. Bits above bit 3 are never tested, so they have no effect.
            for (int i = 0; i < 4; i++)
            {
                LedZone tempZone = (LedZone)(byte)(1 << i);
                if ((zones & tempZone) == tempZone)
                {
                    _ledModeFeatureReport.LedModes[i] = ledMode;
                }
            }

            // The flag goes out as 1 or 0 and applies to the whole report, not per zone.
            _ledModeFeatureReport.Restart = (byte)(restart ? 1 : 0);

            // Set before the optional write so the cache-only path reports success.
            bRet = true;

            if (saveToHardware)
                bRet = _hidDevice.SetFeature<LedLightEffectModeFeatureReport>(_ledModeFeatureReport);

            return bRet;
        }

        /// <summary>
        /// Returns the mode of the lowest zone set in the mask. If none of bits 0 to 3 is set, it
        /// returns false and leaves ledMode unchanged, even when the read succeeded.
        /// </summary>
        public bool GetLightEffectMode(LedZone zone, ref LedMode ledMode)
        {
            bool bRet = false;

            if (!getLightEffectModeReport())
                return bRet;

            for (int i = 0; i < 4; i++)
            {
                LedZone tempZone = (LedZone)(byte)(1 << i);
                if ((zone & tempZone) == tempZone)
                {
                    ledMode = _ledModeFeatureReport.LedModes[i];
                    bRet = true;
                    break;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Same exchange as GetDefaultLightEffectMode: a direction 3 mode request whose reply stays
        /// in the cache and is not applied to the device.
        /// </summary>
        public bool GetLifgtEffectDefaultMode()
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            _ledModeFeatureReport.CommandDirection = 3;
            _ledModeFeatureReport.LedCommand = LedLightEffectCommand.Mode;

            bRet = _hidDevice.SetAndGetFeature<LedLightEffectModeFeatureReport>(ref _ledModeFeatureReport, 5);

            return bRet;
        }

        /// <summary>
        /// Only switches the masked zones' mode to Off, with restart false. Their StaticOn colors
        /// and start/stop values stay stored on the device.
        /// </summary>
        public bool SetStaticOff(LedZone zones)
        {
            return SetLightEffectMode(zones, LedMode.Off, false);
        }

        /// <summary>
        /// Reads the current StaticOn colors and start/stop values of all four zones into the
        /// cache, as the base for SetStaticOn and GetStaticOn.
        /// </summary>
        private bool getStaticOnReport()
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            _staticOnFeatureReport.CommandDirection = 1;
            _staticOnFeatureReport.LedCommand = LedLightEffectCommand.StaticOn;

            bRet = _hidDevice.SetAndGetFeature<StaticOnFeatureReport>(ref _staticOnFeatureReport, 5);

            return bRet;
        }

        /// <summary>
        /// Writes the color and start/stop value into the masked slots and sends the StaticOn
        /// report. Only if that succeeds does it switch those zones to StaticOn, so a failed
        /// parameter write leaves the mode unchanged. A mask with no bits 0 to 3 still returns true
        /// after sending the unchanged report and mode.
        /// </summary>
        public bool SetStaticOn(LedZone zones, ARGB zoneColor, LedStartMode start, LedStopMode stop, bool saveToHardware = true)
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            if (!getStaticOnReport())
                return bRet;

            _staticOnFeatureReport.CommandDirection = 2;
            _staticOnFeatureReport.LedCommand = LedLightEffectCommand.StaticOn;

            for (int i = 0; i < 4; i++)
            {
                LedZone tempZone = (LedZone)(byte)(1 << i);
                if ((zones & tempZone) == tempZone)
                {
                    _staticOnFeatureReport.ZoneColors[i] = zoneColor;
                    // The packed value depends only on start and stop, so every masked zone gets
                    // the same one.
                    _staticOnFeatureReport.StartStopModes[i] = GetLedStartStopMode(start, stop);
                }
            }

            bRet = true;

            if (saveToHardware)
                bRet = _hidDevice.SetFeature<StaticOnFeatureReport>(_staticOnFeatureReport);

            // Parameters are sent before the mode switch, so the zones enter StaticOn with the new
            // colors already stored.
            if (bRet)
                bRet = SetLightEffectMode(zones, LedMode.StaticOn, false, saveToHardware);

            return bRet;
        }

        /// <summary>
        /// Copies the lowest masked zone's color and unpacks its start/stop value. Returns false,
        /// with the refs untouched, when the read fails or no bit 0 to 3 is set.
        /// </summary>
        public bool GetStaticOn(LedZone zone, ref ARGB zoneColor, ref LedStartMode start, ref LedStopMode stop)
        {
            bool bRet = false;

            if (!getStaticOnReport())
                return bRet;

            for (int i = 0; i < 4; i++)
            {
                LedZone tempZone = (LedZone)(byte)(1 << i);
                if ((zone & tempZone) == tempZone)
                {
                    zoneColor = _staticOnFeatureReport.ZoneColors[i];
                    start = GetLedStartMode(_staticOnFeatureReport.StartStopModes[i]);
                    stop = GetLedStopMode(_staticOnFeatureReport.StartStopModes[i]);
                    bRet = true;
                    break;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Requests the StaticOn report with direction 3, then sends the reply back with direction
        /// 2 after a 5 ms pause. Only parameters are written; the zones' LedMode is not touched,
        /// and the cache now holds the returned values.
        /// </summary>
        public bool SetDefaultStaticOn()
        {
            bool bRet = false;
            if (!_hidDevice.IsInitialized)
                return bRet;

            _staticOnFeatureReport.CommandDirection = 3;
            _staticOnFeatureReport.LedCommand = LedLightEffectCommand.StaticOn;
            bRet = _hidDevice.SetAndGetFeature<StaticOnFeatureReport>(ref _staticOnFeatureReport, 10);

            if (bRet)
            {
                System.Threading.Thread.Sleep(5);

                _staticOnFeatureReport.CommandDirection = 2;
                _staticOnFeatureReport.LedCommand = LedLightEffectCommand.StaticOn;
                bRet = _hidDevice.SetFeature<StaticOnFeatureReport>(_staticOnFeatureReport);
            }
            return bRet;
        }

        /// <summary>
        /// Reads the main breathing report and, only if that succeeds, the Ext report. A false
        /// result can leave the main cache refreshed and the Ext cache from an earlier call.
        /// </summary>
        private bool getBreathingReport()
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            _breathingFeatureReport.CommandDirection = 1;
            _breathingFeatureReport.LedCommand = LedLightEffectCommand.Breathing;
            bRet = _hidDevice.SetAndGetFeature<BreathingFeatureReport>(ref _breathingFeatureReport, 5);
            if (bRet)
            {
                _breathingExtFeatureReport.CommandDirection = 1;
                _breathingExtFeatureReport.LedCommand = LedLightEffectCommand.BreathingExt;
                bRet = _hidDevice.SetAndGetFeature<LightEffectExtFeatureReport>(ref _breathingExtFeatureReport, 5);
            }
            return bRet;
        }

        /// <summary>
        /// zoneColor1 is ARGB and zoneColor2 plain RGB, and cycleTime is stored per zone unchanged.
        /// The order is main write, Ext write, then mode switch, each skipped after a failure, so a
        /// false return can mean colors were written but the mode was not changed.
        /// </summary>
        public bool SetBreathing(LedZone zones, ARGB zoneColor1, RGB zoneColor2, ushort cycleTime,
            LedStartMode start, LedStopMode stop, ColorMode colorMode, bool restart, bool saveToHardware = true)
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            if (!getBreathingReport())
                return bRet;

            _breathingFeatureReport.LedCommand = LedLightEffectCommand.Breathing;
            _breathingFeatureReport.CommandDirection = 2;

            for (int i = 0; i < 4; i++)
            {
                LedZone tempZone = (LedZone)(byte)(1 << i);
                if ((zones & tempZone) == tempZone)
                {
                    _breathingFeatureReport.ZoneColors1[i] = zoneColor1;
                    _breathingFeatureReport.ZoneColors2[i] = zoneColor2;
                    _breathingFeatureReport.ZoneTimes[i] = cycleTime;
                    // Start/stop and color mode live in the Ext report, so a change is complete on
                    // the device only after both reports are written.
                    _breathingExtFeatureReport.StartStopModes[i] = GetLedStartStopMode(start, stop);
                    _breathingExtFeatureReport.ColorModes[i] = colorMode;
                }
            }
            bRet = true;
            // With saveToHardware false neither report is sent, and bRet stays true so
            // SetLightEffectMode still updates the cached modes.
            if (saveToHardware)
            {
                bRet = _hidDevice.SetFeature<BreathingFeatureReport>(_breathingFeatureReport);
                if (bRet)
                {
                    _breathingExtFeatureReport.CommandDirection = 2;
                    _breathingExtFeatureReport.LedCommand = LedLightEffectCommand.BreathingExt;
                    bRet = _hidDevice.SetFeature<LightEffectExtFeatureReport>(_breathingExtFeatureReport);
                }
            }
            if (bRet)
                bRet = SetLightEffectMode(zones, LedMode.Breathing, restart, saveToHardware);

            return bRet;
        }

        /// <summary>
        /// Fills every ref from the lowest masked zone: colors and time from the main report,
        /// start, stop and color mode from the Ext report. No match or a failed read returns false
        /// and changes nothing.
        /// </summary>
        public bool GetBreathing(LedZone zone, ref ARGB zoneColor1, ref RGB zoneColor2, ref ushort cycleTime,
            ref LedStartMode start, ref LedStopMode stop, ref ColorMode colorMode)
        {
            bool bRet = false;
            if (!getBreathingReport())
                return bRet;

            for (int i = 0; i < 4; i++)
            {
                LedZone tempZone = (LedZone)(byte)(1 << i);
                if ((zone & tempZone) == tempZone)
                {
                    zoneColor1 = _breathingFeatureReport.ZoneColors1[i];
                    zoneColor2 = _breathingFeatureReport.ZoneColors2[i];
                    cycleTime = _breathingFeatureReport.ZoneTimes[i];
                    start = GetLedStartMode(_breathingExtFeatureReport.StartStopModes[i]);
                    stop = GetLedStopMode(_breathingExtFeatureReport.StartStopModes[i]);
                    colorMode = _breathingExtFeatureReport.ColorModes[i];
                    bRet = true;
                    break;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Requests both breathing reports with direction 3, then writes each back with direction 2
        /// after 5 ms pauses, each step gated on the one before. Zone modes are not changed.
        /// </summary>
        public bool SetDefaultBreathing()
        {
            bool bRet = false;
            if (!_hidDevice.IsInitialized)
                return bRet;

            _breathingFeatureReport.CommandDirection = 3;
            _breathingFeatureReport.LedCommand = LedLightEffectCommand.Breathing;
            bRet = _hidDevice.SetAndGetFeature<BreathingFeatureReport>(ref _breathingFeatureReport, 5);

            if (bRet)
            {
                _breathingExtFeatureReport.CommandDirection = 3;
                _breathingExtFeatureReport.LedCommand = LedLightEffectCommand.BreathingExt;
                bRet = _hidDevice.SetAndGetFeature<LightEffectExtFeatureReport>(ref _breathingExtFeatureReport, 5);
            }

            // Direction is set back to 2 whether or not the requests succeeded, so the cached
            // reports are marked for writing either way.
            _breathingFeatureReport.CommandDirection = 2;
            if (bRet)
            {
                System.Threading.Thread.Sleep(5);

                bRet = _hidDevice.SetFeature<BreathingFeatureReport>(_breathingFeatureReport);
            }

            _breathingExtFeatureReport.CommandDirection = 2;
            if (bRet)
            {
                System.Threading.Thread.Sleep(5);

                bRet = _hidDevice.SetFeature<LightEffectExtFeatureReport>(_breathingExtFeatureReport);
            }
            return bRet;
        }
        /// <summary>
        /// Rainbow has a single report that holds the cycle time, brightness and start/stop value
        /// of every zone, so no Ext read follows.
        /// </summary>
        private bool getRainbowReport()
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            _rainbowFeatureReport.CommandDirection = 1;
            _rainbowFeatureReport.LedCommand = LedLightEffectCommand.Rainbow;
            bRet = _hidDevice.SetAndGetFeature<RainbowFeatureReport>(ref _rainbowFeatureReport, 10);
            return bRet;
        }

        /// <summary>
        /// cycleTime and brightness go into the masked slots' ZoneParams entries, and start/stop
        /// goes into the same report. After a successful send, the zones are switched to Rainbow
        /// with the given restart flag.
        /// </summary>
        public bool SetRainbow(LedZone zones, ushort cycleTime, byte brightness, LedStartMode start,
            LedStopMode stop, bool restart, bool saveToHardware = true)
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            if (!getRainbowReport())
                return bRet;

            _rainbowFeatureReport.CommandDirection = 2;
            _rainbowFeatureReport.LedCommand = LedLightEffectCommand.Rainbow;

            for (int i = 0; i < 4; i++)
            {
                LedZone tempZone = (LedZone)(byte)(1 << i);
                if ((zones & tempZone) == tempZone)
                {
                    _rainbowFeatureReport.ZoneParams[i].CycleTime = cycleTime;
                    _rainbowFeatureReport.ZoneParams[i].Brightness = brightness;
                    _rainbowFeatureReport.StartStopModes[i] = GetLedStartStopMode(start, stop);
                }
            }

            bRet = true;
            if (saveToHardware)
                bRet = _hidDevice.SetFeature<RainbowFeatureReport>(_rainbowFeatureReport);

            if (bRet)
                bRet = SetLightEffectMode(zones, LedMode.Rainbow, restart, saveToHardware);

            return bRet;
        }

        /// <summary>
        /// Returns cycle time, brightness and unpacked start/stop of the lowest masked zone; no
        /// match or a failed read returns false.
        /// </summary>
        public bool GetRainbow(LedZone zone, ref ushort cycleTime, ref byte brightness,
            ref LedStartMode start, ref LedStopMode stop)
        {
            bool bRet = false;

            if (!getRainbowReport())
                return bRet;

            for (int i = 0; i < 4; i++)
            {
                LedZone tempZone = (LedZone)(byte)(1 << i);
                if ((zone & tempZone) == tempZone)
                {
                    cycleTime = _rainbowFeatureReport.ZoneParams[i].CycleTime;
                    brightness = _rainbowFeatureReport.ZoneParams[i].Brightness;
                    start = GetLedStartMode(_rainbowFeatureReport.StartStopModes[i]);
                    stop = GetLedStopMode(_rainbowFeatureReport.StartStopModes[i]);
                    bRet = true;
                    break;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Requests the rainbow report with direction 3 and writes the reply back with direction 2
        /// after a 5 ms pause; the zones' mode is left as it was.
        /// </summary>
        public bool SetDefRainbow()
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            _rainbowFeatureReport.CommandDirection = 3;
            _rainbowFeatureReport.LedCommand = LedLightEffectCommand.Rainbow;
            bRet = _hidDevice.SetAndGetFeature<RainbowFeatureReport>(ref _rainbowFeatureReport, 5);

            if (bRet)
            {
                _rainbowFeatureReport.CommandDirection = 2;
                System.Threading.Thread.Sleep(5);

                bRet = _hidDevice.SetFeature<RainbowFeatureReport>(_rainbowFeatureReport);
            }

            return bRet;
        }
        /// <summary>
        /// Reads the four zone reports in slot order, each into a new object, then the Ext and lens
        /// reports. A failure at zone i stops the chain, leaving zones above i from an earlier
        /// call, or null on a first call. The 10 ms pause after each successful zone read adds 40
        /// ms to a full pass.
        /// </summary>
        private bool getPulseReport()
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            // This order fixes which zone each array slot serves. It has to agree with
            // GetPulseLedCommandByZone for bit i, because SetPulse rebuilds the command from the
            // zone bit.
            LedLightEffectCommand[] pulseLedCommands =
            {
                LedLightEffectCommand.PulseHeadLeft, LedLightEffectCommand.PulseHeadRight,
                LedLightEffectCommand.PulseWheel, LedLightEffectCommand.PulseLogo
            };

            for(int i=0; i< _pulseFeatureReports.Length; i++)
            {
                _pulseFeatureReports[i] = new PulseFeatureReport();

                _pulseFeatureReports[i].CommandDirection = 1;
                _pulseFeatureReports[i].LedCommand = pulseLedCommands[i];
                bRet = _hidDevice.SetAndGetFeature<PulseFeatureReport>(ref _pulseFeatureReports[i], 10);
                if (!bRet)
                    break;
                System.Threading.Thread.Sleep(10);
            }

            if (bRet)
            {
                _pulseExtFeatureReport.CommandDirection = 1;
                _pulseExtFeatureReport.LedCommand = LedLightEffectCommand.PulseExt;

                bRet = _hidDevice.SetAndGetFeature<LightEffectExtFeatureReport>(ref _pulseExtFeatureReport, 5);
            }

            if (bRet)
            {
                _pulseLensFeatureReport.CommandDirection = 1;
                _pulseLensFeatureReport.LedCommand = LedLightEffectCommand.PulseLens;

                bRet = _hidDevice.SetAndGetFeature<PulseFeatureReport>(ref _pulseLensFeatureReport, 10);
            }

            return bRet;
        }

        /// <summary>
        /// Each masked zone's report is written as soon as it is filled, while start/stop and color
        /// mode collect in the shared Ext report that is written once after the loop. bRet is set
        /// only inside the loop, so a mask with none of bits 0 to 3 returns false without writing.
        /// colorNumber is kept in the lens report's byte, only its low 8 bits: 300 is stored as 44.
        /// </summary>
        public bool SetPulse(LedZone zones, ushort cycleTime, ARGB[] groupColors, LedStartMode start, LedStopMode stop,
            ColorMode colorMode, uint colorNumber, bool restart, bool saveToHardware = true)
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            if (!getPulseReport())
                return bRet;

            for (int k=0;k< _pulseFeatureReports.Length; k++)
            {
                LedZone tempZone = (LedZone)(byte)(1 << k);
                if ((zones & tempZone) == tempZone)
                {
                    _pulseFeatureReports[k].CommandDirection = 2;
                    // The command is set again from the zone bit, not taken from the read.
                    _pulseFeatureReports[k].LedCommand = GetPulseLedCommandByZone(tempZone);
                    _pulseFeatureReports[k].CycleTime = cycleTime;
                    // Cloned so the cached report does not share the caller's array. A null
                    // groupColors throws here as soon as any zone is selected.
                    _pulseFeatureReports[k].GroupColors = (ARGB[])groupColors.Clone();

                    _pulseExtFeatureReport.StartStopModes[k] = GetLedStartStopMode(start, stop);
                    _pulseExtFeatureReport.ColorModes[k] = colorMode;

                    if(saveToHardware)
                        bRet = _hidDevice.SetFeature<PulseFeatureReport>(_pulseFeatureReports[k]);
                    else
                        bRet = true;

                    // Stopping at the first failure leaves the earlier zones already written on
                    // the device, while the Ext, lens and mode writes are skipped.
                    if (!bRet)
                        break;
                }
            }

            if (bRet && saveToHardware)
            {
                _pulseExtFeatureReport.CommandDirection = 2;
                _pulseExtFeatureReport.LedCommand = LedLightEffectCommand.PulseExt;

                bRet = _hidDevice.SetFeature<LightEffectExtFeatureReport>(_pulseExtFeatureReport);
            }

            // Runs also when saveToHardware is false, so the cached lens byte is updated and bRet
            // stays true for the cache-only mode update.
            if (bRet)
            {
                _pulseLensFeatureReport.CommandDirection = 2;
                _pulseLensFeatureReport.LedCommand = LedLightEffectCommand.PulseLens;
                _pulseLensFeatureReport.Reserved = (byte)colorNumber;

                if (saveToHardware)
                    bRet = _hidDevice.SetFeature<PulseFeatureReport>(_pulseLensFeatureReport);
            }

            if (bRet)
                bRet = SetLightEffectMode(zones, LedMode.Pulse, restart, saveToHardware);

            return bRet;
        }

        /// <summary>
        /// Expects a single zone bit. A combined or unknown value falls back to PulseHeadLeft;
        /// SetPulse passes only single bits.
        /// </summary>
        private LedLightEffectCommand GetPulseLedCommandByZone(LedZone testZone)
        {
            switch (testZone)
            {
                case LedZone.HEAD_LEFT:
                    return LedLightEffectCommand.PulseHeadLeft;
                case LedZone.HEAD_RIGHT:
                    return LedLightEffectCommand.PulseHeadRight;
                case LedZone.WHEEL:
                    return LedLightEffectCommand.PulseWheel;
                case LedZone.LOGO:
                    return LedLightEffectCommand.PulseLogo;
                default:
                    return LedLightEffectCommand.PulseHeadLeft;
            }
        }

        /// <summary>
        /// Trigger counterpart of GetPulseLedCommandByZone, with the same single-bit expectation
        /// and the same HeadLeft fallback.
        /// </summary>
        private LedLightEffectCommand GetTriggerLedCommandByZone(LedZone testZone)
        {
            switch (testZone)
            {
                case LedZone.HEAD_LEFT:
                    return LedLightEffectCommand.TriggerHeadLeft;
                case LedZone.HEAD_RIGHT:
                    return LedLightEffectCommand.TriggerHeadRight;
                case LedZone.WHEEL:
                    return LedLightEffectCommand.TriggerWheel;
                case LedZone.LOGO:
                    return LedLightEffectCommand.TriggerLogo;
                default:
                    return LedLightEffectCommand.TriggerHeadLeft;
            }
        }

        /// <summary>
        /// groupColors is replaced by a copy of the zone's array, so later changes on either side
        /// do not affect the other. colorNumber comes from the one lens report, so every zone
        /// returns the same value.
        /// </summary>
        public bool GetPulse(LedZone zone, ref ushort cycleTime,
            ref ARGB[] groupColors, ref LedStartMode start, ref LedStopMode stop, ref ColorMode colorMode, ref uint colorNumber)
        {
            bool bRet = false;

            if (!getPulseReport())
                return bRet;

            for (int i = 0; i < 4; i++)
            {
                LedZone tempZone = (LedZone)(byte)(1 << i);
                if ((zone & tempZone) == tempZone)
                {
                    cycleTime = _pulseFeatureReports[i].CycleTime;
                    groupColors =(ARGB[])_pulseFeatureReports[i].GroupColors.Clone();
                    start = GetLedStartMode(_pulseExtFeatureReport.StartStopModes[i]);
                    stop = GetLedStopMode(_pulseExtFeatureReport.StartStopModes[i]);
                    colorMode = _pulseExtFeatureReport.ColorModes[i];
                    bRet = true;
                    colorNumber = _pulseLensFeatureReport.Reserved;
                    break;
                }
            }
            return bRet;
        }

        /// <summary>
        /// For each zone in slot order, it requests direction 3, writes the reply back with
        /// direction 2, and sends the lens report with a fixed Reserved byte. On success the lens
        /// report therefore goes out four times. The Ext report is then requested and written back
        /// with 10 ms pauses. Zone modes are not changed.
        /// </summary>
        public bool SetDefPulse()
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            LedLightEffectCommand[] pulseLedCommands =
            {
                LedLightEffectCommand.PulseHeadLeft, LedLightEffectCommand.PulseHeadRight,
                LedLightEffectCommand.PulseWheel, LedLightEffectCommand.PulseLogo
            };

            for (int i = 0; i < _pulseFeatureReports.Length; i++)
            {
                // A new object per zone replaces whatever getPulseReport left in the slot.
                _pulseFeatureReports[i] = new PulseFeatureReport();
                _pulseFeatureReports[i].CommandDirection = 3;
                _pulseFeatureReports[i].LedCommand = pulseLedCommands[i];
                bRet = _hidDevice.SetAndGetFeature<PulseFeatureReport>(ref _pulseFeatureReports[i], 5);
                if (bRet)
                {
                    _pulseFeatureReports[i].CommandDirection = 2;
                    bRet = _hidDevice.SetFeature<PulseFeatureReport>(_pulseFeatureReports[i]);
                }

                if (bRet)
                {
                    _pulseLensFeatureReport.CommandDirection = 2;
                    _pulseLensFeatureReport.LedCommand = LedLightEffectCommand.PulseLens;
                    // This is the byte GetPulse later returns as colorNumber.
                    _pulseLensFeatureReport.Reserved = 0x07;

                    bRet = _hidDevice.SetFeature<PulseFeatureReport>(_pulseLensFeatureReport);
                }

                if (!bRet)
                    break;
            }

            if (bRet)
            {
                System.Threading.Thread.Sleep(10);

                _pulseExtFeatureReport.CommandDirection = 3;
                _pulseExtFeatureReport.LedCommand = LedLightEffectCommand.PulseExt;

                bRet = _hidDevice.SetAndGetFeature<LightEffectExtFeatureReport>(ref _pulseExtFeatureReport, 10);
            }

            if (bRet)
            {
                System.Threading.Thread.Sleep(10);

                _pulseExtFeatureReport.CommandDirection = 2;

                bRet = _hidDevice.SetFeature<LightEffectExtFeatureReport>(_pulseExtFeatureReport);
            }

            return bRet;
        }

        /// <summary>
        /// The 50 ms pause comes before every zone read, so a full pass sleeps at least 200 ms
        /// before the Ext read. SetTrigger and GetTrigger each pay this because both start with
        /// this reader.
        /// </summary>
        private bool getTriggerReport()
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            LedLightEffectCommand[] triggerLedCommands =
            {
                LedLightEffectCommand.TriggerHeadLeft, LedLightEffectCommand.TriggerHeadRight,
                LedLightEffectCommand.TriggerWheel, LedLightEffectCommand.TriggerLogo
            };

            for (int i = 0; i < _triggerFeatureReports.Length; i++)
            {
                System.Threading.Thread.Sleep(50);

                _triggerFeatureReports[i] = new TriggerFeatureReport();

                _triggerFeatureReports[i].CommandDirection = 1;
                _triggerFeatureReports[i].LedCommand = triggerLedCommands[i];
                bRet = _hidDevice.SetAndGetFeature<TriggerFeatureReport>(ref _triggerFeatureReports[i], 50);
                if (!bRet)
                    break;
            }

            if (bRet)
            {
                _triggerExtFeatureReport.CommandDirection = 1;
                _triggerExtFeatureReport.LedCommand = LedLightEffectCommand.TriggerExt;

                bRet = _hidDevice.SetAndGetFeature<LightEffectExtFeatureReport>(ref _triggerExtFeatureReport, 20);
            }

            return bRet;
        }

        /// <summary>
        /// Same per-zone scheme as SetPulse: zone reports are written inside the loop, the Ext
        /// report once afterwards, and a mask without bits 0 to 3 returns false. stepUnit, onTime
        /// and offTime are stored as given. Unlike the other effect setters, the mode switch passes
        /// restart as false.
        /// </summary>
        public bool SetTrigger(LedZone zones, byte stepUnit, byte onTime, byte offTime, ARGB[] groupColors, LedStartMode start,
           LedStopMode stop, ColorMode colorMode, bool saveToHardware = true)
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            if (!getTriggerReport())
                return bRet;

            for (int k = 0; k < _triggerFeatureReports.Length; k++)
            {
                LedZone tempZone = (LedZone)(byte)(1 << k);
                if ((zones & tempZone) == tempZone)
                {
                    _triggerFeatureReports[k].CommandDirection = 2;
                    _triggerFeatureReports[k].LedCommand = GetTriggerLedCommandByZone(tempZone);
                    _triggerFeatureReports[k].StepUnit = stepUnit;
                    _triggerFeatureReports[k].OnTime = onTime;
                    _triggerFeatureReports[k].OffTime = offTime;
                    // Cloned like in SetPulse; a null groupColors throws when any zone matches.
                    _triggerFeatureReports[k].GroupColors = (ARGB[])groupColors.Clone();

                    _triggerExtFeatureReport.StartStopModes[k] = GetLedStartStopMode(start, stop);
                    _triggerExtFeatureReport.ColorModes[k] = colorMode;

                    if (saveToHardware)
                        bRet = _hidDevice.SetFeature<TriggerFeatureReport>(_triggerFeatureReports[k]);
                    else
                        bRet = true;

                    // On failure, earlier zones stay written and the Ext report and mode switch
                    // are skipped.
                    if (!bRet)
                        break;
                }
            }

            if (bRet && saveToHardware)
            {
                _triggerExtFeatureReport.CommandDirection = 2;
                _triggerExtFeatureReport.LedCommand = LedLightEffectCommand.TriggerExt;

                bRet = _hidDevice.SetFeature<LightEffectExtFeatureReport>(_triggerExtFeatureReport);
            }

            if (bRet)
                bRet = SetLightEffectMode(zones, LedMode.Trigger, false, saveToHardware);

            return bRet;
        }

        /// <summary>
        /// Copies timing, a clone of the color array, unpacked start/stop and color mode from the
        /// lowest masked zone. No match or a failed read returns false and leaves every ref
        /// unchanged.
        /// </summary>
        public bool GetTrigger(LedZone zone, ref byte stepUnit, ref byte onTime, ref byte offTime,
            ref ARGB[] groupColors, ref LedStartMode start, ref LedStopMode stop, ref ColorMode colorMode)
        {
            bool bRet = false;

            if (!getTriggerReport())
                return bRet;

            for (int i = 0; i < 4; i++)
            {
                LedZone tempZone = (LedZone)(byte)(1 << i);
                if ((zone & tempZone) == tempZone)
                {
                    stepUnit = _triggerFeatureReports[i].StepUnit;
                    onTime = _triggerFeatureReports[i].OnTime;
                    offTime = _triggerFeatureReports[i].OffTime;
                    groupColors = (ARGB[])_triggerFeatureReports[i].GroupColors.Clone();
                    start = GetLedStartMode(_triggerExtFeatureReport.StartStopModes[i]);
                    stop = GetLedStopMode(_triggerExtFeatureReport.StartStopModes[i]);
                    colorMode = _triggerExtFeatureReport.ColorModes[i];
                    bRet = true;
                    break;
                }
            }           

            return bRet;
        }

        /// <summary>
        /// For each zone: direction 3 request, a 20 ms pause, then a write back with direction 2,
        /// stopping at the first failure. The Ext report then gets the same treatment with a 5 ms
        /// pause. There is no lens-style extra report and no mode change.
        /// </summary>
        public bool SetDefTrigger()
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            LedLightEffectCommand[] triggerLedCommands =
            {
                LedLightEffectCommand.TriggerHeadLeft, LedLightEffectCommand.TriggerHeadRight,
                LedLightEffectCommand.TriggerWheel, LedLightEffectCommand.TriggerLogo
            };

            for (int i = 0; i < _triggerFeatureReports.Length; i++)
            {
                _triggerFeatureReports[i] = new TriggerFeatureReport();
                _triggerFeatureReports[i].CommandDirection = 3;
                _triggerFeatureReports[i].LedCommand = triggerLedCommands[i];
                bRet = _hidDevice.SetAndGetFeature<TriggerFeatureReport>(ref _triggerFeatureReports[i], 20);
                if (bRet)
                {
                    System.Threading.Thread.Sleep(20);
                    _triggerFeatureReports[i].CommandDirection = 2;
                    bRet = _hidDevice.SetFeature<TriggerFeatureReport>(_triggerFeatureReports[i]);
                }
                if (!bRet)
                    break;
            }

            if (bRet)
            {
                _triggerExtFeatureReport.CommandDirection = 3;
                _triggerExtFeatureReport.LedCommand = LedLightEffectCommand.TriggerExt;

                bRet = _hidDevice.SetAndGetFeature<LightEffectExtFeatureReport>(ref _triggerExtFeatureReport, 5);
            }

            if (bRet)
            {
                System.Threading.Thread.Sleep(5);

                _triggerExtFeatureReport.CommandDirection = 2;

                bRet = _hidDevice.SetFeature<LightEffectExtFeatureReport>(_triggerExtFeatureReport);
            }

            return bRet;
        }

        /// <summary>
        /// Reads the main heartbeat report and, if that succeeds, its Ext report, which holds the
        /// per-zone start/stop values.
        /// </summary>
        private bool getHeartbeatReport()
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            _heartbeatFeatureReport.CommandDirection = 1;
            _heartbeatFeatureReport.LedCommand = LedLightEffectCommand.Heartbeat;
            bRet = _hidDevice.SetAndGetFeature<HeartbeatFeatureReport>(ref _heartbeatFeatureReport, 5);
            if (bRet)
            {
                _heartbeatExtFeatureReport.CommandDirection = 1;
                _heartbeatExtFeatureReport.LedCommand = LedLightEffectCommand.HeartbeatExt;
                bRet = _hidDevice.SetAndGetFeature<LightEffectExtFeatureReport>(ref _heartbeatExtFeatureReport, 5);
            }
            return bRet;
        }

        /// <summary>
        /// cycleTime is a byte and is stored in the Brightness field of each masked zone's color
        /// entry, beside the RGB channels. The order is main write, Ext write, then mode switch,
        /// stopping at the first failure.
        /// </summary>
        public bool SetHeartbeat(LedZone zones, byte cycleTime, RGB zoneColor, LedStartMode start, LedStopMode stop, bool restart, bool saveToHardware = true)
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            if (!getHeartbeatReport())
                return bRet;

            _heartbeatFeatureReport.CommandDirection = 2;
            _heartbeatFeatureReport.LedCommand = LedLightEffectCommand.Heartbeat;

            for (int i = 0; i < 4; i++)
            {
                LedZone tempZone = (LedZone)(byte)(1 << i);
                if ((zones & tempZone) == tempZone)
                {
                    // The Brightness field carries cycleTime; heartbeat sets no separate
                    // brightness value.
                    _heartbeatFeatureReport.ZoneColors[i].Brightness = cycleTime;
                    _heartbeatFeatureReport.ZoneColors[i].Red = zoneColor.Red;
                    _heartbeatFeatureReport.ZoneColors[i].Green = zoneColor.Green;
                    _heartbeatFeatureReport.ZoneColors[i].Blue = zoneColor.Blue;

                    _heartbeatExtFeatureReport.StartStopModes[i] = GetLedStartStopMode(start, stop);
                }
            }

            // Set before the optional writes so a cache-only call still reaches the mode update.
            bRet = true;
            if (saveToHardware)
            {
                bRet = _hidDevice.SetFeature<HeartbeatFeatureReport>(_heartbeatFeatureReport);
                if (bRet)
                {
                    _heartbeatExtFeatureReport.CommandDirection = 2;
                    _heartbeatExtFeatureReport.LedCommand = LedLightEffectCommand.HeartbeatExt;
                    bRet = _hidDevice.SetFeature<LightEffectExtFeatureReport>(_heartbeatExtFeatureReport);
                }
            }

            if (bRet)
                bRet = SetLightEffectMode(zones, LedMode.Heartbeat, restart, saveToHardware);

            return bRet;
        }

        /// <summary>
        /// Reads cycleTime back from the Brightness field that SetHeartbeat uses and copies the
        /// three channels into zoneColor one by one. Start and stop come from the Ext report.
        /// </summary>
        public bool GetHeartbeat(LedZone zone, ref byte cycleTime, ref RGB zoneColor,
            ref LedStartMode start, ref LedStopMode stop)
        {
            bool bRet = false;

            if (!getHeartbeatReport())
                return bRet;

            for (int i = 0; i < 4; i++)
            {
                LedZone tempZone = (LedZone)(byte)(1 << i);
                if ((zone & tempZone) == tempZone)
                {
                    cycleTime = _heartbeatFeatureReport.ZoneColors[i].Brightness;
                    zoneColor.Red = _heartbeatFeatureReport.ZoneColors[i].Red;
                    zoneColor.Green = _heartbeatFeatureReport.ZoneColors[i].Green;
                    zoneColor.Blue = _heartbeatFeatureReport.ZoneColors[i].Blue;
                    start = GetLedStartMode(_heartbeatExtFeatureReport.StartStopModes[i]);
                    stop = GetLedStopMode(_heartbeatExtFeatureReport.StartStopModes[i]);

                    bRet = true;

                    break;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Unlike SetDefaultBreathing, the main report is requested and written back before the Ext
        /// report is requested, each step gated on the previous one, with 5 ms pauses before each
        /// write. Zone modes are left as they were.
        /// </summary>
        public bool SetDefHeartbeat()
        {
            bool bRet = false;

            if (!_hidDevice.IsInitialized)
                return bRet;

            _heartbeatFeatureReport.CommandDirection = 3;
            _heartbeatFeatureReport.LedCommand = LedLightEffectCommand.Heartbeat;
            bRet = _hidDevice.SetAndGetFeature<HeartbeatFeatureReport>(ref _heartbeatFeatureReport, 5);
            if (bRet)
            {
                System.Threading.Thread.Sleep(5);
                _heartbeatFeatureReport.CommandDirection = 2;


                bRet = _hidDevice.SetFeature<HeartbeatFeatureReport>(_heartbeatFeatureReport);
            }

            if (bRet)
            {
                _heartbeatExtFeatureReport.CommandDirection = 3;
                _heartbeatExtFeatureReport.LedCommand = LedLightEffectCommand.HeartbeatExt;
                bRet = _hidDevice.SetAndGetFeature<LightEffectExtFeatureReport>(ref _heartbeatExtFeatureReport, 5);
            }

            if (bRet)
            {
                System.Threading.Thread.Sleep(5);
                _heartbeatExtFeatureReport.CommandDirection = 2;

                bRet = _hidDevice.SetFeature<LightEffectExtFeatureReport>(_heartbeatExtFeatureReport);
            }
            return bRet;
        }
    }
}
