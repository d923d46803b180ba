/*
 * Reads and writes the function assigned to one keyboard key through HID feature reports. Both
 * methods return false if the device is not initialized. Otherwise they fill a key function report
 * with the primary/secondary choice and the key position, and wrap it in a Profile feature report.
 * Writing sends it with SetFeature; reading exchanges it with SetAndGetFeature and unpacks the
 * returned key definition.
 */
using ZensaLix.Hardwares.USBHID.Keyboard;
using ZensaLix.Hardwares.USBHID.Keyboard.Enums;

using ZensaLix.Hardwares.USBHID.Keyboard.Protocols.TOF;
using ZensaLix.Hardwares.Z20RGB.Defines;

using TOFEnums = ZensaLix.Hardwares.USBHID.Keyboard.Enums.TOF;

namespace ZensaLix.Hardwares.Z20RGB
{
    public class TOF : TOFBase
    {
        #region Constructor
        public TOF(IHidDevice hidDevice)
            : base(hidDevice)
        { }
        #endregion Constructor

        #region Control Methods
        /// <summary>
        /// The result is whatever SetFeature returns, so no device response code is checked on
        /// write.
        /// </summary>
        public bool WriteKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, KeyDefine keyDefine)
        {
            if (!_hidDevice.IsInitialized)
                return false;

            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(
                TOFEnums.MainCommand.Profile,
                TOFEnums.SubCommand.Write);

            KeyFunctionReport keyFunctionReport = new KeyFunctionReport();
            keyFunctionReport.PrimarySecondary = primarySecondary;
            keyFunctionReport.KeyPosition = keyPosition;
            keyFunctionReport.KeyDefine = keyDefine;

            // All three key fields must be set before this call, because the key report is not
            // used again after it.
            profileInRamUsbFeatureReport.CalculateCheckSum(keyFunctionReport);

            return _hidDevice.SetFeature(profileInRamUsbFeatureReport);
        }

        public bool ReadKeyFunction(GeneralUsbSubCommand primarySecondary, LedKeyPosition keyPosition, out KeyDefine keyDefine, bool def = false)
        {
            // This is set before the early return so the out value is defined even when the device
            // is not initialized.
            keyDefine = default(KeyDefine);

            if (!_hidDevice.IsInitialized)
                return false;

            // The def flag selects ReadDefault instead of Read; KeyDefine is left unset in the
            // request.
            ProfileInRamUsbFeatureReport profileInRamUsbFeatureReport = new ProfileInRamUsbFeatureReport(
                TOFEnums.MainCommand.Profile,
                def ? TOFEnums.SubCommand.ReadDefault : TOFEnums.SubCommand.Read);

            KeyFunctionReport keyFunctionReport = new KeyFunctionReport();
            keyFunctionReport.PrimarySecondary = primarySecondary;
            keyFunctionReport.KeyPosition = keyPosition;

            profileInRamUsbFeatureReport.CalculateCheckSum(keyFunctionReport);

            bool res = _hidDevice.SetAndGetFeature(ref profileInRamUsbFeatureReport, 5);

            if (res)
            {
                // A completed transfer is not enough: the read succeeds only if the response
                // command is Success, and otherwise keyDefine keeps its default.
                res = (profileInRamUsbFeatureReport.ResponseCommand == ResponseCommand.Success);

                if (res)
                {
                    keyFunctionReport = profileInRamUsbFeatureReport.Get<KeyFunctionReport>();
                    keyDefine = keyFunctionReport.KeyDefine;
                }
            }

            return res;
        }
        #endregion Control Methods
    }
}
