/*
 * Configures and queries a keyboard over a HID device by exchanging typed feature reports. Each
 * public method first returns false if the device is not initialized. It then builds a report,
 * sends it and reads the reply in one SetAndGetFeature call, and copies fields from the returned
 * report into the caller's ref or out parameters. Most methods also require the reply's
 * ResponseCommand to equal Success, so a successful transfer can still give false. In the set/get
 * pairs, setters pass GeneralUsbSubCommand.IAP and getters pass AP. The two reset methods use
 * separate SetFeature and GetFeature calls instead.
 */
using ZensaLix.Hardwares.USBHID.Keyboard.Enums;
using ZensaLix.Hardwares.USBHID.Keyboard.Protocols;
namespace ZensaLix.Hardwares.USBHID.Keyboard
{
    /// <summary>
    /// Derived classes inherit every operation, and all of them go through the shared device
    /// reference held below.
    /// </summary>
    public abstract class KeyboardHidDeviceBase
    {
        #region Member Variables
        /// <summary>
        /// Set once by the constructor and read by every property and method; the properties treat
        /// null as "no device".
        /// </summary>
        protected readonly IHidDevice _hidDevice;
        
        #endregion Member Variables

        #region Public properties
        public ushort VendorId
        {
            // Yields 0 when no device was supplied, rather than throwing; ProductId and
            // VersionNumber follow the same rule.
            get { return (_hidDevice == null) ? (ushort)0 : _hidDevice.VendorId; }
        }
        public ushort ProductId
        {
            get { return (_hidDevice == null) ? (ushort)0 : _hidDevice.ProductId; }
        }
        public ushort VersionNumber
        {
            get { return (_hidDevice == null) ? (ushort)0 : _hidDevice.VersionNumber; }
        }
        #endregion Public properties

        #region Constructors
        /// <summary>
        /// Stores the device as given, with no validation; initialization state is checked per
        /// call, not here.
        /// </summary>
        public KeyboardHidDeviceBase(IHidDevice hidDevice)
        {
            _hidDevice = hidDevice;
        }
        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// On any failure both ref outputs keep whatever values the caller passed in.
        /// </summary>
        public bool ReadIapFirmwareVersion(ref byte VersionLow, ref byte VersionHigh)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }
            ReadFirmwareVersionFeatureReport featureReport = new ReadFirmwareVersionFeatureReport(GeneralUsbSubCommand.IAP);
            // The second argument varies per operation: 5 here, 10 for the AP version read, 100
            // for the two mode writes and 1000 for the external flash query.
            bool result = _hidDevice.SetAndGetFeature<ReadFirmwareVersionFeatureReport>(ref featureReport, 5);
            if (result)
            {
                VersionLow = featureReport.VersionLowByte;
                VersionHigh = featureReport.VersionHighByte;
            }
            return result;
        }
        public bool ReadApFirmwareVersion(ref byte VersionLow, ref byte VersionHigh)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }
            // Differs from the IAP read only in the sub-command and the second argument of the
            // exchange.
            ReadFirmwareVersionFeatureReport featureReport = new ReadFirmwareVersionFeatureReport(GeneralUsbSubCommand.AP);
            bool result = _hidDevice.SetAndGetFeature<ReadFirmwareVersionFeatureReport>(ref featureReport, 10);
            if (result)
            {
                VersionLow = featureReport.VersionLowByte;
                VersionHigh = featureReport.VersionHighByte;
            }
            return result;
        }
        public bool SetReportRate(ReportRate reportRate)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }
            ReportRateFeatureReport featureReport = new ReportRateFeatureReport(reportRate);
            // Success here reflects only the transfer; unlike the mode setters, the reply's
            // ResponseCommand is not checked.
            bool result = _hidDevice.SetAndGetFeature<ReportRateFeatureReport>(ref featureReport, 5);
            if (result)
            {
                reportRate = featureReport.ReportRate;
            }
            return result;
        }
        public bool GetReportRate(ref ReportRate reportRate)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }
            // The parameterless report is the query form, so only the device's reply supplies the
            // rate.
            ReportRateFeatureReport featureReport = new ReportRateFeatureReport();
            bool result = _hidDevice.SetAndGetFeature<ReportRateFeatureReport>(ref featureReport, 5);
            if (result)
            {
                reportRate = featureReport.ReportRate;
            }
            return result;
        }
        public bool GetReportRateDefault(ref ReportRate reportRate)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }
            // Differs from GetReportRate only in the string handed to the report constructor; as
            // there, the rate is copied whenever the transfer succeeds.
            ReportRateFeatureReport featureReport = new ReportRateFeatureReport("Default");
            bool result = _hidDevice.SetAndGetFeature<ReportRateFeatureReport>(ref featureReport, 5);
            if (result)
            {
                reportRate = featureReport.ReportRate;
            }
            return result;
        }
        public bool SetEKeyMode(EKeyMode mode)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }
            EKeyModeFeatureReport featureReport = new EKeyModeFeatureReport(GeneralUsbSubCommand.IAP, mode);
            // Uses 100 rather than the 5 of the matching read.
            bool result = _hidDevice.SetAndGetFeature<EKeyModeFeatureReport>(ref featureReport, 100);
            if (result)
            {
                // A completed transfer is not enough; the device must also answer Success,
                // otherwise the call reports false.
                result = (featureReport.Command.ResponseCommand == ResponseCommand.Success);
            }
            return result;
        }
        public bool GetEKeyMode(ref EKeyMode mode)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }
            // The caller's current mode goes into the request, but the reply overwrites it below.
            EKeyModeFeatureReport featureReport = new EKeyModeFeatureReport(GeneralUsbSubCommand.AP,mode);
            bool result = _hidDevice.SetAndGetFeature<EKeyModeFeatureReport>(ref featureReport, 5);
            if (result)
            {
                // The mode is copied before the response code is tested, so a false return after a
                // completed transfer still changes the caller's value.
                mode = featureReport.EKeyMode;
                result = (featureReport.Command.ResponseCommand == ResponseCommand.Success);
            }
            return result;
        }
        public bool SetSixKeyNKeyMode(SixKeyNKeyMode mode)
        {
            bool result = false;
            if (!_hidDevice.IsInitialized)
            {
                return result;
            }
            // Same pattern as SetEKeyMode: IAP sub-command, 100 as the second argument, and
            // Success required in the reply.
            SixKeyNKeyModeFeatureReport featureReport = new SixKeyNKeyModeFeatureReport(GeneralUsbSubCommand.IAP, mode);
            result = _hidDevice.SetAndGetFeature<SixKeyNKeyModeFeatureReport>(ref featureReport, 100);
            if (result)
            {
                result = (featureReport.Command.ResponseCommand == ResponseCommand.Success);
            }
            return result;
        }
        public bool GetSixNKeyMode(ref SixKeyNKeyMode mode)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }
            SixKeyNKeyModeFeatureReport featureReport = new SixKeyNKeyModeFeatureReport(GeneralUsbSubCommand.AP,mode);
            bool result = _hidDevice.SetAndGetFeature<SixKeyNKeyModeFeatureReport>(ref featureReport, 5);
            if (result)
            {
                // As in GetEKeyMode, the mode is updated even if the response code then turns the
                // result false.
                mode = featureReport.KeyMode;
                result = (featureReport.Command.ResponseCommand == ResponseCommand.Success);
            }
            return result;
        }
        public bool WriteGameModeDisableKeysToRam(GameModeDisableKey disableKeys)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }
            // The flags are bit-inverted before sending, e.g. 0x05 becomes 0xFA, so a set bit from
            // the caller is sent as a clear bit.
            GameModeDisableKeysRamFeatureReport featureReport = new GameModeDisableKeysRamFeatureReport(GeneralUsbSubCommand.IAP,(GameModeDisableKey)((byte)~(byte)disableKeys));
            bool result = _hidDevice.SetAndGetFeature<GameModeDisableKeysRamFeatureReport>(ref featureReport, 5);
            if (result)
            {
                result = (featureReport.Command.ResponseCommand == ResponseCommand.Success);
            }
            return result;
        }
        public bool ReadGameModeDisableKeysFromRam(ref GameModeDisableKey disableKeys)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }
            // The request carries the caller's value uninverted; only the reply is used.
            GameModeDisableKeysRamFeatureReport featureReport = new GameModeDisableKeysRamFeatureReport(GeneralUsbSubCommand.AP,disableKeys);
            bool result = _hidDevice.SetAndGetFeature<GameModeDisableKeysRamFeatureReport>(ref featureReport, 5);
            if(result)
            {
                // Inverts the reply back, so writing 0x05 and then reading returns 0x05; as with
                // the mode reads, this happens before the Success check.
                disableKeys = (GameModeDisableKey)((byte)~(byte)featureReport.DisableKeys);
                result = (featureReport.Command.ResponseCommand == ResponseCommand.Success);
            }
            return result;
        }

        public bool ReadConfiguration(out ushort iapSize, out ushort apSize, out ushort sectorSize, out ushort pageSize)
        {
            // All four outputs are zeroed first so they are defined on every return path,
            // including the early false return.
            iapSize = 0;
            apSize = 0;
            sectorSize = 0;
            pageSize = 0;
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }
            ReadConfigurationFeatureReport featureReport = new ReadConfigurationFeatureReport();
            bool result = _hidDevice.SetAndGetFeature<ReadConfigurationFeatureReport>(ref featureReport, 5);
            // Sizes are copied only when both the transfer and the response code succeed.
            if (result && featureReport.Command.ResponseCommand == ResponseCommand.Success)
            {
                iapSize = featureReport.IAPSize;
                apSize = featureReport.APMaxSize;
                sectorSize = featureReport.SectorSize;
                pageSize = featureReport.PageSize;
            }
            // Returns the transfer result alone, so a non-Success reply gives true with all four
            // sizes left at 0.
            return result;
        }
        public bool SetFnKeyDisabled(bool disabled = true)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }
            // true is sent as 1 and false as 0.
            byte value = (byte)(disabled ? 1 : 0);
            FnKeyStateFeatureReport featureReport = new FnKeyStateFeatureReport(GeneralUsbSubCommand.IAP,value);
            bool result = _hidDevice.SetAndGetFeature<FnKeyStateFeatureReport>(ref featureReport, 5);
            if (result)
            {
                result = (featureReport.Command.ResponseCommand == ResponseCommand.Success);
            }
            return result;
        }
        public bool GetFnKeyDisabled(ref bool disabled)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }
            // The 0 is only a filler for the read request; the state comes from the reply.
            FnKeyStateFeatureReport featureReport = new FnKeyStateFeatureReport(GeneralUsbSubCommand.AP, 0);
            bool result = _hidDevice.SetAndGetFeature<FnKeyStateFeatureReport>(ref featureReport, 5);
            if (result)
            {
                result = (featureReport.Command.ResponseCommand == ResponseCommand.Success);
                if (result)
                {
                    // Only a reply byte of exactly 1 counts as disabled; any other value reads as
                    // enabled.
                    disabled = (featureReport.DisableState == 1);
                }
            }
            return result;
        }
        public bool ResetToFactoryDefault()
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }
            // Both sub-commands are None, so the main command alone selects the operation.
            GeneralUsbFeatureReport featureReport = new GeneralUsbFeatureReport(GeneralUsbMainCommand.FactoryDefault,
                GeneralUsbSubCommand.None, GeneralUsbSubCommand.None);
            // Sends and reads in two separate steps rather than in one SetAndGetFeature, so the
            // reply is fetched only after the pause below.
            bool result = _hidDevice.SetFeature<GeneralUsbFeatureReport>(featureReport);
            if (result)
            {
                // Blocks the calling thread for 1600 ms before the reply is read.
                System.Threading.Thread.Sleep(1600);
                // The reply is read into the same report object, replacing the request contents.
                result = _hidDevice.GetFeature<GeneralUsbFeatureReport>(ref featureReport);
                if (result)
                {
                    result = (featureReport.Command.ResponseCommand == ResponseCommand.Success);
                }
            }
            return result;
        }

        public bool SetKeyPositionInformationReport(bool enable)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }
            // Enabling is encoded as AP and disabling as None, carried in the report's second
            // argument while IAP selects a write.
            GeneralUsbSubCommand command = enable? GeneralUsbSubCommand.AP:GeneralUsbSubCommand.None;
            KeyPositionInformationReportEnableDisableFeatureReport featureReport = new KeyPositionInformationReportEnableDisableFeatureReport(GeneralUsbSubCommand.IAP, command);
            bool result = _hidDevice.SetAndGetFeature<KeyPositionInformationReportEnableDisableFeatureReport>(ref featureReport, 5);
            if(result)
            {
                result = (featureReport.Command.ResponseCommand == ResponseCommand.Success);
            }
            return result;
        }

        public bool GetKeyPositionInformationReport(ref bool enable)
        {
            if(!_hidDevice.IsInitialized)
            {
                return false;
            }
            // The read form uses AP with a None placeholder; the state comes from the reply.
            KeyPositionInformationReportEnableDisableFeatureReport featureReport = new KeyPositionInformationReportEnableDisableFeatureReport(GeneralUsbSubCommand.AP, GeneralUsbSubCommand.None);
            bool result = _hidDevice.SetAndGetFeature<KeyPositionInformationReportEnableDisableFeatureReport>(ref featureReport, 5);
            if (result)
            {
                result = (featureReport.Command.ResponseCommand == ResponseCommand.Success);
                if(result)
                {
                    // Only a reply state of AP means enabled; any other state reads as disabled.
                    enable = (featureReport.State == GeneralUsbSubCommand.AP);
                }
            }
            return result;
        }
        public bool ReadTofDistance(ref ushort distance)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }
            ReadTofDistanceFeatureReport featureReport = new ReadTofDistanceFeatureReport();
            // No response-code check here: the distance is copied whenever the transfer succeeds.
            bool result = _hidDevice.SetAndGetFeature<ReadTofDistanceFeatureReport>(ref featureReport, 5);
            if (result)
            {
                distance = featureReport.Distance;
            }
            return result;
        }
        public bool GetExternalFlashStatusReport(ref bool exist)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }
            ExternalFlashFeatureReport featureReport = new ExternalFlashFeatureReport(GeneralUsbSubCommand.AP);
            // Uses the largest value passed to any exchange in this class, 1000.
            bool result = _hidDevice.SetAndGetFeature<ExternalFlashFeatureReport>(ref featureReport, 1000);
            if (result)
            {
                result = (featureReport.Command.ResponseCommand == ResponseCommand.Success);
                if (result)
                {
                    // Only a reply byte of exactly 1 means the flash is present.
                    exist = (featureReport.ExternalFlash == 1);
                }
            }
            return result;
        }
        public bool ResetKeyboard()
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Same shape as the factory default request, with Reset as the main command.
            GeneralUsbFeatureReport featureReport = new GeneralUsbFeatureReport(
                                                        GeneralUsbMainCommand.Reset,
                                                        GeneralUsbSubCommand.None,
                                                        GeneralUsbSubCommand.None);
            // Fire-and-forget: no reply is read, so the result reports only whether the send
            // succeeded.
            bool result = _hidDevice.SetFeature<GeneralUsbFeatureReport>(featureReport);
            return result;
        }
        #endregion Public Methods
    }
}
