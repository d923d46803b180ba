/*
 * Manages a keyboard's profiles over one HID device: it switches, reads, saves, resets and writes
 * profile reports, and edits their lighting effects and key assignments. Each profile is fetched
 * as a ProfileUsbFeatureReport through SetAndGetFeature and cached in ProfileUsbFeatureReports
 * under its number. Entry 254, read in the constructor, is the reference copy that the
 * default-restoring and key-comparison methods use. Most edit methods load a missing entry on
 * demand, change fields, set the Write function, recompute the checksum and send the report back.
 * A call counts as successful only when the exchange works and the device answers Success. Many
 * operations use the _profileIndex field rather than the ProfileIndex property, so they return
 * false until a successful read or set of ProfileIndex has put a number from 1 to 9 there.
 */
using System;
using System.Collections.Generic;
using E = ZensaLix.Hardwares.Z15RGBUK.Defines;

namespace ZensaLix.Hardwares.Z15RGBUK
{
    /// <summary>
    /// 描述 設定檔 資訊。
    /// </summary>
    public class Profile
    {
        #region 常數設定區

        /// <summary>
        /// 設定檔編號: 全部(RAM/FLASH)。
        /// </summary>
        public const byte ProfileAll = 255;

        /// <summary>
        /// 設定檔編號: Current(RAM)。
        /// </summary>
        public const byte ProfileOfRAM = 255;

        /// <summary>
        /// 設定檔編號: Current(RAM)。
        /// </summary>
        public const byte ProfileCurrent = 0;


        #endregion

        #region 資料成員區

        /// <summary>
        /// The device every exchange goes through. Every method here that sends a report itself
        /// checks IsInitialized first and returns false when the device is not ready, except
        /// WriteProfile(ProfileUsbFeatureReport).
        /// </summary>
        private readonly IHidDevice _hidDevice;
        /// <summary>
        /// Cache of the last successfully read report for each profile number. Keys are 1 to 9, 254
        /// for the reference copy, and possibly 255. Only ReadProfile stores entries here, and the
        /// edit methods change fields on the entries they take from it. The field is public, so
        /// outside code can also read or replace entries.
        /// </summary>
        public Dictionary<byte, ProfileUsbFeatureReport> ProfileUsbFeatureReports;

        #endregion

        #region 屬性成員區

        /// <summary>
        /// 設定檔編號: 最小值。
        /// </summary>
        public byte ProfileMin => 1;

        /// <summary>
        /// 設定檔編號: 最大值。
        /// </summary>
        public byte ProfileMax => 9;

        /// <summary>
        /// 設定檔編號: 預設值。
        /// </summary>
        public byte DefaultProfile => 254;

        /// <summary>
        /// Starts at 255, which is outside 1 to 9. Until ProfileIndex has been read or set
        /// successfully, every method that range-checks _profileIndex returns false, and
        /// ReadProfile() reads number 255.
        /// </summary>
        private byte _profileIndex = ProfileOfRAM;
        /// <summary>
        /// Reading this property asks the device for the active profile on every get instead of
        /// trusting the stored field.
        /// </summary>
        public byte ProfileIndex
        {
            get
            {
                // When the device is not ready, or the query or its Success check fails, the last
                // known _profileIndex is returned unchanged. A caller therefore cannot tell a
                // failed query from an unchanged profile.
                if (_hidDevice.IsInitialized)
                {
                    // A Read request carrying ProfileCurrent (0) asks which profile is active. It
                    // uses a smaller timeout argument (5) than the 100 used for writes.
                    var report = new ProfileNumberFeatureReport(GeneralUsbSubCommand.Read, ProfileCurrent);

                    if (_hidDevice.SetAndGetFeature(ref report, 5))
                    {
                        if (report.Command.ResponseCommand == ResponseCommand.Success)
                        {
                            // The field takes whatever number the device reports; no 1-to-9 check
                            // is applied here.
                            _profileIndex = report.ProfileNumber;

                            // The report is loaded only when nothing is cached for that number
                            // yet. Returning to a profile already seen costs no extra read, but an
                            // existing entry is not refreshed here either.
                            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
                            {
                                ReadProfile();
                            }
                        }
                    }
                }

                return _profileIndex;
            }

            set
            {
                // The setter gives no feedback. A device that is not ready, or a value outside 1
                // to 9 such as 0 or 254, is ignored silently, so the only way to see the outcome
                // is to read ProfileIndex back.
                if (!_hidDevice.IsInitialized)
                { return; }

                if (value < ProfileMin || value > ProfileMax)
                { return; }

                // Write request carrying the new number. The field and the cache change only after
                // the device confirms Success, so a rejected switch leaves _profileIndex at its
                // old value.
                var report = new ProfileNumberFeatureReport(GeneralUsbSubCommand.Write, value);

                if (_hidDevice.SetAndGetFeature(ref report, 100))
                {
                    if (report.Command.ResponseCommand == ResponseCommand.Success)
                    {
                        _profileIndex = value;

                        // Same on-demand load as the getter: the newly active profile's report is
                        // fetched once, so the effect and key methods that follow find it cached.
                        if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
                        {
                            ReadProfile();
                        }
                    }
                }
            }
        }

        #endregion

        #region 建構子方法區

        /// <summary>
        /// 建構 設定檔 物件。
        /// </summary>
        /// <param name="hidDevice">USB HID 裝置。</param>
        public Profile(IHidDevice hidDevice)
        {
            // Keeps the device for all later calls. The constructor itself does not check
            // IsInitialized.
            _hidDevice = hidDevice;
            // Created before the read below because ReadProfile stores into it. If the device is
            // not ready yet, that read of 254 fails silently, and the methods that need the
            // reference copy read it later on demand.
            ProfileUsbFeatureReports = new Dictionary<byte, ProfileUsbFeatureReport>();

            /*
             * 設定檔編號 0xFE(254) recall 到現有 profile，現有 profile 都存有對應的 LED 設定。
             */
            ReadProfile(DefaultProfile);
        }

        #endregion

        #region 屬性方法區

        /// <summary>
        /// 設定設定檔編號，共 9 組，編號從 1 ~ 9。
        /// <para>讀 RAM 內暫存的設定，編號 0。</para>
        /// <para>將 RAM 的設定存入 FLASH，SAVE [1 ~ 9]，目的存入哪組設定檔。</para>
        /// </summary>
        /// <param name="number">切換的設定檔編號。</param>
        public bool SetProfileNumber(byte number)
        {
            // Sends the same write as the ProfileIndex setter but reports the outcome. It does not
            // update _profileIndex or the cache, so later calls that use the field still target
            // the old profile until ProfileIndex is read again.
            if (!_hidDevice.IsInitialized)
            { return false; }

            if (number < ProfileMin || number > ProfileMax)
            { return false; }

            var report = new ProfileNumberFeatureReport(GeneralUsbSubCommand.Write, number);

            // Writes get a timeout argument of 100. False here means the exchange itself failed.
            var result = _hidDevice.SetAndGetFeature(ref report, 100);
            if (result)
            {
                // Success therefore needs both a working exchange and a Success response code from
                // the device.
                result = report.Command.ResponseCommand == ResponseCommand.Success;
            }

            return result;
        }

        /// <summary>
        /// 取得切換的設定檔編號。
        /// </summary>
        /// <param name="number">Out 傳回現在目前設定檔編號。</param>
        public bool GetProfileNumber(ref byte number)
        {
            // On any failure, number keeps the value the caller passed in.
            if (!_hidDevice.IsInitialized)
            { return false; }

            var report = new ProfileNumberFeatureReport(GeneralUsbSubCommand.Read, ProfileCurrent);

            // The method returns the exchange result only. If the device answers with something
            // other than Success, it still returns true, and number keeps its incoming value.
            var result = _hidDevice.SetAndGetFeature(ref report, 5);
            if (result)
            {
                if (report.Command.ResponseCommand == ResponseCommand.Success)
                {
                    // Only the Success path copies the reported number. Unlike the ProfileIndex
                    // getter, this leaves _profileIndex and the cache untouched.
                    number = report.ProfileNumber;
                }
            }

            return result;
        }

        /// <summary>
        /// 重新載入現在設定檔 FLASH 的 Profile(RAM)。
        /// </summary>
        public bool ReloadCurrentProfile()
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            // The reload request carries no profile number. ProfileUsbFeatureReports is not
            // refreshed here, so a caller that needs the reloaded values must call ReadProfile
            // afterwards.
            var report = new ReloadCurrentProfileFeatureReport();

            var result = _hidDevice.SetAndGetFeature(ref report, 100);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;
            }

            return result;
        }

        /// <summary>
        /// 將指定的 FLASH 資料還原至初始值，初始值請參閱原廠設定。
        /// </summary>
        /// <param name="number">設定檔編號。</param>
        public bool ResetProfile(byte number)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            // Accepts 1 to 9 or 255 (ProfileOfRAM, the same value as ProfileAll). For example, 0
            // or 254 return false without contacting the device.
            if (!(ProfileMin <= number && number <= ProfileMax))
            {
                if (number != ProfileOfRAM)
                { return false; }
            }

            var report = new ResetProfileFeatureReport(number);

            var result = false;

            // Resetting with 255 gets a timeout argument of 1000, ten times the 100 used for a
            // single profile.
            if (number == ProfileOfRAM)
            {
                result = _hidDevice.SetAndGetFeature(ref report, 1000);
            }
            else
            {
                result = _hidDevice.SetAndGetFeature(ref report, 100);
            }
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;

                if (result)
                {
                    // After a successful reset the cache is refreshed. For 255, each of profiles 1
                    // to 9 is read again; otherwise only the reset number is. Failures of these
                    // reads do not change the returned result.
                    if (number == ProfileOfRAM)
                    {
                        // The byte counter runs from 1 through 9 and stops at 10, so it stays far
                        // from the byte overflow at 255.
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

            return result;
        }

        /// <summary>
        /// 儲存現有的設定檔至 FLASH 裡面，共 9 組設定檔，編號從 1 ~ 9。
        /// </summary>
        public bool SaveProfile()
        {
            // Passes ProfileCurrent (0), which the overload below accepts alongside 1 to 9.
            return SaveProfile(ProfileCurrent);
        }

        /// <summary>
        /// 儲存現有的設定檔至 FLASH 裡面，共 9 組設定檔，編號從 1 ~ 9。
        /// </summary>
        /// <param name="number">設定檔編號。</param>
        public bool SaveProfile(byte number)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            // Valid numbers are 1 to 9 plus 0. Other values, including 254 and 255, return false
            // before any exchange.
            if (!(ProfileMin <= number && number <= ProfileMax))
            {
                if (number != ProfileCurrent)
                { return false; }
            }

            // Saving only asks the device to store the data. The cache is not touched, and the
            // result is true only on a Success reply.
            var report = new SaveProfileFeatureReport(number);

            var result = _hidDevice.SetAndGetFeature(ref report, 100);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;
            }

            return result;
        }

        /// <summary>
        /// 讀取設定檔，指定設定檔編號。
        /// </summary>
        /// <param name="indexOfProfile">設定檔編號。</param>
        public bool ReadProfile(byte indexOfProfile)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            // Accepts 1 to 9, 254 (DefaultProfile) and 255 (ProfileOfRAM). Any other number,
            // including 0, returns false without an exchange.
            if (!(ProfileMin <= indexOfProfile && indexOfProfile <= ProfileMax))
            {
                if (indexOfProfile != DefaultProfile && indexOfProfile != ProfileOfRAM)
                { return false; }
            }

            var report = new ProfileUsbFeatureReport(ProfileFunction.Read, indexOfProfile);

            // Reads use a timeout argument of 20. After the call, report holds the device's reply,
            // which the Success check below inspects.
            var result = _hidDevice.SetAndGetFeature(ref report, 20);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;
                if (result)
                {
                    // Only a Success reply is cached, and it overwrites any earlier entry for that
                    // number. A failed read leaves a previous entry in place.
                    ProfileUsbFeatureReports[indexOfProfile] = report;
                }
            }

            return result;
        }

        /// <summary>
        /// 讀取設定檔，指定設定檔編號。
        /// </summary>
        public bool ReadProfile()
        {
            // Uses the field, not the property, so no query for the active number is made. While
            // the field is still 255, this reads entry 255.
            return ReadProfile(_profileIndex);
        }

        /// <summary>
        /// 寫入設定檔，指定設定檔編號。
        /// </summary>
        /// <param name="index">設定檔編號，只能介於 1 ~ 9 之間。</param>
        public bool WriteProfile(byte index)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            // Only 1 to 9 can be written. 254 and 255 can be read into the cache but are rejected
            // here.
            if (!(ProfileMin <= index && index <= ProfileMax))
            { return false; }

            // If the entry is not cached, it is fetched first. A failed fetch returns false before
            // anything is sent.
            if (!ProfileUsbFeatureReports.ContainsKey(index))
            {
                if (!ReadProfile(index))
                { return false; }
            }

            var report = ProfileUsbFeatureReports[index];

            // Cached entries come from ReadProfile with the Read function, so the command must be
            // switched to Write before the report is sent back.
            report.Command.Command = ProfileFunction.Write;
            // The checksum is computed after all field changes and right before the send. Every
            // write path here follows this order.
            report.CalculateCheckSum();

            // After the exchange, report holds the device's answer, and ResponseCommand is checked
            // against Success.
            var result = _hidDevice.SetAndGetFeature(ref report, 100);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }

        /// <summary>
        /// 寫入設定檔，指定設定檔編號。
        /// </summary>
        public bool WriteProfile()
        {
            return WriteProfile(_profileIndex);
        }

        /// <summary>
        /// Sends a report the caller supplies, changing only its command to Write and recomputing
        /// its checksum. It checks neither IsInitialized nor any profile number and does not put
        /// the report into ProfileUsbFeatureReports.
        /// </summary>
        public bool WriteProfile(ProfileUsbFeatureReport report)
        {
            report.Command.Command = ProfileFunction.Write;
            report.CalculateCheckSum();

            var result = _hidDevice.SetAndGetFeature(ref report, 100);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }

        /// <summary>
        /// 取得設定檔，指定設定檔編號。
        /// </summary>
        public bool GetProfile(byte index, ref ProfileUsbFeatureReport report)
        {
            // Always attempts a fresh read and ignores its result. If that read fails but an
            // earlier entry is cached, the older entry is returned with true. False means nothing
            // is cached for index.
            ReadProfile(index);
            if(ProfileUsbFeatureReports.ContainsKey(index))
            {
                report = ProfileUsbFeatureReports[index];
                return true;
            }
            return false;
        }

        /// <summary>
        /// 設定亮度的效果為 bfLedMainLightingEffectMode，及背光等級 Backlight Level。
        /// BacklightLevel Zone 1 : bfLed56Level
        /// BacklightLevel Zone 2 : bfLed01_16Level
        /// </summary>
        public bool SetLedDefault()
        {
            // Targets the profile held in _profileIndex without querying the device.
            return SetLedDefault(_profileIndex);
        }

        /// <summary>
        /// 設定亮度的效果為 bfLedMainLightingEffectMode，及背光等級 Backlight Level。
        /// BacklightLevel Zone 1 : bfLed56Level
        /// BacklightLevel Zone 2 : bfLed01_16Level
        /// </summary>
        public bool SetLedDefault(byte profileIndex)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            // Only 1 to 9 can be restored, because the result is written back through
            // WriteProfile(byte), which accepts only that range.
            if (!(ProfileMin <= profileIndex && profileIndex <= ProfileMax))
            { return false; }

            // Both the target and the 254 reference must be cached. Each is read on demand, and a
            // failed read returns false before any field changes.
            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex))
                { return false; }
            }

            if (!ProfileUsbFeatureReports.ContainsKey(DefaultProfile))
            {
                if (!ReadProfile(DefaultProfile))
                { return false; }
            }

            var report = ProfileUsbFeatureReports[profileIndex];

            var reportDefault = ProfileUsbFeatureReports[DefaultProfile];

            // Copies the mode pair and every effect block from 254 into the target, so all effect
            // settings return to the reference values, not just the active one. Key definitions
            // are left as they are.
            report.LedMainLightingEffectMode = reportDefault.LedMainLightingEffectMode;
            report.LedSubLightingEffectMode = reportDefault.LedSubLightingEffectMode;
            report.StaticOn = reportDefault.StaticOn;
            report.Breathing = reportDefault.Breathing;
            report.Pulse = reportDefault.Pulse;
            report.SpiralRainbow = reportDefault.SpiralRainbow;
            report.RainbowWave = reportDefault.RainbowWave;
            report.Trigger = reportDefault.Trigger;
            report.StarShining = reportDefault.StarShining;
            // WriteProfile sends the entry cached under profileIndex, with the Write command and a
            // fresh checksum.
            return WriteProfile(profileIndex);
        }

        /// <summary>
        /// 取得設定亮度的效果及背光等級。
        /// </summary>
        /// <param name="ledMainLightingEffectMode">亮度的效果，Out get。</param>
        /// <param name="ledSubLightingEffectMode">亮度的方向模式，Out get。</param>
        public bool GetLedLightingEffect(
            ref LedMainLightingEffectMode ledMainLightingEffectMode,
            ref LedSubLightingEffectMode ledSubLightingEffectMode)
        {
            // Reads from the profile held in _profileIndex, so it returns false until that field
            // holds 1 to 9.
            return GetLedLightingEffect(_profileIndex, ref ledMainLightingEffectMode, ref ledSubLightingEffectMode);
        }

        /// <summary>
        /// 取得設定亮度的效果及背光等級。
        /// </summary>
        /// <param name="profileIndex">設定檔編號。</param>
        /// <param name="ledMainLightingEffectMode">亮度的效果，Out get。</param>
        /// <param name="ledSubLightingEffectMode">亮度的方向模式，Out get。</param>
        public bool GetLedLightingEffect(byte profileIndex,
            ref LedMainLightingEffectMode ledMainLightingEffectMode,
            ref LedSubLightingEffectMode ledSubLightingEffectMode)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            // Besides 1 to 9, this also accepts 254, which lets callers read the reference modes.
            // 255 is rejected.
            if (!(ProfileMin <= profileIndex && profileIndex <= ProfileMax))
            {
                if (profileIndex != DefaultProfile)
                { return false; }
            }

            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex))
                { return false; }
            }

            var report = ProfileUsbFeatureReports[profileIndex];

            // Both outputs are set only on the true path; on false they keep their incoming
            // values.
            ledMainLightingEffectMode = report.LedMainLightingEffectMode;
            ledSubLightingEffectMode = report.LedSubLightingEffectMode;

            return true;
        }

        /// <summary>
        /// 設定 LED 亮度的效果及背光等級。
        /// </summary>
        /// <param name="profileIndex">設定檔編號。</param>
        /// <param name="ledMainLightingEffectMode">亮度的效果。</param>
        /// <param name="ledSubLightingEffectMode">亮度的方向模式。</param>
        public bool SetLedLightingEffect(byte profileIndex, LedMainLightingEffectMode ledMainLightingEffectMode, LedSubLightingEffectMode ledSubLightingEffectMode)
        {
            // Updates only the two mode fields on the cached report and returns true. Nothing is
            // sent to the device by this call, and no effect block is rebuilt.
            if (!_hidDevice.IsInitialized)
            { return false; }

            if (!(ProfileMin <= profileIndex && profileIndex <= ProfileMax))
            { return false; }

            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex))
                { return false; }
            }

            var report = ProfileUsbFeatureReports[profileIndex];

            report.LedMainLightingEffectMode = ledMainLightingEffectMode;
            report.LedSubLightingEffectMode = ledSubLightingEffectMode;

            return true;
        }

        /// <summary>
        /// 關閉 Static 靜態模式。
        /// </summary>
        public bool StaticOff()
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            // Every effect method works on the profile in _profileIndex and requires it to be 1 to
            // 9. It does not refresh the field from the device first.
            if (!(ProfileMin <= _profileIndex && _profileIndex <= ProfileMax))
            { return false; }

            // A missing entry is read on demand; if that read fails, nothing is sent.
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                { return false; }
            }

            var report = ProfileUsbFeatureReports[_profileIndex];

            report.Command.Command = ProfileFunction.Write;
            // Turns lighting off by setting the main mode to Off and the sub mode to None. The
            // stored StaticOn and other effect blocks keep their values.
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.Off;
            report.LedSubLightingEffectMode = LedSubLightingEffectMode.None;

            // The checksum comes after every field change, just before the send.
            report.CalculateCheckSum();

            var result = _hidDevice.SetAndGetFeature(ref report, 100);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }

        /// <summary>
        /// 開啟 Static 靜態模式。
        /// </summary>
        /// <param name="zoneSelect">LED 顯示區域。</param>
        /// <param name="startMode">LED 開燈的模式。</param>
        /// <param name="stopMode">LED 關燈的模式。</param>
        /// <param name="color">靜態顯示的色碼資料。</param>
        public bool StaticOn(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, ARGB color)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            if (!(ProfileMin <= _profileIndex && _profileIndex <= ProfileMax))
            { return false; }

            // Same on-demand cache load as every effect method.
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                { return false; }
            }

            var report = ProfileUsbFeatureReports[_profileIndex];

            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.StaticOn;
            report.LedSubLightingEffectMode = LedSubLightingEffectMode.None;
            // A new static block is built from the arguments. It replaces only the static
            // settings; the other effect blocks are left as they are.
            report.StaticOn = new ProfileStaticOn(zoneSelect, startMode, stopMode, color);

            report.CalculateCheckSum();

            // Result is true only when the exchange succeeds and the device answers Success.
            var result = _hidDevice.SetAndGetFeature(ref report, 100);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }

        /// <summary>
        /// 開啟 Breathing 閃爍模式。
        /// </summary>
        /// <param name="zoneSelect">LED 顯示區域。</param>
        /// <param name="startMode">LED 開燈的模式。</param>
        /// <param name="stopMode">LED 關燈的模式。</param>
        /// <param name="randomMode">LED 隨機模式。</param>
        /// <param name="cycleTime">LED 的顯示時間。</param>
        /// <param name="groupColor">短 Group 的設定。</param>
        public bool Breathing(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, bool randomMode, UInt16 cycleTime, HoldPercentageARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            if (!(ProfileMin <= _profileIndex && _profileIndex <= ProfileMax))
            { return false; }

            // The profile is loaded before the array check below, so a wrong-length array can
            // still cause a device read before false is returned.
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                { return false; }
            }

            // Exactly 2 colour entries are required. A null array throws on Length instead of
            // returning false.
            if (groupColor.Length != 2)
            { return false; }

            var report = ProfileUsbFeatureReports[_profileIndex];

            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.Breathing;
            report.LedSubLightingEffectMode = LedSubLightingEffectMode.None;

            // Breathing has no direction, so the sub mode above is always None, and the block gets
            // the caller's cycle time and both entries.
            report.Breathing = new ProfileBreathing(zoneSelect, startMode, stopMode, randomMode, cycleTime, groupColor);

            report.CalculateCheckSum();

            var result = _hidDevice.SetAndGetFeature(ref report, 100);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }

        /// <summary>
        /// 開啟 Pulse 波紋模式。
        /// </summary>
        /// <param name="zoneSelect">LED 顯示區域。</param>
        /// <param name="startMode">LED 開燈的模式。</param>
        /// <param name="stopMode">LED 關燈的模式。</param>
        /// <param name="randomMode">LED 隨機模式。</param>
        /// <param name="cycleTime">LED 的顯示時間。</param>
        /// <param name="groupColor">短 Group 的設定。</param>
        public bool Pulse(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, bool randomMode, UInt16 cycleTime, ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            if (!(ProfileMin <= _profileIndex && _profileIndex <= ProfileMax))
            { return false; }

            // Loaded on demand, as in the other effect methods.
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                { return false; }
            }

            // Pulse needs exactly 8 colours. Any other count returns false without changing the
            // report.
            if (groupColor.Length != 8)
            { return false; }

            var report = ProfileUsbFeatureReports[_profileIndex];

            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.Pulse;
            report.LedSubLightingEffectMode = LedSubLightingEffectMode.None;

            // Diffusion, LightTime, KeepLightTime and baseColor are fixed on every call. Callers
            // supply only zone, start and stop modes, the random flag, cycle time and the eight
            // colours.
            const byte Diffusion = 7;
            const byte LightTime = 10;
            const byte KeepLightTime = 10;
            ARGB baseColor = new ARGB(255, 0, 0, 0);
            // The new pulse block replaces only the previous pulse settings.
            report.Pulse = new ProfilePulse(zoneSelect, startMode, stopMode, randomMode, cycleTime, Diffusion, LightTime, KeepLightTime, baseColor, groupColor);

            report.CalculateCheckSum();

            var result = _hidDevice.SetAndGetFeature(ref report, 100);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }

        /// <summary>
        /// 開啟 SpiralRainbow 螺旋彩色模式。
        /// </summary>
        /// <param name="zoneSelect">LED 顯示區域。</param>
        /// <param name="startMode">LED 開燈的模式。</param>
        /// <param name="stopMode">LED 關燈的模式。</param>
        /// <param name="direction">左右螺旋模式。</param>
        /// <param name="cycleTime">LED 的顯示時間。</param>
        /// <param name="groupColor">短 Group 的設定。</param>
        public bool SpiralRainbow(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, LedSubLightingEffectMode direction, UInt16 cycleTime, ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            if (!(ProfileMin <= _profileIndex && _profileIndex <= ProfileMax))
            { return false; }

            // Same on-demand cache load as the other effect methods.
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                { return false; }
            }

            // Exactly 8 colours are required.
            if (groupColor.Length != 8)
            { return false; }

            var report = ProfileUsbFeatureReports[_profileIndex];

            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.SpiralRainbow;
            // direction is written both as the report's sub mode and inside the spiral block, so
            // the two fields carry the same value.
            report.LedSubLightingEffectMode = direction;

            // LuminescentTime is fixed at 7, the same constant RainbowWave and Trigger pass.
            const byte LuminescentTime = 7;
            report.SpiralRainbow = new ProfileSpiralRainbow(zoneSelect, startMode, stopMode, direction, cycleTime, LuminescentTime, groupColor);

            report.CalculateCheckSum();

            var result = _hidDevice.SetAndGetFeature(ref report, 100);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }

        /// <summary>
        /// 開啟 RainbowWave 彩虹波浪模式。
        /// </summary>
        /// <param name="zoneSelect">LED 顯示區域。</param>
        /// <param name="startMode">LED 開燈的模式。</param>
        /// <param name="stopMode">LED 關燈的模式。</param>
        /// <param name="randomMode">LED 隨機模式。</param>
        /// <param name="direction">彩虹波浪的方向模式。</param>
        /// <param name="cycleTime">LED 的顯示時間。</param>
        /// <param name="groupColor">短 Group 的設定。</param>
        public bool RainbowWave(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, bool randomMode, LedSubLightingEffectMode direction, UInt16 cycleTime, ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            if (!(ProfileMin <= _profileIndex && _profileIndex <= ProfileMax))
            { return false; }

            // Same on-demand cache load as the other effect methods.
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                { return false; }
            }

            // Exactly 8 colours are required, as for Pulse, SpiralRainbow and Trigger.
            if (groupColor.Length != 8)
            { return false; }

            var report = ProfileUsbFeatureReports[_profileIndex];

            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.RainbowWave;
            // As with SpiralRainbow, the direction goes into both the sub mode field and the
            // effect block.
            report.LedSubLightingEffectMode = direction;

            const byte LuminescentTime = 7;
            report.RainbowWave = new ProfileRainbowWave(zoneSelect, startMode, stopMode, randomMode, direction, cycleTime, LuminescentTime, groupColor);

            report.CalculateCheckSum();

            var result = _hidDevice.SetAndGetFeature(ref report, 100);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }

        /// <summary>
        /// 開啟 StarShining 星空模式。
        /// </summary>
        /// <param name="zoneSelect">LED 顯示區域。</param>
        /// <param name="startMode">LED 開燈的模式。</param>
        /// <param name="stopMode">LED 關燈的模式。</param>
        /// <param name="cycleTime">LED 的顯示時間。</param>
        /// <param name="brightness">星星亮度比例。</param>
        public bool StarShining(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, UInt16 cycleTime, byte brightness)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            if (!(ProfileMin <= _profileIndex && _profileIndex <= ProfileMax))
            { return false; }

            // StarShining takes no colour array, so there is no length check. Brightness and cycle
            // time are passed on without range checks.
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                { return false; }
            }

            var report = ProfileUsbFeatureReports[_profileIndex];

            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.StarShining;
            report.LedSubLightingEffectMode = LedSubLightingEffectMode.None;

            // Only the star-shining block is replaced; the sub mode is None.
            report.StarShining = new ProfileStarShining(zoneSelect, startMode, stopMode, cycleTime, brightness);

            report.CalculateCheckSum();

            var result = _hidDevice.SetAndGetFeature(ref report, 100);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }

        /// <summary>
        /// 開啟 Trigger 觸發模式。
        /// </summary>
        /// <param name="zoneSelect">LED 顯示區域。</param>
        /// <param name="startMode">LED 開燈的模式。</param>
        /// <param name="stopMode">LED 關燈的模式。</param>
        /// <param name="randomMode">LED 隨機模式。</param>
        /// <param name="triggerSubMode">顯示的模式。</param>
        /// <param name="colorShiftTime">色彩轉換的時間。</param>
        /// <param name="groupColor">短 Group 的設定。</param>
        public bool Trigger(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, bool randomMode, TriggerSubMode triggerSubMode, UInt16 colorShiftTime, ARGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            if (!(ProfileMin <= _profileIndex && _profileIndex <= ProfileMax))
            { return false; }

            // Same on-demand cache load as the other effect methods.
            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                { return false; }
            }

            // Exactly 8 colours are required.
            if (groupColor.Length != 8)
            { return false; }

            var report = ProfileUsbFeatureReports[_profileIndex];

            report.Command.Command = ProfileFunction.Write;
            report.LedMainLightingEffectMode = LedMainLightingEffectMode.Trigger;
            // The sub mode field receives triggerSubMode's underlying number unchanged through the
            // enum cast.
            report.LedSubLightingEffectMode = (LedSubLightingEffectMode)triggerSubMode;

            const byte LuminescentTime = 7;
            // The block also gets triggerSubMode itself, colorShiftTime, and the fixed
            // LuminescentTime of 7.
            report.Trigger = new ProfileTrigger(zoneSelect, startMode, stopMode, randomMode, triggerSubMode, colorShiftTime, LuminescentTime, groupColor);

            report.CalculateCheckSum();

            var result = _hidDevice.SetAndGetFeature(ref report, 100);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }

        #endregion

        #region 鍵盤功能設定區

        /// <summary>
        /// 設定組合鍵功能的預設值，將 Key Define 設定的值存到 FLASH（預設值）。
        /// </summary>
        public bool SetKeyFunctionDefault()
        {
            // Restores key definitions for the profile held in _profileIndex.
            return SetKeyFunctionDefault(_profileIndex);
        }

        /// <summary>
        /// 設定組合鍵功能的預設值，將 Key Define 設定的值存到 FLASH（預設值）。
        /// </summary>
        /// <param name="profileIndex">設定檔編號。</param>
        public bool SetKeyFunctionDefault(byte profileIndex)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            // Only 1 to 9, matching the range WriteProfile(byte) accepts.
            if (!(ProfileMin <= profileIndex && profileIndex <= ProfileMax))
            { return false; }

            if (!ProfileUsbFeatureReports.ContainsKey(profileIndex))
            {
                if (!ReadProfile(profileIndex))
                { return false; }
            }

            // The 254 reference must also be cached; it is read on demand, and a failure returns
            // false before any change.
            if (!ProfileUsbFeatureReports.ContainsKey(DefaultProfile))
            {
                if (!ReadProfile(DefaultProfile))
                { return false; }
            }

            var report = ProfileUsbFeatureReports[profileIndex];

            var reportDefault = ProfileUsbFeatureReports[DefaultProfile];

            // Clone gives the target its own arrays, so later key edits on this profile do not
            // alter the arrays held by the 254 reference entry.
            report.Primary = (E.KeyDefine[])reportDefault.Primary.Clone();
            report.Secondary = (E.KeyDefine[])reportDefault.Secondary.Clone();

            // Lighting settings are untouched; only the Primary and Secondary definitions are
            // reset before the send.
            return WriteProfile(profileIndex);
        }

        /// <summary>
        /// 取得預設的 Key Define 資訊。
        /// </summary>
        /// <param name="primarySecondary">主要、輔助的群組。</param>
        /// <param name="keyPosition">特定的鍵盤功能鍵。</param>
        /// <param name="keyDefine">Out 單個的 Key Define 資訊。</param>
        public bool ReadDefaultKeyFunction(GeneralUsbSubCommand primarySecondary, E.LedKeyPosition keyPosition, ref E.KeyDefine keyDefine)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            // Reads from the cached 254 reference, loading it if needed. No profile number or
            // _profileIndex is involved.
            if (!ProfileUsbFeatureReports.ContainsKey(DefaultProfile))
            {
                if (!ReadProfile(DefaultProfile))
                { return false; }
            }

            var report = ProfileUsbFeatureReports[DefaultProfile];
            // The key position's numeric value, cast to byte, is used as the index into both
            // arrays.
            var index = (byte)keyPosition;

            // None selects Primary and AP selects Secondary. Any other GeneralUsbSubCommand throws
            // ArgumentException instead of returning false, and an index past the array throws
            // IndexOutOfRangeException.
            switch (primarySecondary)
            {
                case GeneralUsbSubCommand.None:
                    if (index < report.Primary.Length)
                    {
                        keyDefine = report.Primary[index];
                    }
                    else
                    {
                        throw new IndexOutOfRangeException();
                    }
                    break;
                case GeneralUsbSubCommand.AP:
                    if (index < report.Secondary.Length)
                    {
                        keyDefine = report.Secondary[index];
                    }
                    else
                    {
                        throw new IndexOutOfRangeException();
                    }
                    break;
                default:
                    throw new ArgumentException();
            }

            return true;
        }

        /// <summary>
        /// 取得 Key Define 資訊。
        /// </summary>
        /// <param name="primarySecondary">主要、輔助的群組。</param>
        /// <param name="keyPosition">特定的鍵盤功能鍵。</param>
        /// <param name="keyDefine">Out 單個的 Key Define 資訊。</param>
        public bool ReadKeyFunction(GeneralUsbSubCommand primarySecondary, E.LedKeyPosition keyPosition, ref E.KeyDefine keyDefine)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            // Same selection rules as ReadDefaultKeyFunction, but applied to the active profile in
            // _profileIndex, which must be 1 to 9.
            if (!(ProfileMin <= _profileIndex && _profileIndex <= ProfileMax))
            { return false; }

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                { return false; }
            }

            // Uses the cached copy. Changes made on the device by other means are not seen until
            // ReadProfile runs again.
            var report = ProfileUsbFeatureReports[_profileIndex];
            var index = (byte)keyPosition;

            switch (primarySecondary)
            {
                case GeneralUsbSubCommand.None:
                    if (index < report.Primary.Length)
                    {
                        keyDefine = report.Primary[index];
                    }
                    else
                    {
                        throw new IndexOutOfRangeException();
                    }
                    break;
                case GeneralUsbSubCommand.AP:
                    if (index < report.Secondary.Length)
                    {
                        keyDefine = report.Secondary[index];
                    }
                    else
                    {
                        throw new IndexOutOfRangeException();
                    }
                    break;
                default:
                    throw new ArgumentException();
            }

            return true;
        }

        /// <summary>
        /// 寫入、儲存 Key Define 資訊，準備更改功能鍵。
        /// </summary>
        /// <param name="primarySecondary">主要、輔助的群組</param>
        /// <param name="keyPosition">特定的鍵盤功能鍵。</param>
        /// <param name="keyDefine">單個的 Key Define 資訊。</param>
        /// <param name="indexOfProfile">設定檔編號。</param>
        /// <param name="saveToHardware">儲存 Key Define 資訊至硬體。</param>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, E.LedKeyPosition keyPosition, E.KeyDefine keyDefine, byte indexOfProfile, bool saveToHardware = true)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            // Any profile from 1 to 9 can be edited, not only the active one.
            if (!(ProfileMin <= indexOfProfile && indexOfProfile <= ProfileMax))
            { return false; }

            // A missing entry is read first; if that read fails, the key array is never touched.
            if (!ProfileUsbFeatureReports.ContainsKey(indexOfProfile))
            {
                if (!ReadProfile(indexOfProfile))
                { return false; }
            }

            var report = ProfileUsbFeatureReports[indexOfProfile];

            // The Write command is set before the array change. Both are only sent if
            // saveToHardware is true.
            report.Command.Command = ProfileFunction.Write;
            var index = (byte)keyPosition;

            // Same None-to-Primary and AP-to-Secondary mapping as the readers. An invalid group or
            // index throws rather than returning false.
            switch (primarySecondary)
            {
                case GeneralUsbSubCommand.None:
                    if (index < report.Primary.Length)
                    {
                        report.Primary[index] = keyDefine;
                    }
                    else
                    {
                        throw new IndexOutOfRangeException();
                    }
                    break;
                case GeneralUsbSubCommand.AP:
                    if (index < report.Secondary.Length)
                    {
                        report.Secondary[index] = keyDefine;
                    }
                    else
                    {
                        throw new IndexOutOfRangeException();
                    }
                    break;
                default:
                    throw new ArgumentException();
            }

            // With saveToHardware false, only the cached key array changes, with no checksum and
            // no send, and true is returned. A later WriteProfile for that number sends the
            // accumulated edits.
            if (!saveToHardware)
            { return true; }

            report.CalculateCheckSum();

            var result = _hidDevice.SetAndGetFeature(ref report, 100);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }

        /// <summary>
        /// 寫入、儲存 Key Define 資訊，準備更改功能鍵。
        /// </summary>
        /// <param name="primarySecondary">主要、輔助的群組。</param>
        /// <param name="keyPosition">特定的鍵盤功能鍵。</param>
        /// <param name="keyDefine">單個的 Key Define 資訊。</param>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, E.LedKeyPosition keyPosition, E.KeyDefine keyDefine)
        {
            // Edits the profile in _profileIndex and always sends the change to the device.
            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine, _profileIndex, true);
        }

        #region 重新映射鍵盤功能

        /// <summary>
        /// 寫入、儲存 Key Define 資訊，準備更改功能鍵為修飾符鍵。
        /// <para>最多可設定三顆按鍵的組合為一個獨立的按鍵。</para>
        /// </summary>
        /// <param name="primarySecondary">主要、輔助的群組。</param>
        /// <param name="keyPosition">特定的鍵盤功能鍵。</param>
        /// <param name="modifier">修飾符。</param>
        /// <param name="keyCode1">按鍵 HID 碼一。</param>
        /// <param name="keyCode2">按鍵 HID 碼二。</param>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, E.LedKeyPosition keyPosition,
            E.Modifier modifier, E.HidKeyCode keyCode1 = E.HidKeyCode.HKC_NoEvent, E.HidKeyCode keyCode2 = E.HidKeyCode.HKC_NoEvent)
        {
            // Unused key codes default to HKC_NoEvent, so a modifier alone or a modifier plus one
            // key fills the remaining slots with that value.
            var keyDefine = new E.KeyDefine(modifier, keyCode1, keyCode2);

            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// 寫入、儲存 Key Define 資訊，準備更改功能鍵為修飾符鍵。
        /// <para>最多可設定三顆按鍵的組合為一個獨立的按鍵。</para>
        /// </summary>
        /// <param name="primarySecondary">主要、輔助的群組。</param>
        /// <param name="keyPosition">特定的鍵盤功能鍵。</param>
        /// <param name="modifier">修飾符。</param>
        /// <param name="indexOfProfile">設定檔編號。</param>
        /// <param name="saveToHardware">儲存 Key Define 資訊至硬體。</param>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, E.LedKeyPosition keyPosition, E.Modifier modifier, byte indexOfProfile, bool saveToHardware = true)
        {
            // Modifier only, with both key codes 0. Unlike the overload above, it can target
            // another profile and defer the send.
            var keyDefine = new E.KeyDefine(modifier, 0, 0);

            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine, indexOfProfile, saveToHardware);
        }

        /// <summary>
        /// 寫入、儲存 Key Define 資訊，準備更改功能鍵為一般按鍵。
        /// </summary>
        /// <param name="primarySecondary">主要、輔助的群組</param>
        /// <param name="keyPosition">特定的鍵盤功能鍵。</param>
        /// <param name="keyCode">按鍵 HID 碼。</param>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, E.LedKeyPosition keyPosition, E.HidKeyCode keyCode)
        {
            // Plain key: modifier 0, the given code in the first key slot, and 0 in the second.
            var keyDefine = new E.KeyDefine(0, keyCode, 0);

            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// 寫入、儲存 Key Define 資訊，準備更改功能鍵。
        /// </summary>
        /// <param name="primarySecondary">主要、輔助的群組。</param>
        /// <param name="keyPosition">特定的鍵盤功能鍵。</param>
        /// <param name="remapKey">Remap 單個的鍵盤功能鍵。</param>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, E.LedKeyPosition keyPosition, E.LedKeyPosition remapKey)
        {
            E.KeyDefine keyDefine = new E.KeyDefine();

            // Copies the definition that remapKey has in the 254 reference into keyPosition of the
            // active profile, within the same group. A failed reference read stops before any
            // write.
            var result = ReadDefaultKeyFunction(primarySecondary, remapKey, ref keyDefine);
            if (result)
            {
                result = WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
            }
            return result;
        }

        /// <summary>
        /// 寫入、儲存 Key Define 資訊，準備更改功能鍵為消費者控制項。
        /// </summary>
        /// <param name="primarySecondary">主要、輔助的群組。</param>
        /// <param name="keyPosition">特定的鍵盤功能鍵。</param>
        /// <param name="consumerCode">消費者控制項 HID 碼。</param>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, E.LedKeyPosition keyPosition, E.HidConsumerCode consumerCode)
        {
            // Consumer-control codes get their own KeyDefine constructor and are then written like
            // any other definition.
            var keyDefine = new E.KeyDefine(consumerCode);

            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// 寫入、儲存 Key Define 資訊，準備更改功能鍵。
        /// </summary>
        /// <param name="primarySecondary">主要、輔助的群組</param>
        /// <param name="keyPosition">特定的鍵盤功能鍵。</param>
        /// <param name="keyFunction">按鍵功能。</param>
        /// <remarks>
        /// 對該 Key Position 設為 KeyFunction.RTILT_UP(0x3D) 時，RGB 版面需插入下面的碼：<para/>
        /// 修改前 (03, 00, 00, 00, B63A, 0000) = RTILT_UP <para/>
        /// 修改後 (03, 00, 00, 00, A97E, 0000) = PRTSC(螢幕列印)
        /// </remarks>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, E.LedKeyPosition keyPosition, E.KeyFunction keyFunction)
        {
            // Built from the function value and saved to the active profile.
            E.KeyDefine keyDefine = new E.KeyDefine(keyFunction);

            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// 寫入、儲存 Key Define 資訊，準備更改功能鍵。
        /// </summary>
        /// <param name="primarySecondary">主要、輔助的群組</param>
        /// <param name="keyPosition">特定的鍵盤功能鍵。</param>
        /// <param name="keyFunction">按鍵功能。</param>
        /// <param name="indexOfProfile">設定檔編號。</param>
        /// <param name="saveToHardware">儲存 Key Define 資訊至硬體。</param>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, E.LedKeyPosition keyPosition, E.KeyFunction keyFunction, byte indexOfProfile, bool saveToHardware = true)
        {
            // Same as the overload above, but with an explicit profile number and an optional
            // deferred send.
            ZensaLix.Hardwares.Z15RGBUK.Defines.KeyDefine keyDefine = new ZensaLix.Hardwares.Z15RGBUK.Defines.KeyDefine(keyFunction);

            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine, indexOfProfile, saveToHardware);
        }

        /// <summary>
        /// 寫入、儲存 Key Define 資訊，準備更改功能鍵為滑鼠滾輪。
        /// </summary>
        /// <param name="primarySecondary">主要、輔助的群組</param>
        /// <param name="keyPosition">特定的鍵盤功能鍵。</param>
        /// <param name="scroll">上下滾輪功能。</param>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, E.LedKeyPosition keyPosition, E.MouseWheelScroll scroll)
        {
            // Wheel scroll definitions follow the same write path as the other definition types.
            var keyDefine = new E.KeyDefine(scroll);

            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// 寫入、儲存 Key Define 資訊，準備更改功能鍵為 Macro。
        /// </summary>
        /// <param name="primarySecondary">主要、輔助的群組</param>
        /// <param name="keyPosition">特定的鍵盤功能鍵。</param>
        /// <param name="runMethod">執行方式。</param>
        /// <param name="repeatTime">重複次數，MIN = 1, MAX = 255。</param>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, E.LedKeyPosition keyPosition, byte macroNumber, byte runMethod, byte repeatTime)
        {
            // repeatTime is stored minus one: 1 becomes 0 and 255 becomes 254, while 0 wraps to
            // 255 through the byte cast.
            var keyDefine = new E.KeyDefine(macroNumber, runMethod, (byte)(repeatTime - 1));

            return WriteKeyFunction(primarySecondary, keyPosition, keyDefine);
        }

        #endregion

        #region 遊戲模式下的 Disable Key

        /// <summary>
        /// 寫入遊戲模式下暫時關閉的按鍵。
        /// </summary>
        public bool WriteGameModeDisableKeys(GameModeDisableKey disableKeys, byte indexOfProfile, byte reportRate)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            // Any profile from 1 to 9 can be changed; a missing entry is read on demand.
            if (!(ProfileMin <= indexOfProfile && indexOfProfile <= ProfileMax))
            { return false; }

            if (!ProfileUsbFeatureReports.ContainsKey(indexOfProfile))
            {
                if (!ReadProfile(indexOfProfile))
                { return false; }
            }

            var report = ProfileUsbFeatureReports[indexOfProfile];

            report.Command.Command = ProfileFunction.Write;
            // The flags are stored inverted, so a set bit in disableKeys becomes a clear bit in
            // the report; for example, 0x05 becomes 0xFA.
            report.DisableKeys = (GameModeDisableKey)(byte)~(byte)disableKeys;

            // 255 means keep the cached report rate. Any other value replaces it without a range
            // check.
            if (reportRate != 255)
            {
                report.ReportRate = reportRate;
            }

            report.CalculateCheckSum();

            var result = _hidDevice.SetAndGetFeature(ref report, 100);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }

        /// <summary>
        /// 寫入遊戲模式下暫時關閉的按鍵。
        /// </summary>
        /// <param name="disableKeys">要關閉的按鍵。</param>
        public bool WriteGameModeDisableKeys(GameModeDisableKey disableKeys)
        {
            // Applies to the profile held in _profileIndex and leaves its report rate unchanged by
            // passing 255.
            return WriteGameModeDisableKeys(disableKeys, _profileIndex, 255);
        }

        #endregion

        #region 鍵盤 Key 是否有設定值

        /// <summary>
        /// 取得一 108 鍵的設定狀況，list 位置與功能鍵位置依對應。
        /// </summary>
        /// <param name="keyAssignedList">非預設值：true；已是預設值：false。</param>
        public bool GetKeyAssignedList(ref List<bool> keyAssignedList)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            // Compares the profile in _profileIndex against the 254 reference; both must be cached
            // or readable.
            if (!(ProfileMin <= _profileIndex && _profileIndex <= ProfileMax))
            { return false; }

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                { return false; }
            }

            if (!ProfileUsbFeatureReports.ContainsKey(DefaultProfile))
            {
                if (!ReadProfile(DefaultProfile))
                { return false; }
            }

            var ledKeysPrimary = ProfileUsbFeatureReports[_profileIndex].Primary;
            var ledKeysSecondary = ProfileUsbFeatureReports[_profileIndex].Secondary;

            var ledKeysPrimaryDefault = ProfileUsbFeatureReports[DefaultProfile].Primary;
            var ledKeysSecondaryDefault = ProfileUsbFeatureReports[DefaultProfile].Secondary;

            // The list is cleared only after every check passes, so on false the caller's list
            // keeps its previous contents.
            keyAssignedList.Clear();

            // One entry is added per element of the current Primary array. The secondary and
            // reference arrays are indexed the same way, so they must be at least that long.
            for (int i = 0; i < ledKeysPrimary.Length; i++)
            {
                bool isAssigned = false;

                // A key counts as assigned when either its primary or its secondary definition
                // differs from the reference at the same index. For example, a key with only its
                // secondary changed yields true.
                if (ledKeysPrimary[i] != ledKeysPrimaryDefault[i]
                    || ledKeysSecondary[i] != ledKeysSecondaryDefault[i])
                {
                    isAssigned = true;
                }

                keyAssignedList.Add(isAssigned);
            }

            return true;
        }

        /// <summary>
        /// 取得一單鍵盤鍵的設定狀況。
        /// </summary>
        /// <param name="ledKey">LED 功能鍵。</param>
        /// <returns>非預設值：true；已是預設值：false。</returns>
        public bool GetKeyAssigned(E.LedKeyPosition ledKey)
        {
            if (!_hidDevice.IsInitialized)
            { return false; }

            // False covers both an unchanged key and every failure: device not ready,
            // _profileIndex outside 1 to 9, a failed read, or an index past the array. False alone
            // does not show which happened.
            if (!(ProfileMin <= _profileIndex && _profileIndex <= ProfileMax))
            { return false; }

            if (!ProfileUsbFeatureReports.ContainsKey(_profileIndex))
            {
                if (!ReadProfile(_profileIndex))
                { return false; }
            }

            if (!ProfileUsbFeatureReports.ContainsKey(DefaultProfile))
            {
                if (!ReadProfile(DefaultProfile))
                { return false; }
            }

            var ledKeysPrimary = ProfileUsbFeatureReports[_profileIndex].Primary;
            var ledKeysSecondary = ProfileUsbFeatureReports[_profileIndex].Secondary;

            var ledKeysPrimaryDefault = ProfileUsbFeatureReports[DefaultProfile].Primary;
            var ledKeysSecondaryDefault = ProfileUsbFeatureReports[DefaultProfile].Secondary;

            bool isAssigned = false;

            int ledKeyIndex = (byte)ledKey;

            // An out-of-range key returns false here, whereas ReadKeyFunction throws
            // IndexOutOfRangeException in the same case.
            if (ledKeyIndex >= ledKeysPrimary.Length)
            {
                return false;
            }

            // Same rule as GetKeyAssignedList: a difference in either the primary or the secondary
            // definition marks the key as assigned.
            if (ledKeysPrimary[ledKeyIndex] != ledKeysPrimaryDefault[ledKeyIndex]
                || ledKeysSecondary[ledKeyIndex] != ledKeysSecondaryDefault[ledKeyIndex])
            {
                isAssigned = true;
            }

            return isAssigned;
        }

        #endregion

        #endregion
    }
}
