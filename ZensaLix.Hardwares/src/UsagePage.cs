namespace ZensaLix.Hardwares
{
    /// <summary>
    /// HID usage pages of the top-level collections that FindAll looks for. The numbers are
    /// chosen (see README): the LED controllers answer on page 8, the firmware collections on
    /// Simulation or a vendor-defined page.
    /// </summary>
    public enum UsagePage : ushort
    {
        Simulation = 0x02,
        GAMING_DEVICE_CT = 0x05,
        GIPIO = 0x08,
        VendorDefined = 0xFF00,
        VendorDefinedPage8 = 0xFF08,
    }
}
