/*
 * Drives the lighting effects of an X17 HID device through feature reports. Each effect keeps a
 * cached report object that is first filled by a GET request, then edited in the slots of the
 * zones chosen by a LedZone bit mask, then written back with SetFeature. Once the effect data is
 * written, SetLightEffectMode reads the mode report, marks the same zones with the new LedMode and
 * writes it, so a zone is switched to an effect only after that effect's data is in place.
 * Breathing, pulse, trigger and heartbeat also keep an extension report holding start/stop and,
 * for most of them, colour mode; pulse and trigger keep one main report per zone as well. The
 * SetDef methods ask the device for default values with the DEF direction and write the answer
 * back with the SET direction. All reports are instance fields reused by every call, so two
 * overlapping calls on one instance would edit the same objects.
 */
using System;
using System.Threading;

namespace ZensaLix.Hardwares.X17
{
    /// <summary>
    /// Holds one IHidDevice and one reusable report per effect. Every public Get method returns
    /// false when the device is not initialized, a request fails or no zone bit matches, and leaves
    /// its ref arguments untouched in that case.
    /// </summary>
    public class Led
    {
         /// <summary>
         /// Every request goes through this device; IsInitialized is checked before each exchange,
         /// so a device that is not ready gives false instead of a call.
         /// </summary>
         readonly IHidDevice _hidDevice;
        

        /// <summary>
        /// X17 based led feature report
        /// </summary>
        LedLightEffectModeFeatureReport _ledModeFeatureReport = new LedLightEffectModeFeatureReport();
        /// <summary>
        /// Cached static-on report: the GET request fills it, SetStaticOn edits the slots of the
        /// selected zones, and SetDefaultStaticOn replaces its contents with the device defaults.
        /// </summary>
        StaticOnFeatureReport _staticOnFeatureReport = new StaticOnFeatureReport();
        /// <summary>
        /// Main breathing report holding two colours and a cycle time per zone; it is paired with
        /// the extension report below, which holds start/stop and colour mode per zone.
        /// </summary>
        BreathingFeatureReport _breathingFeatureReport = new BreathingFeatureReport();
        /// <summary>
        /// The extension report is created with its command already set, yet every get and set
        /// method still reassigns LedCommand before each exchange.
        /// </summary>
        LightEffectExtFeatureReport _breathingExtFeatureReport = new LightEffectExtFeatureReport(LedLightEffectCommand.BreathingExt);
        /// <summary>
        /// Rainbow keeps cycle time, brightness and start/stop together in one report, so it has no
        /// extension report.
        /// </summary>
        RainbowFeatureReport _rainbowFeatureReport = new RainbowFeatureReport();
        /// <summary>
        /// One pulse report per zone index 0 to 3. getPulseReport and SetDefPulse replace each
        /// element with a new report before asking the device, so the elements are only filled
        /// after one of those has run.
        /// </summary>
        PulseFeatureReport[] _pulseFeatureReports = new PulseFeatureReport[4];
        /// <summary>
        /// Start/stop and colour mode for all pulse zones share this one extension report, indexed
        /// the same way as the per-zone array.
        /// </summary>
        LightEffectExtFeatureReport _pulseExtFeatureReport = new LightEffectExtFeatureReport(LedLightEffectCommand.PulseExt);
        /// <summary>
        /// Shared by all pulse zones; SetPulse and SetDefPulse change only its Reserved byte before
        /// writing it.
        /// </summary>
        PulseFeatureReport _pulseLensFeatureReport = new PulseFeatureReport();                               /*Reserved color Index*/
        /// <summary>
        /// Trigger counterpart of the per-zone pulse array, filled in the same index order by
        /// getTriggerReport and SetDefTrigger.
        /// </summary>
        TriggerFeatureReport[] _triggerFeatureReports = new TriggerFeatureReport[4];
        /// <summary>
        /// Start/stop and colour mode for the four trigger zones, sent in one write after the
        /// per-zone reports.
        /// </summary>
        LightEffectExtFeatureReport _triggerExtFeatureReport = new LightEffectExtFeatureReport(LedLightEffectCommand.TriggerExt);
        /// <summary>
        /// Heartbeat report whose per-zone colour entry also carries the cycle value, in its
        /// Brightness field.
        /// </summary>
        HeartbeatFeatureReport _heartbeatFeatureReport = new HeartbeatFeatureReport();
        /// <summary>
        /// SetHeartbeat writes only start/stop into this extension, at the same zone index as the
        /// main report.
        /// </summary>
        LightEffectExtFeatureReport _heartbeatExtFeatureReport = new LightEffectExtFeatureReport(LedLightEffectCommand.HeartbeatExt);



        /// <summary>
        /// Stores the device without checking it, and no traffic happens here. Every device method
        /// later checks IsInitialized, either itself or through its get*Report helper.
        /// </summary>
        public Led(IHidDevice hidDevice)
        {
            _hidDevice = hidDevice;
        }



        #region Converts

        /// <summary>
        /// Folds separate start and stop choices into the single combined value the reports store.
        /// Example: (OnKeyPressed, OnKeyReleased) gives StartOnKeyPressedAndStopOnKeyReleased. An
        /// unmatched stop falls back to the Never variant of the same start, and an unknown start
        /// gives StartWithProfileAndNeverStop. KeepBeforeSetting is never produced.
        /// </summary>
        LedStartStopMode GetLedStartStopMode(LedStartMode start, LedStopMode stop)
        {
            switch (start)
            {
                case LedStartMode.WithProfile:
                    switch (stop)
                    {
                        case LedStopMode.Never:
                            return LedStartStopMode.StartWithProfileAndNeverStop;
                        case LedStopMode.OnKeyPressed:
                            return LedStartStopMode.StartWithProfileAndStopOnKeyPressed;
                        case LedStopMode.OnKeyReleased:
                            return LedStartStopMode.StartWithProfileAndStopOnKeyReleased;
                        default:
                            return LedStartStopMode.StartWithProfileAndNeverStop;
                    }
                case LedStartMode.OnKeyPressed:
                    switch (stop)
                    {
                        case LedStopMode.Never:
                            return LedStartStopMode.StartOnKeyPressedAndNverStop;
                        case LedStopMode.OnKeyPressed:
                            return LedStartStopMode.StartOnKeyPressedAndStopOnKeyPressed;
                        case LedStopMode.OnKeyReleased:
                            return LedStartStopMode.StartOnKeyPressedAndStopOnKeyReleased;
                        default:
                            return LedStartStopMode.StartOnKeyPressedAndNverStop;
                    }
                default:
                    return LedStartStopMode.StartWithProfileAndNeverStop;
            }
        }

        /// <summary>
        /// Takes the start half of a combined value. KeepBeforeSetting and unknown values read as
        /// WithProfile, so a KeepBeforeSetting slot that is read and written back becomes
        /// StartWithProfileAndNeverStop.
        /// </summary>
        LedStartMode GetLedStartMode(LedStartStopMode startStop)
        {
            switch (startStop)
            {
                case LedStartStopMode.KeepBeforeSetting:
                case LedStartStopMode.StartWithProfileAndNeverStop:
                case LedStartStopMode.StartWithProfileAndStopOnKeyPressed:
                case LedStartStopMode.StartWithProfileAndStopOnKeyReleased:
                    return LedStartMode.WithProfile;
                case LedStartStopMode.StartOnKeyPressedAndNverStop:
                case LedStartStopMode.StartOnKeyPressedAndStopOnKeyPressed:
                case LedStartStopMode.StartOnKeyPressedAndStopOnKeyReleased:
                    return LedStartMode.OnKeyPressed;
                default:
                    return LedStartMode.WithProfile;
            }
        }

        /// <summary>
        /// Takes the stop half of a combined value and inverts GetLedStartStopMode for each of its
        /// six results. Example: StartWithProfileAndStopOnKeyReleased gives OnKeyReleased, and with
        /// GetLedStartMode this gives back the pair (WithProfile, OnKeyReleased).
        /// </summary>
        LedStopMode GetLedStopMode(LedStartStopMode startStop)
        {
            switch (startStop)
            {
                case LedStartStopMode.KeepBeforeSetting:
                case LedStartStopMode.StartWithProfileAndNeverStop:
                case LedStartStopMode.StartOnKeyPressedAndNverStop:
                    return LedStopMode.Never;
                case LedStartStopMode.StartWithProfileAndStopOnKeyPressed:
                case LedStartStopMode.StartOnKeyPressedAndStopOnKeyPressed:
                    return LedStopMode.OnKeyPressed;
                case LedStartStopMode.StartWithProfileAndStopOnKeyReleased:
                case LedStartStopMode.StartOnKeyPressedAndStopOnKeyReleased:
                    return LedStopMode.OnKeyReleased;
                default:
                    return LedStopMode.Never;
            }
        }
        #endregion


        /// <summary>
        /// Non-intrusive including static on , static off, and etc.
        /// </summary>
        /// <returns></returns>
        #region Non-Intrusive


        /// <summary>
        /// Get default light effect mode
        /// </summary>
        /// <returns></returns>
        public bool GetDefaultLightEffectMode()
        {
            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            // The DEF direction asks for the default mode of each zone. The answer goes into the
            // shared _ledModeFeatureReport through the ref argument, and only success is returned.
            // SetLightEffectMode re-reads the current modes before editing, so these defaults are
            // not what it writes.
            _ledModeFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_DEF_VALUE_CMD_GROUP;
            _ledModeFeatureReport.LedCommand = LedLightEffectCommand.Mode;
            ret = _hidDevice.SetAndGetFeature(ref _ledModeFeatureReport, 5);
            return ret;
        }

        /// <summary>
        /// update _ledModeFeatureReport first, then _ledModeFeatureReport in use  
        /// </summary>
        /// <returns></returns>
        bool getLightEffectModeReport()
        {

            // Refreshes the shared mode report with the current mode of every zone.
            // SetLightEffectMode relies on this so that zones outside its mask are written back
            // with the modes the device already has.
            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            _ledModeFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_GET_VALUE_CMD_GROUP;
            _ledModeFeatureReport.LedCommand = LedLightEffectCommand.Mode;
            ret = _hidDevice.SetAndGetFeature(ref _ledModeFeatureReport, 5);

            return ret;
        }

        /// <summary>
        /// Set led zone and modes
        /// </summary>
        /// <param name="zones"></param>
        /// <param name="ledMode"></param>
        /// <param name="saveToHardware"></param>
        /// <returns></returns>
        bool SetLightEffectMode(LedZone zones, LedMode ledMode, bool restart, bool saveToHardware = true)
        {

            // Called by every Set method here except the SetDef ones, after that method has
            // written its effect data, with the same zone mask; SetStaticOff calls it on its own.
            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            // Reading first is what keeps the other zones intact: below, only the slots of the
            // selected zones are replaced, and the rest go back to the device as they were read.
            if (!getLightEffectModeReport())
                return ret;
            _ledModeFeatureReport.LedCommand = LedLightEffectCommand.Mode;
            _ledModeFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP;  //2

            // Zone i is bit 1 << i of the mask. Example: a mask with bits 0 and 2 set changes
            // LedModes[0] and LedModes[2] and leaves LedModes[1]. A mask with no bit below
            // LIGHT_EFFECT_ZONE_NUMBER changes no slot, but the report is still written with the
            // new Restart byte.
            for (int i = 0; i < (int)KeyConstant.LIGHT_EFFECT_ZONE_NUMBER; i++)
            {
                LedZone testZone = (LedZone)(1 << i);
                if ((zones & testZone) == testZone)
                {
                    _ledModeFeatureReport.LedModes[i] = ledMode;
                }
            }
            // Restart is stored once for the whole report, not per zone, and is sent as 1 or 0.
            _ledModeFeatureReport.Restart = (byte)(restart ? 1 : 0);
            ret = true;
            // With saveToHardware false the edit stays in memory and true is returned. The next
            // getLightEffectModeReport refreshes the same object from the device.
            if (saveToHardware == true)
                ret = _hidDevice.SetFeature(_ledModeFeatureReport);
            return ret;
        }




        /// <summary>
        /// Get led zone and modes
        /// </summary>
        /// <param name="zones"></param>
        /// <param name="ledMode"></param>
        /// <param name="saveToHardware"></param>
        /// <returns></returns>
        public bool GetLightEffectMode(LedZone zone, ref LedMode ledMode)
        {
            bool ret = false;
            // The current modes are read from the device on every call, so each query costs one
            // exchange.
            if (!getLightEffectModeReport())
                return ret;
            // Only the lowest zone bit set in zone is reported. Example: with bits 1 and 3 set,
            // the result is LedModes[1]. With no matching bit the method returns false and ledMode
            // keeps the caller's value.
            for (int i = 0; i < (int)KeyConstant.LIGHT_EFFECT_ZONE_NUMBER; i++)
            {
                LedZone testZone = (LedZone)(1 << i);
                if ((zone & testZone) == testZone)
                {
                    ledMode = _ledModeFeatureReport.LedModes[i];
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Sends the same DEF-direction mode request as GetDefaultLightEffectMode, naming the
        /// report type explicitly on SetAndGetFeature; the result stays in _ledModeFeatureReport.
        /// </summary>
        public bool GetLifgtEffectDefaultMode()
        {

            bool ret = false;
            if (!_hidDevice.IsInitialized)
            {
                return ret;

            }
            _ledModeFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_DEF_VALUE_CMD_GROUP;
            _ledModeFeatureReport.LedCommand = LedLightEffectCommand.Mode;
            ret = _hidDevice.SetAndGetFeature<LedLightEffectModeFeatureReport>(ref _ledModeFeatureReport, 5);
            return ret;
        }

        /// <summary>
        /// Set led off
        /// </summary>
        /// <param name="zones"></param>
        /// <returns></returns>
        public bool SetStaticOff(LedZone zones)
        {
            // Turning zones off is only a mode change: no effect report is touched, restart is
            // false, and the write always goes to the device because saveToHardware keeps its
            // default of true.
            return SetLightEffectMode(zones, LedMode.Off, false);
        }

        #endregion Non-Intrusive



        #region StaticOn

        /// <summary>
        /// Refreshes the static-on report, so that SetStaticOn edits the device's current colours
        /// and GetStaticOn reads its answer from here.
        /// </summary>
        bool getStaticOnReport()
        {
            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            _staticOnFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_GET_VALUE_CMD_GROUP;
            _staticOnFeatureReport.LedCommand = LedLightEffectCommand.StaticOn;
            ret = _hidDevice.SetAndGetFeature(ref _staticOnFeatureReport, 5);
            return ret;
        }

        /// <summary>
        /// Set led static on
        /// </summary>
        /// <param name="zones"></param>
        /// <param name="zoneColor"></param>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <param name="saveToHardware"></param>
        /// <returns></returns>
        public bool SetStaticOn(LedZone zones, ARGB zoneColor, LedStartMode start, LedStopMode stop, bool saveToHardware = true)
        {
            // Writes colour and start/stop per selected zone, then switches those zones to
            // StaticOn. The mode switch runs only if the parameter write succeeded.
            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            // Reading first keeps the colours and start/stop of zones outside the mask as the
            // device has them.
            if (!getStaticOnReport())
                return ret;
            _staticOnFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP;
            _staticOnFeatureReport.LedCommand = LedLightEffectCommand.StaticOn;

            // Each selected zone gets the same colour and the same combined start/stop value.
            // Example: (WithProfile, OnKeyPressed) is stored as
            // StartWithProfileAndStopOnKeyPressed.
            for (int i = 0; i < (int)KeyConstant.LIGHT_EFFECT_ZONE_NUMBER; i++)
            {
                LedZone testZone = (LedZone)(1 << i);
                if ((zones & testZone) == testZone)
                {
                    _staticOnFeatureReport.ZoneColors[i] = zoneColor;
                    _staticOnFeatureReport.StartStopModes[i] = GetLedStartStopMode(start, stop);
                }
            }
            // When saveToHardware is false, ret stays true, so the mode step below still runs,
            // also without writing; both reports then differ from the device only in memory.
            ret = true;
            if (saveToHardware == true)
                ret = _hidDevice.SetFeature(_staticOnFeatureReport);
            if (ret)
                ret = SetLightEffectMode(zones, LedMode.StaticOn, false, saveToHardware);

            return ret;
        }


        /// <summary>
        /// Get led static on
        /// </summary>
        /// <param name="zones"></param>
        /// <param name="zoneColor"></param>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <returns></returns>
        public bool GetStaticOn(LedZone zone, ref ARGB zoneColor, ref LedStartMode start, ref LedStopMode stop)
        {

            bool ret = false;
            // getStaticOnReport performs the IsInitialized check, so an uninitialized device gives
            // false here as well.
            if (!getStaticOnReport())
                return ret;
            // Colour and start/stop of the lowest selected zone are returned. GetLedStartMode and
            // GetLedStopMode split the combined value back into its two halves.
            for (int i = 0; i < (int)KeyConstant.LIGHT_EFFECT_ZONE_NUMBER; i++)
            {
                LedZone testZone = (LedZone)(1 << i);
                if ((zone & testZone) == testZone)
                {
                    zoneColor = _staticOnFeatureReport.ZoneColors[i];
                    start = GetLedStartMode(_staticOnFeatureReport.StartStopModes[i]);
                    stop = GetLedStopMode(_staticOnFeatureReport.StartStopModes[i]);
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Set led to be default for static on
        /// </summary>
        /// <returns></returns>
        public bool SetDefaultStaticOn()
        {
            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            // Asks for the default static-on values. The mode report is not touched, so this
            // restores colours without switching any zone to StaticOn.
            _staticOnFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_DEF_VALUE_CMD_GROUP;
            _staticOnFeatureReport.LedCommand = LedLightEffectCommand.StaticOn;
            ret = _hidDevice.SetAndGetFeature(ref _staticOnFeatureReport, 10);
            if (ret)
            {
                // A 5 ms pause separates the DEF exchange from the write. Only the direction byte
                // changes in between, so the write sends the defaults just received back as the
                // current static-on settings.
                Thread.Sleep(5);
                _staticOnFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP;
                _staticOnFeatureReport.LedCommand = LedLightEffectCommand.StaticOn;
                ret = _hidDevice.SetFeature(_staticOnFeatureReport);
            }
            return ret;
        }
        #endregion



        #region Intrusive effects

        #region Breathing

        /// <summary>
        /// Fills both breathing reports. The extension is requested only if the main read
        /// succeeded, so on false the main report may be updated while the extension is unchanged
        /// from before.
        /// </summary>
        bool getBreathingReport()
        {
            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            _breathingFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_GET_VALUE_CMD_GROUP;
            _breathingFeatureReport.LedCommand = LedLightEffectCommand.Breathing;
            ret = _hidDevice.SetAndGetFeature(ref _breathingFeatureReport, 5);

            if (ret)
            {
                _breathingExtFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_GET_VALUE_CMD_GROUP;
                _breathingExtFeatureReport.LedCommand = LedLightEffectCommand.BreathingExt;
                ret = _hidDevice.SetAndGetFeature(ref _breathingExtFeatureReport, 5);
            }
            return ret;
        }

        /// <summary>
        /// Enable led breathing at provided zone with color1 , and color 2
        /// </summary>
        /// <param name="zones"></param>
        /// <param name="zoneColor1"></param>
        /// <param name="zoneColor2"></param>
        /// <param name="speed"></param>
        public bool SetBreathing(LedZone zones, ARGB zoneColor1, RGB zoneColor2, ushort cycleTime
            , LedStartMode start, LedStopMode stop
            , ColorMode colorMode, bool restart, bool saveToHardware = true)
        {

            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            // Both reports are refreshed here, so zones outside the mask keep their colours, times
            // and modes.
            if (!getBreathingReport())
                return ret;
            _breathingFeatureReport.LedCommand = LedLightEffectCommand.Breathing;
            _breathingFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP;  // command direction
            // Colours and cycle time go into the main report, and start/stop and colour mode into
            // the extension, both at the same zone index. zoneColor1 is an ARGB and zoneColor2 an
            // RGB.
            for (int i = 0; i < (int)KeyConstant.LIGHT_EFFECT_ZONE_NUMBER; i++)
            {
                LedZone testZone = (LedZone)(1 << i);
                if ((zones & testZone) == testZone)
                {
                    _breathingFeatureReport.ZoneColors1[i] = zoneColor1;
                    _breathingFeatureReport.ZoneColors2[i] = zoneColor2;
                    _breathingFeatureReport.ZoneTimes[i] = cycleTime;
                    _breathingExtFeatureReport.StartStopModes[i] = GetLedStartStopMode(start, stop);
                    _breathingExtFeatureReport.ColorModes[i] = colorMode;
                }
            }

            ret = true;
            // The main report is written before the extension, and the extension only if the main
            // write succeeded. With saveToHardware false neither is sent and ret stays true.
            if (saveToHardware == true)
            {
                ret = _hidDevice.SetFeature(_breathingFeatureReport);
                if (ret)
                {
                    _breathingExtFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP;  // command direction
                    _breathingExtFeatureReport.LedCommand = LedLightEffectCommand.BreathingExt;
                    ret = _hidDevice.SetFeature(_breathingExtFeatureReport);
                }
            }

            // Only after both reports succeed are the zones switched to Breathing, passing restart
            // on.
            if (ret)
                ret = SetLightEffectMode(zones, LedMode.Breathing, restart, saveToHardware);
            return ret;
        }

        /// <summary>
        /// Get led property for breathing mode
        /// </summary>
        /// <param name="zones"></param>
        /// <param name="zoneColor1"></param>
        /// <param name="zoneColor2"></param>
        /// <param name="cycleTime"></param>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <param name="colorMode"></param>
        /// <returns></returns>

        public bool GetBreathing(LedZone zone, ref ARGB zoneColor1, ref RGB zoneColor2, ref ushort cycleTime
            , ref LedStartMode start, ref LedStopMode stop, ref ColorMode colorMode)
        {

            bool ret = false;
            // The main report supplies both colours and the time, and the extension supplies
            // start, stop and colour mode, all for the lowest selected zone.
            if (!getBreathingReport())
                return ret;
            for (int i = 0; i < (int)KeyConstant.LIGHT_EFFECT_ZONE_NUMBER; i++)
            {
                LedZone testZone = (LedZone)(1 << i);
                if ((zone & testZone) == testZone)
                {
                    zoneColor1 = _breathingFeatureReport.ZoneColors1[i];
                    zoneColor2 = _breathingFeatureReport.ZoneColors2[i];
                    cycleTime = _breathingFeatureReport.ZoneTimes[i];
                    start = GetLedStartMode(_breathingExtFeatureReport.StartStopModes[i]);
                    stop = GetLedStopMode(_breathingExtFeatureReport.StartStopModes[i]);
                    colorMode = _breathingExtFeatureReport.ColorModes[i];
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Set default led property to be breathing mode
        /// </summary>
        /// <returns></returns>
        public bool SetDefaultBreathing()
        {

            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            // Defaults are read for both reports first and then both are written back; any failure
            // skips every later exchange.
            _breathingFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_DEF_VALUE_CMD_GROUP;  //3
            _breathingFeatureReport.LedCommand = LedLightEffectCommand.Breathing;
            ret = _hidDevice.SetAndGetFeature(ref _breathingFeatureReport, 5);

            if (ret)
            {
                _breathingExtFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_DEF_VALUE_CMD_GROUP;
                _breathingExtFeatureReport.LedCommand = LedLightEffectCommand.BreathingExt;
                ret = _hidDevice.SetAndGetFeature(ref _breathingExtFeatureReport, 5);
            }

            // The direction is switched to SET even if a read failed. Every later request sets the
            // direction again before it is sent.
            _breathingFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP;  //2
            if (ret)
            {
                // 5 ms pauses separate each write from the exchange before it.
                Thread.Sleep(5);
                ret = _hidDevice.SetFeature(_breathingFeatureReport);
            }

            _breathingExtFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP;
            if (ret)
            {
                Thread.Sleep(5);
                ret = _hidDevice.SetFeature(_breathingExtFeatureReport);
            }
            return ret;
        }

        #endregion Breathing

        #region Rainbow


        /// <summary>
        /// Reads the rainbow report, passing 10 where most single-report reads here pass 5.
        /// </summary>
        bool getRainbowReport()
        {
            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            _rainbowFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_GET_VALUE_CMD_GROUP;
            _rainbowFeatureReport.LedCommand = LedLightEffectCommand.Rainbow;
            ret = _hidDevice.SetAndGetFeature(ref _rainbowFeatureReport, 10);
            return ret;
        }

        /// <summary>
        /// Set led for rainbow Mode
        /// </summary>
        /// <param name="zones"></param>
        /// <param name="cycleTime"></param>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <param name="saveToHardware"></param>
        /// <returns></returns>
        public bool SetRainbow(LedZone zones, ushort cycleTime, byte brightness,
            LedStartMode start, LedStopMode stop, bool restart, bool saveToHardware = true)
        {
            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            if (!getRainbowReport())
            {
                return ret;
            }
            _rainbowFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP;// command direction
            _rainbowFeatureReport.LedCommand = LedLightEffectCommand.Rainbow;

            // Cycle time and brightness are stored per zone in ZoneParams. One call gives all
            // selected zones the same values, while the other zones keep what the device reported.
            for (int i = 0; i < (int)KeyConstant.LIGHT_EFFECT_ZONE_NUMBER; i++)
            {
                LedZone testZone = (LedZone)(1 << i);
                if ((zones & testZone) == testZone)
                {
                    _rainbowFeatureReport.ZoneParams[i].CycleTime = cycleTime;
                    _rainbowFeatureReport.ZoneParams[i].Brightness = brightness;
                    _rainbowFeatureReport.StartStopModes[i] = GetLedStartStopMode(start, stop);
                }
            }
            // Same write-then-switch order as the other effects. With saveToHardware false only
            // memory changes, and the mode step runs in the same way.
            ret = true;
            if (saveToHardware == true)
                ret = _hidDevice.SetFeature(_rainbowFeatureReport);
            if (ret)
                ret = SetLightEffectMode(zones, LedMode.Rainbow, restart, saveToHardware);
            return ret;
        }

        /// <summary>
        /// Ger led for rainbow Mode
        /// </summary>
        /// <param name="zones"></param>
        /// <param name="cycleTime"></param>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <returns></returns>
        public bool GetRainbow(LedZone zone, ref ushort cycleTime, ref byte brightness,
           ref LedStartMode start, ref LedStopMode stop)
        {


            bool ret = false;
            if (!getRainbowReport())
                return ret;

            // Returns cycle time, brightness and start/stop of the lowest selected zone; with no
            // matching zone bit it returns false and leaves the ref arguments unchanged.
            for (int i = 0; i < (int)KeyConstant.LIGHT_EFFECT_ZONE_NUMBER; i++)
            {
                LedZone testZone = (LedZone)(1 << i);
                if ((zone & testZone) == testZone)
                {
                    cycleTime = _rainbowFeatureReport.ZoneParams[i].CycleTime;
                    brightness = _rainbowFeatureReport.ZoneParams[i].Brightness;
                    start = GetLedStartMode(_rainbowFeatureReport.StartStopModes[i]);
                    stop = GetLedStopMode(_rainbowFeatureReport.StartStopModes[i]);
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Set rainbow mode
        /// </summary>
        /// <returns></returns>
        public bool SetDefRainbow()
        {
            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            // Loads the rainbow defaults with the DEF direction, then writes them back with SET
            // after 5 ms; the mode report is not changed.
            _rainbowFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_DEF_VALUE_CMD_GROUP;  //3, default
            _rainbowFeatureReport.LedCommand = LedLightEffectCommand.Rainbow;

            ret = _hidDevice.SetAndGetFeature(ref _rainbowFeatureReport, 5);
            if (ret)
            {
                _rainbowFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP; // command direction
                Thread.Sleep(5);
                ret = _hidDevice.SetFeature(_rainbowFeatureReport);
            }
            return ret;
        }

        #endregion Rainbow

        #region Pulse mode

        /// <summary>
        /// Refreshes all pulse data: the four per-zone reports in fixed order, then the shared
        /// extension, then the lens report. A failure stops the chain, so earlier reports may
        /// already hold new data.
        /// </summary>
        bool getPulseReport()
        {
            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            // Entry i of this table is the command for _pulseFeatureReports[i]; SetPulse and
            // GetPulse use the same index as the zone bit 1 << i.
            LedLightEffectCommand[] ledCmd = new LedLightEffectCommand[]{
                LedLightEffectCommand.PulseHeadLeft,
                    LedLightEffectCommand.PulseHeadRight,
                    LedLightEffectCommand.PulseWheel,
                    LedLightEffectCommand.PulseLogo
            }
            ;
            for (int i = 0; i < _pulseFeatureReports.Length; i++)
            {
                // A new report is built for each request, so anything left in the element from an
                // earlier call, including an unsent SetPulse edit, is discarded.
                _pulseFeatureReports[i] = new PulseFeatureReport { CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_GET_VALUE_CMD_GROUP, LedCommand = ledCmd[i] };
                // The ref passes the array element itself, so the device's answer is stored in the
                // cached report.
                ret = _hidDevice.SetAndGetFeature(ref _pulseFeatureReports[i], 10);
                if (!ret)
                {
                    break;
                }
                // 10 ms pause after each successful read, including the last one before the
                // extension request.
                Thread.Sleep(10);
            }
            if (ret)
            {
                _pulseExtFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_GET_VALUE_CMD_GROUP;
                _pulseExtFeatureReport.LedCommand = LedLightEffectCommand.PulseExt;
                ret = _hidDevice.SetAndGetFeature(ref _pulseExtFeatureReport, 5);
            }

            if (ret)
            {
                _pulseLensFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_GET_VALUE_CMD_GROUP;
                _pulseLensFeatureReport.LedCommand = LedLightEffectCommand.PulseLens;
                ret = _hidDevice.SetAndGetFeature(ref _pulseLensFeatureReport, 10);
            }
            return ret;
        }

        /// <summary>
        /// Set properties for pulse mode
        /// </summary>
        /// <param name="zones"></param>
        /// <param name="cycleTime"></param>
        /// <param name="groupColors"></param>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <param name="restart"></param>
        /// <param name="saveToHardware"></param>
        /// <returns></returns>
        public bool SetPulse(LedZone zones, ushort cycleTime, ARGB[] groupColors,
                        LedStartMode start, LedStopMode stop, ColorMode colorMode, uint colorNumber,
                        bool restart, bool saveToHardware = true)
        {
            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            // All six reports are read before editing, so zones outside the mask are written with
            // their current data.
            if (!getPulseReport())
            {
                return ret;
            }
            // Only bits 0 to 3 of zones are looked at, one per element of the per-zone array. Each
            // selected zone is written at once inside the loop, and the first failed write stops
            // it. If none of these bits is set, ret is still false, so nothing is written and
            // false is returned.
            for (int j = 0; j < _pulseFeatureReports.Length; j++)
            {
                LedZone testZone = (LedZone)(1 << j);
                if ((zones & testZone) == testZone)
                {
                    _pulseFeatureReports[j].CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP; // command direction
                    // The command is set again from the zone flag, not kept from getPulseReport.
                    _pulseFeatureReports[j].LedCommand = GetPulseLedCommandByZone(testZone);
                    _pulseFeatureReports[j].CycleTime = cycleTime;
                    // groupColors is copied, so later changes by the caller do not reach the
                    // cached report. A null array throws here when any of the four zones is
                    // selected.
                    _pulseFeatureReports[j].GroupColors = (ARGB[])groupColors.Clone();
                    _pulseExtFeatureReport.StartStopModes[j] = GetLedStartStopMode(start, stop);
                    _pulseExtFeatureReport.ColorModes[j] = colorMode;
                    // With saveToHardware false nothing is sent per zone, and the extension and
                    // lens reports below are not written either.
                    if (saveToHardware)
                        ret = _hidDevice.SetFeature(_pulseFeatureReports[j]);
                    else
                    {
                        // Without a device write, each selected zone counts as a success, so the
                        // loop goes on over all four.
                        ret = true;
                    }
                    if (!ret)
                    {
                        break;
                    }
                }
            }

            if (ret && saveToHardware)
            {
                // Start/stop and colour modes of all pulse zones go out in one extension write
                // after the per-zone reports.
                _pulseExtFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP; // command direction
                _pulseExtFeatureReport.LedCommand = LedLightEffectCommand.PulseExt;
                ret = _hidDevice.SetFeature(_pulseExtFeatureReport);
            }

            if (ret && saveToHardware)
            {
                _pulseLensFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP; // command direction
                _pulseLensFeatureReport.LedCommand = LedLightEffectCommand.PulseLens;
                // The lens report is shared by all zones, so colorNumber applies to the call as a
                // whole. The cast keeps only the low byte; for example, 260 becomes 4 in an
                // unchecked context.
                _pulseLensFeatureReport.Reserved = (byte)colorNumber;
                ret = _hidDevice.SetFeature(_pulseLensFeatureReport);
            }
            if (ret)
            { 
                // Passes restart through and switches the same mask to Pulse only after all the
                // pulse data is in place.
                ret = SetLightEffectMode(zones,  LedMode.Pulse, restart, saveToHardware);
            }
            return ret;
        }


        /// <summary>
        /// Maps one zone flag to its pulse command. A value holding several flags or none matches
        /// no case and falls back to PulseHeadLeft, which is why SetPulse passes the single-bit
        /// testZone.
        /// </summary>
        LedLightEffectCommand GetPulseLedCommandByZone(LedZone  testZone)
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
        /// Trigger counterpart of GetPulseLedCommandByZone, with the same fallback to the head-left
        /// command for any unmatched value.
        /// </summary>
        LedLightEffectCommand GetTriggerLedCommandByZone(LedZone testZone)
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
        /// Get led properties of pulse mode
        /// </summary>
        /// <param name="zones"></param>
        /// <param name="cycleTime"></param>
        /// <param name="groupColors"></param>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <param name="restart"></param>
        /// <param name="saveToHardware"></param>
        /// <returns></returns>
        public bool GetPulse(LedZone zone, ref ushort cycleTime, ref ARGB[] groupColors
            , ref LedStartMode start, ref LedStopMode stop, ref ColorMode colorMode, ref uint colorNumber)
        {
            bool ret = false;
            // getPulseReport runs the full six-read chain on every query, with its 10 ms pauses,
            // even though only one zone is returned.
            if (!getPulseReport())
                return ret;
            // Bit 4 has no pulse report, so only the first four zone bits are checked.
            for (int i = 0; i < _pulseFeatureReports.Length; i++)
            {
                LedZone testZone = (LedZone)(1 << i);
                if ((zone & testZone) == testZone)
                {
                    cycleTime = _pulseFeatureReports[i].CycleTime;
                    // The returned colours are a copy, so the caller may change them without
                    // touching the cached report.
                    groupColors = (ARGB[])_pulseFeatureReports[i].GroupColors.Clone();
                    start = GetLedStartMode(_pulseExtFeatureReport.StartStopModes[i]);
                    stop = GetLedStopMode(_pulseExtFeatureReport.StartStopModes[i]);
                    colorMode = _pulseExtFeatureReport.ColorModes[i];
                    ret = true;
                    // colorNumber comes from the shared lens report and is the same whichever zone
                    // is asked for.
                    colorNumber = _pulseLensFeatureReport.Reserved;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Set default led properties for Pulse mode
        /// </summary>
        /// <returns></returns>
        /// 
        public bool SetDefPulse()
        {

            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            // Same command order as getPulseReport, so element i again belongs to zone bit 1 << i.
            LedLightEffectCommand[] ledCmd = new LedLightEffectCommand[] {
                LedLightEffectCommand.PulseHeadLeft,
                    LedLightEffectCommand.PulseHeadRight,
                    LedLightEffectCommand.PulseWheel,
                    LedLightEffectCommand.PulseLogo
            };
            for (int i = 0; i < _pulseFeatureReports.Length; i++)
            {
                // For each zone the defaults are read with DEF and, after 10 ms, written back with
                // SET before the next zone is handled.
                _pulseFeatureReports[i] = new PulseFeatureReport { CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_DEF_VALUE_CMD_GROUP,  //3, default
                    LedCommand = ledCmd[i] };
                ret = _hidDevice.SetAndGetFeature(ref _pulseFeatureReports[i], 10);
                if (ret)
                {
                    Thread.Sleep(10);
                    _pulseFeatureReports[i].CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP; // command direction
                    ret = _hidDevice.SetFeature(_pulseFeatureReports[i]);
                }
                if (ret)
                {
                    Thread.Sleep(10);
                    // The lens report is written inside the loop, so it is sent once per zone.
                    // Each time Reserved is set to the fixed value 7, and the report is not read
                    // from the device first.
                    _pulseLensFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP; // command direction
                    _pulseLensFeatureReport.LedCommand = LedLightEffectCommand.PulseLens;
                    _pulseLensFeatureReport.Reserved = 7;
                    ret = _hidDevice.SetFeature(_pulseLensFeatureReport);
                }
                if (!ret)
                {
                    break;
                }
            }
            if (ret)
            {
                // The extension defaults are loaded only after all four zones succeeded, then
                // written back after a 10 ms pause.
                _pulseExtFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_DEF_VALUE_CMD_GROUP;  //3, default
                _pulseExtFeatureReport.LedCommand = LedLightEffectCommand.PulseExt;
                ret = _hidDevice.SetAndGetFeature(ref _pulseExtFeatureReport, 10);
            }
            if (ret)
            {
                Thread.Sleep(10);
                _pulseExtFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP;
                ret = _hidDevice.SetFeature(_pulseExtFeatureReport);
            }
            return ret;
        }

        #endregion Pulse mode

        #region Trigger mode

        /// <summary>
        /// Refreshes the four per-zone trigger reports and the shared trigger extension. A 50 ms
        /// pause precedes every per-zone read, so a complete refresh spends at least 200 ms
        /// sleeping.
        /// </summary>
        bool getTriggerReport()
        {
            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            LedLightEffectCommand[] ledCmd = new LedLightEffectCommand[]{
                LedLightEffectCommand.TriggerHeadLeft, 
                LedLightEffectCommand.TriggerHeadRight, 
                LedLightEffectCommand.TriggerWheel, 
                LedLightEffectCommand.TriggerLogo};

            for (int i = 0; i < _triggerFeatureReports.Length; i++)
            {
                Thread.Sleep(50);
                _triggerFeatureReports[i] = new TriggerFeatureReport
                {
                    CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_GET_VALUE_CMD_GROUP,
                    LedCommand = ledCmd[i]
                };
                // Passes 50 to SetAndGetFeature and stops at the first failed zone, so the
                // extension is read only when all four succeeded.
                ret = _hidDevice.SetAndGetFeature(ref _triggerFeatureReports[i], 50);
                if (!ret)
                {
                    break;
                }
            }
            if (ret)
            {
                _triggerExtFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_GET_VALUE_CMD_GROUP;
                _triggerExtFeatureReport.LedCommand = LedLightEffectCommand.TriggerExt;
                ret = _hidDevice.SetAndGetFeature(ref _triggerExtFeatureReport, 20);
            }
            return ret;
        }


        /// <summary>
        /// Set led properties for trigger mode
        /// </summary>
        /// <param name="zones"></param>
        /// <param name="stepUnit"></param>
        /// <param name="onTime"></param>
        /// <param name="offTime"></param>
        /// <param name="groupColors"></param>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <param name="colorMode"></param>
        /// <param name="saveToHardware"></param>
        /// <returns></returns>
        public bool SetTrigger(LedZone zones, byte stepUnit, 
            byte onTime, byte offTime, ARGB[] groupColors,
            LedStartMode start, LedStopMode stop, ColorMode colorMode, bool saveToHardware = true)
        {
            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            // All trigger reports are read first, so unselected zones are sent back with their
            // current step, timing and colours.
            if (!getTriggerReport())
            {
                return ret;
            }

            // Zone bits 0 to 3 select elements of the per-zone array, and each is written as soon
            // as it is edited. With none of these bits set, ret stays false and the method returns
            // false without writing.
            for (int j = 0; j < _triggerFeatureReports.Length; j++)
            {
                LedZone testZone = (LedZone)(1 << j);
                if ((zones & testZone) == testZone)
                {
                    _triggerFeatureReports[j].CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP; // command direction
                    _triggerFeatureReports[j].LedCommand = GetTriggerLedCommandByZone(testZone);
                    // stepUnit, onTime and offTime are stored as given; no range is checked here.
                    _triggerFeatureReports[j].StepUnit = stepUnit;
                    _triggerFeatureReports[j].OnTime = onTime;
                    _triggerFeatureReports[j].OffTime = offTime;
                    // Copied in the same way as the pulse colours; a null array throws when a zone
                    // is selected.
                    _triggerFeatureReports[j].GroupColors = (ARGB[])groupColors.Clone();
                    _triggerExtFeatureReport.StartStopModes[j] = GetLedStartStopMode(start, stop);
                    _triggerExtFeatureReport.ColorModes[j] = colorMode;
                    if (saveToHardware)
                        ret = _hidDevice.SetFeature(_triggerFeatureReports[j]);
                    else
                    {
                        // Without a device write, each selected zone counts as a success and the
                        // loop continues.
                        ret = true;
                    }
                    if (!ret)
                    {
                        break;
                    }
                }
            }

            if (ret && saveToHardware)
            {
                _triggerExtFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP; // command direction
                _triggerExtFeatureReport.LedCommand = LedLightEffectCommand.TriggerExt;
                ret = _hidDevice.SetFeature(_triggerExtFeatureReport);
            }
            if (ret)
            {
                // Trigger always switches with restart false, since this method takes no restart
                // parameter.
                ret = SetLightEffectMode(zones, LedMode.Trigger, false, saveToHardware);
            }
            return ret;
        }

        /// <summary>
        /// Get led properties for trigger mode
        /// </summary>
        /// <param name="zones"></param>
        /// <param name="stepUnit"></param>
        /// <param name="onTime"></param>
        /// <param name="offTime"></param>
        /// <param name="groupColors"></param>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <param name="colorMode"></param>
        /// <returns></returns>
        public bool GetTrigger(LedZone zone, ref byte stepUnit
            , ref byte onTime, ref byte offTime, ref ARGB[] groupColors
            , ref LedStartMode start, ref LedStopMode stop, ref ColorMode colorMode)
        {
            bool ret = false;
            if (!getTriggerReport())
            {
                return ret;
            }

            // The lowest selected zone bit picks index i, which is used both for the per-zone
            // array and for the extension slot.
            for (int i = 0; i < (int)KeyConstant.LIGHT_EFFECT_ZONE_NUMBER; i++)
            {
                LedZone testZone = (LedZone)(1 << i);
                if ((zone & testZone) == testZone)
                {
                    stepUnit = _triggerFeatureReports[i].StepUnit;
                    onTime = _triggerFeatureReports[i].OnTime;
                    offTime = _triggerFeatureReports[i].OffTime;
                    // The colours are handed back as a copy of the cached array.
                    groupColors = (ARGB[])_triggerFeatureReports[i].GroupColors.Clone();
                    start = GetLedStartMode(_triggerExtFeatureReport.StartStopModes[i]);
                    stop = GetLedStopMode(_triggerExtFeatureReport.StartStopModes[i]);
                    colorMode = _triggerExtFeatureReport.ColorModes[i];
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Set led default trigger mode properties
        /// </summary>
        /// <returns></returns>
        /// 
        public bool SetDefTrigger()
        {

            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            LedLightEffectCommand[] ledCmd = new LedLightEffectCommand[]{
                LedLightEffectCommand.TriggerHeadLeft, 
                LedLightEffectCommand.TriggerHeadRight, 
                LedLightEffectCommand.TriggerWheel,
                LedLightEffectCommand.TriggerLogo};
            for (int i = 0; i < _triggerFeatureReports.Length; i++)
            {
                // Each zone's trigger defaults are read with DEF and, after 20 ms, written back
                // with SET; the first failure ends the loop.
                _triggerFeatureReports[i] = new TriggerFeatureReport { CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_DEF_VALUE_CMD_GROUP, LedCommand = ledCmd[i] };
                ret = _hidDevice.SetAndGetFeature(ref _triggerFeatureReports[i], 20);
                if (ret)
                {
                    Thread.Sleep(20);
                    _triggerFeatureReports[i].CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP; // command direction
                    ret = _hidDevice.SetFeature(_triggerFeatureReports[i]);
                }
                if (!ret)
                {
                    break;
                }
            }
            if (ret)
            {
                // The extension defaults are read once all zones succeeded, and written back after
                // a 5 ms pause.
                _triggerExtFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_DEF_VALUE_CMD_GROUP;
                _triggerExtFeatureReport.LedCommand = LedLightEffectCommand.TriggerExt;
                ret = _hidDevice.SetAndGetFeature(ref _triggerExtFeatureReport, 10);
            }
            if (ret)
            {
                Thread.Sleep(5);
                _triggerExtFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP;
                ret = _hidDevice.SetFeature(_triggerExtFeatureReport);
            }
            return ret;
        }
        #endregion Trigger mode



        #region Heartbeat mode

        /// <summary>
        /// Reads the heartbeat report, then its extension only if the first read succeeded.
        /// </summary>
        bool getHeartbeatReport()
        {
            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            _heartbeatFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_GET_VALUE_CMD_GROUP;
            _heartbeatFeatureReport.LedCommand = LedLightEffectCommand.Heartbeat;
            ret = _hidDevice.SetAndGetFeature(ref _heartbeatFeatureReport, 5);

            if (ret)
            {
                _heartbeatExtFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_GET_VALUE_CMD_GROUP;
                _heartbeatExtFeatureReport.LedCommand = LedLightEffectCommand.HeartbeatExt;
                ret = _hidDevice.SetAndGetFeature(ref _heartbeatExtFeatureReport, 5);
            }
            return ret;
        }

        /// <summary>
        /// Set led properties for heartbeat mode
        /// </summary>
        /// <param name="zones"></param>
        /// <param name="zoneColor"></param>
        /// <param name="cycleTime"></param>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <param name="saveToHardware"></param>
        /// <returns></returns>
        public bool SetHeartbeat(LedZone zones, byte cycleTime, RGB zoneColor,
            LedStartMode start, LedStopMode stop, bool restart, bool saveToHardware = true)
        {
            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            if (!getHeartbeatReport())
            {
                return ret;
            }
            _heartbeatFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP;// command direction
            _heartbeatFeatureReport.LedCommand = LedLightEffectCommand.Heartbeat;

            for (int i = 0; i < (int)KeyConstant.LIGHT_EFFECT_ZONE_NUMBER; i++)
            {
                LedZone testZone = (LedZone)(1 << i);
                if ((zones & testZone) == testZone)
                {
                    // The byte cycleTime is stored in the Brightness field of each selected zone's
                    // colour entry, with only the red, green and blue channels of zoneColor copied
                    // next to it. Example: cycleTime 40 with colour (255, 0, 0) leaves
                    // ZoneColors[i] holding Brightness 40, Red 255, Green 0 and Blue 0.
                    _heartbeatFeatureReport.ZoneColors[i].Brightness = cycleTime;
                    _heartbeatFeatureReport.ZoneColors[i].Red = zoneColor.Red;
                    _heartbeatFeatureReport.ZoneColors[i].Green = zoneColor.Green;
                    _heartbeatFeatureReport.ZoneColors[i].Blue = zoneColor.Blue;
                    // Start/stop lives in the extension at the same index, and nothing else in the
                    // extension is changed.
                    _heartbeatExtFeatureReport.StartStopModes[i] = GetLedStartStopMode(start, stop);
                }
            }
            ret = true;
            // The main report is written first and the extension only if that succeeded, as in
            // SetBreathing.
            if (saveToHardware == true)
            {
                ret = _hidDevice.SetFeature(_heartbeatFeatureReport);
                if (ret)
                {
                    _heartbeatExtFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP;// command direction
                    _heartbeatExtFeatureReport.LedCommand = LedLightEffectCommand.HeartbeatExt;
                    ret = _hidDevice.SetFeature(_heartbeatExtFeatureReport);
                }
            }
            // Switches the mask to Heartbeat with the caller's restart flag once both writes have
            // succeeded or were skipped.
            if (ret)
                ret = SetLightEffectMode(zones, LedMode.Heartbeat, restart, saveToHardware);

            return ret;
        }

         /// <summary>
        /// Get led properties for heartbeat mode
        /// </summary>
        /// <param name="zones"></param>
        /// <param name="zoneColor"></param>
        /// <param name="cycleTime"></param>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <returns></returns>
        public bool GetHeartbeat(LedZone zone, ref byte cycleTime, ref RGB zoneColor,
           ref LedStartMode start, ref LedStopMode stop)
        {

            bool ret = false;
            if (!getHeartbeatReport())
            {
                return ret;
            }

            for (int i = 0; i < (int)KeyConstant.LIGHT_EFFECT_ZONE_NUMBER; i++)
            {
                LedZone testZone = (LedZone)(1 << i);
                if ((zone & testZone) == testZone)
                {
                    // cycleTime is read back from the Brightness field where SetHeartbeat put it,
                    // and zoneColor gets only its red, green and blue fields set.
                    cycleTime = _heartbeatFeatureReport.ZoneColors[i].Brightness;
                    zoneColor.Red =  _heartbeatFeatureReport.ZoneColors[i].Red;;
                    zoneColor.Green =  _heartbeatFeatureReport.ZoneColors[i].Green;;
                    zoneColor.Blue =  _heartbeatFeatureReport.ZoneColors[i].Blue;;
                    start = GetLedStartMode(_heartbeatExtFeatureReport.StartStopModes[i]);
                    stop = GetLedStopMode(_heartbeatExtFeatureReport.StartStopModes[i]);
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Set default led properties for heartbeat mode
        /// </summary>
        /// <returns></returns>
        public bool SetDefHeartbeat()
        {

            bool ret = false;
            if (!_hidDevice.IsInitialized)
                return ret;
            // Unlike SetDefaultBreathing, each report is read with DEF and written back with SET
            // before the next one is touched: the main report first, then the extension, each
            // write after a 5 ms pause.
            _heartbeatFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_DEF_VALUE_CMD_GROUP;  // default
            _heartbeatFeatureReport.LedCommand = LedLightEffectCommand.Heartbeat;
            ret = _hidDevice.SetAndGetFeature(ref _heartbeatFeatureReport, 5);
            if (ret)
            {
                Thread.Sleep(5);
                _heartbeatFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP; // command direction
                ret = _hidDevice.SetFeature(_heartbeatFeatureReport);
            }
            if (ret)
            {
                _heartbeatExtFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_DEF_VALUE_CMD_GROUP;  // default
                _heartbeatExtFeatureReport.LedCommand = LedLightEffectCommand.HeartbeatExt;
                ret = _hidDevice.SetAndGetFeature(ref _heartbeatExtFeatureReport, 5);
            }
            if (ret)
            {
                Thread.Sleep(5);
                _heartbeatExtFeatureReport.CommandDirection = (byte)KeyConstant.REPORT_PAYLOAD_SET_VALUE_CMD_GROUP;
                ret = _hidDevice.SetFeature(_heartbeatExtFeatureReport);
            }
            return ret;
        }
        #endregion Heartbeat mode


        #endregion Intrusive effects


    }
}
