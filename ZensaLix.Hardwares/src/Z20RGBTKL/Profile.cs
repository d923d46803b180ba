/*
 * Manages a keyboard's stored profiles through HID feature reports: it selects, reads, writes,
 * saves and resets profiles, and edits lighting effects, key assignments, game-mode key blocking
 * and distance-sensor (Tof) settings inside them. Profile reports read from the device are cached
 * in ProfileUsbFeatureReports, keyed by profile number, and most editors first fetch a missing
 * entry through ReadProfile. An edit then follows one pattern: take the cached report, switch its
 * function to Write, recompute its checksum, and send it with SetAndGetFeature. Success means the
 * transfer completed and the device answered with a Success response code. Many operations act on
 * _profileIndex, which stays 0xff until the ProfileIndex property is read or set successfully, so
 * those operations return false until then.
 */
using System;
using System.Collections.Generic;
using ZensaLix.Hardwares.USBHID.Keyboard;
using ZensaLix.Hardwares.USBHID.Keyboard.Enums;
using ZensaLix.Hardwares.USBHID.Keyboard.Enums.LED;
using ZensaLix.Hardwares.USBHID.Keyboard.Enums.Profile;
using ZensaLix.Hardwares.USBHID.Keyboard.Protocols.Profile;
using ZensaLix.Hardwares.Z20RGBTKL.Defines;

namespace ZensaLix.Hardwares.Z20RGBTKL
{
    /// <summary>
    /// Constructing an instance reads the default profile from the device, so creation alone causes
    /// HID traffic when the device is already initialized.
    /// </summary>
    public class Profile
    {
        /// <summary>
        /// Operations check IsInitialized on this device before sending any request and return
        /// false when it is not set; WriteProfile(report) is the one sender that skips this check.
        /// </summary>
        private readonly IHidDevice _hidDevice;

        /// <summary>
        /// 0xff lies outside ProfileMin..ProfileMax, so methods that range-check _profileIndex
        /// return false until the ProfileIndex getter or setter succeeds. ReadProfile() with this
        /// initial value reads key 0xff, which ReadProfile accepts as ProfileOfRAM.
        /// </summary>
        private byte _profileIndex = 0xff;

        /// <summary>
        /// Stored profiles are numbered 1 through 9 inclusive. These bounds are instance properties
        /// rather than constants, so they cannot be used in constant expressions or switch labels.
        /// </summary>
        public byte ProfileMin => 1;
        public byte ProfileMax => 9;
        /// <summary>
        /// ProfileAll and ProfileOfRAM share the value 0xff. ResetProfile reads it as every stored
        /// profile, while ReadProfile reads it as the RAM slot, so its meaning depends on which
        /// method receives it.
        /// </summary>
        public const byte ProfileAll = 0xff;
        /// <summary>
        /// 0xfe is the key under which the default profile is read and cached. SetLedDefault,
        /// SetKeyFunctionDefault, ReadDefaultKeyFunction and the key-assigned checks copy from or
        /// compare against that entry.
        /// </summary>
        public byte DefaultProfile => 0xfe;
        public const byte ProfileOfRAM = 0xff;
        /// <summary>
        /// 0x00 is accepted only by SaveProfile, where it stands for the profile currently active
        /// on the device.
        /// </summary>
        public const byte ProfileCurrent = 0x00;

        /// <summary>
        /// Holds the last successful read for each key (1..9, 0xfe or 0xff). Within this class,
        /// entries are added or replaced only by ReadProfile and are never removed. The field is
        /// public, so callers can also change it directly.
        /// </summary>
        public Dictionary<byte, ProfileUsbFeatureReport> ProfileUsbFeatureReports;

        /// <summary>
        /// Both reading and writing this property talk to the device. On failure the getter returns
        /// whatever _profileIndex last held, and the setter does nothing and reports no error.
        /// </summary>
        public byte ProfileIndex
        {
            get
            {
                if (_hidDevice.IsInitialized)
                {
                    // Sub-command One with a zero placeholder asks which profile is active. The
                    // answer comes back in ProfileNumber of the same report, which is passed by
                    // ref.
                    var rq = new ProfileNumberFeatureReport(GeneralUsbSubCommand.One, 0x00);
                    if (_hidDevice.SetAndGetFeature(ref rq, 5))
                    {
                        if (rq.Command.ResponseCommand == ResponseCommand.Success)
                        {
                            _profileIndex = rq.ProfileNumber;
                            // The reported profile is loaded into the cache only when it is
                            // missing. An existing entry is kept, so edits already made to it are
                            // not replaced by a fresh read.
                            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
                            {
                                ReadProfile();
                            }
                        }
                    }
                }
                // The query may have failed or been skipped. In that case this is the previous
                // value, or 0xff if no query or switch has succeeded yet.
                return _profileIndex;
            }
            set
            {
                if (!_hidDevice.IsInitialized) return;
                // Out-of-range values such as 0, 10 or 0xff are ignored silently, and no request
                // is sent.
                if (value < ProfileMin || value > ProfileMax)
                    return;

                // Sub-command Zero carries the new number to the device. _profileIndex changes
                // only after the device answers Success, so a rejected switch keeps the previous
                // selection.
                var rq = new ProfileNumberFeatureReport(GeneralUsbSubCommand.Zero, value);
                if (_hidDevice.SetAndGetFeature(ref rq, 100))
                {
                    if (rq.Command.ResponseCommand == ResponseCommand.Success)
                    {
                        _profileIndex = value;
                        // Same lazy load as the getter, so later effect and key edits on the new
                        // profile find it cached.
                        if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
                        {
                            ReadProfile();
                        }
                    }
                }
            }
        }

        public Profile(IHidDevice hidDevice)
        {
            _hidDevice = hidDevice;
            ProfileUsbFeatureReports = new Dictionary<byte, ProfileUsbFeatureReport>();
            // The default profile is read before anything else, so methods that need key 0xfe
            // usually find it cached. If this read fails, those methods retry it on demand and
            // return false when the retry fails too.
            ReadProfile(DefaultProfile);
        }

        /// <summary>
        ///     Set Profile Number
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public bool SetProfileNumber(byte number)
        {
            if (!_hidDevice.IsInitialized) return false;
            if (number < ProfileMin || number > ProfileMax)
                return false;

            // Unlike the ProfileIndex setter, this leaves _profileIndex and the cache unchanged.
            // Methods that work on the current profile therefore still target the previously
            // recorded number after a successful switch here.
            var rq = new ProfileNumberFeatureReport(GeneralUsbSubCommand.Zero, number);
            var rc = _hidDevice.SetAndGetFeature(ref rq, 100);
            if (rc)
            {
                // The result is true only when the transfer completed and the device answered
                // Success.
                rc = (rq.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }

        /// <summary>
        ///     Get Profile Number
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public bool GetProfileNumber(ref byte number)
        {
            if (!_hidDevice.IsInitialized) return false;
            var rq = new ProfileNumberFeatureReport(GeneralUsbSubCommand.One, 0x00);
            // The return value reflects only whether the transfer completed. number is written
            // only on a Success answer, so true can come back with number left as the caller
            // passed it. _profileIndex is not updated by this call.
            var rc = _hidDevice.SetAndGetFeature(ref rq, 5);
            if (rc)
            {
                if (rq.Command.ResponseCommand == ResponseCommand.Success)
                {
                    number = rq.ProfileNumber;
                }
            }
            return rc;
        }

        /// <summary>
        ///     Reload Current Profile
        /// </summary>
        /// <returns></returns>
        public bool ReloadCurrentProfile()
        {
            if (!_hidDevice.IsInitialized) return false;
            var rq = new ReloadCurrentProfileFeatureReport();
            // The cache is not refreshed after a reload, so cached entries can differ from the
            // device's contents until ReadProfile is called again for them.
            var rc = _hidDevice.SetAndGetFeature(ref rq, 100);
            if (rc)
            {
                rc = (rq.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }

        /// <summary>
        ///     Reset Profile
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public bool ResetProfile(byte number)
        {
            if (!_hidDevice.IsInitialized) return false;
            // Valid arguments are 1..9 or ProfileAll (0xff). For example, 0 and 10 fail the range
            // test and then the nested check, while 0xff fails the range test but passes the
            // nested check.
            if (ProfileMin > number || number > ProfileMax)
                if (number != ProfileAll) return false;

            var rq = new ResetProfileFeatureReport(number);
            var rc = false;
            // Resetting every profile passes 1000 as the second argument of SetAndGetFeature,
            // against 100 for a single profile.
            if (number == ProfileAll)
                rc = _hidDevice.SetAndGetFeature(ref rq, 1000);
            else
                rc = _hidDevice.SetAndGetFeature(ref rq, 100);

            if (rc)
            {
                rc = rq.Command.ResponseCommand == ResponseCommand.Success;
                if (rc)
                {
                    // The device contents have changed, so the affected cache entries are re-read.
                    // For ProfileAll that is profiles 1 through 9 in turn, and the result of each
                    // read is ignored. The 0xfe and 0xff entries are left as they were.
                    if (number == ProfileAll)
                    {
                        // The loop stops after 9, so the byte counter never reaches its 255 limit.
                        for (byte i = ProfileMin; i <= ProfileMax; i++)
                        {
                            ReadProfile(i);
                        }
                    }
                    else
                    {
                        ReadProfile(number);
                    }
                }
            }
            return rc;
        }

        /// <summary>
        ///     Save Profile
        /// </summary>
        /// <returns></returns>
        public bool SaveProfile()
        {
            // Passes ProfileCurrent (0), which the overload below accepts as the active profile.
            return SaveProfile(ProfileCurrent);
        }

        /// <summary>
        ///     Save Profile
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public bool SaveProfile(byte number)
        {
            if (!_hidDevice.IsInitialized) return false;
            // Accepts 1..9 or 0, for example 5 or 0 but not 0xff. Saving does not read or change
            // the cache.
            if (ProfileMin > number || number > ProfileMax)
                if (number != ProfileCurrent) return false;

            var rq = new SaveProfileFeatureReport(number);
            var rc = _hidDevice.SetAndGetFeature(ref rq, 100);
            if (rc)
            {
                rc = (rq.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }

        /// <summary>
        ///     Read Profile
        /// </summary>
        /// <returns></returns>
        public bool ReadProfile(byte indexOfProfile)
        {
            if (!_hidDevice.IsInitialized) return false;
            // Accepted keys are 1..9, DefaultProfile (0xfe) and ProfileOfRAM (0xff). For example,
            // 0x00 or 0x0a returns false without sending a request.
            if (indexOfProfile < ProfileMin || indexOfProfile > ProfileMax)
                if (indexOfProfile != DefaultProfile && indexOfProfile != ProfileOfRAM)
                    return false;

            // The Read function is sent with the profile number, and the device fills the same
            // report with that profile's contents.
            var rq = new ProfileUsbFeatureReport(ProfileFunction.Read, indexOfProfile);
            var rc = _hidDevice.SetAndGetFeature(ref rq, 20);
            if (rc)
            {
                rc = (rq.Command.ResponseCommand == ResponseCommand.Success);
                if (rc)
                {
                    // Only a Success answer stores the report, replacing any earlier entry for
                    // this key along with any unsent edits to it. A failed read leaves an older
                    // entry in place.
                    ProfileUsbFeatureReports[indexOfProfile] = rq;
                }
            }
            return rc;
        }

        /// <summary>
        ///     Read Current Profile
        /// </summary>
        /// <returns></returns>
        public bool ReadProfile()
        {
            // Uses _profileIndex as recorded locally, not a fresh device query. At its initial
            // 0xff this reads the RAM slot.
            return ReadProfile(_profileIndex);
        }

        /// <summary>
        ///     Write Profile
        /// </summary>
        /// <returns></returns>
        public bool WriteProfile(byte index)
        {
            if (!_hidDevice.IsInitialized) return false;
            // Only stored profiles 1..9 can be written through this overload; the 0xfe and 0xff
            // entries are never sent back by it.
            if (index < ProfileMin || index > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(index))
            {
                // A missing entry is read first, so the write always sends a full profile rather
                // than an empty report. A failed read returns false.
                if (!ReadProfile(index)) return false;
            }
            var rq = ProfileUsbFeatureReports[index];
            // The cached report came from ReadProfile and still carries the Read function. The
            // function is switched to Write and the checksum recomputed over the current contents
            // before sending.
            rq.Command.Command = ProfileFunction.Write;
            rq.CalculateCheckSum();
            var rc = _hidDevice.SetAndGetFeature(ref rq, 100);
            if (rc)
            {
                rc = (rq.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }

        /// <summary>
        ///     Write Profile
        /// </summary>
        /// <returns></returns>
        public bool WriteProfile()
        {
            // With _profileIndex still at its initial 0xff, the overload's range check fails and
            // this returns false.
            return WriteProfile(_profileIndex);
        }

        /// <summary>
        ///     Write Profile
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        public bool WriteProfile(ProfileUsbFeatureReport report)
        {
            // Sends the caller's report as given, changing only its function and checksum. There
            // is no IsInitialized or profile-number check, and the cache is not updated with the
            // report.
            report.Command.Command = ProfileFunction.Write;
            report.CalculateCheckSum();
            var rc = _hidDevice.SetAndGetFeature(ref report, 100);
            if (rc)
            {
                rc = (report.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }

        /// <summary>
        ///     Get Profile
        /// </summary>
        /// <param name="index"></param>
        /// <param name="report"></param>
        /// <returns></returns>
        public bool GetProfile(byte index, ref ProfileUsbFeatureReport report)
        {
            // Always re-reads from the device first and ignores the result. If that read fails but
            // an older entry exists, the older report is returned with true, so true does not
            // prove the data is fresh.
            ReadProfile(index);
            if (ProfileUsbFeatureReports.ContainsKey(index))
            {
                report = ProfileUsbFeatureReports[index];
                return true;
            }
            return false;
        }

        /// <summary>
        ///     Set Led Default
        /// </summary>
        /// <returns></returns>
        public bool SetLedDefault()
        {
            // Targets the locally recorded _profileIndex, so it returns false while that is still
            // 0xff.
            return SetLedDefault(_profileIndex);
        }

        /// <summary>
        ///     Set Led Default
        /// </summary>
        /// <param name="profileIndex"></param>
        /// <returns></returns>
        public bool SetLedDefault(byte profileIndex)
        {
            if (!_hidDevice.IsInitialized) return false;
            if (profileIndex < ProfileMin || profileIndex > ProfileMax)
                return false;

            // Both the target profile and the default profile must be available. A failed read of
            // either returns false before any field is changed.
            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex)) return false;
            }

            if (!ProfileUsbFeatureReports.ContainsKey(DefaultProfile))
            {
                if (!ReadProfile(DefaultProfile)) return false;
            }

            var rq = ProfileUsbFeatureReports[profileIndex];
            var def = ProfileUsbFeatureReports[DefaultProfile];
            // Only the main and sub lighting modes and the seven effect parameter blocks are
            // copied from the default. Key assignments, Tof and all other fields of the target
            // keep their values.
            rq.LedMainLightingEffectMode = def.LedMainLightingEffectMode;
            rq.LedSubLightingEffectMode = def.LedSubLightingEffectMode;
            rq.StaticOn = def.StaticOn;
            rq.Breathing = def.Breathing;
            rq.Pulse = def.Pulse;
            rq.SpiralRainbow = def.SpiralRainbow;
            rq.RainbowWave = def.RainbowWave;
            rq.Trigger = def.Trigger;
            rq.StarShining = def.StarShining;

            // WriteProfile looks the target up again by index, switches it to Write, recomputes
            // the checksum and sends it.
            return WriteProfile(profileIndex);
        }

        /// <summary>
        ///     Get Led Lighting Effect
        /// </summary>
        /// <param name="ledMainLightingEffectMode"></param>
        /// <param name="ledSubLightingEffectMode"></param>
        /// <returns></returns>
        public bool GetLedLightingEffect(ref LedMainLightingEffectMode ledMainLightingEffectMode, ref LedSubLightingEffectMode ledSubLightingEffectMode)
        {
            // Uses the locally recorded _profileIndex. The overload rejects its initial 0xff,
            // because only 1..9 and 0xfe pass there.
            return GetLedLightingEffect(_profileIndex, ref ledMainLightingEffectMode, ref ledSubLightingEffectMode);
        }

        /// <summary>
        ///     Get Led Lighting Effect
        /// </summary>
        /// <param name="profileIndex"></param>
        /// <param name="ledMainLightingEffectMode"></param>
        /// <param name="ledSubLightingEffectMode"></param>
        /// <returns></returns>
        public bool GetLedLightingEffect(byte profileIndex, ref LedMainLightingEffectMode ledMainLightingEffectMode, ref LedSubLightingEffectMode ledSubLightingEffectMode)
        {
            if (!_hidDevice.IsInitialized) return false;

            // Besides 1..9, this accepts DefaultProfile (0xfe) so the default lighting modes can
            // be inspected. ProfileOfRAM (0xff) is rejected.
            if (ProfileMin > profileIndex || profileIndex > ProfileMax)
                if (profileIndex != DefaultProfile)
                    return false;

            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                // Only a missing entry triggers a read, so the returned modes come from the cache
                // and can predate changes made on the device since.
                if (!ReadProfile(profileIndex)) return false;
            }

            var rq = ProfileUsbFeatureReports[profileIndex];
            ledMainLightingEffectMode = rq.LedMainLightingEffectMode;
            ledSubLightingEffectMode = rq.LedSubLightingEffectMode;

            return true;
        }

        /// <summary>
        ///     Set Led Lighting Effect (Needed Write Profile)
        /// </summary>
        /// <param name="profileIndex"></param>
        /// <param name="ledMainLightingEffectMode"></param>
        /// <param name="ledSubLightingEffectMode"></param>
        /// <returns></returns>
        public bool SetLedLightingEffect(byte profileIndex, LedMainLightingEffectMode ledMainLightingEffectMode, LedSubLightingEffectMode ledSubLightingEffectMode)
        {
            if (!_hidDevice.IsInitialized) return false;

            if (profileIndex < ProfileMin || profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex)) return false;
            }

            // No request is sent here, and only the two modes are set on the report taken from the
            // cache. A WriteProfile call must follow before the device sees them. Effect parameter
            // blocks are not touched.
            var rq = ProfileUsbFeatureReports[profileIndex];
            rq.LedMainLightingEffectMode = ledMainLightingEffectMode;
            rq.LedSubLightingEffectMode = ledSubLightingEffectMode;

            return true;
        }

        /// <summary>
        ///     Static Off
        /// </summary>
        /// <returns></returns>
        public bool StaticOff()
        {
            if (!_hidDevice.IsInitialized) return false;

            // Works only on the locally recorded _profileIndex and writes to the device
            // immediately.
            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            var rq = ProfileUsbFeatureReports[_profileIndex];
            rq.Command.Command = ProfileFunction.Write;
            // Only the modes change, to Off with sub mode None. The StaticOn and other effect
            // blocks keep their last values and are sent with them.
            rq.LedMainLightingEffectMode = LedMainLightingEffectMode.Off;
            rq.LedSubLightingEffectMode = LedSubLightingEffectMode.None;
            rq.CalculateCheckSum();
            var rc = _hidDevice.SetAndGetFeature(ref rq, 100);
            if (rc)
            {
                rc = (rq.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }

        /// <summary>
        ///     Static On
        /// </summary>
        /// <returns></returns>
        public bool StaticOn(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, ARGB color)
        {
            if (!_hidDevice.IsInitialized) return false;

            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            var rq = ProfileUsbFeatureReports[_profileIndex];
            rq.Command.Command = ProfileFunction.Write;
            rq.LedMainLightingEffectMode = LedMainLightingEffectMode.StaticOn;
            rq.LedSubLightingEffectMode = LedSubLightingEffectMode.None;
            // A new StaticOn block built from the arguments replaces the stored one. The sub mode
            // is forced to None, and the other effect blocks are sent unchanged.
            rq.StaticOn = new ProfileStaticOn(zoneSelect, startMode, stopMode, color);
            rq.CalculateCheckSum();
            var rc = _hidDevice.SetAndGetFeature(ref rq, 100);
            if (rc)
            {
                rc = (rq.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }

        /// <summary>
        ///     Breathing
        /// </summary>
        /// <param name="zoneSelect"></param>
        /// <param name="startMode"></param>
        /// <param name="stopMode"></param>
        /// <param name="randomMode"></param>
        /// <param name="cycleTime"></param>
        /// <param name="groupColor"></param>
        /// <returns></returns>
        public bool Breathing(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, bool randomMode, ushort cycleTime, HoldPercentageARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized) return false;

            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            // Breathing takes exactly two colour entries, so one or three entries return false.
            // The length is checked only after the profile read, so a bad array can still cause a
            // device read. A null array throws a NullReferenceException here.
            if (groupColor.Length != 2)
                return false;

            var rq = ProfileUsbFeatureReports[_profileIndex];
            rq.Command.Command = ProfileFunction.Write;
            rq.LedMainLightingEffectMode = LedMainLightingEffectMode.Breathing;
            rq.LedSubLightingEffectMode = LedSubLightingEffectMode.None;
            rq.Breathing = new ProfileBreathing(zoneSelect, startMode, stopMode, randomMode, cycleTime, groupColor);
            rq.CalculateCheckSum();
            var rc = _hidDevice.SetAndGetFeature(ref rq, 100);
            if (rc)
            {
                rc = (rq.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }

        /// <summary>
        ///     Pulse
        /// </summary>
        /// <param name="zoneSelect"></param>
        /// <param name="startMode"></param>
        /// <param name="stopMode"></param>
        /// <param name="randomMode"></param>
        /// <param name="cycleTime"></param>
        /// <param name="groupColor"></param>
        /// <returns></returns>
        public bool Pulse(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, bool randomMode, ushort cycleTime, ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized) return false;

            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            // Exactly eight colours are required; for example, a seven-element array returns
            // false.
            if (groupColor.Length != 8)
                return false;

            var rq = ProfileUsbFeatureReports[_profileIndex];
            rq.Command.Command = ProfileFunction.Write;
            rq.LedMainLightingEffectMode = LedMainLightingEffectMode.Pulse;
            rq.LedSubLightingEffectMode = LedSubLightingEffectMode.None;

            // The colour count, start and stop colour values and background colour are fixed here
            // rather than taken from the caller. The count of 7 is passed together with the
            // eight-element array checked above.
            byte colorCount = 7;
            byte startColor = 10;
            byte stopColor = 10;
            var background = new ARGB(0xff, 0x00, 0x00, 0x00);
            rq.Pulse = new ProfilePulse(zoneSelect, startMode, stopMode, randomMode, cycleTime, colorCount, startColor, stopColor, background, groupColor);
            rq.CalculateCheckSum();
            var rc = _hidDevice.SetAndGetFeature(ref rq, 100);
            if (rc)
            {
                rc = (rq.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }

        /// <summary>
        ///     SpiralRainbow
        /// </summary>
        /// <param name="zoneSelect"></param>
        /// <param name="startMode"></param>
        /// <param name="stopMode"></param>
        /// <param name="direction"></param>
        /// <param name="cycleTime"></param>
        /// <param name="groupColor"></param>
        /// <returns></returns>
        public bool SpiralRainbow(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, LedSubLightingEffectMode direction, ushort cycleTime, ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized) return false;

            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            if (groupColor.Length != 8)
                return false;

            var rq = ProfileUsbFeatureReports[_profileIndex];
            rq.Command.Command = ProfileFunction.Write;
            rq.LedMainLightingEffectMode = LedMainLightingEffectMode.SpiralRainbow;
            // The caller's direction is written both as the report's sub mode and into the
            // SpiralRainbow block, so the two always carry the same value.
            rq.LedSubLightingEffectMode = direction;

            // Fixed colour count, the same value Pulse uses, passed alongside the eight-element
            // array.
            byte colorCount = 7;
            rq.SpiralRainbow = new ProfileSpiralRainbow(zoneSelect, startMode, stopMode, direction, cycleTime, colorCount, groupColor);
            rq.CalculateCheckSum();
            var rc = _hidDevice.SetAndGetFeature(ref rq, 100);
            if (rc)
            {
                rc = (rq.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }

        /// <summary>
        ///     RainbowWave
        /// </summary>
        /// <param name="zoneSelect"></param>
        /// <param name="startMode"></param>
        /// <param name="stopMode"></param>
        /// <param name="randomMode"></param>
        /// <param name="direction"></param>
        /// <param name="cycleTime"></param>
        /// <param name="groupColor"></param>
        /// <returns></returns>
        public bool RainbowWave(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, bool randomMode, LedSubLightingEffectMode direction, ushort cycleTime, ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized) return false;

            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            // Eight colours are required, as for Pulse and SpiralRainbow.
            if (groupColor.Length != 8)
                return false;

            var rq = ProfileUsbFeatureReports[_profileIndex];
            rq.Command.Command = ProfileFunction.Write;
            rq.LedMainLightingEffectMode = LedMainLightingEffectMode.RainbowWave;
            // As in SpiralRainbow, the direction serves as the report-level sub mode and also goes
            // into the effect block.
            rq.LedSubLightingEffectMode = direction;

            byte colorCount = 7;
            rq.RainbowWave = new ProfileRainbowWave(zoneSelect, startMode, stopMode, randomMode, direction, cycleTime, colorCount, groupColor);
            rq.CalculateCheckSum();
            var rc = _hidDevice.SetAndGetFeature(ref rq, 100);
            if (rc)
            {
                rc = (rq.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }

        /// <summary>
        ///     StarShining
        /// </summary>
        /// <param name="zoneSelect"></param>
        /// <param name="startMode"></param>
        /// <param name="stopMode"></param>
        /// <param name="cycleTime"></param>
        /// <param name="brightness"></param>
        /// <returns></returns>
        public bool StarShining(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, ushort cycleTime, byte brightness)
        {
            if (!_hidDevice.IsInitialized) return false;
            // Unlike the colour-based effects, there is no array to validate, so only the profile
            // checks apply.
            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            var rq = ProfileUsbFeatureReports[_profileIndex];
            rq.Command.Command = ProfileFunction.Write;
            rq.LedMainLightingEffectMode = LedMainLightingEffectMode.StarShining;
            rq.LedSubLightingEffectMode = LedSubLightingEffectMode.None;
            // Cycle time and brightness pass into the block as given, with no range check here.
            rq.StarShining = new ProfileStarShining(zoneSelect, startMode, stopMode, cycleTime, brightness);
            rq.CalculateCheckSum();
            var rc = _hidDevice.SetAndGetFeature(ref rq, 100);
            if (rc)
            {
                rc = (rq.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }

        /// <summary>
        ///     Trigger
        /// </summary>
        /// <param name="zoneSelect"></param>
        /// <param name="startMode"></param>
        /// <param name="stopMode"></param>
        /// <param name="randomMode"></param>
        /// <param name="triggerSubMode"></param>
        /// <param name="colorShiftTime"></param>
        /// <param name="groupColor"></param>
        /// <returns></returns>
        public bool Trigger(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, bool randomMode, TriggerSubMode triggerSubMode, ushort colorShiftTime, ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized) return false;

            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            if (groupColor.Length != 8)
                return false;

            var rq = ProfileUsbFeatureReports[_profileIndex];
            rq.Command.Command = ProfileFunction.Write;
            rq.LedMainLightingEffectMode = LedMainLightingEffectMode.Trigger;
            // The trigger sub mode is stored as the report's sub mode through a direct enum cast,
            // which keeps its numeric value. The same value also goes into the Trigger block.
            rq.LedSubLightingEffectMode = (LedSubLightingEffectMode)triggerSubMode;

            // Fixed colour count, as for the other eight-colour effects.
            byte colorCount = 7;
            rq.Trigger = new ProfileTrigger(zoneSelect, startMode, stopMode, randomMode, triggerSubMode, colorShiftTime, colorCount, groupColor);
            rq.CalculateCheckSum();
            var rc = _hidDevice.SetAndGetFeature(ref rq, 100);
            if (rc)
            {
                rc = (rq.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }

        /// <summary>
        ///     Set Key Function Default
        /// </summary>
        /// <returns></returns>
        public bool SetKeyFunctionDefault()
        {
            // Uses the locally recorded _profileIndex, so it fails while that is still 0xff.
            return SetKeyFunctionDefault(_profileIndex);
        }

        /// <summary>
        ///     Set Key Function Default
        /// </summary>
        /// <param name="profileIndex"></param>
        /// <returns></returns>
        public bool SetKeyFunctionDefault(byte profileIndex)
        {
            if (!_hidDevice.IsInitialized) return false;
            // Only stored profiles 1..9 can be reset to default keys, because the result is sent
            // with WriteProfile.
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

            var rq = ProfileUsbFeatureReports[profileIndex];
            var def = ProfileUsbFeatureReports[DefaultProfile];
            // Clone gives the target its own shallow copies of the default arrays. Later element
            // assignments by WriteKeyFunction on this profile therefore do not alter the cached
            // default entry's arrays.
            rq.Primary = (KeyDefine[])def.Primary.Clone();
            rq.Secondary = (KeyDefine[])def.Secondary.Clone();

            // Only the Primary and Secondary layers are reset; lighting, Tof and other settings
            // are written back unchanged.
            return WriteProfile(profileIndex);
        }

        /// <summary>
        ///     Read Default Key Function
        /// </summary>
        /// <param name="primarySecondary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="keyDefine"></param>
        /// <returns></returns>
        public bool ReadDefaultKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, ref KeyDefine keyDefine)
        {
            if (!_hidDevice.IsInitialized) return false;

            // Reads from the cached default profile (0xfe), fetching it once if it is missing. No
            // profile-number check applies, because the key is fixed.
            if (!ProfileUsbFeatureReports.ContainsKey(DefaultProfile))
            {
                if (!ReadProfile(DefaultProfile)) return false;
            }

            var profile = ProfileUsbFeatureReports[DefaultProfile];

            // The key position enum is cast to byte and used directly as the array index.
            var position = (byte)keyPosition;
            switch (primarySecondary)
            {
                // GeneralUsbSubCommand.None selects the Primary layer and AP the Secondary layer.
                // Any other value throws ArgumentException instead of returning false.
                case GeneralUsbSubCommand.None:
                    {
                        if (position < profile.Primary.Length)
                        {
                            keyDefine = profile.Primary[position];
                        }
                        else
                        {
                            // An out-of-range position throws instead of returning false, unlike
                            // the initialization and read failures above.
                            throw new IndexOutOfRangeException();
                        }
                    }
                    break;
                case GeneralUsbSubCommand.AP:
                    {
                        if (position < profile.Secondary.Length)
                        {
                            keyDefine = profile.Secondary[position];
                        }
                        else
                        {
                            throw new IndexOutOfRangeException();
                        }
                    }
                    break;
                default:
                    throw new ArgumentException();
            }
            return true;
        }

        /// <summary>
        ///     Get Key Function
        /// </summary>
        /// <param name="primarySecondary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="keyDefine"></param>
        /// <returns></returns>
        public bool ReadKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, ref KeyDefine keyDefine)
        {
            if (!_hidDevice.IsInitialized) return false;

            // Same lookup as ReadDefaultKeyFunction, but on the locally recorded current profile,
            // which must be 1..9.
            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            var profile = ProfileUsbFeatureReports[_profileIndex];

            // Same position-to-index cast and layer mapping as ReadDefaultKeyFunction; invalid
            // positions or layers throw rather than return false.
            var position = (byte)keyPosition;
            switch (primarySecondary)
            {
                case GeneralUsbSubCommand.None:
                    {
                        if (position < profile.Primary.Length)
                        {
                            keyDefine = profile.Primary[position];
                        }
                        else
                        {
                            throw new IndexOutOfRangeException();
                        }
                    }
                    break;
                case GeneralUsbSubCommand.AP:
                    {
                        if (position < profile.Secondary.Length)
                        {
                            keyDefine = profile.Secondary[position];
                        }
                        else
                        {
                            throw new IndexOutOfRangeException();
                        }
                    }
                    break;
                default:
                    throw new ArgumentException();
            }
            return true;
        }

        /// <summary>
        ///     Write Key Function
        /// </summary>
        /// <param name="primarySecondary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="keyDefine"></param>
        /// <param name="indexOfProfile"></param>
        /// <param name="saveToHardware"></param>
        /// <returns></returns>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, KeyDefine keyDefine, byte indexOfProfile, bool saveToHardware = true)
        {
            if (!_hidDevice.IsInitialized) return false;
            // This is the overload every other WriteKeyFunction overload ends in. It edits the
            // cached profile and, unless told otherwise, sends it straight away.
            if (indexOfProfile < ProfileMin || indexOfProfile > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(indexOfProfile))
            {
                if (!ReadProfile(indexOfProfile)) return false;
            }

            var profile = ProfileUsbFeatureReports[indexOfProfile];
            // The function is switched to Write before the layer edit, so the cached report is
            // marked for writing whether it is sent here or later.
            profile.Command.Command = ProfileFunction.Write;

            var position = (byte)keyPosition;
            switch (primarySecondary)
            {
                // None edits the Primary layer and AP the Secondary layer, the same mapping as the
                // read methods. Other values throw ArgumentException after the function has
                // already been switched.
                case GeneralUsbSubCommand.None:
                    {
                        if (position < profile.Primary.Length)
                        {
                            profile.Primary[position] = keyDefine;
                        }
                        else
                        {
                            throw new IndexOutOfRangeException();
                        }
                    }
                    break;
                case GeneralUsbSubCommand.AP:
                    {
                        if (position < profile.Secondary.Length)
                        {
                            profile.Secondary[position] = keyDefine;
                        }
                        else
                        {
                            throw new IndexOutOfRangeException();
                        }
                    }
                    break;
                default:
                    throw new ArgumentException();
            }

            // With saveToHardware false, only the cached report changes and true is returned
            // without any transfer. This lets several keys be edited before one WriteProfile call.
            if (!saveToHardware)
            {
                return true;
            }

            // The checksum is recomputed after the key edit, so the device receives a report
            // consistent with the new assignment.
            profile.CalculateCheckSum();
            var rc = _hidDevice.SetAndGetFeature(ref profile, 100);
            if (rc)
            {
                rc = (profile.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }

        /// <summary>
        ///     Write Key Function
        /// </summary>
        /// <param name="primarySecondary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="keyDefine"></param>
        /// <returns></returns>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, KeyDefine keyDefine)
        {
            // Always targets the locally recorded _profileIndex and saves to the device
            // immediately.
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine, _profileIndex, true);
        }

        /// <summary>
        ///     Write Key Function
        /// </summary>
        /// <param name="primarySecondary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="modifier"></param>
        /// <param name="keyCode1"></param>
        /// <param name="keyCode2"></param>
        /// <returns></returns>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, Modifier modifier, HidKeyCode keyCode1 = HidKeyCode.HKC_NoEvent, HidKeyCode keyCode2 = HidKeyCode.HKC_NoEvent)
        {
            // Builds an entry from a modifier and up to two key codes; omitted codes default to
            // HKC_NoEvent.
            var keyDefine = new KeyDefine(modifier, keyCode1, keyCode2);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        ///     Write Key Function
        /// </summary>
        /// <param name="primarySecondary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="modifier"></param>
        /// <param name="indexOfProfile"></param>
        /// <param name="saveToHardware"></param>
        /// <returns></returns>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, Modifier modifier, byte indexOfProfile, bool saveToHardware = true)
        {
            // Modifier-only assignment with both key codes zero. It can target any profile and
            // defer saving, like the core overload.
            var keyDefine = new KeyDefine(modifier, 0x00, 0x00);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine, indexOfProfile, saveToHardware);
        }

        /// <summary>
        ///     Write Key Function
        /// </summary>
        /// <param name="primarySecondary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="keyCode"></param>
        /// <returns></returns>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, HidKeyCode keyCode)
        {
            // A single key with no modifier and a zero second key code, written to the current
            // profile.
            var keyDefine = new KeyDefine(0x00, keyCode, 0x00);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        ///     Write Key Function
        /// </summary>
        /// <param name="primarySecondary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="remapKey"></param>
        /// <returns></returns>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, LedKeyPosition remapKey)
        {
            var keyDefine = new KeyDefine();
            // Remapping copies the function remapKey has in the default profile, on the same
            // layer, into keyPosition of the current profile. For example, remapping position A to
            // B gives A the default function of B. Exceptions for a bad layer or position
            // propagate from ReadDefaultKeyFunction.
            var rc = ReadDefaultKeyFunction(primarySecondary, remapKey, ref keyDefine);
            if (rc)
            {
                rc = WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
            }
            return rc;
        }

        /// <summary>
        ///     Write Key Function
        /// </summary>
        /// <param name="primarySecondary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="consumerCode"></param>
        /// <returns></returns>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, HidConsumerCode consumerCode)
        {
            // Consumer-control codes are wrapped by their KeyDefine constructor and then written
            // to the current profile.
            var keyDefine = new KeyDefine(consumerCode);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        ///     Write Key Function
        /// </summary>
        /// <param name="primarySecondary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="keyFunction"></param>
        /// <returns></returns>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, KeyFunction keyFunction)
        {
            // The KeyFunction constructor builds the entry, which is saved to the current profile
            // immediately.
            var keyDefine = new KeyDefine(keyFunction);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        ///     Write Key Function
        /// </summary>
        /// <param name="primarySecondary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="keyFunction"></param>
        /// <param name="indexOfProfile"></param>
        /// <param name="saveToHardware"></param>
        /// <returns></returns>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, KeyFunction keyFunction, byte indexOfProfile, bool saveToHardware = true)
        {
            // Same conversion as above, but with an explicit profile and an optional deferred
            // save.
            var keyDefine = new KeyDefine(keyFunction);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine, indexOfProfile, saveToHardware);
        }

        /// <summary>
        ///     Write Key Function
        /// </summary>
        /// <param name="primarySecondary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="scroll"></param>
        /// <returns></returns>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, MouseWheelScroll scroll)
        {
            // A wheel-scroll action becomes a KeyDefine and is written to the current profile.
            var keyDefine = new KeyDefine(scroll);
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        ///     Write Key Function
        /// </summary>
        /// <param name="primarySecondary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="macroNumber"></param>
        /// <param name="runMethod"></param>
        /// <param name="repeatTime"></param>
        /// <returns></returns>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, byte macroNumber, byte runMethod, byte repeatTime)
        {
            // repeatTime is stored minus one, so 1 becomes 0 and 3 becomes 2. In the default
            // unchecked context, 0 wraps to 255.
            var keyDefine = new KeyDefine(macroNumber, runMethod, (byte)(repeatTime - 1));
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        ///     Write Game Mode Disable Key
        /// </summary>
        /// <param name="disableKeys"></param>
        /// <returns></returns>
        public bool WriteGameModeDisableKeys(GameModeDisableKey disableKeys, byte indexOfProfile, byte reportRate)
        {
            if (!_hidDevice.IsInitialized) return false;
            // Only stored profiles 1..9 are accepted; the default and RAM slots cannot be changed
            // this way.
            if (indexOfProfile < ProfileMin || indexOfProfile > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(indexOfProfile))
            {
                if (!ReadProfile(indexOfProfile)) return false;
            }

            var profile = ProfileUsbFeatureReports[indexOfProfile];
            profile.Command.Command = ProfileFunction.Write;
            // The stored value is the bitwise complement of the given flags within one byte. ~ on
            // a byte yields an int, so for flags 0x05 it gives -6, and the byte cast keeps 0xFA
            // for the enum.
            profile.DisableKeys = (GameModeDisableKey)(byte)~(byte)disableKeys;
            // 0xff leaves the profile's existing report rate in place; any other value overwrites
            // it before the checksum is computed.
            if (reportRate != 0xff)
            {
                profile.ReportRate = reportRate;
            }
            profile.CalculateCheckSum();
            var rc = _hidDevice.SetAndGetFeature(ref profile, 100);
            if (rc)
            {
                rc = (profile.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }

        /// <summary>
        ///     Write Game Mode Disable Key
        /// </summary>
        /// <param name="disableKeys"></param>
        /// <returns></returns>
        public bool WriteGameModeDisableKeys(GameModeDisableKey disableKeys)
        {
            // Targets _profileIndex and passes 0xff, so the report rate stays as stored.
            return WriteGameModeDisableKeys(disableKeys, _profileIndex, 0xff);
        }

        /// <summary>
        ///     Get Key Assigned List
        /// </summary>
        /// <param name="keyAssignedList"></param>
        /// <returns></returns>
        public bool GetKeyAssignedList(ref List<bool> keyAssignedList)
        {
            if (!_hidDevice.IsInitialized) return false;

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

            // The loop follows the current profile's Primary length, but Secondary and both
            // default arrays are indexed with the same i, so all four must be at least that long.
            var primary = ProfileUsbFeatureReports[_profileIndex].Primary;
            var secondary = ProfileUsbFeatureReports[_profileIndex].Secondary;
            var defPrimary = ProfileUsbFeatureReports[DefaultProfile].Primary;
            var defSecondary = ProfileUsbFeatureReports[DefaultProfile].Secondary;

            // The caller's list is cleared and refilled with one entry per key position, in
            // position order. A null list throws here.
            keyAssignedList.Clear();
            {
                bool isAssigned;
                for (var i = 0; i < primary.Length; i++)
                {
                    isAssigned = false;
                    // A key counts as assigned when either layer differs from the default profile
                    // at that position. A key whose Secondary entry alone was changed is still
                    // reported as assigned.
                    if (primary[i] != defPrimary[i] || secondary[i] != defSecondary[i])
                    {
                        isAssigned = true;
                    }
                    keyAssignedList.Add(isAssigned);
                }
            }
            return true;
        }

        /// <summary>
        ///     Get Key Assigned
        /// </summary>
        /// <param name="ledKey"></param>
        /// <returns></returns>
        public bool GetKeyAssigned(LedKeyPosition ledKey)
        {
            if (!_hidDevice.IsInitialized) return false;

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

            // Compares the cached current profile with the cached default, so device changes since
            // the last read are not reflected.
            var primary = ProfileUsbFeatureReports[_profileIndex].Primary;
            var secondary = ProfileUsbFeatureReports[_profileIndex].Secondary;
            var defPrimary = ProfileUsbFeatureReports[DefaultProfile].Primary;
            var defSecondary = ProfileUsbFeatureReports[DefaultProfile].Secondary;

            var index = (byte)ledKey;
            // An index past the key table returns false, the same value as a failed read or an
            // unassigned key, so false alone does not tell these cases apart.
            if (index >= primary.Length) return false;

            return (primary[index] != defPrimary[index] || secondary[index] != defSecondary[index]);
        }

        /// <summary>
        ///     Set Tof
        /// </summary>
        /// <param name="profileIndex"></param>
        /// <param name="enable"></param>
        /// <param name="distanceSetting"></param>
        /// <param name="approachingTime"></param>
        /// <param name="approachingAction"></param>
        /// <param name="leavingTime"></param>
        /// <param name="leavingAction"></param>
        /// <param name="gestures"></param>
        /// <param name="tofLEDMainMode"></param>
        /// <param name="subMode"></param>
        /// <returns></returns>
        public bool SetTof(byte profileIndex, bool enable, ushort distanceSetting, ushort approachingTime, ApproachingAction approachingAction, ushort leavingTime, LeavingAction leavingAction, KeyDefine[] gestures, LedMainLightingEffectMode tofLEDMainMode, LedSubLightingEffectMode subMode = LedSubLightingEffectMode.None)
        {
            if (!_hidDevice.IsInitialized) return false;

            if (profileIndex < ProfileMin || profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex)) return false;
            }

            var rq = ProfileUsbFeatureReports[profileIndex];
            rq.Command.Command = ProfileFunction.Write;

            // An existing Tof block is edited in place, so any of its fields not listed here keep
            // their values. When the profile has no block, a new one is built from the arguments.
            var tof = rq.Tof;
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
                rq.Tof = new ProfileTof(enable, distanceSetting, approachingTime, approachingAction, leavingTime, leavingAction, gestures, tofLEDMainMode);
            }

            // The checksum is recomputed after the Tof change, and the whole profile is sent at
            // once.
            rq.CalculateCheckSum();
            var rc = _hidDevice.SetAndGetFeature(ref rq, 100);
            if (rc)
            {
                rc = (rq.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }

        /// <summary>
        ///     Get Tof
        /// </summary>
        /// <param name="profileIndex"></param>
        /// <param name="enable"></param>
        /// <param name="distanceSetting"></param>
        /// <param name="approachingTime"></param>
        /// <param name="approachingAction"></param>
        /// <param name="leavingTime"></param>
        /// <param name="leavingAction"></param>
        /// <param name="gestures"></param>
        /// <param name="tofLEDMainMode"></param>
        /// <returns></returns>
        public bool GetTof(byte profileIndex, ref bool enable, ref ushort distanceSetting, ref ushort approachingTime, ref ApproachingAction approachingAction, ref ushort leavingTime, ref LeavingAction leavingAction, ref KeyDefine[] gestures, ref LedMainLightingEffectMode tofLEDMainMode)
        {
            if (!_hidDevice.IsInitialized) return false;

            if (profileIndex < ProfileMin || profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex)) return false;
            }

            var rc = false;
            var tof = ProfileUsbFeatureReports[profileIndex].Tof;
            // A profile without a Tof block yields false and leaves every output argument as the
            // caller passed it.
            if (tof != null)
            {
                // Only On counts as enabled; the TOF sub mode is not returned by this method.
                enable = (tof.TofMode == TofMode.On);
                distanceSetting = tof.DistanceSetting;
                approachingTime = tof.ApproachingTime;
                approachingAction = tof.ApproachingAction;
                leavingTime = tof.LeavingTime;
                leavingAction = tof.LeavingAction;
                gestures = tof.Gestures;
                tofLEDMainMode = tof.TOFLEDMainMode;
                rc = true;
            }
            return rc;
        }

        /// <summary>
        /// TOFLEDMainMode is FadeInFadeOut
        /// </summary>
        /// <param name="color"></param>
        /// <param name="random"></param>
        /// <returns></returns>
        public bool GetFadeInOut(ref ARGB color, ref bool random)
        {
            if (!_hidDevice.IsInitialized) return false;

            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            var fadeInOut = ProfileUsbFeatureReports[_profileIndex].FadeInOut;
            // Returns true even when the profile has no FadeInOut block, in which case color and
            // random keep the caller's values.
            fadeInOut?.Get(ref color, ref random);

            return true;
        }

        /// <summary>
        /// TOFLEDMainMode is FadeInFadeOut
        /// </summary>
        /// <param name="color"></param>
        /// <param name="random"></param>
        /// <returns></returns>
        public bool SetFadeInOut(ARGB color, bool random)
        {
            if (!_hidDevice.IsInitialized) return false;

            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            var rq = ProfileUsbFeatureReports[_profileIndex];
            // A Tof block is required, because the TOF lighting mode is stored in it; without one,
            // nothing is sent and false is returned.
            if (rq.Tof == null) return false;
            rq.Command.Command = ProfileFunction.Write;

            // The TOF lighting mode becomes FadeInOut with sub mode None. If the report has no
            // FadeInOut block, only this mode change is sent.
            rq.Tof.TOFLEDMainMode = LedMainLightingEffectMode.FadeInOut;
            rq.Tof.TOFLEDSubMode = LedSubLightingEffectMode.None;
            rq.FadeInOut?.Set(color, random);

            rq.CalculateCheckSum();
            var rc = _hidDevice.SetAndGetFeature(ref rq, 100);
            if (rc)
            {
                rc = (rq.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }

        /// <summary>
        /// TOFLEDMainMode is ByRow
        /// </summary>
        /// <param name="groupColor"></param>
        /// <param name="random"></param>
        /// <returns></returns>
        public bool GetByRow(ref ARGB[] groupColor, ref bool random)
        {
            if (!_hidDevice.IsInitialized) return false;

            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            var byRow = ProfileUsbFeatureReports[_profileIndex].ByRow;
            // Like GetFadeInOut, this returns true even when there is no ByRow block, leaving both
            // outputs as passed in.
            byRow?.Get(ref groupColor, ref random);

            return true;
        }

        /// <summary>
        /// TOFLEDMainMode is ByRow
        /// </summary>
        /// <param name="groupColor"></param>
        /// <param name="random"></param>
        /// <returns></returns>
        public bool SetByRow(ARGB[] groupColor, bool random)
        {
            if (!_hidDevice.IsInitialized) return false;

            if (_profileIndex < ProfileMin || _profileIndex > ProfileMax)
                return false;

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex)) return false;
            }

            var rq = ProfileUsbFeatureReports[_profileIndex];
            // As in SetFadeInOut, a missing Tof block returns false before any change is made.
            if (rq.Tof == null) return false;
            rq.Command.Command = ProfileFunction.Write;

            rq.Tof.TOFLEDMainMode = LedMainLightingEffectMode.ByRow;
            rq.Tof.TOFLEDSubMode = LedSubLightingEffectMode.None;
            // The TOF lighting mode becomes ByRow. The colours and random flag are applied only
            // when the report has a ByRow block; otherwise only the mode change is sent.
            rq.ByRow?.Set(groupColor, random);

            rq.CalculateCheckSum();
            var rc = _hidDevice.SetAndGetFeature(ref rq, 100);
            if (rc)
            {
                rc = (rq.Command.ResponseCommand == ResponseCommand.Success);
            }
            return rc;
        }
    }
}
