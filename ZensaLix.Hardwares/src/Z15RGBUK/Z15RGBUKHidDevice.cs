/*
 * Wraps an IHidDevice to control a keyboard through HID feature reports. Methods that talk to the
 * device first check IsInitialized, build a feature-report object, and exchange it with
 * SetAndGetFeature; most of them count a call as successful only when the device also answers
 * ResponseCommand.Success. In the key, E-Key, six-key, game-mode, Fn and key-position reports,
 * GeneralUsbSubCommand.None marks a write and AP marks a read. IsFirmwareNeedUpdate compares the
 * AP firmware version against a static table. Default key lookups and remaps use caller-supplied
 * tables rather than device data.
 */
using ZensaLix.Hardwares.Z15RGBUK.Defines;
using System;

namespace ZensaLix.Hardwares.Z15RGBUK
{
    /// <summary>
    /// The class has little state of its own: the injected device, the two default key tables, and
    /// the firmware path last chosen by IsFirmwareNeedUpdate. When the device is not initialized,
    /// the device methods return false without attempting a transfer.
    /// </summary>
    public class Z15RGBUKHidDevice
    {
        /// <summary>
        /// HID通信に使用するデバイス
        /// </summary>
        private readonly IHidDevice _hidDevice;

        /// <summary>
        /// 内部保持Key割り当て情報(Primary)
        /// </summary>
        private KeyDefine[] _primaryDefaultKeyDefines;

        /// <summary>
        /// 内部保持Key割り当て情報(Secondary)
        /// </summary>
        private KeyDefine[] _secondaryDefaultKeyDefines;

        #region アクセサ
        /// <summary>
        /// HIDベンダーIDを取得
        /// </summary>
        public ushort VendorId { get { return _hidDevice?.VendorId ?? 0; } }

        /// <summary>
        /// HID製品IDを取得
        /// </summary>
        public ushort ProductId { get { return _hidDevice?.ProductId ?? 0; } }

        /// <summary>
        /// HIDバージョナンバーを取得
        /// </summary>
        public ushort VersionNumber { get { return _hidDevice.VersionNumber; } }

        /// <summary>
        /// ファームウェアの全体パスを取得する。
        /// </summary>
        public string FirmwareFullname { get; private set; }

        /// <summary>
        /// ファームウェアの更新が必要な場合、Trueを返す。
        /// </summary>
        public bool IsFirmwareNeedUpdate
        {

            // Each read of this property performs a HID exchange through ReadApFirmwareVersion,
            // and it may overwrite FirmwareFullname as a side effect.
            get
            {
                // Both bytes start at zero. If the read fails they are never compared, because the
                // getter then skips the loop and returns false.
                byte versionLow = 0;
                byte versionHigh = 0;
                if (ReadApFirmwareVersion(ref versionLow, ref versionHigh))
                {
                    // Entries are checked in table order, and the first entry newer than the
                    // device decides the result. The table holds one entry.
                    for (int i = 0; i < firmwares.Length; i++)
                    {
                        // The high byte is shifted left by 8 and added to the low byte to form one
                        // 16-bit version. For example, high 0x01 and low 0x03 give 0x0103. That is
                        // below the table's 0x0104, so an update is reported; 0x0104 itself or
                        // anything higher gives false.
                        if ((firmwares[i].Version > ((versionHigh << 8) + versionLow)))
                        {
                            // This is a relative path with a backslash separator, made of the
                            // folder name and the entry's file name. It is set only when an update
                            // is found, so otherwise the previous value stays.
                            FirmwareFullname = "Firmware" + "\\" + firmwares[i].Filename;
                            return true;
                        }
                    }
                }
                // False is returned both when the version read fails and when no entry is newer,
                // so the caller cannot tell these two cases apart.
                return false;
            }
        }

        /// <summary>
        /// 割り当て可能なすべてのキーの情報(Primary)を取得/設定
        /// </summary>
        public KeyDefine[] PrimaryDefaultKeyDefines
        {
            get { return _primaryDefaultKeyDefines; }
            // The array reference is stored as given. Changes the caller later makes to that same
            // array are therefore seen by ReadDefaultKeyFunction.
            set { _primaryDefaultKeyDefines = value; }
        }

        /// <summary>
        /// 割り当て可能なすべてのキーの情報(Secondary)を取得/設定
        /// </summary>
        public KeyDefine[] SecondaryDefaultKeyDefines
        {
            get { return _secondaryDefaultKeyDefines; }
            set { _secondaryDefaultKeyDefines = value; }
        }
        #endregion

        #region ConstPublic
        /// <summary>
        /// Applicationファームウェア情報の構造体
        /// </summary>
        public struct FIRMWARE
        {
            /// <summary>
            /// Applicationファームウェア情報の構造体のコンストラクタ
            /// </summary>
            /// <param name="filename">ファーム名</param>
            /// <param name="version">バージョン</param>
            public FIRMWARE(string filename, ushort version)
            {
                Filename = filename;
                Version = version;
            }

            /// <summary>
            /// ファーム名
            /// </summary>
            public string Filename;

            /// <summary>
            /// バージョン
            /// </summary>
            public ushort Version;
        }
        #endregion

        # region ConstPrivate
        /// <summary>
        /// Applicationファームウェア情報
        /// </summary>
        private static readonly FIRMWARE[] firmwares =
        {
            new FIRMWARE("Z5_RGB_104.bin", 0x0104),
        };
        #endregion

        #region Constructor
        /// <summary>
        /// モデルのコンストラクタ
        /// </summary>
        /// <param name="hidDevice">HID通信に使用するデバイス</param>
        public Z15RGBUKHidDevice(IHidDevice hidDevice)
        {
            // The device is stored without a null check. VendorId and ProductId fall back to 0 for
            // a null device, but every other member dereferences _hidDevice directly and so needs
            // a non-null device.
            _hidDevice = hidDevice;
        }
        #endregion

        #region PublicMethod
        /// <summary>
        /// IAPファームウェアのバージョンを取得する。
        /// </summary>
        /// <param name="VersionLow">バージョン(上位)が代入される変数への参照渡し</param>
        /// <param name="VersionHigh">バージョン(下位)が代入される変数への参照渡し</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool ReadIapFirmwareVersion(ref byte VersionLow, ref byte VersionHigh)
        {
            // When the device is not ready, the method returns before any transfer, and the ref
            // arguments keep whatever the caller passed in.
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The None sub-command selects the IAP version in this report type;
            // ReadApFirmwareVersion sends AP in the same report.
            var request = new ReadFirmwareVersionFeatureReport(GeneralUsbSubCommand.None);
            // On a successful transfer the two version bytes are copied as they come. The report's
            // response command is not examined here.
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (success)
            {
                VersionLow = request.VersionLowByte;
                VersionHigh = request.VersionHighByte;
            }

            return success;
        }

        /// <summary>
        /// APファームウェアのバージョンを取得する。
        /// </summary>
        /// <param name="VersionLow">バージョン(上位)が代入される変数への参照渡し</param>
        /// <param name="VersionHigh">バージョン(下位)が代入される変数への参照渡し</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool ReadApFirmwareVersion(ref byte VersionLow, ref byte VersionHigh)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // This is the same report type with the AP sub-command, and 10 is passed as the second
            // SetAndGetFeature argument. IsFirmwareNeedUpdate depends on this method for its
            // comparison.
            var request = new ReadFirmwareVersionFeatureReport(GeneralUsbSubCommand.AP);
            var success = _hidDevice.SetAndGetFeature(ref request, 10);
            if (success)
            {
                VersionLow = request.VersionLowByte;
                VersionHigh = request.VersionHighByte;
            }

            return success;
        }
        
        /// <summary>
        /// APファームウェアを消去する。
        /// </summary>
        /// <returns>送受信に成功すれば、True</returns>
        public bool EraseApFirmware()
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var request = new EraseApFirmwareFeatureReport();
            // The erase request carries no parameters, and 350 is passed as the second
            // SetAndGetFeature argument, as EnterIapMode also does.
            var success = _hidDevice.SetAndGetFeature(ref request, 350);
            if (success)
            {
                // A completed transfer is not enough here. The device must also reply with
                // ResponseCommand.Success, or false is returned even though the exchange itself
                // worked.
                success = (request.Command.ResponseCommand == ResponseCommand.Success);
            }

            return success;
        }

        /// <summary>
        /// IAP用のモードに移行する。
        /// </summary>
        /// <returns>送受信に成功すれば、True</returns>
        public bool EnterIapMode()
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The request is built without arguments, so the report type alone selects the mode
            // change. The result follows the same transfer-then-response rule as EraseApFirmware.
            var request = new EnterIapModeFeatureReport();
            var success = _hidDevice.SetAndGetFeature(ref request, 350);
            if (success)
            {
                success = (request.Command.ResponseCommand == ResponseCommand.Success);
            }

            return success;
        }

        /// <summary>
        /// 指定したLED割り当てのデフォルトのキー割り当て情報を読み取る。\n
        /// あらかじめ次のようなデフォルトのキー割り当て情報を設定する必要がある。\n
        /// PrimaryDefaultKeyDefines\n
        /// SecondaryDefaultKeyDefines\n
        /// </summary>
        /// <param name="primarySecondary">Primary/Secondary情報</param>
        /// <param name="keyPosition">LED情報</param>
        /// <param name="keyDefine">デフォルトの割り当てを受け取るためのキー割り当て情報の参照渡し</param>
        /// <returns>読み取りに成功すれば、True</returns>
        public bool ReadDefaultKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, ref KeyDefine keyDefine)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // デフォルト設定が存在しない場合は取得できない。
            if (PrimaryDefaultKeyDefines == null || SecondaryDefaultKeyDefines == null)
            {
                return false;
            }

            // The enum value of the LED position is used directly as an array index. The numeric
            // values of LedKeyPosition must therefore line up with the order of entries in both
            // default tables.
            var pos = (int)keyPosition;

            // None selects the primary table and AP the secondary one. Any other sub-command
            // throws ArgumentException instead of returning false, which also affects the remap
            // overload of WriteKeyFunctionToRam.
            switch (primarySecondary)
            {
                case GeneralUsbSubCommand.None:
                    // Only the upper bound is checked. A position equal to or beyond the table
                    // length throws IndexOutOfRangeException rather than returning false.
                    if (pos >= PrimaryDefaultKeyDefines.Length)
                    {
                        throw new IndexOutOfRangeException();
                    }
                    keyDefine = PrimaryDefaultKeyDefines[pos];
                    break;

                case GeneralUsbSubCommand.AP:
                    if (pos >= SecondaryDefaultKeyDefines.Length)
                    {
                        throw new IndexOutOfRangeException();
                    }
                    keyDefine = SecondaryDefaultKeyDefines[pos];
                    break;

                default:
                    throw new ArgumentException();
            }

            // No HID traffic happens in this method. The device check only makes it return false
            // when the device is not ready, even though the tables are local.
            return true;
        }

        /// <summary>
        /// 指定したLED割り当てのRAM内に保持するキー割り当て情報を読み取る。
        /// </summary>
        /// <param name="PrimarySecondary">Primary/Secondary情報</param>
        /// <param name="keyPosition">LED割り当て情報</param>
        /// <param name="keyDefine">取得したキー割り当て情報を受け取るための参照渡し</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool ReadKeyFunctionFromRam(GeneralUsbSubCommand PrimarySecondary, LedKeyPosition keyPosition, ref KeyDefine keyDefine)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The first sub-command, AP, marks this report as a read. The caller's
            // primary/secondary choice and the position travel as separate fields, and the
            // incoming keyDefine is placed in the request as well.
            var request = new KeyFunctionRamFeatureReport(GeneralUsbSubCommand.AP, PrimarySecondary, keyPosition, keyDefine);
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (success)
            {
                success = (request.Command.ResponseCommand == ResponseCommand.Success);

                if (success)
                {
                    // keyDefine is replaced only when both the transfer and the device response
                    // succeed, so on any failure the caller keeps the value it passed in.
                    keyDefine = request.KeyDefine;
                }
            }

            return success;
        }

        /// <summary>
        /// 指定したLED割り当てにRAMにキー割り当て情報を書き込む。
        /// </summary>
        /// <param name="primarySecondary">Primary/Secondary情報</param>
        /// <param name="keyPosition">LED割り当て情報</param>
        /// <param name="keyDefine">確定キーポジション</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool WriteKeyFunctionToRam(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, KeyDefine keyDefine)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // None marks this report as a write. Every other WriteKeyFunctionToRam overload builds
            // a KeyDefine and calls this one, so this is the single place that sends a key
            // assignment.
            var request = new KeyFunctionRamFeatureReport(GeneralUsbSubCommand.None, primarySecondary, keyPosition, keyDefine);
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (success)
            {
                success = (request.Command.ResponseCommand == ResponseCommand.Success);
            }

            return success;
        }

        /// <summary>
        /// 指定したキー機能に割り当てる。
        /// </summary>
        /// <param name="primarySecondary">Primary/Secondary情報</param>
        /// <param name="keyPosition">LED割り当て情報</param>
        /// <param name="keyFunction">割り当てるキー機能</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool WriteKeyFunctionToRam(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, KeyFunction keyFunction)
        {
            // The KeyFunction value is wrapped in a KeyDefine and the call is forwarded to the
            // KeyDefine overload, which performs the device check itself.
            var keyDefine = new KeyDefine(keyFunction);
            return WriteKeyFunctionToRam(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// Both key codes default to HKC_NoEvent, so a caller may pass only a modifier, or a
        /// modifier plus one key. The device check happens in the KeyDefine overload.
        /// </summary>
        public bool WriteKeyFunctionToRam(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, Modifier modifier, HidKeyCode keyCode1 = HidKeyCode.HKC_NoEvent, HidKeyCode keyCode2 = HidKeyCode.HKC_NoEvent)
        {
            var keyDefine = new KeyDefine(modifier, keyCode1, keyCode2);
            return WriteKeyFunctionToRam(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// 指定したデフォルトのキー割り当て情報をキーリマップする。
        /// </summary>
        /// <param name="primarySecondary">Primary/Secondary情報</param>
        /// <param name="keyPosition">LED割り当て情報</param>
        /// <param name="remapKey">リマップするLED情報</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool WriteKeyFunctionToRam(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, LedKeyPosition remapKey)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The default assignment of remapKey, not keyPosition, is looked up and then written
            // to keyPosition. For example, remapping position A with remapKey B copies B's default
            // function onto A. If the default tables are null, the lookup returns false and
            // nothing is sent; an out-of-range remapKey or an unknown sub-command throws before
            // any transfer.
            var keyDefine = new KeyDefine();
            var success = ReadDefaultKeyFunction(primarySecondary, remapKey, ref keyDefine);
            if (success)
            {
                success = WriteKeyFunctionToRam(primarySecondary, keyPosition, keyDefine);
            }

            return success;
        }

        /// <summary>
        /// 指定したHIDキーに割り当てる。
        /// </summary>
        /// <param name="primarySecondary">Primary/Secondary情報</param>
        /// <param name="keyPosition">LED割り当て情報</param>
        /// <param name="keyCode">割り当てるHID Key</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool WriteKeyFunctionToRam(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, HidKeyCode keyCode)
        {
            // The key code is sent with Modifier.None through the shared KeyDefine write path.
            var keyDefine = new KeyDefine(Modifier.None, keyCode);
            return WriteKeyFunctionToRam(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// 指定したHIDコンシューマコードに割り当てる。
        /// </summary>
        /// <param name="primarySecondary">Primary/Secondary情報</param>
        /// <param name="keyPosition">LED割り当て情報</param>
        /// <param name="consumerCode">割り当てるHIDコンシューマコード情報</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool WriteKeyFunctionToRam(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, HidConsumerCode consumerCode)
        {
            // Consumer codes go through their own KeyDefine constructor overload before taking the
            // same write path as keyboard codes.
            var keyDefine = new KeyDefine(consumerCode);
            return WriteKeyFunctionToRam(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// 指定したマクロ番号にキーを割り当てる
        /// </summary>
        /// <param name="primarySecondary">Primary/Secondary情報</param>
        /// <param name="keyPosition">LED割り当て情報</param>
        /// <param name="macroNumber">割り当てるマクロ番号情報</param>
        /// <returns></returns>
        public bool WriteKeyFunctionToRam(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, byte macroNumber)
        {
            // A KeyDefine is built from the macro number and sent through the common write path.
            // The result follows the same transfer-then-response rule as the other writes.
            var keyDefine = new KeyDefine(macroNumber);
            return WriteKeyFunctionToRam(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// 指定したマウスホイールの方向を割り当てる
        /// </summary>
        /// <param name="primarySecondary">Primary/Secondary情報</param>
        /// <param name="keyPosition">LED割り当て情報</param>
        /// <param name="scroll">割り当てるマウスホイールの方向情報</param>
        /// <returns></returns>
        public bool WriteKeyFunctionToRam(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, MouseWheelScroll scroll)
        {
            // The wheel direction becomes a KeyDefine and is written like any other key
            // assignment.
            var keyDefine = new KeyDefine(scroll);
            return WriteKeyFunctionToRam(primarySecondary, keyPosition, keyDefine);
        }

        /// <summary>
        /// レポートレートを設定する。
        /// 送信を試みた結果、デバイスが対応しない値の場合はデバイスに設定可能な値に修正され、修正された値が代入される。
        /// </summary>
        /// <param name="reportRate">レポートレート</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool SetReportRate(ReportRate reportRate)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The requested rate is placed in the report, and the device's reply is read back into
            // request.ReportRate.
            var request = new ReportRateFeatureReport(reportRate);
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (success)
            {
                reportRate = request.ReportRate;
            }

            return success;
        }

        /// <summary>
        /// 現在設定状態のレポートレートを取得する
        /// </summary>
        /// <param name="reportRate">レポートレートが代入されるパラメータへの参照渡し</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool GetReportRate(ref ReportRate reportRate)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The parameterless report form reads the active rate, whereas GetReportRateDefault
            // passes the string "Default" to the same report type.
            var request = new ReportRateFeatureReport();
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (success)
            {
                reportRate = request.ReportRate;
            }

            return success;
        }

        /// <summary>
        /// デフォルト設定状態のレポートレートを取得する
        /// </summary>
        /// <param name="reportRate">レポートレートが代入されるパラメータへの参照渡し</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool GetReportRateDefault(ref ReportRate reportRate)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var request = new ReportRateFeatureReport("Default");
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (success)
            {
                // Like the other report-rate methods, this one does not examine the response
                // command; only the transfer result decides the return value.
                reportRate = request.ReportRate;
            }

            return success;
        }


        
        /// <summary>
        /// E-KeyのUSBキーER時の戻りモードを
        /// 設定する。
        /// </summary>
        /// <param name="mode">E-Key USBキーER時の戻りモードの設定値</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool SetEKeyMode(EKeyMode mode)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // None together with the mode writes the E-Key setting. The call passes 100 as the
            // second SetAndGetFeature argument, and GetEKeyMode sends AP with the same report
            // type.
            var request = new EKeyModeFeatureReport(GeneralUsbSubCommand.None, mode);
            var success = _hidDevice.SetAndGetFeature(ref request, 100);
            if (success)
            {
                success = (request.Command.ResponseCommand == ResponseCommand.Success);
            }

            return success;
        }

        /// <summary>
        /// E-KeyのUSBキーER時の戻りモードを取得する。
        /// </summary>
        /// <param name="mode">E-KeyのUSBキーER時の戻りモードが代入される変数への
        /// 参照渡し</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool GetEKeyMode(ref EKeyMode mode)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var request = new EKeyModeFeatureReport(GeneralUsbSubCommand.AP, mode);
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (success)
            {
                // mode is overwritten as soon as the transfer succeeds, before the response
                // command is checked. It can therefore change even when the method returns false.
                mode = request.EKeyMode;
                success = (request.Command.ResponseCommand == ResponseCommand.Success);
            }

            return success;
        }

        /// <summary>
        /// Row1-Column3のキーとRow2-Column3のキーがUSBキーER時の動作を設定する。
        /// </summary>
        /// <param name="mode">Row1-Column3のキーとRow2-Column3のキーがUSBキーER時の動作の設定値</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool SetSixKeyNKeyMode(SixKeyNKeyMode mode)
        {
            var success = false;
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The six-key setting uses the same write pattern as SetEKeyMode: None sub-command,
            // 100 as the extra argument, and a required Success response.
            var request = new SixKeyNKeyModeFeatureReport(GeneralUsbSubCommand.None, mode);
            success = _hidDevice.SetAndGetFeature(ref request, 100);
            if (success)
            {
                success = (request.Command.ResponseCommand == ResponseCommand.Success);
            }

            return success;
        }

        /// <summary>
        /// Row1-Column3のキーとRow2-Column3のキーがUSBキーER時の動作を取得する。
        /// </summary>
        /// <param name="mode">Row1-Column3のキーとRow2-Column3のキーが
        /// USBキーER時の動作の設定値が代入される変数への
        /// 参照渡し</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool GetSixNKeyMode(ref SixKeyNKeyMode mode)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var request = new SixKeyNKeyModeFeatureReport(GeneralUsbSubCommand.AP, mode);
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (success)
            {
                // As in GetEKeyMode, mode is assigned before the response check, so a failed
                // response can still change the caller's value.
                mode = request.KeyMode;
                success = (request.Command.ResponseCommand == ResponseCommand.Success);
            }

            return success;
        }

        /// <summary>
        /// ゲームモード用のディセーブルキーを設定する。
        /// </summary>
        /// <param name="disableKeys">ゲームモードでディセーブルとするキー</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool WriteGameModeDisableKeysToRam(GameModeDisableKey disableKeys)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The flags are bitwise inverted before sending, and ReadGameModeDisableKeysFromRam
            // inverts them back. Callers always work with the same flag sense, while the report
            // carries the complement; for example, a value with a single bit set goes out with
            // every other bit set.
            var request = new GameModeDisableKeysRamFeatureReport(GeneralUsbSubCommand.None, ~disableKeys);
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (success)
            {
                success = (request.Command.ResponseCommand == ResponseCommand.Success);
            }

            return success;
        }

        /// <summary>
        /// ゲームモードのディセーブルキーを取得する。
        /// </summary>
        /// <param name="disableKeys">ゲームモードのディセーブルキーが代入される変数への参照渡し</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool ReadGameModeDisableKeysFromRam(ref GameModeDisableKey disableKeys)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var request = new GameModeDisableKeysRamFeatureReport(GeneralUsbSubCommand.AP, disableKeys);
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (success)
            {
                // The inversion restores the sense that WriteGameModeDisableKeysToRam accepted. As
                // with the other reads, the value is assigned before the response check.
                disableKeys = ~request.DisableKeys;
                success = (request.Command.ResponseCommand == ResponseCommand.Success);
            }

            return success;
        }

        /// <summary>
        /// Fnキーの設定を無効化する。
        /// </summary>
        /// <param name="disabled">キー設定を無効とするかどうか
        /// トゥルー：Fnキーの設定を無効とする、               
        /// デフォルトはtrue</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool SetFnKeyDisabled(bool disabled = true)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // true becomes 1 and false becomes 0 in the report's state byte. GetFnKeyDisabled
            // treats only 1 as disabled.
            var disableState = (byte)(disabled ? 1 : 0);

            var request = new FnKeyStateFeatureReport(GeneralUsbSubCommand.None, disableState);
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (success)
            {
                success = (request.Command.ResponseCommand == ResponseCommand.Success);
            }

            return success;
        }

        /// <summary>
        /// Fnキーの設定の無効フラグの状態を取得する。
        /// </summary>
        /// <param name="disabled">登録キーの無効設定の変数への参照渡し、
        /// トゥルー：設定されているキーの設定を無効とする</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool GetFnKeyDisabled(ref bool disabled)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The state byte is sent as 0 because this is a read; the device's value comes back in
            // DisableState.
            var request = new FnKeyStateFeatureReport(GeneralUsbSubCommand.AP, 0x0);
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (success)
            {
                success = (request.Command.ResponseCommand == ResponseCommand.Success);
                if (success)
                {
                    // Any returned state other than 1 reads as not disabled. The caller's variable
                    // is untouched unless both the transfer and the response succeed.
                    disabled = request.DisableState == 1;
                }
            }

            return success;
        }

        /// <summary>
        /// 登録キーをデフォルトにリセットする。
        /// </summary>
        /// <returns>送受信に成功すれば、True</returns>
        public bool ResetToFactoryDefault()
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The main command All with both sub-commands None requests the reset, and 1600 is
            // passed as the second argument. The PrimaryDefaultKeyDefines and
            // SecondaryDefaultKeyDefines tables held in this object are not changed.
            var request = new GeneralUsbFeatureReport(GeneralUsbMainCommand.All, GeneralUsbSubCommand.None, GeneralUsbSubCommand.None);
            var success = _hidDevice.SetAndGetFeature(ref request, 1600);
            if (success)
            {
                success = (request.Command.ResponseCommand == ResponseCommand.Success);
            }

            return success;
        }

        /// <summary>
        /// キーポジション情報の送信有効化、無効化情報を設定する
        /// </summary>
        /// <param name="enable">有効化するかどうか情報</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool SetKeyPositionInformationReport(bool enable)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The enable flag travels as a sub-command value, AP for enabled and None for
            // disabled. The report's first sub-command, None, marks the call as a write.
            var state = enable ? GeneralUsbSubCommand.AP : GeneralUsbSubCommand.None;

            var request = new KeyPositionInformationReportEnableDisableFeatureReport(GeneralUsbSubCommand.None, state);
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (success)
            {
                success = (request.Command.ResponseCommand == ResponseCommand.Success);
            }

            return success;
        }

        /// <summary>
        /// キーポジション情報の送信有効化、無効化情報を取得する
        /// </summary>
        /// <param name="enable">キーポジション情報の送信有効化、無効化情報が代入される変数への参照渡し</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool GetKeyPositionInformationReport(ref bool enable)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var request = new KeyPositionInformationReportEnableDisableFeatureReport(GeneralUsbSubCommand.AP, GeneralUsbSubCommand.None);
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (success)
            {
                success = (request.Command.ResponseCommand == ResponseCommand.Success);
                if (success)
                {
                    // Only AP counts as enabled; any other returned state reads as disabled.
                    enable = request.State == GeneralUsbSubCommand.AP;
                }
            }

            return success;
        }

        /// <summary>
        /// 外部フラッシュの有無を取得する
        /// </summary>
        /// <param name="exist">外部フラッシュの有無が代入される変数への参照渡し</param>
        /// <returns>送受信に成功すれば、True</returns>
        public bool GetExternalFlashStatusReport(ref bool exist)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var request = new ExternalFlashFeatureReport(GeneralUsbSubCommand.AP);
            // The request is sent with AP as a read, and 1000 is passed as the second argument.
            var success = _hidDevice.SetAndGetFeature(ref request, 1000);
            if (success)
            {
                success = (request.Command.ResponseCommand == ResponseCommand.Success);
                if (success)
                {
                    // The flash flag comes back as a byte, and only 1 means the external flash
                    // exists. exist is left unchanged on any failure.
                    exist = request.ExternalFlash == 1;
                }
            }

            return success;
        }


        #region SleepMode
        /// <summary>
        /// time is updated only when the device also answers Success, but the return value is the
        /// transfer result alone. The method can therefore return true while leaving time
        /// unchanged.
        /// </summary>
        public bool GetSleepMode(ref uint time)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var request = new SleepModeAfterMin();
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (success && request.ResponseCommand == ResponseCommand.Success)
            {
                time = request.SleepTime;
            }

            return success;
        }

        public bool SetSleepMode(uint time)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The requested time goes into the report. Unlike GetSleepMode, here the response
            // command decides the return value, so a completed transfer with a non-Success answer
            // returns false.
            var request = new SleepModeAfterMin(time);
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (success && request.ResponseCommand == ResponseCommand.Success)
            {
                success = true;
            }
            else
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Two exchanges happen here. The device's default sleep time is read first, then written
        /// back as the active time through SetSleepMode, and the method returns true only if both
        /// succeed. time still receives the default when the read succeeds but the write fails.
        /// </summary>
        public bool SetSleepModeDefault(ref uint time)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }
            var request = new SleepModeAfterMin();
            // Setting the first sub-command to Default makes the same parameterless report that
            // GetSleepMode uses return the default time instead.
            request.GeneralUsbSubCommand1 = GeneralUsbSubCommand.Default;
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (success && request.ResponseCommand == ResponseCommand.Success)
            {
                success = SetSleepMode(request.SleepTime);
                time = request.SleepTime;
            }
            else
            {
                success = false;
            }
            return success;
        }

        public bool SetLedOnInSleepMode()
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The LedEnable main command is sent with no sub-commands. Success requires both a
            // completed transfer and a Success response.
            var request = new GeneralUsbFeatureReport(GeneralUsbMainCommand.LedEnable, GeneralUsbSubCommand.None, GeneralUsbSubCommand.None);
            var success = _hidDevice.SetAndGetFeature(ref request);
            if (!success || request.Command.ResponseCommand != ResponseCommand.Success)
            {
                success = false;
            }

            return success;
        }
        #endregion


        /// <summary>
        /// キーボードをリセットする(Messaging Protocol 3.0)。
        /// </summary>
        /// <returns>送受信に成功すれば、True</returns>
        public bool ResetKeyboard()
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            var request = new GeneralUsbFeatureReport(GeneralUsbMainCommand.KeyboardReset, GeneralUsbSubCommand.None, GeneralUsbSubCommand.None);
            // SetFeature is used instead of SetAndGetFeature, and its result is returned directly.
            // No response command is examined, although the device check above still applies.
            return _hidDevice.SetFeature(request);
        }
        #endregion
    }
}
