/*
 * Binds the TOF light effect record base to a given HID device, adding no behaviour of its own.
 */
using ZensaLix.Hardwares.USBHID.Keyboard;
using ZensaLix.Hardwares.USBHID.Keyboard.Protocols.TOF;

namespace ZensaLix.Hardwares.Z20RGB
{
    public class TOFLightEffectRecord : TOFLightEffectRecordBase
    {
        #region Constructor
        public TOFLightEffectRecord(IHidDevice hidDevice)
            : base(hidDevice)
        { }
        #endregion Constructor
    }
}
