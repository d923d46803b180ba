/*
 * Reads and writes settings of a time-of-flight sensor, key functions and LED lighting effects on
 * an injected HID device, one Write and one Read method per setting, each exchanged as a
 * ProfileInRamUsbFeatureReport. Every write checks that the device is initialized, fills a payload
 * struct, passes it to CalculateCheckSum on a report built from a MainCommand, and sends it with
 * SetFeature. Every read first sets its out values to fallbacks, then sends a report carrying
 * SubCommand.Read or SubCommand.ReadDefault through SetAndGetFeature. It copies fields out of the
 * returned payload only when the device answers ResponseCommand.Success. The device is the only
 * shared state, and each method returns false when it is not initialized or the exchange does not
 * succeed.
 */
using ZensaLix.Hardwares.Z15RGBUK.Defines;

namespace ZensaLix.Hardwares.Z15RGBUK
{
    /// <summary>
    /// Holds nothing but the device, so one instance serves every setting, and its methods can be
    /// called in any order once the device is initialized; each call builds and sends its own
    /// report.
    /// </summary>
    public class TOF
    {
        /// <summary>
        /// Set once in the constructor and never reassigned; every method checks its IsInitialized
        /// flag before building a report.
        /// </summary>
        private readonly IHidDevice _hidDevice;

        /// <summary>
        /// Stores the device as given with no check, so readiness is tested on each call rather
        /// than at construction.
        /// </summary>
        public TOF(IHidDevice hidDevice)
        {
            this._hidDevice = hidDevice;
        }

        /// <summary>
        /// TOF Enable/disable
        /// </summary>
        public bool WriteTofEnable(bool enable)
        {
            // When the device is not ready, the method returns before any report is built, so
            // nothing is sent; the false result looks the same as a failed transfer.
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            // Only the main command is given here, while the read methods pass Read or ReadDefault
            // explicitly as the second argument.
            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.TofActiveSwitch);
            // The flag goes out as a byte: true becomes 1 and false becomes 0, matching the check
            // in ReadTofEnable.
            var newValue = new TOFEnable
            {
                Enable = (byte) (enable ? 1 : 0)
            };

            // newValue is used nowhere else, so this call is the only route by which the payload
            // reaches the report, and it also computes the checksum; it has to run before
            // SetFeature.
            requestReport.CalculateCheckSum(newValue);

            // A write counts as successful on SetFeature's result alone; no ResponseCommand is
            // read back, unlike the read methods.
            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        /// <summary>
        /// def switches the request subcommand from SubCommand.Read to SubCommand.ReadDefault; the
        /// rest of the exchange and the decoding are the same.
        /// </summary>
        public bool ReadTofEnable(out bool enable, bool def = false)
        {
            // Out parameters must be assigned on every path, so false is set first; it is what the
            // caller sees whenever the method returns false.
            enable = false;

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.TofActiveSwitch, def ? SubCommand.ReadDefault : SubCommand.Read);
            // requestReport is passed by ref, and the code below reads ResponseCommand and the
            // payload from that same variable, so the reply replaces the request. The 5 is handed
            // to SetAndGetFeature unchanged; other reads in this class pass 10 or 20.
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                // A completed transfer is not enough: the device's ResponseCommand must also be
                // Success, or the method returns false and enable keeps its fallback.
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    var response = requestReport.Get<TOFEnable>();
                    // Only a byte of exactly 1 reads as enabled; 0, 2 or any other value gives
                    // false.
                    enable = response.Enable == 1;
                }
            }

            return result;
        }

        /// <summary>
        /// TOF Distance Setting
        /// </summary>
        public bool WriteTofDistanceSetting(ushort distance)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            // Same write sequence as WriteTofEnable, with the TOFDistanceSetting payload under
            // MainCommand.TofDistanceSetting.
            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.TofDistanceSetting);
            // The distance is a ushort, so 0 to 65535 can be sent; it goes out as given, with no
            // range check in this method.
            var newValue = new TOFDistanceSetting
            {
                Distance = distance
            };

            requestReport.CalculateCheckSum(newValue);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadTofDistanceSetting(out ushort distance, bool def = false)
        {
            // 0 is also a distance the device can report, so only the false return, not the value,
            // marks a failed read.
            distance = 0;

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.TofDistanceSetting, def ? SubCommand.ReadDefault : SubCommand.Read);
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                // A device reply other than Success leaves distance at 0 and turns the result to
                // false.
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    var response = requestReport.Get<TOFDistanceSetting>();
                    distance = response.Distance;
                }
            }

            return result;
        }

        /// <summary>
        /// TOF Approaching Time
        /// </summary>
        public bool WriteTofApproachingTime(ushort time)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            // Uses the shared TOFTime payload; the leaving-time and welcome-time writers send the
            // same struct and differ only in the MainCommand.
            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.TofLeftApproaching);
            var newValue = new TOFTime
            {
                Time = time
            };

            requestReport.CalculateCheckSum(newValue);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadTofApproachingTime(out ushort time, bool def = false)
        {
            // As with distance, a time of 0 after a false return is the fallback, not a device
            // value.
            time = 0;

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.TofLeftApproaching, def ? SubCommand.ReadDefault : SubCommand.Read);
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    // Decoded with TOFTime, the same layout the writer sends, so Time comes back
                    // in the same units it was written in.
                    var response = requestReport.Get<TOFTime>();
                    time = response.Time;
                }
            }

            return result;
        }

        /// <summary>
        /// TOF Leaving time
        /// </summary>
        public bool WriteTofLeavingTime(ushort time)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            // Same TOFTime payload as the approaching time, sent under MainCommand.TtofLeftLeaving
            // instead.
            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.TtofLeftLeaving);
            var newValue = new TOFTime
            {
                Time = time
            };

            requestReport.CalculateCheckSum(newValue);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadTofLeavingTime(out ushort time, bool def = false)
        {
            time = 0;

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            // Reads under the same command the writer uses, so a value written by
            // WriteTofLeavingTime is what a Read (not ReadDefault) returns.
            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.TtofLeftLeaving, def ? SubCommand.ReadDefault : SubCommand.Read);
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    var response = requestReport.Get<TOFTime>();
                    time = response.Time;
                }
            }

            return result;
        }

        /// <summary>
        /// TOF Approaching LED Lighting Effect
        /// </summary>
        public bool WriteTofApproachingLEDLightingEffect(LedMainLightingEffectMode mainMode, LedSubLightingEffectMode subMode = LedSubLightingEffectMode.None)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            // Sends the same LightingEffectMode payload as WriteLedLightingEffectMode, but under
            // MainCommand.TofActiveLedMode, so the two settings are stored separately.
            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.TofActiveLedMode);
            // subMode defaults to None, so a caller that passes only a main mode sends None as the
            // sub mode.
            var newValue = new LightingEffectMode
            {
                LedMainMode = mainMode,
                LedSubMode = subMode
            };

            requestReport.CalculateCheckSum(newValue);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadTofApproachingLEDLightingEffect(out LedMainLightingEffectMode mainMode, out LedSubLightingEffectMode subMode, bool def = false)
        {
            // On failure the caller gets Off and None, which are also valid settings, so the
            // return value has to be checked to tell a real Off from a failed read.
            mainMode = LedMainLightingEffectMode.Off;
            subMode = LedSubLightingEffectMode.None;

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.TofActiveLedMode, def ? SubCommand.ReadDefault : SubCommand.Read);
            // Passes 5 here, while ReadLedLightingEffectMode, which decodes the same payload type,
            // passes 10.
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    var response = requestReport.Get<LightingEffectMode>();
                    mainMode = response.LedMainMode;
                    subMode = response.LedSubMode;
                }
            }

            return result;
        }

        /// <summary>
        /// TOF Welcome: time of LED effect
        /// </summary>
        public bool WriteTofWelcomeTimeOfLedEffect(ushort time)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            // Welcome time uses the TOFTime payload again, under
            // MainCommand.TofWelcomeLightingTime.
            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.TofWelcomeLightingTime);
            var newValue = new TOFTime
            {
                Time = time
            };

            requestReport.CalculateCheckSum(newValue);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadTofWelcomeTimeOfLedEffect(out ushort time, bool def = false)
        {
            // Fallback of 0, returned unchanged when the device is not initialized or the reply is
            // not Success.
            time = 0;

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.TofWelcomeLightingTime, def ? SubCommand.ReadDefault : SubCommand.Read);
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    var response = requestReport.Get<TOFTime>();
                    time = response.Time;
                }
            }

            return result;
        }

        /// <summary>
        /// Primary & Secondary mode: Key define
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, Defines.LedKeyPosition keyPosition,
            Defines.KeyDefine keyDefine)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            // One command, PrimarySecondaryKeyCustomFunction, covers both modes; which one is
            // meant travels inside the payload.
            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.PrimarySecondaryKeyCustomFunction);
            // primarySecondary is a GeneralUsbSubCommand but is placed in the payload beside the
            // key position and definition, not used as the report's subcommand.
            var keyFunctionReport = new KeyFunctionReport
            {
                PrimarySecondary = primarySecondary,
                KeyPosition = keyPosition,
                KeyDefine = keyDefine
            };

            requestReport.CalculateCheckSum(keyFunctionReport);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }


        public bool ReadKeyFunction(GeneralUsbSubCommand primarySecondary, Defines.LedKeyPosition keyPosition,
            out Defines.KeyDefine keyDefine, bool def = false)
        {
            // A freshly constructed KeyDefine is the fallback returned when the device is not
            // ready or the read fails.
            keyDefine = new Defines.KeyDefine();

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            // The subcommand selects current or default definitions, exactly as in the other
            // reads.
            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.PrimarySecondaryKeyCustomFunction,
                def ? SubCommand.ReadDefault : SubCommand.Read);
            // Unlike the other reads, this request carries data: PrimarySecondary and KeyPosition
            // name which entry to return, and KeyDefine is left at its default value.
            var keyFunctionReport = new KeyFunctionReport
            {
                PrimarySecondary = primarySecondary,
                KeyPosition = keyPosition
            };

            // Because the request has a payload, it must pass through CalculateCheckSum before the
            // exchange, the same as a write.
            requestReport.CalculateCheckSum(keyFunctionReport);

            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    // The response overwrites the request struct; only its KeyDefine is handed
                    // back, and the echoed position is not compared with the one asked for.
                    keyFunctionReport = requestReport.Get<KeyFunctionReport>();
                    keyDefine = keyFunctionReport.KeyDefine;
                }
            }

            return result;
        }


        /// <summary>
        /// LED Lighting Effect mode
        /// </summary>
        public bool WriteLedLightingEffectMode(LedMainLightingEffectMode mainMode, LedSubLightingEffectMode subMode)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedLightingEffectMode);
            // Main and sub mode are sent together in one LightingEffectMode payload, so changing
            // one means sending both.
            var newValue = new LightingEffectMode
            {
                LedMainMode = mainMode,
                LedSubMode = subMode
            };

            requestReport.CalculateCheckSum(newValue);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadLedLightingEffectMode(out LedMainLightingEffectMode mainMode, out LedSubLightingEffectMode subMode, bool def = false)
        {
            // Off and None are the fallbacks, the same pair the TOF approaching-mode reader uses.
            mainMode = LedMainLightingEffectMode.Off;
            subMode = LedSubLightingEffectMode.None;

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedLightingEffectMode, def ? SubCommand.ReadDefault : SubCommand.Read);
            // Passes 10 to SetAndGetFeature, not the 5 used by most reads in this class.
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 10);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    var response = requestReport.Get<LightingEffectMode>();
                    mainMode = response.LedMainMode;
                    subMode = response.LedSubMode;
                }
            }

            return result;
        }

        /// <summary>
        /// LED Lighting Effect mode: static on parameters
        /// </summary>
        public bool WriteLedStaticOnParameters(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, ARGB color)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedStaticOnParameters);
            // All four arguments go straight into the payload; no field of LedStaticOnParameters
            // is fixed here, and RandomMode is not set.
            var newValue = new LedStaticOnParameters
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                Color = color
            };

            requestReport.CalculateCheckSum(newValue);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadLedStaticOnParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode,
            out LedStopMode stopMode, out ARGB color, bool def = false)
        {
            // These fallbacks, All, WithProfile and Never, are the same values the fixed-parameter
            // writers such as WriteLedFadeInAndOutParameters always send.
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            color = new ARGB();

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedStaticOnParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    // Every field the writer sets is copied back, so a successful read mirrors the
                    // arguments of a successful write.
                    var response = requestReport.Get<LedStaticOnParameters>();
                    zoneSelect = response.ZoneSelect;
                    startMode = response.StartMode;
                    stopMode = response.StopMode;
                    color = response.Color;
                }
            }

            return result;
        }

        /// <summary>
        /// LED Lighting Effect mode: breathing parameters
        /// </summary>
        public bool WriteLedBreathingParameters(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode,
            bool randomMode, ushort cycleTime, HoldPercentageARGB[] groupColor)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedBreathingParameters);
            // randomMode maps true to RandomMode.Enable and false to Disable; the reader maps back
            // with Enable as the only true value. The colors are cloned, so changing the caller's
            // array after the call does not alter this payload.
            var newValue = new LedBreathingParameters
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                RandomMode = randomMode ? RandomMode.Enable : RandomMode.Disable,
                CycleTime = cycleTime,
                GroupColor = (HoldPercentageARGB[]) groupColor.Clone()
            };

            requestReport.CalculateCheckSum(newValue);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadLedBreathingParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode,
            out bool randomMode, out ushort cycleTime, out HoldPercentageARGB[] groupColor, bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            randomMode = false;
            cycleTime = 0;
            // The fallback array has two entries; on success it is replaced by a copy of whatever
            // array the response holds.
            groupColor = new HoldPercentageARGB[2];

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedBreathingParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    var response = requestReport.Get<LedBreathingParameters>();
                    zoneSelect = response.ZoneSelect;
                    startMode = response.StartMode;
                    stopMode = response.StopMode;
                    randomMode = response.RandomMode == RandomMode.Enable;
                    cycleTime = response.CycleTime;
                    // Cloned so that the array handed to the caller is a different array object
                    // from the one inside the response struct.
                    groupColor = (HoldPercentageARGB[]) response.GroupColor.Clone();
                }
            }

            return result;
        }

        /// <summary>
        /// LED Lighting Effect mode: pulse parameters
        /// <para>group color size = 8</para>
        /// </summary>
        public bool WriteLedPulseParameters(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode,
            bool randomMode, ushort cycleTime, ARGB[] groupColor)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            // Exactly eight colors are needed; a seven-entry array, for example, returns false
            // here without sending anything. A null array throws at this check, which runs after
            // the IsInitialized test.
            if (groupColor.Length != 8)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedPulseParameters);
            // Only zone, start and stop modes, random mode, cycle time and colors come from the
            // caller. DisplayGroupNumberOfCycle 7, both hold percentages of 10 and a Background
            // built from byte.MaxValue and three zeros are fixed, and the reader does not return
            // them.
            var newValue = new LedPulseParameters
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                RandomMode = randomMode ? RandomMode.Enable : RandomMode.Disable,
                CycleTime = cycleTime,
                DisplayGroupNumberOfCycle = 7,
                OnHoldPercentage = 10,
                OffHoldPercentage = 10,
                Background = new ARGB(byte.MaxValue, 0, 0, 0),
                GroupColor = (ARGB[]) groupColor.Clone()
            };

            requestReport.CalculateCheckSum(newValue);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadLedPulseParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode,
            out bool randomMode, out ushort cycleTime, out ARGB[] groupColor, bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            randomMode = false;
            cycleTime = 0;
            // Eight default colors are the fallback, the same length the writer insists on.
            groupColor = new ARGB[8];

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedPulseParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            // Passes 10, like ReadLedLightingEffectMode.
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 10);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    var response = requestReport.Get<LedPulseParameters>();
                    zoneSelect = response.ZoneSelect;
                    startMode = response.StartMode;
                    stopMode = response.StopMode;
                    randomMode = response.RandomMode == RandomMode.Enable;
                    cycleTime = response.CycleTime;
                    // Only the caller-facing fields are copied out; the fixed fields the writer
                    // sends are read but dropped.
                    groupColor = (ARGB[]) response.GroupColor.Clone();
                }
            }

            return result;
        }

        /// <summary>
        /// LED Lighting Effect mode: spiral rainbow parameters
        /// <para>groupColor size = 8</para>
        /// </summary>
        public bool WriteLedSpiralRainbowParameters(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode,
            LedSubLightingEffectMode direction, ushort cycleTime, ARGB[] groupColor)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            // Same eight-color requirement as the pulse writer; any other length returns false
            // before a report is built.
            if (groupColor.Length != 8)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedSpiralRainbowParameters);

            // direction is a LedSubLightingEffectMode carried in the Direction field.
            // DisplayGroupNumberOfCycle is fixed at 7, and no RandomMode is set for this effect.
            var newValue = new LedSpiralRainbowParameters
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                Direction = direction,
                CycleTime = cycleTime,
                DisplayGroupNumberOfCycle = 7,
                GroupColor = (ARGB[]) groupColor.Clone()
            };

            requestReport.CalculateCheckSum(newValue);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadLedSpiralRainbowParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode,
            out LedSubLightingEffectMode direction, out ushort cycleTime, out ARGB[] groupColor, bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            direction = LedSubLightingEffectMode.None;
            cycleTime = 0;
            // Eight default colors are the fallback, matching the length the writer requires.
            groupColor = new ARGB[8];

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedSpiralRainbowParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    var response = requestReport.Get<LedSpiralRainbowParameters>();
                    zoneSelect = response.ZoneSelect;
                    startMode = response.StartMode;
                    stopMode = response.StopMode;
                    direction = response.Direction;
                    cycleTime = response.CycleTime;
                    groupColor = (ARGB[]) response.GroupColor.Clone();
                }
            }

            return result;
        }

        /// <summary>
        /// LED Lighting Effect mode: rainbow wave parameters
        /// <para>groupColor size = 8</para>
        /// </summary>
        public bool WriteLedRainbowWaveParameters(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode,
            bool randomMode, LedSubLightingEffectMode direction, ushort cycleTime, ARGB[] groupColor)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            // Eight colors again; with the check passed, the array is cloned into the payload.
            if (groupColor.Length != 8)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedRainbowWaveParameters);
            // This writer takes both a random-mode flag and a direction, and sends the same fixed
            // DisplayGroupNumberOfCycle of 7 as the pulse and spiral writers.
            var newValue = new LedRainbowWaveParameters
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                RandomMode = randomMode ? RandomMode.Enable : RandomMode.Disable,
                Direction = direction,
                CycleTime = cycleTime,
                DisplayGroupNumberOfCycle = 7,
                GroupColor = (ARGB[]) groupColor.Clone()
            };

            requestReport.CalculateCheckSum(newValue);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadLedRainbowWaveParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode,
            out bool randomMode, out LedSubLightingEffectMode direction, out ushort cycleTime, out ARGB[] groupColor, bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            randomMode = false;
            direction = LedSubLightingEffectMode.None;
            cycleTime = 0;
            groupColor = new ARGB[8];

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedRainbowWaveParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            // Passes 20, the largest value handed to SetAndGetFeature in this class.
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 20);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    var response = requestReport.Get<LedRainbowWaveParameters>();
                    zoneSelect = response.ZoneSelect;
                    startMode = response.StartMode;
                    stopMode = response.StopMode;
                    randomMode = response.RandomMode == RandomMode.Enable;
                    direction = response.Direction;
                    cycleTime = response.CycleTime;
                    groupColor = (ARGB[]) response.GroupColor.Clone();
                }
            }

            return result;

        }

        /// <summary>
        /// LED Lighting Effect mode: LedTriggerParameters
        /// <para>groupColor size = 8</para>
        /// </summary>
        public bool WriteLedTriggerParameters(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, bool randomMode,
            TriggerSubMode subMode, ushort fadeIn, ushort fadeOut, ushort colorShiftTime, ARGB[] groupColor)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            // Eight colors are required, as for the other multi-color effects apart from by-row
            // (seven) and barber light (three).
            if (groupColor.Length != 8)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedTriggerParameters);
            // The three timings go through unchanged as ushort values: fadeIn to FadeInTime,
            // fadeOut to FadeOutTime and colorShiftTime to ColorShiftTime. The fixed count of 7 is
            // not taken from the caller.
            var newValue = new LedTriggerParameters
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
                GroupColor = (ARGB[]) groupColor.Clone()
            };

            requestReport.CalculateCheckSum(newValue);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadLedTriggerParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode, out bool randomMode,
            out TriggerSubMode subMode, out ushort fadeIn, out ushort fadeOut, out ushort colorShitTime, out ARGB[] groupColor, bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            randomMode = false;
            // TriggerSubMode.TypeLighting is the fallback sub mode when the read does not succeed.
            subMode = TriggerSubMode.TypeLighting;
            fadeIn = 0;
            fadeOut = 0;
            colorShitTime = 0;
            groupColor = new ARGB[8];

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedTriggerParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    var response = requestReport.Get<LedTriggerParameters>();
                    zoneSelect = response.ZoneSelect;
                    startMode = response.StartMode;
                    stopMode = response.StopMode;
                    randomMode = response.RandomMode == RandomMode.Enable;
                    subMode = response.TriggerSubMode;
                    fadeIn = response.FadeInTime;
                    fadeOut = response.FadeOutTime;
                    // colorShitTime receives the ColorShiftTime field, the value the writer fills
                    // from its colorShiftTime argument.
                    colorShitTime = response.ColorShiftTime;
                    groupColor = (ARGB[]) response.GroupColor.Clone();
                }

            }

            return result;
        }

        /// <summary>
        /// LED Lighting Effect mode: LedStarShiningParameters
        /// </summary>
        public bool WriteLedStarShiningParameters(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, ushort cycleTime, byte brightness)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedStarShiningParameters);

            // No color array is involved: the effect is set by cycle time and a single brightness
            // byte, so 0 to 255.
            var newValue = new LedStarShiningParameters
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                CycleTime = cycleTime,
                Brightness = brightness
            };

            requestReport.CalculateCheckSum(newValue);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadLedStarShiningParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode,
            out ushort cycleTime, out byte brightness, bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            cycleTime = 0;
            // A brightness of 0 is the fallback on failure and could also be a real setting, so
            // check the return value.
            brightness = 0;

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedStarShiningParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    var response = requestReport.Get<LedStarShiningParameters>();

                    zoneSelect = response.ZoneSelect;
                    startMode = response.StartMode;
                    stopMode = response.StopMode;
                    cycleTime = response.CycleTime;
                    brightness = response.Brightness;
                }
            }

            return result;
        }

        /// <summary>
        /// LED Lighting Effect mode: LedFadeInAndOutParameters
        /// </summary>
        public bool WriteLedFadeInAndOutParameters(ARGB color)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedFadeInAndOutParameters);
            // Reuses the LedStaticOnParameters layout under a different MainCommand. Only the
            // color comes from the caller, and zone, start, stop and RandomMode are fixed;
            // RandomMode is set here even though WriteLedStaticOnParameters does not set it.
            var newValue = new LedStaticOnParameters
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                RandomMode = RandomMode.Disable,
                Color = color
            };

            requestReport.CalculateCheckSum(newValue);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadLedFadeInAndOutParameters(out ARGB color, bool def = false)
        {
            color = new ARGB();

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedFadeInAndOutParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    // Decoded with the same struct the writer uses, and only Color is handed back;
                    // the fixed fields are ignored.
                    var response = requestReport.Get<LedStaticOnParameters>();
                    color = response.Color;
                }
            }

            return result;
        }

        /// <summary>
        /// LED Lighting Effect mode: LedByRowParameters
        /// <para>groupColor size = 7</para>
        /// </summary>
        public bool WriteLedByRowParameters(ARGB[] groupColor)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            // By-row takes seven colors, not eight; other lengths return false before anything is
            // sent.
            if (groupColor.Length != 7)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedByRowParameters);
            // DisplayGroupNumberOfCycle comes from the array here rather than a constant, so after
            // the check above it is 7.
            var newValue = new LedByRowParameters
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                RandomMode = RandomMode.Disable,
                DisplayGroupNumberOfCycle = (byte) groupColor.Length,
                GroupColor = (ARGB[]) groupColor.Clone()
            };

            requestReport.CalculateCheckSum(newValue);
            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadLedByRowParameters(out ARGB[] groupColor, bool def = false)
        {
            // Seven default colors are the fallback, matching the writer's required length.
            groupColor = new ARGB[7];

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedByRowParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    var response = requestReport.Get<LedByRowParameters>();
                    // The returned array is a clone of the response's array, so its length follows
                    // LedByRowParameters, not the fallback.
                    groupColor = (ARGB[]) response.GroupColor.Clone();
                }
            }

            return result;
        }

        /// <summary>
        /// LED Lighting Effect mode: LedExplosionParameters
        /// <para>groupColor size = 8</para>
        /// </summary>
        public bool WriteLedExplosionParameters(LedSubLightingEffectMode direction, ARGB[] groupColor)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            // Eight colors are required here too, the same count as the spiral rainbow payload
            // this method reuses.
            if (groupColor.Length != 8)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedExplosionParameters);
            // Reuses the LedSpiralRainbowParameters layout under
            // MainCommand.LedExplosionParameters. Cycle time is fixed at 3000 and
            // DisplayGroupNumberOfCycle at 7, so only the direction and the eight colors vary.
            var newValue = new LedSpiralRainbowParameters
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                Direction = direction,
                CycleTime = 3000,
                DisplayGroupNumberOfCycle = 7,
                GroupColor = (ARGB[]) groupColor.Clone()
            };

            requestReport.CalculateCheckSum(newValue);
            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        /// <summary>
        /// LED Lighting Effect mode: LedRainingParameters
        /// </summary>
        public bool WriteLedRainingParameters(byte brightness)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedRainingParameters);
            // Reuses the LedStarShiningParameters layout under MainCommand.LedRainingParameters
            // with a fixed cycle time of 2000, so brightness is the only value the caller sets.
            var newValue = new LedStarShiningParameters
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                CycleTime = 2000,
                Brightness = brightness
            };

            requestReport.CalculateCheckSum(newValue);
            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadLedRainingParameters(out byte brightness, bool def = false)
        {
            brightness = 0;

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedRainingParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    // Decoded as LedStarShiningParameters to match the writer, and only Brightness
                    // is returned.
                    var response = requestReport.Get<LedStarShiningParameters>();
                    brightness = response.Brightness;
                }
            }

            return result;
        }

        /// <summary>
        /// LED Lighting Effect mode: LedBarberLightParameters
        /// <para>group color size = 3</para>
        /// </summary>
        public bool WriteLedBarberLightParameters(LedZoneSelect ledZoneSelect, LedStartMode ledStartMode, LedStopMode ledStopMode,
            LedSubLightingEffectMode direction, ushort cycleTime, ARGB[] groupColor)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            // Barber light takes exactly three colors; for example, passing eight returns false
            // here.
            if (groupColor.Length != 3)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedBarberLightParameters);
            // RandomMode is fixed at Disable, and the reader does not return it; the other fields
            // come from the caller.
            var newValue = new LedBarberLightParameters
            {
                ZoneSelect = ledZoneSelect,
                StartMode = ledStartMode,
                StopMode = ledStopMode,
                RandomMode = RandomMode.Disable,
                Direction = direction,
                CycleTime = cycleTime,
                GroupColor = (ARGB[]) groupColor.Clone()
            };

            requestReport.CalculateCheckSum(newValue);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadLedBarberLightParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode,
            out LedSubLightingEffectMode direction, out ushort cycleTime, out ARGB[] groupColor, bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            direction = LedSubLightingEffectMode.None;
            cycleTime = 0;
            // Three default colors are the fallback, matching the writer's required length.
            groupColor = new ARGB[3];

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedBarberLightParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    var response = requestReport.Get<LedBarberLightParameters>();
                    zoneSelect = response.ZoneSelect;
                    startMode = response.StartMode;
                    stopMode = response.StopMode;
                    direction = response.Direction;
                    cycleTime = response.CycleTime;
                    groupColor = (ARGB[]) response.GroupColor.Clone();
                }
            }

            return result;
        }

        /// <summary>
        /// LED Lighting Effect mode: LedWaveLightBarParameters
        /// </summary>
        public bool WriteLedWaveLightBarParameters(ARGB color)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedWaveLightBarParameters);
            // Only the color is chosen by the caller; zone, start and stop are fixed and the cycle
            // time is 3000.
            var newValue = new LedWaveLightBarParameters
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                CycleTime = 3000,
                Color = color
            };

            requestReport.CalculateCheckSum(newValue);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadLedWaveLightBarParameters(out ARGB color, bool def = false)
        {
            color = new ARGB();

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedWaveLightBarParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    // Only Color is handed back; the fixed cycle time and modes in the response
                    // are not returned.
                    var response = requestReport.Get<LedWaveLightBarParameters>();
                    color = response.Color;
                }
            }

            return result;
        }

        /// <summary>
        /// LED Lighting Effect mode: LedThunderParameters
        /// </summary>
        public bool WriteLedThunderParameters(ARGB color)
        {
            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedThunderParameters);
            // Same LedWaveLightBarParameters payload as the wave light bar, but with cycle time
            // 2000 and MainCommand.LedThunderParameters, so the two effects differ in their
            // command and that one value.
            var newValue = new LedWaveLightBarParameters
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                CycleTime = 2000,
                Color = color
            };

            requestReport.CalculateCheckSum(newValue);

            var result = this._hidDevice.SetFeature(requestReport);
            return result;
        }

        public bool ReadLedThunderParameters(out ARGB color, bool def = false)
        {
            color = new ARGB();

            if (!this._hidDevice.IsInitialized)
            {
                return false;
            }

            var requestReport = new ProfileInRamUsbFeatureReport(MainCommand.LedThunderParameters, def ? SubCommand.ReadDefault : SubCommand.Read);
            var result = this._hidDevice.SetAndGetFeature(ref requestReport, 5);

            if (result)
            {
                result = requestReport.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    // Decoded with the wave light bar struct, matching what
                    // WriteLedThunderParameters sends; only Color is returned.
                    var response = requestReport.Get<LedWaveLightBarParameters>();
                    color = response.Color;
                }
            }

            return result;
        }
    }
}
