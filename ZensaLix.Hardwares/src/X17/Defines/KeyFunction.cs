/*
 * Codes for what a remappable X17 button does, from keyboard and consumer emulation and macros
 * through mouse clicks, wheel, DPI and profile steps to Disable.
 */
namespace ZensaLix.Hardwares.X17.Defines
{
    public enum KeyFunction : byte
    {
        KeyboardEmulation                   = (0x00),
        ConsumerDeviceEmulation             = (0x02),
        MacroFunction                       = (0x03),
        InformationReportKeyPosition        = (0x0B),
        MouseClicks                         = (0x80),
        /// <summary>
        /// The single-button click codes follow the order of LedKeyPosition: each is 0x81 plus the
        /// position value, so LKP_FORWARD (3) gives 0x84 and LKP_SNIP (7) gives 0x88.
        /// </summary>
        MouseLeftClick                      = (0x81),
        MouseRightClick                     = (0x82),
        MouseWheelClick                     = (0x83),
        MouseForwardClick                   = (0x84),
        MouseBackClick                      = (0x85),
        MouseTLClick                        = (0x86),
        MouseTRClick                        = (0x87),
        MouseSnipClick                      = (0x88),
        MouseWheelScroll                    = (0x89),
        /// <summary>
        /// Up and down are 0x8A plus MouseWheelScroll.Up (0) or Down (1), which gives 0x8A and
        /// 0x8B.
        /// </summary>
        MouseWheelScrollUp                  = (0x8A),
        MouseWheelScrollDown                = (0x8B),
        FnKey                               = (0x8C),
        MouseDPICyclePlus                   = (0x8D),
        MouseDPIPlus                        = (0x8F),
        MouseDPIMinus                       = (0x90),
        MouseProfileCyclePlus               = (0x91),
        MouseProfileCycleMinus              = (0x92),
        MouseProfileNumber                  = (0x95),
        Disable                             = (0xFF),
    }
}
