using System;
using ZensaLix.Hardwares.X12.Defines;

namespace ZensaLix.Hardwares.X12 {
    /// <summary>
    /// This class handels the external request to send feature report, input report and output report.
    /// </summary>
    public class X12HidDevice {
        private readonly IHidDevice _hidDevice;

        public ushort VendorId {
            // Returns 0 when no device was supplied, so callers can check IDs without a null test.
            get { return _hidDevice == null ? (ushort)0 : _hidDevice.VendorId; }
        }

        public ushort ProductId {
            get { return _hidDevice == null ? (ushort)0 : _hidDevice.ProductId; }
        }

        public ushort VersionNumber {
            get { return _hidDevice.VersionNumber; }
        }

        /// <summary>
        /// Use to load Firmware
        /// </summary>
        public string FirmwareFullname { get; private set; }

        /// <summary>
        /// Check if the firmware needs update.
        /// </summary>
        public bool IsFirmwareNeedUpdate {
            get {
                byte low = 0, high = 0;
                // A failed version read reports "no update needed" rather than an error, so
                // callers cannot tell the two apart.
                if (ReadApFirmwareVersion(ref low, ref high) == false) {
                    return false;
                }
                // The first entry newer than the device wins, so the order of the table decides
                // which file is picked when several are newer.
                for (int i = 0; i < firmwares.Length; i++) {
                    // Versions compare as one 16-bit number built from the two bytes: high 0x01
                    // and low 0x03 give 0x0103, which is below 0x0104, so an update is flagged.
                    if (firmwares[i].Version > ((high << 8) + low)) {
                        // Getting this property has a side effect: it sets FirmwareFullname, which
                        // stays unchanged when no update is found.
                        FirmwareFullname = "Firmware\\" + firmwares[i].Filename;
                        return true;
                    }
                }
                return false;
            }

        }

        public struct FIRMWARE {
            public string Filename;
            public ushort Version;
            public FIRMWARE(string filename, ushort version) {
                Filename = filename;
                Version = version;
            }
        }

        /// <summary>
        /// Each entry pairs a file name under the Firmware folder with the 16-bit version it
        /// installs, high byte first.
        /// </summary>
        private static readonly FIRMWARE[] firmwares = {
            new FIRMWARE("Z5_RGB_104.bin", 0x0104)
        };


        private KeyDefine[] _primaryDefaultKeyDefines;

        public KeyDefine[] PrimaryDefaultKeyDefines {
            get { return _primaryDefaultKeyDefines; }
            set { _primaryDefaultKeyDefines = value; }
        }


        private KeyDefine[] _secondaryDefaultKeyDefines;

        public KeyDefine[] SecondaryDefaultKeyDefines {
            get { return _secondaryDefaultKeyDefines; }
            set { _secondaryDefaultKeyDefines = value; }
        }

        /// <summary>
        /// Every device call below depends on IsInitialized, and most return false without touching
        /// their ref outputs when it is false.
        /// </summary>
        public X12HidDevice(IHidDevice hidDevice) {
            _hidDevice = hidDevice;
        }


        /// <summary>
        /// Read IAP code Firmware Version
        /// </summary>
        /// <param name="VersionLow"></param>
        /// <param name="VersionHigh"></param>
        /// <returns></returns>
        public bool ReadIapFirmwareVersion(ref byte VersionLow, ref byte VersionHigh) {
            if (_hidDevice.IsInitialized == false) { return false; }

            // A None subcommand selects the IAP version. The AP subcommand selects the running
            // firmware's version.
            var featureReport = new ReadFirmwareVersionFeatureReport(GeneralUsbSubCommand.None);
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                VersionLow = featureReport.VersionLowByte;
                VersionHigh = featureReport.VersionHighByte;
            }
            return result;

        }

        /// <summary>
        /// Read AP code Firmware Version
        /// </summary>
        /// <param name="VersionLow"></param>
        /// <param name="VersionHigh"></param>
        /// <returns></returns>
        public bool ReadApFirmwareVersion(ref byte VersionLow, ref byte VersionHigh) {
            if (_hidDevice.IsInitialized == false) { return false; }

            var featureReport = new ReadFirmwareVersionFeatureReport(GeneralUsbSubCommand.AP);
            // The AP version read waits longer than the IAP read above.
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 20);
            if (result) {
                VersionLow = featureReport.VersionLowByte;
                VersionHigh = featureReport.VersionHighByte;
            }
            return result;
        }


        /// <summary>
        /// Erase AP Fimware
        /// </summary>
        /// <returns></returns>
        public bool EraseApFirmware() {
            if (_hidDevice.IsInitialized == false) { return false; }

            var featureReport = new EraseApFirmwareFeatureReport();
            // Erasing gets a much longer wait than other reads. Success requires both the transfer
            // and a Success answer from the device.
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 350);
            if (result) {
                // A finished transfer alone is not enough: the device must also report Success.
                result = featureReport.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }


        /// <summary>
        /// Enter IAP mode.
        /// </summary>
        /// <returns></returns>
        public bool EnterIapMode() {
            if (_hidDevice.IsInitialized == false) { return false; }

            var featureReport = new EnterIapModeFeatureReport();
            var result = _hidDevice.SetFeature(featureReport);
            if (result) {
                // The 350 ms pause happens only after a successful send. It gives the device time
                // to switch modes before the caller sends its next request.
                System.Threading.Thread.Sleep(350);
            }
            return result;
        }

        /// <summary>
        /// Ap mode reset mouse.
        /// </summary>
        /// <returns></returns>
        public bool ResetMouse() {
            if (_hidDevice.IsInitialized == false) { return false; }

            // This only sends the request and does not wait for or check a device answer.
            var featureReport = new GeneralUsbFeatureReport(GeneralUsbMainCommand.Reset, GeneralUsbSubCommand.None, GeneralUsbSubCommand.None);
            return _hidDevice.SetFeature(featureReport);
        }



        /// <summary>
        /// Read LedKeyPosition default assigned function.
        /// </summary>
        /// <param name="isPrimary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="keyDefine"></param>
        /// <returns></returns>
        public bool ReadDefaultKeyFunction(bool isPrimary, LedKeyPosition keyPosition, ref KeyDefine keyDefine) {
            bool result = true;

            // This table is fixed in code and does not query the device. LKP_HAND shares the
            // left-click default, and the side buttons share forward and back with the right-side
            // pair.
            switch (keyPosition) {
                case LedKeyPosition.LKP_L:
                    keyDefine.Function = KeyFunction.MouseLeftClick;
                    break;
                case LedKeyPosition.LKP_R:
                    keyDefine.Function = KeyFunction.MouseRightClick;
                    break;
                case LedKeyPosition.LKP_M:
                    keyDefine.Function = KeyFunction.MouseWheelClick;
                    break;
                case LedKeyPosition.LKP_R_FORWARD:
                    keyDefine.Function = KeyFunction.MouseForwardClick;
                    break;
                case LedKeyPosition.LKP_R_BACK:
                    keyDefine.Function = KeyFunction.MouseBackClick;
                    break;
                case LedKeyPosition.LKP_PROFILE_CYCLE_PLUS:
                    keyDefine.Function = KeyFunction.MouseProfileCyclePlus;
                    break;
                case LedKeyPosition.LKP_DPI_CYCLE_PLUS:
                    keyDefine.Function = KeyFunction.MouseDPICyclePlus;
                    break;
                case LedKeyPosition.LKP_HAND:
                    keyDefine.Function = KeyFunction.MouseLeftClick;
                    break;
                case LedKeyPosition.LKP_FORWARD:
                    keyDefine.Function = KeyFunction.MouseForwardClick;
                    break;
                case LedKeyPosition.LKP_BACK:
                    keyDefine.Function = KeyFunction.MouseBackClick;
                    break;
                default:
                    result = false;
                    break;
            }
            // Every known position gets 0xFF in all three parameters. An unknown position returns
            // false and leaves keyDefine unchanged.
            if (result) {
                keyDefine.Parameter1 = 0xFF;
                keyDefine.Parameter2 = 0xFF;
                keyDefine.Parameter3 = 0xFF;
            }

            return result;
        }


        /// <summary>
        /// Read LedKeyPosition key RAM.
        /// This command gets the Key Function according to the LedPosition.
        /// </summary>
        /// <param name="isPrimary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="keyDefine"></param>
        /// <returns></returns>
        public bool ReadKeyFunctionFromRam(bool isPrimary, LedKeyPosition keyPosition, ref KeyDefine keyDefine) {
            if (_hidDevice.IsInitialized == false) { return false; }

            var featureReport = new KeyFunctionRamFeatureReport(keyPosition);
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                // The device returns both slots in one report. isPrimary only chooses which one is
                // copied out.
                keyDefine = isPrimary ? featureReport.PrimaryKeyDefine : featureReport.SecondaryKeyDefine;
            }
            return result;
        }

        /// <summary>
        /// Write LedKeyPosition key function with specified key define.
        /// </summary>
        /// <param name="isPrimary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="keyDefine"></param>
        /// <returns></returns>
        public bool WriteKeyFunctionToRam(bool isPrimary, LedKeyPosition keyPosition, KeyDefine keyDefine) {
            if (_hidDevice.IsInitialized == false) { return false; }

            X12Mode primaryMode = isPrimary ? X12Mode.Enable : X12Mode.Disable;
            X12Mode secondaryMode = isPrimary ? X12Mode.Disable : X12Mode.Enable;

            // The same define goes into both slots. The enable flags decide which slot the device
            // applies: the primary slot when isPrimary is true, otherwise the secondary slot.
            var featureReport = new KeyFunctionRamFeatureReport(keyPosition, primaryMode, keyDefine, secondaryMode, keyDefine);
            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// Write LedKeyPosition key function with specified key function.
        /// </summary>
        /// <param name="isPrimary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="keyFunction"></param>
        /// <returns></returns>
        public bool WriteKeyFunctionToRam(bool isPrimary, LedKeyPosition keyPosition, KeyFunction keyFunction) {
            // The define is built from the function alone. Its parameters come from the KeyDefine
            // constructor.
            KeyDefine keyDefine = new KeyDefine(keyFunction);
            return WriteKeyFunctionToRam(isPrimary, keyPosition, keyDefine);
        }

        /// <summary>
        /// Write LedKeyPosition key define with specified LedKeyPosition default key define.
        /// </summary>
        /// <param name="isPrimary"></param>
        /// <param name="keyPosition"></param>
        /// <param name="remapKey"></param>
        /// <returns></returns>
        public bool WriteKeyFunctionToRam(bool isPrimary, LedKeyPosition keyPosition, LedKeyPosition remapKey) {
            if (_hidDevice.IsInitialized == false) { return false; }

            KeyDefine remapKeyDefine = new KeyDefine();
            // The target key is given the default function of remapKey. If remapKey has no
            // default, nothing is written.
            bool result = ReadDefaultKeyFunction(isPrimary, remapKey, ref remapKeyDefine);
            if (result) {
                result = WriteKeyFunctionToRam(isPrimary, keyPosition, remapKeyDefine);
            }
            return result;
        }
        /// <summary>
        /// Sets the Angle Snap settings.
        /// </summary>
        /// <param name="enable"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public bool SetAngleSnap(bool enable, int angle) {
            if (_hidDevice.IsInitialized == false) { return false; }

            var featureReport = new AngleSnapFeatureReport(enable, angle);
            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// Gets the current Angle Snap settings.
        /// </summary>
        /// <param name="enable"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public bool GetAngleSnap(ref bool enable, ref int angle) {
            if (_hidDevice.IsInitialized == false) { return false; }

            AngleSnapFeatureReport featureReport = new AngleSnapFeatureReport();
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                // Only the exact byte 0x80 counts as enabled. Any other value, including one with
                // extra bits set, reads as disabled.
                enable = featureReport.Enable == 0x80; //bit 7 1:enabled, 0:disabled
                // The angle byte is signed, so 0xFB reads as -5.
                angle = (sbyte)featureReport.Angle;
            }
            return result;
        }
        /// <summary>
        /// Sets the time gap from led off to go to static lighting mode.
        /// </summary>
        /// <param name="sleepTime">The time gap(ms) from led off to go to static lighting mode</param>
        /// <returns></returns>
        public bool SetARGBGotoStaticOffTime(uint sleepTime) {
            if (_hidDevice.IsInitialized == false) { return false; }

            var featureReport = new ARGBGotoStaticOffTimeFeatureReport(sleepTime);
            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// Gets the Time gap from led off to go to static lighing led mode.
        /// </summary>
        /// <param name="sleepTime"></param>
        /// <returns></returns>
        public bool GetARGBGotoStaticOffTime(ref uint sleepTime) {
            if (_hidDevice.IsInitialized == false) { return false; }

            ARGBGotoStaticOffTimeFeatureReport featureReport = new ARGBGotoStaticOffTimeFeatureReport();
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                sleepTime = featureReport.SleepTime;
            }
            return result;
        }
        /// <summary>
        /// Sets the current DPI. LED indicators cannot exceed 7.
        /// </summary>
        /// <param name="enableXY">lock xy by software</param>
        /// <param name="xDPI">x DPI</param>
        /// <param name="yDPI">y DPI.  = x when lock</param>
        /// <param name="led">led = 0~7. cannot exceeds 7</param>
        /// <returns></returns>
        public bool SetDPI(bool enableXY, ushort xDPI, ushort yDPI, byte led) {
            if (_hidDevice.IsInitialized == false) { return false; }

            // Integer division truncates to the device's 50-DPI steps: 1275 is sent as 25 and
            // reads back as 1250.
            xDPI /= 50;
            yDPI /= 50;

            // A true enableXY selects UnlockXY, meaning separate X and Y values; false locks them
            // together.
            var featureReport = new DPIFeatureReport(enableXY ? DPILockMode.UnlockXY : DPILockMode.LockXY, xDPI, yDPI, led);
            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// Gets the current DPI value.
        /// </summary>
        /// <param name="enableXY">lock xy by software</param>
        /// <param name="xDPI">x DPI</param>
        /// <param name="yDPI">y DPI.  = x when lock</param>
        /// <param name="led">DPI LED Indicator.  0000-0111</param>
        /// <returns></returns>
        public bool GetDPI(ref bool enableXY, ref ushort xDPI, ref ushort yDPI, ref byte led) {
            if (_hidDevice.IsInitialized == false) { return false; }

            var featureReport = new DPIFeatureReport();
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                enableXY = featureReport.LockXY == DPILockMode.UnlockXY;
                // Raw steps are scaled back by 50, so a raw 32 reads as 1600 DPI.
                xDPI = (ushort)(featureReport.XDPI * 50);
                yDPI = (ushort)(featureReport.YDPI * 50);
                // The three LED flags are packed as bits: down is 0x01, middle is 0x02 and up is
                // 0x04. Down plus up gives 0x05.
                led = (byte)((featureReport.DPILEDDown == 1 ? 0x01 : 0x00) |
                    (featureReport.DPILEDMiddle == 1 ? 0x02 : 0x00) |
                    (featureReport.DPILEDUp == 1 ? 0x04 : 0x00));
            }
            return result;
        }

        /// <summary>
        /// Sets the report rate.
        /// </summary>
        /// <param name="reportRate"></param>
        /// <param name="_reportRateMS"></param>
        /// <returns></returns>
        public bool SetReportRate(ReportRate reportRate, byte _reportRateMS) {
            if (_hidDevice.IsInitialized == false) { return false; }

            // Both the enum rate and the millisecond byte are sent as given, with no check that
            // they agree.
            var featureReport = new ReportRateFeatureReport(reportRate, _reportRateMS);
            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// Gets the current report rate.
        /// </summary>
        /// <param name="reportRate"></param>
        /// <param name="_reportRateMS"></param>
        /// <returns></returns>
        public bool GetReportRate(ref ReportRate reportRate, ref byte _reportRateMS) {
            if (_hidDevice.IsInitialized == false) { return false; }

            ReportRateFeatureReport featureReport = new ReportRateFeatureReport();
            // This read waits longer than most other reads.
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 10);
            if (result) {
                reportRate = featureReport.ReportRate;
                _reportRateMS = featureReport.ReportRateMS;
            }
            return result;
        }

        /// <summary>
        /// Sets the LOD calibration command.
        /// </summary>
        /// <param name="command">LOD calibration command</param>
        /// <returns></returns>
        public bool SetLODCalibration(LODCalibrationCommand command) {
            if (_hidDevice.IsInitialized == false) { return false; }

            var featureReport = new LODCalibrationFeatureReport(command);
            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// Gets the current LOD calibration settings.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="lod0"></param>
        /// <param name="lod0Min"></param>
        /// <param name="lod0Max"></param>
        /// <param name="lod1"></param>
        /// <param name="lod1Min"></param>
        /// <param name="lod1Max"></param>
        /// <returns></returns>
        public bool GetLODCalibration(ref LODCalibrationCommand command, ref byte lod0, ref byte lod0Min, ref byte lod0Max, ref byte lod1, ref byte lod1Min, ref byte lod1Max) {
            if (_hidDevice.IsInitialized == false) { return false; }

            LODCalibrationFeatureReport featureReport = new LODCalibrationFeatureReport();
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                command = featureReport.Command;
                lod0 = featureReport.LOD0_DATA;
                lod0Min = featureReport.LOD0_DATA_min;
                lod0Max = featureReport.LOD0_DATA_max;
                lod1 = featureReport.LOD1_DATA;
                lod1Min = featureReport.LOD1_DATA_min;
                lod1Max = featureReport.LOD1_DATA_max;
            }
            return result;
        }

        /// <summary>
        /// Sets the current LOD calibration function
        /// Enables setting of LOD function and lift off distance values.
        /// </summary>
        /// <param name="lod0Enable"></param>
        /// <param name="lod0LeaveValue"></param>
        /// <param name="lod1Enable"></param>
        /// <param name="lod1LeaveValue"></param>
        /// <returns></returns>
        public bool SetLODFunction(bool lod0Enable, byte lod0LeaveValue, bool lod1Enable, byte lod1LeaveValue) {
            if (_hidDevice.IsInitialized == false) { return false; }

            // Each distance uses its own enable flag, so one can be on while the other is off.
            var lod0 = lod0Enable ? X12Mode.Enable : X12Mode.Disable;
            var lod1 = lod1Enable ? X12Mode.Enable : X12Mode.Disable;

            var featureReport = new LODFunctionFeatureReport(lod0, lod0LeaveValue, lod1, lod1LeaveValue);
            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// Gets the current LOD calibration function setting
        /// </summary>
        /// <param name="lod0Enable"></param>
        /// <param name="lod0LeaveValue"></param>
        /// <param name="lod1Enable"></param>
        /// <param name="lod1LeaveValue"></param>
        /// <returns></returns>
        public bool GetLODFunction(ref bool lod0Enable, ref byte lod0LeaveValue, ref bool lod1Enable, ref byte lod1LeaveValue) {
            if (_hidDevice.IsInitialized == false) { return false; }

            LODFunctionFeatureReport featureReport = new LODFunctionFeatureReport();
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                // Any value other than Enable reads as false.
                lod0Enable = featureReport.LOD0 == X12Mode.Enable;
                lod1Enable = featureReport.LOD1 == X12Mode.Enable;
                lod0LeaveValue = featureReport.LOD0LeaveValue;
                lod1LeaveValue = featureReport.LOD1LeaveValue;
            }
            return result;
        }

        /// <summary>
        /// Sets the DPI key stage setting values and the current stage.
        /// </summary>
        /// <param name="enableXY"></param>
        /// <param name="length"></param>
        /// <param name="current"></param>
        /// <returns></returns>
        public bool SetDPIKeyStage(bool enableXY, byte length, byte current = 0) {
            if (_hidDevice.IsInitialized == false) { return false; }

            // current defaults to 0, so a caller that passes only the stage count also resets the
            // active stage to 0.
            var featureReport = new DPIKeyStageFeatureReport(enableXY ? DPILockMode.UnlockXY : DPILockMode.LockXY, length, current);
            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// Gets the current DPI key stage settings.
        /// </summary>
        /// <param name="enableXY"></param>
        /// <param name="length"></param>
        /// <param name="current"></param>
        /// <returns></returns>
        public bool GetDPIKeyStage(ref bool enableXY, ref byte length, ref byte current) {
            if (_hidDevice.IsInitialized == false) { return false; }

            DPIKeyStageFeatureReport featureReport = new DPIKeyStageFeatureReport();
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                enableXY = featureReport.LockXY == DPILockMode.UnlockXY;
                length = featureReport.Length;
                current = featureReport.Current;
            }
            return result;
        }

        /// <summary>
        /// Sets DPI key Y value of the sniper and stages.
        /// </summary>
        /// <param name="sniper"></param>
        /// <param name="stage1"></param>
        /// <param name="stage2"></param>
        /// <param name="stage3"></param>
        /// <param name="stage4"></param>
        /// <param name="stage5"></param>
        /// <returns></returns>
        public bool SetDPIKeyStageY(ushort sniper, ushort stage1, ushort stage2, ushort stage3, ushort stage4, ushort stage5) {
            if (_hidDevice.IsInitialized == false) { return false; }

            // Each value is truncated to 50-DPI steps, so 825 is stored as 16 and reads back as
            // 800.
            sniper /= 50;
            stage1 /= 50;
            stage2 /= 50;
            stage3 /= 50;
            stage4 /= 50;
            stage5 /= 50;

            var featureReport = new DPIKeyStageYFeatureReport(sniper, stage1, stage2, stage3, stage4, stage5);
            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// Gets the Key Y DPI values for all stages and sniper. Values are expressed in 50-DPI resolution.
        /// </summary>
        /// <param name="sniper"></param>
        /// <param name="stage1"></param>
        /// <param name="stage2"></param>
        /// <param name="stage3"></param>
        /// <param name="stage4"></param>
        /// <param name="stage5"></param>
        /// <returns></returns>
        public bool GetDPIKeyStageY(ref ushort sniper, ref ushort stage1, ref ushort stage2, ref ushort stage3, ref ushort stage4, ref ushort stage5) {
            if (_hidDevice.IsInitialized == false) { return false; }

            DPIKeyStageYFeatureReport featureReport = new DPIKeyStageYFeatureReport();
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                // Raw steps are multiplied back to DPI: a raw 16 gives 800.
                sniper = (ushort)(featureReport.Sniper * 50);
                stage1 = (ushort)(featureReport.Stage1 * 50);
                stage2 = (ushort)(featureReport.Stage2 * 50);
                stage3 = (ushort)(featureReport.Stage3 * 50);
                stage4 = (ushort)(featureReport.Stage4 * 50);
                stage5 = (ushort)(featureReport.Stage5 * 50);
            }
            return result;
        }

        /// <summary>
        /// Sets DPI key X value of the sniper and stages.
        /// </summary>
        /// <param name="sniper"></param>
        /// <param name="stage1"></param>
        /// <param name="stage2"></param>
        /// <param name="stage3"></param>
        /// <param name="stage4"></param>
        /// <param name="stage5"></param>
        /// <returns></returns>
        public bool SetDPIKeyStageX(ushort sniper, ushort stage1, ushort stage2, ushort stage3, ushort stage4, ushort stage5) {
            if (_hidDevice.IsInitialized == false) { return false; }

            // Same 50-DPI truncation as the Y stages. X and Y are written by separate reports.
            sniper /= 50;
            stage1 /= 50;
            stage2 /= 50;
            stage3 /= 50;
            stage4 /= 50;
            stage5 /= 50;

            var featureReport = new DPIKeyStageXFeatureReport(sniper, stage1, stage2, stage3, stage4, stage5);
            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// Gets the Key X DPI values for all stages and sniper. Values are expressed in 50-DPI resolution.
        /// </summary>
        /// <param name="sniper"></param>
        /// <param name="stage1"></param>
        /// <param name="stage2"></param>
        /// <param name="stage3"></param>
        /// <param name="stage4"></param>
        /// <param name="stage5"></param>
        /// <returns></returns>
        public bool GetDPIKeyStageX(ref ushort sniper, ref ushort stage1, ref ushort stage2, ref ushort stage3, ref ushort stage4, ref ushort stage5) {
            if (_hidDevice.IsInitialized == false) { return false; }

            DPIKeyStageXFeatureReport featureReport = new DPIKeyStageXFeatureReport();
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                sniper = (ushort)(featureReport.Sniper * 50);
                stage1 = (ushort)(featureReport.Stage1 * 50);
                stage2 = (ushort)(featureReport.Stage2 * 50);
                stage3 = (ushort)(featureReport.Stage3 * 50);
                stage4 = (ushort)(featureReport.Stage4 * 50);
                stage5 = (ushort)(featureReport.Stage5 * 50);
            }
            return result;
        }

        /// <summary>
        /// Sets the sensor calibration start.
        /// </summary>
        /// <param name="minimumLength"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool SetSensorCalibrationStart(uint minimumLength, uint timeout) {
            if (_hidDevice.IsInitialized == false) { return false; }

            // The device stores (length / 2) - 1, so 10 is sent as 4 and an odd 11 also becomes 4.
            // Any value below 2 wraps in uint arithmetic and reaches the byte as 0xFF.
            byte length = (byte)(minimumLength / 2 - 1);
            // The device stores timeout * 2 - 1, so 5 is sent as 9. A timeout of 0 wraps to 0xFF,
            // and values above 128 lose their high bits in the byte cast.
            byte _timeout = (byte)(timeout * 2 - 1);

            var featureReport = new SensorCalibrationStartFeatureReport(length, _timeout);
            return _hidDevice.SetFeature(featureReport);
        }
        /// <summary>
        /// Gets the sensor calibration start settings.
        /// </summary>
        /// <param name="minimumLength"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool GetSensorCalibrationStart(ref uint minimumLength, ref uint timeout) {
            if (_hidDevice.IsInitialized == false) { return false; }

            SensorCalibrationStartFeatureReport featureReport = new SensorCalibrationStartFeatureReport();
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                // This inverts the encoding used when setting: a stored 4 gives (4 + 1) * 2 = 10.
                minimumLength = (uint)(featureReport.MinimumLength + 1) * 2;
                // A stored 9 gives (9 + 1) / 2 = 5. An even stored value rounds down, so 8 also
                // reads back as 4.
                timeout = (uint)(featureReport.Timeout + 1) / 2;
            }
            return result;
        }
        /// <summary>
        /// Gets the sensor calibration state
        /// </summary>
        /// <param name="state"></param>
        /// <param name="surfaceQuality"></param>
        /// <returns></returns>
        public bool GetSensorCalibrationState(ref SensorCalibrationState state, ref byte surfaceQuality) {
            if (_hidDevice.IsInitialized == false) { return false; }

            SensorCalibrationStateFeatureReport featureReport = new SensorCalibrationStateFeatureReport();
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                state = featureReport.State;
                surfaceQuality = featureReport.SurfaceQuality;
            }
            return result;
        }
        /// <summary>
        /// Exits sensor calibration mode. 
        /// </summary>
        /// <returns></returns>
        public bool SetSensorCalibrationStop() {
            if (_hidDevice.IsInitialized == false) { return false; }

            // Stop always sends NoAction; other stop modes are only ever read back.
            var featureReport = new SensorCalibrationStopFeatureReport(SensorCalibrationStopMode.NoAction);
            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// Gets the current sensor calibration result stop mode.
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public bool GetSensorCalibrationStop(ref SensorCalibrationStopMode mode) {
            if (_hidDevice.IsInitialized == false) { return false; }

            SensorCalibrationStopFeatureReport featureReport = new SensorCalibrationStopFeatureReport();
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                mode = featureReport.Mode;
            }
            return result;
        }

        /// <summary>
        /// Reports calibrated value of surface quality
        /// </summary>
        /// <param name="rawDataThreshold"></param>
        /// <param name="min_SQ_Run"></param>
        /// <returns></returns>
        public bool GetSensorCalibrationValid(ref byte rawDataThreshold, ref byte min_SQ_Run) {
            if (_hidDevice.IsInitialized == false) { return false; }

            SensorCalibrationValidFeatureReport featureReport = new SensorCalibrationValidFeatureReport();
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                rawDataThreshold = featureReport.RawDataThreshold;
                min_SQ_Run = featureReport.Min_SQ_Run;
            }
            return result;
        }

        /// <summary>
        /// Sets sensor calibration values for LOD and surface quality.
        /// </summary>
        /// <param name="rawDataThreshold"></param>
        /// <param name="min_SQ_Run"></param>
        /// <param name="liftCutOffHeight"></param>
        /// <returns></returns>
        public bool SetSensorLiftCutFunction(byte rawDataThreshold, byte min_SQ_Run, byte liftCutOffHeight) {
            if (_hidDevice.IsInitialized == false) { return false; }

            var featureReport = new SensorLiftCutFunctionFeatureReport(rawDataThreshold, min_SQ_Run, liftCutOffHeight);
            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// Gets sensor calibration values for LOD and surface quality.
        /// </summary>
        /// <param name="rawDataThreshold"></param>
        /// <param name="min_SQ_Run"></param>
        /// <param name="liftCutOffHeight"></param>
        /// <returns></returns>
        public bool GetSensorLiftCutFunction(ref byte rawDataThreshold, ref byte min_SQ_Run, ref byte liftCutOffHeight) {
            if (_hidDevice.IsInitialized == false) { return false; }

            SensorLiftCutFunctionFeatureReport featureReport = new SensorLiftCutFunctionFeatureReport();
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                rawDataThreshold = featureReport.RawDataThreshold;
                min_SQ_Run = featureReport.Min_SQ_Run;
                liftCutOffHeight = featureReport.LiftCutOffHeight;
            }
            return result;
        }

        /// <summary>
        /// Reads the configuration of bootloader.
        /// </summary>
        /// <param name="iapSize"></param>
        /// <param name="apSize"></param>
        /// <param name="sectorSize"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public bool ReadConfiguration(out ushort iapSize, out ushort apSize, out ushort sectorSize, out ushort pageSize) {
            // Outputs are zeroed first, so they stay zero whenever the read fails or the device's
            // answer is not Success.
            iapSize = 0;
            apSize = 0;
            sectorSize = 0;
            pageSize = 0;

            if (_hidDevice.IsInitialized == false) { return false; }

            ReadConfigurationFeatureReport featureReport = new ReadConfigurationFeatureReport();
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result && featureReport.ResponseCommand == ResponseCommand.Success) {
                iapSize = featureReport.IAPSize;
                apSize = featureReport.APMaxSize;
                sectorSize = featureReport.SectorSize;
                pageSize = featureReport.PageSize;
            }
            // The return value reflects only the transfer. A completed transfer with a non-Success
            // answer returns true with all sizes still zero.
            return result;
        }

        /// <summary>
        /// Disable the Fn key.
        /// </summary>
        /// <param name="disabled">set true, let the Fn key failure, else disabled= false</param>
        /// <returns></returns>
        public bool SetFnKeyDisabled(bool disabled = true) {
            if (_hidDevice.IsInitialized == false) { return false; }

            // 1 disables the Fn key and 0 enables it. A None subcommand marks this as a write.
            var value = (byte)(disabled ? 0x01 : 0x00);
            var featureReport = new FnKeyStateFeatureReport(GeneralUsbSubCommand.None, value);
            // The reply is read back so the device's Success answer can be checked, not just the
            // transfer.
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                result = featureReport.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }

        /// <summary>
        /// Get the Fn key state.
        /// </summary>
        /// <param name="disabled">state can be read from mouse, true: disabled, false: not disabled</param>
        /// <returns></returns>
        public bool GetFnKeyDisabled(ref bool disabled) {
            if (_hidDevice.IsInitialized == false) { return false; }

            // The AP subcommand marks this as a read; the value byte is ignored.
            var featureReport = new FnKeyStateFeatureReport(GeneralUsbSubCommand.AP, 0x00);
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                result = featureReport.Command.ResponseCommand == ResponseCommand.Success;
                if (result) {
                    // Only a state of exactly 1 counts as disabled.
                    disabled = featureReport.DisableState == 1;
                }
            }
            return result;
        }


        /// <summary>
        /// Reset the mouse all parameter to factory default
        /// </summary>
        /// <returns></returns>
        public bool ResetToFactoryDefault() {
            if (_hidDevice.IsInitialized == false) { return false; }

            // This sends the reset without confirming it. Use GetResetToFactoryDefault to read the
            // outcome.
            var featureReport = new GeneralUsbFeatureReport(GeneralUsbMainCommand.FactoryReset, GeneralUsbSubCommand.None, GeneralUsbSubCommand.None);
            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// read the reset state
        /// </summary>
        /// <returns></returns>
        public bool GetResetToFactoryDefault() {
            if (_hidDevice.IsInitialized == false) { return false; }

            var featureReport = new GeneralUsbFeatureReport(GeneralUsbMainCommand.FactoryReset, GeneralUsbSubCommand.None, GeneralUsbSubCommand.None);
            // Header2 set to 0x01 turns the factory-reset command into a query of reset state.
            // Without it, this would send the same report as ResetToFactoryDefault.
            featureReport.Command.Header2 = 0x01;
            // The longer wait here allows for a reset that may still be in progress. Success means
            // both that the transfer worked and that the device answered Success.
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 1000);
            if (result) {
                result = featureReport.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }

        /// <summary>
        /// Set Key position information report control feature
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        public bool SetKeyPositionInformationReport(bool enable) {
            if (_hidDevice.IsInitialized == false) { return false; }

            // The AP subcommand value doubles as the "enabled" state and None as "disabled"; the
            // same values are used when reading.
            var state = enable ? GeneralUsbSubCommand.AP : GeneralUsbSubCommand.None;
            var featureReport = new KeyPositionInformationReportEnableDisableFeatureReport(GeneralUsbSubCommand.None, state);
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                result = featureReport.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }

        /// <summary>
        /// Get Key position information report control feature
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        public bool GetKeyPositionInformationReport(ref bool enable) {
            if (_hidDevice.IsInitialized == false) { return false; }

            // AP in the first position requests a read. In a set, None goes in that position.
            KeyPositionInformationReportEnableDisableFeatureReport featureReport = new KeyPositionInformationReportEnableDisableFeatureReport(GeneralUsbSubCommand.AP, GeneralUsbSubCommand.None);
            var result = _hidDevice.SetAndGetFeature(ref featureReport, 5);
            if (result) {
                result = featureReport.Command.ResponseCommand == ResponseCommand.Success;
                if (result) {
                    // Anything other than AP reads as disabled.
                    enable = featureReport.State == GeneralUsbSubCommand.AP;
                }
            }
            return result;
        }


    }
}
