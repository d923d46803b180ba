/*
 * Reads and writes keyboard settings, both time-of-flight sensor options and LED lighting-effect
 * parameters, by exchanging HID feature reports through the device held by this abstract base
 * class. Every public method first checks that the shared IHidDevice is initialized and returns
 * false if it is not. A write builds a ProfileInRamUsbFeatureReport for one MainCommand, fills a
 * payload struct, passes it to CalculateCheckSum and returns the result of SetFeature. A read
 * builds the report with SubCommand.Read or SubCommand.ReadDefault, calls SetAndGetFeature, and
 * decodes the payload with Get<T> only when the response is Success. Out parameters get fallback
 * values first, so they stay defined on failure. The device reference is the only state kept
 * between calls, so the methods need no particular call order.
 */
using ZensaLix.Hardwares.USBHID.Keyboard.Enums;
using ZensaLix.Hardwares.USBHID.Keyboard.Enums.LED;
using ZensaLix.Hardwares.USBHID.Keyboard.Enums.Profile;
using ZensaLix.Hardwares.USBHID.Keyboard.Enums.TOF;
using ZensaLix.Hardwares.USBHID.Keyboard.Protocols.TOF;

namespace ZensaLix.Hardwares.USBHID.Keyboard
{
    /// <summary>
    /// Declared abstract, so it is used through a derived type that passes its IHidDevice to the
    /// constructor. Every member shown here is concrete and public except the device field.
    /// </summary>
    public abstract class TOFBase
    {
        /// <summary>
        /// The only state in the class. It is readonly, so each instance talks to the one device
        /// given at construction for its whole lifetime, and every read and write method goes
        /// through it.
        /// </summary>
        protected readonly IHidDevice _hidDevice;
        /// <summary>
        /// Stores the device without checking it. A null device would surface as a
        /// NullReferenceException at the IsInitialized check of the first method called, not here.
        /// </summary>
        public TOFBase(IHidDevice hidDevice)
        {
            _hidDevice = hidDevice;
        }

        /// <summary>
        /// Sends the sensor on/off flag as a byte. For example, enable = true becomes Enable = 1
        /// and false becomes 0. The result is true only when the device is initialized and
        /// SetFeature succeeds.
        /// </summary>
        public bool WriteTofEnable(bool enable)
        {
            // Without an initialized device nothing is sent. The caller gets the same false that a
            // failed SetFeature would give, so the two cases cannot be told apart from the return
            // value.
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Only the main command is passed here. Each read method also passes a SubCommand to
            // choose between the current and the default value.
            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.TofEnable);
            var data = new TOFEnable();
            data.Enable = (byte)(enable ? 1 : 0);
            // This is the only call that links data to profileInRam. If it were left out, the
            // report would be sent without the payload values set above.
            profileInRam.CalculateCheckSum(data);
            // A write reports only whether SetFeature itself succeeded. Unlike the read methods,
            // it does not inspect a ResponseCommand from the device.
            return _hidDevice.SetFeature(profileInRam);
        }

        /// <summary>
        /// Reads the enable flag. Passing def = true asks for the stored default through
        /// SubCommand.ReadDefault instead of the current value through SubCommand.Read.
        /// </summary>
        public bool ReadTofEnable(out bool enable, bool def = false)
        {
            // C# requires every out parameter to be assigned on all return paths. Setting it first
            // means any early false leaves enable as false.
            enable = false;
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The same MainCommand serves both reads and the write. Only the SubCommand argument
            // picks whether the current or the default value comes back.
            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.TofEnable, def ? SubCommand.ReadDefault : SubCommand.Read);
            // profileInRam is passed by ref, and the code below reads ResponseCommand and the
            // payload from the same variable, so the reply ends up in it. The second argument is 5
            // here, as in most reads in this class.
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                // A successful exchange is not enough on its own: res is overwritten so the method
                // also fails when the device answers with anything other than
                // ResponseCommand.Success.
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    // Decodes the payload as TOFEnable only after both checks pass, so no field is
                    // read from a failed reply.
                    var data = profileInRam.Get<TOFEnable>();
                    // Only a byte of exactly 1 maps to true. A reply of 0, 2 or any other value
                    // yields false.
                    enable = data.Enable == 1;
                }
            }

            // False here means either the exchange failed or the device did not report Success. In
            // both cases enable keeps its fallback value false.
            return res;
        }

        /// <summary>
        /// Sends the distance value unchanged. Any ushort from 0 to 65535 is accepted, and no range
        /// is checked before sending.
        /// </summary>
        public bool WriteTofDistanceSetting(ushort distance)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.TofDistanceSetting);
            var data = new TOFDistanceSetting();
            // The value is copied straight into the TOFDistanceSetting payload with no scaling, so
            // what the caller passes is what goes into the report.
            data.Distance = distance;
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }

        /// <summary>
        /// Reads the distance setting, either current or default depending on def, through the same
        /// exchange-then-check sequence used by ReadTofEnable.
        /// </summary>
        public bool ReadTofDistanceSetting(out ushort distance, bool def = false)
        {
            // Fallback for every failure path. A caller cannot tell a failed read from a stored
            // distance of 0 without checking the return value.
            distance = 0;
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.TofDistanceSetting, def ? SubCommand.ReadDefault : SubCommand.Read);
            // A false result here means the feature exchange itself failed, and distance stays 0.
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    // Decoded only after a Success response. The ushort is returned as stored,
                    // with no conversion.
                    var data = profileInRam.Get<TOFDistanceSetting>();
                    distance = data.Distance;
                }
            }

            return res;
        }

        /// <summary>
        /// Uses the TOFTime payload, the same one the leaving-time and welcome-time methods use.
        /// Only the MainCommand tells the device which of the three times is being set.
        /// </summary>
        public bool WriteTofApproachingTime(ushort time)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.TofApproachingTime);
            var data = new TOFTime();
            // Stored unchanged; the full ushort range is accepted.
            data.Time = time;
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }

        /// <summary>
        /// Reads the approaching time. It follows the same pattern as the other single-value reads:
        /// fallback 0, Read or ReadDefault, then decode only on Success.
        /// </summary>
        public bool ReadTofApproachingTime(out ushort time, bool def = false)
        {
            time = 0;
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.TofApproachingTime, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    // TOFTime is decoded for this command because the write side uses the same
                    // payload type.
                    var data = profileInRam.Get<TOFTime>();
                    time = data.Time;
                }
            }

            return res;
        }

        /// <summary>
        /// Sends one ApproachingAction value in a TOFApproachingAction payload. The enum value is
        /// passed through as given.
        /// </summary>
        public bool WriteTofApproachingAction(ApproachingAction action)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.TofApproachingAction);
            var data = new TOFApproachingAction();
            data.Action = action;
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }

        /// <summary>
        /// Reads the approaching action. The out value is only meaningful when the method returns
        /// true.
        /// </summary>
        public bool ReadTofApproachingAction(out ApproachingAction action, bool def = false)
        {
            // On any failure the caller sees ApproachingAction.TurnOn, which is also a value the
            // device could legitimately return, so the return value must be checked.
            action = ApproachingAction.TurnOn;
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.TofApproachingAction, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    // The action is taken directly from the decoded payload, with no check that it
                    // is a defined enum member.
                    var data = profileInRam.Get<TOFApproachingAction>();
                    action = data.Action;
                }
            }

            return res;
        }

        #region LeavingDistance
        /// <summary>
        /// Sets the leaving time with the shared TOFTime payload and MainCommand.TofLeavingTime.
        /// The value is not validated.
        /// </summary>
        public bool WriteTofLeavingTime(ushort time)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.TofLeavingTime);
            var data = new TOFTime();
            data.Time = time;
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }

        /// <summary>
        /// Reads the leaving time. Failures leave time at 0.
        /// </summary>
        public bool ReadTofLeavingTime(out ushort time, bool def = false)
        {
            time = 0;
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.TofLeavingTime, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    // Same decoding as ReadTofApproachingTime; only the command in the request
                    // differs.
                    var data = profileInRam.Get<TOFTime>();
                    time = data.Time;
                }
            }

            return res;
        }

        /// <summary>
        /// Sends a LeavingAction in its own payload type, TOFLeavingAction, which mirrors the
        /// approaching-action pair.
        /// </summary>
        public bool WriteTofLeavingAction(LeavingAction action)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.TofLeavingAction);
            var data = new TOFLeavingAction();
            data.Action = action;
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }

        /// <summary>
        /// Reads the leaving action, current or default, with the usual Success check.
        /// </summary>
        public bool ReadTofLeavingAction(out LeavingAction action, bool def = false)
        {
            // The fallback here is LeavingAction.TurnOff, unlike the approaching read, which falls
            // back to TurnOn.
            action = LeavingAction.TurnOff;
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.TofLeavingAction, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    var data = profileInRam.Get<TOFLeavingAction>();
                    action = data.Action;
                }
            }

            return res;
        }
        #endregion LeavingDistance


        #region TofApproaching
        /// <summary>
        /// Sets the lighting effect used for the approaching event. It uses the same
        /// LightingEffectMode payload as WriteLedLightingEffectMode but a different MainCommand. If
        /// subMode is omitted, LedSubLightingEffectMode.None is sent.
        /// </summary>
        public bool WriteTofApproachingLEDLightingEffect(LedMainLightingEffectMode mainMode, LedSubLightingEffectMode subMode = LedSubLightingEffectMode.None)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.TofApproachingLedLightingEffect);

            // Both mode values go into one payload, so main and sub mode are always sent together
            // in a single report.
            var data = new LightingEffectMode { LedMainMode = mainMode, LedSubMode = subMode };
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }

        /// <summary>
        /// Reads both approaching-effect modes from one reply. Both out values are assigned
        /// together or both keep their fallbacks.
        /// </summary>
        public bool ReadTofApproachingLEDLightingEffect(out LedMainLightingEffectMode mainMode,
                                                        out LedSubLightingEffectMode subMode, bool def = false)
        {
            // Fallback pair is Off with None, returned whenever the device is uninitialized or the
            // read fails.
            mainMode = LedMainLightingEffectMode.Off;
            subMode = LedSubLightingEffectMode.None;
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.TofApproachingLedLightingEffect, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    // A single decode supplies both outputs, so they always come from the same
                    // reply.
                    var data = profileInRam.Get<LightingEffectMode>();
                    mainMode = data.LedMainMode;
                    subMode = data.LedSubMode;
                }
            }

            return res;
        }







        /// <summary>
        /// Sets the welcome time with the TOFTime payload. This is the third command sharing that
        /// layout, alongside approaching and leaving time.
        /// </summary>
        public bool WriteTofWelcomeTimeOfLedEffect(ushort time)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.TofWelcomeTimeOfLedEffect);
            var data = new TOFTime();
            data.Time = time;
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }

        /// <summary>
        /// Reads the welcome time. Failures leave time at 0.
        /// </summary>
        public bool ReadTofWelcomeTimeOfLedEffect(out ushort time, bool def = false)
        {
            time = 0;
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.TofWelcomeTimeOfLedEffect, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    // Decoded as TOFTime to match the payload used by the write.
                    var data = profileInRam.Get<TOFTime>();
                    time = data.Time;
                }
            }

            return res;
        }
        #endregion TofApproaching


        #region LedLightingEffectMode
        /// <summary>
        /// Sets the general LED lighting-effect mode. Unlike the approaching variant, subMode has
        /// no default here, so the caller must supply it.
        /// </summary>
        public bool WriteLedLightingEffectMode(LedMainLightingEffectMode mainMode, LedSubLightingEffectMode subMode)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedLightingEffectMode);

            var data = new LightingEffectMode { LedMainMode = mainMode, LedSubMode = subMode };
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }

        /// <summary>
        /// Reads the general effect mode pair. On failure it returns Off and None.
        /// </summary>
        public bool ReadLedLightingEffectMode(out LedMainLightingEffectMode mainMode, out LedSubLightingEffectMode subMode, bool def = false)
        {
            mainMode = LedMainLightingEffectMode.Off;
            subMode = LedSubLightingEffectMode.None;
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedLightingEffectMode, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    // Uses the same LightingEffectMode layout as the approaching-effect read.
                    var data = profileInRam.Get<LightingEffectMode>();
                    mainMode = data.LedMainMode;
                    subMode = data.LedSubMode;
                }
            }

            return res;
        }
        #endregion LedLightingEffectMode


        #region LedStaticOn
        /// <summary>
        /// Sends the four static-on settings unchanged in one LedStaticOnParameters payload.
        /// RandomMode is not set here, so it keeps whatever value a new LedStaticOnParameters has.
        /// </summary>
        public bool WriteLedStaticOnParameters(LedZoneSelect zoneSelect,
                                               LedStartMode startMode,
                                               LedStopMode stopMode,
                                               ARGB color)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedStaticOnParameters);
            // Object initializer: every caller-supplied value is copied into the payload before
            // the checksum step.
            var data = new LedStaticOnParameters { ZoneSelect = zoneSelect, StartMode = startMode, StopMode = stopMode, Color = color };
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }

        /// <summary>
        /// Reads all four static-on settings from one reply. Only the values listed here are
        /// returned, not every field of the payload.
        /// </summary>
        public bool ReadLedStaticOnParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode,
                                              out ARGB color, bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            // The fallback colour is a default-constructed ARGB.
            color = new ARGB();
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedStaticOnParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    // Each out value is copied from the decoded payload only after the device
                    // reports Success.
                    var data = profileInRam.Get<LedStaticOnParameters>();
                    zoneSelect = data.ZoneSelect;
                    startMode = data.StartMode;
                    stopMode = data.StopMode;
                    color = data.Color;
                }
            }

            return res;
        }
        #endregion LedStaticOn


        #region LedBreathing

        /// <summary>
        /// Sends breathing-effect settings. Unlike the other multi-colour writes, the length of
        /// groupColor is not checked, so whatever array length is given goes into the payload. When
        /// the device is initialized, a null groupColor throws at Clone.
        /// </summary>
        public bool WriteLedBreathingParameters(LedZoneSelect zoneSelect,
                                                LedStartMode startMode,
                                                LedStopMode stopMode,
                                                bool randomMode,
                                                ushort cycleTime,
                                                HoldPercentageARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedBreathingParameters);
            // randomMode is converted from bool to the RandomMode enum: true becomes Enable and
            // false becomes Disable.
            var data = new LedBreathingParameters
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                RandomMode = randomMode ? RandomMode.Enable : RandomMode.Disable,
                CycleTime = cycleTime,
                GroupColor = (HoldPercentageARGB[])groupColor.Clone()
            };
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }

        /// <summary>
        /// Reads breathing settings. On success the colour array comes from the decoded payload, so
        /// its length is whatever that payload holds, not necessarily the fallback length.
        /// </summary>
        public bool ReadLedBreathingParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode,
                                               out bool randomMode,
                                               out ushort cycleTime,
                                               out HoldPercentageARGB[] groupColor,
                                               bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            randomMode = false;
            cycleTime = 0;
            // The fallback is a two-element array of default HoldPercentageARGB values. It is
            // replaced entirely on a successful read.
            groupColor = new HoldPercentageARGB[2];
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedBreathingParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    var data = profileInRam.Get<LedBreathingParameters>();
                    zoneSelect = data.ZoneSelect;
                    startMode = data.StartMode;
                    stopMode = data.StopMode;
                    // Only RandomMode.Enable maps to true; any other stored value reads as false.
                    randomMode = data.RandomMode == RandomMode.Enable;
                    cycleTime = data.CycleTime;
                    // The decoded array is cloned, so the caller receives its own array instance
                    // rather than the one inside the decoded payload.
                    groupColor = (HoldPercentageARGB[])data.GroupColor.Clone();
                }
            }

            return res;
        }
        #endregion LedBreathing


        #region LedPulse

        /// <summary>
        /// Sends pulse-effect settings. Exactly eight colours are required; any other length
        /// returns false before a report is built.
        /// </summary>
        public bool WriteLedPulseParameters(LedZoneSelect zoneSelect,
                                                LedStartMode startMode,
                                                LedStopMode stopMode,
                                                bool randomMode,
                                                ushort cycleTime,
                                                ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // For example, passing 7 or 9 colours returns false and sends nothing. A null array
            // throws here instead of returning false.
            if (groupColor.Length != 8)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedPulseParameters);
            // Several fields are fixed here rather than taken from the caller:
            // DisplayGroupNumberOfCycle is 7, both hold percentages are 10, and Background is
            // ARGB(255, 0, 0, 0). The read method does not return them.
            var data = new LedPulseParameters
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                RandomMode = randomMode ? RandomMode.Enable : RandomMode.Disable,
                CycleTime = cycleTime,
                DisplayGroupNumberOfCycle = 7,
                OnHoldPercentage = 10,
                OffHoldPercentage = 10,
                Background = new ARGB(255, 0, 0, 0),
                GroupColor = (ARGB[])groupColor.Clone()
            };
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }

        /// <summary>
        /// Reads pulse settings. It returns only the fields the write lets the caller set, not the
        /// fixed fields.
        /// </summary>
        public bool ReadLedPulseParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode,
                                           out bool randomMode,
                                           out ushort cycleTime,
                                           out ARGB[] groupColor,
                                           bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            randomMode = false;
            cycleTime = 0;
            // The fallback is eight default ARGB entries, the same length the write requires.
            groupColor = new ARGB[8];
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedPulseParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            // This read passes 10 as the second argument, where most reads in this class pass 5.
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 10);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    var data = profileInRam.Get<LedPulseParameters>();
                    zoneSelect = data.ZoneSelect;
                    startMode = data.StartMode;
                    stopMode = data.StopMode;
                    randomMode = data.RandomMode == RandomMode.Enable;
                    cycleTime = data.CycleTime;
                    // The colour array is cloned from the decoded payload. Its length follows the
                    // reply, which is not checked against eight.
                    groupColor = (ARGB[])data.GroupColor.Clone();
                }
            }

            return res;
        }
        #endregion LedPulse


        #region LedSpiralRainbow

        /// <summary>
        /// Sends spiral-rainbow settings. The direction is carried as a LedSubLightingEffectMode
        /// value, and exactly eight colours are required.
        /// </summary>
        public bool WriteLedSpiralRainbowParameters(LedZoneSelect zoneSelect,
                                                LedStartMode startMode,
                                                LedStopMode stopMode,
                                                LedSubLightingEffectMode direction,
                                                ushort cycleTime,
                                                ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // A wrong colour count returns false before any report is built, so nothing reaches
            // the device.
            if (groupColor.Length != 8)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedSpiralRainbowParameters);
            // DisplayGroupNumberOfCycle is fixed at 7 even though eight colours are required and
            // sent. The caller cannot change it.
            var data = new LedSpiralRainbowParameters
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                Direction = direction,
                CycleTime = cycleTime,
                DisplayGroupNumberOfCycle = 7,
                GroupColor = (ARGB[])groupColor.Clone()
            };
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }

        /// <summary>
        /// Reads spiral-rainbow settings back into the same set of values the write accepts.
        /// </summary>
        public bool ReadLedSpiralRainbowParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode,
                                           out LedSubLightingEffectMode direction,
                                           out ushort cycleTime,
                                           out ARGB[] groupColor,
                                           bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            // The fallback direction is None.
            direction = LedSubLightingEffectMode.None;
            cycleTime = 0;
            groupColor = new ARGB[8];
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedSpiralRainbowParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    // Decoded with the same payload type used by the write, then each field is
                    // copied out.
                    var data = profileInRam.Get<LedSpiralRainbowParameters>();
                    zoneSelect = data.ZoneSelect;
                    startMode = data.StartMode;
                    stopMode = data.StopMode;
                    direction = data.Direction;
                    cycleTime = data.CycleTime;
                    groupColor = (ARGB[])data.GroupColor.Clone();
                }
            }

            return res;
        }
        #endregion LedSpiralRainbow


        #region LedRainbowWave

        /// <summary>
        /// Sends rainbow-wave settings: random mode, direction, cycle time and exactly eight
        /// colours. DisplayGroupNumberOfCycle is fixed at 7.
        /// </summary>
        public bool WriteLedRainbowWaveParameters(LedZoneSelect zoneSelect,
                                                LedStartMode startMode,
                                                LedStopMode stopMode,
                                                bool randomMode,
                                                LedSubLightingEffectMode direction,
                                                ushort cycleTime,
                                                ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Same eight-colour precondition as the pulse and spiral writes. On failure false is
            // returned and nothing is sent.
            if (groupColor.Length != 8)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedRainbowWaveParameters);
            var data = new LedRainbowWaveParameters
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                RandomMode = randomMode ? RandomMode.Enable : RandomMode.Disable,
                Direction = direction,
                CycleTime = cycleTime,
                DisplayGroupNumberOfCycle = 7,
                GroupColor = (ARGB[])groupColor.Clone()
            };
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }

        /// <summary>
        /// Reads rainbow-wave settings. Every output has a fallback so the method can return early
        /// without leaving any out value unassigned.
        /// </summary>
        public bool ReadLedRainbowWaveParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode,
                                           out bool randomMode,
                                           out LedSubLightingEffectMode direction,
                                           out ushort cycleTime,
                                           out ARGB[] groupColor,
                                           bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            randomMode = false;
            direction = LedSubLightingEffectMode.None;
            cycleTime = 0;
            groupColor = new ARGB[8];
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedRainbowWaveParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            // This read passes 20 as the second argument, the largest value used in this class.
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 20);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    var data = profileInRam.Get<LedRainbowWaveParameters>();
                    zoneSelect = data.ZoneSelect;
                    startMode = data.StartMode;
                    stopMode = data.StopMode;
                    // Only RandomMode.Enable reads as true.
                    randomMode = data.RandomMode == RandomMode.Enable;
                    direction = data.Direction;
                    cycleTime = data.CycleTime;
                    groupColor = (ARGB[])data.GroupColor.Clone();
                }
            }

            return res;
        }
        #endregion LedRainbowWave


        #region LedTrigger

        /// <summary>
        /// Sends trigger-effect settings, including a TriggerSubMode and three ushort times passed
        /// through unchanged, plus exactly eight colours.
        /// </summary>
        public bool WriteLedTriggerParameters(LedZoneSelect zoneSelect,
                                                LedStartMode startMode,
                                                LedStopMode stopMode,
                                                bool randomMode,
                                                TriggerSubMode subMode,
                                                ushort fadeIn,
                                                ushort fadeOut,
                                                ushort colorShiftTime,
                                                ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Rejects any colour count other than eight before building a report.
            if (groupColor.Length != 8)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedTriggerParameters);
            // DisplayGroupNumberOfCycle is again fixed at 7. The three times are copied from the
            // caller without checks.
            var data = new LedTriggerParameters
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                RandomMode = randomMode ? RandomMode.Enable : RandomMode.Disable,
                TriggerSubMode = subMode,
                FadeInTime = fadeIn,
                FadeOutTime = fadeOut,
                ColorShiftTime = colorShiftTime,
                DisplayGroupNumberOfCycle = 7,
                GroupColor = (ARGB[])groupColor.Clone()
            };
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }

        /// <summary>
        /// Reads trigger settings. The three times are returned as the same raw ushort values the
        /// write sends.
        /// </summary>
        public bool ReadLedTriggerParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode,
                                           out bool randomMode,
                                           out TriggerSubMode subMode,
                                           out ushort fadeIn,
                                           out ushort fadeOut,
                                           out ushort colorShitTime,
                                           out ARGB[] groupColor,
                                           bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            randomMode = false;
            // The fallback sub-mode is TriggerSubMode.TypeLighting, and each time falls back to 0.
            subMode = TriggerSubMode.TypeLighting;
            fadeIn = 0;
            fadeOut = 0;
            colorShitTime = 0;
            groupColor = new ARGB[8];
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedTriggerParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    // One decode supplies all nine outputs, so they always come from the same
                    // reply.
                    var data = profileInRam.Get<LedTriggerParameters>();
                    zoneSelect = data.ZoneSelect;
                    startMode = data.StartMode;
                    stopMode = data.StopMode;
                    randomMode = data.RandomMode == RandomMode.Enable;
                    subMode = data.TriggerSubMode;
                    fadeIn = data.FadeInTime;
                    fadeOut = data.FadeOutTime;
                    colorShitTime = data.ColorShiftTime;
                    groupColor = (ARGB[])data.GroupColor.Clone();
                }
            }

            return res;
        }
        #endregion LedTrigger




        #region LedStarShining

        /// <summary>
        /// Sends star-shining settings. Brightness is a byte, so it covers 0 to 255 and needs no
        /// range check here. No colours are sent.
        /// </summary>
        public bool WriteLedStarShiningParameters(LedZoneSelect zoneSelect,
                                                LedStartMode startMode,
                                                LedStopMode stopMode,
                                                ushort cycleTime,
                                                byte brightness)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedStarShiningParameters);
            // All five values come straight from the caller, with no fixed fields added.
            var data = new LedStarShiningParameters
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                CycleTime = cycleTime,
                Brightness = brightness,
            };
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }


        /// <summary>
        /// Reads star-shining settings. On failure brightness and cycle time are both 0.
        /// </summary>
        public bool ReadLedStarShiningParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode,
                                           out ushort cycleTime,
                                           out byte brightness,
                                           bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            cycleTime = 0;
            brightness = 0;
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedStarShiningParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    // Decoded with the same LedStarShiningParameters type the write uses.
                    var data = profileInRam.Get<LedStarShiningParameters>();
                    zoneSelect = data.ZoneSelect;
                    startMode = data.StartMode;
                    stopMode = data.StopMode;
                    cycleTime = data.CycleTime;
                    brightness = data.Brightness;
                }
            }

            return res;
        }
        #endregion LedStarShining

        #region LedFadeInAndOut

        /// <summary>
        /// Sends only a colour for fade in and out. The payload reuses the LedStaticOnParameters
        /// layout with zone, start, stop and random mode fixed.
        /// </summary>
        public bool WriteLedFadeInAndOutParameters(ARGB color)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedFadeInAndOutParameters);
            // The fixed values are All, WithProfile, Never and Disable. The caller cannot change
            // them through this method.
            var data = new LedStaticOnParameters
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                RandomMode = RandomMode.Disable,
                Color = color
            };
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }

        /// <summary>
        /// Reads the fade colour only. The fixed fields in the same payload are not returned.
        /// </summary>
        public bool ReadLedFadeInAndOutParameters(out ARGB color, bool def = false)
        {
            color = new ARGB();
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedFadeInAndOutParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    // Decoded as LedStaticOnParameters because the write uses that layout for this
                    // command.
                    var data = profileInRam.Get<LedStaticOnParameters>();
                    color = data.Color;
                }
            }

            return res;
        }
        #endregion LedFadeInAndOut

        #region LedByRow

        /// <summary>
        /// Sends row colours. Exactly seven colours are required, unlike the eight that most other
        /// multi-colour effects require.
        /// </summary>
        public bool WriteLedByRowParameters(ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // For example, passing eight colours returns false and sends nothing.
            if (groupColor.Length != 7)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedByRowParameters);
            // DisplayGroupNumberOfCycle is taken from the array length, which after the check
            // above is always 7. Zone, start, stop and random mode are fixed.
            var data = new LedByRowParameters
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                RandomMode = RandomMode.Disable,
                DisplayGroupNumberOfCycle = (byte)groupColor.Length,
                GroupColor = (ARGB[])groupColor.Clone()
            };
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }

        /// <summary>
        /// Reads the row colours only.
        /// </summary>
        public bool ReadLedByRowParameters(out ARGB[] groupColor, bool def = false)
        {
            // The fallback is seven default ARGB entries, matching the length the write requires.
            groupColor = new ARGB[7];
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedByRowParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    var data = profileInRam.Get<LedByRowParameters>();
                    // The returned array is a clone of the decoded one, and its length follows the
                    // reply.
                    groupColor = (ARGB[])data.GroupColor.Clone();
                }
            }

            return res;
        }
        #endregion LedByRow




        #region LedExplosion

        /// <summary>
        /// Sends explosion settings using the spiral-rainbow payload layout, with zone, start and
        /// stop fixed, CycleTime fixed at 3000 and DisplayGroupNumberOfCycle at 7. Only direction
        /// and eight colours come from the caller.
        /// </summary>
        public bool WriteLedExplosionParameters(LedSubLightingEffectMode direction, ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The eight-colour rule is the same as for the spiral-rainbow write whose layout this
            // method reuses.
            if (groupColor.Length != 8)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedExplosionParameters);
            var data = new LedSpiralRainbowParameters
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                Direction = direction,
                CycleTime = 3000,
                DisplayGroupNumberOfCycle = 7,
                GroupColor = (ARGB[])groupColor.Clone()
            };
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }


        /// <summary>
        /// Reads only direction and colours for explosion. The fixed cycle time in the payload is
        /// not returned.
        /// </summary>
        public bool ReadLedExplosionParameters(out LedSubLightingEffectMode direction, out ARGB[] groupColor, bool def = false)
        {
            direction = LedSubLightingEffectMode.None;
            groupColor = new ARGB[8];
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedExplosionParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    // Decoded as LedSpiralRainbowParameters because the write uses that layout for
                    // this command.
                    var data = profileInRam.Get<LedSpiralRainbowParameters>();
                    direction = data.Direction;
                    groupColor = (ARGB[])data.GroupColor.Clone();
                }
            }

            return res;
        }
        #endregion LedExplosion


        #region LedRaining

        /// <summary>
        /// Sends only brightness for raining. The payload reuses the star-shining layout with
        /// CycleTime fixed at 2000 and zone, start and stop fixed.
        /// </summary>
        public bool WriteLedRainingParameters(byte brightness)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }


            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedRainingParameters);
            // The fixed cycle time here is 2000, while the star-shining write takes its cycle time
            // from the caller.
            var data = new LedStarShiningParameters
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                CycleTime = 2000,
                Brightness = brightness,
            };
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }


        /// <summary>
        /// Reads raining brightness only. On failure it returns 0.
        /// </summary>
        public bool ReadLedRainingParameters(out byte brightness, bool def = false)
        {
            brightness = 0;
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedRainingParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    // Decoded as LedStarShiningParameters to match the write's layout.
                    var data = profileInRam.Get<LedStarShiningParameters>();
                    brightness = data.Brightness;
                }
            }

            return res;
        }
        #endregion LedRaining



        #region LedBarberLight

        /// <summary>
        /// Sends barber-light settings with exactly three colours, the smallest colour count
        /// required by any write in this class. RandomMode is always sent as Disable.
        /// </summary>
        public bool WriteLedBarberLightParameters(LedZoneSelect ledZoneSelect,
                                                  LedStartMode ledStartMode,
                                                  LedStopMode ledStopMode,
                                                  LedSubLightingEffectMode direction,
                                                  ushort cycleTime,
                                                  ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // For example, passing eight colours returns false here and nothing is sent.
            if (groupColor.Length != 3)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedBarberLightParameters);
            // Zone, start and stop come from the caller here, unlike the fixed-field writes such
            // as explosion and raining.
            var data = new LedBarberLightParameters
            {
                ZoneSelect = ledZoneSelect,
                StartMode = ledStartMode,
                StopMode = ledStopMode,
                RandomMode = RandomMode.Disable,
                Direction = direction,
                CycleTime = cycleTime,
                GroupColor = (ARGB[])groupColor.Clone()
            };
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }


        /// <summary>
        /// Reads barber-light settings. Random mode is not returned, since the write always sends
        /// Disable.
        /// </summary>
        public bool ReadLedBarberLightParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode,
                                           out LedSubLightingEffectMode direction,
                                           out ushort cycleTime,
                                           out ARGB[] groupColor,
                                           bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            direction = LedSubLightingEffectMode.None;
            cycleTime = 0;
            // The fallback is three default ARGB entries, matching the write's requirement.
            groupColor = new ARGB[3];
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedBarberLightParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    var data = profileInRam.Get<LedBarberLightParameters>();
                    zoneSelect = data.ZoneSelect;
                    startMode = data.StartMode;
                    stopMode = data.StopMode;
                    direction = data.Direction;
                    cycleTime = data.CycleTime;
                    // The colour array is cloned from the decoded payload, and its length follows
                    // the reply.
                    groupColor = (ARGB[])data.GroupColor.Clone();
                }
            }

            return res;
        }
        #endregion LedBarberLight


        #region LedWaveLightBar

        /// <summary>
        /// Sends a single colour for the wave light bar. Zone, start and stop are fixed and
        /// CycleTime is fixed at 3000.
        /// </summary>
        public bool WriteLedWaveLightBarParameters(ARGB color)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedWaveLightBarParameters);
            // Only Color comes from the caller, so the other values are the same on every call.
            var data = new LedWaveLightBarParameters
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                CycleTime = 3000,
                Color = color,
            };
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }


        /// <summary>
        /// Reads the wave light bar colour only. On failure it returns a default ARGB.
        /// </summary>
        public bool ReadLedWaveLightBarParameters(out ARGB color, bool def = false)
        {
            color = new ARGB();
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedWaveLightBarParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    // Only the colour is copied out; the fixed cycle time is not returned.
                    var data = profileInRam.Get<LedWaveLightBarParameters>();
                    color = data.Color;
                }
            }

            return res;
        }
        #endregion


        #region LedThunder

        /// <summary>
        /// Sends a single thunder colour using the wave light bar payload layout, but with
        /// CycleTime fixed at 2000 instead of 3000.
        /// </summary>
        public bool WriteLedThunderParameters(ARGB color)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedThunderParameters);
            // Only the MainCommand and the fixed cycle time distinguish this report from the one
            // WriteLedWaveLightBarParameters sends.
            var data = new LedWaveLightBarParameters
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                CycleTime = 2000,
                Color = color,
            };
            profileInRam.CalculateCheckSum(data);
            return _hidDevice.SetFeature(profileInRam);
        }


        /// <summary>
        /// Reads the thunder colour only. On failure it returns a default ARGB.
        /// </summary>
        public bool ReadLedThunderParameters(out ARGB color, bool def = false)
        {
            color = new ARGB();
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var profileInRam = new ProfileInRamUsbFeatureReport(MainCommand.LedThunderParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var res = _hidDevice.SetAndGetFeature(ref profileInRam, 5);
            if (res)
            {
                res = profileInRam.ResponseCommand == ResponseCommand.Success;
                if (res)
                {
                    // Decoded as LedWaveLightBarParameters to match the layout the write uses for
                    // this command.
                    var data = profileInRam.Get<LedWaveLightBarParameters>();
                    color = data.Color;
                }
            }

            return res;
        }
        #endregion LedThunder
    }
}
