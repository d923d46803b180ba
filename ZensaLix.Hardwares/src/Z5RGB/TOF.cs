using System;
using System.Runtime.InteropServices;
using ZensaLix.Hardwares.USBHID.Keyboard.Enums;
using ZensaLix.Hardwares.Z5RGB;
using ZensaLix.Hardwares.Z5RGB.Defines;
using ZensaLix.Hardwares.Z5RGB.USB;

namespace ZensaLix.Hardwares.Z5RGB
{
    /// <summary>
    /// Wraps one HID device and turns each proximity-sensor and lighting setting into a single
    /// feature report. Every public method returns false instead of throwing when the device is not
    /// initialized or the exchange fails.
    /// </summary>
    public class TOF
    {

        /// <summary>
        /// Shared by every call. Nothing here serializes access, so two calls made at once on the
        /// same instance can interleave their reports on the device.
        /// </summary>
        private readonly IHidDevice _hidDevice;

        public TOF(IHidDevice hidDevice)
        {
            // The device is stored without a null check. A null argument only fails later, on the
            // first IsInitialized access.
            _hidDevice = hidDevice;
        }

        #region Set Time Of Flight

        /// <summary>
        /// 啟動感應器: 0x01
        /// 關閉感應功能，MCU 狀態： Off 1.2 mA Idle 2.1 mA
        /// </summary>
        /// <param name="enable">TOF 啟動<see langword="true"/>或關閉<see langword="false"/></param>
        /// <returns>TOF啟動或關閉指令成功或失敗</returns>
        public bool WriteTofEnable(bool enable)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Writes use SubCommand.Normal. Reads use Read or ReadDefault with the same
            // MainCommand, so a setting and its reader pair up through the MainCommand value.
            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.TOF, SubCommand.Normal);
            TOFEnable tofEnable = new TOFEnable();
            // Only 0x01 and 0x00 are ever sent. ReadTofEnable treats any byte other than 0x01 as
            // off.
            tofEnable.Enable = (byte)(enable == true ? 0x01 : 0x00);
            // The payload reaches the report only through CalculateCheckSum. Skipping this call
            // would send the header without the TOFEnable data.
            profileInRamUsbFeatureReport.CalculateCheckSum(tofEnable);
            // A write only reports whether the feature report was sent. No response code is read
            // back, so a value the device rejects can still return true.
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }
        /// <summary>
        /// Read TOF啟動或關閉狀態
        /// </summary>
        /// <param name="enable">TOF 啟動<see langword="true"/>或關閉<see langword="false"/></param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>Read TOF啟動或關閉狀態成功或失敗</returns>
        public bool ReadTofEnable(out bool enable, bool def = false)
        {
            // The out value is set first so it always has a defined value (off) when the method
            // returns false.
            enable = false;

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            // With def true, the device is asked for its default value instead of the current one.
            // The parsing below is the same for both.
            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.TOF, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            // The request goes out and the reply comes back into the same struct through ref, so
            // the fields read afterwards belong to the device's answer.
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                // Transport success is not enough. The device must also answer with
                // ResponseCommand.Success, or the method returns false and the out value keeps its
                // default.
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    TOFEnable tofEnable = profileInRamUsbFeatureReport.Get<TOFEnable>();
                    // Only the exact byte 0x01 counts as enabled.
                    enable = (tofEnable.Enable == 0x01);
                }
            }

            return isSuccessed;
        }


        /// <summary>
        /// 設定感應距離：0 ~ 60公分 (1公分/LSB)
        /// </summary>
        /// <param name="distance">範圍: 0 ~ 60公分</param>
        /// <returns>TOF感應距離設定成功或失敗</returns>
        public bool WriteTofDistanceSetting(ushort distance)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.TOFDistanceSetting, SubCommand.Normal);
            TOFDistanceSetting tofDistanceSettings = new TOFDistanceSetting();
            // The distance is passed through unchecked. The documented range is 0 to 60 cm at 1 cm
            // per unit, so for example 30 means 30 cm, and any other ushort is sent as it is.
            tofDistanceSettings.Distance = distance;
            profileInRamUsbFeatureReport.CalculateCheckSum(tofDistanceSettings);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }
        /// <summary>
        /// Read 設定感應距離：0 ~ 60公分(1公分/LSB)
        /// </summary>
        /// <param name="distance">範圍: 0 ~ 60公分</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>Read TOF感應距離設定成功或失敗</returns>
        public bool ReadTofDistanceSetting(out ushort distance, bool def = false)
        {
            // Zero is what the caller sees whenever the read fails.
            distance = 0;

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.TOFDistanceSetting, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    TOFDistanceSetting tofDistanceSettings = profileInRamUsbFeatureReport.Get<TOFDistanceSetting>();
                    distance = tofDistanceSettings.Distance;
                }
            }

            return isSuccessed;
        }


        /// <summary>
        /// 設定感應100~25600 ms 時間
        /// </summary>
        /// <param name="time">輸入值會自動轉換為(<see cref="time"/> * 1)的範圍: 100ms ~ xxxxms</param>
        /// <returns>TOF感應時間設定成功或失敗</returns>
        public bool WriteTofApproachingTime(ushort time)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.TOFApproachingTime, SubCommand.Normal);
            TOFTime tofTimer = new TOFTime();
            // The time is sent as it is, in milliseconds per unit (500 means 500 ms). No range is
            // enforced here, despite the 100 to 25600 ms noted above.
            tofTimer.Time = time;
            profileInRamUsbFeatureReport.CalculateCheckSum(tofTimer);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }
        /// <summary>
        /// Read 設定感應100~25600 ms 時間
        /// </summary>
        /// <param name="time">輸入值會自動轉換為(<see cref="time"/> * 1)的範圍: 100ms ~ xxxxms</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>Read TOF感應時間設定成功或失敗</returns>
        public bool ReadTofApproachingTime(out ushort time, bool def = false)
        {
            // The time stays 0 if the device is not ready, the transfer fails or the device
            // reports a non-success code.
            time = 0;

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.TOFApproachingTime, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    TOFTime tofTime = profileInRamUsbFeatureReport.Get<TOFTime>();
                    time = tofTime.Time;
                }
            }

            return isSuccessed;
        }


        /// <summary>
        /// 設定離開100~25600 ms 時間
        /// </summary>
        /// <param name="time">輸入值會自動轉換為(<see cref="time"/> * 1)的範圍: 100ms ~ xxxxms</param>
        /// <returns>TOF離開時間設定成功或失敗</returns>
        public bool WriteTofLeavingTime(ushort time)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.TOFLeavingTime, SubCommand.Normal);
            // TOFTime is the same payload type used for the approaching time. Only the MainCommand
            // tells the device which timer to set.
            TOFTime tofTimer = new TOFTime();
            tofTimer.Time = time;
            profileInRamUsbFeatureReport.CalculateCheckSum(tofTimer);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }
        /// <summary>
        /// Read 設定離開100~25600 ms 時間
        /// </summary>
        /// <param name="time">輸入值會自動轉換為(<see cref="time"/> * 1)的範圍: 100ms ~ xxxxms</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>Read TOF離開時間設定成功或失敗</returns>
        public bool ReadTofLeavingTime(out ushort time, bool def = false)
        {
            // The time stays 0 if the device is not ready, the transfer fails or the device
            // reports a non-success code.
            time = 0;

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.TOFLeavingTime, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    TOFTime tofTimer = profileInRamUsbFeatureReport.Get<TOFTime>();
                    time = tofTimer.Time;
                }
            }

            return isSuccessed;
        }


        /// <summary>
        /// 設定TOF亮燈模式及TOF亮燈方向
        /// </summary>
        /// <param name="mainMode">輸入值為<see cref="LedMainLightingEffectMode"/>列舉數值，詳見<see cref="LedMainLightingEffectMode"/>列舉項目內容定義</param>
        /// <param name="subMode">輸入值為<see cref="LedSubLightingEffectMode"/>列舉數值，詳見<see cref="LedSubLightingEffectMode"/>列舉項目內容定義</param>
        /// <returns>TOF亮燈模式及TOF亮燈方向設定成功或失敗</returns>
        public bool WriteTofApproachingLEDLightingEffect(LedMainLightingEffectMode mainMode, LedSubLightingEffectMode subMode = LedSubLightingEffectMode.None)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.TOFLED, SubCommand.Normal);
            // This reuses the LightingEffectMode payload of the keyboard-wide effect. TOFLED as
            // the MainCommand makes it apply to the proximity effect.
            LightingEffectMode lightingEffectMode = new LightingEffectMode() { LedMainMode = mainMode, LedSubMode = subMode };
            profileInRamUsbFeatureReport.CalculateCheckSum(lightingEffectMode);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }
        /// <summary>
        /// Read TOF亮燈模式及TOF亮燈方向
        /// </summary>
        /// <param name="mainMode">輸入值為<see cref="LedMainLightingEffectMode"/>列舉數值，詳見<see cref="LedMainLightingEffectMode"/>列舉項目內容定義</param>
        /// <param name="subMode">輸入值為<see cref="LedSubLightingEffectMode"/>列舉數值，詳見<see cref="LedSubLightingEffectMode"/>列舉項目內容定義</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>Read TOF亮燈模式及TOF亮燈方向設定成功或失敗</returns>
        public bool ReadTofApproachingLEDLightingEffect(out LedMainLightingEffectMode mainMode, out LedSubLightingEffectMode subMode, bool def = false)
        {
            // Off and None are what the caller gets whenever the read fails.
            mainMode = LedMainLightingEffectMode.Off;
            subMode = LedSubLightingEffectMode.None;

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.TOFLED, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    LightingEffectMode lightingEffectMode = profileInRamUsbFeatureReport.Get<LightingEffectMode>();
                    mainMode = lightingEffectMode.LedMainMode;
                    subMode = lightingEffectMode.LedSubMode;
                }
            }

            return isSuccessed;
        }


        /// <summary>
        /// 設定LED歡迎時間
        /// </summary>
        /// <param name="time">輸入值會自動轉換為(<see cref="time"/> * 1)的範圍: 100ms ~ xxxxms</param>
        /// <returns>TOF設定LED歡迎時間設定成功或失敗</returns>
        public bool WriteTofWelcomeTimeOfLedEffect(ushort time)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.TOFWelcomeTimeOfLED, SubCommand.Normal);
            // TOFTime again, sent as it is in milliseconds per unit. TOFWelcomeTimeOfLED selects
            // the welcome timer.
            TOFTime tofTimer = new TOFTime();
            tofTimer.Time = time;
            profileInRamUsbFeatureReport.CalculateCheckSum(tofTimer);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }
        /// <summary>
        /// Read 設定LED歡迎時間
        /// </summary>
        /// <param name="time">輸入值會自動轉換為(<see cref="time"/> * 1)的範圍: 100ms ~ xxxxms</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>Read TOF設定LED歡迎時間設定成功或失敗</returns>
        public bool ReadTofWelcomeTimeOfLedEffect(out ushort time, bool def = false)
        {
            // The time stays 0 if the device is not ready, the transfer fails or the device
            // reports a non-success code.
            time = 0;

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.TOFWelcomeTimeOfLED, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    TOFTime tofTimer = profileInRamUsbFeatureReport.Get<TOFTime>();
                    time = tofTimer.Time;
                }
            }

            return isSuccessed;
        }
        #endregion Set Time Of Flight


        #region Set LED by function keys
        /// <summary>
        /// 燈號跟隨按鍵實現按鍵按下發光燈號切換或設定
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, KeyDefine keyDefine)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.KeyFunction, SubCommand.Normal);
            // Layer, key position and definition travel together in one KeyFunctionReport. The
            // device needs all three to know which key slot to overwrite.
            KeyFunctionReport keyLighting = new KeyFunctionReport() { PrimarySecondary = primarySecondary, KeyPosition = keyPosition, KeyDefine = keyDefine };
            profileInRamUsbFeatureReport.CalculateCheckSum(keyLighting);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }


        /// <summary>
        /// Read 燈號跟隨按鍵實現按鍵按下發光燈號切換或設定
        /// </summary>
        /// <param name="primarySecondary">輸入值為<see cref="GeneralUsbSubCommand"/>列舉數值，詳見<see cref="GeneralUsbSubCommand"/>列舉項目內容定義</param>
        /// <param name="keyPosition">輸入值為<see cref="LedKeyPosition"/>結構內容，詳見<see cref="LedKeyPosition"/>結構內容</param>
        /// <param name="keyDefine">輸入值為<see cref="KeyDefine"/>結構內容，詳見<see cref="KeyDefine"/>結構內容</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>燈號跟隨按鍵實現按鍵按下發光燈號切換或設定成功或失敗</returns>
        public bool ReadKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, out KeyDefine keyDefine, bool def = false)
        {
            // A default KeyDefine is the result when the read fails.
            keyDefine = new KeyDefine();

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.KeyFunction, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            // Unlike the other reads, this one carries a payload. The layer and key position must
            // be checksummed into the request so the device knows which key to report, and
            // KeyDefine is left at its default.
            KeyFunctionReport keyLighting = new KeyFunctionReport() { PrimarySecondary = primarySecondary, KeyPosition = keyPosition };
            profileInRamUsbFeatureReport.CalculateCheckSum(keyLighting);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    // The reply overwrites the request struct, and only its KeyDefine is passed
                    // back.
                    keyLighting = profileInRamUsbFeatureReport.Get<KeyFunctionReport>();
                    keyDefine = keyLighting.KeyDefine;
                }
            }

            return isSuccessed;
        }
        #endregion Set LED by function keys


        #region Set Key Lighting

        /// <summary>
        /// Sets the keyboard-wide main and sub effect mode. This is the same payload type as the
        /// proximity LED effect, sent under a different MainCommand.
        /// </summary>
        public bool WriteLedLightingEffectMode(LedMainLightingEffectMode mainMode, LedSubLightingEffectMode subMode)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The effect-specific parameters are set by the separate Led* commands. This one only
            // picks which effect is active.
            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedLightingEffectMode, SubCommand.Normal);
            LightingEffectMode lightingEffectMode = new LightingEffectMode() { LedMainMode = mainMode, LedSubMode = subMode };
            profileInRamUsbFeatureReport.CalculateCheckSum(lightingEffectMode);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }


        /// <summary>
        /// Off and None are returned when the read fails.
        /// </summary>
        public bool ReadLedLightingEffectMode(out LedMainLightingEffectMode mainMode, out LedSubLightingEffectMode subMode, bool def = false)
        {
            mainMode = LedMainLightingEffectMode.Off;
            subMode = LedSubLightingEffectMode.None;

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedLightingEffectMode, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    LightingEffectMode lightingEffectMode = profileInRamUsbFeatureReport.Get<LightingEffectMode>();
                    mainMode = lightingEffectMode.LedMainMode;
                    subMode = lightingEffectMode.LedSubMode;
                }
            }

            return isSuccessed;
        }
        #endregion Set Key Lighting


        #region Static On
        /// <summary>
        /// Sends zone, start and stop mode and one color for the static effect. No argument is
        /// range-checked.
        /// </summary>
        public bool WriteLedStaticOnParameters(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, ARGB color)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedStaticOn, SubCommand.Normal);
            LedStaticOnParameters ledParameters = new LedStaticOnParameters() { ZoneSelect = zoneSelect, StartMode = startMode, StopMode = stopMode, Color = color };
            profileInRamUsbFeatureReport.CalculateCheckSum(ledParameters);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }


        public bool ReadLedStaticOnParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode, out ARGB color, bool def = false)
        {
            // These are the same fallback values every effect reader uses: All zone, WithProfile,
            // Never. A caller cannot tell them from a real reply without the return value.
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            color = new ARGB();

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedStaticOn, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    LedStaticOnParameters ledParameters = profileInRamUsbFeatureReport.Get<LedStaticOnParameters>();
                    zoneSelect = ledParameters.ZoneSelect;
                    startMode = ledParameters.StartMode;
                    stopMode = ledParameters.StopMode;
                    color = ledParameters.Color;
                }
            }

            return isSuccessed;
        }
        #endregion Static On


        #region Breathing
        /// <summary>
        /// 設定 LED 呼吸燈號功能
        /// </summary>
        /// <param name="zoneSelect"><see cref="LedZoneSelect"/>為區域選擇: 0/1/2/3/4</param>
        /// <param name="startMode">
        /// <para><see cref="LedStartMode.SimpleBackupRestore"/>為啟動模式: 無</para>
        /// <para><see cref="LedStartMode.Welcome"/>為啟動模式為歡迎燈號: 該區域操作需要TOF功能</para>
        /// <para><see cref="LedStartMode.BackupRestore"/>為啟動模式備份還原模式: 更新備份所儲存的區域</para>
        /// <para><see cref="LedStartMode.WithProfile"/>以yaml配置為準</para>
        /// <para><see cref="LedStartMode.EffectCycle"/>為啟動模式燈號效果結束後，循環下個啟動模式</para>
        /// <para><see cref="LedStartMode.OverrideProfile"/>為啟動模式指令內容覆蓋抓取yaml內容: 照啟動該啟動模式的trigger parameter來設置, 其餘非trigger啟動模式需照該trigger的設置來做覆蓋</para>
        /// </param>
        /// <param name="stopMode">
        /// <para><see cref="LedStopMode.Never"/>為結束模式一直循環不結束</para>
        /// <para><see cref="LedStopMode.Cycle"/>為結束模式一個週期循環時間</para>
        /// <para><see cref="LedStopMode.Pulse"/>為結束模式一個脈衝週期時間</para>
        /// <para><see cref="LedStopMode.FadeInAndOut"/>為結束模式一個FadeIn & FadeOut週期時間</para>
        /// </param>
        /// <param name="randomMode">
        /// <para>Random 啟動模式: </para>
        /// <para><see langword="false"/>為: 當執行Effect Cycle時，圖案顯示順序為config定義</para>
        /// <para><see langword="true"/>為: 當執行Effect Cycle時，圖案顯示順序為亂數</para>
        /// </param>
        /// <param name="cycleTime">週期時間: 以2秒為基底，(<see cref="cycleTime"/> * <see cref="PartF.EffectCycle"/>) 的範圍: 2000ms / 4000ms / 6000ms / 8000ms / 10000ms</param>
        /// <param name="groupColor">呼吸模式群組設定，群組個數：1 or 2 (數值需放入陣列)</param>
        /// <returns>設定 LED 呼吸燈號功能成功或失敗</returns>
        public bool WriteLedBreathingParameters(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, bool randomMode, ushort cycleTime, HoldPercentageARGB[] groupColor)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedBreathing, SubCommand.Normal);
            // Only the reference to groupColor is checked. A null array throws here, because Clone
            // is called without a null check. Its length is not validated, although one or two
            // groups are expected.
            LedBreathingParameters ledParameters = new LedBreathingParameters()
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                RandomMode = (randomMode == true) ? RandomMode.Enable : RandomMode.Disable,
                CycleTime = cycleTime,
                GroupColor = (HoldPercentageARGB[])groupColor.Clone()
            };
            profileInRamUsbFeatureReport.CalculateCheckSum(ledParameters);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }

        /// <summary>
        /// 讀取 LED 呼吸燈號功能
        /// </summary>
        /// <param name="zoneSelect"><see cref="LedZoneSelect"/>為區域選擇: 0/1/2/3/4</param>
        /// <param name="startMode">
        /// <para><see cref="LedStartMode.SimpleBackupRestore"/>為啟動模式: 無</para>
        /// <para><see cref="LedStartMode.Welcome"/>為啟動模式為歡迎燈號: 該區域操作需要TOF功能</para>
        /// <para><see cref="LedStartMode.BackupRestore"/>為啟動模式備份還原模式: 更新備份所儲存的區域</para>
        /// <para><see cref="LedStartMode.WithProfile"/>以yaml配置為準</para>
        /// <para><see cref="LedStartMode.EffectCycle"/>為啟動模式燈號效果結束後，循環下個啟動模式</para>
        /// <para><see cref="LedStartMode.OverrideProfile"/>為啟動模式指令內容覆蓋抓取yaml內容: 照啟動該啟動模式的trigger parameter來設置, 其餘非trigger啟動模式需照該trigger的設置來做覆蓋</para>
        /// </param>
        /// <param name="stopMode">
        /// <para><see cref="LedStopMode.Never"/>為結束模式一直循環不結束</para>
        /// <para><see cref="LedStopMode.Cycle"/>為結束模式一個週期循環時間</para>
        /// <para><see cref="LedStopMode.Pulse"/>為結束模式一個脈衝週期時間</para>
        /// <para><see cref="LedStopMode.FadeInAndOut"/>為結束模式一個FadeIn & FadeOut週期時間</para>
        /// </param>
        /// <param name="randomMode">
        /// <para>Random 啟動模式: </para>
        /// <para><see langword="false"/>為: 當執行Effect Cycle時，圖案顯示順序為config定義</para>
        /// <para><see langword="true"/>為: 當執行Effect Cycle時，圖案顯示順序為亂數</para>
        /// </param>
        /// <param name="cycleTime">週期時間: 以2秒為基底，(<see cref="cycleTime"/> * <see cref="PartF.EffectCycle"/>) 的範圍: 2000ms / 4000ms / 6000ms / 8000ms / 10000ms</param>
        /// <param name="groupColor">呼吸模式群組設定，群組個數：1 or 2 (數值需放入陣列)</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>讀取 LED 呼吸燈號功能成功或失敗</returns>
        public bool ReadLedBreathingParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode, out bool randomMode, out ushort cycleTime, out HoldPercentageARGB[] groupColor, bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            randomMode = false;
            cycleTime = 0;
            // The fallback array has two entries, matching the largest documented group count.
            groupColor = new HoldPercentageARGB[2];

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedBreathing, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    LedBreathingParameters ledParameters = profileInRamUsbFeatureReport.Get<LedBreathingParameters>();

                    zoneSelect = ledParameters.ZoneSelect;
                    startMode = ledParameters.StartMode;
                    stopMode = ledParameters.StopMode;
                    randomMode = (ledParameters.RandomMode == RandomMode.Enable) ? true : false;
                    cycleTime = ledParameters.CycleTime;
                    // The caller gets a copy, not the struct's array.
                    groupColor = (HoldPercentageARGB[])ledParameters.GroupColor.Clone();
                }
            }

            return isSuccessed;
        }
        #endregion Breathing


        #region Pulse
        /// <summary>
        /// 設定 LED 脈衝燈號功能
        /// </summary>
        /// <param name="zoneSelect"><see cref="LedZoneSelect"/>為區域選擇: 0/1/2/3/4</param>
        /// <param name="startMode">
        /// <para><see cref="LedStartMode.SimpleBackupRestore"/>為啟動模式: 無</para>
        /// <para><see cref="LedStartMode.Welcome"/>為啟動模式為歡迎燈號: 該區域操作需要TOF功能</para>
        /// <para><see cref="LedStartMode.BackupRestore"/>為啟動模式備份還原模式: 更新備份所儲存的區域</para>
        /// <para><see cref="LedStartMode.WithProfile"/>以yaml配置為準</para>
        /// <para><see cref="LedStartMode.EffectCycle"/>為啟動模式燈號效果結束後，循環下個啟動模式</para>
        /// <para><see cref="LedStartMode.OverrideProfile"/>為啟動模式指令內容覆蓋抓取yaml內容: 照啟動該啟動模式的trigger parameter來設置, 其餘非trigger啟動模式需照該trigger的設置來做覆蓋</para>
        /// </param>
        /// <param name="stopMode">
        /// <para><see cref="LedStopMode.Never"/>為結束模式一直循環不結束</para>
        /// <para><see cref="LedStopMode.Cycle"/>為結束模式一個週期循環時間</para>
        /// <para><see cref="LedStopMode.Pulse"/>為結束模式一個脈衝週期時間</para>
        /// <para><see cref="LedStopMode.FadeInAndOut"/>為結束模式一個FadeIn & FadeOut週期時間</para>
        /// </param>
        /// <param name="randomMode">
        /// <para>Random 啟動模式: </para>
        /// <para><see langword="false"/>為: 當執行Effect Cycle時，圖案顯示順序為config定義</para>
        /// <para><see langword="true"/>為: 當執行Effect Cycle時，圖案顯示順序為亂數</para>
        /// </param>
        /// <param name="cycleTime">週期時間: 以2秒為基底，(<see cref="cycleTime"/> * <see cref="PartF.EffectCycle"/>) 的範圍: 2000ms / 4000ms / 6000ms / 8000ms / 10000ms</param>
        /// <param name="groupColor">脈衝模式群組設定，每份佔5%(15~20%)，群組個數：7，預設集合為0, 配置到15than是: 25, 40, 55, 70, 85, 100</param>
        /// <returns>設定 LED 脈衝燈號功能成功或失敗</returns>
        public bool WriteLedPulseParameters(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, bool randomMode, ushort cycleTime, ARGB[] groupColor)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Exactly 8 colors are required. Any other length returns false before anything is
            // sent. A null array throws here instead of returning false.
            if(groupColor.Length != 8)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedPulse, SubCommand.Normal);
            LedPulseParameters ledParameters = new LedPulseParameters()
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                RandomMode = (randomMode == true) ? RandomMode.Enable : RandomMode.Disable,
                CycleTime = cycleTime,
                DisplayGroupNumberOfCycle = 7,
                OnHoldPercentage = 10,
                OffHoldPercentage = 10,
                Background = new ARGB(255, 0, 0, 0),
                GroupColor = (ARGB[])groupColor.Clone()
            };
            profileInRamUsbFeatureReport.CalculateCheckSum(ledParameters);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }

        /// <summary>
        /// 讀取 LED 脈衝燈號功能
        /// </summary>
        /// <param name="zoneSelect"><see cref="LedZoneSelect"/>為區域選擇: 0/1/2/3/4</param>
        /// <param name="startMode">
        /// <para><see cref="LedStartMode.SimpleBackupRestore"/>為啟動模式: 無</para>
        /// <para><see cref="LedStartMode.Welcome"/>為啟動模式為歡迎燈號: 該區域操作需要TOF功能</para>
        /// <para><see cref="LedStartMode.BackupRestore"/>為啟動模式備份還原模式: 更新備份所儲存的區域</para>
        /// <para><see cref="LedStartMode.WithProfile"/>以yaml配置為準</para>
        /// <para><see cref="LedStartMode.EffectCycle"/>為啟動模式燈號效果結束後，循環下個啟動模式</para>
        /// <para><see cref="LedStartMode.OverrideProfile"/>為啟動模式指令內容覆蓋抓取yaml內容: 照啟動該啟動模式的trigger parameter來設置, 其餘非trigger啟動模式需照該trigger的設置來做覆蓋</para>
        /// </param>
        /// <param name="stopMode">
        /// <para><see cref="LedStopMode.Never"/>為結束模式一直循環不結束</para>
        /// <para><see cref="LedStopMode.Cycle"/>為結束模式一個週期循環時間</para>
        /// <para><see cref="LedStopMode.Pulse"/>為結束模式一個脈衝週期時間</para>
        /// <para><see cref="LedStopMode.FadeInAndOut"/>為結束模式一個FadeIn & FadeOut週期時間</para>
        /// </param>
        /// <param name="randomMode">
        /// <para>Random 啟動模式: </para>
        /// <para><see langword="false"/>為: 當執行Effect Cycle時，圖案顯示順序為config定義</para>
        /// <para><see langword="true"/>為: 當執行Effect Cycle時，圖案顯示順序為亂數</para>
        /// </param>
        /// <param name="cycleTime">週期時間: 以2秒為基底，(<see cref="cycleTime"/> * <see cref="PartF.EffectCycle"/>) 的範圍: 2000ms / 4000ms / 6000ms / 8000ms / 10000ms</param>
        /// <param name="groupColor">脈衝模式群組設定，每份佔5%(15~20%)，群組個數：7，預設集合為0, 配置到15than是: 25, 40, 55, 70, 85, 100</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>讀取 LED 脈衝燈號功能成功或失敗</returns>
        public bool ReadLedPulseParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode, out bool randomMode, out ushort cycleTime, out ARGB[] groupColor, bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            randomMode = false;
            cycleTime = 0;
            groupColor = new ARGB[8];

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedPulse, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            // This read passes 10 as an extra argument to SetAndGetFeature, as the Rainbow wave
            // read does. The other reads use the default.
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport, 10);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    LedPulseParameters ledParameters = profileInRamUsbFeatureReport.Get<LedPulseParameters>();

                    zoneSelect = ledParameters.ZoneSelect;
                    startMode = ledParameters.StartMode;
                    stopMode = ledParameters.StopMode;
                    randomMode = (ledParameters.RandomMode == RandomMode.Enable) ? true : false;
                    cycleTime = ledParameters.CycleTime;
                    // The device's group array is copied out. With the fixed count of 8 on writes,
                    // a caller should expect 8 entries.
                    groupColor = (ARGB[])ledParameters.GroupColor.Clone();
                }
            }

            return isSuccessed;
        }
        #endregion Pulse


        #region Spiral rainbow
        /// <summary>
        /// 設定 LED 單色, 雙色, 彩虹光譜與圓周色彩轉換功能
        /// </summary>
        /// <param name="zoneSelect"><see cref="LedZoneSelect"/>為區域選擇: 0/1/2/3/4</param>
        /// <param name="startMode">
        /// <para><see cref="LedStartMode.SimpleBackupRestore"/>為啟動模式: 無</para>
        /// <para><see cref="LedStartMode.Welcome"/>為啟動模式為歡迎燈號: 該區域操作需要TOF功能</para>
        /// <para><see cref="LedStartMode.BackupRestore"/>為啟動模式備份還原模式: 更新備份所儲存的區域</para>
        /// <para><see cref="LedStartMode.WithProfile"/>以yaml配置為準</para>
        /// <para><see cref="LedStartMode.EffectCycle"/>為啟動模式燈號效果結束後，循環下個啟動模式</para>
        /// <para><see cref="LedStartMode.OverrideProfile"/>為啟動模式指令內容覆蓋抓取yaml內容: 照啟動該啟動模式的trigger parameter來設置, 其餘非trigger啟動模式需照該trigger的設置來做覆蓋</para>
        /// </param>
        /// <param name="stopMode">
        /// <para><see cref="LedStopMode.Never"/>為結束模式一直循環不結束</para>
        /// <para><see cref="LedStopMode.Cycle"/>為結束模式一個週期循環時間</para>
        /// <para><see cref="LedStopMode.Pulse"/>為結束模式一個脈衝週期時間</para>
        /// <para><see cref="LedStopMode.FadeInAndOut"/>為結束模式一個FadeIn & FadeOut週期時間</para>
        /// </param>
        /// <param name="direction">
        /// <para><see cref="LedSubLightingEffectMode.None"/>代表無</para>
        /// <para><see cref="LedSubLightingEffectMode.Forward"/>往前: 當執行Effect Cycle時，圖案顯示順序為config定義</para>
        /// <para><see cref="LedSubLightingEffectMode.Backward"/>往後: 當執行Effect Cycle時，圖案顯示順序為Effect Cycle的倒敘</para>
        /// </param>
        /// <param name="cycleTime">週期時間: 以2秒為基底，(<see cref="cycleTime"/> * <see cref="PartF.EffectCycle"/>) 的範圍: 2000ms / 4000ms / 6000ms / 8000ms / 10000ms</param>
        /// <param name="groupColor">Spiral rainbow模式群組設定，群組個數：7，預設集合為0, 配置到15than是: 25, 40, 55, 70, 85, 100</param>
        /// <returns>設定 LED 單色, 雙色, 彩虹光譜與圓周色彩轉換功能成功或失敗</returns>
        public bool WriteLedSpiralRainbowParameters(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, LedSubLightingEffectMode direction, ushort cycleTime, ARGB[] groupColor)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Exactly 8 colors are required, as in Pulse. A null array throws instead of returning
            // false.
            if(groupColor.Length != 8)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedSpiralRainbow, SubCommand.Normal);
            LedSpiralRainbowParameters ledParameters = new LedSpiralRainbowParameters()
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                Direction = direction,
                CycleTime = cycleTime,
                DisplayGroupNumberOfCycle = 7,
                GroupColor = (ARGB[])groupColor.Clone()
            };
            profileInRamUsbFeatureReport.CalculateCheckSum(ledParameters);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }

        /// <summary>
        /// 讀取 LED 單色, 雙色, 彩虹光譜與圓周色彩轉換功能
        /// </summary>
        /// <param name="zoneSelect"><see cref="LedZoneSelect"/>為區域選擇: 0/1/2/3/4</param>
        /// <param name="startMode">
        /// <para><see cref="LedStartMode.SimpleBackupRestore"/>為啟動模式: 無</para>
        /// <para><see cref="LedStartMode.Welcome"/>為啟動模式為歡迎燈號: 該區域操作需要TOF功能</para>
        /// <para><see cref="LedStartMode.BackupRestore"/>為啟動模式備份還原模式: 更新備份所儲存的區域</para>
        /// <para><see cref="LedStartMode.WithProfile"/>以yaml配置為準</para>
        /// <para><see cref="LedStartMode.EffectCycle"/>為啟動模式燈號效果結束後，循環下個啟動模式</para>
        /// <para><see cref="LedStartMode.OverrideProfile"/>為啟動模式指令內容覆蓋抓取yaml內容: 照啟動該啟動模式的trigger parameter來設置, 其餘非trigger啟動模式需照該trigger的設置來做覆蓋</para>
        /// </param>
        /// <param name="stopMode">
        /// <para><see cref="LedStopMode.Never"/>為結束模式一直循環不結束</para>
        /// <para><see cref="LedStopMode.Cycle"/>為結束模式一個週期循環時間</para>
        /// <para><see cref="LedStopMode.Pulse"/>為結束模式一個脈衝週期時間</para>
        /// <para><see cref="LedStopMode.FadeInAndOut"/>為結束模式一個FadeIn & FadeOut週期時間</para>
        /// </param>
        /// <param name="direction">
        /// <para><see cref="LedSubLightingEffectMode.None"/>代表無</para>
        /// <para><see cref="LedSubLightingEffectMode.Forward"/>往前: 當執行Effect Cycle時，圖案顯示順序為config定義</para>
        /// <para><see cref="LedSubLightingEffectMode.Backward"/>往後: 當執行Effect Cycle時，圖案顯示順序為Effect Cycle的倒敘</para>
        /// </param>
        /// <param name="cycleTime">週期時間: 以2秒為基底，(<see cref="cycleTime"/> * <see cref="PartF.EffectCycle"/>) 的範圍: 2000ms / 4000ms / 6000ms / 8000ms / 10000ms</param>
        /// <param name="groupColor">Spiral rainbow模式群組設定，群組個數：7，預設集合為0, 配置到15than是: 25, 40, 55, 70, 85, 100</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>讀取 LED 單色, 雙色, 彩虹光譜與圓周色彩轉換功能成功或失敗</returns>
        public bool ReadLedSpiralRainbowParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode, out LedSubLightingEffectMode direction, out ushort cycleTime, out ARGB[] groupColor, bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            direction = LedSubLightingEffectMode.None;
            cycleTime = 0;
            groupColor = new ARGB[8];

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedSpiralRainbow, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    LedSpiralRainbowParameters ledParameters = profileInRamUsbFeatureReport.Get<LedSpiralRainbowParameters>();

                    zoneSelect = ledParameters.ZoneSelect;
                    startMode = ledParameters.StartMode;
                    stopMode = ledParameters.StopMode;
                    direction = ledParameters.Direction;
                    cycleTime = ledParameters.CycleTime;
                    groupColor = (ARGB[])ledParameters.GroupColor.Clone();
                }
            }

            return isSuccessed;
        }
        #endregion Spiral rainbow


        #region Rainbow wave
        /// <summary>
        /// 設定 LED Rainbow wave燈號功能
        /// </summary>
        /// <param name="zoneSelect"><see cref="LedZoneSelect"/>為區域選擇: 0/1/2/3/4</param>
        /// <param name="startMode">
        /// <para><see cref="LedStartMode.SimpleBackupRestore"/>為啟動模式: 無</para>
        /// <para><see cref="LedStartMode.Welcome"/>為啟動模式為歡迎燈號: 該區域操作需要TOF功能</para>
        /// <para><see cref="LedStartMode.BackupRestore"/>為啟動模式備份還原模式: 更新備份所儲存的區域</para>
        /// <para><see cref="LedStartMode.WithProfile"/>以yaml配置為準</para>
        /// <para><see cref="LedStartMode.EffectCycle"/>為啟動模式燈號效果結束後，循環下個啟動模式</para>
        /// <para><see cref="LedStartMode.OverrideProfile"/>為啟動模式指令內容覆蓋抓取yaml內容: 照啟動該啟動模式的trigger parameter來設置, 其餘非trigger啟動模式需照該trigger的設置來做覆蓋</para>
        /// </param>
        /// <param name="stopMode">
        /// <para><see cref="LedStopMode.Never"/>為結束模式一直循環不結束</para>
        /// <para><see cref="LedStopMode.Cycle"/>為結束模式一個週期循環時間</para>
        /// <para><see cref="LedStopMode.Pulse"/>為結束模式一個脈衝週期時間</para>
        /// <para><see cref="LedStopMode.FadeInAndOut"/>為結束模式一個FadeIn & FadeOut週期時間</para>
        /// </param>
        /// <param name="randomMode">
        /// <para>Random 啟動模式: </para>
        /// <para><see langword="false"/>為: 當執行Effect Cycle時，圖案顯示順序為config定義</para>
        /// <para><see langword="true"/>為: 當執行Effect Cycle時，圖案顯示順序為亂數</para>
        /// </param>
        /// <param name="direction">
        /// <para><see cref="LedSubLightingEffectMode.None"/>代表無</para>
        /// <para><see cref="LedSubLightingEffectMode.Forward"/>往前: 當執行Effect Cycle時，圖案顯示順序為config定義</para>
        /// <para><see cref="LedSubLightingEffectMode.Backward"/>往後: 當執行Effect Cycle時，圖案顯示順序為Effect Cycle的倒敘</para>
        /// </param>
        /// <param name="cycleTime">週期時間: 以2秒為基底，(<see cref="cycleTime"/> * <see cref="PartF.EffectCycle"/>) 的範圍: 2000ms / 4000ms / 6000ms / 8000ms / 10000ms</param>
        /// <param name="groupColor">Rainbow Wave模式群組設定，群組個數：攻略文件描述沒說明數量，預設集合為7: 0, 配置到15than是: 25, 40, 55, 70, 85, 100</param>
        /// <returns>設定 LED Rainbow wave燈號功能成功或失敗</returns>
        public bool WriteLedRainbowWaveParameters(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, bool randomMode, LedSubLightingEffectMode direction, ushort cycleTime, ARGB[] groupColor)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Exactly 8 colors are required. The seven-groups-per-cycle count below is fixed, as
            // in the other multi-color effects.
            if(groupColor.Length != 8)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedRainbowWave, SubCommand.Normal);
            LedRainbowWaveParameters ledParameters = new LedRainbowWaveParameters()
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                RandomMode = (randomMode == true) ? RandomMode.Enable : RandomMode.Disable,
                Direction = direction,
                CycleTime = cycleTime,
                DisplayGroupNumberOfCycle = 7,
                GroupColor = (ARGB[])groupColor.Clone()
            };
            profileInRamUsbFeatureReport.CalculateCheckSum(ledParameters);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }

        /// <summary>
        /// 讀取 LED Rainbow wave燈號功能
        /// </summary>
        /// <param name="zoneSelect"><see cref="LedZoneSelect"/>為區域選擇: 0/1/2/3/4</param>
        /// <param name="startMode">
        /// <para><see cref="LedStartMode.SimpleBackupRestore"/>為啟動模式: 無</para>
        /// <para><see cref="LedStartMode.Welcome"/>為啟動模式為歡迎燈號: 該區域操作需要TOF功能</para>
        /// <para><see cref="LedStartMode.BackupRestore"/>為啟動模式備份還原模式: 更新備份所儲存的區域</para>
        /// <para><see cref="LedStartMode.WithProfile"/>以yaml配置為準</para>
        /// <para><see cref="LedStartMode.EffectCycle"/>為啟動模式燈號效果結束後，循環下個啟動模式</para>
        /// <para><see cref="LedStartMode.OverrideProfile"/>為啟動模式指令內容覆蓋抓取yaml內容: 照啟動該啟動模式的trigger parameter來設置, 其餘非trigger啟動模式需照該trigger的設置來做覆蓋</para>
        /// </param>
        /// <param name="stopMode">
        /// <para><see cref="LedStopMode.Never"/>為結束模式一直循環不結束</para>
        /// <para><see cref="LedStopMode.Cycle"/>為結束模式一個週期循環時間</para>
        /// <para><see cref="LedStopMode.Pulse"/>為結束模式一個脈衝週期時間</para>
        /// <para><see cref="LedStopMode.FadeInAndOut"/>為結束模式一個FadeIn & FadeOut週期時間</para>
        /// </param>
        /// <param name="randomMode">
        /// <para>Random 啟動模式: </para>
        /// <para><see langword="false"/>為: 當執行Effect Cycle時，圖案顯示順序為config定義</para>
        /// <para><see langword="true"/>為: 當執行Effect Cycle時，圖案顯示順序為亂數</para>
        /// </param>
        /// <param name="direction">
        /// <para><see cref="LedSubLightingEffectMode.None"/>代表無</para>
        /// <para><see cref="LedSubLightingEffectMode.Forward"/>往前: 當執行Effect Cycle時，圖案顯示順序為config定義</para>
        /// <para><see cref="LedSubLightingEffectMode.Backward"/>往後: 當執行Effect Cycle時，圖案顯示順序為Effect Cycle的倒敘</para>
        /// </param>
        /// <param name="cycleTime">週期時間: 以2秒為基底，(<see cref="cycleTime"/> * <see cref="PartF.EffectCycle"/>) 的範圍: 2000ms / 4000ms / 6000ms / 8000ms / 10000ms</param>
        /// <param name="groupColor">Rainbow Wave模式群組設定，群組個數：攻略文件描述沒說明數量，預設集合為7: 0, 配置到15than是: 25, 40, 55, 70, 85, 100</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>讀取 LED Rainbow wave燈號功能成功或失敗</returns>
        public bool ReadLedRainbowWaveParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode, out bool randomMode, out LedSubLightingEffectMode direction, out ushort cycleTime, out ARGB[] groupColor, bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            randomMode = false;
            direction = LedSubLightingEffectMode.None;
            cycleTime = 0;
            groupColor = new ARGB[8];

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedRainbowWave, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            // This read also passes 10 to SetAndGetFeature, the same extra argument as the Pulse
            // read.
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport, 10);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    LedRainbowWaveParameters ledParameters = profileInRamUsbFeatureReport.Get<LedRainbowWaveParameters>();

                    zoneSelect = ledParameters.ZoneSelect;
                    startMode = ledParameters.StartMode;
                    stopMode = ledParameters.StopMode;
                    randomMode = (ledParameters.RandomMode == RandomMode.Enable) ? true : false;
                    direction = ledParameters.Direction;
                    cycleTime = ledParameters.CycleTime;
                    groupColor = (ARGB[])ledParameters.GroupColor.Clone();
                }
            }

            return isSuccessed;
        }
        #endregion Rainbow wave


        #region Trigger
        /// <summary>
        /// 設定 LED 顏色輸出設定功能
        /// </summary>
        /// <param name="zoneSelect"><see cref="LedZoneSelect"/>為區域選擇: 0/1/2/3/4</param>
        /// <param name="startMode">
        /// <para><see cref="LedStartMode.SimpleBackupRestore"/>為啟動模式: 無</para>
        /// <para><see cref="LedStartMode.Welcome"/>為啟動模式為歡迎燈號: 該區域操作需要TOF功能</para>
        /// <para><see cref="LedStartMode.BackupRestore"/>為啟動模式備份還原模式: 更新備份所儲存的區域</para>
        /// <para><see cref="LedStartMode.WithProfile"/>以yaml配置為準</para>
        /// <para><see cref="LedStartMode.EffectCycle"/>為啟動模式燈號效果結束後，循環下個啟動模式</para>
        /// <para><see cref="LedStartMode.OverrideProfile"/>為啟動模式指令內容覆蓋抓取yaml內容: 照啟動該啟動模式的trigger parameter來設置, 其餘非trigger啟動模式需照該trigger的設置來做覆蓋</para>
        /// </param>
        /// <param name="stopMode">
        /// <para><see cref="LedStopMode.Never"/>為結束模式一直循環不結束</para>
        /// <para><see cref="LedStopMode.Cycle"/>為結束模式一個週期循環時間</para>
        /// <para><see cref="LedStopMode.Pulse"/>為結束模式一個脈衝週期時間</para>
        /// <para><see cref="LedStopMode.FadeInAndOut"/>為結束模式一個FadeIn & FadeOut週期時間</para>
        /// </param>
        /// <param name="randomMode">
        /// <para>Random 啟動模式: </para>
        /// <para><see langword="false"/>為: 當執行Effect Cycle時，圖案顯示順序為config定義</para>
        /// <para><see langword="true"/>為: 當執行Effect Cycle時，圖案顯示順序為亂數</para>
        /// </param>
        /// <param name="subMode">
        /// <para>Sub mode 模式: </para>
        /// <para><see langword="0x00"/>為: 線型亮燈方式</para>
        /// <para><see langword="0x01"/>為: 箭頭亮燈方式</para>
        /// </param>
        /// <param name="fadeIn">顏色設定減去顏色: 0MIN ~ 2000MAX(1MS/LSB)</param>
        /// <param name="fadeOut">顏色設定增加顏色: 0MIN ~ 2000MAX(1MS/LSB)</param>
        /// <param name="colorShiftTime">等待時間(anchor B & C): 原：0MIN ~ 500MAX(1MS/LSB), 舊: 0MIN ~ 10000MAX(1MS/LSB)</param>
        /// <param name="groupColor">顏色輸出設定模式群組設定，群組個數：攻略文件描述沒說明數量，預設集合為7: 0, 配置到15than是: 25, 40, 55, 70, 85, 100</param>
        /// <returns>設定 LED 顏色輸出設定功能成功或失敗</returns>
        public bool WriteLedTriggerParameters(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, bool randomMode, TriggerSubMode subMode, ushort fadeIn, ushort fadeOut, ushort colorShiftTime, ARGB[] groupColor)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Exactly 8 colors are required. A null array throws.
            if(groupColor.Length != 8)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedTrigger, SubCommand.Normal);
            LedTriggerParameters ledParameters = new LedTriggerParameters()
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                RandomMode = (randomMode == true) ? RandomMode.Enable : RandomMode.Disable,
                TriggerSubMode = subMode,
                FadeInTime = fadeIn,
                FadeOutTime = fadeOut,
                ColorShiftTime = colorShiftTime,
                DisplayGroupNumberOfCycle = 7,
                GroupColor = (ARGB[])groupColor.Clone()
            };
            profileInRamUsbFeatureReport.CalculateCheckSum(ledParameters);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }

        /// <summary>
        /// 讀取 LED 顏色輸出設定功能
        /// </summary>
        /// <param name="zoneSelect"><see cref="LedZoneSelect"/>為區域選擇: 0/1/2/3/4</param>
        /// <param name="startMode">
        /// <para><see cref="LedStartMode.SimpleBackupRestore"/>為啟動模式: 無</para>
        /// <para><see cref="LedStartMode.Welcome"/>為啟動模式為歡迎燈號: 該區域操作需要TOF功能</para>
        /// <para><see cref="LedStartMode.BackupRestore"/>為啟動模式備份還原模式: 更新備份所儲存的區域</para>
        /// <para><see cref="LedStartMode.WithProfile"/>以yaml配置為準</para>
        /// <para><see cref="LedStartMode.EffectCycle"/>為啟動模式燈號效果結束後，循環下個啟動模式</para>
        /// <para><see cref="LedStartMode.OverrideProfile"/>為啟動模式指令內容覆蓋抓取yaml內容: 照啟動該啟動模式的trigger parameter來設置, 其餘非trigger啟動模式需照該trigger的設置來做覆蓋</para>
        /// </param>
        /// <param name="stopMode">
        /// <para><see cref="LedStopMode.Never"/>為結束模式一直循環不結束</para>
        /// <para><see cref="LedStopMode.Cycle"/>為結束模式一個週期循環時間</para>
        /// <para><see cref="LedStopMode.Pulse"/>為結束模式一個脈衝週期時間</para>
        /// <para><see cref="LedStopMode.FadeInAndOut"/>為結束模式一個FadeIn & FadeOut週期時間</para>
        /// </param>
        /// <param name="randomMode">
        /// <para>Random 啟動模式: </para>
        /// <para><see langword="false"/>為: 當執行Effect Cycle時，圖案顯示順序為config定義</para>
        /// <para><see langword="true"/>為: 當執行Effect Cycle時，圖案顯示順序為亂數</para>
        /// </param>
        /// <param name="subMode">
        /// <para>Sub mode 模式: 主要影響到週期時間</para>
        /// <para><see langword="0x00"/>以週期kit的時間為主，但可以在時間沒到前讓他重播</para>
        /// <para><see langword="0x01"/>以單次時間為主 只要在結束撥放，即使週期時間未到也可進行下一個動作</para>
        /// </param>
        /// <param name="fadeIn">顏色設定減去顏色: 0MIN ~ 2000MAX(1MS/LSB)</param>
        /// <param name="fadeOut">顏色設定增加顏色: 0MIN ~ 2000MAX(1MS/LSB)</param>
        /// <param name="colorShiftTime">等待時間(anchor B & C): 原：0MIN ~ 500MAX(1MS/LSB), 舊: 0MIN ~ 10000MAX(1MS/LSB)</param>
        /// <param name="groupColor">顏色輸出設定模式群組設定，群組個數：攻略文件描述沒說明數量，預設集合為7: 0, 配置到15than是: 25, 40, 55, 70, 85, 100</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>讀取 LED 顏色輸出設定功能成功或失敗</returns>
        public bool ReadLedTriggerParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode, out bool randomMode, out TriggerSubMode subMode, out ushort fadeInTime, out ushort fadeOutTime, out ushort colorShitTime, out ARGB[] groupColor, bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            randomMode = false;
            // TypeLighting is the fallback sub mode when the read fails.
            subMode = TriggerSubMode.TypeLighting;
            fadeInTime = 0;
            fadeOutTime = 0;
            colorShitTime = 0;
            groupColor = new ARGB[8];

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedTrigger, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    LedTriggerParameters ledParameters = profileInRamUsbFeatureReport.Get<LedTriggerParameters>();

                    zoneSelect = ledParameters.ZoneSelect;
                    startMode = ledParameters.StartMode;
                    stopMode = ledParameters.StopMode;
                    randomMode = (ledParameters.RandomMode == RandomMode.Enable) ? true : false;
                    subMode = ledParameters.TriggerSubMode;
                    fadeInTime = ledParameters.FadeInTime;
                    fadeOutTime = ledParameters.FadeOutTime;
                    // The shift time is passed back unchanged, in ms per unit.
                    colorShitTime = ledParameters.ColorShiftTime;
                    groupColor = (ARGB[])ledParameters.GroupColor.Clone();
                }
            }

            return isSuccessed;
        }
        #endregion Trigger


        #region Star Shining
        /// <summary>
        /// 設定 LED 星光閃爍模式功能
        /// </summary>
        /// <param name="zoneSelect"><see cref="LedZoneSelect"/>為區域選擇: 0/1/2/3/4</param>
        /// <param name="startMode">
        /// <para><see cref="LedStartMode.SimpleBackupRestore"/>為啟動模式: 無</para>
        /// <para><see cref="LedStartMode.Welcome"/>為啟動模式為歡迎燈號: 該區域操作需要TOF功能</para>
        /// <para><see cref="LedStartMode.BackupRestore"/>為啟動模式備份還原模式: 更新備份所儲存的區域</para>
        /// <para><see cref="LedStartMode.WithProfile"/>以yaml配置為準</para>
        /// <para><see cref="LedStartMode.EffectCycle"/>為啟動模式燈號效果結束後，循環下個啟動模式</para>
        /// <para><see cref="LedStartMode.OverrideProfile"/>為啟動模式指令內容覆蓋抓取yaml內容: 照啟動該啟動模式的trigger parameter來設置, 其餘非trigger啟動模式需照該trigger的設置來做覆蓋</para>
        /// </param>
        /// <param name="stopMode">
        /// <para><see cref="LedStopMode.Never"/>為結束模式一直循環不結束</para>
        /// <para><see cref="LedStopMode.Cycle"/>為結束模式一個週期循環時間</para>
        /// <para><see cref="LedStopMode.Pulse"/>為結束模式一個脈衝週期時間</para>
        /// <para><see cref="LedStopMode.FadeInAndOut"/>為結束模式一個FadeIn & FadeOut週期時間</para>
        /// </param>
        /// <param name="cycleTime">週期時間: 以2秒為基底，(<see cref="cycleTime"/> * <see cref="PartF.EffectCycle"/>) 的範圍: 2000ms / 4000ms / 6000ms / 8000ms / 10000ms</param>
        /// <param name="brightness">DBV: 0~100%</param>
        /// <returns>設定 LED 星光閃爍模式功能成功或失敗</returns>
        public bool WriteLedStarShiningParameters(LedZoneSelect zoneSelect, LedStartMode startMode, LedStopMode stopMode, ushort cycleTime, byte brightness)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedStarShining, SubCommand.Normal);
            LedStarShiningParameters ledParameters = new LedStarShiningParameters()
            {
                ZoneSelect = zoneSelect,
                StartMode = startMode,
                StopMode = stopMode,
                CycleTime = cycleTime,
                Brightness = brightness
            };
            profileInRamUsbFeatureReport.CalculateCheckSum(ledParameters);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }

        /// <summary>
        /// 讀取 LED 星光閃爍模式功能
        /// </summary>
        /// <param name="zoneSelect"><see cref="LedZoneSelect"/>為區域選擇: 0/1/2/3/4</param>
        /// <param name="startMode">
        /// <para><see cref="LedStartMode.SimpleBackupRestore"/>為啟動模式: 無</para>
        /// <para><see cref="LedStartMode.Welcome"/>為啟動模式為歡迎燈號: 該區域操作需要TOF功能</para>
        /// <para><see cref="LedStartMode.BackupRestore"/>為啟動模式備份還原模式: 更新備份所儲存的區域</para>
        /// <para><see cref="LedStartMode.WithProfile"/>以yaml配置為準</para>
        /// <para><see cref="LedStartMode.EffectCycle"/>為啟動模式燈號效果結束後，循環下個啟動模式</para>
        /// <para><see cref="LedStartMode.OverrideProfile"/>為啟動模式指令內容覆蓋抓取yaml內容: 照啟動該啟動模式的trigger parameter來設置, 其餘非trigger啟動模式需照該trigger的設置來做覆蓋</para>
        /// </param>
        /// <param name="stopMode">
        /// <para><see cref="LedStopMode.Never"/>為結束模式一直循環不結束</para>
        /// <para><see cref="LedStopMode.Cycle"/>為結束模式一個週期循環時間</para>
        /// <para><see cref="LedStopMode.Pulse"/>為結束模式一個脈衝週期時間</para>
        /// <para><see cref="LedStopMode.FadeInAndOut"/>為結束模式一個FadeIn & FadeOut週期時間</para>
        /// </param>
        /// <param name="cycleTime">週期時間: 以2秒為基底，(<see cref="cycleTime"/> * <see cref="PartF.EffectCycle"/>) 的範圍: 2000ms / 4000ms / 6000ms / 8000ms / 10000ms</param>
        /// <param name="brightness">DBV: 0~100%</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>讀取 LED 星光閃爍模式功能成功或失敗</returns>
        public bool ReadLedStarShiningParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode, out ushort cycleTime, out byte brightness, bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            cycleTime = 0;
            brightness = 0;

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedStarShining, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    LedStarShiningParameters ledParameters = profileInRamUsbFeatureReport.Get<LedStarShiningParameters>();

                    zoneSelect = ledParameters.ZoneSelect;
                    startMode = ledParameters.StartMode;
                    stopMode = ledParameters.StopMode;
                    cycleTime = ledParameters.CycleTime;
                    brightness = ledParameters.Brightness;
                }
            }

            return isSuccessed;
        }
        #endregion Star Shining


        #region Fade In and Out
        /// <summary>
        /// 設定 LED 燈光呼吸式發光模式功能
        /// </summary>
        /// <param name="color">R: 0~255, G: 0~255, B: 0~255</param>
        /// <returns>設定 LED 燈光呼吸式發光模式成功或失敗</returns>
        public bool WriteLedFadeInAndOutParameters(ARGB color)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedFadeInAndOut, SubCommand.Normal);
            // The fade in/out effect has no payload of its own. It reuses the static-on layout
            // with zone, start, stop and random mode fixed, so only the color can be chosen.
            LedStaticOnParameters ledParameters = new LedStaticOnParameters()
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                RandomMode = RandomMode.Disable,
                Color = color
            };
            profileInRamUsbFeatureReport.CalculateCheckSum(ledParameters);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }

        /// <summary>
        /// 讀取 LED 燈光呼吸式發光模式功能
        /// </summary>
        /// <param name="color">R: 0~255, G: 0~255, B: 0~255</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>讀取 LED 燈光呼吸式發光模式成功或失敗</returns>
        public bool ReadLedFadeInAndOutParameters(out ARGB color, bool def = false)
        {
            color = new ARGB();

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedFadeInAndOut, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    // The reply is parsed with the same static-on layout as the write, and only
                    // its color is passed back.
                    LedStaticOnParameters ledParameters = profileInRamUsbFeatureReport.Get<LedStaticOnParameters>();
                    color = ledParameters.Color;
                }
            }

            return isSuccessed;
        }
        #endregion Fade In and Out


        #region By Row
        /// <summary>
        /// 設定 LED 以行發亮的燈效功能
        /// </summary>
        /// <param name="groupColor">以行發亮的燈效模式群組設定，群組集合為7: 0, 配置到15than是: 25, 40, 55, 70, 85, 100</param>
        /// <returns>設定 LED 以行發亮的燈效模式成功或失敗</returns>
        public bool WriteLedByRowParameters(ARGB[] groupColor)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            // By Row needs exactly 7 colors, not 8 like the other multi-color effects. The group
            // count sent is taken from that length, so it is always 7.
            if(groupColor.Length != 7)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedByRow, SubCommand.Normal);
            LedByRowParameters ledParameters = new LedByRowParameters()
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                RandomMode = RandomMode.Disable,
                DisplayGroupNumberOfCycle = (byte)groupColor.Length,
                GroupColor = (ARGB[])groupColor.Clone()
            };
            profileInRamUsbFeatureReport.CalculateCheckSum(ledParameters);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }

        /// <summary>
        /// 讀取 LED 以行發亮的燈效功能
        /// </summary>
        /// <param name="groupColor">以行發亮的燈效模式群組設定，群組集合為7: 0, 配置到15than是: 25, 40, 55, 70, 85, 100</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>讀取 LED 以行發亮的燈效模式成功或失敗</returns>
        public bool ReadLedByRowParameters(out ARGB[] groupColor, bool def = false)
        {
            // The fallback array has 7 entries, matching the required write length.
            groupColor = new ARGB[7];

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedByRow, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    LedByRowParameters ledParameters = profileInRamUsbFeatureReport.Get<LedByRowParameters>();
                    groupColor = (ARGB[])ledParameters.GroupColor.Clone();
                }
            }

            return isSuccessed;
        }
        #endregion By Row


        #region Explosion
        /// <summary>
        /// 設定 LED 爆炸燈號特效功能
        /// </summary>
        /// <param name="direction"><see cref="LedSubLightingEffectMode"/>為方向選擇: <see cref="LedSubLightingEffectMode.None"/>無, <see cref="LedSubLightingEffectMode.Forward"/>往前, <see cref="LedSubLightingEffectMode.Backward"/>往後</param>
        /// <param name="groupColor">爆炸燈號特效模式群組設定，群組集合為8: 0, 配置到15than是: 25, 40, 55, 70, 85, 100</param>
        /// <returns>設定 LED 爆炸燈號特效模式成功或失敗</returns>
        public bool WriteLedExplosionParameters(LedSubLightingEffectMode direction, ARGB[] groupColor)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Explosion has no reader and no parameter type of its own. It sends the
            // spiral-rainbow layout with a fixed 3000 cycle time and fixed zone and modes under
            // the Explosion command.
            if(groupColor.Length != 8)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedExplosion, SubCommand.Normal);
            LedSpiralRainbowParameters ledParameters = new LedSpiralRainbowParameters()
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                Direction = direction,
                CycleTime = 3000,
                DisplayGroupNumberOfCycle = 7,
                GroupColor = (ARGB[])groupColor.Clone()
            };
            profileInRamUsbFeatureReport.CalculateCheckSum(ledParameters);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }
        #endregion Explosion


        #region Rain
        /// <summary>
        /// 設定 LED 智慧雨滴功能
        /// </summary>
        /// <param name="brightness">DBV: 0~100%</param>
        /// <returns>設定 LED 智慧雨滴模式成功或失敗</returns>
        public bool WriteLedRainingParameters(byte brightness)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedRaining, SubCommand.Normal);
            // Raining borrows the star-shining layout. Only brightness is caller-controlled, and
            // the cycle time is fixed at 2000.
            LedStarShiningParameters ledParameters = new LedStarShiningParameters()
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                CycleTime = 2000,
                Brightness = brightness
            };
            profileInRamUsbFeatureReport.CalculateCheckSum(ledParameters);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }

        /// <summary>
        /// 讀取 LED 智慧雨滴功能
        /// </summary>
        /// <param name="brightness">DBV: 0~100%</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>讀取 LED 智慧雨滴模式成功或失敗</returns>
        public bool ReadLedRainingParameters(out byte brightness, bool def = false)
        {
            brightness = 0;

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedRaining, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    // The reply is parsed as star-shining parameters, and only brightness is
                    // passed back.
                    LedStarShiningParameters ledParameters = profileInRamUsbFeatureReport.Get<LedStarShiningParameters>();
                    brightness = ledParameters.Brightness;
                }
            }

            return isSuccessed;
        }
        #endregion Rain


        #region Barber Light
        /// <summary>
        /// 設定 LED 理髮店爆閃燈號特效功能
        /// </summary>
        /// <param name="ledZoneSelect"><see cref="LedZoneSelect"/>為區域選擇: 0/1/2/3/4</param>
        /// <param name="ledStartMode">
        /// <para><see cref="LedStartMode.SimpleBackupRestore"/>為啟動模式: 無</para>
        /// <para><see cref="LedStartMode.Welcome"/>為啟動模式為歡迎燈號: 該區域操作需要TOF功能</para>
        /// <para><see cref="LedStartMode.BackupRestore"/>為啟動模式備份還原模式: 更新備份所儲存的區域</para>
        /// <para><see cref="LedStartMode.WithProfile"/>以yaml配置為準</para>
        /// <para><see cref="LedStartMode.EffectCycle"/>為啟動模式燈號效果結束後，循環下個啟動模式</para>
        /// <para><see cref="LedStartMode.OverrideProfile"/>為啟動模式指令內容覆蓋抓取yaml內容: 照啟動該啟動模式的trigger parameter來設置, 其餘非trigger啟動模式需照該trigger的設置來做覆蓋</para>
        /// </param>
        /// <param name="ledStopMode">
        /// <para><see cref="LedStopMode.Never"/>為結束模式一直循環不結束</para>
        /// <para><see cref="LedStopMode.Cycle"/>為結束模式一個週期循環時間</para>
        /// <para><see cref="LedStopMode.Pulse"/>為結束模式一個脈衝週期時間</para>
        /// <para><see cref="LedStopMode.FadeInAndOut"/>為結束模式一個FadeIn & FadeOut週期時間</para>
        /// </param>
        /// <param name="direction"><see cref="LedSubLightingEffectMode"/>為方向選擇: <see cref="LedSubLightingEffectMode.None"/>無, <see cref="LedSubLightingEffectMode.Forward"/>往前, <see cref="LedSubLightingEffectMode.Backward"/>往後</param>
        /// <param name="cycleTime">週期時間: 攻略文件描述模糊</param>
        /// <param name="groupColor">理髮店爆閃燈號模式群組設定，群組個數：3</param>
        /// <returns>設定 LED 理髮店爆閃燈號特效模式成功或失敗</returns>
        public bool WriteLedBarberLightParameters(LedZoneSelect ledZoneSelect, LedStartMode ledStartMode, LedStopMode ledStopMode, LedSubLightingEffectMode direction, ushort cycleTime, ARGB[] groupColor)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Barber light needs exactly 3 colors. A null array throws.
            if(groupColor.Length != 3)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedBarberLight, SubCommand.Normal);
            LedBarberLightParameters ledParameters = new LedBarberLightParameters()
            {
                ZoneSelect = ledZoneSelect,
                StartMode = ledStartMode,
                StopMode = ledStopMode,
                RandomMode = RandomMode.Disable,
                Direction = direction,
                CycleTime = cycleTime,
                GroupColor = (ARGB[])groupColor.Clone()
            };
            profileInRamUsbFeatureReport.CalculateCheckSum(ledParameters);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }

        /// <summary>
        /// 讀取 LED 理髮店爆閃燈號特效模式成功或失敗
        /// </summary>
        /// <param name="zoneSelect"><see cref="LedZoneSelect"/>為區域選擇: 0/1/2/3/4</param>
        /// <param name="startMode">
        /// <para><see cref="LedStartMode.SimpleBackupRestore"/>為啟動模式: 無</para>
        /// <para><see cref="LedStartMode.Welcome"/>為啟動模式為歡迎燈號: 該區域操作需要TOF功能</para>
        /// <para><see cref="LedStartMode.BackupRestore"/>為啟動模式備份還原模式: 更新備份所儲存的區域</para>
        /// <para><see cref="LedStartMode.WithProfile"/>以yaml配置為準</para>
        /// <para><see cref="LedStartMode.EffectCycle"/>為啟動模式燈號效果結束後，循環下個啟動模式</para>
        /// <para><see cref="LedStartMode.OverrideProfile"/>為啟動模式指令內容覆蓋抓取yaml內容: 照啟動該啟動模式的trigger parameter來設置, 其餘非trigger啟動模式需照該trigger的設置來做覆蓋</para>
        /// </param>
        /// <param name="stopMode">
        /// <para><see cref="LedStopMode.Never"/>為結束模式一直循環不結束</para>
        /// <para><see cref="LedStopMode.Cycle"/>為結束模式一個週期循環時間</para>
        /// <para><see cref="LedStopMode.Pulse"/>為結束模式一個脈衝週期時間</para>
        /// <para><see cref="LedStopMode.FadeInAndOut"/>為結束模式一個FadeIn & FadeOut週期時間</para>
        /// </param>
        /// <param name="direction"><see cref="LedSubLightingEffectMode"/>為方向選擇: <see cref="LedSubLightingEffectMode.None"/>無, <see cref="LedSubLightingEffectMode.Forward"/>往前, <see cref="LedSubLightingEffectMode.Backward"/>往後</param>
        /// <param name="cycleTime">週期時間: 攻略文件描述模糊</param>
        /// <param name="groupColor">理髮店爆閃燈號模式群組設定，群組個數：3</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>讀取 LED 理髮店爆閃燈號特效模式成功或失敗</returns>
        public bool ReadLedBarberLightParameters(out LedZoneSelect zoneSelect, out LedStartMode startMode, out LedStopMode stopMode, out LedSubLightingEffectMode direction, out ushort cycleTime, out ARGB[] groupColor, bool def = false)
        {
            zoneSelect = LedZoneSelect.All;
            startMode = LedStartMode.WithProfile;
            stopMode = LedStopMode.Never;
            direction = LedSubLightingEffectMode.None;
            cycleTime = 0;
            groupColor = new ARGB[3];

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedBarberLight, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    LedBarberLightParameters ledParameters = profileInRamUsbFeatureReport.Get<LedBarberLightParameters>();

                    zoneSelect = ledParameters.ZoneSelect;
                    startMode = ledParameters.StartMode;
                    stopMode = ledParameters.StopMode;
                    direction = ledParameters.Direction;
                    cycleTime = ledParameters.CycleTime;
                    groupColor = (ARGB[])ledParameters.GroupColor.Clone();
                }
            }

            return isSuccessed;
        }
        #endregion Barber Light


        #region WaveLight Bar
        /// <summary>
        /// 設定 LED 光波燈條燈號特效功能
        /// </summary>
        /// <param name="color">R: 0~255, G: 0~255, B: 0~255</param>
        /// <returns>設定 LED 光波燈條燈號特效模式成功或失敗</returns>
        public bool WriteLedWaveLightBarParameters(ARGB color)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedWaveLightBar, SubCommand.Normal);
            // Only the color is caller-controlled. The cycle time is fixed at 3000, and zone,
            // start and stop mode are fixed.
            LedWaveLightBarParameters ledParameters = new LedWaveLightBarParameters()
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                CycleTime = 3000,
                Color = color
            };
            profileInRamUsbFeatureReport.CalculateCheckSum(ledParameters);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }

        /// <summary>
        /// 讀取 LED 光波燈條燈號特效功能
        /// </summary>
        /// <param name="color">R: 0~255, G: 0~255, B: 0~255</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>讀取 LED 光波燈條燈號特效模式成功或失敗</returns>
        public bool ReadLedWaveLightBarParameters(out ARGB color, bool def = false)
        {
            color = new ARGB();

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedWaveLightBar, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    LedWaveLightBarParameters ledParameters = profileInRamUsbFeatureReport.Get<LedWaveLightBarParameters>();
                    color = ledParameters.Color;
                }
            }

            return isSuccessed;
        }
        #endregion WaveLight Bar


        #region Thunder
        /// <summary>
        /// 設定 LED 單雷光電閃雷鳴燈號特效功能
        /// </summary>
        /// <param name="color">R: 0~255, G: 0~255, B: 0~255</param>
        /// <returns>設定 LED 單雷光電閃雷鳴燈號特效模式成功或失敗</returns>
        public bool WriteLedThunderParameters(ARGB color)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedThunder, SubCommand.Normal);
            // Thunder reuses the wave light bar layout with a fixed 2000 cycle time. Only the
            // MainCommand tells the two effects apart.
            LedWaveLightBarParameters ledParameters = new LedWaveLightBarParameters()
            {
                ZoneSelect = LedZoneSelect.All,
                StartMode = LedStartMode.WithProfile,
                StopMode = LedStopMode.Never,
                CycleTime = 2000,
                Color = color
            };
            profileInRamUsbFeatureReport.CalculateCheckSum(ledParameters);
            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }

        /// <summary>
        /// 讀取 LED 單雷光電閃雷鳴燈號特效功能
        /// </summary>
        /// <param name="color">R: 0~255, G: 0~255, B: 0~255</param>
        /// <param name="def">讀取預設[<see langword="true"/>]或當前燈號模式[<see langword="false"/>]</param>
        /// <returns>讀取 LED 單雷光電閃雷鳴燈號特效模式成功或失敗</returns>
        public bool ReadLedThunderParameters(out ARGB color, bool def = false)
        {
            color = new ARGB();

            if(!_hidDevice.IsInitialized)
            {
                return false;
            }

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(MainCommand.LedThunder, def == true ? SubCommand.ReadDefault : SubCommand.Read);
            bool isSuccessed = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport);

            if(isSuccessed == true)
            {
                isSuccessed = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if(isSuccessed == true)
                {
                    // The reply is read with the wave light bar layout, since the write uses it
                    // too.
                    LedWaveLightBarParameters ledParameters = profileInRamUsbFeatureReport.Get<LedWaveLightBarParameters>();
                    color = ledParameters.Color;
                }
            }

            return isSuccessed;
        }
        #endregion Thunder
    }
}
