/*
 * Converts between a keyboard's stored macros and lists of MacroAction objects by exchanging HID
 * feature reports through ExecuteReport, and holds the tables that relate virtual key codes, HID
 * usages and LED key positions. LoadMapping asks once for a slot occupancy list, then queries each
 * occupied slot and fills a name-to-index and an index-to-name dictionary. SaveMacro finds or
 * creates a slot by name, encodes the actions with GetMacorData straight into the report's data
 * array, and computes the checksum only after every field is set. DoDeleteMacro sends the same ADD
 * command with cleared fields. GetMacroBindingList reads each key's normal and shift definitions
 * to count macro uses, and it and DoDeleteMacro run only while IsMacro is true.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JalnovexCore.DataStruct;
using JalnovexCore.Exceptions;
using JalnovexCore.Enum;
using JalnovexCore.Interface;
using JalnovexCore.Utility;
using ZensaLix.Converters;
using GeneralUsbSubCommand = ZensaLix.Hardwares.USBHID.Keyboard.Enums.GeneralUsbSubCommand;

namespace ZensaLix.Hardwares.Z5RGB
{
    /// <summary>
    /// Per-instance state is only the IsMacro flag and the VirtualKeyCodToHidUsage table. Every
    /// other table is a static get-only property, so all instances share one Dictionary object for
    /// each. The property has no setter, but the dictionary it returns can still be edited, and any
    /// change to its contents is then seen by every device object. The byte-to-byte tables can only
    /// hold codes up to 255, which is why consumer-control usages live in the ushort tables.
    /// </summary>
    public class Z5Macro : MacroFunctionBase
    {
        /// <summary>
        /// Hands all three arguments to the base constructor unchanged and adds nothing else. A new
        /// instance therefore starts with IsMacro false, so GetMacroBindingList returns an empty
        /// dictionary and DoDeleteMacro returns false until a caller sets the flag. LoadMapping and
        /// SaveMacro do not check the flag and reach the device either way.
        /// </summary>
        public Z5Macro(IMessageService messageService, IHidDevice hidDevice, Guid guid)
            : base(messageService, hidDevice, guid)
        {
        }

        /// <summary>
        /// Backing store for IsMacro. GetMacroBindingList and DoDeleteMacro read it through the
        /// property, and its initial false keeps both of them from sending any report right after
        /// construction.
        /// </summary>
        private bool _isMacro = false;

        /// <summary>
        /// This must agree with the 100 slot flags read in LoadMapping.
        /// </summary>
        protected override byte UserMacroCount
        {
            // Slot numbers run from 1 to this value. Index 0 is not a storage slot here:
            // LoadMapping uses it for the occupancy query, DoDeleteMacro refuses it, and SaveMacro
            // treats any index below 1 as not found. If this number is changed without changing
            // the 8..107 offset loop in LoadMapping, the two no longer agree on how many slots
            // exist.
            get { return 100; }
        }

        /// <summary>
        /// Gates device access: binding counts and deletion do nothing while this is false.
        /// </summary>
        public override bool IsMacro
        {
            // The getter has no side effects and does not contact the device, so reading it costs
            // nothing.
            get
            {
                return _isMacro;
            }
            // The setter does no validation and sends nothing. The new value takes effect on the
            // next read, and GetMacroBindingList reads it again for every key inside its loop, so
            // a value changed while that loop runs is seen by the keys still to come.
            set
            {
                _isMacro = value;
            }
        }

        /// <summary>
        /// Holds keyboard codes and consumer-control codes in one table, combining the contents of
        /// VirtualKeyCodeToHidUsageMapping1 and VirtualKeyCodeToHidUsageMapping2.
        /// </summary>
        public Dictionary<byte, ushort> VirtualKeyCodToHidUsage = new Dictionary<byte, ushort>()
        {
            { (byte)VirtualKeyCodeEnum.VK_A , (ushort)KeyboardScancodeEnum.UsbHidUsageA },
            { (byte)VirtualKeyCodeEnum.VK_B , (ushort)KeyboardScancodeEnum.UsbHidUsageB },
            { (byte)VirtualKeyCodeEnum.VK_C , (ushort)KeyboardScancodeEnum.UsbHidUsageC },
            { (byte)VirtualKeyCodeEnum.VK_D , (ushort)KeyboardScancodeEnum.UsbHidUsageD },
            { (byte)VirtualKeyCodeEnum.VK_E , (ushort)KeyboardScancodeEnum.UsbHidUsageE },
            { (byte)VirtualKeyCodeEnum.VK_F , (ushort)KeyboardScancodeEnum.UsbHidUsageF },
            { (byte)VirtualKeyCodeEnum.VK_G , (ushort)KeyboardScancodeEnum.UsbHidUsageG },
            { (byte)VirtualKeyCodeEnum.VK_H , (ushort)KeyboardScancodeEnum.UsbHidUsageH },
            { (byte)VirtualKeyCodeEnum.VK_I , (ushort)KeyboardScancodeEnum.UsbHidUsageI },
            { (byte)VirtualKeyCodeEnum.VK_J , (ushort)KeyboardScancodeEnum.UsbHidUsageJ },
            { (byte)VirtualKeyCodeEnum.VK_K , (ushort)KeyboardScancodeEnum.UsbHidUsageK },
            { (byte)VirtualKeyCodeEnum.VK_L , (ushort)KeyboardScancodeEnum.UsbHidUsageL },
            { (byte)VirtualKeyCodeEnum.VK_M , (ushort)KeyboardScancodeEnum.UsbHidUsageM },
            { (byte)VirtualKeyCodeEnum.VK_N , (ushort)KeyboardScancodeEnum.UsbHidUsageN },
            { (byte)VirtualKeyCodeEnum.VK_O , (ushort)KeyboardScancodeEnum.UsbHidUsageO },
            { (byte)VirtualKeyCodeEnum.VK_P , (ushort)KeyboardScancodeEnum.UsbHidUsageP },
            { (byte)VirtualKeyCodeEnum.VK_Q , (ushort)KeyboardScancodeEnum.UsbHidUsageQ },
            { (byte)VirtualKeyCodeEnum.VK_R , (ushort)KeyboardScancodeEnum.UsbHidUsageR },
            { (byte)VirtualKeyCodeEnum.VK_S , (ushort)KeyboardScancodeEnum.UsbHidUsageS },
            { (byte)VirtualKeyCodeEnum.VK_T , (ushort)KeyboardScancodeEnum.UsbHidUsageT },
            { (byte)VirtualKeyCodeEnum.VK_U , (ushort)KeyboardScancodeEnum.UsbHidUsageU },
            { (byte)VirtualKeyCodeEnum.VK_V , (ushort)KeyboardScancodeEnum.UsbHidUsageV },
            { (byte)VirtualKeyCodeEnum.VK_W , (ushort)KeyboardScancodeEnum.UsbHidUsageW },
            { (byte)VirtualKeyCodeEnum.VK_X , (ushort)KeyboardScancodeEnum.UsbHidUsageX },
            { (byte)VirtualKeyCodeEnum.VK_Y , (ushort)KeyboardScancodeEnum.UsbHidUsageY },
            { (byte)VirtualKeyCodeEnum.VK_Z , (ushort)KeyboardScancodeEnum.UsbHidUsageZ },
            { (byte)VirtualKeyCodeEnum.VK_1 , (ushort)KeyboardScancodeEnum.UsbHidUsage1 },
            { (byte)VirtualKeyCodeEnum.VK_2 , (ushort)KeyboardScancodeEnum.UsbHidUsage2 },
            { (byte)VirtualKeyCodeEnum.VK_3 , (ushort)KeyboardScancodeEnum.UsbHidUsage3 },
            { (byte)VirtualKeyCodeEnum.VK_4 , (ushort)KeyboardScancodeEnum.UsbHidUsage4 },
            { (byte)VirtualKeyCodeEnum.VK_5 , (ushort)KeyboardScancodeEnum.UsbHidUsage5 },
            { (byte)VirtualKeyCodeEnum.VK_6 , (ushort)KeyboardScancodeEnum.UsbHidUsage6 },
            { (byte)VirtualKeyCodeEnum.VK_7 , (ushort)KeyboardScancodeEnum.UsbHidUsage7 },
            { (byte)VirtualKeyCodeEnum.VK_8 , (ushort)KeyboardScancodeEnum.UsbHidUsage8 },
            { (byte)VirtualKeyCodeEnum.VK_9 , (ushort)KeyboardScancodeEnum.UsbHidUsage9 },
            { (byte)VirtualKeyCodeEnum.VK_0 , (ushort)KeyboardScancodeEnum.UsbHidUsage0 },
            { (byte)VirtualKeyCodeEnum.VK_RETURN , (ushort)KeyboardScancodeEnum.UsbHidUsageEnter },
            { (byte)VirtualKeyCodeEnum.VK_ESCAPE , (ushort)KeyboardScancodeEnum.UsbHidUsageEscape },
            { (byte)VirtualKeyCodeEnum.VK_BACK , (ushort)KeyboardScancodeEnum.UsbHidUsageBackSpace },
            { (byte)VirtualKeyCodeEnum.VK_TAB , (ushort)KeyboardScancodeEnum.UsbHidUsageTab },
            { (byte)VirtualKeyCodeEnum.VK_SPACE , (ushort)KeyboardScancodeEnum.UsbHidUsageSpace },
            { (byte)VirtualKeyCodeEnum.VK_OEM_MINUS , (ushort)KeyboardScancodeEnum.UsbHidUsageMinus },
            { (byte)VirtualKeyCodeEnum.VK_OEM_PLUS , (ushort)KeyboardScancodeEnum.UsbHidUsageEquals },
            { (byte)VirtualKeyCodeEnum.VK_OEM_4 , (ushort)KeyboardScancodeEnum.UsbHidUsageLBracket },
            { (byte)VirtualKeyCodeEnum.VK_OEM_6 , (ushort)KeyboardScancodeEnum.UsbHidUsageRBracket },
            { (byte)VirtualKeyCodeEnum.VK_OEM_5 , (ushort)KeyboardScancodeEnum.UsbHidUsageBackSlash },
            { (byte)VirtualKeyCodeEnum.VK_OEM_1 , (ushort)KeyboardScancodeEnum.UsbHidUsageSemiColon },
            { (byte)VirtualKeyCodeEnum.VK_OEM_7 , (ushort)KeyboardScancodeEnum.UsbHidUsageQuote },
            { (byte)VirtualKeyCodeEnum.VK_OEM_3 , (ushort)KeyboardScancodeEnum.UsbHidUsageBackQuote },
            { (byte)VirtualKeyCodeEnum.VK_OEM_COMMA , (ushort)KeyboardScancodeEnum.UsbHidUsageComma },
            { (byte)VirtualKeyCodeEnum.VK_OEM_PERIOD , (ushort)KeyboardScancodeEnum.UsbHidUsagePeriod },
            { (byte)VirtualKeyCodeEnum.VK_OEM_2 , (ushort)KeyboardScancodeEnum.UsbHidUsageSlash },
            { (byte)VirtualKeyCodeEnum.VK_CAPITAL , (ushort)KeyboardScancodeEnum.UsbHidUsageCaps },
            { (byte)VirtualKeyCodeEnum.VK_F1 , (ushort)KeyboardScancodeEnum.UsbHidUsageF1 },
            { (byte)VirtualKeyCodeEnum.VK_F2 , (ushort)KeyboardScancodeEnum.UsbHidUsageF2 },
            { (byte)VirtualKeyCodeEnum.VK_F3 , (ushort)KeyboardScancodeEnum.UsbHidUsageF3 },
            { (byte)VirtualKeyCodeEnum.VK_F4 , (ushort)KeyboardScancodeEnum.UsbHidUsageF4 },
            { (byte)VirtualKeyCodeEnum.VK_F5 , (ushort)KeyboardScancodeEnum.UsbHidUsageF5 },
            { (byte)VirtualKeyCodeEnum.VK_F6 , (ushort)KeyboardScancodeEnum.UsbHidUsageF6 },
            { (byte)VirtualKeyCodeEnum.VK_F7 , (ushort)KeyboardScancodeEnum.UsbHidUsageF7 },
            { (byte)VirtualKeyCodeEnum.VK_F8 , (ushort)KeyboardScancodeEnum.UsbHidUsageF8 },
            { (byte)VirtualKeyCodeEnum.VK_F9 , (ushort)KeyboardScancodeEnum.UsbHidUsageF9 },
            { (byte)VirtualKeyCodeEnum.VK_F10 , (ushort)KeyboardScancodeEnum.UsbHidUsageF10 },
            { (byte)VirtualKeyCodeEnum.VK_F11 , (ushort)KeyboardScancodeEnum.UsbHidUsageF11 },
            { (byte)VirtualKeyCodeEnum.VK_F12 , (ushort)KeyboardScancodeEnum.UsbHidUsageF12 },
            { (byte)VirtualKeyCodeEnum.VK_SNAPSHOT , (ushort)KeyboardScancodeEnum.UsbHidUsagePrintScreen },
            { (byte)VirtualKeyCodeEnum.VK_SCROLL , (ushort)KeyboardScancodeEnum.UsbHidUsageScrollLock },
            { (byte)VirtualKeyCodeEnum.VK_PAUSE , (ushort)KeyboardScancodeEnum.UsbHidUsagePause },
            { (byte)VirtualKeyCodeEnum.VK_INSERT , (ushort)KeyboardScancodeEnum.UsbHidUsageInsert },
            { (byte)VirtualKeyCodeEnum.VK_HOME , (ushort)KeyboardScancodeEnum.UsbHidUsageHome },
            { (byte)VirtualKeyCodeEnum.VK_PRIOR , (ushort)KeyboardScancodeEnum.UsbHidUsagePageUp },
            { (byte)VirtualKeyCodeEnum.VK_DELETE , (ushort)KeyboardScancodeEnum.UsbHidUsageDelete },
            { (byte)VirtualKeyCodeEnum.VK_END , (ushort)KeyboardScancodeEnum.UsbHidUsageEnd },
            { (byte)VirtualKeyCodeEnum.VK_NEXT , (ushort)KeyboardScancodeEnum.UsbHidUsagePageDown },
            { (byte)VirtualKeyCodeEnum.VK_RIGHT , (ushort)KeyboardScancodeEnum.UsbHidUsageRight },
            { (byte)VirtualKeyCodeEnum.VK_LEFT , (ushort)KeyboardScancodeEnum.UsbHidUsageLeft },
            { (byte)VirtualKeyCodeEnum.VK_DOWN , (ushort)KeyboardScancodeEnum.UsbHidUsageDown },
            { (byte)VirtualKeyCodeEnum.VK_UP , (ushort)KeyboardScancodeEnum.UsbHidUsageUp },
            { (byte)VirtualKeyCodeEnum.VK_NUMLOCK , (ushort)KeyboardScancodeEnum.UsbHidUsageNumLock },
            { (byte)VirtualKeyCodeEnum.VK_DIVIDE , (ushort)KeyboardScancodeEnum.UsbHidUsageKpDivide },
            { (byte)VirtualKeyCodeEnum.VK_MULTIPLY , (ushort)KeyboardScancodeEnum.UsbHidUsageKpMultiply },
            { (byte)VirtualKeyCodeEnum.VK_SUBTRACT , (ushort)KeyboardScancodeEnum.UsbHidUsageKpMinus },
            { (byte)VirtualKeyCodeEnum.VK_ADD , (ushort)KeyboardScancodeEnum.UsbHidUsageKpPlus },
            { 225 , (ushort)KeyboardScancodeEnum.UsbHidUsageKpEnter },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD1 , (ushort)KeyboardScancodeEnum.UsbHidUsageKp1 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD2 , (ushort)KeyboardScancodeEnum.UsbHidUsageKp2 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD3 , (ushort)KeyboardScancodeEnum.UsbHidUsageKp3 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD4 , (ushort)KeyboardScancodeEnum.UsbHidUsageKp4 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD5 , (ushort)KeyboardScancodeEnum.UsbHidUsageKp5 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD6 , (ushort)KeyboardScancodeEnum.UsbHidUsageKp6 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD7 , (ushort)KeyboardScancodeEnum.UsbHidUsageKp7 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD8 , (ushort)KeyboardScancodeEnum.UsbHidUsageKp8 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD9 , (ushort)KeyboardScancodeEnum.UsbHidUsageKp9 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD0 , (ushort)KeyboardScancodeEnum.UsbHidUsageKp0 },
            { (byte)VirtualKeyCodeEnum.VK_DECIMAL , (ushort)KeyboardScancodeEnum.UsbHidUsageKpPeriod },
            { (byte)VirtualKeyCodeEnum.VK_APPS , (ushort)KeyboardScancodeEnum.UsbHidUsageMenu },
            { (byte)VirtualKeyCodeEnum.VK_LCONTROL , (ushort)KeyboardScancodeEnum.UsbHidUsageLeftControl },
            { (byte)VirtualKeyCodeEnum.VK_LSHIFT , (ushort)KeyboardScancodeEnum.UsbHidUsageLeftShift },
            { (byte)VirtualKeyCodeEnum.VK_LMENU , (ushort)KeyboardScancodeEnum.UsbHidUsageLeftAlt },
            { (byte)VirtualKeyCodeEnum.VK_LWIN , (ushort)KeyboardScancodeEnum.UsbHidUsageLeftWin },
            { (byte)VirtualKeyCodeEnum.VK_RCONTROL , (ushort)KeyboardScancodeEnum.UsbHidUsageRightControl },
            { (byte)VirtualKeyCodeEnum.VK_RSHIFT , (ushort)KeyboardScancodeEnum.UsbHidUsageRightShift },
            { (byte)VirtualKeyCodeEnum.VK_RMENU , (ushort)KeyboardScancodeEnum.UsbHidUsageRightAlt },
            { (byte)VirtualKeyCodeEnum.VK_RWIN , (ushort)KeyboardScancodeEnum.UsbHidUsageRightWin },
            { (byte)VirtualKeyCodeEnum.VK_LBUTTON , 129 },
            { (byte)VirtualKeyCodeEnum.VK_MEDIA_NEXT_TRACK, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Scan_Next_Track },
            { (byte)VirtualKeyCodeEnum.VK_MEDIA_PREV_TRACK, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Scan_Previous_Track },
            { (byte)VirtualKeyCodeEnum.VK_MEDIA_STOP, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Stop },
            { (byte)VirtualKeyCodeEnum.VK_MEDIA_PLAY_PAUSE, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Play_Pause },
            { (byte)VirtualKeyCodeEnum.VK_VOLUME_MUTE, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Mute },
            { (byte)VirtualKeyCodeEnum.VK_VOLUME_UP, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Volume_Up },
            { (byte)VirtualKeyCodeEnum.VK_VOLUME_DOWN, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Volume_Down },
            { (byte)VirtualKeyCodeEnum.VK_LAUNCH_MEDIA_SELECT, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Al_Consumer_Control_Configuration },
            { (byte)VirtualKeyCodeEnum.VK_LAUNCH_MAIL, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Al_Email_Reader },
            { (byte)VirtualKeyCodeEnum.VK_LAUNCH_APP2, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Al_Calculator },
            { (byte)VirtualKeyCodeEnum.VK_LAUNCH_APP1, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Al_Local_Machine_Browser },
            { (byte)VirtualKeyCodeEnum.VK_BROWSER_HOME, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Ac_Home },
            { (byte)VirtualKeyCodeEnum.VK_BROWSER_BACK, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Ac_Back },
            { (byte)VirtualKeyCodeEnum.VK_BROWSER_FORWARD, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Ac_Forward },
            { (byte)VirtualKeyCodeEnum.VK_BROWSER_REFRESH, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Ac_Refresh },
            { (byte)VirtualKeyCodeEnum.VK_BROWSER_FAVORITES, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Ac_Bookmarks }
        };

        /// <summary>
        /// Must stay the exact inverse of HidUsageToKeyPositionMapping. Adding a key to one table
        /// without the other breaks round-tripping.
        /// </summary>
        protected static Dictionary<byte, byte> KeyPositionToHidUsageMapping { get; } = new Dictionary<byte, byte>()
        {
            { (byte)Defines.LedKeyPosition.ESC, (byte)KeyboardScancodeEnum.UsbHidUsageEscape },
            { (byte)Defines.LedKeyPosition.F1, (byte)KeyboardScancodeEnum.UsbHidUsageF1 },
            { (byte)Defines.LedKeyPosition.F2, (byte)KeyboardScancodeEnum.UsbHidUsageF2 },
            { (byte)Defines.LedKeyPosition.F3, (byte)KeyboardScancodeEnum.UsbHidUsageF3 },
            { (byte)Defines.LedKeyPosition.F4, (byte)KeyboardScancodeEnum.UsbHidUsageF4 },
            { (byte)Defines.LedKeyPosition.F5, (byte)KeyboardScancodeEnum.UsbHidUsageF5 },
            { (byte)Defines.LedKeyPosition.F6, (byte)KeyboardScancodeEnum.UsbHidUsageF6 },
            { (byte)Defines.LedKeyPosition.F7, (byte)KeyboardScancodeEnum.UsbHidUsageF7 },
            { (byte)Defines.LedKeyPosition.F8, (byte)KeyboardScancodeEnum.UsbHidUsageF8 },
            { (byte)Defines.LedKeyPosition.F9, (byte)KeyboardScancodeEnum.UsbHidUsageF9 },
            { (byte)Defines.LedKeyPosition.F10, (byte)KeyboardScancodeEnum.UsbHidUsageF10 },
            { (byte)Defines.LedKeyPosition.F11, (byte)KeyboardScancodeEnum.UsbHidUsageF11 },
            { (byte)Defines.LedKeyPosition.F12, (byte)KeyboardScancodeEnum.UsbHidUsageF12 },
            { (byte)Defines.LedKeyPosition.PRINTSCREEN, (byte)KeyboardScancodeEnum.UsbHidUsagePrintScreen },
            { (byte)Defines.LedKeyPosition.SCROLLLOCK, (byte)KeyboardScancodeEnum.UsbHidUsageScrollLock },
            { (byte)Defines.LedKeyPosition.PAUSEBREAK, (byte)KeyboardScancodeEnum.UsbHidUsagePause },
            { 17, 183 },
            { 18, 182 },
            { 19, 205 },
            { 20, 181 },
            { 21, 165 },
            { (byte)Defines.LedKeyPosition.TILDE, (byte)KeyboardScancodeEnum.UsbHidUsageBackQuote },
            { (byte)Defines.LedKeyPosition.DIGIT1, (byte)KeyboardScancodeEnum.UsbHidUsage1 },
            { (byte)Defines.LedKeyPosition.DIGIT2, (byte)KeyboardScancodeEnum.UsbHidUsage2 },
            { (byte)Defines.LedKeyPosition.DIGIT3, (byte)KeyboardScancodeEnum.UsbHidUsage3 },
            { (byte)Defines.LedKeyPosition.DIGIT4, (byte)KeyboardScancodeEnum.UsbHidUsage4 },
            { (byte)Defines.LedKeyPosition.DIGIT5, (byte)KeyboardScancodeEnum.UsbHidUsage5 },
            { (byte)Defines.LedKeyPosition.DIGIT6, (byte)KeyboardScancodeEnum.UsbHidUsage6 },
            { (byte)Defines.LedKeyPosition.DIGIT7, (byte)KeyboardScancodeEnum.UsbHidUsage7 },
            { (byte)Defines.LedKeyPosition.DIGIT8, (byte)KeyboardScancodeEnum.UsbHidUsage8 },
            { (byte)Defines.LedKeyPosition.DIGIT9, (byte)KeyboardScancodeEnum.UsbHidUsage9},
            { (byte)Defines.LedKeyPosition.DIGIT0, (byte)KeyboardScancodeEnum.UsbHidUsage0 },
            { (byte)Defines.LedKeyPosition.PLUS, (byte)KeyboardScancodeEnum.UsbHidUsageMinus },
            { (byte)Defines.LedKeyPosition.EUQAL, (byte)KeyboardScancodeEnum.UsbHidUsageEquals },
            { (byte)Defines.LedKeyPosition.BACKSPACE, (byte)KeyboardScancodeEnum.UsbHidUsageBackSpace },
            { (byte)Defines.LedKeyPosition.INSERT, (byte)KeyboardScancodeEnum.UsbHidUsageInsert },
            { (byte)Defines.LedKeyPosition.HOME, (byte)KeyboardScancodeEnum.UsbHidUsageHome },
            { (byte)Defines.LedKeyPosition.PAGEUP, (byte)KeyboardScancodeEnum.UsbHidUsagePageUp },
            { (byte)Defines.LedKeyPosition.NUMLOCK, (byte)KeyboardScancodeEnum.UsbHidUsageNumLock },
            { (byte)Defines.LedKeyPosition.KP_DIVIDE, (byte)KeyboardScancodeEnum.UsbHidUsageKpDivide },
            { (byte)Defines.LedKeyPosition.KP_MULTIPLE, (byte)KeyboardScancodeEnum.UsbHidUsageKpMultiply },
            { (byte)Defines.LedKeyPosition.KP_MINUS, (byte)KeyboardScancodeEnum.UsbHidUsageKpMinus },
            { 43, 166 },
            { (byte)Defines.LedKeyPosition.TAB, (byte)KeyboardScancodeEnum.UsbHidUsageTab },
            { (byte)Defines.LedKeyPosition.Q, (byte)KeyboardScancodeEnum.UsbHidUsageQ },
            { (byte)Defines.LedKeyPosition.W, (byte)KeyboardScancodeEnum.UsbHidUsageW },
            { (byte)Defines.LedKeyPosition.E, (byte)KeyboardScancodeEnum.UsbHidUsageE },
            { (byte)Defines.LedKeyPosition.R, (byte)KeyboardScancodeEnum.UsbHidUsageR },
            { (byte)Defines.LedKeyPosition.T, (byte)KeyboardScancodeEnum.UsbHidUsageT },
            { (byte)Defines.LedKeyPosition.Y, (byte)KeyboardScancodeEnum.UsbHidUsageY },
            { (byte)Defines.LedKeyPosition.U, (byte)KeyboardScancodeEnum.UsbHidUsageU },
            { (byte)Defines.LedKeyPosition.I, (byte)KeyboardScancodeEnum.UsbHidUsageI },
            { (byte)Defines.LedKeyPosition.O, (byte)KeyboardScancodeEnum.UsbHidUsageO },
            { (byte)Defines.LedKeyPosition.P, (byte)KeyboardScancodeEnum.UsbHidUsageP },
            { (byte)Defines.LedKeyPosition.LBRACKET, (byte)KeyboardScancodeEnum.UsbHidUsageLBracket },
            { (byte)Defines.LedKeyPosition.RBRACKET, (byte)KeyboardScancodeEnum.UsbHidUsageRBracket },
            { (byte)Defines.LedKeyPosition.PIPE, (byte)KeyboardScancodeEnum.UsbHidUsageBackSlash },
            { (byte)Defines.LedKeyPosition.DEL, (byte)KeyboardScancodeEnum.UsbHidUsageDelete },
            { (byte)Defines.LedKeyPosition.END, (byte)KeyboardScancodeEnum.UsbHidUsageEnd },
            { (byte)Defines.LedKeyPosition.PAGEDOWN, (byte)KeyboardScancodeEnum.UsbHidUsagePageDown },
            { (byte)Defines.LedKeyPosition.KP_7, (byte)KeyboardScancodeEnum.UsbHidUsageKp7 },
            { (byte)Defines.LedKeyPosition.KP_8, (byte)KeyboardScancodeEnum.UsbHidUsageKp8 },
            { (byte)Defines.LedKeyPosition.KP_9, (byte)KeyboardScancodeEnum.UsbHidUsageKp9 },
            { (byte)Defines.LedKeyPosition.KP_PLUS, (byte)KeyboardScancodeEnum.UsbHidUsageKpPlus },
            { 65, 167 },
            { (byte)Defines.LedKeyPosition.CAPSLOCK, (byte)KeyboardScancodeEnum.UsbHidUsageCaps },
            { (byte)Defines.LedKeyPosition.A, (byte)KeyboardScancodeEnum.UsbHidUsageA },
            { (byte)Defines.LedKeyPosition.S, (byte)KeyboardScancodeEnum.UsbHidUsageS },
            { (byte)Defines.LedKeyPosition.D, (byte)KeyboardScancodeEnum.UsbHidUsageD },
            { (byte)Defines.LedKeyPosition.F, (byte)KeyboardScancodeEnum.UsbHidUsageF },
            { (byte)Defines.LedKeyPosition.G, (byte)KeyboardScancodeEnum.UsbHidUsageG },
            { (byte)Defines.LedKeyPosition.H, (byte)KeyboardScancodeEnum.UsbHidUsageH },
            { (byte)Defines.LedKeyPosition.J, (byte)KeyboardScancodeEnum.UsbHidUsageJ },
            { (byte)Defines.LedKeyPosition.K, (byte)KeyboardScancodeEnum.UsbHidUsageK },
            { (byte)Defines.LedKeyPosition.L, (byte)KeyboardScancodeEnum.UsbHidUsageL },
            { (byte)Defines.LedKeyPosition.SEMICOLON, (byte)KeyboardScancodeEnum.UsbHidUsageSemiColon },
            { (byte)Defines.LedKeyPosition.QUOTE, (byte)KeyboardScancodeEnum.UsbHidUsageQuote },
            { (byte)Defines.LedKeyPosition.ENTER, (byte)KeyboardScancodeEnum.UsbHidUsageEnter },
            { (byte)Defines.LedKeyPosition.KP_4, (byte)KeyboardScancodeEnum.UsbHidUsageKp4 },
            { (byte)Defines.LedKeyPosition.KP_5, (byte)KeyboardScancodeEnum.UsbHidUsageKp5 },
            { (byte)Defines.LedKeyPosition.KP_6, (byte)KeyboardScancodeEnum.UsbHidUsageKp6 },
            { 82, 168 },
            { (byte)Defines.LedKeyPosition.L_SHIFT, (byte)KeyboardScancodeEnum.UsbHidUsageLeftShift },
            { (byte)Defines.LedKeyPosition.Z, (byte)KeyboardScancodeEnum.UsbHidUsageZ },
            { (byte)Defines.LedKeyPosition.X, (byte)KeyboardScancodeEnum.UsbHidUsageX },
            { (byte)Defines.LedKeyPosition.C, (byte)KeyboardScancodeEnum.UsbHidUsageC },
            { (byte)Defines.LedKeyPosition.V, (byte)KeyboardScancodeEnum.UsbHidUsageV },
            { (byte)Defines.LedKeyPosition.B, (byte)KeyboardScancodeEnum.UsbHidUsageB },
            { (byte)Defines.LedKeyPosition.N, (byte)KeyboardScancodeEnum.UsbHidUsageN },
            { (byte)Defines.LedKeyPosition.M, (byte)KeyboardScancodeEnum.UsbHidUsageM },
            { (byte)Defines.LedKeyPosition.COMMA, (byte)KeyboardScancodeEnum.UsbHidUsageComma },
            { (byte)Defines.LedKeyPosition.PERIOD, (byte)KeyboardScancodeEnum.UsbHidUsagePeriod },
            { (byte)Defines.LedKeyPosition.FORWARDSLASH, (byte)KeyboardScancodeEnum.UsbHidUsageSlash },
            { (byte)Defines.LedKeyPosition.UP, (byte)KeyboardScancodeEnum.UsbHidUsageUp },
            { 97, 171 },
            { (byte)Defines.LedKeyPosition.KP_1, (byte)KeyboardScancodeEnum.UsbHidUsageKp1 },
            { (byte)Defines.LedKeyPosition.KP_2, (byte)KeyboardScancodeEnum.UsbHidUsageKp2 },
            { (byte)Defines.LedKeyPosition.KP_3, (byte)KeyboardScancodeEnum.UsbHidUsageKp3 },
            { 102, 169 },
            { (byte)Defines.LedKeyPosition.R_SHIFT, (byte)KeyboardScancodeEnum.UsbHidUsageRightShift },
            { 95, 170 },
            { (byte)Defines.LedKeyPosition.L_CTRL, (byte)KeyboardScancodeEnum.UsbHidUsageLeftControl },
            { (byte)Defines.LedKeyPosition.LWINKEY1, (byte)KeyboardScancodeEnum.UsbHidUsageLeftWin },
            { (byte)Defines.LedKeyPosition.L_ALT, (byte)KeyboardScancodeEnum.UsbHidUsageLeftAlt },
            { (byte)Defines.LedKeyPosition.SPACE, (byte)KeyboardScancodeEnum.UsbHidUsageSpace },
            { (byte)Defines.LedKeyPosition.R_ALT, (byte)KeyboardScancodeEnum.UsbHidUsageRightAlt },
            { (byte)Defines.LedKeyPosition.RWINKEY2, (byte)KeyboardScancodeEnum.UsbHidUsageRightWin },
            { (byte)Defines.LedKeyPosition.RIGHTBTN, (byte)KeyboardScancodeEnum.UsbHidUsageMenu },
            { (byte)Defines.LedKeyPosition.R_CTRL, (byte)KeyboardScancodeEnum.UsbHidUsageRightControl },
            { (byte)Defines.LedKeyPosition.LEFT, (byte)KeyboardScancodeEnum.UsbHidUsageLeft },
            { (byte)Defines.LedKeyPosition.DOWN, (byte)KeyboardScancodeEnum.UsbHidUsageDown },
            { (byte)Defines.LedKeyPosition.RIGHT, (byte)KeyboardScancodeEnum.UsbHidUsageRight },
            { (byte)Defines.LedKeyPosition.KP_0, (byte)KeyboardScancodeEnum.UsbHidUsageKp0 },
            { (byte)Defines.LedKeyPosition.KP_PERIOD, (byte)KeyboardScancodeEnum.UsbHidUsageKpPeriod },
            { (byte)Defines.LedKeyPosition.KP_ENTER, (byte)KeyboardScancodeEnum.UsbHidUsageKpEnter }
        };

        /// <summary>
        /// Each pair is the swapped pair of KeyPositionToHidUsageMapping, listed in the same order.
        /// A lookup here followed by one there returns the starting value: usage 166 gives position
        /// 43, and position 43 gives usage 166. Because this is a Dictionary initializer, listing
        /// one usage twice would throw ArgumentException when the type is first initialized, so two
        /// key positions can never share a usage in this table.
        /// </summary>
        protected static Dictionary<byte, byte> HidUsageToKeyPositionMapping { get; } = (new Dictionary<byte, byte>() {
            { (byte)KeyboardScancodeEnum.UsbHidUsageEscape, (byte)Defines.LedKeyPosition.ESC },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF1, (byte)Defines.LedKeyPosition.F1 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF2, (byte)Defines.LedKeyPosition.F2 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF3, (byte)Defines.LedKeyPosition.F3 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF4, (byte)Defines.LedKeyPosition.F4 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF5, (byte)Defines.LedKeyPosition.F5 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF6, (byte)Defines.LedKeyPosition.F6 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF7, (byte)Defines.LedKeyPosition.F7 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF8, (byte)Defines.LedKeyPosition.F8 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF9, (byte)Defines.LedKeyPosition.F9 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF10, (byte)Defines.LedKeyPosition.F10 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF11, (byte)Defines.LedKeyPosition.F11 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF12, (byte)Defines.LedKeyPosition.F12 },
            { (byte)KeyboardScancodeEnum.UsbHidUsagePrintScreen, (byte)Defines.LedKeyPosition.PRINTSCREEN },
            { (byte)KeyboardScancodeEnum.UsbHidUsageScrollLock, (byte)Defines.LedKeyPosition.SCROLLLOCK },
            { (byte)KeyboardScancodeEnum.UsbHidUsagePause, (byte)Defines.LedKeyPosition.PAUSEBREAK },
            { 183, 17 },
            { 182, 18 },
            { 205, 19 },
            { 181, 20 },
            { 165, 21 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageBackQuote, (byte)Defines.LedKeyPosition.TILDE },
            { (byte)KeyboardScancodeEnum.UsbHidUsage1, (byte)Defines.LedKeyPosition.DIGIT1 },
            { (byte)KeyboardScancodeEnum.UsbHidUsage2, (byte)Defines.LedKeyPosition.DIGIT2 },
            { (byte)KeyboardScancodeEnum.UsbHidUsage3, (byte)Defines.LedKeyPosition.DIGIT3 },
            { (byte)KeyboardScancodeEnum.UsbHidUsage4, (byte)Defines.LedKeyPosition.DIGIT4 },
            { (byte)KeyboardScancodeEnum.UsbHidUsage5, (byte)Defines.LedKeyPosition.DIGIT5 },
            { (byte)KeyboardScancodeEnum.UsbHidUsage6, (byte)Defines.LedKeyPosition.DIGIT6 },
            { (byte)KeyboardScancodeEnum.UsbHidUsage7, (byte)Defines.LedKeyPosition.DIGIT7 },
            { (byte)KeyboardScancodeEnum.UsbHidUsage8, (byte)Defines.LedKeyPosition.DIGIT8 },
            { (byte)KeyboardScancodeEnum.UsbHidUsage9, (byte)Defines.LedKeyPosition.DIGIT9},
            { (byte)KeyboardScancodeEnum.UsbHidUsage0, (byte)Defines.LedKeyPosition.DIGIT0 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageMinus, (byte)Defines.LedKeyPosition.PLUS },
            { (byte)KeyboardScancodeEnum.UsbHidUsageEquals, (byte)Defines.LedKeyPosition.EUQAL },
            { (byte)KeyboardScancodeEnum.UsbHidUsageBackSpace, (byte)Defines.LedKeyPosition.BACKSPACE },
            { (byte)KeyboardScancodeEnum.UsbHidUsageInsert, (byte)Defines.LedKeyPosition.INSERT },
            { (byte)KeyboardScancodeEnum.UsbHidUsageHome, (byte)Defines.LedKeyPosition.HOME },
            { (byte)KeyboardScancodeEnum.UsbHidUsagePageUp, (byte)Defines.LedKeyPosition.PAGEUP },
            { (byte)KeyboardScancodeEnum.UsbHidUsageNumLock, (byte)Defines.LedKeyPosition.NUMLOCK },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKpDivide, (byte)Defines.LedKeyPosition.KP_DIVIDE },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKpMultiply, (byte)Defines.LedKeyPosition.KP_MULTIPLE },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKpMinus, (byte)Defines.LedKeyPosition.KP_MINUS },
            { 166, 43 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageTab, (byte)Defines.LedKeyPosition.TAB },
            { (byte)KeyboardScancodeEnum.UsbHidUsageQ, (byte)Defines.LedKeyPosition.Q },
            { (byte)KeyboardScancodeEnum.UsbHidUsageW, (byte)Defines.LedKeyPosition.W },
            { (byte)KeyboardScancodeEnum.UsbHidUsageE, (byte)Defines.LedKeyPosition.E },
            { (byte)KeyboardScancodeEnum.UsbHidUsageR, (byte)Defines.LedKeyPosition.R },
            { (byte)KeyboardScancodeEnum.UsbHidUsageT, (byte)Defines.LedKeyPosition.T },
            { (byte)KeyboardScancodeEnum.UsbHidUsageY, (byte)Defines.LedKeyPosition.Y },
            { (byte)KeyboardScancodeEnum.UsbHidUsageU, (byte)Defines.LedKeyPosition.U },
            { (byte)KeyboardScancodeEnum.UsbHidUsageI, (byte)Defines.LedKeyPosition.I },
            { (byte)KeyboardScancodeEnum.UsbHidUsageO, (byte)Defines.LedKeyPosition.O },
            { (byte)KeyboardScancodeEnum.UsbHidUsageP, (byte)Defines.LedKeyPosition.P },
            { (byte)KeyboardScancodeEnum.UsbHidUsageLBracket, (byte)Defines.LedKeyPosition.LBRACKET },
            { (byte)KeyboardScancodeEnum.UsbHidUsageRBracket, (byte)Defines.LedKeyPosition.RBRACKET },
            { (byte)KeyboardScancodeEnum.UsbHidUsageBackSlash, (byte)Defines.LedKeyPosition.PIPE },
            { (byte)KeyboardScancodeEnum.UsbHidUsageDelete, (byte)Defines.LedKeyPosition.DEL },
            { (byte)KeyboardScancodeEnum.UsbHidUsageEnd, (byte)Defines.LedKeyPosition.END },
            { (byte)KeyboardScancodeEnum.UsbHidUsagePageDown, (byte)Defines.LedKeyPosition.PAGEDOWN },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp7, (byte)Defines.LedKeyPosition.KP_7 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp8, (byte)Defines.LedKeyPosition.KP_8 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp9, (byte)Defines.LedKeyPosition.KP_9 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKpPlus, (byte)Defines.LedKeyPosition.KP_PLUS },
            { 167, 65 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageCaps, (byte)Defines.LedKeyPosition.CAPSLOCK },
            { (byte)KeyboardScancodeEnum.UsbHidUsageA, (byte)Defines.LedKeyPosition.A },
            { (byte)KeyboardScancodeEnum.UsbHidUsageS, (byte)Defines.LedKeyPosition.S },
            { (byte)KeyboardScancodeEnum.UsbHidUsageD, (byte)Defines.LedKeyPosition.D },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF, (byte)Defines.LedKeyPosition.F },
            { (byte)KeyboardScancodeEnum.UsbHidUsageG, (byte)Defines.LedKeyPosition.G },
            { (byte)KeyboardScancodeEnum.UsbHidUsageH, (byte)Defines.LedKeyPosition.H },
            { (byte)KeyboardScancodeEnum.UsbHidUsageJ, (byte)Defines.LedKeyPosition.J },
            { (byte)KeyboardScancodeEnum.UsbHidUsageK, (byte)Defines.LedKeyPosition.K },
            { (byte)KeyboardScancodeEnum.UsbHidUsageL, (byte)Defines.LedKeyPosition.L },
            { (byte)KeyboardScancodeEnum.UsbHidUsageSemiColon, (byte)Defines.LedKeyPosition.SEMICOLON },
            { (byte)KeyboardScancodeEnum.UsbHidUsageQuote, (byte)Defines.LedKeyPosition.QUOTE },
            { (byte)KeyboardScancodeEnum.UsbHidUsageEnter, (byte)Defines.LedKeyPosition.ENTER },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp4, (byte)Defines.LedKeyPosition.KP_4 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp5, (byte)Defines.LedKeyPosition.KP_5 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp6, (byte)Defines.LedKeyPosition.KP_6 },
            { 168, 82 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageLeftShift, (byte)Defines.LedKeyPosition.L_SHIFT },
            { (byte)KeyboardScancodeEnum.UsbHidUsageZ, (byte)Defines.LedKeyPosition.Z },
            { (byte)KeyboardScancodeEnum.UsbHidUsageX, (byte)Defines.LedKeyPosition.X },
            { (byte)KeyboardScancodeEnum.UsbHidUsageC, (byte)Defines.LedKeyPosition.C },
            { (byte)KeyboardScancodeEnum.UsbHidUsageV, (byte)Defines.LedKeyPosition.V },
            { (byte)KeyboardScancodeEnum.UsbHidUsageB, (byte)Defines.LedKeyPosition.B },
            { (byte)KeyboardScancodeEnum.UsbHidUsageN, (byte)Defines.LedKeyPosition.N },
            { (byte)KeyboardScancodeEnum.UsbHidUsageM, (byte)Defines.LedKeyPosition.M },
            { (byte)KeyboardScancodeEnum.UsbHidUsageComma, (byte)Defines.LedKeyPosition.COMMA },
            { (byte)KeyboardScancodeEnum.UsbHidUsagePeriod, (byte)Defines.LedKeyPosition.PERIOD },
            { (byte)KeyboardScancodeEnum.UsbHidUsageSlash, (byte)Defines.LedKeyPosition.FORWARDSLASH },
            { (byte)KeyboardScancodeEnum.UsbHidUsageUp, (byte)Defines.LedKeyPosition.UP },
            { 171, 97 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp1, (byte)Defines.LedKeyPosition.KP_1 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp2, (byte)Defines.LedKeyPosition.KP_2 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp3, (byte)Defines.LedKeyPosition.KP_3 },
            { 169, 102 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageRightShift, (byte)Defines.LedKeyPosition.R_SHIFT },
            { 170, 95 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageLeftControl, (byte)Defines.LedKeyPosition.L_CTRL },
            { (byte)KeyboardScancodeEnum.UsbHidUsageLeftWin, (byte)Defines.LedKeyPosition.LWINKEY1 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageLeftAlt, (byte)Defines.LedKeyPosition.L_ALT },
            { (byte)KeyboardScancodeEnum.UsbHidUsageSpace, (byte)Defines.LedKeyPosition.SPACE },
            { (byte)KeyboardScancodeEnum.UsbHidUsageRightAlt, (byte)Defines.LedKeyPosition.R_ALT },
            { (byte)KeyboardScancodeEnum.UsbHidUsageRightWin, (byte)Defines.LedKeyPosition.RWINKEY2 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageMenu, (byte)Defines.LedKeyPosition.RIGHTBTN },
            { (byte)KeyboardScancodeEnum.UsbHidUsageRightControl, (byte)Defines.LedKeyPosition.R_CTRL },
            { (byte)KeyboardScancodeEnum.UsbHidUsageLeft, (byte)Defines.LedKeyPosition.LEFT },
            { (byte)KeyboardScancodeEnum.UsbHidUsageDown, (byte)Defines.LedKeyPosition.DOWN },
            { (byte)KeyboardScancodeEnum.UsbHidUsageRight, (byte)Defines.LedKeyPosition.RIGHT },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp0, (byte)Defines.LedKeyPosition.KP_0 },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKpPeriod, (byte)Defines.LedKeyPosition.KP_PERIOD },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKpEnter, (byte)Defines.LedKeyPosition.KP_ENTER }
        });

        /// <summary>
        /// Single-byte keyboard codes. HidUsageToVirtualKeyCodeMapping1 is its inverse and must be
        /// edited with it.
        /// </summary>
        protected static Dictionary<byte, byte> VirtualKeyCodeToHidUsageMapping1 { get; } = new Dictionary<byte, byte>()
        {
            { (byte)VirtualKeyCodeEnum.VK_A , (byte)KeyboardScancodeEnum.UsbHidUsageA },
            { (byte)VirtualKeyCodeEnum.VK_B , (byte)KeyboardScancodeEnum.UsbHidUsageB },
            { (byte)VirtualKeyCodeEnum.VK_C , (byte)KeyboardScancodeEnum.UsbHidUsageC },
            { (byte)VirtualKeyCodeEnum.VK_D , (byte)KeyboardScancodeEnum.UsbHidUsageD },
            { (byte)VirtualKeyCodeEnum.VK_E , (byte)KeyboardScancodeEnum.UsbHidUsageE },
            { (byte)VirtualKeyCodeEnum.VK_F , (byte)KeyboardScancodeEnum.UsbHidUsageF },
            { (byte)VirtualKeyCodeEnum.VK_G , (byte)KeyboardScancodeEnum.UsbHidUsageG },
            { (byte)VirtualKeyCodeEnum.VK_H , (byte)KeyboardScancodeEnum.UsbHidUsageH },
            { (byte)VirtualKeyCodeEnum.VK_I , (byte)KeyboardScancodeEnum.UsbHidUsageI },
            { (byte)VirtualKeyCodeEnum.VK_J , (byte)KeyboardScancodeEnum.UsbHidUsageJ },
            { (byte)VirtualKeyCodeEnum.VK_K , (byte)KeyboardScancodeEnum.UsbHidUsageK },
            { (byte)VirtualKeyCodeEnum.VK_L , (byte)KeyboardScancodeEnum.UsbHidUsageL },
            { (byte)VirtualKeyCodeEnum.VK_M , (byte)KeyboardScancodeEnum.UsbHidUsageM },
            { (byte)VirtualKeyCodeEnum.VK_N , (byte)KeyboardScancodeEnum.UsbHidUsageN },
            { (byte)VirtualKeyCodeEnum.VK_O , (byte)KeyboardScancodeEnum.UsbHidUsageO },
            { (byte)VirtualKeyCodeEnum.VK_P , (byte)KeyboardScancodeEnum.UsbHidUsageP },
            { (byte)VirtualKeyCodeEnum.VK_Q , (byte)KeyboardScancodeEnum.UsbHidUsageQ },
            { (byte)VirtualKeyCodeEnum.VK_R , (byte)KeyboardScancodeEnum.UsbHidUsageR },
            { (byte)VirtualKeyCodeEnum.VK_S , (byte)KeyboardScancodeEnum.UsbHidUsageS },
            { (byte)VirtualKeyCodeEnum.VK_T , (byte)KeyboardScancodeEnum.UsbHidUsageT },
            { (byte)VirtualKeyCodeEnum.VK_U , (byte)KeyboardScancodeEnum.UsbHidUsageU },
            { (byte)VirtualKeyCodeEnum.VK_V , (byte)KeyboardScancodeEnum.UsbHidUsageV },
            { (byte)VirtualKeyCodeEnum.VK_W , (byte)KeyboardScancodeEnum.UsbHidUsageW },
            { (byte)VirtualKeyCodeEnum.VK_X , (byte)KeyboardScancodeEnum.UsbHidUsageX },
            { (byte)VirtualKeyCodeEnum.VK_Y , (byte)KeyboardScancodeEnum.UsbHidUsageY },
            { (byte)VirtualKeyCodeEnum.VK_Z , (byte)KeyboardScancodeEnum.UsbHidUsageZ },
            { (byte)VirtualKeyCodeEnum.VK_1 , (byte)KeyboardScancodeEnum.UsbHidUsage1 },
            { (byte)VirtualKeyCodeEnum.VK_2 , (byte)KeyboardScancodeEnum.UsbHidUsage2 },
            { (byte)VirtualKeyCodeEnum.VK_3 , (byte)KeyboardScancodeEnum.UsbHidUsage3 },
            { (byte)VirtualKeyCodeEnum.VK_4 , (byte)KeyboardScancodeEnum.UsbHidUsage4 },
            { (byte)VirtualKeyCodeEnum.VK_5 , (byte)KeyboardScancodeEnum.UsbHidUsage5 },
            { (byte)VirtualKeyCodeEnum.VK_6 , (byte)KeyboardScancodeEnum.UsbHidUsage6 },
            { (byte)VirtualKeyCodeEnum.VK_7 , (byte)KeyboardScancodeEnum.UsbHidUsage7 },
            { (byte)VirtualKeyCodeEnum.VK_8 , (byte)KeyboardScancodeEnum.UsbHidUsage8 },
            { (byte)VirtualKeyCodeEnum.VK_9 , (byte)KeyboardScancodeEnum.UsbHidUsage9 },
            { (byte)VirtualKeyCodeEnum.VK_0 , (byte)KeyboardScancodeEnum.UsbHidUsage0 },
            { (byte)VirtualKeyCodeEnum.VK_RETURN , (byte)KeyboardScancodeEnum.UsbHidUsageEnter },
            { (byte)VirtualKeyCodeEnum.VK_ESCAPE , (byte)KeyboardScancodeEnum.UsbHidUsageEscape },
            { (byte)VirtualKeyCodeEnum.VK_BACK , (byte)KeyboardScancodeEnum.UsbHidUsageBackSpace },
            { (byte)VirtualKeyCodeEnum.VK_TAB , (byte)KeyboardScancodeEnum.UsbHidUsageTab },
            { (byte)VirtualKeyCodeEnum.VK_SPACE , (byte)KeyboardScancodeEnum.UsbHidUsageSpace },
            { (byte)VirtualKeyCodeEnum.VK_OEM_MINUS , (byte)KeyboardScancodeEnum.UsbHidUsageMinus },
            { (byte)VirtualKeyCodeEnum.VK_OEM_PLUS , (byte)KeyboardScancodeEnum.UsbHidUsageEquals },
            { (byte)VirtualKeyCodeEnum.VK_OEM_4 , (byte)KeyboardScancodeEnum.UsbHidUsageLBracket },
            { (byte)VirtualKeyCodeEnum.VK_OEM_6 , (byte)KeyboardScancodeEnum.UsbHidUsageRBracket },
            { (byte)VirtualKeyCodeEnum.VK_OEM_5 , (byte)KeyboardScancodeEnum.UsbHidUsageBackSlash },
            { (byte)VirtualKeyCodeEnum.VK_OEM_1 , (byte)KeyboardScancodeEnum.UsbHidUsageSemiColon },
            { (byte)VirtualKeyCodeEnum.VK_OEM_7 , (byte)KeyboardScancodeEnum.UsbHidUsageQuote },
            { (byte)VirtualKeyCodeEnum.VK_OEM_3 , (byte)KeyboardScancodeEnum.UsbHidUsageBackQuote },
            { (byte)VirtualKeyCodeEnum.VK_OEM_COMMA , (byte)KeyboardScancodeEnum.UsbHidUsageComma },
            { (byte)VirtualKeyCodeEnum.VK_OEM_PERIOD , (byte)KeyboardScancodeEnum.UsbHidUsagePeriod },
            { (byte)VirtualKeyCodeEnum.VK_OEM_2 , (byte)KeyboardScancodeEnum.UsbHidUsageSlash },
            { (byte)VirtualKeyCodeEnum.VK_CAPITAL , (byte)KeyboardScancodeEnum.UsbHidUsageCaps },
            { (byte)VirtualKeyCodeEnum.VK_F1 , (byte)KeyboardScancodeEnum.UsbHidUsageF1 },
            { (byte)VirtualKeyCodeEnum.VK_F2 , (byte)KeyboardScancodeEnum.UsbHidUsageF2 },
            { (byte)VirtualKeyCodeEnum.VK_F3 , (byte)KeyboardScancodeEnum.UsbHidUsageF3 },
            { (byte)VirtualKeyCodeEnum.VK_F4 , (byte)KeyboardScancodeEnum.UsbHidUsageF4 },
            { (byte)VirtualKeyCodeEnum.VK_F5 , (byte)KeyboardScancodeEnum.UsbHidUsageF5 },
            { (byte)VirtualKeyCodeEnum.VK_F6 , (byte)KeyboardScancodeEnum.UsbHidUsageF6 },
            { (byte)VirtualKeyCodeEnum.VK_F7 , (byte)KeyboardScancodeEnum.UsbHidUsageF7 },
            { (byte)VirtualKeyCodeEnum.VK_F8 , (byte)KeyboardScancodeEnum.UsbHidUsageF8 },
            { (byte)VirtualKeyCodeEnum.VK_F9 , (byte)KeyboardScancodeEnum.UsbHidUsageF9 },
            { (byte)VirtualKeyCodeEnum.VK_F10 , (byte)KeyboardScancodeEnum.UsbHidUsageF10 },
            { (byte)VirtualKeyCodeEnum.VK_F11 , (byte)KeyboardScancodeEnum.UsbHidUsageF11 },
            { (byte)VirtualKeyCodeEnum.VK_F12 , (byte)KeyboardScancodeEnum.UsbHidUsageF12 },
            { (byte)VirtualKeyCodeEnum.VK_SNAPSHOT , (byte)KeyboardScancodeEnum.UsbHidUsagePrintScreen },
            { (byte)VirtualKeyCodeEnum.VK_SCROLL , (byte)KeyboardScancodeEnum.UsbHidUsageScrollLock },
            { (byte)VirtualKeyCodeEnum.VK_PAUSE , (byte)KeyboardScancodeEnum.UsbHidUsagePause },
            { (byte)VirtualKeyCodeEnum.VK_INSERT , (byte)KeyboardScancodeEnum.UsbHidUsageInsert },
            { (byte)VirtualKeyCodeEnum.VK_HOME , (byte)KeyboardScancodeEnum.UsbHidUsageHome },
            { (byte)VirtualKeyCodeEnum.VK_PRIOR , (byte)KeyboardScancodeEnum.UsbHidUsagePageUp },
            { (byte)VirtualKeyCodeEnum.VK_DELETE , (byte)KeyboardScancodeEnum.UsbHidUsageDelete },
            { (byte)VirtualKeyCodeEnum.VK_END , (byte)KeyboardScancodeEnum.UsbHidUsageEnd },
            { (byte)VirtualKeyCodeEnum.VK_NEXT , (byte)KeyboardScancodeEnum.UsbHidUsagePageDown },
            { (byte)VirtualKeyCodeEnum.VK_RIGHT , (byte)KeyboardScancodeEnum.UsbHidUsageRight },
            { (byte)VirtualKeyCodeEnum.VK_LEFT , (byte)KeyboardScancodeEnum.UsbHidUsageLeft },
            { (byte)VirtualKeyCodeEnum.VK_DOWN , (byte)KeyboardScancodeEnum.UsbHidUsageDown },
            { (byte)VirtualKeyCodeEnum.VK_UP , (byte)KeyboardScancodeEnum.UsbHidUsageUp },
            { (byte)VirtualKeyCodeEnum.VK_APPS , (byte)KeyboardScancodeEnum.UsbHidUsageMenu },
            { (byte)VirtualKeyCodeEnum.VK_LCONTROL , (byte)KeyboardScancodeEnum.UsbHidUsageLeftControl },
            { (byte)VirtualKeyCodeEnum.VK_LSHIFT , (byte)KeyboardScancodeEnum.UsbHidUsageLeftShift },
            { (byte)VirtualKeyCodeEnum.VK_LMENU , (byte)KeyboardScancodeEnum.UsbHidUsageLeftAlt },
            { (byte)VirtualKeyCodeEnum.VK_LWIN, (byte)KeyboardScancodeEnum.UsbHidUsageLeftWin },
            { (byte)VirtualKeyCodeEnum.VK_RCONTROL , (byte)KeyboardScancodeEnum.UsbHidUsageRightControl },
            { (byte)VirtualKeyCodeEnum.VK_RSHIFT , (byte)KeyboardScancodeEnum.UsbHidUsageRightShift },
            { (byte)VirtualKeyCodeEnum.VK_RMENU , (byte)KeyboardScancodeEnum.UsbHidUsageRightAlt },
            { (byte)VirtualKeyCodeEnum.VK_RWIN , (byte)KeyboardScancodeEnum.UsbHidUsageRightWin },
            { (byte)VirtualKeyCodeEnum.VK_NUMLOCK , (byte)KeyboardScancodeEnum.UsbHidUsageNumLock },
            { (byte)VirtualKeyCodeEnum.VK_DIVIDE , (byte)KeyboardScancodeEnum.UsbHidUsageKpDivide },
            { (byte)VirtualKeyCodeEnum.VK_MULTIPLY , (byte)KeyboardScancodeEnum.UsbHidUsageKpMultiply },
            { (byte)VirtualKeyCodeEnum.VK_SUBTRACT , (byte)KeyboardScancodeEnum.UsbHidUsageKpMinus },
            { (byte)VirtualKeyCodeEnum.VK_ADD , (byte)KeyboardScancodeEnum.UsbHidUsageKpPlus },
            { 225 , (byte)KeyboardScancodeEnum.UsbHidUsageKpEnter },
            { (byte)VirtualKeyCodeEnum.VK_DECIMAL , (byte)KeyboardScancodeEnum.UsbHidUsageKpPeriod },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD1 , (byte)KeyboardScancodeEnum.UsbHidUsageKp1 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD2 , (byte)KeyboardScancodeEnum.UsbHidUsageKp2 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD3 , (byte)KeyboardScancodeEnum.UsbHidUsageKp3 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD4 , (byte)KeyboardScancodeEnum.UsbHidUsageKp4 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD5 , (byte)KeyboardScancodeEnum.UsbHidUsageKp5 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD6 , (byte)KeyboardScancodeEnum.UsbHidUsageKp6 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD7 , (byte)KeyboardScancodeEnum.UsbHidUsageKp7 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD8 , (byte)KeyboardScancodeEnum.UsbHidUsageKp8 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD9 , (byte)KeyboardScancodeEnum.UsbHidUsageKp9 },
            { (byte)VirtualKeyCodeEnum.VK_NUMPAD0 , (byte)KeyboardScancodeEnum.UsbHidUsageKp0 },
            { (byte)VirtualKeyCodeEnum.VK_LBUTTON , 129 }
        };

        /// <summary>
        /// Consumer-control usages are 16-bit and are written as 3-byte records by GetMacorData.
        /// HidUsageToVirtualKeyCodeMapping2 is its inverse.
        /// </summary>
        protected static Dictionary<byte, ushort> VirtualKeyCodeToHidUsageMapping2 { get; } = new Dictionary<byte, ushort>()
        {
            { (byte)VirtualKeyCodeEnum.VK_MEDIA_NEXT_TRACK, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Scan_Next_Track },
            { (byte)VirtualKeyCodeEnum.VK_MEDIA_PREV_TRACK, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Scan_Previous_Track },
            { (byte)VirtualKeyCodeEnum.VK_MEDIA_STOP, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Stop },
            { (byte)VirtualKeyCodeEnum.VK_MEDIA_PLAY_PAUSE, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Play_Pause },
            { (byte)VirtualKeyCodeEnum.VK_VOLUME_MUTE, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Mute },
            { (byte)VirtualKeyCodeEnum.VK_VOLUME_UP, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Volume_Up },
            { (byte)VirtualKeyCodeEnum.VK_VOLUME_DOWN, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Volume_Down },
            { (byte)VirtualKeyCodeEnum.VK_LAUNCH_MEDIA_SELECT, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Al_Consumer_Control_Configuration },
            { (byte)VirtualKeyCodeEnum.VK_LAUNCH_MAIL, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Al_Email_Reader },
            { (byte)VirtualKeyCodeEnum.VK_LAUNCH_APP2, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Al_Calculator },
            { (byte)VirtualKeyCodeEnum.VK_LAUNCH_APP1, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Al_Local_Machine_Browser },
            { (byte)VirtualKeyCodeEnum.VK_BROWSER_HOME, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Ac_Home },
            { (byte)VirtualKeyCodeEnum.VK_BROWSER_BACK, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Ac_Back },
            { (byte)VirtualKeyCodeEnum.VK_BROWSER_FORWARD, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Ac_Forward },
            { (byte)VirtualKeyCodeEnum.VK_BROWSER_REFRESH, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Ac_Refresh },
            { (byte)VirtualKeyCodeEnum.VK_BROWSER_FAVORITES, (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Ac_Bookmarks }
        };

        /// <summary>
        /// Reverse of VirtualKeyCodeToHidUsageMapping1, keyed by single-byte usage. It also carries
        /// the two entries that the forward table gives as plain numbers, so usage 129 maps back to
        /// VK_LBUTTON and the keypad Enter usage maps back to 225. A usage listed twice would make
        /// the initializer throw ArgumentException on first use of the type.
        /// </summary>
        protected static Dictionary<byte, byte> HidUsageToVirtualKeyCodeMapping1 { get; } = (new Dictionary<byte, byte>(){
            { (byte)KeyboardScancodeEnum.UsbHidUsageA, (byte)VirtualKeyCodeEnum.VK_A  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageB, (byte)VirtualKeyCodeEnum.VK_B  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageC, (byte)VirtualKeyCodeEnum.VK_C  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageD, (byte)VirtualKeyCodeEnum.VK_D  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageE, (byte)VirtualKeyCodeEnum.VK_E  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF, (byte)VirtualKeyCodeEnum.VK_F  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageG, (byte)VirtualKeyCodeEnum.VK_G  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageH, (byte)VirtualKeyCodeEnum.VK_H  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageI, (byte)VirtualKeyCodeEnum.VK_I  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageJ, (byte)VirtualKeyCodeEnum.VK_J  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageK, (byte)VirtualKeyCodeEnum.VK_K  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageL, (byte)VirtualKeyCodeEnum.VK_L  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageM, (byte)VirtualKeyCodeEnum.VK_M  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageN, (byte)VirtualKeyCodeEnum.VK_N  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageO, (byte)VirtualKeyCodeEnum.VK_O  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageP, (byte)VirtualKeyCodeEnum.VK_P  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageQ, (byte)VirtualKeyCodeEnum.VK_Q  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageR, (byte)VirtualKeyCodeEnum.VK_R  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageS, (byte)VirtualKeyCodeEnum.VK_S  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageT, (byte)VirtualKeyCodeEnum.VK_T  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageU, (byte)VirtualKeyCodeEnum.VK_U  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageV, (byte)VirtualKeyCodeEnum.VK_V  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageW, (byte)VirtualKeyCodeEnum.VK_W  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageX, (byte)VirtualKeyCodeEnum.VK_X  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageY, (byte)VirtualKeyCodeEnum.VK_Y  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageZ, (byte)VirtualKeyCodeEnum.VK_Z  },
            { (byte)KeyboardScancodeEnum.UsbHidUsage1, (byte)VirtualKeyCodeEnum.VK_1  },
            { (byte)KeyboardScancodeEnum.UsbHidUsage2, (byte)VirtualKeyCodeEnum.VK_2  },
            { (byte)KeyboardScancodeEnum.UsbHidUsage3, (byte)VirtualKeyCodeEnum.VK_3  },
            { (byte)KeyboardScancodeEnum.UsbHidUsage4, (byte)VirtualKeyCodeEnum.VK_4  },
            { (byte)KeyboardScancodeEnum.UsbHidUsage5, (byte)VirtualKeyCodeEnum.VK_5  },
            { (byte)KeyboardScancodeEnum.UsbHidUsage6, (byte)VirtualKeyCodeEnum.VK_6  },
            { (byte)KeyboardScancodeEnum.UsbHidUsage7, (byte)VirtualKeyCodeEnum.VK_7  },
            { (byte)KeyboardScancodeEnum.UsbHidUsage8, (byte)VirtualKeyCodeEnum.VK_8  },
            { (byte)KeyboardScancodeEnum.UsbHidUsage9, (byte)VirtualKeyCodeEnum.VK_9  },
            { (byte)KeyboardScancodeEnum.UsbHidUsage0, (byte)VirtualKeyCodeEnum.VK_0  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageEnter, (byte)VirtualKeyCodeEnum.VK_RETURN  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageEscape, (byte)VirtualKeyCodeEnum.VK_ESCAPE  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageBackSpace, (byte)VirtualKeyCodeEnum.VK_BACK  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageTab, (byte)VirtualKeyCodeEnum.VK_TAB  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageSpace, (byte)VirtualKeyCodeEnum.VK_SPACE  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageMinus, (byte)VirtualKeyCodeEnum.VK_OEM_MINUS  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageEquals, (byte)VirtualKeyCodeEnum.VK_OEM_PLUS  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageLBracket, (byte)VirtualKeyCodeEnum.VK_OEM_4  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageRBracket, (byte)VirtualKeyCodeEnum.VK_OEM_6  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageBackSlash, (byte)VirtualKeyCodeEnum.VK_OEM_5  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageSemiColon, (byte)VirtualKeyCodeEnum.VK_OEM_1  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageQuote, (byte)VirtualKeyCodeEnum.VK_OEM_7  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageBackQuote, (byte)VirtualKeyCodeEnum.VK_OEM_3  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageComma, (byte)VirtualKeyCodeEnum.VK_OEM_COMMA  },
            { (byte)KeyboardScancodeEnum.UsbHidUsagePeriod, (byte)VirtualKeyCodeEnum.VK_OEM_PERIOD  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageSlash, (byte)VirtualKeyCodeEnum.VK_OEM_2  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageCaps, (byte)VirtualKeyCodeEnum.VK_CAPITAL  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF1, (byte)VirtualKeyCodeEnum.VK_F1  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF2, (byte)VirtualKeyCodeEnum.VK_F2  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF3, (byte)VirtualKeyCodeEnum.VK_F3  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF4, (byte)VirtualKeyCodeEnum.VK_F4  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF5, (byte)VirtualKeyCodeEnum.VK_F5  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF6, (byte)VirtualKeyCodeEnum.VK_F6  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF7, (byte)VirtualKeyCodeEnum.VK_F7  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF8, (byte)VirtualKeyCodeEnum.VK_F8  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF9, (byte)VirtualKeyCodeEnum.VK_F9  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF10, (byte)VirtualKeyCodeEnum.VK_F10  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF11, (byte)VirtualKeyCodeEnum.VK_F11  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageF12, (byte)VirtualKeyCodeEnum.VK_F12  },
            { (byte)KeyboardScancodeEnum.UsbHidUsagePrintScreen, (byte)VirtualKeyCodeEnum.VK_SNAPSHOT  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageScrollLock, (byte)VirtualKeyCodeEnum.VK_SCROLL  },
            { (byte)KeyboardScancodeEnum.UsbHidUsagePause, (byte)VirtualKeyCodeEnum.VK_PAUSE  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageInsert, (byte)VirtualKeyCodeEnum.VK_INSERT  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageHome, (byte)VirtualKeyCodeEnum.VK_HOME  },
            { (byte)KeyboardScancodeEnum.UsbHidUsagePageUp, (byte)VirtualKeyCodeEnum.VK_PRIOR  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageDelete, (byte)VirtualKeyCodeEnum.VK_DELETE  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageEnd, (byte)VirtualKeyCodeEnum.VK_END  },
            { (byte)KeyboardScancodeEnum.UsbHidUsagePageDown, (byte)VirtualKeyCodeEnum.VK_NEXT  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageRight, (byte)VirtualKeyCodeEnum.VK_RIGHT  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageLeft, (byte)VirtualKeyCodeEnum.VK_LEFT  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageDown, (byte)VirtualKeyCodeEnum.VK_DOWN  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageUp, (byte)VirtualKeyCodeEnum.VK_UP  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageMenu, (byte)VirtualKeyCodeEnum.VK_APPS  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageLeftControl, (byte)VirtualKeyCodeEnum.VK_LCONTROL  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageLeftShift, (byte)VirtualKeyCodeEnum.VK_LSHIFT  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageLeftAlt, (byte)VirtualKeyCodeEnum.VK_LMENU  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageLeftWin, (byte)VirtualKeyCodeEnum.VK_LWIN},
            { (byte)KeyboardScancodeEnum.UsbHidUsageRightControl, (byte)VirtualKeyCodeEnum.VK_RCONTROL  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageRightShift, (byte)VirtualKeyCodeEnum.VK_RSHIFT  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageRightAlt, (byte)VirtualKeyCodeEnum.VK_RMENU  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageRightWin, (byte)VirtualKeyCodeEnum.VK_RWIN  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageNumLock, (byte)VirtualKeyCodeEnum.VK_NUMLOCK  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKpDivide, (byte)VirtualKeyCodeEnum.VK_DIVIDE  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKpMultiply, (byte)VirtualKeyCodeEnum.VK_MULTIPLY  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKpMinus, (byte)VirtualKeyCodeEnum.VK_SUBTRACT  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKpPlus, (byte)VirtualKeyCodeEnum.VK_ADD  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKpEnter, 225  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKpPeriod, (byte)VirtualKeyCodeEnum.VK_DECIMAL  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp1, (byte)VirtualKeyCodeEnum.VK_NUMPAD1  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp2, (byte)VirtualKeyCodeEnum.VK_NUMPAD2  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp3, (byte)VirtualKeyCodeEnum.VK_NUMPAD3  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp4, (byte)VirtualKeyCodeEnum.VK_NUMPAD4  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp5, (byte)VirtualKeyCodeEnum.VK_NUMPAD5  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp6, (byte)VirtualKeyCodeEnum.VK_NUMPAD6  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp7, (byte)VirtualKeyCodeEnum.VK_NUMPAD7  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp8, (byte)VirtualKeyCodeEnum.VK_NUMPAD8  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp9, (byte)VirtualKeyCodeEnum.VK_NUMPAD9  },
            { (byte)KeyboardScancodeEnum.UsbHidUsageKp0, (byte)VirtualKeyCodeEnum.VK_NUMPAD0  },
            { 129 , (byte)VirtualKeyCodeEnum.VK_LBUTTON }
        });

        /// <summary>
        /// Reverse of VirtualKeyCodeToHidUsageMapping2, with the same 16 entries swapped in the
        /// same order. Keys are ushort because consumer-control usages need two bytes, which
        /// GetMacorData writes low byte first. An entry added to the forward table needs its
        /// swapped pair here too.
        /// </summary>
        protected static Dictionary<ushort, byte> HidUsageToVirtualKeyCodeMapping2 { get; } = (new Dictionary<ushort, byte>(){
            { (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Scan_Next_Track, (byte)VirtualKeyCodeEnum.VK_MEDIA_NEXT_TRACK },
            { (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Scan_Previous_Track, (byte)VirtualKeyCodeEnum.VK_MEDIA_PREV_TRACK },
            { (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Stop, (byte)VirtualKeyCodeEnum.VK_MEDIA_STOP },
            { (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Play_Pause, (byte)VirtualKeyCodeEnum.VK_MEDIA_PLAY_PAUSE },
            { (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Mute, (byte)VirtualKeyCodeEnum.VK_VOLUME_MUTE },
            { (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Volume_Up, (byte)VirtualKeyCodeEnum.VK_VOLUME_UP },
            { (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Volume_Down, (byte)VirtualKeyCodeEnum.VK_VOLUME_DOWN },
            { (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Al_Consumer_Control_Configuration, (byte)VirtualKeyCodeEnum.VK_LAUNCH_MEDIA_SELECT },
            { (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Al_Email_Reader, (byte)VirtualKeyCodeEnum.VK_LAUNCH_MAIL },
            { (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Al_Calculator, (byte)VirtualKeyCodeEnum.VK_LAUNCH_APP2 },
            { (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Al_Local_Machine_Browser, (byte)VirtualKeyCodeEnum.VK_LAUNCH_APP1 },
            { (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Ac_Home, (byte)VirtualKeyCodeEnum.VK_BROWSER_HOME },
            { (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Ac_Back, (byte)VirtualKeyCodeEnum.VK_BROWSER_BACK },
            { (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Ac_Forward, (byte)VirtualKeyCodeEnum.VK_BROWSER_FORWARD },
            { (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Ac_Refresh, (byte)VirtualKeyCodeEnum.VK_BROWSER_REFRESH },
            { (ushort)ConsumerControlUsageHidEnum.Hid_Consumer_Ac_Bookmarks, (byte)VirtualKeyCodeEnum.VK_BROWSER_FAVORITES }
        });

        /// <summary>
        /// Counts how many key bindings use each macro name, checking both the normal and the shift
        /// layer of every key. One key bound in both layers counts twice. Keys whose report fails
        /// are skipped. When IsMacro is false, the result is always empty.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<string, byte> GetMacroBindingList()
        {
            // Counts are bytes and start at 1 the first time a name is seen. Because names, not
            // slot parameters, are the keys, two keys whose parameters GetMacroName turns into the
            // same name are merged into one count.
            var retVal = new Dictionary<string, byte>();
            // Enum.GetValues returns the defined members of LedKeyPosition in ascending order of
            // their unsigned value, and each one is queried. The IsMacro test sits inside the
            // loop, so with the flag false the loop still walks the whole enum but sends no
            // report.
            foreach (Defines.LedKeyPosition keyPosition in Enum.GetValues(typeof(Defines.LedKeyPosition)))
            {
                // MAX_COUNT and LEDNA are enum members, not keys, so they are not queried.
                if (IsMacro && keyPosition != Defines.LedKeyPosition.MAX_COUNT && keyPosition != Defines.LedKeyPosition.LEDNA)
                {
                    // Asks for the key's definition in the normal RAM layer. The KeyDefine
                    // argument is only an empty placeholder. The report is passed by ref, and the
                    // next line reads the KeyDefine that ExecuteReport leaves in it.
                    KeyFunctionRamFeatureReport report = new KeyFunctionRamFeatureReport(GeneralUsbSubCommand.GET, GeneralUsbSubCommand.GET_RAM_NORMAL, keyPosition, default(Defines.KeyDefine));
                    // The && short-circuits, so KeyDefine is read only when the call returned
                    // true. A key whose Function is anything other than MacroFunction contributes
                    // nothing, the same as a key whose read failed.
                    if (ExecuteReport(ref report, 5) && report.KeyDefine.Function == Defines.KeyFunction.MacroFunction)
                    {
                        // For a macro-function key, Parameter1 is the value that GetMacroName
                        // turns into a name, and the count is kept under that name.
                        string macroName = GetMacroName(report.KeyDefine.Parameter1);
                        // The first sighting adds the name with count 1, and each later binding
                        // adds one. Example: a macro on keys A and B in the normal layer and on A
                        // in the shift layer ends with count 3.
                        if (retVal.ContainsKey(macroName))
                        {
                            retVal[macroName]++;
                        }
                        else
                        {
                            retVal.Add(macroName, 1);
                        }
                    }

                    // The shift layer is queried with a freshly built report rather than the one
                    // just answered, so no field of the normal-layer reply carries into the second
                    // request. This query runs even when the normal-layer query failed.
                    report = new KeyFunctionRamFeatureReport(GeneralUsbSubCommand.GET, GeneralUsbSubCommand.GET_RAM_SHIFT, keyPosition, default(Defines.KeyDefine));
                    // Same test as for the normal layer, so a failure here skips only the shift
                    // half of this key.
                    if (ExecuteReport(ref report, 5) && report.KeyDefine.Function == Defines.KeyFunction.MacroFunction)
                    {
                        string macroName = GetMacroName(report.KeyDefine.Parameter1);
                        if (retVal.ContainsKey(macroName))
                        {
                            retVal[macroName]++;
                        }
                        else
                        {
                            retVal.Add(macroName, 1);
                        }
                    }
                }
            }

            // A macro that no key uses is absent from the result rather than present with 0, so a
            // missing name means zero uses.
            return retVal;
        }

        /// <summary>
        /// Deleting is an ADD with status 0xFF and zero data and name lengths. Index 0 and a
        /// disabled IsMacro both return false without contacting the device.
        /// </summary>
        protected override bool DoDeleteMacro(byte macroIndex)
        {
            // The flag is checked before the index, so with IsMacro false even a valid index
            // returns false and nothing is sent.
            if (!IsMacro)
            {
                return false;
            }

            if (macroIndex > 0)
            {
                // The index in the ADD request picks the slot that is overwritten. No SetName call
                // is made, which matches the zero name length set below.
                MacroUsbFeatureReport report = new MacroUsbFeatureReport(MacroFunction.ADD, macroIndex, ResponseCommand.NORMAL);
                report.MacroStatusOfUse = 0xFF;
                // Both lengths are cleared, so the request carries no macro bytes and no name.
                // Together with the 0xFF status, this is the whole difference between this request
                // and the ADD that SaveMacro sends.
                report.LengthOfMacroData = 0;
                report.LengthOfMacroName = 0;
                // The checksum is computed after the fields are set, so it covers the cleared
                // lengths.
                report.CalculateCheckSum();
                // Returns the raw result of the send. Neither name map that LoadMapping fills is
                // updated here, so the deleted slot stays in them until a caller removes it or the
                // maps are loaded again.
                return ExecuteReport(ref report, 150);
            }

            return false;
        }

        /// <summary>
        /// Reads every stored macro into both maps. The SEARCH request with index 0 returns one
        /// byte per slot at buffer offsets 8..107. A value of 1 there marks an occupied slot.
        /// </summary>
        protected override void LoadMapping(Dictionary<byte, string> macroNamesMapping, Dictionary<string, byte> macroIndexsMapping)
        {
            // Only the function and index are set before the checksum. The reply overwrites the
            // same report through ref, and its bytes are read below.
            MacroUsbFeatureReport report = new MacroUsbFeatureReport(MacroFunction.SEARCH, 0, ResponseCommand.NORMAL);
            report.CalculateCheckSum();
            // On failure nothing is added and no exception is thrown, so to the caller an empty
            // device and one that did not answer look the same.
            var retVal = ExecuteReport(ref report, 150);
            // The caller's dictionaries are never cleared here. Entries already present stay, and
            // a name already mapped keeps a device slot with the same name from being added
            // further down.
            if (retVal)
            {
                // Serializing turns the answered report into raw bytes so the flags can be read at
                // fixed offsets. The offsets 8..107 therefore depend on the serialized field
                // layout of MacroUsbFeatureReport, and moving a field in that type moves them.
                byte[] buffer = StructToByteArrayConverter.Serialize(report);
                // A byte counter is enough because the last value is 107. The loop runs exactly
                // 100 times and ends when i reaches 108, without wrapping.
                for (byte i = 8; i <= 107; i++)
                {
                    // Only the exact value 1 counts as occupied. A 0 or any other value leaves
                    // that slot out of both maps.
                    if (buffer[i] == 1)
                    {
                        // Offset 8 maps to slot 1 and offset 107 maps to slot 100, matching
                        // UserMacroCount.
                        byte macroIndex = (byte)(i - 7);
                        // The flags come from buffer, which was taken from the occupancy answer,
                        // so replacing report with a per-slot request here does not change what
                        // later iterations read.
                        report = new MacroUsbFeatureReport(MacroFunction.SEARCH, macroIndex, ResponseCommand.NORMAL);
                        // Per-slot requests set ReportId to 10, while the occupancy request keeps
                        // whatever the constructor set. The change comes before CalculateCheckSum,
                        // like every other field change in this file, so the checksum is computed
                        // over the final field values.
                        report.Command.ReportId = 10;
                        // The per-slot query passes 10 as ExecuteReport's second argument, where
                        // the other calls here pass 150 or 5. A failed slot query skips just that
                        // slot, and the loop goes on to the next flag.
                        report.CalculateCheckSum();
                        // A slot is skipped when its data length reads 0xffff or its name length
                        // reads 0xff.
                        if (ExecuteReport(ref report, 10) &&
                            report.LengthOfMacroData != 0xffff &&
                            report.LengthOfMacroName != 0xff)
                        {
                            // Starts empty, so a slot whose name array has length 0 is recorded
                            // under String.Empty. Only one such slot can be kept, because the
                            // ContainsKey test below rejects a second empty name.
                            string name = String.Empty;
                            if (report.MacroName.Length > 0)
                            {
                                // The whole array is decoded, padding included, and
                                // LengthOfMacroName is not used. The Replace below removes NUL
                                // characters wherever they occur, not only at the end.
                                name = Encoding.UTF8.GetString(report.MacroName);
                                // Names are NUL-padded on the device, so the padding is removed
                                // before the name is used as a key.
                                name = name.Replace("\0", String.Empty);
                            }

                            // If two slots hold the same name, only the lower-numbered slot is
                            // recorded, in both maps.
                            if (!macroIndexsMapping.ContainsKey(name))
                            {
                                // The two maps are written together so each stays the inverse of
                                // the other. If the caller's macroNamesMapping already holds this
                                // index under another name, Add throws ArgumentException, which
                                // leaves LoadMapping, and the remaining slots are not loaded.
                                macroIndexsMapping.Add(name, macroIndex);
                                macroNamesMapping.Add(macroIndex, name);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Encodes the actions into the device's macro byte format and returns how many bytes were
        /// written. Every action starts with a 3-byte delay record (event type, low byte, high
        /// byte), followed by the action's own bytes. Writing stops once lastIndex reaches
        /// maximumMacorDataLength. When a record will not fit, MacroFullException is thrown and
        /// caught below, so the caller still gets the length of the records written so far. A macro
        /// that is too long is saved truncated rather than rejected.
        /// </summary>
        protected ushort GetMacorData(List<MacroAction> actions, byte[] macroData, int maximumMacorDataLength)
        {
            // lastIndex is both the next write position and the returned length. Each write checks
            // it against maximumMacorDataLength first, so the highest index ever written is
            // maximumMacorDataLength - 1, and macroData must be at least that long.
            ushort lastIndex = 0;
            // The try covers the whole loop, so a MacroFullException thrown at any depth leaves
            // the loop at once and reaches the return below.
            try
            {
                // Actions are encoded in list order. An empty list returns 0. A null list throws
                // NullReferenceException at actions.Count, which the second catch rethrows.
                for (int i = 0; i < actions.Count; i++)
                {
                    // Stops before an action begins once the buffer is exactly full. This path
                    // returns without an exception, unlike the room checks that follow.
                    if (lastIndex >= maximumMacorDataLength)
                    {
                        break;
                    }

                    MacroAction action = actions[i];
                    if (lastIndex + 3 > maximumMacorDataLength)
                    {
                        // Example with a limit of 100: at lastIndex 97 the delay needs bytes
                        // 97..99, and 100 > 100 is false, so it is written. At lastIndex 98, 101 >
                        // 100 throws, and the action is dropped whole.
                        throw new MacroFullException();
                    }

                    // Delay value rule: exactly 1 ms is stored as 0, and any other positive span
                    // is stored as ms*2-1, low byte first. Example: 100 ms gives 199, written as
                    // 0xC7,0x00. 300 ms gives 599, written as 0x57,0x02. A fractional span is
                    // truncated by the byte casts.
                    if (action.TimeSpan.TotalMilliseconds > 0)
                    {
                        // TotalMilliseconds is a double compared exactly, so only a span of
                        // exactly one millisecond takes this branch. A span of 1.5 ms goes to the
                        // doubling branch: 1.5 * 2 - 1 is 2, stored as 0x02,0x00.
                        if (action.TimeSpan.TotalMilliseconds == 1)
                        {
                            macroData[lastIndex] = (byte)Defines.DefineKeyboardMacroEventType.Delay;
                            lastIndex++;
                            // With TotalMilliseconds equal to 1, both (1 - 1) % 256 and (1 - 1) /
                            // 256 are 0, so this record is always Delay,0x00,0x00.
                            macroData[lastIndex] = (byte)((action.TimeSpan.TotalMilliseconds - 1) % 256);
                            lastIndex++;
                            macroData[lastIndex] = (byte)((action.TimeSpan.TotalMilliseconds - 1) / 256);
                            lastIndex++;
                        }
                        else
                        {
                            // Only this branch has the fixed 964 cut-off. It ends the whole
                            // encoding loop quietly instead of throwing, so the actions that
                            // follow are dropped.
                            if (lastIndex >= 964)
                            {
                                // The test uses the fixed 964, not maximumMacorDataLength, so it
                                // only has an effect when the limit is above 964. At lastIndex 963
                                // the record is still written and lastIndex reaches 966.
                                break;
                            }

                            macroData[lastIndex] = (byte)Defines.DefineKeyboardMacroEventType.Delay;
                            lastIndex++;
                            // The high byte is the quotient by 256 cast to byte, with the fraction
                            // dropped: 300 ms gives 599, and 599 / 256 is about 2.34, stored as 2.
                            // The two-byte field holds values up to 65535, which this rule reaches
                            // at 32768 ms.
                            macroData[lastIndex] = (byte)(((action.TimeSpan.TotalMilliseconds * 2) - 1) % 256);
                            lastIndex++;
                            macroData[lastIndex] = (byte)(((action.TimeSpan.TotalMilliseconds * 2) - 1) / 256);
                            lastIndex++;
                        }
                    }
                    else
                    {
                        // A zero or negative span still writes a delay record, with the fixed
                        // value 4, so each action keeps its 3-byte delay prefix.
                        macroData[lastIndex] = (byte)Defines.DefineKeyboardMacroEventType.Delay;
                        lastIndex++;
                        // Written little-endian like the other delay records, so the stored value
                        // is 4 however far below zero the span was.
                        macroData[lastIndex] = 0x04;
                        lastIndex++;
                        macroData[lastIndex] = 0x00;
                        lastIndex++;
                    }

                    // The action's own bytes follow its delay record. Any type not listed below
                    // falls to default and contributes only the 3 delay bytes.
                    switch (action.MacroActionType)
                    {
                        // The bytes after the event type are fixed constants, so a double click's
                        // own X and Y are not stored.
                        case MacroActionTypeEnum.DoubleClick:
                            // The bounds checks use a strict "<", so a record is written only when
                            // at least one more byte would still fit after it. If the check fails,
                            // MacroFullException ends the encoding with the bytes written up to
                            // this point.
                            if (lastIndex + 5 < maximumMacorDataLength)
                            {
                                macroData[lastIndex] = (byte)Defines.DefineKeyboardMacroEventType.MouseMove;
                                lastIndex++;
                                macroData[lastIndex] = 0xD0;
                                lastIndex++;
                                macroData[lastIndex] = 0x8A;
                                lastIndex++;
                                macroData[lastIndex] = 0xD0;
                                lastIndex++;
                                macroData[lastIndex] = 0x8A;
                                lastIndex++;
                            }
                            else
                            {
                                throw new MacroFullException();
                            }
                            break;
                        // Both move types write the same event byte and coordinate layout, so the
                        // stored bytes do not say whether X and Y were absolute or relative.
                        case MacroActionTypeEnum.AbsoluteMove:
                        case MacroActionTypeEnum.RelativeMove:
                            // Example with a limit of 100: at lastIndex 94, 99 < 100 passes and
                            // bytes 94..98 are written. At lastIndex 95 the test 100 < 100 fails
                            // and MacroFullException is thrown.
                            if (lastIndex + 5 < maximumMacorDataLength)
                            {
                                macroData[lastIndex] = (byte)Defines.DefineKeyboardMacroEventType.MouseMove;
                                lastIndex++;
                                // X and Y are each written as 16-bit little-endian values, and
                                // only their low 16 bits are kept. Example: X=300 gives 0x2C,0x01.
                                macroData[lastIndex] = (byte)(action.X & 0xFF);
                                lastIndex++;
                                // A negative coordinate is stored in two's complement: X = -1
                                // gives 0xFF for the low byte and, after the arithmetic shift,
                                // 0xFF for the high byte.
                                macroData[lastIndex] = (byte)(action.X >> 8 & 0xFF);
                                lastIndex++;
                                // Y uses the same layout as X, so each move record is event, X
                                // low, X high, Y low, Y high.
                                macroData[lastIndex] = (byte)(action.Y & 0xFF);
                                lastIndex++;
                                macroData[lastIndex] = (byte)(action.Y >> 8 & 0xFF);
                                lastIndex++;
                            }
                            else
                            {
                                throw new MacroFullException();
                            }
                            break;
                        // The case is named for a left click, but the byte written comes from
                        // Win32MouseKeys, so right and middle clicks are encoded here too.
                        case MacroActionTypeEnum.LeftClick:
                            // The room check runs before the button is looked at, so an unlisted
                            // button can still throw MacroFullException when the buffer is full,
                            // although it would write no byte.
                            if (lastIndex + 1 < maximumMacorDataLength)
                            {
                                // A click and a press of the same button differ only in the high
                                // bit: a click is 0x7A..0x7C and a press is 0xFA..0xFC, for Left,
                                // Right and Middle. Any other button writes nothing after the
                                // delay record.
                                switch (action.Win32MouseKeys)
                                {
                                    case Win32MouseKeys.Left:
                                        macroData[lastIndex] = 0x7A;
                                        lastIndex++;
                                        break;
                                    case Win32MouseKeys.Right:
                                        macroData[lastIndex] = 0x7B;
                                        lastIndex++;
                                        break;
                                    case Win32MouseKeys.Middle:
                                        macroData[lastIndex] = 0x7C;
                                        lastIndex++;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                throw new MacroFullException();
                            }
                            break;
                        // Same structure as the click case, with the high bit set on each byte:
                        // 0x7A | 0x80 is 0xFA, and likewise for 0xFB and 0xFC.
                        case MacroActionTypeEnum.LeftPress:
                            if (lastIndex + 1 < maximumMacorDataLength)
                            {
                                switch (action.Win32MouseKeys)
                                {
                                    case Win32MouseKeys.Left:
                                        macroData[lastIndex] = 0xFA;
                                        lastIndex++;
                                        break;
                                    case Win32MouseKeys.Right:
                                        macroData[lastIndex] = 0xFB;
                                        lastIndex++;
                                        break;
                                    case Win32MouseKeys.Middle:
                                        macroData[lastIndex] = 0xFC;
                                        lastIndex++;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                throw new MacroFullException();
                            }
                            break;
                        // Only the sign of Delta is kept: Delta 120 and Delta 480 both give 0xF8,
                        // so the scroll amount is not stored.
                        case MacroActionTypeEnum.Roll:
                            if (lastIndex + 1 < maximumMacorDataLength)
                            {
                                // Only a positive Delta gives 0xF8. Zero and negative Delta both
                                // give 0x78.
                                if (action.Delta > 0)
                                {
                                    macroData[lastIndex] = 0xF8;
                                    lastIndex++;
                                }
                                else
                                {
                                    macroData[lastIndex] = 0x78;
                                    lastIndex++;
                                }
                            }
                            else
                            {
                                throw new MacroFullException();
                            }
                            break;
                        // A key press is resolved in this order: adjust scanCode2 for right Ctrl
                        // or Alt, try the one-byte extended code, then the single-byte table, the
                        // full-code table and finally the consumer-control table. The first match
                        // writes its bytes and ends the action.
                        case MacroActionTypeEnum.KeyBoardPress:
                            // scanCode keeps only the low byte, while scanCode2 keeps the full
                            // value. The left and right Ctrl and Alt keys share a low byte, so the
                            // virtual key code is what moves scanCode2 to the right-hand variant.
                            // That variant then steers the lookup below to the second table.
                            byte virtualKeyCode = (byte)action.VisualKeyCode;
                            // The cast keeps the low 8 bits of the scan code, so a value such as
                            // 0x1AB becomes 0xAB here, while scanCode2 on the next line keeps
                            // 0x1AB.
                            byte scanCode = (byte)action.ScanCode;
                            uint scanCode2 = action.ScanCode;
                            // Only the left Ctrl and left Alt scan bytes are adjusted. Every other
                            // key keeps scanCode2 equal to the action's full scan code.
                            switch (scanCode)
                            {
                                case (byte)KeyboardScanCodeEnum.A1C_cLeftCtrl_8_29:
                                    // Only the virtual key decides. For any virtual key other than
                                    // VK_RCONTROL, scanCode2 keeps the action's own scan code,
                                    // which equals scanCode when the scan code has no bits above
                                    // the low byte.
                                    if (virtualKeyCode == (byte)VirtualKeyCodeEnum.VK_RCONTROL)
                                    {
                                        scanCode2 = (uint)KeyboardScanCodeEnum.A1C_cRightCtrl_8_29;
                                    }
                                    break;

                                case (byte)KeyboardScanCodeEnum.A38_cLeftAlt_13_56:
                                    // Same rule for Alt, keyed on VK_RMENU.
                                    if (virtualKeyCode == (byte)VirtualKeyCodeEnum.VK_RMENU)
                                    {
                                        scanCode2 = (uint)KeyboardScanCodeEnum.A38_cRightAlt_13_56;
                                    }
                                    break;
                                default:
                                    break;
                            }

                            // The flags must equal ExtendedKey exactly, so any extra flag bit
                            // skips this path. A mapped extended key writes one byte and ends the
                            // action. If there is no room, nothing is written and the action still
                            // ends. Unmapped extended keys, such as keypad multiply, fall through
                            // to the normal lookup.
                            if (action.Flags == ((uint)MacroKeyboardEvents.ExtendedKey))
                            {
                                // 0x00 also means "no mapping", so a case that sets nothing, such
                                // as keypad multiply, sends the key on to the table lookups.
                                byte extendedScanCode = 0x00;
                                switch (scanCode)
                                {
                                    // Each case compares only the low scan byte, so the right Ctrl
                                    // or Alt change to scanCode2 has no effect on this switch.
                                    case (byte)KeyboardScanCodeEnum.A52_cInstert_20_82:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.Insert;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A47_cHome_25_71:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.Home;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A49_cPageUp_27_73:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.PageUp;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A53_cDelete_21_83:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.Delete;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A4F_cEnd_31_79:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.End;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A51_cPageDown_33_81:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.PageDown;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A4D_cRight_29_77:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.Right;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A4B_cLeft_27_75:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.Left;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A50_cDown_32_80:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.Down;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A48_cUp_26_72:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.Up;
                                        break;
                                    case 0x45:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.NumLock;
                                        break;
                                    // Unlike the cases above, this case and the 0x1C case take
                                    // their byte from KeyboardScancodeEnum HID usages rather than
                                    // from Defines.ExtendedScanCode.
                                    case 0x37:
                                        extendedScanCode = (byte)KeyboardScancodeEnum.UsbHidUsagePrintScreen;
                                        break;
                                    case 0x1C:
                                        extendedScanCode = (byte)KeyboardScancodeEnum.UsbHidUsageKpEnter;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A4A_cKP_Multiply_43_74:
                                        break;
                                    default:
                                        break;
                                }

                                if (extendedScanCode != 0x00)
                                {
                                    // This is the only press write that does not throw when full.
                                    // The action just ends and the loop moves on, and the next
                                    // action's delay check then decides whether encoding
                                    // continues.
                                    if (lastIndex + 1 < maximumMacorDataLength)
                                    {
                                        // A press writes the extended byte as it is. The release
                                        // path ORs 0x80 onto the same value.
                                        macroData[lastIndex] = (byte)(extendedScanCode);
                                        lastIndex++;
                                    }

                                    // This break leaves the action-type switch, so a mapped
                                    // extended key never reaches the table lookups.
                                    break;
                                }
                            }

                            // Lookup order: the first table is used only when scanCode2 was not
                            // moved to a right-hand variant, and the second table is keyed by the
                            // full scan code. Otherwise a consumer-control record is written, with
                            // the 16-bit usage in little-endian order. A key found in none of
                            // these writes nothing beyond its delay record.
                            if (ScanCodeToVirtualKeyCode.ContainsKey(scanCode) &&
                                scanCode == scanCode2)
                            {
                                // Reached only when scanCode2 equals scanCode, which is false if
                                // the scan code has bits above the low byte or was switched to a
                                // right Ctrl or Alt variant. Example with a limit of 100: at
                                // lastIndex 98, 99 < 100 passes and byte 98 is written.
                                if (lastIndex + 1 < maximumMacorDataLength)
                                {
                                    macroData[lastIndex] = ScanCodeToVirtualKeyCode[scanCode];
                                    lastIndex++;
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }
                            else if (ScanCodeToVirtualKeyCode2.ContainsKey(scanCode2))
                            {
                                // Keyed by the full uint scan code, so this catches the right-hand
                                // Ctrl and Alt variants and any code whose high bits made the
                                // first test fail.
                                if (lastIndex + 1 < maximumMacorDataLength)
                                {
                                    macroData[lastIndex] = ScanCodeToVirtualKeyCode2[scanCode2];
                                    lastIndex++;
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }
                            else if (VirtualKeyCodeToHidUsageMapping2.ContainsKey(virtualKeyCode))
                            {
                                // Needs three bytes. With a limit of 100, lastIndex 96 passes
                                // because 99 < 100, and lastIndex 97 throws.
                                if (lastIndex + 3 < maximumMacorDataLength)
                                {
                                    // The usage is found from the virtual key, not the scan code.
                                    // It is split low byte first: a usage of 0x1234 would be
                                    // written as 0x34,0x12 after the event byte.
                                    ushort usagecode = VirtualKeyCodeToHidUsageMapping2[virtualKeyCode];
                                    macroData[lastIndex] = (byte)Defines.DefineKeyboardMacroEventType.ConsumerControlPressed;
                                    lastIndex++;
                                    macroData[lastIndex] = (byte)(usagecode & 0xFF);
                                    lastIndex++;
                                    macroData[lastIndex] = (byte)(usagecode >> 8 & 0xFF);
                                    lastIndex++;
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }

                            // A key that matched no table leaves only its delay record, so its
                            // timing is kept but it produces no key event.
                            break;
                        case MacroActionTypeEnum.KeyBoardRelease:
                            // These variables were declared in the press section. C# switch
                            // sections share one scope, so they are reassigned here instead of
                            // declared again.
                            virtualKeyCode = (byte)action.VisualKeyCode;
                            scanCode = (byte)action.ScanCode;
                            scanCode2 = action.ScanCode;
                            switch (scanCode)
                            {
                                case (byte)KeyboardScanCodeEnum.A1C_cLeftCtrl_8_29:
                                    if (virtualKeyCode == (byte)VirtualKeyCodeEnum.VK_RCONTROL)
                                    {
                                        scanCode2 = (uint)KeyboardScanCodeEnum.A1C_cRightCtrl_8_29;
                                    }
                                    break;
                                case (byte)KeyboardScanCodeEnum.A38_cLeftAlt_13_56:
                                    if (virtualKeyCode == (byte)VirtualKeyCodeEnum.VK_RMENU)
                                    {
                                        scanCode2 = (uint)KeyboardScanCodeEnum.A38_cRightAlt_13_56;
                                    }
                                    break;
                                default:
                                    break;
                            }

                            // Same extended-key test as the press path, with the same rule that
                            // Flags must equal ExtendedKey exactly.
                            if (action.Flags == ((uint)MacroKeyboardEvents.ExtendedKey))
                            {
                                byte extendedScanCode = 0x00;
                                switch (scanCode)
                                {
                                    case (byte)KeyboardScanCodeEnum.A52_cInstert_20_82:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.Insert;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A47_cHome_25_71:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.Home;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A49_cPageUp_27_73:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.PageUp;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A53_cDelete_21_83:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.Delete;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A4F_cEnd_31_79:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.End;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A51_cPageDown_33_81:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.PageDown;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A4D_cRight_29_77:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.Right;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A4B_cLeft_27_75:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.Left;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A50_cDown_32_80:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.Down;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A48_cUp_26_72:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.Up;
                                        break;
                                    case 0x45:
                                        extendedScanCode = (byte)Defines.ExtendedScanCode.NumLock;
                                        break;
                                    case 0x37:
                                        extendedScanCode = (byte)KeyboardScancodeEnum.UsbHidUsagePrintScreen;
                                        break;
                                    case 0x1C:
                                        extendedScanCode = (byte)KeyboardScancodeEnum.UsbHidUsageKpEnter;
                                        break;
                                    case (byte)KeyboardScanCodeEnum.A4A_cKP_Multiply_43_74:
                                        break;
                                    default:
                                        break;
                                }

                                // As in the press path, a full buffer here writes nothing, throws
                                // nothing and ends the action.
                                if (extendedScanCode != 0x00)
                                {
                                    if (lastIndex + 1 < maximumMacorDataLength)
                                    {
                                        // A key release is the same byte as the press with the
                                        // high bit set. Example: 0x1E becomes 0x9E.
                                        macroData[lastIndex] = (byte)((byte)(extendedScanCode) | 0x80);
                                        lastIndex++;
                                    }

                                    break;
                                }
                            }

                            if (ScanCodeToVirtualKeyCode.ContainsKey(scanCode) &&
                                scanCode == scanCode2)
                            {
                                // Like the press path, these release writes check the bounds
                                // first.
                                if (lastIndex + 1 < maximumMacorDataLength)
                                {
                                    // Release form of the first-table lookup: a table value of
                                    // 0x04 is stored as 0x84.
                                    macroData[lastIndex] = (byte)((byte)(ScanCodeToVirtualKeyCode[scanCode]) | 0x80);
                                    lastIndex++;
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }
                            else if (ScanCodeToVirtualKeyCode2.ContainsKey(scanCode2))
                            {
                                if (lastIndex + 1 < maximumMacorDataLength)
                                {
                                    // The same 0x80 release bit is set on the full-code table's
                                    // value.
                                    macroData[lastIndex] = (byte)((byte)(ScanCodeToVirtualKeyCode2[scanCode2]) | 0x80);
                                    lastIndex++;
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }
                            else if (VirtualKeyCodeToHidUsageMapping2.ContainsKey(virtualKeyCode))
                            {
                                if (lastIndex + 3 < maximumMacorDataLength)
                                {
                                    // A consumer-control release reuses the press event type with
                                    // usage 0x0000.
                                    macroData[lastIndex] = (byte)Defines.DefineKeyboardMacroEventType.ConsumerControlPressed;
                                    lastIndex++;
                                    // Both usage bytes are zero whatever key is released, so every
                                    // consumer-control release record is identical and does not
                                    // name its key.
                                    macroData[lastIndex] = 0x00;
                                    lastIndex++;
                                    macroData[lastIndex] = 0x00;
                                    lastIndex++;
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }

                            break;
                        // Any other action type adds only its 3-byte delay record.
                        default:
                            break;
                    }
                }
            }
            catch (MacroFullException)
            {
            }
            catch (Exception)
            {
                // throw; rethrows with the original stack trace. MacroFullException is caught
                // first because the compiler rejects a specific catch placed after a general one.
                // Any other exception, such as IndexOutOfRangeException when macroData is shorter
                // than maximumMacorDataLength, reaches the caller.
                throw;
            }

            // The count covers every record written. The delay record is written before the
            // action's own room check, so a MacroFullException can leave a final delay record
            // without its action. Example with a limit of 100: at lastIndex 92 the delay fills
            // 92..94, a 5-byte move then fails because 100 < 100 is false, and 95 is returned.
            return lastIndex;
        }

        /// <summary>
        /// Saves by name. A result below 1 from GetMacroIndex means no such macro, so a new slot is
        /// created first, and index 0 is never used. The status is set to 1 for a stored macro, and
        /// deletion uses 0xFF.
        /// </summary>
        public override bool SaveMacro(string name, List<MacroAction> actions)
        {
            // GetMacroIndex resolves the name, and any result below 1, including 0, is taken to
            // mean the name has no slot yet.
            byte macroIndex = GetMacroIndex(name);
            if (macroIndex < 1)
            {
                // A new slot is created only for an unknown name. A name that already exists
                // reuses its slot, which is overwritten in place.
                macroIndex = CreateMacro(name);
                if (macroIndex < 1)
                {
                    // Returns before any report is built, so nothing is sent when no slot can be
                    // obtained.
                    return false;
                }
            }

            // Uses the same ADD command as DoDeleteMacro. The status and the lengths are what tell
            // the two requests apart.
            MacroUsbFeatureReport report = new MacroUsbFeatureReport(MacroFunction.ADD, macroIndex, ResponseCommand.NORMAL);
            // SetName runs before CalculateCheckSum, so the checksum is computed with the name
            // bytes already in place.
            report.SetName(name);
            report.MacroStatusOfUse = 1;
            // The limit passed is one less than the buffer length, so the final byte of MacroData
            // is never written by the encoder.
            report.LengthOfMacroData = GetMacorData(actions, report.MacroData, report.MacroData.Length - 1);
            // The checksum must be computed after the name, status and data are set, or the device
            // receives a stale checksum.
            report.CalculateCheckSum();
            // Returns only the result of this send, and this method does not touch the name maps
            // itself.
            return ExecuteReport(ref report, 150);
        }
    }
}
