/*
 * Wraps one HID device to read, edit and write keyboard profile reports: profiles 1 to 9, a
 * default profile at 254 and a RAM profile at 255. Each profile is fetched through ReadProfile
 * into ProfileUsbFeatureReports. Later getters and setters work on that cached report and only ask
 * the device again when the entry is missing. Write paths set the report's command to Write,
 * recompute its checksum and send it with SetAndGetFeature. A write counts as successful only when
 * the transfer completes and the response code is Success. Most single-profile operations act on
 * _profileIndex, which stays 255 until the ProfileIndex getter or setter succeeds, so they return
 * false before then.
 */
using System;
using System.Collections.Generic;

using ZensaLix.Hardwares.USBHID.Keyboard.Enums;
using ZensaLix.Hardwares.USBHID.Keyboard.Enums.LED;
using ZensaLix.Hardwares.USBHID.Keyboard.Enums.Profile;
using ZensaLix.Hardwares.USBHID.Keyboard.Protocols.Profile;
using ZensaLix.Hardwares.Z20RGB.Defines;

namespace ZensaLix.Hardwares.Z20RGB
{
    /// <summary>
    /// Nearly every method first checks _hidDevice.IsInitialized and returns false when the device
    /// is not ready. WriteProfile(ProfileUsbFeatureReport) skips that check. GetProfile can still
    /// return an entry cached earlier.
    /// </summary>
    public class Profile
    {
        /// <summary>
        /// Carries every feature report; it is set once from the constructor argument and never
        /// replaced.
        /// </summary>
        private readonly IHidDevice _hidDevice;

        /// <summary>
        /// ProfileAll and ProfileOfRAM share the value 255, so ResetProfile's 255 case serves both
        /// meanings. ProfileCurrent (0) is the extra number SaveProfile accepts.
        /// </summary>
        public const byte ProfileAll = 255;
        // default
        public const byte ProfileOfRAM = 255;
        // Current:
        public const byte ProfileCurrent = 0;

        /// <summary>
        /// Starts at 255, outside ProfileMin..ProfileMax, so the methods that act on the active
        /// profile refuse to run until the ProfileIndex property has read or set a number from 1 to
        /// 9.
        /// </summary>
        private byte _profileIndex = ProfileOfRAM;

        // initial from hardware
        public Dictionary<byte, ProfileUsbFeatureReport> ProfileUsbFeatureReports;

        /// <summary>
        /// Stored profiles are numbered 1 through 9. DefaultProfile (254) holds the default
        /// settings that the LED reset, the key reset, the remap overload and the key-assigned
        /// checks copy or compare against.
        /// </summary>
        public byte ProfileMin => 1;
        public byte ProfileMax => 9; 
        public byte DefaultProfile => 254;
        /// <summary>
        /// Each read queries the device instead of trusting the field, so every get costs a feature
        /// round trip while the device is initialized.
        /// </summary>
        public byte ProfileIndex
        {
            get
            {
                // When the device isn't ready or the query fails, the last known number is
                // returned: 255 if nothing has succeeded yet.
                if (_hidDevice.IsInitialized)
                {
                    // Uses the small argument 5 for SetAndGetFeature, the same as
                    // GetProfileNumber.
                    ProfileNumberFeatureReport report = new ProfileNumberFeatureReport(GeneralUsbSubCommand.GetCurrentProfileNumber);
                    bool bRead = _hidDevice.SetAndGetFeature(ref report, 5);
                    if (bRead && (report.Command.ResponseCommand == ResponseCommand.Success))
                    {
                        // The reported number is stored even if it falls outside 1..9. The cache
                        // fill below then relies on ReadProfile's own range check.
                        _profileIndex = report.ProfileNumber;
                        // Loading the profile here lets later calls such as GetLedLightingEffect
                        // find it already cached.
                        if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
                            this.ReadProfile();
                    }
                }
                return _profileIndex;
            }
            set
            {
                // Out-of-range values, an uninitialized device and a rejected request are all
                // dropped with no error, because a setter cannot return a result. SetProfileNumber
                // is the variant that reports the outcome.
                if (!_hidDevice.IsInitialized)
                    return;
                if ((value < ProfileMin) ||
                    (ProfileMax < value))
                    return;

                // set to set current index
                ProfileNumberFeatureReport report = new ProfileNumberFeatureReport(GeneralUsbSubCommand.SelectProfileNumber, value);
                // _profileIndex changes only after the device answers Success, so a rejected
                // selection leaves the old index in place.
                bool bWrite = _hidDevice.SetAndGetFeature(ref report, 100);
                if (bWrite && (report.Command.ResponseCommand == ResponseCommand.Success))
                {
                    _profileIndex = value;
                    if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
                        this.ReadProfile();
                }
            }
        }

        /// <summary>
        /// Caches the default profile first, because the LED reset, key reset and key-assigned
        /// checks need entry 254. If that read fails the constructor still completes, and those
        /// methods retry the read when they run.
        /// </summary>
        public Profile(IHidDevice hidDevice)
        {
            _hidDevice = hidDevice;

            ProfileUsbFeatureReports = new Dictionary<byte, ProfileUsbFeatureReport>();

            ReadProfile(DefaultProfile);

        }

        /// <summary>
        /// Sends the same select command as the ProfileIndex setter but returns the outcome. It
        /// leaves _profileIndex and the cache untouched, so reading ProfileIndex afterwards brings
        /// them in line with the device.
        /// </summary>
        public bool SetProfileNumber(byte number)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((number < ProfileMin) ||
                (ProfileMax < number))
                return false;

            ProfileNumberFeatureReport report = new ProfileNumberFeatureReport(GeneralUsbSubCommand.SelectProfileNumber, number);
            bool bRead = _hidDevice.SetAndGetFeature(ref report, 100);
            if (bRead)
                bRead = (report.Command.ResponseCommand == ResponseCommand.Success);
            return bRead;
        }

        /// <summary>
        /// Returns true whenever the transfer worked, even if the response code was not Success. In
        /// that case number keeps the value the caller passed in.
        /// </summary>
        public bool GetProfileNumber(ref byte number)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            ProfileNumberFeatureReport report = new ProfileNumberFeatureReport(GeneralUsbSubCommand.GetCurrentProfileNumber);
            bool bRead = _hidDevice.SetAndGetFeature(ref report, 5);
            if (bRead)
            {
                if (report.Command.ResponseCommand == ResponseCommand.Success)
                {
                    number = report.ProfileNumber;
                }
            }
            return bRead;
        }

        /// <summary>
        /// Asks the device to reload its active profile. The local cache is not refreshed here, so
        /// cached entries keep their earlier content until ReadProfile runs again.
        /// </summary>
        public bool ReloadCurrentProfile()
        {
            if (!_hidDevice.IsInitialized)
                return false;

            ReloadCurrentProfileFeatureReport report = new ReloadCurrentProfileFeatureReport();
            bool bReload = _hidDevice.SetAndGetFeature(ref report, 100);
            if (bReload)
                bReload = (report.Command.ResponseCommand == ResponseCommand.Success);

            return bReload;
        }

        /// <summary>
        /// Accepts 1..9 to reset one profile or 255 to reset every profile; any other number
        /// returns false before anything is sent.
        /// </summary>
        public bool ResetProfile(byte number)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            // 1~9 or all
            if (((ProfileMin > number) || (number > ProfileMax)) && (number != ProfileOfRAM))
                return false;
       
            ResetProfileFeatureReport report = new ResetProfileFeatureReport(number);
            bool bReset = false;

            // Resetting all profiles passes 1000 to SetAndGetFeature instead of the 100 used for a
            // single profile.
            if (number == ProfileOfRAM)
                bReset = _hidDevice.SetAndGetFeature(ref report, 1000);
            else
                bReset = _hidDevice.SetAndGetFeature(ref report, 100);
            
            if (bReset)
            {
                bReset = (report.Command.ResponseCommand == ResponseCommand.Success);
                if (bReset)
                {
                    // After a successful reset the cache is refreshed from the device: all nine
                    // entries for 255, or only the one profile otherwise. The results of these
                    // re-reads do not affect the return value, and entry 255 itself is not
                    // re-read.
                    if (number == ProfileOfRAM)
                    {
                        // read all again
                        for (byte i = ProfileMin; i <= ProfileMax; i++)
                        {
                            ReadProfile(i);
                        }
                    }
                    else
                        this.ReadProfile(number);
                }
            }
            
            return bReset;
        }

        /// <summary>
        /// Saves with number 0 (ProfileCurrent) rather than a specific profile number.
        /// </summary>
        public bool SaveProfile()
        {
            return SaveProfile(ProfileCurrent);
        }

        /// <summary>
        /// Accepts 1..9 or 0. The request is built from the number alone, not from any cached
        /// report.
        /// </summary>
        public bool SaveProfile(byte number)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            // 1~9 or current
            if (((ProfileMin > number) || (number > ProfileMax)) && (number != ProfileCurrent))
                return false;

            SaveProfileFeatureReport report = new SaveProfileFeatureReport(number);
            bool bSave = _hidDevice.SetAndGetFeature(ref report, 100);
            if (bSave)
                bSave = (report.Command.ResponseCommand == ResponseCommand.Success);

            return bSave;
        }


        /// <summary>
        /// The only method that adds or replaces entries in ProfileUsbFeatureReports. Besides 1..9
        /// it also accepts 254 and 255, so the default and RAM profiles can be cached too.
        /// </summary>
        public bool ReadProfile(byte indexOfProfile)
        {
            if (!_hidDevice.IsInitialized)
                return false;
            if ((indexOfProfile < ProfileMin) ||
                 (ProfileMax < indexOfProfile))
            {
                if ((indexOfProfile != DefaultProfile) && (indexOfProfile != ProfileOfRAM))
                    return false;
            }

            // The returned report is stored under the requested index only when the response is
            // Success, replacing any earlier entry. After a failed read the old entry stays.
            ProfileUsbFeatureReport report = new ProfileUsbFeatureReport(ProfileFunction.Read, indexOfProfile);
            bool bWrite = _hidDevice.SetAndGetFeature(ref report, 20);
            if (bWrite)
            {
                bWrite = (report.Command.ResponseCommand == ResponseCommand.Success);
                if (bWrite)
                {
                    ProfileUsbFeatureReports[indexOfProfile] = report;
                }
            }
            return bWrite;
        }

        /// <summary>
        /// Re-reads whatever _profileIndex holds; before ProfileIndex has succeeded that is 255,
        /// which ReadProfile accepts.
        /// </summary>
        public bool ReadProfile()
        {
            return ReadProfile(_profileIndex);
        }

        /// <summary>
        /// Sends the cached report for index to the device, reading it from the device first when
        /// absent.
        /// </summary>
        public bool WriteProfile(byte index)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((index < ProfileMin) ||
                (ProfileMax < index))
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(index))
            {
                if (!ReadProfile(index)) 
                    return false;
            }

            // The command and checksum are set just before sending because a cached report comes
            // from a Read response.
            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[index];
            report.Command.Command = ProfileFunction.Write;
            // Recomputed after the command change so the checksum covers the final content of the
            // report.
            report.CalculateCheckSum();
            bool bWrite = _hidDevice.SetAndGetFeature(ref report, 100);
            if (bWrite)
                bWrite = (report.Command.ResponseCommand == ResponseCommand.Success);

            return bWrite;
        }
        /// <summary>
        /// Targets _profileIndex; while it still holds the initial 255, the range check in
        /// WriteProfile(byte) returns false.
        /// </summary>
        public bool WriteProfile()
        {
            return WriteProfile(_profileIndex);
        }
        /// <summary>
        /// Sends a caller-supplied report with only its command and checksum changed. This skips
        /// the initialization and range checks and does not touch the cache.
        /// </summary>
        public bool WriteProfile(ProfileUsbFeatureReport report)
        {
            report.Command.Command = ProfileFunction.Write;
            report.CalculateCheckSum();
            bool bWrite = _hidDevice.SetAndGetFeature(ref report, 100);
            if (bWrite)
                bWrite = (report.Command.ResponseCommand == ResponseCommand.Success);

            return bWrite;
        }
        /// <summary>
        /// Always re-reads from the device first. If that read fails but an earlier entry exists,
        /// the earlier entry is returned with true. The result is false only when nothing was ever
        /// cached for index.
        /// </summary>
        public bool GetProfile(byte index, ref ProfileUsbFeatureReport report)
        {         
            // ReadProfile
            this.ReadProfile(index);

            // Dictionary :
            if (ProfileUsbFeatureReports.ContainsKey(index))
            {
                // Return Value :
                report = ProfileUsbFeatureReports[index];
                return true;
            }
            return false;
        }



        /// <summary>
        /// Applies the default lighting to the active profile.
        /// </summary>
        public bool SetLedDefault()
        {
            return SetLedDefault(_profileIndex);
        }

        /// <summary>
        /// Copies the main and sub effect modes and all seven effect parameter blocks from profile
        /// 254 into the target profile, then sends it through WriteProfile(byte). Either profile is
        /// read from the device first when not cached, and a failed read returns false before any
        /// field changes.
        /// </summary>
        public bool SetLedDefault(byte profileIndex)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((profileIndex < ProfileMin) ||
                (ProfileMax < profileIndex))
                return false;

            // Query 
            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex))
                    return false;
            }
            // The default profile is the copy source. Reading it here also covers the case where
            // the constructor's read failed.
            if (!ProfileUsbFeatureReports.ContainsKey(DefaultProfile))
            {
                if (!ReadProfile(DefaultProfile))
                    return false;
            }

            ProfileUsbFeatureReport report1 = ProfileUsbFeatureReports[profileIndex];
            ProfileUsbFeatureReport report2 = ProfileUsbFeatureReports[DefaultProfile];

            report1.LedMainLightingEffectMode = report2.LedMainLightingEffectMode;
            report1.LedSubLightingEffectMode  = report2.LedSubLightingEffectMode;

            report1.StaticOn          = report2.StaticOn;         
            report1.Breathing         = report2.Breathing;        
            report1.Pulse             = report2.Pulse;            
            report1.SpiralRainbow     = report2.SpiralRainbow;    
            report1.RainbowWave       = report2.RainbowWave;      
            report1.Trigger           = report2.Trigger;          
            report1.StarShining       = report2.StarShining;      

            return WriteProfile(profileIndex);
        }

        /// <summary>
        /// Reads the effect modes of the active profile.
        /// </summary>
        public bool GetLedLightingEffect(ref LedMainLightingEffectMode ledMainLightingEffectMode, ref LedSubLightingEffectMode ledSubLightingEffectMode)
        {
            return GetLedLightingEffect(_profileIndex, ref ledMainLightingEffectMode, ref ledSubLightingEffectMode);
        }

        /// <summary>
        /// Also accepts 254, so callers can learn the default effect, but not 255. Values come from
        /// the cache and the device is not queried when the entry already exists.
        /// </summary>
        public bool GetLedLightingEffect(byte profileIndex, ref LedMainLightingEffectMode ledMainLightingEffectMode, ref LedSubLightingEffectMode ledSubLightingEffectMode)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((ProfileMin > profileIndex) ||
                (profileIndex > ProfileMax))
            {
                if (profileIndex != DefaultProfile)
                    return false;
            }

            // Query 
            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex))
                    return false;
            }
            
            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[profileIndex];
                        
            ledMainLightingEffectMode = (LedMainLightingEffectMode)report.LedMainLightingEffectMode;
            ledSubLightingEffectMode  = (LedSubLightingEffectMode)report.LedSubLightingEffectMode;
            return true;
        }

        /// <summary>
        /// Changes only the two mode fields of the report taken from the cache and sends nothing to
        /// the device. Returns true once the entry exists.
        /// </summary>
        public bool SetLedLightingEffect(byte profileIndex, LedMainLightingEffectMode ledMainLightingEffectMode, LedSubLightingEffectMode ledSubLightingEffectMode)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((profileIndex < ProfileMin) ||
               (profileIndex > ProfileMax))
            {
                return false;
            }
            // Query 
            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex))
                    return false;
            }

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[profileIndex];

            report.LedMainLightingEffectMode = ledMainLightingEffectMode;
            report.LedSubLightingEffectMode  = ledSubLightingEffectMode;

            return true;
        }

        /// <summary>
        /// Turns lighting off for the active profile by setting main mode Off and sub mode None.
        /// The effect parameter blocks are left as they were.
        /// </summary>
        public bool StaticOff()
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((_profileIndex < ProfileMin) ||
                (_profileIndex > ProfileMax))
                return false;

            // Query 
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                    return false;
            }

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[_profileIndex];
            report.Command.Command           = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.Off;
            report.LedSubLightingEffectMode  = LedSubLightingEffectMode.None;
            report.CalculateCheckSum();

            bool bWrite = _hidDevice.SetAndGetFeature(ref report, 100);
            if (bWrite)
                bWrite = (report.Command.ResponseCommand == ResponseCommand.Success);
            return bWrite;
        }

        /// <summary>
        /// Each effect method below follows the same steps on the active profile: require 1..9,
        /// make sure the report is cached, switch the command to Write, set the main and sub mode,
        /// replace that effect's block, recompute the checksum and send. Static on uses sub mode
        /// None and a single colour.
        /// </summary>
        public bool StaticOn(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, ARGB color)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((_profileIndex < ProfileMin) || 
                (_profileIndex > ProfileMax)) 
                return false;

            // Query 
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                    return false;
            }

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[_profileIndex];
            report.Command.Command           = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.StaticOn;
            report.LedSubLightingEffectMode  = LedSubLightingEffectMode.None;

            report.StaticOn = new ProfileStaticOn(zoneSelect, startMode, stopMode, color);
            report.CalculateCheckSum();

            bool bWrite = _hidDevice.SetAndGetFeature(ref report, 100);
            if (bWrite)
                bWrite = (report.Command.ResponseCommand == ResponseCommand.Success);
            return bWrite;
        }

        /// <summary>
        /// Needs exactly two hold-percentage colours. Any other length returns false, but only
        /// after the profile read, so a bad array can still cause a device read. A null array
        /// throws NullReferenceException.
        /// </summary>
        public bool Breathing(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, bool randomMode, ushort cycleTime, HoldPercentageARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((_profileIndex < ProfileMin) ||
                (_profileIndex > ProfileMax))
                return false;

            // Query 
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                    return false;
            }

            if (groupColor.Length != 2)
                return false;

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[_profileIndex];
            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.Breathing;
            report.LedSubLightingEffectMode = LedSubLightingEffectMode.None;

            report.Breathing = new ProfileBreathing(zoneSelect, startMode, stopMode, randomMode, cycleTime, groupColor);
            report.CalculateCheckSum();

            bool bWrite = _hidDevice.SetAndGetFeature(ref report, 100);
            if (bWrite)
                bWrite = (report.Command.ResponseCommand == ResponseCommand.Success);
            return bWrite;
        }

        /// <summary>
        /// Requires exactly eight group colours; other lengths return false without sending.
        /// </summary>
        public bool Pulse(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, bool randomMode, ushort cycleTime, ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((_profileIndex < ProfileMin) ||
                (_profileIndex > ProfileMax))
                return false;

            // Query 
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                    return false;
            }

            if (groupColor.Length != 8)
                return false;

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[_profileIndex];
            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.Pulse;
            report.LedSubLightingEffectMode = LedSubLightingEffectMode.None;

            // Hold percentage, up time, down time and pulse colour are not parameters of this
            // method; these fixed values are sent every time.
            byte holdPercentage = 7;
            byte upTime = 10;
            byte downTime = 10;
            ARGB pulseColor = new ARGB(255, 0, 0, 0);

            report.Pulse = new ProfilePulse(zoneSelect, startMode, stopMode, randomMode, cycleTime, 
                holdPercentage, upTime, downTime, pulseColor, groupColor);
            report.CalculateCheckSum();

            bool bWrite = _hidDevice.SetAndGetFeature(ref report, 100);
            if (bWrite)
                bWrite = (report.Command.ResponseCommand == ResponseCommand.Success);
            return bWrite;
        }

        /// <summary>
        /// The direction is used both as the report's sub mode and as a field of the effect block,
        /// so the two always match.
        /// </summary>
        public bool SpiralRainbow(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, LedSubLightingEffectMode direction, ushort cycleTime, ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((_profileIndex < ProfileMin) ||
                (_profileIndex > ProfileMax))
                return false;

            // Query 
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                    return false;
            }

            if (groupColor.Length != 8)
                return false;

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[_profileIndex];
            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.SpiralRainbow;
            report.LedSubLightingEffectMode  = direction;

            // The same fixed hold percentage that Pulse, RainbowWave and Trigger send.
            byte holdPercentage = 7;                            
            report.SpiralRainbow = new ProfileSpiralRainbow(zoneSelect, startMode, stopMode, direction, cycleTime, holdPercentage, groupColor);
            report.CalculateCheckSum();

            bool bWrite = _hidDevice.SetAndGetFeature(ref report, 100);
            if (bWrite)
                bWrite = (report.Command.ResponseCommand == ResponseCommand.Success);
            return bWrite;
        }

        /// <summary>
        /// Takes both randomMode and a direction, and requires eight colours like Pulse.
        /// </summary>
        public bool RainbowWave(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, bool randomMode, LedSubLightingEffectMode direction, ushort cycleTime, ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((_profileIndex < ProfileMin) ||
                (_profileIndex > ProfileMax))
                return false;

            // Query 
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                    return false;
            }

            if (groupColor.Length != 8)
                return false;

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[_profileIndex];
            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.RainbowWave;
            report.LedSubLightingEffectMode  = direction;

            byte holdPercentage = 7;
            report.RainbowWave = new ProfileRainbowWave(zoneSelect, startMode, stopMode, randomMode, direction, cycleTime, holdPercentage, groupColor);
            report.CalculateCheckSum();

            bool bWrite = _hidDevice.SetAndGetFeature(ref report, 100);
            if (bWrite)
                bWrite = (report.Command.ResponseCommand == ResponseCommand.Success);
            return bWrite;
        }

        /// <summary>
        /// Takes no colour array, only a cycle time and a brightness, so there is no length check.
        /// </summary>
        public bool StarShining(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, ushort cycleTime, byte brightness)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((_profileIndex < ProfileMin) ||
                (_profileIndex > ProfileMax))
                return false;

            // Query 
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                    return false;
            }
            
            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[_profileIndex];
            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.StarShining;
            report.LedSubLightingEffectMode  = LedSubLightingEffectMode.None;
            report.StarShining = new ProfileStarShining(zoneSelect, startMode, stopMode, cycleTime, brightness);
            report.CalculateCheckSum();

            bool bWrite = _hidDevice.SetAndGetFeature(ref report, 100);
            if (bWrite)
                bWrite = (report.Command.ResponseCommand == ResponseCommand.Success);
            return bWrite;
        }

        /// <summary>
        /// Takes colorShiftTime where the other animated effects take cycleTime, and requires eight
        /// colours.
        /// </summary>
        public bool Trigger(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, bool randomMode, TriggerSubMode triggerSubMode, ushort colorShiftTime, ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((_profileIndex < ProfileMin) ||
                (_profileIndex > ProfileMax))
                return false;

            // Query 
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                    return false;
            }
            if (groupColor.Length != 8)
                return false;

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[_profileIndex];
            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.Trigger;
            // The trigger sub mode is cast straight into the sub-mode field, so its numeric value
            // is what gets stored.
            report.LedSubLightingEffectMode  = (LedSubLightingEffectMode)triggerSubMode;

            byte holdPercentage = 7;
            report.Trigger = new ProfileTrigger(zoneSelect, startMode, stopMode, randomMode, triggerSubMode, colorShiftTime, holdPercentage, groupColor);
            report.CalculateCheckSum();

            bool bWrite = _hidDevice.SetAndGetFeature(ref report, 100);
            if (bWrite)
                bWrite = (report.Command.ResponseCommand == ResponseCommand.Success);
            return bWrite;
        }





        /// <summary>
        /// Restores the default key bindings of the active profile.
        /// </summary>
        public bool SetKeyFunctionDefault()
        {
            return SetKeyFunctionDefault(_profileIndex);
        }

        /// <summary>
        /// Replaces both key layers with copies of the default profile's arrays, then writes the
        /// profile. Both profiles are read from the device first if missing.
        /// </summary>
        public bool SetKeyFunctionDefault(byte profileIndex)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((profileIndex < ProfileMin) ||
                (ProfileMax < profileIndex))
                return false;

            // Query profile
            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex))
                    return false;
            }
            if (!ProfileUsbFeatureReports.ContainsKey(DefaultProfile))
            {
                if (!ReadProfile(DefaultProfile))
                    return false;
            }

            ProfileUsbFeatureReport report1 = ProfileUsbFeatureReports[profileIndex];
            ProfileUsbFeatureReport report2 = ProfileUsbFeatureReports[DefaultProfile];

            // Clone gives new arrays, so a later per-key write into this profile cannot change the
            // arrays of the cached default that other methods compare against.
            report1.Primary   = (KeyDefine[])report2.Primary.Clone();
            report1.Secondary = (KeyDefine[])report2.Secondary.Clone();

            return WriteProfile(profileIndex);
        }

        /// <summary>
        /// Looks up a binding in profile 254, whatever the active index is.
        /// GeneralUsbSubCommand.None selects the primary layer and AP the secondary. Any other
        /// value throws ArgumentException, and a key position past the array end throws
        /// IndexOutOfRangeException instead of returning false.
        /// </summary>
        public bool ReadDefaultKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, ref KeyDefine keyDefine)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            // Query profile
            if (!ProfileUsbFeatureReports.ContainsKey(DefaultProfile))
            {
                if (!ReadProfile(DefaultProfile))
                    return false;
            }

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[DefaultProfile];
            // The enum value is the array index, so a position with value 5 reads element 5 of the
            // chosen layer.
            ushort key = (ushort)keyPosition;

            switch (primarySecondary)
            {
                case GeneralUsbSubCommand.None:
                    if (key < report.Primary.Length)
                        keyDefine = report.Primary[key];
                    else throw new IndexOutOfRangeException();
                    break;

                case GeneralUsbSubCommand.AP:
                    if (key < report.Secondary.Length)
                        keyDefine = report.Secondary[key];
                    else throw new IndexOutOfRangeException();
                    break;

                default:
                    throw new ArgumentException();
            }
            return true;
        }

        /// <summary>
        /// Same lookup and exceptions as ReadDefaultKeyFunction, but on the active profile, which
        /// must be 1..9.
        /// </summary>
        public bool ReadKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, ref KeyDefine keyDefine)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((_profileIndex < ProfileMin) ||
                (_profileIndex > ProfileMax))
                return false;

            // Query profile
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                    return false;
            }

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[_profileIndex];
            ushort key = (ushort)keyPosition;

            switch (primarySecondary)
            {
                case GeneralUsbSubCommand.None:
                    if (key < report.Primary.Length)
                        keyDefine = report.Primary[key];
                    else throw new IndexOutOfRangeException();
                    break;

                case GeneralUsbSubCommand.AP:
                    if (key < report.Secondary.Length)
                        keyDefine = report.Secondary[key];
                    else throw new IndexOutOfRangeException();
                    break;

                default:
                    throw new ArgumentException();
            }            
            return true;
        }

        /// <summary>
        /// Core of all WriteKeyFunction overloads. It stores keyDefine into the chosen layer of the
        /// cached report for indexOfProfile. The whole report is sent when saveToHardware is true;
        /// with false nothing is sent and true is returned.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, 
                                     LedKeyPosition keyPosition, 
                                     KeyDefine keyDefine,
                                     byte indexOfProfile,
                                     bool saveToHardware = true)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((indexOfProfile < ProfileMin) ||
                (indexOfProfile > ProfileMax))
                return false;

            // Query profile
            if (!ProfileUsbFeatureReports.ContainsKey(indexOfProfile))
            {
                if (!ReadProfile(indexOfProfile))
                    return false;
            }

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[indexOfProfile];
            // The command is set before the layer switch, so an exception thrown below still
            // leaves the report marked Write.
            report.Command.Command = ProfileFunction.Write;
            ushort key = (ushort)keyPosition;

            switch (primarySecondary)
            {
                case GeneralUsbSubCommand.None:
                    if (key < report.Primary.Length)
                        report.Primary[key] = keyDefine;
                    else throw new IndexOutOfRangeException();
                    break;

                case GeneralUsbSubCommand.AP:
                    if (key < report.Secondary.Length)
                        report.Secondary[key] = keyDefine;
                    else throw new IndexOutOfRangeException();
                    break;

                default:
                    throw new ArgumentException();
            }            

            if (saveToHardware)
            {
                // The checksum is recomputed only when sending; WriteProfile(byte) also recomputes
                // it before its own send.
                report.CalculateCheckSum();
                bool bWrite = _hidDevice.SetAndGetFeature(ref report, 100);
                if (bWrite)
                    bWrite = (report.Command.ResponseCommand == ResponseCommand.Success);
                return bWrite;
            }
            else return true;
        }

        /// <summary>
        /// Writes to the active profile and sends at once.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, KeyDefine keyDefine)
        {
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine, _profileIndex);
        }

        /// <summary>
        /// Builds a key combination. Both key codes default to no event, so a modifier with one
        /// key, or a modifier alone, can be given.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition,
            Modifier modifier, HidKeyCode keyCode1 = HidKeyCode.HKC_NoEvent, HidKeyCode keyCode2 = HidKeyCode.HKC_NoEvent)
        {
            KeyDefine keyDefine = new KeyDefine(modifier, keyCode1, keyCode2);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// Modifier-only binding with both key codes 0, aimed at an explicit profile with optional
        /// deferred sending.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, Modifier modifier, byte indexOfProfile, bool saveToHardware = true)
        {
            KeyDefine keyDefine = new KeyDefine(modifier, 0, 0);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine, indexOfProfile, saveToHardware);
        }

        /// <summary>
        /// Plain key binding with modifier 0 and the second key code 0.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, HidKeyCode keyCode)
        {
            KeyDefine keyDefine = new KeyDefine(0, keyCode, 0);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// Gives keyPosition whatever the default profile binds at remapKey, in the same layer. For
        /// example, remapping key A to key B copies B's default definition into A's slot of the
        /// active profile. A failed default lookup returns false before any write.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, LedKeyPosition remapKey)
        {
            KeyDefine keyDefine = default(KeyDefine);
            bool bWrite = ReadDefaultKeyFunction(primarySecondary, remapKey, ref keyDefine);
            if (bWrite)
                bWrite = WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
            return bWrite;
        }

        /// <summary>
        /// Binds a consumer-control code to the key in the active profile.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, HidConsumerCode consumerCode)
        {
            KeyDefine keyDefine = new KeyDefine(consumerCode);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// Binds a special key function in the active profile and sends at once.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, KeyFunction keyFunction)
        {
            KeyDefine keyDefine = new KeyDefine(keyFunction);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }
        /// <summary>
        /// Same as the previous overload, but for an explicit profile with optional deferred
        /// sending.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, KeyFunction keyFunction, byte indexOfProfile, bool saveToHardware = true)
        {
            KeyDefine keyDefine = new KeyDefine(keyFunction);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine, indexOfProfile, saveToHardware);
        }
        /// <summary>
        /// Binds a mouse wheel scroll action in the active profile.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, MouseWheelScroll scroll)
        {
            KeyDefine keyDefine = new KeyDefine(scroll);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// The stored value is the repeat count minus one, so repeatTime 3 becomes 2. repeatTime 0
        /// gives -1, which the byte cast wraps to 255 in the default unchecked context.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, byte macroNumber, byte runMethod, byte repeatTime)
        {
            KeyDefine keyDefine = new KeyDefine(macroNumber, runMethod, (byte)(repeatTime - 1));
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }


        /// <summary>
        /// The report stores the bitwise complement of disableKeys, so the flags passed by the
        /// caller end up as cleared bits: 0x05 is stored as 0xFA. A reportRate of 0xFF keeps the
        /// cached rate; any other value overwrites it.
        /// </summary>
        public bool WriteGameModeDisableKeys(GameModeDisableKey disableKeys, byte indexOfProfile, byte reportRate)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((indexOfProfile < ProfileMin) ||
                (indexOfProfile > ProfileMax))
                return false;

            // Query profile
            if (!ProfileUsbFeatureReports.ContainsKey(indexOfProfile))
            {
                if (!ReadProfile(indexOfProfile))
                    return false;
            }

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[indexOfProfile];
            report.Command.Command = ProfileFunction.Write;
            report.DisableKeys = (GameModeDisableKey)(~(byte)disableKeys);
            if (reportRate != 0xFF)
                report.ReportRate = reportRate;
            report.CalculateCheckSum();

            bool bWrite = _hidDevice.SetAndGetFeature(ref report, 100);
            if (bWrite)
                bWrite = (report.Command.ResponseCommand == ResponseCommand.Success);
            return bWrite;
        }

        /// <summary>
        /// Active profile with the report rate left unchanged.
        /// </summary>
        public bool WriteGameModeDisableKeys(GameModeDisableKey disableKeys)
        {
            return WriteGameModeDisableKeys(disableKeys, _profileIndex, 0xFF);
        }

        /// <summary>
        /// Fills the caller's list with one flag per key position: true where the active profile's
        /// primary or secondary binding differs from profile 254. A null list throws.
        /// </summary>
        public bool GetKeyAssignedList(ref List<bool> keyAssignedList)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((_profileIndex < ProfileMin) ||
                (_profileIndex > ProfileMax))
                return false;

            // Query profile
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                    return false;
            }
            if (!ProfileUsbFeatureReports.ContainsKey(DefaultProfile))
            {
                if (!ReadProfile(DefaultProfile))
                    return false;
            }

            KeyDefine[] primary1 = ProfileUsbFeatureReports[_profileIndex].Primary;
            KeyDefine[] secondary1 = ProfileUsbFeatureReports[_profileIndex].Secondary;

            KeyDefine[] primary2 = ProfileUsbFeatureReports[DefaultProfile].Primary;
            KeyDefine[] secondary2 = ProfileUsbFeatureReports[DefaultProfile].Secondary;

            // The list is cleared here, so its old contents are always replaced.
            keyAssignedList.Clear();
            bool bAssigned;
            // Indexes the default arrays with the active profile's array length, so both reports
            // are expected to carry the same number of keys.
            for (int i = 0; i < primary1.Length; i++)
            {
                bAssigned = false;
                if ((primary1[i] != primary2[i]) || (secondary1[i] != secondary2[i]))
                    bAssigned = true;
                keyAssignedList.Add(bAssigned);
            }
            return true;
        }

        /// <summary>
        /// Single-key form of GetKeyAssignedList. It returns false both for an unchanged key and
        /// for any failure or out-of-range position, so the two cases cannot be told apart.
        /// </summary>
        public bool GetKeyAssigned(LedKeyPosition ledKey)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((_profileIndex < ProfileMin) ||
                (_profileIndex > ProfileMax))
                return false;

            // Query profile
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                    return false;
            }
            if (!ProfileUsbFeatureReports.ContainsKey(DefaultProfile))
            {
                if (!ReadProfile(DefaultProfile))
                    return false;
            }

            KeyDefine[] primary1 = ProfileUsbFeatureReports[_profileIndex].Primary;
            KeyDefine[] secondary1 = ProfileUsbFeatureReports[_profileIndex].Secondary;

            KeyDefine[] primary2 = ProfileUsbFeatureReports[DefaultProfile].Primary;
            KeyDefine[] secondary2 = ProfileUsbFeatureReports[DefaultProfile].Secondary;

            int key = (int)ledKey;
            if (key >= primary1.Length)
                return false;

            // A key counts as assigned if either layer differs from the default.
            return ((primary1[key] != primary2[key]) || (secondary1[key] != secondary2[key]));
        }

        /// <summary>
        /// Writes the proximity-sensor settings for profileIndex and sends the report.
        /// </summary>
        public bool SetTof(byte profileIndex,
            bool enable,
            ushort distanceSetting,
            ushort approachingTime,
            ApproachingAction approachingAction,
            ushort leavingTime,
            LeavingAction leavingAction,
            KeyDefine[] gestures,
            LedMainLightingEffectMode tofLEDMainMode,
            LedSubLightingEffectMode subMode = LedSubLightingEffectMode.None)
        {

            if (!_hidDevice.IsInitialized)
                return false;

            if ((profileIndex < ProfileMin) ||
               (profileIndex > ProfileMax))
            {
                return false;
            }
            // Query 
            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex))
                    return false;
            }

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[profileIndex];
            report.Command.Command = ProfileFunction.Write;

            // The cached report may have no ProfileTof. An existing block is edited field by
            // field, including subMode. Otherwise a new block is built from the same values, and
            // subMode is not among the constructor's arguments.
            ProfileTof tof = report.Tof;
            if (tof != null)
            {
                tof.TofMode = enable ? TofMode.On : TofMode.Off;
                tof.DistanceSetting = distanceSetting;
                tof.ApproachingTime = approachingTime;
                tof.ApproachingAction = approachingAction;
                tof.LeavingTime = leavingTime;
                tof.LeavingAction = leavingAction;
                tof.Gestures = gestures;
                tof.TOFLEDMainMode = tofLEDMainMode;
                tof.TOFLEDSubMode = subMode;
            }
            else
            {
                report.Tof = new ProfileTof(enable,
                    distanceSetting,
                    approachingTime,
                    approachingAction,
                    leavingTime,
                    leavingAction,
                    gestures,
                    tofLEDMainMode);
            }
            report.CalculateCheckSum();
            bool bWrite = _hidDevice.SetAndGetFeature(ref report, 100);
            if (bWrite)
                bWrite = (report.Command.ResponseCommand == ResponseCommand.Success);
            return bWrite;
        }

        /// <summary>
        /// Copies the block's fields into the ref arguments and returns true only when the cached
        /// report has a ProfileTof; otherwise every argument keeps the caller's value. The sub mode
        /// is not returned, and gestures receives the block's own array, so changes to that array
        /// act on the cached data.
        /// </summary>
        public bool GetTof(byte profileIndex,
            ref bool enable,
            ref ushort distanceSetting,
            ref ushort approachingTime,
            ref ApproachingAction approachingAction,
            ref ushort leavingTime,
            ref LeavingAction leavingAction,
            ref KeyDefine[] gestures,
            ref LedMainLightingEffectMode tofLEDMainMode)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((profileIndex < ProfileMin) ||
               (profileIndex > ProfileMax))
            {
                return false;
            }
            // Query 
            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex))
                    return false;
            }
            bool bExist = false;

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[profileIndex];
            ProfileTof tof = report.Tof;
            if (tof != null)
            {
                enable = (tof.TofMode == TofMode.On);
                distanceSetting = tof.DistanceSetting;
                approachingTime = tof.ApproachingTime;
                approachingAction = tof.ApproachingAction;
                leavingTime = tof.LeavingTime;
                leavingAction = tof.LeavingAction;
                gestures = tof.Gestures;
                tofLEDMainMode = tof.TOFLEDMainMode;
                bExist = true;
            }
            return bExist;
        }

        /// <summary>
        /// Returns true even when the report has no fade block. The null-conditional call then
        /// leaves color and random untouched, so callers should give them starting values.
        /// </summary>
        public bool GetFadeInOut(ref ARGB color, ref bool random)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((_profileIndex < ProfileMin) ||
                (_profileIndex > ProfileMax))
                return false;

            // Query 
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                    return false;
            }

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[_profileIndex];
            report.FadeInOut?.Get(ref color, ref random);
            return true;
        }

        /// <summary>
        /// Switches the proximity LED main mode to FadeInOut and, if the block exists, updates the
        /// fade settings before sending. A missing FadeInOut block is skipped with no error while
        /// the mode change is still sent.
        /// </summary>
        public bool SetFadeInOut(ARGB color, bool random)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((_profileIndex < ProfileMin) ||
                (_profileIndex > ProfileMax))
                return false;

            // Query 
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                    return false;
            }

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[_profileIndex];
            // Returns false when the cached report has no proximity-sensor block, as GetTof does.
            if (report.Tof == null)
                return false;
            report.Command.Command = ProfileFunction.Write;
            report.Tof.TOFLEDMainMode = LedMainLightingEffectMode.FadeInOut;
            report.Tof.TOFLEDSubMode = LedSubLightingEffectMode.None;

            report.FadeInOut?.Set(color, random);
            report.CalculateCheckSum();

            bool bWrite = _hidDevice.SetAndGetFeature(ref report, 100);
            if (bWrite)
                bWrite = (report.Command.ResponseCommand == ResponseCommand.Success);
            return bWrite;
        }

        /// <summary>
        /// Like GetFadeInOut: returns true even without a by-row block, with both arguments
        /// unchanged in that case.
        /// </summary>
        public bool GetByRow(ref ARGB[] groupColor, ref bool random)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((_profileIndex < ProfileMin) ||
                (_profileIndex > ProfileMax))
                return false;

            // Query 
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                    return false;
            }

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[_profileIndex];
            report.ByRow?.Get(ref groupColor, ref random);
            return true;
        }

        /// <summary>
        /// Same steps as SetFadeInOut for the by-row mode: it needs a proximity block but not a
        /// by-row block, whose update is skipped if absent.
        /// </summary>
        public bool SetByRow(ARGB[] groupColor, bool random)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            if ((_profileIndex < ProfileMin) ||
                (_profileIndex > ProfileMax))
                return false;

            // Query 
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                    return false;
            }

            ProfileUsbFeatureReport report = ProfileUsbFeatureReports[_profileIndex];
            if (report.Tof == null)
                return false;
            report.Command.Command = ProfileFunction.Write;
            report.Tof.TOFLEDMainMode = LedMainLightingEffectMode.ByRow;
            report.Tof.TOFLEDSubMode = LedSubLightingEffectMode.None;

            report.ByRow?.Set(groupColor, random);
            report.CalculateCheckSum();

            bool bWrite = _hidDevice.SetAndGetFeature(ref report, 100);
            if (bWrite)
                bWrite = (report.Command.ResponseCommand == ResponseCommand.Success);
            return bWrite;
        }
    }
}
