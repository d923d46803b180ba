/*
 * Keeps a per-profile cache of profile feature reports for a keyboard reached through an
 * IHidDevice, and edits LED effects and key assignments on top of that cache. Each operation
 * checks that the device is initialized and the profile number is in range, and loads a missing
 * cache entry with ReadProfile. Only then does it change fields on the cached report, recompute
 * its checksum and send it with SetAndGetFeature. A call counts as successful only when the
 * exchange returns true and the device answers with ResponseCommand.Success. Most LED and key
 * edits act on the _profileIndex field, which the ProfileIndex property updates. The
 * DefaultProfile entry is the reference for the reset and compare helpers.
 */
using System;
using System.Collections.Generic;
using ZensaLix.Hardwares.Z5RGB.Defines;
using ZensaLix.Hardwares.USBHID.Keyboard.Enums;

namespace ZensaLix.Hardwares.Z5RGB
{
    /// <summary>
    /// Methods return false instead of throwing when the device is not initialized or a profile
    /// number is rejected; the key lookups are the exception and throw on a bad key position or
    /// selector.
    /// </summary>
    public class Profile
    {
        /// <summary>
        /// ProfileAll and ProfileOfRAM share the value 255, so code that compares against one also
        /// matches the other.
        /// </summary>
        public const byte ProfileAll = 255;
        public const byte ProfileOfRAM = 255;
        /// <summary>
        /// ProfileCurrent is 0, below ProfileMin, so SaveProfile lets it through as its own special
        /// case.
        /// </summary>
        public const byte ProfileCurrent = 0;

        /// <summary>
        /// Starts at ProfileOfRAM (255), which lies outside ProfileMin..ProfileMax, so every
        /// _profileIndex-based LED and key method returns false until a real profile number has
        /// been stored here.
        /// </summary>
        private byte _profileIndex = ProfileOfRAM;
        private readonly IHidDevice _hidDevice;

        /// <summary>
        /// Keyed by profile number; it can hold 1 to 9, DefaultProfile (0xFE) and ProfileOfRAM
        /// (255), the only keys ReadProfile accepts and stores.
        /// </summary>
        public Dictionary<byte, ProfileUsbFeatureReport> ProfileUsbFeatureReports;

        /// <summary>
        /// Preloads the DefaultProfile report, which the reset and compare helpers need; if the
        /// device is not yet initialized nothing is cached, and those helpers load it on first use
        /// instead.
        /// </summary>
        public Profile(IHidDevice hidDevice)
        {
            _hidDevice = hidDevice;
            ProfileUsbFeatureReports = new Dictionary<byte, ProfileUsbFeatureReport>();
            ReadProfile(DefaultProfile);
        }
        /// <summary>
        /// Reading this property talks to the device on every call when it is initialized;
        /// otherwise it returns the last stored value, which is 255 at first.
        /// </summary>
        public byte ProfileIndex
        {
            get
            {
                // Sends a Normal ProfileNumberFeatureReport with 0x00 and reads back the device's
                // active profile number.
                if (_hidDevice.IsInitialized)
                {
                    ProfileNumberFeatureReport report = new ProfileNumberFeatureReport(GeneralUsbSubCommand.Normal, 0x00);

                    if (_hidDevice.SetAndGetFeature(ref report, 5))
                    {
                        if (report.Command.ResponseCommand == ResponseCommand.Success)
                        {
                            // The field is assigned before the parameterless ReadProfile runs,
                            // because that overload reads whichever profile _profileIndex names;
                            // swapping the two lines would load the old profile.
                            _profileIndex = report.ProfileNumber;

                            // Loads the report only when it is missing, so switching between
                            // profiles already read adds no extra read.
                            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
                                ReadProfile();
                        }
                    }
                }
                return _profileIndex;
            }
            // Silently ignores the value when the device is not initialized, when the value is
            // outside 1..9, or when the device refuses it; the cached index then keeps its old
            // value.
            set
            {
                if (!_hidDevice.IsInitialized)
                    return;
                if (value < ProfileMin || value > ProfileMax)
                    return;

                // The AP sub-command carries the requested number, where the getter uses Normal
                // with 0x00 to query.
                ProfileNumberFeatureReport report = new ProfileNumberFeatureReport(GeneralUsbSubCommand.AP, value);

                if (_hidDevice.SetAndGetFeature(ref report, 100))
                {
                    if (report.Command.ResponseCommand == ResponseCommand.Success)
                    {
                        _profileIndex = value;

                        if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
                            ReadProfile();
                    }
                }
            }
        }

        /// <summary>
        /// Valid user profile numbers run from 1 to 9 inclusive; each range check below tests value
        /// &lt; ProfileMin || value &gt; ProfileMax.
        /// </summary>
        public byte ProfileMin
        {
            get { return 0x01; }
        }

        public byte ProfileMax
        {
            get { return 0x09; }
        }

        /// <summary>
        /// Key used both for the device read and in the cache for the reference profile that
        /// SetLedDefault, SetKeyFunctionDefault and the key-assignment checks compare or copy
        /// against.
        /// </summary>
        public byte DefaultProfile
        {
            get { return 0xFE; }
        }

        #region Profile Functions
        /// <summary>
        /// Same device exchange as the ProfileIndex setter, but it leaves _profileIndex and the
        /// cache untouched, so later _profileIndex-based calls still act on the previously stored
        /// profile.
        /// </summary>
        public bool SetProfileNumber(byte number)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (number < ProfileMin || number > ProfileMax)
                return false;

            ProfileNumberFeatureReport report = new ProfileNumberFeatureReport(GeneralUsbSubCommand.AP, number);
            var success = _hidDevice.SetAndGetFeature(ref report, 100);
            if (success)
                success = report.Command.ResponseCommand == ResponseCommand.Success;
            return success;
        }

        /// <summary>
        /// Returns whether the exchange itself succeeded; number is overwritten only when the
        /// device also answers Success.
        /// </summary>
        public bool GetProfileNumber(ref byte number)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            ProfileNumberFeatureReport report = new ProfileNumberFeatureReport(GeneralUsbSubCommand.Normal, 0x00);
            var success = _hidDevice.SetAndGetFeature(ref report, 5);
            if (success)
            {
                if (report.Command.ResponseCommand == ResponseCommand.Success)
                {
                    number = report.ProfileNumber;
                }
            }
            return success;
        }

        /// <summary>
        /// Sends a ReloadCurrentProfileFeatureReport; it changes no cached report, so cached
        /// entries keep the values they had before the reload.
        /// </summary>
        public bool ReloadCurrentProfile()
        {
            if (!_hidDevice.IsInitialized)
                return false;

            ReloadCurrentProfileFeatureReport report = new ReloadCurrentProfileFeatureReport();
            var success = _hidDevice.SetAndGetFeature(ref report, 100);
            if (success)
                success = report.Command.ResponseCommand == ResponseCommand.Success;
            return success;
        }

        public bool ResetProfile(byte number)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            // Accepts 1..9, and also ProfileOfRAM (255) as the one number outside that range.
            if (number < ProfileMin || number > ProfileMax)
            {
                if (number != ProfileOfRAM)
                    return false;
            }

            ResetProfileFeatureReport report = new ResetProfileFeatureReport(number);

            bool success = false;
            return success;
        }

        /// <summary>
        /// Passes ProfileCurrent (0), which the range check in the overload lets through.
        /// </summary>
        public bool SaveProfile()
        {
            return SaveProfile(0x00);
        }

        /// <summary>
        /// Accepts 1..9 and ProfileCurrent (0); for example, 10 and 255 both return false before
        /// anything is sent.
        /// </summary>
        public bool SaveProfile(byte number)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (number < ProfileMin || number > ProfileMax)
            {
                if (number != ProfileCurrent)
                    return false;
            }

            SaveProfileFeatureReport report = new SaveProfileFeatureReport(number);
            var success = _hidDevice.SetAndGetFeature(ref report, 100);
            if (success)
                success = report.Command.ResponseCommand == ResponseCommand.Success;
            return success;
        }

        /// <summary>
        /// Accepts 1..9, DefaultProfile (0xFE) and ProfileOfRAM (255); any other number returns
        /// false.
        /// </summary>
        public bool ReadProfile(byte indexOfProfile)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (indexOfProfile < ProfileMin || indexOfProfile > ProfileMax)
            {
                if (indexOfProfile != DefaultProfile && indexOfProfile != ProfileOfRAM)
                    return false;
            }

            // Builds a Read request for the given profile; the device fills the same report, which
            // is then checked for Success.
            ProfileUsbFeatureReport report = new ProfileUsbFeatureReport(ProfileFunction.Read, indexOfProfile);
            var success = _hidDevice.SetAndGetFeature(ref report, 20);
            if (success)
            {
                success = report.Command.ResponseCommand == ResponseCommand.Success;

                if (success)
                {
                    // The indexer replaces an existing entry instead of throwing on a duplicate
                    // key, so a repeated read refreshes the cache. A failed read leaves any older
                    // entry in place.
                    ProfileUsbFeatureReports[indexOfProfile] = report;
                }
            }
            return success;
        }

        /// <summary>
        /// Reads the profile named by _profileIndex; while that is still 255 this reads
        /// ProfileOfRAM.
        /// </summary>
        public bool ReadProfile()
        {
            return ReadProfile(_profileIndex);
        }

        /// <summary>
        /// Sends the cached report for index back to the device, reading it first if it is not
        /// cached; DefaultProfile and 255 are rejected here.
        /// </summary>
        public bool WriteProfile(byte index)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (index < ProfileMin || index > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(index))
            {
                if (!ReadProfile(index)) return false;
            }

            var report = ProfileUsbFeatureReports[index];
            // The cached report may still carry the Read function from ReadProfile, so the command
            // is switched to Write before sending.
            report.Command.Command = ProfileFunction.Write;
            // The checksum is computed after every field change and right before sending, so it
            // covers the final contents.
            report.CalculateCheckSum();

            var success = _hidDevice.SetAndGetFeature(ref report, 100);
            if (success)
            {
                success = report.Command.ResponseCommand == ResponseCommand.Success;
            }

            return success;
        }

        /// <summary>
        /// Relies on the byte overload's range check, so it returns false while _profileIndex is
        /// still 255.
        /// </summary>
        public bool WriteProfile()
        {
            return WriteProfile(_profileIndex);
        }

        /// <summary>
        /// Sends the caller's report as given, apart from the Write command and a fresh checksum;
        /// it skips the initialization check and the cache.
        /// </summary>
        public bool WriteProfile(ProfileUsbFeatureReport report)
        {
            report.Command.Command = ProfileFunction.Write;
            report.CalculateCheckSum();

            var success = _hidDevice.SetAndGetFeature(ref report, 100);
            if (success)
            {
                success = report.Command.ResponseCommand == ResponseCommand.Success;
            }

            return success;
        }

        /// <summary>
        /// Always rereads the profile first, so the result reflects the device when that read
        /// succeeds.
        /// </summary>
        public bool GetProfile(byte index, ref ProfileUsbFeatureReport report)
        {
            // The result of this read is ignored: if it fails but an older entry exists, that
            // older report is returned with true.
            ReadProfile(index);
            if (ProfileUsbFeatureReports.ContainsKey(index))
            {
                report = ProfileUsbFeatureReports[index];
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region Led Functions
        /// <summary>
        /// Resets the LED settings of the profile in _profileIndex.
        /// </summary>
        public bool SetLedDefault()
        {
            return SetLedDefault(_profileIndex);
        }

        /// <summary>
        /// Copies the lighting mode and every effect block from the DefaultProfile entry into the
        /// target profile, then sends the target.
        /// </summary>
        public bool SetLedDefault(byte profileIndex)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (profileIndex < ProfileMin || profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex)) return false;
            }

            // Both entries must be present before either is indexed; if either read fails the
            // method returns false before anything is copied.
            if (!ProfileUsbFeatureReports.ContainsKey(DefaultProfile))
            {
                if (!ReadProfile(DefaultProfile)) return false;
            }

            var report = ProfileUsbFeatureReports[profileIndex];
            var dReport = ProfileUsbFeatureReports[DefaultProfile];

            report.LedMainLightingEffectMode = dReport.LedMainLightingEffectMode;
            report.LedSubLightingEffectMode = dReport.LedSubLightingEffectMode;

            report.StaticOn = dReport.StaticOn;
            report.Breathing = dReport.Breathing;
            report.Pulse = dReport.Pulse;
            report.SpiralRainbow = dReport.SpiralRainbow;
            report.RainbowWave = dReport.RainbowWave;
            report.Trigger = dReport.Trigger;
            report.StarShining = dReport.StarShining;

            // WriteProfile looks the report up again by profileIndex, sets the Write command and
            // recomputes the checksum before sending.
            return WriteProfile(profileIndex);
        }

        /// <summary>
        /// Reads the modes from the cached report for _profileIndex, loading it if needed.
        /// </summary>
        public bool GetLedLightingEffect(ref LedMainLightingEffectMode ledMainLightingEffectMode, ref LedSubLightingEffectMode ledSubLightingEffectMode)
        {
            return GetLedLightingEffect(_profileIndex, ref ledMainLightingEffectMode, ref ledSubLightingEffectMode);
        }

        /// <summary>
        /// Unlike the setter, this also accepts DefaultProfile, so the reference profile's modes
        /// can be read; on false both ref arguments keep their values.
        /// </summary>
        public bool GetLedLightingEffect(byte profileIndex, ref LedMainLightingEffectMode ledMainLightingEffectMode, ref LedSubLightingEffectMode ledSubLightingEffectMode)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            // ProfileOfRAM is not accepted here even though ReadProfile would take it.
            if (profileIndex < ProfileMin || profileIndex > ProfileMax)
            {
                if (profileIndex != DefaultProfile)
                    return false;
            }

            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex)) return false;
            }

            var report = ProfileUsbFeatureReports[profileIndex];
            ledMainLightingEffectMode = report.LedMainLightingEffectMode;
            ledSubLightingEffectMode = report.LedSubLightingEffectMode;

            return true;
        }

        /// <summary>
        /// Only sets the two mode fields on the report taken from the cache; nothing is sent to the
        /// device and no checksum is computed here.
        /// </summary>
        public bool SetLedLightingEffect(byte profileIndex, LedMainLightingEffectMode ledMainLightingEffectMode, LedSubLightingEffectMode ledSubLightingEffectMode)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (profileIndex < ProfileMin || profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex)) return false;
            }

            var report = ProfileUsbFeatureReports[profileIndex];
            report.LedMainLightingEffectMode = ledMainLightingEffectMode;
            report.LedSubLightingEffectMode = ledSubLightingEffectMode;

            return true;
        }

        /// <summary>
        /// Turns lighting off for the profile in _profileIndex by setting the main mode to Off and
        /// the sub mode to None, then sends the report.
        /// </summary>
        public bool StaticOff()
        {
            if (!_hidDevice.IsInitialized)
                return false;
            // Checks the field, not the ProfileIndex property, so no device query happens; a
            // profile chosen only through SetProfileNumber is not reflected here.
            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            var report = ProfileUsbFeatureReports[_profileIndex];
            // Write command, mode fields and effect block are all set before CalculateCheckSum,
            // the same order every effect method below follows.
            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.Off;
            report.LedSubLightingEffectMode = LedSubLightingEffectMode.None;
            report.CalculateCheckSum();

            var success = _hidDevice.SetAndGetFeature(ref report, 100);
            if (success)
            {
                success = report.Command.ResponseCommand == ResponseCommand.Success;
            }

            return success;
        }
        /// <summary>
        /// Sets the StaticOn mode and replaces the StaticOn block with one built from the caller's
        /// zone, start, stop mode and colour.
        /// </summary>
        public bool StaticOn(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, ARGB color)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            var report = ProfileUsbFeatureReports[_profileIndex];
            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.StaticOn;
            report.LedSubLightingEffectMode = LedSubLightingEffectMode.None;
            // Only this effect block is rebuilt; the other effect blocks keep their cached values.
            report.StaticOn = new ProfileStaticOn(zoneSelect, startMode, stopMode, color);
            report.CalculateCheckSum();

            var success = _hidDevice.SetAndGetFeature(ref report, 100);
            if (success)
            {
                success = report.Command.ResponseCommand == ResponseCommand.Success;
            }

            return success;
        }
        /// <summary>
        /// Breathing takes exactly two colour entries, where the other colour effects take eight.
        /// </summary>
        public bool Breathing(LedZoneSelect zoneSelect, LedStartMode startMode,
                            LedStopMode stopMode, bool randomMode, ushort cycleTime,
                            HoldPercentageARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            // This length check runs after the profile read, so a wrong length can still load the
            // profile into the cache before returning false; a null array throws
            // NullReferenceException here.
            if (groupColor.Length != 2) return false;

            var report = ProfileUsbFeatureReports[_profileIndex];
            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.Breathing;
            report.LedSubLightingEffectMode = LedSubLightingEffectMode.None;


            report.Breathing = new ProfileBreathing(zoneSelect, startMode, stopMode, randomMode, cycleTime, groupColor);
            report.CalculateCheckSum();

            var success = _hidDevice.SetAndGetFeature(ref report, 100);
            if (success)
            {
                success = report.Command.ResponseCommand == ResponseCommand.Success;
            }

            return success;
        }
        /// <summary>
        /// Builds a Pulse block from the caller's settings plus fixed values for the direction,
        /// appearance and vanish levels and the specified colour.
        /// </summary>
        public bool Pulse(LedZoneSelect zoneSelect, LedStartMode startMode,
                        LedStopMode stopMode, bool randomMode, ushort cycleTime, ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            // Requires exactly eight colours; any other count returns false without changing the
            // report.
            if (groupColor.Length != 8) return false;

            var report = ProfileUsbFeatureReports[_profileIndex];
            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.Pulse;
            report.LedSubLightingEffectMode = LedSubLightingEffectMode.None;


            // These four values are fixed here and do not come from the caller.
            byte directionSelect = 7;
            byte appearanceSlowLevel = 10;
            byte vanishSlowLevel = 10;
            ARGB specifiedColor = new ARGB(0xFF, 0x00, 0x00, 0x00);

            report.Pulse = new ProfilePulse(zoneSelect, startMode, stopMode, randomMode, cycleTime,
                                            directionSelect, appearanceSlowLevel, vanishSlowLevel, specifiedColor,
                                            groupColor);
            report.CalculateCheckSum();

            var success = _hidDevice.SetAndGetFeature(ref report, 100);
            if (success)
            {
                success = report.Command.ResponseCommand == ResponseCommand.Success;
            }

            return success;
        }
        /// <summary>
        /// The caller's direction is written both as the profile's sub mode and into the
        /// SpiralRainbow block.
        /// </summary>
        public bool SpiralRainbow(LedZoneSelect zoneSelect, LedStartMode startMode,
                                LedStopMode stopMode, LedSubLightingEffectMode direction,
                                ushort cycleTime, ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            if (groupColor.Length != 8) return false;

            var report = ProfileUsbFeatureReports[_profileIndex];
            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.SpiralRainbow;
            // Unlike StaticOn, Breathing and Pulse, the sub mode here is the caller's direction
            // instead of None.
            report.LedSubLightingEffectMode = direction;


            byte directionSelect = 7;

            report.SpiralRainbow = new ProfileSpiralRainbow(zoneSelect, startMode, stopMode, direction,
                                                            cycleTime, directionSelect, groupColor);
            report.CalculateCheckSum();

            var success = _hidDevice.SetAndGetFeature(ref report, 100);
            if (success)
            {
                success = report.Command.ResponseCommand == ResponseCommand.Success;
            }

            return success;
        }
        /// <summary>
        /// Like SpiralRainbow, the direction also becomes the sub mode; it additionally passes
        /// randomMode into the block.
        /// </summary>
        public bool RainbowWave(LedZoneSelect zoneSelect, LedStartMode startMode,
                                LedStopMode stopMode, bool randomMode, LedSubLightingEffectMode direction,
                                ushort cycleTime, ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            if (groupColor.Length != 8) return false;

            var report = ProfileUsbFeatureReports[_profileIndex];
            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.RainbowWave;
            report.LedSubLightingEffectMode = direction;

            byte directionSelect = 7;

            report.RainbowWave = new ProfileRainbowWave(zoneSelect, startMode, stopMode, randomMode, direction,
                                                        cycleTime, directionSelect, groupColor);
            report.CalculateCheckSum();

            var success = _hidDevice.SetAndGetFeature(ref report, 100);
            if (success)
            {
                success = report.Command.ResponseCommand == ResponseCommand.Success;
            }

            return success;
        }
        /// <summary>
        /// Takes no colour array, so there is no length check; brightness and cycleTime go straight
        /// into the StarShining block.
        /// </summary>
        public bool StarShining(LedZoneSelect zoneSelect, LedStartMode startMode,
                                LedStopMode stopMode, ushort cycleTime, byte brightness)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            var report = ProfileUsbFeatureReports[_profileIndex];
            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.StarShining;
            report.LedSubLightingEffectMode = LedSubLightingEffectMode.None;

            report.StarShining = new ProfileStarShining(zoneSelect, startMode, stopMode, cycleTime, brightness);
            report.CalculateCheckSum();

            var success = _hidDevice.SetAndGetFeature(ref report, 100);
            if (success)
            {
                success = report.Command.ResponseCommand == ResponseCommand.Success;
            }

            return success;
        }
        /// <summary>
        /// Requires eight colours; colorShiftTime takes the place of the cycle time the other
        /// effects use.
        /// </summary>
        public bool Trigger(LedZoneSelect zoneSelect, LedStartMode startMode,
                            LedStopMode stopMode, bool randomMode, TriggerSubMode triggerSubMode,
                            ushort colorShiftTime, ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            if (groupColor.Length != 8) return false;

            var report = ProfileUsbFeatureReports[_profileIndex];
            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.Trigger;
            // The trigger sub mode's numeric value is reused as a LedSubLightingEffectMode by a
            // plain cast, with no mapping between the two enums.
            report.LedSubLightingEffectMode = (LedSubLightingEffectMode)triggerSubMode;

            byte directionSelect = 7;

            report.Trigger = new ProfileTrigger(zoneSelect, startMode, stopMode, randomMode, triggerSubMode,
                                                colorShiftTime, directionSelect, groupColor);
            report.CalculateCheckSum();

            var success = _hidDevice.SetAndGetFeature(ref report, 100);
            if (success)
            {
                success = report.Command.ResponseCommand == ResponseCommand.Success;
            }

            return success;
        }
        #endregion

        #region Key Functions
        /// <summary>
        /// Resets the key assignments of the profile in _profileIndex.
        /// </summary>
        public bool SetKeyFunctionDefault()
        {
            return SetKeyFunctionDefault(_profileIndex);
        }

        /// <summary>
        /// Replaces both key tables of the target profile with copies of the DefaultProfile tables,
        /// then sends the target through WriteProfile.
        /// </summary>
        public bool SetKeyFunctionDefault(byte profileIndex)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (profileIndex < ProfileMin || profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex)) return false;
            }

            if (!ProfileUsbFeatureReports.ContainsKey(DefaultProfile))
            {
                if (!ReadProfile(DefaultProfile)) return false;
            }

            var report = ProfileUsbFeatureReports[profileIndex];
            var dReport = ProfileUsbFeatureReports[DefaultProfile];

            // Clone gives the target its own arrays, so later per-key edits to this profile do not
            // change the cached DefaultProfile tables; the copy is shallow, which only matters if
            // KeyDefine is a reference type.
            report.Primary = (KeyDefine[])dReport.Primary.Clone();
            report.Secondary = (KeyDefine[])dReport.Secondary.Clone();

            return WriteProfile(profileIndex);
        }

        /// <summary>
        /// Looks up one key in the DefaultProfile tables and does no profile range check, since
        /// only the reference profile is used.
        /// </summary>
        public bool ReadDefaultKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition,
                                            ref KeyDefine keyDefine)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(DefaultProfile))
            {
                if (!ReadProfile(DefaultProfile)) return false;
            }

            var report = ProfileUsbFeatureReports[DefaultProfile];
            // The position becomes an array index through its byte value, so it can never be
            // negative and only the upper bound needs checking.
            int index = (byte)keyPosition;
            switch (primarySecondary)
            {
                // None selects the Primary table and AP the Secondary table; the same mapping is
                // used by every key method here.
                case GeneralUsbSubCommand.None:
                    if (index < report.Primary.Length)
                    {
                        keyDefine = report.Primary[index];
                    }
                    else
                        throw new IndexOutOfRangeException();
                    break;
                // A position past the end of the chosen table throws IndexOutOfRangeException
                // instead of returning false.
                case GeneralUsbSubCommand.AP:
                    if (index < report.Secondary.Length)
                    {
                        keyDefine = report.Secondary[index];
                    }
                    else
                        throw new IndexOutOfRangeException();
                    break;

                // Any selector other than None or AP throws ArgumentException.
                default:
                    throw new ArgumentException();
            }

            return true;
        }
        /// <summary>
        /// Same lookup as ReadDefaultKeyFunction, but against the profile in _profileIndex, which
        /// must be in 1..9.
        /// </summary>
        public bool ReadKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition,
                                            ref KeyDefine keyDefine)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            // While _profileIndex is still 255 this returns false before any table is touched.
            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            var report = ProfileUsbFeatureReports[_profileIndex];
            int index = (byte)keyPosition;
            switch (primarySecondary)
            {
                case GeneralUsbSubCommand.None:
                    if (index < report.Primary.Length)
                    {
                        keyDefine = report.Primary[index];
                    }
                    else
                        throw new IndexOutOfRangeException();
                    break;
                case GeneralUsbSubCommand.AP:
                    if (index < report.Secondary.Length)
                    {
                        keyDefine = report.Secondary[index];
                    }
                    else
                        throw new IndexOutOfRangeException();
                    break;

                default:
                    throw new ArgumentException();
            }

            return true;
        }

        /// <summary>
        /// Stores keyDefine in the chosen table of the cached profile and, unless saveToHardware is
        /// false, sends the whole profile to the device.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition,
                                            KeyDefine keyDefine, byte indexOfProfile, bool saveToHardware = true)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (indexOfProfile < ProfileMin || indexOfProfile > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(indexOfProfile))
            {
                if (!ReadProfile(indexOfProfile)) return false;
            }

            var report = ProfileUsbFeatureReports[indexOfProfile];
            report.Command.Command = ProfileFunction.Write;

            int index = (byte)keyPosition;
            switch (primarySecondary)
            {
                case GeneralUsbSubCommand.None:
                    if (index < report.Primary.Length)
                    {
                        // The table is an array, so this assignment goes into the array held by
                        // the cached report; the change is kept even when nothing is sent yet.
                        report.Primary[index] = keyDefine;
                    }
                    else
                        throw new IndexOutOfRangeException();
                    break;
                case GeneralUsbSubCommand.AP:
                    if (index < report.Secondary.Length)
                    {
                        report.Secondary[index] = keyDefine;
                    }
                    else
                        throw new IndexOutOfRangeException();
                    break;

                default:
                    throw new ArgumentException();
            }

            // With saveToHardware false this returns true after the cache edit only, so several
            // keys can be changed and later sent with one WriteProfile call.
            if (!saveToHardware)
                return true;

            // The checksum is computed only on the send path, after the key change.
            report.CalculateCheckSum();

            var success = _hidDevice.SetAndGetFeature(ref report, 100);
            if (success)
            {
                success = report.Command.ResponseCommand == ResponseCommand.Success;
            }

            return success;
        }

        /// <summary>
        /// Targets _profileIndex and always sends to the device.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition,
                                            KeyDefine keyDefine)
        {
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine, _profileIndex);
        }

        /// <summary>
        /// Builds a KeyDefine from a modifier and up to two key codes; unused key codes default to
        /// HKC_NoEvent.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition,
                                            Modifier modifier, HidKeyCode keyCode1 = HidKeyCode.HKC_NoEvent, HidKeyCode keyCode2 = HidKeyCode.HKC_NoEvent)
        {
            KeyDefine keyDefine = new KeyDefine(modifier, keyCode1, keyCode2);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// Assigns a modifier with both key codes 0x00, for an explicit profile and with optional
        /// deferred sending.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition,
                                            Modifier modifier, byte indexOfProfile, bool saveToHardware = true)
        {
            KeyDefine keyDefine = new KeyDefine(modifier, 0x00, 0x00);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine, indexOfProfile, saveToHardware);
        }

        /// <summary>
        /// Assigns a single key code with modifier 0x00 and second key code 0x00.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition,
                                            HidKeyCode keyCode)
        {
            KeyDefine keyDefine = new KeyDefine(0x00, keyCode, 0x00);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// Gives keyPosition the definition remapKey has in DefaultProfile, so the key acts as
        /// remapKey does by default.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition,
                                            LedKeyPosition remapKey)
        {
            KeyDefine keyDefine = new KeyDefine();
            // The same selector is used for the read and the write, so a Primary definition is
            // copied into the Primary table and a Secondary one into the Secondary table.
            var success = ReadDefaultKeyFunction(primarySecondary, remapKey, ref keyDefine);
            if (success)
            {
                success = WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
            }
            return success;
        }

        /// <summary>
        /// Wraps a consumer code in a KeyDefine and writes it to the profile in _profileIndex.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition,
                                            HidConsumerCode consumerCode)
        {
            KeyDefine keyDefine = new KeyDefine(consumerCode);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// Wraps a KeyFunction in a KeyDefine and writes it to the profile in _profileIndex.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition,
                                            KeyFunction keyFunction)
        {
            KeyDefine keyDefine = new KeyDefine(keyFunction);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition,
                                            KeyFunction keyFunction, byte indexOfProfile, bool saveToHardware = true)
        {
            KeyDefine keyDefine = new KeyDefine(keyFunction);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine, indexOfProfile, saveToHardware);
        }

        /// <summary>
        /// Wraps a wheel scroll action in a KeyDefine and writes it to the profile in
        /// _profileIndex.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition,
                                    MouseWheelScroll scroll)
        {
            KeyDefine keyDefine = new KeyDefine(scroll);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// Assigns a macro; repeatTime is the caller's count and is stored minus one.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition,
                                    byte macroNumber, byte runMethod, byte repeatTime)
        {
            // For example repeatTime 3 is stored as 2; repeatTime 0 becomes -1, which the byte
            // cast turns into 255 in the default unchecked context.
            KeyDefine keyDefine = new KeyDefine(macroNumber, runMethod, (byte)(repeatTime - 1));
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// Writes the game-mode disabled-key mask, and optionally the report rate, for one profile
        /// and sends the report.
        /// </summary>
        public bool WriteGameModeDisableKeys(GameModeDisableKey disableKeys, byte indexOfProfile ,byte reportRate = 0xFF)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (indexOfProfile < ProfileMin || indexOfProfile > ProfileMax)
                return false;

            // Unlike the other writers, a profile that is not already cached is not read; the
            // method returns false.
            if (!ProfileUsbFeatureReports.ContainsKey(indexOfProfile))
            {
                return false;
            }

            var report = ProfileUsbFeatureReports[indexOfProfile];
            report.Command.Command = ProfileFunction.Write;
            // The bits are inverted before storing, so a key set in disableKeys ends up as a
            // cleared bit in the report; ~ works on the byte promoted to int, and the cast keeps
            // the result as a GameModeDisableKey.
            report.DisableKeys = (GameModeDisableKey)(~(byte)disableKeys);

            // 0xFF is the "leave unchanged" value: with the default argument the cached report
            // rate is sent as it is.
            if (reportRate != 0xFF)
                report.ReportRate = reportRate;

            report.CalculateCheckSum();

            var success = _hidDevice.SetAndGetFeature(ref report, 100);
            if (success)
            {
                success = report.Command.ResponseCommand == ResponseCommand.Success;
            }

            return success;
        }

        /// <summary>
        /// Uses _profileIndex and leaves the report rate unchanged.
        /// </summary>
        public bool WriteGameModeDisableKeys(GameModeDisableKey disableKeys)
        {
            return WriteGameModeDisableKeys(disableKeys, _profileIndex);
        }

        /// <summary>
        /// Fills the list with one entry per Primary slot of the profile in _profileIndex, true
        /// where the key differs from DefaultProfile.
        /// </summary>
        public bool GetKeyAssignedList(ref List<bool> keyAssignedList)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            if (!ProfileUsbFeatureReports.ContainsKey(DefaultProfile))
            {
                if (!ReadProfile(DefaultProfile)) return false;
            }

            var report = ProfileUsbFeatureReports[_profileIndex];
            var primaryStatus = report.Primary;
            var secondaryStatus = report.Secondary;
            var dReport = ProfileUsbFeatureReports[DefaultProfile];
            var dPrimaryStatus = dReport.Primary;
            var dSecondaryStatus = dReport.Secondary;

            // The list is cleared first, so it holds only this call's results; on a false return
            // it is left as it was.
            keyAssignedList.Clear();
            bool value;
            // Iterates over the Primary length and indexes the Secondary and default tables with
            // the same index, so all four tables must be at least that long.
            for (int index = 0; index < primaryStatus.Length; index++)
            {
                value = false;
                // A key counts as assigned when either its Primary or its Secondary definition
                // differs from the default, compared with !=.
                if (primaryStatus[index] != dPrimaryStatus[index]
                    || secondaryStatus[index] != dSecondaryStatus[index])
                {
                    value = true;
                }
                keyAssignedList.Add(value);
            }

            return true;
        }

        /// <summary>
        /// Same comparison as GetKeyAssignedList for one key; false is returned both for an
        /// unchanged key and for any failed check or read.
        /// </summary>
        public bool GetKeyAssigned(LedKeyPosition ledKey)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            if (!ProfileUsbFeatureReports.ContainsKey(DefaultProfile))
            {
                if (!ReadProfile(DefaultProfile)) return false;
            }

            var report = ProfileUsbFeatureReports[_profileIndex];
            var primaryStatus = report.Primary;
            var secondaryStatus = report.Secondary;
            var dReport = ProfileUsbFeatureReports[DefaultProfile];
            var dPrimaryStatus = dReport.Primary;
            var dSecondaryStatus = dReport.Secondary;

            var index = (byte)ledKey;
            // A position beyond the Primary table returns false instead of throwing, unlike the
            // key read and write methods.
            if (index >= primaryStatus.Length)
                return false;

            // True if either table's entry differs from DefaultProfile; for example, a key whose
            // Primary matches but whose Secondary differs counts as assigned.
            return primaryStatus[index] != dPrimaryStatus[index]
                || secondaryStatus[index] != dSecondaryStatus[index];
        }
        #endregion
    }
}
