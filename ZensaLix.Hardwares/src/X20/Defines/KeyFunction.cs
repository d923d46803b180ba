/*
 * Byte key-function codes for the X20. Codes below 0x80 reuse the FunctionID numbers, except that
 * 0x0A has no member here. Codes from 0x80 up are mouse, Fn, DPI and profile actions with no
 * FunctionID counterpart.
 */
namespace ZensaLix.Hardwares.X20.Defines
{
    public enum KeyFunction : byte
    {
        OFF = 0x00,
        ButtonCode = 0x01,
        X_Click = 0x02,
        KeyboardEmulation = 0x04,
        ConsumerDeviceEmulation = 0x05,
        PowerKeys = 0x06,
        DPI = 0x07,
        Profile = 0x08,
        FnButton = 0x09,
        NtfButton = 0x0B,
        MacroFunctionI = 0x10,
        MacroFunctionII = 0x11,
        MacroFunctionIII = 0x12,

        /// <summary>
        /// Shares 0x0B with NtfButton, so Enum.ToString on 0x0B may print either name; compare
        /// numeric values instead.
        /// </summary>
        InformationReportKeyPosition = 0x0B,

        MouseClicks = 0x80,
        MouseLeftClick = 0x81,
        MouseRightClick = 0x82,
        MouseWheelClick = 0x83,
        MouseForwardClick = 0x84,
        MouseBackClick = 0x85,
        MouseTLClick = 0x86,
        MouseTRClick = 0x87,
        MouseSnipClick = 0x88,

        MouseWheelScroll = 0x89,
        MouseWheelScrollUp = 0x8A,
        MouseWheelScrollDown = 0x8B,

        FnKey = 0x8C,

        MouseDPICyclePlus = 0x8D,
        MouseDPIPlus = 0x8F,
        MouseDPIMinus = 0x90,

        MouseProfileCyclePlus = 0x91,
        MouseProfileCycleMinus = 0x92,
        MouseProfileNumber = 0x95,

        Disable = 0xFF
    }
}
