/*
 * Controls the light effects of four zones over HID feature reports. It keeps one cached report
 * object per effect and reuses it for every read and write. Each effect setter first reads the
 * current report with direction 1 so zones outside the given bitmask keep their device values,
 * then patches the selected zone slots and sends the report with direction 2; only after that does
 * it switch those zones' mode through SetLightEffectMode. Getters re-read the device and return
 * the slot of the lowest zone bit set. The SetDefault methods read values with direction 3 and
 * write them back with direction 2, pausing a few milliseconds between transfers.
 */
using EDispHid;
using System.Threading;

//--------------------------------------------------------------------------------------
// FileName: Led.cs
// Summary: Provides LED related feature
// Reference:LED Light Effect Programming Guide, Mouse MCU specification
//--------------------------------------------------------------------------------------

namespace ZensaLix
{
    namespace Hardwares
    {
        namespace X15
        {

            /// <summary>
            /// LED related feature
            /// </summary>
            public class Led
            {
                /// <summary>
                /// Every transfer goes through this handle. All report fields below are caches of
                /// the last report read from it or staged for it, so consecutive calls on one
                /// instance share state. A call can see or overwrite what an earlier call left
                /// behind. A null handle is not rejected and fails with a NullReferenceException on
                /// the first IsInitialized check.
                /// </summary>
                private readonly IHidDevice _hidDevice;

                //ModeFeature
                private LedLightEffectModeFeatureReport _ledModeFeatureReport 
                    = new LedLightEffectModeFeatureReport();

                //StaticOnFeature
                private StaticOnFeatureReport _staticOnFeatureReport 
                    = new StaticOnFeatureReport();

                //BreathingFeature
                private BreathingFeatureReport _breathingFeatureReport 
                    = new BreathingFeatureReport();
                /// <summary>
                /// Breathing settings are split over two reports. The main one holds colors and
                /// cycle times, and this one holds the per-zone start/stop modes and color modes.
                /// The constructor argument fixes its command, yet every transfer below still
                /// reassigns LedCommand before sending.
                /// </summary>
                private LightEffectExtFeatureReport _breathingExtFeatureReport 
                    = new LightEffectExtFeatureReport(LedLightEffectCommand.BreathingExt);

                //RainbowFeature
                private RainbowFeatureReport _rainbowFeatureReport 
                    = new RainbowFeatureReport();

                //PulseFeature
                private PulseFeatureReport[] _pulseFeatureReports 
                    = new PulseFeatureReport[4];
                /// <summary>
                /// Holds the pulse lens command. Its Reserved byte carries the color number given
                /// to SetPulse. It is read and written after the four per-zone pulse reports in the
                /// array above, whose index i serves zone bit 1 &lt;&lt; i.
                /// </summary>
                private PulseFeatureReport _pulseLensFeatureReport 
                    = new PulseFeatureReport();
                /// <summary>
                /// Pulse start/stop modes and color modes for all four zones live in this single
                /// report rather than in the per-zone reports. It is therefore sent once, after the
                /// zone reports.
                /// </summary>
                private LightEffectExtFeatureReport _pulseExtFeatureReport 
                    = new LightEffectExtFeatureReport(LedLightEffectCommand.PulseExt);

                //TriggerFeature
                private TriggerFeatureReport[] _triggerFeatureReports 
                    = new TriggerFeatureReport[4];
                /// <summary>
                /// Like the pulse extension, this holds start/stop and color modes for all four
                /// trigger zones. It is read after the four zone reports and written after them.
                /// </summary>
                private LightEffectExtFeatureReport _triggerExtFeatureReport 
                    = new LightEffectExtFeatureReport(LedLightEffectCommand.TriggerExt);

                //HeartbeatFeature
                private HeartbeatFeatureReport _heartbeatFeatureReport 
                    = new HeartbeatFeatureReport();
                /// <summary>
                /// For heartbeat, only the StartStopModes slots of this extension are touched. The
                /// color and cycle time stay in the main heartbeat report.
                /// </summary>
                private LightEffectExtFeatureReport _heartbeatExtFeatureReport 
                    = new LightEffectExtFeatureReport(LedLightEffectCommand.HeartbeatExt);

                /// <summary>
                /// Constructor
                /// </summary>
                /// <param name="hidDevice">IHidDevice instance</param>
                public Led(IHidDevice hidDevice)
                {
                    // No device I/O happens here. IsInitialized is checked on each call instead,
                    // so an instance built before the device is ready works once it becomes ready.
                    _hidDevice = hidDevice;
                }

                //get LedStartStopMode from LedStartMode and LedStopMode
                private LedStartStopMode GetLedStartStopMode(LedStartMode start,
                  LedStopMode stop)
                {
                    LedStartStopMode mode;

                    // Flattens the separate start and stop choices into one of six combined
                    // values, the form stored per zone in the reports. Because default shares its
                    // case with WithProfile, an unknown start is treated as WithProfile. For
                    // example, (OnKeyPressed, OnKeyReleased) gives
                    // StartOnKeyPressedAndStopOnKeyReleased, and (WithProfile, Never) gives
                    // StartWithProfileAndNeverStop.
                    switch (start)
                    {
                        case LedStartMode.WithProfile:
                        default:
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
                                // An unknown stop value in the profile branch falls back to never
                                // stopping.
                                default:
                                    mode = LedStartStopMode.StartWithProfileAndNeverStop;
                                    break;
                            }
                            break;
                        // This branch mirrors the profile block above. Here an unknown stop falls
                        // back to StartOnKeyPressedAndNverStop rather than to the profile variant.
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
                    }

                    // mode is assigned on every path because both inner switches have defaults and
                    // the outer default joins the first branch.
                    return mode;
                }

                //get LedStartMode from LedStartStopMode
                private LedStartMode GetLedStartMode(LedStartStopMode startStop)
                {
                    LedStartMode start;

                    // Inverse of GetLedStartStopMode for the start half. KeepBeforeSetting is
                    // never produced by GetLedStartStopMode and reads back as WithProfile, so a
                    // get-then-set round trip turns it into StartWithProfileAndNeverStop.
                    switch (startStop)
                    {
                        case LedStartStopMode.KeepBeforeSetting:
                        case LedStartStopMode.StartWithProfileAndNeverStop:
                        case LedStartStopMode.StartWithProfileAndStopOnKeyPressed:
                        case LedStartStopMode.StartWithProfileAndStopOnKeyReleased:
                            start = LedStartMode.WithProfile;
                            break;
                        case LedStartStopMode.StartOnKeyPressedAndNverStop:
                        case LedStartStopMode.StartOnKeyPressedAndStopOnKeyPressed:
                        case LedStartStopMode.StartOnKeyPressedAndStopOnKeyReleased:
                            start = LedStartMode.OnKeyPressed;
                            break;
                        default:
                            start = LedStartMode.WithProfile;
                            break;
                    }

                    return start;
                }

                //get LedStopMode from LedStartStopMode
                private LedStopMode GetLedStopMode(LedStartStopMode startStop)
                {
                    LedStopMode stop;

                    // Stop half of the inverse. KeepBeforeSetting and unknown values read as
                    // Never, which pairs with the WithProfile start above and gives the same
                    // round-trip result.
                    switch (startStop)
                    {
                        case LedStartStopMode.KeepBeforeSetting:
                        case LedStartStopMode.StartWithProfileAndNeverStop:
                        case LedStartStopMode.StartOnKeyPressedAndNverStop:
                            stop = LedStopMode.Never;
                            break;
                        case LedStartStopMode.StartWithProfileAndStopOnKeyPressed:
                        case LedStartStopMode.StartOnKeyPressedAndStopOnKeyPressed:
                            stop = LedStopMode.OnKeyPressed;
                            break;
                        case LedStartStopMode.StartWithProfileAndStopOnKeyReleased:
                        case LedStartStopMode.StartOnKeyPressedAndStopOnKeyReleased:
                            stop = LedStopMode.OnKeyReleased;
                            break;
                        default:
                            stop = LedStopMode.Never;
                            break;
                    }

                    return stop;
                }


                /// <summary>
                /// Get the default LED light mode (not current LED light mode) for given zone using feature (ReportID 0x5 direction 3)
                /// </summary>
                /// <returns>success?</returns>
                public bool GetDefaultLightEffectMode()
                {
                    // Only fills the shared mode cache and returns whether the transfer worked;
                    // the values themselves are not handed back. SetLightEffectMode reads the
                    // current modes into this same field before it writes.
                    bool result = false;

                    // Returns false without touching the cache when the device is not ready.
                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    // Direction and command are set on every call because other methods leave the
                    // shared report holding direction 1 or 2 from their last transfer.
                    _ledModeFeatureReport.CommandDirection = 3;
                    _ledModeFeatureReport.LedCommand = LedLightEffectCommand.Mode;
                    // The report goes by reference so the call can fill the cached object with the
                    // device's answer.
                    result = _hidDevice.SetAndGetFeature(ref _ledModeFeatureReport,
                      5);

                    return result;
                }

                //Get current LED light mode using feature (ReportID 0x5 direction 1)
                private bool getLightEffectModeReport()
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    // Refreshes the cached mode slots of all four zones. SetLightEffectMode and
                    // GetLightEffectMode both start from this read, so neither works from stale
                    // cache contents.
                    _ledModeFeatureReport.CommandDirection = 1;
                    _ledModeFeatureReport.LedCommand = LedLightEffectCommand.Mode;
                    result = _hidDevice.SetAndGetFeature(ref _ledModeFeatureReport,
                                                          5);

                    return result;
                }

                //Set LED light mode using feature (ReportID 0x5 direction 2)
                private bool SetLightEffectMode(LedZone zones, LedMode ledMode, bool restart,
                  bool saveToHardware=true)
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    // The whole four-slot mode report is sent back. Reading the current modes
                    // first therefore keeps zones outside the mask at their device mode instead of
                    // whatever the cache last held.
                    if (!getLightEffectModeReport())
                    {
                        return result;
                    }

                    // Command and direction are reassigned after the read because the read left
                    // direction 1 in the report. Without this the write would go out as a read
                    // request.
                    _ledModeFeatureReport.LedCommand = LedLightEffectCommand.Mode;
                    _ledModeFeatureReport.CommandDirection = 2;

                    // Bit i of zones selects slot i. With zones = 5 (bits 1 and 4), slots 0 and 2
                    // get ledMode while slots 1 and 3 keep the values just read. Bits above the
                    // lowest four are never examined.
                    for (int i = 0; i < 4; i++)
                    {
                        LedZone zone = (LedZone)(byte)(1 << i);
                        if ((zones & zone) == zone)
                        {
                            _ledModeFeatureReport.LedModes[i] = ledMode;
                        }
                    }

                    // Restart is sent as a byte flag, 1 or 0, inside the same report as the modes,
                    // so the mode change and its restart request travel together.
                    _ledModeFeatureReport.Restart = (byte)(restart ? 1 : 0);

                    // With saveToHardware false the change stays only in the cache and the method
                    // still reports success, even though the read above already talked to the
                    // device.
                    result = true;

                    if (saveToHardware)
                    {
                        result = _hidDevice.SetFeature(_ledModeFeatureReport);
                    }
                    

                    return result;
                }

                /// <summary>
                /// Get LED light mode using feature (ReportID 0x5 direction 1)
                /// </summary>
                /// <param name="zone">Display zone</param>
                /// <param name="ledMode">Light mode</param>
                /// <returns>success?</returns>
                public bool GetLightEffectMode(LedZone zone, ref LedMode ledMode)
                {
                    bool result = false;

                    // There is no IsInitialized check here because getLightEffectModeReport
                    // performs it and returns false.
                    if (!getLightEffectModeReport())
                    {
                        return result;
                    }

                    // The first set bit wins: zone = 12 (bits 4 and 8) returns slot 2. A mask with
                    // none of the lowest four bits set leaves ledMode untouched and returns false,
                    // even though the read succeeded.
                    for (int i = 0; i < 4; i++)
                    {
                        LedZone temp = (LedZone)(byte)(1 << i);
                        if ((zone & temp) == temp)
                        {
                            ledMode = _ledModeFeatureReport.LedModes[i];
                            result = true;
                            break;
                        }
                    }

                    return result;
                }

                /// <summary>
                /// Get current LED light mode which one is default one using feature
                /// (ReportID 0x5 direction 3)
                /// </summary>
                /// <returns>success?</returns>
                public bool GetLifgtEffectDefaultMode()
                {
                    // Issues the same direction 3 request as GetDefaultLightEffectMode. It fills
                    // the shared mode cache with those values and returns only whether the
                    // transfer worked.
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    _ledModeFeatureReport.CommandDirection = 3;
                    _ledModeFeatureReport.LedCommand = LedLightEffectCommand.Mode;
                    result = _hidDevice.SetAndGetFeature(ref _ledModeFeatureReport,
                      5);

                    return result;
                }

                /// <summary>
                /// Turn LED off using feature (ReportID 0x5 direction 2)
                /// </summary>
                /// <param name="zones">the zone need to be turned off</param>
                /// <returns>success?</returns>
                public bool SetStaticOff(LedZone zones)
                {
                    // Changes only the mode of the given zones to Off. The static-on color and
                    // start/stop settings are not sent, restart is always false, and the mode
                    // report is always written.
                    return SetLightEffectMode(zones, LedMode.Off, false);
                }
                

                //Get Static_On light effect using feature (ReportID 0x5 direction 1)
                private bool getStaticOnReport()
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    // Pulls all four zones' colors and start/stop modes into the shared static-on
                    // cache. SetStaticOn patches that cache and GetStaticOn reads it.
                    _staticOnFeatureReport.CommandDirection = 1;
                    _staticOnFeatureReport.LedCommand = LedLightEffectCommand.StaticOn;
                    result = _hidDevice.SetAndGetFeature(ref _staticOnFeatureReport,
                      5);

                    return result;
                }

                //set static_on light effect
                /// <summary>
                /// Set Static_On light effect using feature (ReportID 0x5 direction 2)
                /// </summary>
                /// <param name="zones">the zone need to set</param>
                /// <param name="zoneColor">color of argb</param>
                /// <param name="start">begin to start</param>
                /// <param name="stop">stop</param>
                /// <param name="saveToHardware">save</param>
                /// <returns>success?</returns>
                public bool SetStaticOn(LedZone zones, ARGB zoneColor,
                  LedStartMode start, LedStopMode stop, bool saveToHardware = true)
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    // The report is read first so zones outside the mask are resent with their
                    // current color and start/stop mode.
                    if (!getStaticOnReport())
                    {
                        return result;
                    }

                    // Switching to direction 2 after the read turns the refreshed report into a
                    // write.
                    _staticOnFeatureReport.CommandDirection = 2;
                    _staticOnFeatureReport.LedCommand = LedLightEffectCommand.StaticOn;

                    // Every selected zone gets the same color and the same combined start/stop
                    // value. For example, zones = 3 with OnKeyPressed and Never stores
                    // StartOnKeyPressedAndNverStop in slots 0 and 1 and leaves slots 2 and 3 as
                    // read.
                    for (int i = 0; i < 4; i++)
                    {
                        LedZone zone = (LedZone)(byte)(1 << i);
                        if ((zones & zone) == zone)
                        {
                            _staticOnFeatureReport.ZoneColors[i] = zoneColor;
                            _staticOnFeatureReport.StartStopModes[i] 
                                            = GetLedStartStopMode(start, stop);
                        }
                    }
                    // Success is assumed when not saving, so the mode step below still runs and
                    // stages StaticOn in the mode cache.
                    result = true;
                    if (saveToHardware == true)
                    {
                        result = _hidDevice.SetFeature(_staticOnFeatureReport);
                    }
                    
                    // The mode switch follows only a successful parameter write, so zones are not
                    // put into StaticOn when their colors failed to reach the device. Restart is
                    // always false for this effect.
                    if (result)
                    {
                        result=SetLightEffectMode(zones, LedMode.StaticOn, false, saveToHardware);
                    }

                    return result;
                }


                /// <summary>
                /// Get Static_On light effect using feature (ReportID 0x5 direction 1)
                /// </summary>
                /// <param name="zone">the zone need to get</param>
                /// <param name="zoneColor">color of argb</param>
                /// <param name="start">begin to start</param>
                /// <param name="stop">stop</param>
                /// <returns>success?</returns>
                public bool GetStaticOn(LedZone zone, ref ARGB zoneColor,
                  ref LedStartMode start, ref LedStopMode stop)
                {
                    bool result = false;

                    if (!getStaticOnReport())
                    {
                        return result;
                    }

                    // Color and the split start/stop values come from the lowest selected zone
                    // slot. The stored combined value is decoded by GetLedStartMode and
                    // GetLedStopMode.
                    for (int i = 0; i < 4; i++)
                    {
                        LedZone temp = (LedZone)(byte)(1 << i);
                        if ((zone & temp) == temp)
                        {
                            zoneColor = _staticOnFeatureReport.ZoneColors[i];
                            start = GetLedStartMode(_staticOnFeatureReport.StartStopModes[i]);
                            stop = GetLedStopMode(_staticOnFeatureReport.StartStopModes[i]);
                            result = true;
                            break;
                        }
                    }

                    return result;
                }


                /// <summary>
                /// Set the default LED light mode
                /// </summary>
                /// <returns>success?</returns>
                public bool SetDefaultStaticOn()
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    // Reads the static-on settings with direction 3 into the shared cache, then
                    // sends that same report back with direction 2. The mode report is not
                    // touched, so the zones' current mode stays as it was.
                    _staticOnFeatureReport.CommandDirection = 3;
                    _staticOnFeatureReport.LedCommand = LedLightEffectCommand.StaticOn;
                    result = _hidDevice.SetAndGetFeature(ref _staticOnFeatureReport,
                          5);
                    //need put a delay here
                    if (result)
                    {
                        // The write happens only if the read succeeded, after a 5 ms pause. The
                        // command is set again even though the read already set it.
                        Thread.Sleep(5);
                        _staticOnFeatureReport.CommandDirection = 2;
                        _staticOnFeatureReport.LedCommand = LedLightEffectCommand.StaticOn;
                        result = _hidDevice.SetFeature(_staticOnFeatureReport);
                    }

                    return result;
                }

                //Get breathing report from lightEffect
                private bool getBreathingReport()
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    _breathingFeatureReport.CommandDirection = 1;
                    _breathingFeatureReport.LedCommand = LedLightEffectCommand.Breathing;
                    // Breathing settings span two reports, so both are read, main first. The
                    // extension read runs only after the main read succeeds, and a failure in
                    // either makes the whole read fail.
                    result = _hidDevice.SetAndGetFeature(ref _breathingFeatureReport, 5);

                    if (result)
                    {
                        _breathingExtFeatureReport.CommandDirection
                          = 1;
                        _breathingExtFeatureReport.LedCommand
                          = LedLightEffectCommand.BreathingExt;
                        result = _hidDevice.SetAndGetFeature(ref _breathingExtFeatureReport,
                          5);
                    }

                    return result;
                }

                /// <summary>
                /// Set Breathing light effect
                /// </summary>
                /// <param name="zones">the zone need to set</param>
                /// <param name="zoneColor1">Start color of breathing mode</param>
                /// <param name="zoneColor2">End color of breathing mode</param>
                /// <param name="cycleTime">cycle time</param>
                /// <param name="start">begin to start</param>
                /// <param name="stop">stop</param>
                /// <param name="colorMode">Single/random color</param>
                /// <param name="restart">apply</param>
                /// <param name="saveToHardware">save</param>
                /// <returns>success?</returns>
                public bool SetBreathing(LedZone zones, ARGB zoneColor1,
                  RGB zoneColor2, ushort cycleTime, LedStartMode start,
                  LedStopMode stop, ColorMode colorMode, bool restart, bool saveToHardware=true)
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    // Both breathing reports are refreshed so unselected zones are resent
                    // unchanged.
                    if (!getBreathingReport())
                    {
                        return result;
                    }

                    // Only the main report is switched to direction 2 here. The extension report
                    // keeps direction 1 from the read until just before its own write.
                    _breathingFeatureReport.LedCommand = LedLightEffectCommand.Breathing;
                    _breathingFeatureReport.CommandDirection = 2;

                    // Colors and cycle time go into the main report, and the start/stop and color
                    // modes go into the extension. The same bitmask drives both, so zones = 8
                    // updates only slot 3 of each report.
                    for (int i = 0; i < 4; i++)
                    {
                        LedZone zone = (LedZone)(byte)(1 << i);
                        if ((zones & zone) == zone)
                        {
                            _breathingFeatureReport.ZoneColors1[i] = zoneColor1;
                            _breathingFeatureReport.ZoneColors2[i] = zoneColor2;
                            _breathingFeatureReport.ZoneTimes[i] = cycleTime;
                            _breathingExtFeatureReport.StartStopModes[i]
                            = GetLedStartStopMode(start, stop);
                            _breathingExtFeatureReport.ColorModes[i] = colorMode;
                        }
                    }
                    result = true;
                    // The main report is written before the extension, and the extension write is
                    // skipped when the main write fails. If the extension write fails, the new
                    // colors have already gone out but the mode switch below is skipped.
                    if (saveToHardware == true)
                    {
                        result = _hidDevice.SetFeature(_breathingFeatureReport);

                        if (result == true)
                        {
                            _breathingExtFeatureReport.CommandDirection = 2;
                            _breathingExtFeatureReport.LedCommand = LedLightEffectCommand.BreathingExt;
                            result = _hidDevice.SetFeature(_breathingExtFeatureReport);
                        }
                    }

                    // restart reaches the device only here, through the mode report, after both
                    // parameter reports were handled.
                    if (result)
                    {
                        result=SetLightEffectMode(zones, LedMode.Breathing, restart , saveToHardware);
                    }

                    return result;
                }

                /// <summary>
                /// Get Breathing light effect
                /// </summary>
                /// <param name="zone">the zone need to set</param>
                /// <param name="zoneColor1">Start color of breathing mode</param>
                /// <param name="zoneColor2">End color of breathing mode</param>
                /// <param name="cycleTime">cycle time</param>
                /// <param name="start">begin to start</param>
                /// <param name="stop">stop</param>
                /// <param name="colorMode">Single/random color</param>
                /// <returns>success?</returns>
                public bool GetBreathing(LedZone zone, ref ARGB zoneColor1,
                  ref RGB zoneColor2, ref ushort cycleTime, ref LedStartMode start,
                  ref LedStopMode stop, ref ColorMode colorMode)
                {
                    bool result = false;

                    if (!getBreathingReport())
                    {
                        return result;
                    }

                    // Values from both cached reports are merged for the lowest selected zone.
                    // Nothing is copied out unless one of the lowest four bits is set.
                    for (int i = 0; i < 4; i++)
                    {
                        LedZone temp = (LedZone)(byte)(1 << i);
                        if ((zone & temp) == temp)
                        {
                            zoneColor1 = _breathingFeatureReport.ZoneColors1[i];
                            zoneColor2 = _breathingFeatureReport.ZoneColors2[i];
                            cycleTime = _breathingFeatureReport.ZoneTimes[i];
                            start = GetLedStartMode(_breathingExtFeatureReport.StartStopModes[i]);
                            stop = GetLedStopMode(_breathingExtFeatureReport.StartStopModes[i]);
                            colorMode = _breathingExtFeatureReport.ColorModes[i];
                            result = true;
                            break;
                        }
                    }

                    return result;
                }
                
                
                /// <summary>
                /// Set the default Breathing mode
                /// </summary>
                /// <returns>success?</returns>
                public bool SetDefaultBreathing()
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }
                    // Reads both breathing reports with direction 3 first, then writes each back
                    // with direction 2, main before extension, with a 5 ms pause before each
                    // write.
                    _breathingFeatureReport.CommandDirection = 3;
                    _breathingFeatureReport.LedCommand = LedLightEffectCommand.Breathing;
                    result = _hidDevice.SetAndGetFeature(ref _breathingFeatureReport,
                      5);

                    if (result)
                    {
                        _breathingExtFeatureReport.CommandDirection
                          = 3;
                        _breathingExtFeatureReport.LedCommand
                          = LedLightEffectCommand.BreathingExt;
                        result = _hidDevice.SetAndGetFeature(ref _breathingExtFeatureReport,
                          5);
                    }

                    // Direction is switched to 2 even when a read failed. The write itself is
                    // gated on result, so a failed read sends nothing.
                    _breathingFeatureReport.CommandDirection = 2;
                    if (result)
                    {
                        Thread.Sleep(5);
                        result = _hidDevice.SetFeature(_breathingFeatureReport);
                    }

                    // The extension write follows only a successful main write.
                    _breathingExtFeatureReport.CommandDirection = 2;
                    if (result)
                    {
                        Thread.Sleep(5);
                        result=_hidDevice.SetFeature(_breathingExtFeatureReport);
                    }

                    return result;
                }

                //Get Rainbow report from lightEffect
                private bool getRainbowReport()
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    // Rainbow uses a single report that carries each zone's cycle time, brightness
                    // and start/stop mode, so one read covers everything SetRainbow needs.
                    _rainbowFeatureReport.CommandDirection = 1;
                    _rainbowFeatureReport.LedCommand = LedLightEffectCommand.Rainbow;
                    result = _hidDevice.SetAndGetFeature(ref _rainbowFeatureReport,
                      5);

                    return result;
                }

                /// <summary>
                /// Set Rainbow
                /// </summary>
                /// <param name="zones">the zone need to set</param>
                /// <param name="cycleTime">One cycle time</param>
                /// <param name="brightness">Light brightness</param>
                /// <param name="start">begin to start</param>
                /// <param name="stop">stop</param>
                /// <param name="restart">apply</param>
                /// <param name="saveToHardware"> save</param>
                /// <returns>success?</returns>
                public bool SetRainbow(LedZone zones, ushort cycleTime, 
                  byte brightness, LedStartMode start, LedStopMode stop, 
                  bool restart, bool saveToHardware=true)
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    // Reading first keeps the cycle time, brightness and start/stop values of
                    // unselected zones as they are on the device.
                    if (!getRainbowReport())
                    {
                        return result;
                    }

                    _rainbowFeatureReport.CommandDirection = 2;
                    _rainbowFeatureReport.LedCommand = LedLightEffectCommand.Rainbow;

                    // ZoneParams slots are updated in place. For example, zones = 2 with cycleTime
                    // 3000 and brightness 128 changes only slot 1 and leaves the other three as
                    // read.
                    for (int i = 0; i < 4; i++)
                    {
                        LedZone zone = (LedZone)(byte)(1 << i);
                        if ((zones & zone) == zone)
                        {
                            _rainbowFeatureReport.ZoneParams[i].CycleTime = cycleTime;
                            _rainbowFeatureReport.ZoneParams[i].Brightness = brightness;
                            _rainbowFeatureReport.StartStopModes[i] 
                            = GetLedStartStopMode(start, stop);
                        }
                    }

                    // Success is assumed when not saving, so the mode is still staged in its
                    // cache.
                    result = true;
                    if (saveToHardware == true)
                    {
                        result = _hidDevice.SetFeature(_rainbowFeatureReport);
                    }
                    // The zones switch to Rainbow only after their parameters were written, and
                    // the caller's restart flag goes with that mode write.
                    if (result)
                    {
                        result = SetLightEffectMode(zones, LedMode.Rainbow, restart, saveToHardware);
                    }

                    return result;
                }

                /// <summary>
                /// Get Rainbow
                /// </summary>
                /// <param name="zone">the zone that need to get</param>
                /// <param name="cycleTime">One cycle time</param>
                /// <param name="brightness">Light brightness</param>
                /// <param name="start">begin to start</param>
                /// <param name="stop">stop</param>
                /// <returns>success?</returns>
                public bool GetRainbow(LedZone zone, ref ushort cycleTime,
                  ref byte brightness, ref LedStartMode start, ref LedStopMode stop)
                {
                    bool result = false;

                    if (!getRainbowReport())
                    {
                        return result;
                    }

                    // Cycle time, brightness and the decoded start and stop come from the lowest
                    // selected slot. The refs stay unchanged when no low bit is set.
                    for (int i = 0; i < 4; i++)
                    {
                        LedZone temp = (LedZone)(byte)(1 << i);
                        if ((zone & temp) == temp)
                        {
                            cycleTime = _rainbowFeatureReport.ZoneParams[i].CycleTime;
                            brightness = _rainbowFeatureReport.ZoneParams[i].Brightness;
                            start = GetLedStartMode(_rainbowFeatureReport.StartStopModes[i]);
                            stop = GetLedStopMode(_rainbowFeatureReport.StartStopModes[i]);
                            result = true;
                            break;
                        }
                    }

                    return result;
                }

                /// <summary>
                /// Set the default Rainbow
                /// </summary>
                /// <returns>success?</returns>
                public bool SetDefRainbow()
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    // Reads the rainbow settings with direction 3 into the cache and writes the
                    // same report back with direction 2 after a 5 ms pause. The mode is not
                    // changed.
                    _rainbowFeatureReport.CommandDirection = 3;
                    _rainbowFeatureReport.LedCommand = LedLightEffectCommand.Rainbow;
                    result = _hidDevice.SetAndGetFeature(ref _rainbowFeatureReport,
                      5);
                    if (result)
                    {
                        _rainbowFeatureReport.CommandDirection = 2;
                        //need put a delay here
                        Thread.Sleep(5);
                        result = _hidDevice.SetFeature(_rainbowFeatureReport);
                    }

                    return result;
                }

                //Get Pulse light report
                private bool getPulseReport()
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    // Index i of this array, and of _pulseFeatureReports, is the slot that
                    // SetPulse and the getters address with zone bit 1 << i. Reordering it would
                    // pair zones with the wrong reports.
                    LedLightEffectCommand[] pulseFeatures =
                    {
                    LedLightEffectCommand.PulseHeadLeft,
                    LedLightEffectCommand.PulseHeadRight,
                    LedLightEffectCommand.PulseWheel,
                    LedLightEffectCommand.PulseLogo
                    };

                    for (int i = 0; i < _pulseFeatureReports.Length; i++)
                    {
                        // A new report object replaces each slot on every read. Values staged by
                        // an earlier SetPulse with saveToHardware false are therefore dropped
                        // here.
                        _pulseFeatureReports[i] = new PulseFeatureReport();
                        _pulseFeatureReports[i].CommandDirection = 1;
                        _pulseFeatureReports[i].LedCommand = pulseFeatures[i];
                        result = _hidDevice.SetAndGetFeature(ref _pulseFeatureReports[i], 10);
                        if (result)
                        {
                            // After each zone read, only the head-left report's color group is
                            // inspected. A null group fails the whole read, while an all-zero
                            // first color is just written to the console and does not change the
                            // result.
                            if (_pulseFeatureReports[0].GroupColors == null)
                            {
                                //should be error
                                result = false;
                            }
                            else if (_pulseFeatureReports[0].GroupColors[0].Red == 0
                                && _pulseFeatureReports[0].GroupColors[0].Green == 0
                                && _pulseFeatureReports[0].GroupColors[0].Blue == 0)
                            {
                                System.Console.WriteLine(" Coloor == 0 ");
                            }
                        }

                        // Reading stops at the first failed zone. Later slots keep their previous
                        // objects, and the extension and lens reads are skipped.
                        if (!result)
                        {
                            break;
                        }
                    }

                    // The extension report and then the lens report are read only after all four
                    // zone reads succeed.
                    if (result)
                    {
                        _pulseExtFeatureReport.CommandDirection
                          = 1;
                        _pulseExtFeatureReport.LedCommand
                          = LedLightEffectCommand.PulseExt;
                        result = _hidDevice.SetAndGetFeature(ref _pulseExtFeatureReport,
                          10);
                    }

                    if (result)
                    {
                        _pulseLensFeatureReport.CommandDirection
                          = 1;
                        _pulseLensFeatureReport.LedCommand
                          = LedLightEffectCommand.PulseLens;
                        result = _hidDevice.SetAndGetFeature(ref _pulseLensFeatureReport,
                          10);
                    }

                    return result;
                }

                /// <summary>
                /// Set Pulse light effect
                /// </summary>
                /// <param name="zones">the zone need to set</param>
                /// <param name="cycleTime">One cycle time</param>
                /// <param name="groupColors">Supports up to three colors, if only one color
                ///, it means single color mode. If two or three color, it means random color mode</param>
                /// <param name="start">begin to start</param>
                /// <param name="stop">stop</param>
                /// <param name="colorMode">Single/random color</param>
                /// <param name="colorNumber">Supports random 1-3 colors from the group colors</param>
                /// <param name="restart">apply</param>
                /// <param name="saveToHardware">save</param>
                /// <returns>success?</returns>
                public bool SetPulse(LedZone zones, ushort cycleTime, ARGB[] groupColors,
                  LedStartMode start, LedStopMode stop, ColorMode colorMode, uint colorNumber,
                  bool restart, bool saveToHardware=true)
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    // All four zone reports plus the extension and lens reports are refreshed
                    // before anything is patched.
                    if (!getPulseReport())
                    {
                        return result;
                    }

                    // Unlike the single-report setters, result is not preset to true here. A mask
                    // that selects none of the four zones therefore ends with false and sends
                    // neither the extension, the lens report nor the mode.
                    for (int i = 0; i < _pulseFeatureReports.Length; i++)
                    {
                        LedZone zone = (LedZone)(byte)(1 << i);
                        if ((zones & zone) == zone)
                        {
                            _pulseFeatureReports[i].CommandDirection = 2;
                            // The command of each selected slot is derived from its single zone
                            // bit, while the same cycle time and color group go to every selected
                            // zone.
                            _pulseFeatureReports[i].LedCommand = GetPulseLedCommandByZone(zone);
                            _pulseFeatureReports[i].CycleTime = cycleTime;
                            // Clone gives each slot its own array, so later replacing entries in
                            // the caller's array does not reach the cached reports. A null
                            // groupColors throws here as soon as a zone is selected.
                            _pulseFeatureReports[i].GroupColors = (ARGB[])groupColors.Clone();
                            _pulseExtFeatureReport.StartStopModes[i]
                              = GetLedStartStopMode(start, stop);
                            _pulseExtFeatureReport.ColorModes[i] = colorMode;
                            // Zone reports are sent one by one inside the loop. A failure at a
                            // later zone leaves earlier zones already written, and the extension,
                            // lens and mode steps are skipped.
                            if (saveToHardware == true)
                            {
                                result = _hidDevice.SetFeature(_pulseFeatureReports[i]);
                            }
                            else
                            {
                                result = true;
                            }
                            
                            if (!result)
                            {
                                break;
                            }
                        }
                    }

                    // Start/stop and color modes for all zones reach the device in this single
                    // write, and only when saving.
                    if (result && saveToHardware)
                    {
                        _pulseExtFeatureReport.CommandDirection = 2;
                        _pulseExtFeatureReport.LedCommand = LedLightEffectCommand.PulseExt;
                        result = _hidDevice.SetFeature(_pulseExtFeatureReport);
                    }

                    if (result && saveToHardware)
                    {
                        _pulseLensFeatureReport.CommandDirection = 2;
                        _pulseLensFeatureReport.LedCommand = LedLightEffectCommand.PulseLens;
                        // colorNumber is narrowed to a byte, so 259 becomes 3. It is set only when
                        // saving, so with saveToHardware false the number is not staged anywhere.
                        _pulseLensFeatureReport.Reserved = (byte)colorNumber;
                        result = _hidDevice.SetFeature(_pulseLensFeatureReport);
                    }

                    // The mode write, with the caller's restart flag, runs only when every earlier
                    // step succeeded or was skipped by not saving.
                    if (result)
                    {
                        result = SetLightEffectMode(zones, LedMode.Pulse, restart, saveToHardware);
                    }

                    return result;
                }

                //Get the Pulse light perform by the Zone
                private LedLightEffectCommand GetPulseLedCommandByZone(LedZone testZone)
                {
                    // Maps exactly one named zone to its pulse command. NONE, ALL and any combined
                    // or unknown value fall back to PulseHeadLeft, so a caller must pass a single
                    // zone bit to get the matching report.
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
                        case LedZone.NONE:
                        case LedZone.ALL:
                        default:
                            {
                                return LedLightEffectCommand.PulseHeadLeft;
                            }
                    }
                }

                //Get the Trigger light effect perform by the Zone
                private LedLightEffectCommand GetTriggerLedCommandByZone(LedZone testZone)
                {
                    // Same mapping as the pulse version, for trigger commands. A multi-zone or
                    // unknown value also falls back to the head-left command.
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
                        case LedZone.NONE:
                        case LedZone.ALL:
                        default:
                            {
                                return LedLightEffectCommand.TriggerHeadLeft;
                            }
                    }
                }


                /// <summary>
                /// Get Pulse light effect
                /// </summary>
                /// <param name="zone">the zone need to get</param>
                /// <param name="cycleTime">One cycle time</param>
                /// <param name="groupColors">Supports up to three colors, if only one color
                ///, it means single color mode. If two or three color, it means random color mode</param>
                /// <param name="start">begin to start</param>
                /// <param name="stop">stop</param>
                /// <param name="colorMode">Single/random color</param>
                /// <returns>success?</returns>
                public bool GetPulse(LedZone zone, ref ushort cycleTime,
                  ref ARGB[] groupColors, ref LedStartMode start, ref LedStopMode stop,
                  ref ColorMode colorMode)
                {
                    bool result = false;

                    if (!getPulseReport())
                    {
                        return result;
                    }

                    // The group colors are returned as a cloned array, so caller edits do not
                    // alter the cached report. The chosen slot must hold a non-null GroupColors
                    // from the read, or Clone throws.
                    for (int i = 0; i < 4; i++)
                    {
                        LedZone temp = (LedZone)(byte)(1 << i);
                        if ((zone & temp) == temp)
                        {
                            cycleTime = _pulseFeatureReports[i].CycleTime;
                            groupColors = (ARGB[])_pulseFeatureReports[i].GroupColors.Clone();
                            start = GetLedStartMode(_pulseExtFeatureReport.StartStopModes[i]);
                            stop = GetLedStopMode(_pulseExtFeatureReport.StartStopModes[i]);
                            colorMode = _pulseExtFeatureReport.ColorModes[i];
                            result = true;
                            break;
                        }
                    }

                    return result;
                }

                /// <summary>
                /// Get Pulse light effect
                /// </summary>
                /// <param name="zone">the zone need to get</param>
                /// <param name="cycleTime">One cycle time</param>
                /// <param name="groupColors">Supports up to three colors, if only one color
                ///, it means single color mode. If two or three color, it means random color mode</param>
                /// <param name="start">begin to start</param>
                /// <param name="stop">stop</param>
                /// <param name="colorMode">Single/random color</param>
                /// <param name="colorNumber">int</param>
                /// <returns>success?</returns>
                public bool GetPulse(LedZone zone, ref ushort cycleTime, ref ARGB[] groupColors,
                  ref LedStartMode start, ref LedStopMode stop, ref ColorMode colorMode,
                  ref uint colorNumber)
                {
                    bool result = false;

                    if (!getPulseReport())
                    {
                        return result;
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        LedZone temp = (LedZone)(byte)(1 << i);
                        if ((zone & temp) == temp)
                        {
                            cycleTime = _pulseFeatureReports[i].CycleTime;
                            groupColors = (ARGB[])_pulseFeatureReports[i].GroupColors.Clone();
                            start = GetLedStartMode(_pulseExtFeatureReport.StartStopModes[i]);
                            stop = GetLedStopMode(_pulseExtFeatureReport.StartStopModes[i]);
                            colorMode = _pulseExtFeatureReport.ColorModes[i];
                            result = true;
                            // colorNumber comes from the lens report, which has one Reserved byte
                            // for all zones, so every zone returns the same value.
                            colorNumber = _pulseLensFeatureReport.Reserved;
                            break;
                        }
                    }

                    return result;
                }

                /// <summary>
                /// Set the default Pulse mode
                /// </summary>
                /// <returns>success?</returns>
                public bool SetDefPulse()
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    // Uses the same zone-to-command order as getPulseReport, so slot i again
                    // serves zone bit 1 << i.
                    LedLightEffectCommand[] pulseFeatures =
                    {
                    LedLightEffectCommand.PulseHeadLeft,
                    LedLightEffectCommand.PulseHeadRight,
                    LedLightEffectCommand.PulseWheel,
                    LedLightEffectCommand.PulseLogo
                    };

                    for (int i = 0; i < _pulseFeatureReports.Length; i++)
                    {
                        // Each slot gets a new report, which is read with direction 3 and written
                        // back with direction 2. A 5 ms pause follows both the read and the write,
                        // even when either fails.
                        _pulseFeatureReports[i] = new PulseFeatureReport();
                        _pulseFeatureReports[i].CommandDirection = 3;
                        _pulseFeatureReports[i].LedCommand = pulseFeatures[i];
                        result = _hidDevice.SetAndGetFeature(ref _pulseFeatureReports[i],
                          10);
                        //need put a delay here
                        Thread.Sleep(5);
                        if (result)
                        {
                            _pulseFeatureReports[i].CommandDirection = 2;
                            result = _hidDevice.SetFeature(_pulseFeatureReports[i]);
                        }
                        //must delay here
                        Thread.Sleep(5);
                        // The first failing zone ends the loop, and every later default step is
                        // skipped.
                        if (!result)
                        {
                            break;
                        }
                    }

                    if (result)
                    {
                        //must delay here
                        Thread.Sleep(5);
                        // The lens report is not read with direction 3 here. Its cached contents
                        // are sent as they stand, with Reserved set to 7.
                        _pulseLensFeatureReport.CommandDirection = 2;
                        _pulseLensFeatureReport.LedCommand = LedLightEffectCommand.PulseLens;
                        //Only use RED, GREEN or BLUE color
                        _pulseLensFeatureReport.Reserved = 7;
                        result = _hidDevice.SetFeature(_pulseLensFeatureReport);

                    }

                    // Extension values are read only after the zone and lens writes succeed. There
                    // is a 10 ms pause before this read and another before the write back.
                    if (result)
                    {
                        //need put a delay here
                        Thread.Sleep(10);
                        _pulseExtFeatureReport.CommandDirection = 3;
                        _pulseExtFeatureReport.LedCommand = LedLightEffectCommand.PulseExt;
                        result = _hidDevice.SetAndGetFeature(ref _pulseExtFeatureReport,
                          10);
                    }

                    if (result)
                    {
                        //need put a delay here
                        Thread.Sleep(10);
                        _pulseExtFeatureReport.CommandDirection = 2;
                        result = _hidDevice.SetFeature(_pulseExtFeatureReport);
                    }

                    return result;
                }

                //Get Trigger report from lightEffect
                private bool getTriggerReport()
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    LedLightEffectCommand[] triggerFeatures =
                    {
                    LedLightEffectCommand.TriggerHeadLeft,
                    LedLightEffectCommand.TriggerHeadRight,
                    LedLightEffectCommand.TriggerWheel,
                    LedLightEffectCommand.TriggerLogo
                    };

                    // As with pulse, each slot gets a new object on every read, so unsaved staged
                    // trigger values are dropped. The first failed zone read stops the loop and
                    // skips the extension read.
                    for (int i = 0; i < _triggerFeatureReports.Length; i++)
                    {
                        _triggerFeatureReports[i] = new TriggerFeatureReport();
                        _triggerFeatureReports[i].CommandDirection = 1;
                        _triggerFeatureReports[i].LedCommand = triggerFeatures[i];
                        result = _hidDevice.SetAndGetFeature(ref _triggerFeatureReports[i],
                          5);
                        if (!result)
                        {
                            break;
                        }
                    }

                    // The extension holding start/stop and color modes is read only after all four
                    // zone reads succeed.
                    if (result)
                    {
                        _triggerExtFeatureReport.CommandDirection
                          = 1;
                        _triggerExtFeatureReport.LedCommand
                          = LedLightEffectCommand.TriggerExt;
                        result = _hidDevice.SetAndGetFeature(ref _triggerExtFeatureReport,
                          5);
                    }

                    return result;
                }

                /// <summary>
                /// Set Trigger light
                /// </summary>
                /// <param name="zones">the zone need to set</param>
                /// <param name="stepUnit">Fractional time of unit time</param>
                /// <param name="onTime">“ON” time (UnitTime * StepUnit)</param>
                /// <param name="offTime">“OFF” time (UnitTime * StepUnit)</param>
                /// <param name="groupColors">Supports up to three colors, if only one color
                ///, it means single color mode. If two or three color, it means random color mode</param>
                /// <param name="start">begin to start</param>
                /// <param name="stop">stop</param>
                /// <param name="colorMode">Single/random color</param>
                /// <param name="saveToHardware">save</param>
                /// <returns>success?</returns>
                public bool SetTrigger(LedZone zones, byte stepUnit, byte onTime, byte offTime,
                  ARGB[] groupColors, LedStartMode start, LedStopMode stop, ColorMode colorMode, bool saveToHardware=true)
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    // All four zone reports and the extension are refreshed so unselected zones
                    // are resent with their device values.
                    if (!getTriggerReport())
                    {
                        return result;
                    }

                    // result is not preset to true, so a mask selecting none of the four zones
                    // returns false with no extension or mode write.
                    for (int i = 0; i < _triggerFeatureReports.Length; i++)
                    {
                        LedZone zone = (LedZone)(byte)(1 << i);
                        if ((zones & zone) == zone)
                        {
                            _triggerFeatureReports[i].CommandDirection = 2;
                            // The command is chosen from the single zone bit, and step unit, on
                            // time, off time and the color group are copied unchanged into every
                            // selected slot.
                            _triggerFeatureReports[i].LedCommand = GetTriggerLedCommandByZone(zone);
                            _triggerFeatureReports[i].StepUnit = stepUnit;
                            _triggerFeatureReports[i].OnTime = onTime;
                            _triggerFeatureReports[i].OffTime = offTime;
                            // The group is cloned per slot so the caller's array and the other
                            // slots stay independent. A null groupColors throws once any zone is
                            // selected.
                            _triggerFeatureReports[i].GroupColors = (ARGB[])groupColors.Clone();
                            _triggerExtFeatureReport.StartStopModes[i]
                              = GetLedStartStopMode(start, stop);
                            _triggerExtFeatureReport.ColorModes[i] = colorMode;
                            // Each selected zone is written immediately. A failed write stops the
                            // loop, leaving earlier zones written and skipping the extension and
                            // mode steps.
                            if (saveToHardware == true)
                            {
                                result = _hidDevice.SetFeature(_triggerFeatureReports[i]);
                            }
                            else
                            {
                                result = true;
                            }

                            if (!result)
                            {
                                break;
                            }
                        }
                    }

                    // The shared start/stop and color modes go out in one write after all zone
                    // reports, and only when saving.
                    if (result && saveToHardware)
                    {
                        _triggerExtFeatureReport.CommandDirection = 2;
                        _triggerExtFeatureReport.LedCommand = LedLightEffectCommand.TriggerExt;
                        result = _hidDevice.SetFeature(_triggerExtFeatureReport);
                    }

                    // Trigger switches the mode with restart always false, because the method
                    // takes no restart argument.
                    if (result)
                    {
                        result = SetLightEffectMode(zones, LedMode.Trigger, false, saveToHardware);
                    }

                    return result;
                }

                /// <summary>
                /// Get Trigger light
                /// </summary>
                /// <param name="zone">the zone need to get</param>
                /// <param name="stepUnit">Fractional time of unit time</param>
                /// <param name="onTime">“ON” time (UnitTime * StepUnit)</param>
                /// <param name="offTime">“OFF” time (UnitTime * StepUnit)</param>
                /// <param name="groupColors">Supports up to three colors, if only one color
                ///, it means single color mode. If two or three color, it means random color mode</param>
                /// <param name="start">begin to start</param>
                /// <param name="stop">stop</param>
                /// <param name="colorMode">Single/random color</param>
                /// <returns>success?</returns>
                public bool GetTrigger(LedZone zone, ref byte stepUnit, ref byte onTime,
                  ref byte offTime, ref ARGB[] groupColors, ref LedStartMode start,
                  ref LedStopMode stop, ref ColorMode colorMode)
                {
                    bool result = false;

                    if (!getTriggerReport())
                    {
                        return result;
                    }

                    // Step unit, times, a cloned color group and the decoded modes come from the
                    // lowest selected slot. Clone needs a non-null group from the read.
                    for (int i = 0; i < 4; i++)
                    {
                        LedZone temp = (LedZone)(byte)(1 << i);
                        if ((zone & temp) == temp)
                        {
                            stepUnit = _triggerFeatureReports[i].StepUnit;
                            onTime = _triggerFeatureReports[i].OnTime;
                            offTime = _triggerFeatureReports[i].OffTime;
                            groupColors = (ARGB[])_triggerFeatureReports[i].GroupColors.Clone();
                            start = GetLedStartMode(_triggerExtFeatureReport.StartStopModes[i]);
                            stop = GetLedStopMode(_triggerExtFeatureReport.StartStopModes[i]);
                            colorMode = _triggerExtFeatureReport.ColorModes[i];
                            result = true;
                            break;
                        }
                    }

                    return result;
                }

                /// <summary>
                /// Set the default Trigger mode
                /// </summary>
                /// <returns>success?</returns>
                public bool SetDefTrigger()
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    LedLightEffectCommand[] triggerFeatures =
                    {
                    LedLightEffectCommand.TriggerHeadLeft,
                    LedLightEffectCommand.TriggerHeadRight,
                    LedLightEffectCommand.TriggerWheel,
                    LedLightEffectCommand.TriggerLogo
                    };

                    // Each zone slot gets a new report, which is read with direction 3 and written
                    // back with direction 2 after a 5 ms pause. The first failure stops the loop.
                    for (int i = 0; i < _triggerFeatureReports.Length; i++)
                    {
                        _triggerFeatureReports[i] = new TriggerFeatureReport();
                        _triggerFeatureReports[i].CommandDirection = 3;
                        _triggerFeatureReports[i].LedCommand = triggerFeatures[i];
                        result = _hidDevice.SetAndGetFeature(ref _triggerFeatureReports[i],
                          10);
                        if (result)
                        {
                            Thread.Sleep(5);
                            _triggerFeatureReports[i].CommandDirection = 2;
                            result = _hidDevice.SetFeature(_triggerFeatureReports[i]);
                        }
                        if (!result)
                        {
                            break;
                        }
                    }

                    // The extension values are read only after all four zone writes succeed, then
                    // written back after a 5 ms pause.
                    if (result)
                    {
                        _triggerExtFeatureReport.CommandDirection = 3;
                        _triggerExtFeatureReport.LedCommand
                          = LedLightEffectCommand.TriggerExt;
                        result = _hidDevice.SetAndGetFeature(ref _triggerExtFeatureReport,
                          5);
                    }

                    if (result)
                    {
                        Thread.Sleep(5);
                        _triggerExtFeatureReport.CommandDirection = 2;
                        result = _hidDevice.SetFeature(_triggerExtFeatureReport);
                    }

                    return result;
                }

                //Get Heartbeat report from lightEffect
                private bool getHeartbeatReport()
                {
                    bool result = false;
                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }
                    _heartbeatFeatureReport.CommandDirection = 1;
                    _heartbeatFeatureReport.LedCommand = LedLightEffectCommand.Heartbeat;
                    // Heartbeat settings span two reports, main then extension. The extension read
                    // happens only if the main read succeeds.
                    result = _hidDevice.SetAndGetFeature(ref _heartbeatFeatureReport,
                      5);

                    if (result)
                    {
                        _heartbeatExtFeatureReport.CommandDirection
                          = 1;
                        _heartbeatExtFeatureReport.LedCommand
                          = LedLightEffectCommand.HeartbeatExt;
                        result = _hidDevice.SetAndGetFeature(ref _heartbeatExtFeatureReport,
                          5);
                    }

                    return result;
                }

                /// <summary>
                /// Set Heartbeat light effect (ReportID 0x5 direction 2)
                /// </summary>
                /// <param name="zones">the zone need to set</param>
                /// <param name="cycleTime">One cycle time</param>
                /// <param name="zoneColor">the color</param>
                /// <param name="start">begin to start</param>
                /// <param name="stop">stop</param>
                /// <param name="restart">apply</param>
                /// <param name="saveToHardware">save</param>
                /// <returns>success?</returns>
                public bool SetHeartbeat(LedZone zones, byte cycleTime, RGB zoneColor,
                  LedStartMode start, LedStopMode stop, bool restart, bool saveToHardware=true)
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    // Both heartbeat reports are refreshed first so unselected zones are resent
                    // unchanged.
                    if (!getHeartbeatReport())
                    {
                        return result;
                    }

                    // Only the main report is switched to write here. The extension keeps
                    // direction 1 until its own write below.
                    _heartbeatFeatureReport.CommandDirection = 2;
                    _heartbeatFeatureReport.LedCommand = LedLightEffectCommand.Heartbeat;

                    for (int i = 0; i < 4; i++)
                    {
                        LedZone zone = (LedZone)(byte)(1 << i);
                        if ((zones & zone) == zone)
                        {
                            // The cycle time travels in the Brightness byte of each zone's color
                            // entry, and the RGB channels are copied one by one. For example,
                            // cycleTime 20 with color (255, 0, 0) sets Brightness 20, Red 255,
                            // Green 0 and Blue 0 in the slot.
                            _heartbeatFeatureReport.ZoneColors[i].Brightness = cycleTime;
                            _heartbeatFeatureReport.ZoneColors[i].Red = zoneColor.Red;
                            _heartbeatFeatureReport.ZoneColors[i].Green = zoneColor.Green;
                            _heartbeatFeatureReport.ZoneColors[i].Blue = zoneColor.Blue;
                            // Start/stop for the same zones is staged in the extension report,
                            // which is written after the main one.
                            _heartbeatExtFeatureReport.StartStopModes[i]
                            = GetLedStartStopMode(start, stop);
                        }
                    }
                    // Success is assumed when not saving, so the mode is still staged with the
                    // caller's restart flag.
                    result = true;
                    if (saveToHardware == true)
                    {
                        result = _hidDevice.SetFeature(_heartbeatFeatureReport);

                        // The extension write follows only a successful main write. If it fails,
                        // the main report has already been sent and the mode step is skipped.
                        if (result)
                        {
                            _heartbeatExtFeatureReport.CommandDirection = 2;
                            _heartbeatExtFeatureReport.LedCommand
                              = LedLightEffectCommand.HeartbeatExt;
                            result = _hidDevice.SetFeature(_heartbeatExtFeatureReport);
                        }
                    }

                    if (result)
                    {
                        result = SetLightEffectMode(zones, LedMode.Heartbeat, restart, saveToHardware);
                    }

                    return result;
                }

                /// <summary>
                /// Get Heartbeat light effect (ReportID 0x5 direction 1)
                /// </summary>
                /// <param name="zone">the zone need to get</param>
                /// <param name="cycleTime">One cycle time</param>
                /// <param name="zoneColor">the color</param>
                /// <param name="start">begin to start</param>
                /// <param name="stop">stop</param>
                /// <returns>success?</returns>
                public bool GetHeartbeat(LedZone zone, ref byte cycleTime,
                  ref RGB zoneColor, ref LedStartMode start, ref LedStopMode stop)
                {
                    bool result = false;

                    if (!getHeartbeatReport())
                    {
                        return result;
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        LedZone temp = (LedZone)(byte)(1 << i);
                        if ((zone & temp) == temp)
                        {
                            // Brightness is read back as cycleTime, matching how SetHeartbeat
                            // stores it. Only the color channels of zoneColor are overwritten.
                            cycleTime = _heartbeatFeatureReport.ZoneColors[i].Brightness;
                            zoneColor.Red = _heartbeatFeatureReport.ZoneColors[i].Red;
                            zoneColor.Green = _heartbeatFeatureReport.ZoneColors[i].Green;
                            zoneColor.Blue = _heartbeatFeatureReport.ZoneColors[i].Blue;
                            start = GetLedStartMode(_heartbeatExtFeatureReport.StartStopModes[i]);
                            stop = GetLedStopMode(_heartbeatExtFeatureReport.StartStopModes[i]);
                            result = true;
                            break;
                        }
                    }

                    return result;
                }

                /// <summary>
                /// Set the default Heartbeat mode
                /// </summary>
                /// <returns>success?</returns>
                public bool SetDefHeartbeat()
                {
                    bool result = false;

                    if (!_hidDevice.IsInitialized)
                    {
                        return result;
                    }

                    // Unlike SetDefaultBreathing, the main report is read and written back before
                    // the extension is read at all.
                    _heartbeatFeatureReport.CommandDirection = 3;
                    _heartbeatFeatureReport.LedCommand = LedLightEffectCommand.Heartbeat;
                    result = _hidDevice.SetAndGetFeature(ref _heartbeatFeatureReport,
                      5);
                    if (result)
                    {
                        //need put a delay here
                        Thread.Sleep(5);
                        _heartbeatFeatureReport.CommandDirection = 2;
                        result = _hidDevice.SetFeature(_heartbeatFeatureReport);
                    }

                    // The extension read runs only after the main report's write succeeded.
                    if (result)
                    {
                        _heartbeatExtFeatureReport.CommandDirection
                          = 3;
                        _heartbeatExtFeatureReport.LedCommand
                          = LedLightEffectCommand.HeartbeatExt;
                        result = _hidDevice.SetAndGetFeature(ref _heartbeatExtFeatureReport,
                          5);
                    }

                    // The extension is written back with direction 2 after a 5 ms pause. The mode
                    // report is left unchanged.
                    if (result)
                    {
                        Thread.Sleep(5);
                        _heartbeatExtFeatureReport.CommandDirection = 2;
                        result = _hidDevice.SetFeature(_heartbeatExtFeatureReport);
                    }

                    return result;
                }

            }
        }
    }
}
