/*
 * Wraps an IHidDevice and turns each mouse setting, key mapping, sensor calibration step and
 * firmware maintenance step into HID feature reports. Nearly every method follows one pattern:
 * return false at once if the device is not initialized, build a typed report, then either send it
 * with SetFeature or exchange it with SetAndGetFeature, and on success copy the report's fields
 * into the caller's ref or out parameters. Some methods also require the device's ResponseCommand
 * to be Success. Unit conversions happen here: DPI travels in steps of 50, and calibration length
 * and timeout use an offset encoding. The class holds little state: the wrapped device, two
 * settable default key define arrays, and FirmwareFullname, which is set as a side effect of
 * IsFirmwareNeedUpdate.
 */
using ZensaLix.Hardwares.X15.Defines;
using System;

namespace ZensaLix.Hardwares.X15
{
    public class X15HidDevice
    {
        /// <summary>
        /// Table of bundled firmware images, scanned in order by IsFirmwareNeedUpdate, where the
        /// first entry newer than the running version wins. Versions use the same
        /// high-byte/low-byte packing as the device, so 0x0104 means high byte 1, low byte 4.
        /// </summary>
        private static readonly FIRMWARE[] firmwares = {
            new FIRMWARE("Z5_RGB_104.bin", 0x0104)
        };

        /// <summary>
        /// Pairs a firmware file name with the 16-bit version it contains.
        /// </summary>
        public struct FIRMWARE
        {
            public string Filename;
            public ushort Version;

            public FIRMWARE(string filename, ushort version)
            {
                this.Filename = filename;
                this.Version = version;
            }
        }

        /// <summary>
        /// Every device call goes through this instance.
        /// </summary>
        private readonly IHidDevice _hidDevice;

        /// <summary>
        /// The null-conditional plus ?? 0 lets these two IDs report 0 instead of throwing when no
        /// device was supplied.
        /// </summary>
        public ushort VendorId => this._hidDevice?.VendorId ?? 0;
        public ushort ProductId => this._hidDevice?.ProductId ?? 0;

        public ushort VersionNumber => this._hidDevice.VersionNumber;

        /// <summary>
        /// Stays null until IsFirmwareNeedUpdate finds a newer image, and is not cleared by later
        /// calls that find none.
        /// </summary>
        public string FirmwareFullname { get; private set; } = null;

        /// <summary>
        /// Each read of this property queries the device. It returns false both when the version
        /// read fails and when no table entry is newer.
        /// </summary>
        public bool IsFirmwareNeedUpdate
        {
            get
            {
                byte VersionLow = 0, VersionHigh = 0;
                // The AP version read is used here, not the IAP one.
                if (this.ReadApFirmwareVersion(ref VersionLow, ref VersionHigh))
                {
                    for (int i = 0; i < X15HidDevice.firmwares.Length; i++)
                    {
                        // The two bytes are packed as (high << 8) + low. A device at 1.3 gives
                        // 0x0103, which is below 0x0104, so an update is reported. A device
                        // already at 0x0104 gives no update.
                        if (X15HidDevice.firmwares[i].Version > ((VersionHigh<<8)+VersionLow))
                        {
                            // Builds a relative path by putting the Firmware folder in front of
                            // the table's file name, for example Firmware\Z5_RGB_104.bin.
                            this.FirmwareFullname = "Firmware\\" + X15HidDevice.firmwares[i].Filename;
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Backing field for PrimaryDefaultKeyDefines. The setter stores the given array reference
        /// as is, and nothing in this class reads it.
        /// </summary>
        private KeyDefine[] _primaryDefaultKeyDefines;
        public KeyDefine[] PrimaryDefaultKeyDefines
        {
            get { return this._primaryDefaultKeyDefines; }
            set
            {
                this._primaryDefaultKeyDefines = value;
            }
        }
        /// <summary>
        /// Backing field for SecondaryDefaultKeyDefines, stored in the same way as the primary
        /// array.
        /// </summary>
        private KeyDefine[] _secondaryDefaultKeyDefines;
        public KeyDefine[] SecondaryDefaultKeyDefines
        {
            get { return this._secondaryDefaultKeyDefines; }
            set
            {
                this._secondaryDefaultKeyDefines = value;
            }
        }

        public X15HidDevice(IHidDevice hidDevice)
        {
            this._hidDevice = hidDevice;
        }

        /// <summary>
        /// Reads the version through the GeneralUsbSubCommand.None variant of the report, while
        /// ReadApFirmwareVersion uses the AP variant and a larger second argument, 10 instead of 5.
        /// The ref outputs are only written on success, so callers should start from known values.
        /// </summary>
        public bool ReadIapFirmwareVersion(ref byte VersionLow, ref byte VersionHigh)
        {
            if (!this._hidDevice.IsInitialized) return false;
            ReadFirmwareVersionFeatureReport report = new ReadFirmwareVersionFeatureReport(GeneralUsbSubCommand.None);
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 5);
            if (result)
            {
                VersionLow = report.VersionLowByte;
                VersionHigh = report.VersionHighByte;
            }
            return result;
        }

        /// <summary>
        /// This is the version that IsFirmwareNeedUpdate compares against the firmware table.
        /// </summary>
        public bool ReadApFirmwareVersion(ref byte VersionLow, ref byte VersionHigh)
        {
            if (!this._hidDevice.IsInitialized) return false;
            ReadFirmwareVersionFeatureReport report = new ReadFirmwareVersionFeatureReport(GeneralUsbSubCommand.AP);
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 10);
            if (result)
            {
                VersionLow = report.VersionLowByte;
                VersionHigh = report.VersionHighByte;
            }
            return result;
        }

        /// <summary>
        /// Succeeds only if the exchange works and the device answers Success. The exchange gets a
        /// second argument of 350, far larger than most reads here.
        /// </summary>
        public bool EraseApFirmware()
        {
            if (!this._hidDevice.IsInitialized) return false;
            EraseApFirmwareFeatureReport report = new EraseApFirmwareFeatureReport();
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 350);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }

        /// <summary>
        /// Sends the request without reading a reply. After a successful send it blocks the calling
        /// thread for 350 ms before returning, so any call the caller makes next comes after that
        /// pause.
        /// </summary>
        public bool EnterIapMode()
        {
            if (!this._hidDevice.IsInitialized) return false;
            EnterIapModeFeatureReport report = new EnterIapModeFeatureReport();
            bool result;
            result = this._hidDevice.SetFeature(report);
            if (result)
            {
                System.Threading.Thread.Sleep(350);
            }
            return result;
        }

        /// <summary>
        /// Fire-and-forget: only the transport result is returned, and no device response is
        /// checked.
        /// </summary>
        public bool ResetMouse()
        {
            if (!this._hidDevice.IsInitialized) return false;
            GeneralUsbFeatureReport report = new GeneralUsbFeatureReport(GeneralUsbMainCommand.Reset, GeneralUsbSubCommand.None, GeneralUsbSubCommand.None);
            bool result;
            result = this._hidDevice.SetFeature(report);
            return result;
        }

        /// <summary>
        /// Makes no device call, so it works even when the device is not initialized. It maps a
        /// physical key position to the function that key has by default. Positions that are not
        /// listed leave keyDefine untouched and return false. For listed positions all three
        /// parameters are set to 0xFF. For example, LKP_FORWARD gives MouseForwardClick with
        /// parameters 0xFF, 0xFF, 0xFF.
        /// </summary>
        public bool ReadDefaultKeyFunction(bool isPrimary, LedKeyPosition keyPosition, ref KeyDefine keyDefine)
        {
            bool result = true;

            switch (keyPosition)
            {
                case LedKeyPosition.LKP_L:
                    keyDefine.Function = KeyFunction.MouseLeftClick;
                    break;
                case LedKeyPosition.LKP_R:
                    keyDefine.Function = KeyFunction.MouseRightClick;
                    break;
                case LedKeyPosition.LKP_M:
                    keyDefine.Function = KeyFunction.MouseWheelClick;
                    break;
                case LedKeyPosition.LKP_TL:
                    keyDefine.Function = KeyFunction.MouseTLClick;
                    break;
                case LedKeyPosition.LKP_TR:
                    keyDefine.Function = KeyFunction.MouseTRClick;
                    break;
                case LedKeyPosition.LKP_PROFILE_CYCLE_PLUS:
                    keyDefine.Function = KeyFunction.MouseProfileCyclePlus;
                    break;
                case LedKeyPosition.LKP_DPI_CYCLE_PLUS:
                    keyDefine.Function = KeyFunction.MouseDPICyclePlus;
                    break;
                case LedKeyPosition.LKP_R_SIDE_KEY:
                    keyDefine.Function = KeyFunction.RGB_Button;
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

            // The parameters are only overwritten for a known position, so a failed lookup leaves
            // the caller's struct as it was.
            if (result)
            {
                keyDefine.Parameter1 = 0xFF;
                keyDefine.Parameter2 = 0xFF;
                keyDefine.Parameter3 = 0xFF;
            }

            return result;
        }
        /// <summary>
        /// One exchange returns both the primary and the secondary definition for the key. Neither
        /// ref output is touched if the exchange fails.
        /// </summary>
        public bool ReadKeyFunctionFromRam(LedKeyPosition keyPosition, ref KeyDefine keyDefine, ref KeyDefine keyDefineSec)
        {
            if (!this._hidDevice.IsInitialized) return false;
            {
                KeyFunctionRamFeatureReport report = new KeyFunctionRamFeatureReport(keyPosition);

                bool result;
                result = this._hidDevice.SetAndGetFeature(ref report, 5);
                if (result)
                {
                    keyDefine = report.PrimaryKeyDefine;
                    keyDefineSec = report.SecondaryKeyDefine;
                }

                return result;
            }
        }
        /// <summary>
        /// Writes the same keyDefine into both slots of the report, but marks only the chosen slot
        /// Enable and the other Disable. With isPrimary true, the primary slot is Enable and the
        /// secondary is Disable.
        /// </summary>
        public bool WriteKeyFunctionToRam(bool isPrimary, LedKeyPosition keyPosition, KeyDefine keyDefine)
        {
            if (!this._hidDevice.IsInitialized) return false;

            X15Mode enable = isPrimary ? X15Mode.Enable : X15Mode.Disable;
            X15Mode disable = isPrimary ? X15Mode.Disable : X15Mode.Enable;

            KeyFunctionRamFeatureReport report = new KeyFunctionRamFeatureReport(keyPosition, enable, keyDefine, disable, keyDefine);

            bool result;
            result = this._hidDevice.SetFeature(report);

            return result;
        }
        /// <summary>
        /// Unlike the single-define overload, both slots are marked Enable and each gets its own
        /// definition, so both are set in one report.
        /// </summary>
        public bool WriteKeyFunctionToRam2Define(LedKeyPosition keyPosition, KeyDefine keyDefine, KeyDefine keyDefine2)
        {
            if (!this._hidDevice.IsInitialized) return false;

            X15Mode primaryMode = X15Mode.Enable;
            X15Mode secondaryMode = X15Mode.Enable;

            KeyFunctionRamFeatureReport report = new KeyFunctionRamFeatureReport(keyPosition, primaryMode, keyDefine, secondaryMode, keyDefine2);

            bool result;
            result = this._hidDevice.SetFeature(report);

            return result;
        }
        /// <summary>
        /// Convenience overload that wraps a bare KeyFunction in a KeyDefine and then takes the
        /// single-define path.
        /// </summary>
        public bool WriteKeyFunctionToRam(bool isPrimary, LedKeyPosition keyPosition, KeyFunction keyFunction)
        {
            KeyDefine keyDefine = new KeyDefine(keyFunction);
            return this.WriteKeyFunctionToRam(isPrimary, keyPosition, keyDefine);
        }
        /// <summary>
        /// Remaps by copying a key's default function: it looks up remapKey in
        /// ReadDefaultKeyFunction and writes the result to keyPosition. If remapKey has no default,
        /// it returns false without sending anything.
        /// </summary>
        public bool WriteKeyFunctionToRam(bool isPrimary, LedKeyPosition keyPosition, LedKeyPosition remapKey)
        {
            if (!this._hidDevice.IsInitialized) return false;

            KeyDefine keyDefine = new KeyDefine();
            bool result = this.ReadDefaultKeyFunction(isPrimary, remapKey, ref keyDefine);
            if (result)
            {
                result = this.WriteKeyFunctionToRam(isPrimary, keyPosition, keyDefine);
            }

            return result;
        }
        /// <summary>
        /// Looks up remapKey's default and writes it to keyPosition in the chosen slot, exactly as
        /// the three-argument remap overload does.
        /// </summary>
        public bool WriteKeyFunctionToRam(bool isPrimary, LedKeyPosition keyPosition, LedKeyPosition remapKey, LedKeyPosition secKey)
        {
            if (!this._hidDevice.IsInitialized) return false;

            KeyDefine keyDefine = new KeyDefine();
            bool result = this.ReadDefaultKeyFunction(isPrimary, remapKey, ref keyDefine);
            if (result)
            {
                result = this.WriteKeyFunctionToRam(isPrimary, keyPosition, keyDefine);
            }
            return result;
        }

        /// <summary>
        /// The enable flag and the angle are passed to the report constructor unchanged.
        /// </summary>
        public bool SetAngleSnap(bool enable, int angle)
        {
            if (!this._hidDevice.IsInitialized) return false;
            AngleSnapFeatureReport report = new AngleSnapFeatureReport(enable, angle);
            bool result;
            result = this._hidDevice.SetFeature(report);

            return result;
        }

        /// <summary>
        /// Decodes the device form: Enable counts as on only when it equals 0x80, and any other
        /// value reads as off.
        /// </summary>
        public bool GetAngleSnap(ref bool enable, ref int angle)
        {
            if (!this._hidDevice.IsInitialized) return false;
            AngleSnapFeatureReport report = new AngleSnapFeatureReport();
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 5);
            if (result)
            {
                enable = (report.Enable == 0x80);
                // The raw byte is reinterpreted as signed, so 0xFB comes back as -5 and 0x05 as 5.
                angle = unchecked((sbyte)report.Angle);
            }
            return result;
        }

        /// <summary>
        /// The time value is passed through with no scaling.
        /// </summary>
        public bool SetARGBGotoStaticOffTime(uint sleepTime)
        {
            if (!this._hidDevice.IsInitialized) return false;
            ARGBGotoStaticOffTimeFeatureReport report = new ARGBGotoStaticOffTimeFeatureReport(sleepTime);
            bool result;
            result = this._hidDevice.SetFeature(report);
            return result;
        }

        public bool GetARGBGotoStaticOffTime(ref uint sleepTime)
        {
            if (!this._hidDevice.IsInitialized) return false;
            ARGBGotoStaticOffTimeFeatureReport report = new ARGBGotoStaticOffTimeFeatureReport();
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 5);
            if (result)
            {
                sleepTime = report.SleepTime;
            }
            return result;
        }

        /// <summary>
        /// The device stores DPI in units of 50, and integer division drops any remainder. 1600 is
        /// sent as 32, and 1625 is also sent as 32, so it reads back as 1600. enableXY true selects
        /// UnlockXY, meaning separate X and Y values.
        /// </summary>
        public bool SetDPI(bool enableXY, ushort xDPI, ushort yDPI, byte led)
        {
            if (!this._hidDevice.IsInitialized) return false;
            xDPI /= 50;
            yDPI /= 50;
            DPIFeatureReport report = new DPIFeatureReport(enableXY ? DPILockMode.UnlockXY : DPILockMode.LockXY, xDPI, yDPI, led);
            bool result;
            result = this._hidDevice.SetFeature(report);
            return result;
        }

        /// <summary>
        /// Reverses the scaling by multiplying by 50. It then packs the three LED flags into one
        /// bitmask: Down is bit 0 (1), Middle is bit 1 (2) and Up is bit 2 (4).
        /// </summary>
        public bool GetDPI(ref bool enableXY, ref ushort xDPI, ref ushort yDPI, ref byte led)
        {
            if (!this._hidDevice.IsInitialized) return false;
            DPIFeatureReport report = new DPIFeatureReport();
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 5);
            if (result)
            {
                enableXY = (report.LockXY == DPILockMode.UnlockXY);
                xDPI = (ushort)(report.XDPI * 50);
                yDPI = (ushort)(report.YDPI * 50);

                // Each flag counts only when its value is exactly 1. Down and Up set together give
                // led = 1 | 4 = 5.
                led = (byte)((report.DPILEDDown == 1) ? 1 : 0);
                led |= (byte)((report.DPILEDMiddle == 1) ? 2 : 0);
                led |= (byte)((report.DPILEDUp == 1) ? 4 : 0);
            }
            return result;
        }

        /// <summary>
        /// Both the rate enum and the millisecond byte are sent as given, with no check that they
        /// agree.
        /// </summary>
        public bool SetReportRate(ReportRate reportRate, byte _reportRateMS)
        {
            if (!this._hidDevice.IsInitialized) return false;
            ReportRateFeatureReport report = new ReportRateFeatureReport(reportRate, _reportRateMS);
            bool result;
            result = this._hidDevice.SetFeature(report);
            return result;
        }

        /// <summary>
        /// Uses a second argument of 10 here, where most other reads use 5.
        /// </summary>
        public bool GetReportRate(ref ReportRate reportRate, ref byte _reportRateMS)
        {
            if (!this._hidDevice.IsInitialized) return false;
            ReportRateFeatureReport report = new ReportRateFeatureReport();
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 10);
            if (result)
            {
                reportRate = (ReportRate)report.ReportRate;
                _reportRateMS = (byte)report.ReportRateMS;
            }
            return result;
        }
        /// <summary>
        /// Sets the lock mode and the stage count, with the current stage defaulting to 0. The
        /// stage DPI values are set separately through SetDPIKeyStageX and SetDPIKeyStageY.
        /// </summary>
        public bool SetDPIKeyStage(bool enableXY, byte length, byte current = 0)
        {
            if (!this._hidDevice.IsInitialized) return false;
            DPIKeyStageFeatureReport report = new DPIKeyStageFeatureReport(enableXY ? DPILockMode.UnlockXY : DPILockMode.LockXY, length, current);
            bool result;
            result = this._hidDevice.SetFeature(report);
            return result;
        }

        /// <summary>
        /// Returns the lock mode, stage count and current stage index as stored on the device.
        /// </summary>
        public bool GetDPIKeyStage(ref bool enableXY, ref byte length, ref byte current)
        {
            if (!this._hidDevice.IsInitialized) return false;
            DPIKeyStageFeatureReport report = new DPIKeyStageFeatureReport();
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 5);
            if (result)
            {
                enableXY = (report.LockXY == DPILockMode.UnlockXY);
                length = report.Length;
                current = report.Current;
            }
            return result;
        }
        /// <summary>
        /// Each of the six Y-axis values is divided by 50 before sending, so the same rounding
        /// applies as in SetDPI: 800 is sent as 16.
        /// </summary>
        public bool SetDPIKeyStageY(ushort sniper, ushort stage1, ushort stage2, ushort stage3, ushort stage4, ushort stage5)
        {
            if (!this._hidDevice.IsInitialized) return false;
            sniper /= 50;
            stage1 /= 50;
            stage2 /= 50;
            stage3 /= 50;
            stage4 /= 50;
            stage5 /= 50;
            DPIKeyStageYFeatureReport report = new DPIKeyStageYFeatureReport(sniper, stage1, stage2, stage3, stage4, stage5);
            bool result;
            result = this._hidDevice.SetFeature(report);
            return result;
        }

        /// <summary>
        /// Multiplies each stored Y value by 50 to return it in DPI.
        /// </summary>
        public bool GetDPIKeyStageY(ref ushort sniper, ref ushort stage1, ref ushort stage2, ref ushort stage3, ref ushort stage4, ref ushort stage5)
        {
            if (!this._hidDevice.IsInitialized) return false;
            DPIKeyStageYFeatureReport report = new DPIKeyStageYFeatureReport();
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 5);
            if (result)
            {
                sniper = (ushort)(report.Sniper * 50);
                stage1 = (ushort)(report.Stage1 * 50);
                stage2 = (ushort)(report.Stage2 * 50);
                stage3 = (ushort)(report.Stage3 * 50);
                stage4 = (ushort)(report.Stage4 * 50);
                stage5 = (ushort)(report.Stage5 * 50);
            }
            return result;
        }

        /// <summary>
        /// Same encoding as SetDPIKeyStageY, applied to the X-axis stage report.
        /// </summary>
        public bool SetDPIKeyStageX(ushort sniper, ushort stage1, ushort stage2, ushort stage3, ushort stage4, ushort stage5)
        {
            if (!this._hidDevice.IsInitialized) return false;
            sniper /= 50;
            stage1 /= 50;
            stage2 /= 50;
            stage3 /= 50;
            stage4 /= 50;
            stage5 /= 50;
            DPIKeyStageXFeatureReport report = new DPIKeyStageXFeatureReport(sniper, stage1, stage2, stage3, stage4, stage5);
            bool result;
            result = this._hidDevice.SetFeature(report);
            return result;
        }

        /// <summary>
        /// Multiplies each stored X value by 50, mirroring GetDPIKeyStageY.
        /// </summary>
        public bool GetDPIKeyStageX(ref ushort sniper, ref ushort stage1, ref ushort stage2, ref ushort stage3, ref ushort stage4, ref ushort stage5)
        {
            if (!this._hidDevice.IsInitialized) return false;
            DPIKeyStageXFeatureReport report = new DPIKeyStageXFeatureReport();
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 5);
            if (result)
            {
                sniper = (ushort)(report.Sniper * 50);
                stage1 = (ushort)(report.Stage1 * 50);
                stage2 = (ushort)(report.Stage2 * 50);
                stage3 = (ushort)(report.Stage3 * 50);
                stage4 = (ushort)(report.Stage4 * 50);
                stage5 = (ushort)(report.Stage5 * 50);
            }
            return result;
        }

        /// <summary>
        /// Encodes both values into bytes: minimumLength as length/2 - 1 and timeout as timeout*2 -
        /// 1. For example, a length of 10 is sent as 4 and a timeout of 5 as 9. Odd lengths lose
        /// their remainder, so 11 also sends 4. Because the byte cast keeps only the low 8 bits,
        /// values that encode above 255 wrap.
        /// </summary>
        public bool SetSensorCalibrationStart(uint minimumLength, uint timeout)
        {
            if (!this._hidDevice.IsInitialized) return false;
            byte min = (byte)((minimumLength / 2) - 1);
            byte to = (byte)((timeout * 2) - 1);
            SensorCalibrationStartFeatureReport report = new SensorCalibrationStartFeatureReport(min, to);
            bool result;
            result = this._hidDevice.SetFeature(report);
            return result;
        }

        /// <summary>
        /// Reverses the encoding: length = (raw + 1) * 2 and timeout = (raw + 1) / 2. The raw
        /// values 4 and 9 give back 10 and 5.
        /// </summary>
        public bool GetSensorCalibrationStart(ref uint minimumLength, ref uint timeout)
        {
            if (!this._hidDevice.IsInitialized) return false;
            SensorCalibrationStartFeatureReport report = new SensorCalibrationStartFeatureReport();
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 5);
            if (result)
            {
                minimumLength = (report.MinimumLength + 1u) * 2u;
                timeout = (uint)((report.Timeout + 1) / 2);
            }
            return result;
        }

        /// <summary>
        /// Polls calibration progress. It returns the current state and a surface quality byte
        /// without sending any settings.
        /// </summary>
        public bool GetSensorCalibrationState(ref SensorCalibrationState state, ref byte surfaceQuality)
        {
            if (!this._hidDevice.IsInitialized) return false;
            SensorCalibrationStateFeatureReport report = new SensorCalibrationStateFeatureReport();
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 5);
            if (result)
            {
                state = report.State;
                surfaceQuality = report.SurfaceQuality;
            }
            return result;
        }

        /// <summary>
        /// Asks the device to stop calibrating and produce its result. Only the transport result is
        /// returned.
        /// </summary>
        public bool SetSensorCalibrationStop()
        {
            if (!this._hidDevice.IsInitialized) return false;
            SensorCalibrationStopFeatureReport report = new SensorCalibrationStopFeatureReport(SensorCalibrationStopMode.GenerateCalibrationResult);
            bool result;
            result = this._hidDevice.SetFeature(report);
            return result;
        }

        /// <summary>
        /// Reads back the stop mode currently stored on the device.
        /// </summary>
        public bool GetSensorCalibrationStop(ref SensorCalibrationStopMode mode)
        {
            if (!this._hidDevice.IsInitialized) return false;
            SensorCalibrationStopFeatureReport report = new SensorCalibrationStopFeatureReport();
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 5);
            if (result)
            {
                mode = report.Mode;
            }
            return result;
        }

        /// <summary>
        /// Reads the two threshold values as the device reports them. They use the same fields that
        /// SetSensorLiftCutFunction sets, except for the height.
        /// </summary>
        public bool GetSensorCalibrationValid(ref byte rawDataThreshold, ref byte min_SQ_Run)
        {
            if (!this._hidDevice.IsInitialized) return false;
            SensorCalibrationValidFeatureReport report = new SensorCalibrationValidFeatureReport();
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 5);
            if (result)
            {
                rawDataThreshold = report.RawDataThreshold;
                min_SQ_Run = report.Min_SQ_Run;
            }
            return result;
        }

        /// <summary>
        /// All three bytes go to the device unscaled.
        /// </summary>
        public bool SetSensorLiftCutFunction(byte rawDataThreshold, byte min_SQ_Run, byte liftCutOffHeight)
        {
            if (!this._hidDevice.IsInitialized) return false;
            SensorLiftCutFunctionFeatureReport report = new SensorLiftCutFunctionFeatureReport(rawDataThreshold, min_SQ_Run, liftCutOffHeight);
            bool result;
            result = this._hidDevice.SetFeature(report);
            return result;
        }

        /// <summary>
        /// Reads back the three values written by SetSensorLiftCutFunction.
        /// </summary>
        public bool GetSensorLiftCutFunction(ref byte rawDataThreshold, ref byte min_SQ_Run, ref byte liftCutOffHeight)
        {
            if (!this._hidDevice.IsInitialized) return false;
            SensorLiftCutFunctionFeatureReport report = new SensorLiftCutFunctionFeatureReport();
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 5);
            if (result)
            {
                rawDataThreshold = report.RawDataThreshold;
                min_SQ_Run = report.Min_SQ_Run;
                liftCutOffHeight = report.LiftCutOffHeight;
            }
            return result;
        }

        /// <summary>
        /// The out values are zeroed first, so they are defined on every exit. They are filled only
        /// when the device answers Success. The return value reflects only the transport, so true
        /// can come with all-zero sizes.
        /// </summary>
        public bool ReadConfiguration(out ushort iapSize, out ushort apSize, out ushort sectorSize, out ushort pageSize)
        {
            iapSize = 0;
            apSize = 0;
            sectorSize = 0;
            pageSize = 0;

            if (!this._hidDevice.IsInitialized) return false;
            ReadConfigurationFeatureReport report = new ReadConfigurationFeatureReport();
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 5);
            if (result && report.ResponseCommand == ResponseCommand.Success)
            {
                iapSize = report.IAPSize;
                apSize = report.APMaxSize;
                sectorSize = report.SectorSize;
                pageSize = report.PageSize;
            }
            return result;
        }
        /// <summary>
        /// Writes with sub-command None and sends 1 for disabled, 0 for enabled. It succeeds only
        /// if the device answers Success.
        /// </summary>
        public bool SetFnKeyDisabled(bool disabled = true)
        {
            if (!this._hidDevice.IsInitialized) return false;
            byte disableState = (byte)(disabled ? 1 : 0);
            FnKeyStateFeatureReport report = new FnKeyStateFeatureReport(GeneralUsbSubCommand.None, disableState);
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 5);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }
        /// <summary>
        /// Reads using the AP sub-command with a placeholder state of 0. disabled is updated only
        /// when the response is Success, and only a state of exactly 1 counts as disabled.
        /// </summary>
        public bool GetFnKeyDisabled(ref bool disabled)
        {
            if (!this._hidDevice.IsInitialized) return false;
            FnKeyStateFeatureReport report = new FnKeyStateFeatureReport(GeneralUsbSubCommand.AP, 0);
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref report, 5);
            if (result)
            {
                result = report.Command.ResponseCommand == ResponseCommand.Success;

                if (result)
                    disabled = report.DisableState == 1;
            }
            return result;
        }

        /// <summary>
        /// This is a two-step handshake. It sends the reset, blocks for 1000 ms, then sets Header2
        /// to 1 on the same report and reads it back to get the device's verdict. The sleep must
        /// finish before the read.
        /// </summary>
        public bool ResetToFactoryDefault()
        {
            if (!this._hidDevice.IsInitialized) return false;
            GeneralUsbFeatureReport set = new GeneralUsbFeatureReport(GeneralUsbMainCommand.FactoryDefault, GeneralUsbSubCommand.None, GeneralUsbSubCommand.None);
            bool result;
            result = this._hidDevice.SetFeature(set);
            if (result)
            {
                System.Threading.Thread.Sleep(1000);

                // Header2 = 1 turns the same report into the follow-up status query used by the
                // read below.
                set.Command.Header2 = 1;
                result = this._hidDevice.GetFeature(ref set);
                if (result)
                {
                    result = set.Command.ResponseCommand == ResponseCommand.Success;
                }
            }
            return result;
        }
        /// <summary>
        /// Status-only counterpart of ResetToFactoryDefault: it sets Header2 to 1 before the
        /// exchange and passes 1000 as the second argument. It does not trigger a new reset itself.
        /// </summary>
        public bool GetResetToFactoryDefault()
        {
            if (!this._hidDevice.IsInitialized) return false;
            GeneralUsbFeatureReport get = new GeneralUsbFeatureReport(GeneralUsbMainCommand.FactoryDefault, GeneralUsbSubCommand.None, GeneralUsbSubCommand.None);
            get.Command.Header2 = 1;
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref get, 1000);
            if (result)
            {
                result = get.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }

        /// <summary>
        /// Uses the AP sub-command value as the "enabled" marker and None as "disabled", carried in
        /// the report's state field, while the first field stays None to mark a write.
        /// </summary>
        public bool SetKeyPositionInformationReport(bool enable)
        {
            if (!this._hidDevice.IsInitialized) return false;
            GeneralUsbSubCommand state = enable ? GeneralUsbSubCommand.AP : GeneralUsbSubCommand.None;
            KeyPositionInformationReportEnableDisableFeatureReport set = new KeyPositionInformationReportEnableDisableFeatureReport(GeneralUsbSubCommand.None, state);
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref set, 5);
            if (result)
            {
                result = set.Command.ResponseCommand == ResponseCommand.Success;
            }
            return result;
        }
        /// <summary>
        /// Mirrors the setter: AP in the first field marks a read, and enable becomes true only
        /// when the returned State is AP and the response is Success.
        /// </summary>
        public bool GetKeyPositionInformationReport(ref bool enable)
        {
            if (!this._hidDevice.IsInitialized) return false;
            KeyPositionInformationReportEnableDisableFeatureReport get = new KeyPositionInformationReportEnableDisableFeatureReport(GeneralUsbSubCommand.AP, GeneralUsbSubCommand.None);
            bool result;
            result = this._hidDevice.SetAndGetFeature(ref get, 5);
            if (result)
            {
                result = get.Command.ResponseCommand == ResponseCommand.Success;

                if (result)
                    enable = get.State == GeneralUsbSubCommand.AP;
            }
            return result;
        }
    }
}
