/*
 * Reads, writes and deletes keyboard macros on the device through HID feature reports, and turns a
 * list of recorded input actions into the byte stream carried in each macro's save report.
 * LoadMapping first reads a 100-entry slot status table, then reads each occupied slot, and fills
 * the two dictionaries it is given with name and index pairs. SaveMacro finds an existing index
 * with GetMacroIndex or gets a new one from CreateMacro, encodes the actions with GetMacorData and
 * sends one report. DoDeleteMacro returns false and GetMacroBindingList returns an empty
 * dictionary while IsMacro is false. Every report is finished with CalculateCheckSum only after
 * its fields are set, and then sent with ExecuteReport. The static tables relate key positions,
 * HID usage ids and virtual-key codes in both directions.
 */
namespace ZensaLix.Hardwares.Z20RGBTKL
{
    using ZensaLix.Converters;
    using ZensaLix.Hardwares.USBHID.Keyboard.Enums;
    using ZensaLix.Hardwares.Z20RGBTKL.Defines;
    using JalnovexCore.DataStruct;
    using JalnovexCore.Exceptions;
    using JalnovexCore.Interface;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Device-specific macro support built on MacroFunctionBase, overriding its hooks for loading
    /// the macro list, deleting and counting key bindings. The action encoder is a protected static
    /// helper, so it uses no instance state and can be called without a device.
    /// </summary>
    public class Z20TKLMacro : MacroFunctionBase
    {
        /// <summary>
        /// Backing store for IsMacro; it starts as false, so deleting and binding queries stay
        /// disabled until a caller sets it.
        /// </summary>
        private bool _isMacro = false;

        /// <summary>
        /// Fixed at 100, the same count as the status bytes LoadMapping scans at offsets 0x08
        /// through 0x6B.
        /// </summary>
        protected override byte UserMacroCount { get => 100; }
        /// <summary>
        /// Plain read/write flag with no side effects; GetMacroBindingList and DoDeleteMacro test
        /// it before sending anything to the device.
        /// </summary>
        public override bool IsMacro { get { return _isMacro; } set { _isMacro = value; } }

        /// <summary>
        /// Maps a virtual-key code to a HID usage id, holding the pairs of
        /// VirtualKeyCodeToHidUsageMapping1 followed by those of VirtualKeyCodeToHidUsageMapping2
        /// in a single table. That is why the value type is ushort: the media and browser entries
        /// go past one byte. Unlike the other tables it is a public, per-instance, writable field,
        /// so changes made through one object reach neither the static tables nor other instances.
        /// </summary>
        public Dictionary<byte, ushort> VirtualKeyCodToHidUsage = new Dictionary<byte, ushort>
        {
            { 0x41, 0x04 }, // A
            { 0x42, 0x05 }, // B
            { 0x43, 0x06 }, // C
            { 0x44, 0x07 }, // D		
            { 0x45, 0x08 }, // E
            { 0x46, 0x09 }, // F
            { 0x47, 0x0A }, // G
            { 0x48, 0x0B }, // H
            { 0x49, 0x0C }, // I
            { 0x4A, 0x0D }, // J
            { 0x4B, 0x0E }, // K
            { 0x4C, 0x0F }, // L
            { 0x4D, 0x10 }, // M
            { 0x4E, 0x11 }, // N
            { 0x4F, 0x12 }, // O           
            { 0x50, 0x13 }, // P
            { 0x51, 0x14 }, // Q
            { 0x52, 0x15 }, // R
            { 0x53, 0x16 }, // S
            { 0x54, 0x17 }, // T
            { 0x55, 0x18 }, // U
            { 0x56, 0x19 }, // V
            { 0x57, 0x1A }, // W
            { 0x58, 0x1B }, // X
            { 0x59, 0x1C }, // Y
            { 0x5A, 0x1D }, // Z
            { 0x31, 0x1E }, // 1
            { 0x32, 0x1F }, // 2
            { 0x33, 0x20 }, // 3
            { 0x34, 0x21 }, // 4
            { 0x35, 0x22 }, // 5
            { 0x36, 0x23 }, // 6
            { 0x37, 0x24 }, // 7
            { 0x38, 0x25 }, // 8
            { 0x39, 0x26 }, // 9
            { 0x30, 0x27 }, // 0         
            { 0x0D, 0x28 }, // VK_RETURN
            { 0x1B, 0x29 }, // VK_ESCAPE
            { 0x08, 0x2A }, // VK_BACK
            { 0x09, 0x2B }, // VK_TAB
            { 0x20, 0x2C }, // VK_SPACE           
            { 0xBD, 0x2D }, // VK_OEM_MINUS
            { 0xBB, 0x2E }, // VK_OEM_PLUS
            { 0xDB, 0x2F }, // VK_OEM_4
            { 0xDD, 0x30 }, // VK_OEM_6
            { 0xDC, 0x31 }, // VK_OEM_5       
            { 0xBA, 0x33 }, // VK_OEM_1
            { 0xDE, 0x34 }, // VK_OEM_7
            { 0xC0, 0x35}, // VK_OEM_3
            { 0xBC, 0x36}, // VK_OEM_COMMA
            { 0xBE, 0x37}, // VK_OEM_PERIOD
            { 0xBF, 0x38}, // VK_OEM_2
            { 0x14, 0x39 }, // VK_CAPITAL
            { 0x70, 0x3A }, // VK_F1
            { 0x71, 0x3B }, // VK_F2
            { 0x72, 0x3C }, // VK_F3
            { 0x73, 0x3D }, // VK_F4
            { 0x74, 0x3E }, // VK_F5
            { 0x75, 0x3F }, // VK_F6
            { 0x76, 0x40 }, // VK_F7
            { 0x77, 0x41 }, // VK_F8
            { 0x78, 0x42 }, // VK_F9
            { 0x79, 0x43 }, // VK_F10
            { 0x7A, 0x44 }, // VK_F11
            { 0x7B, 0x45 }, // VK_F12
            { 0x2C, 0x46 }, // VK_SNAPSHOT
            { 0x91, 0x47 }, // VK_SCROLL
            { 0x13, 0x48 }, // VK_PAUSE
            { 0x2D, 0x49 }, // VK_INSERT
            { 0x24, 0x4A }, // VK_HOME
            { 0x21, 0x4B }, // VK_PRIOR
            { 0x2E, 0x4C }, // VK_DELETE
            { 0x23, 0x4D }, // VK_END
            { 0x22, 0x4E }, // VK_NEXT
            { 0x27, 0x4F }, // VK_RIGHT
            { 0x25, 0x50 }, // VK_LEFT
            { 0x28, 0x51 }, // VK_DOWN
            { 0x26, 0x52 }, // VK_UP
            { 0x90, 0x53 }, // VK_NUMLOCK
            { 0x6F, 0x54 }, // VK_DIVIDE
            { 0x6A, 0x55 }, // VK_MULTIPLY
            { 0x6D, 0x56 }, // VK_SUBTRACT
            { 0x6B, 0x57 }, // VK_ADD
            { 0xe1, 0x58 }, // VK_Hz
            { 0x61, 0x59 }, // VK_NUMPAD1
            { 0x62, 0x5A }, // VK_NUMPAD2
            { 0x63, 0x5B }, // VK_NUMPAD3
            { 0x64, 0x5C }, // VK_NUMPAD4
            { 0x65, 0x5D }, // VK_NUMPAD5
            { 0x66, 0x5E }, // VK_NUMPAD6
            { 0x67, 0x5F }, // VK_NUMPAD7
            { 0x68, 0x60 }, // VK_NUMPAD8
            { 0x69, 0x61 }, // VK_NUMPAD9
            { 0x60, 0x62 }, // VK_NUMPAD0
            { 0x6E, 0x63 }, // VK_DECIMAL
            { 0x5D, 0x65 }, // VK_APPS
            { 0xA2, 0x70 }, // VK_LCONTROL
            { 0xA0, 0x71 }, // VK_LSHIFT
            { 0xA4, 0x72 }, // VK_LMENU
            { 0x5B, 0x73 }, // LWIN
            { 0xA3, 0x74 }, // VK_RCONTROL
            { 0xA1, 0x75 }, // VK_RSHIFT
            { 0xA5, 0x76 }, // VK_RMENU
            { 0x5C, 0x77 }, // RWIN
            { 0x01, 0x81 }, // VK_LBUTTON
            { 0xB0, 0x00B5 },   // VK_MEDIA_NEXT_TRACK
            { 0xB1, 0x00B6 },   // VK_MEDIA_PREV_TRACK
            { 0xB2, 0x00B7 },   // VK_MEDIA_STOP
            { 0xB3, 0x00CD },   // VK_MEDIA_PLAY
            { 0xAD, 0x00E2 },   // VK_VOLUME_MUTE
            { 0xAF, 0x00E9 },   // VK_VOLUME_UP
            { 0xAE, 0x00EA },   // VK_VOLUME_DOWN
            { 0xB5, 0x0183 },   // VK_MEDIA_SAVE
            { 0xB4, 0x018A },   // VK_LAUNCH_MAIL
            { 0xB7, 0x0196 },   // VK_LAUNCH_App2
            { 0xB6, 0x0198 },   // VK_LAUNCH_App1
            { 0xAC, 0x0223 },   // VK_BROWSER_HOME
            { 0xA6, 0x0224 },   // VK_BROWSER_BACK
            { 0xA7, 0x0225 },   // VK_BROWSER_FORWARD
            { 0xA8, 0x0227 },   // VK_BROWSER_REFRESH
            { 0xAB, 0x022A }    // VK_BROWSER_FAVORITES
         };

    /// <summary>
    /// Passes its arguments straight to MacroFunctionBase; no device traffic happens here.
    /// </summary>
    public Z20TKLMacro(IMessageService messageService, IHidDevice hidDevice, Guid guid) : base(messageService, hidDevice, guid)
        {
        }

        /// <summary>
        /// Fills both dictionaries from the device in two stages. One read with index 0 returns a
        /// status byte per slot, then one read per occupied slot returns that macro's name and data
        /// lengths. Entries are only added, never removed, so anything already in the dictionaries
        /// stays. If the first read fails, both dictionaries are left untouched; if a slot read
        /// fails, only that slot is skipped.
        /// </summary>
        protected override void LoadMapping(Dictionary<byte, string> macroNamesMapping, Dictionary<string, byte> macroIndexsMapping)
        {
            // Read the 1st~100th macro info.
            MacroUsbFeatureReport macroUsbFeatureReport = new MacroUsbFeatureReport(MacroFunction.Read, 0x00, ResponseCommand.DefaultResponeByte);
            // The checksum is computed after the constructor has set the function, index and
            // response byte.
            macroUsbFeatureReport.CalculateCheckSum();
            // Passed by ref because the code then reads the reply out of the same struct; the
            // value 150 is handed to ExecuteReport unchanged.
            if (ExecuteReport(ref macroUsbFeatureReport, 150))
            {
                // Serializing the reply into bytes lets the slot status area be indexed by offset.
                var macroNameStatus = StructToByteArrayConverter.Serialize(macroUsbFeatureReport);
                
                // Offsets 0x08 to 0x6B inclusive are 100 bytes, one per slot. The byte counter
                // stops at 0x6C, so it cannot wrap.
                for (byte i = 0x08; i <= 0x6b; i++)
                {
                    // Only an exact 0x01 counts as occupied; every other value skips the slot.
                    if (macroNameStatus[i] == 0x01)
                    {
                        // Offset minus 7 gives a 1-based slot index: offset 0x08 is index 1 and
                        // offset 0x6B is index 100.
                        var macroIndex = (byte)(i-0x07);
                        macroUsbFeatureReport = new MacroUsbFeatureReport(MacroFunction.Read, macroIndex, ResponseCommand.DefaultResponeByte);

                            // The per-slot request is given report id 0x0A before the checksum is
                            // calculated, so the checksum is taken over the final field values.
                            macroUsbFeatureReport.Command.ReportId = 0x0a;
                            macroUsbFeatureReport.CalculateCheckSum();
                            // Waits 10 ms before each per-slot read, which spaces out consecutive
                            // requests. With all 100 slots occupied, the waits alone add about one
                            // second to a scan.
                            Thread.Sleep(10);

                            // A per-slot read that fails is not retried, and that slot's macro
                            // stays absent from both dictionaries.
                            if (ExecuteReport(ref macroUsbFeatureReport, 10))
                            {
                                // A data length of 0xFFFF or a name length of 0xFF makes the slot
                                // count as empty, even though its status byte was 0x01.
                                if (macroUsbFeatureReport.LengthOfMacroData != 0xFFFF && macroUsbFeatureReport.LengthOfMacroName != 0xFF)
                                {
                                    var name = string.Empty;

                                    // A zero-length name array leaves the name as the empty
                                    // string; otherwise the bytes are decoded as UTF-8.
                                    if (macroUsbFeatureReport.MacroName.Length != 0)
                                        name = System.Text.Encoding.UTF8.GetString(macroUsbFeatureReport.MacroName);


                                    // Removes every NUL character wherever it occurs, so a name
                                    // read as "Abc" followed by zero bytes becomes "Abc". A name
                                    // made only of NULs ends up empty and is still registered.
                                    name = name.Replace("\0", string.Empty);
                                    // The name is the key of macroIndexsMapping, so when two slots
                                    // carry the same name only the lower index is kept. The later
                                    // slot is added to neither dictionary, which keeps the pairs
                                    // added here mirrored between the two.
                                    if (!macroIndexsMapping.ContainsKey(name))
                                    {
                                        macroIndexsMapping.Add(name, macroIndex);
                                        macroNamesMapping.Add(macroIndex, name);
                                    }
                                }
                            }


                        
                    }
                }

            }
        }

        /// <summary>
        /// Writes a macro under the given name, reusing its index when the name is already known.
        /// Returns false when no index of 1 or more can be found or created; otherwise returns the
        /// result of ExecuteReport for the single save report. Actions that do not fit in the data
        /// area are dropped from the end rather than failing the save.
        /// </summary>
        public override bool SaveMacro(string name, List<MacroAction> actions)
        {
            // Index 0 means the name has no slot yet; slots are numbered from 1, as in
            // LoadMapping.
            var index = GetMacroIndex(name);
            if (index < 1)
            {
                // A new slot is requested only when the lookup failed, and a second failure ends
                // the save before any report is built.
                index = CreateMacro(name);
                if (index < 1)
                {
                    return false;
                }
            }

            // The Save function is also used by DoDeleteMacro; the status byte set below is what
            // differs between the two.
            var report = new MacroUsbFeatureReport(MacroFunction.Save, index, ResponseCommand.DefaultResponeByte);
            report.SetName(name);
            // 0x01 is the value LoadMapping treats as an occupied slot; DoDeleteMacro sends 0xFF
            // in this field.
            report.MacroStatusOfUse = 0x01;
            // The encoder writes straight into the report's MacroData array and is given the array
            // length minus one as its limit. Its return value, the count of bytes actually
            // written, becomes the data length.
            report.LengthOfMacroData = GetMacorData(actions, report.MacroData, report.MacroData.Length - 1);
            // The checksum comes after the name, status and data are in place.
            report.CalculateCheckSum();

            return ExecuteReport(ref report,150);
        }

        /// <summary>
        /// Encodes actions in list order into macroData starting at offset 0 and returns the number
        /// of bytes written. Each action adds an optional three-byte delay prefix and then its
        /// event bytes. When an item does not fit, a MacroFullException ends the loop and is
        /// swallowed, so the result covers everything written before that point. That can include
        /// the delay prefix of an action whose event did not fit. A few cases skip an event or stop
        /// without the exception.
        /// </summary>
        protected static ushort GetMacorData(List<MacroAction> actions, byte[] macroData, int maximumMacorDataLength)
        {
            // length is both the next write offset and the return value.
            ushort length = 0;
            try
            {
                for(int i=0;i<actions.Count;i++)
                {
                    // Checked before each action, so a buffer filled exactly ends the loop quietly
                    // instead of through the exception.
                    if (length >= maximumMacorDataLength)
                    {
                        break;
                    }

                    var action = actions[i];

                    // A positive TimeSpan emits a Delay command followed by a two-byte count, low
                    // byte first. A negative TimeSpan emits no delay prefix at all.
                    if (action.TimeSpan.TotalMilliseconds > 0)
                    {
                        // Exactly 1 ms encodes a count of 0, giving the bytes Delay, 0, 0.
                        if (action.TimeSpan.TotalMilliseconds == 1) 
                        {
                            
                            // The prefix is written only if at least one more byte still fits
                            // after its three bytes.
                            if (length + 3 >= maximumMacorDataLength)
                                throw new MacroFullException();
                            macroData[length] = (byte)MacroCommandEnum.Delay;
                            length++;
                            macroData[length] = (byte)((action.TimeSpan.TotalMilliseconds-1) % 256);
                            length++;
                            macroData[length] = (byte)((action.TimeSpan.TotalMilliseconds-1) / 256);
                            length++;
                        }

                        else
                        { 

                            // This branch tests a fixed offset of 964 instead of
                            // maximumMacorDataLength, and stops with a plain break. The remaining
                            // actions are then dropped without an exception.
                            if (length >= 964)
                            {
                                break;
                            }

                            macroData[length] = (byte)MacroCommandEnum.Delay;
                            length++;
                            // The count is twice the milliseconds minus one, split into low and
                            // high bytes using double arithmetic and truncating casts. For
                            // example, 100 ms gives 199, written as 0xC7, 0x00; 300 ms gives 599,
                            // written as 0x57 (599 % 256 = 87) and 0x02 (599 / 256 = 2.34,
                            // truncated). Two bytes hold counts up to 65535, which is reached at
                            // 32768 ms.
                            macroData[length] = (byte)((action.TimeSpan.TotalMilliseconds * 2 - 1) % 256);
                            length++;
                            macroData[length] = (byte)((action.TimeSpan.TotalMilliseconds *2 - 1) / 256);
                            length++;
                            
                        }
                    }
                    else if (action.TimeSpan.TotalMilliseconds == 0)
                    {
                        // A zero-length TimeSpan still gets a three-byte prefix, using the
                        // Delay16ms value as the low byte and 0 as the high byte instead of a
                        // computed count.
                        if (length + 3 >= maximumMacorDataLength)
                            throw new MacroFullException();
                        macroData[length] = (byte)MacroCommandEnum.Delay;
                        length++;
                        macroData[length] = (byte)MacroCommandEnum.Delay16ms;
                        length++;
                        macroData[length] = 0;
                        length++;
                    }

                    // The event encoding is chosen by MacroActionType, and each case checks the
                    // remaining space before writing.
                    switch (action.MacroActionType)
                    {
                        case MacroActionTypeEnum.LeftClick:
                            // A left click writes MouseKey followed by four fixed bytes; unlike
                            // right and middle clicks, it ignores action.X and action.Y.
                            if (length +5 < maximumMacorDataLength)
                            {
                                macroData[length] = (byte)MacroCommandEnum.MouseKey;
                                length++;
                                macroData[length] = 0xD0;
                                length++;
                                macroData[length] = 0x8A;
                                length++;
                                macroData[length] = 0xD0;
                                length++;
                                macroData[length] = 0x8A;
                                length++;
                            }
                            else
                                throw new MacroFullException();
                            break;
                        // Right and middle clicks are encoded identically, so the button kind
                        // itself is not written. The output is MouseKey, then X and Y, each as two
                        // bytes with the low byte first.
                        case MacroActionTypeEnum.RightClick:
                        case MacroActionTypeEnum.MiddleClick:
                            if (length + 5 < maximumMacorDataLength)
                            {
                                macroData[length] = (byte)MacroCommandEnum.MouseKey;
                                length++;
                                // Low byte first: an X of 0x0123 is written as 0x23, then 0x01.
                                macroData[length] = (byte)action.X;
                                length++;
                                macroData[length] = (byte)((action.X >> 8) & 0xFF);
                                length++;
                                macroData[length] = (byte)action.Y;
                                length++;
                                macroData[length] = (byte)((action.Y >> 8) & 0xFF);
                                length++;
                            }
                            else
                                throw new MacroFullException();
                            break;
                        case MacroActionTypeEnum.MouseDown:
                            if (length + 1 < maximumMacorDataLength)
                            {
                                // A press becomes a single EventKeyDown byte for the left, right
                                // or middle button. None and any other value write nothing, yet
                                // room for one byte is still required or the exception ends
                                // encoding.
                                switch ((Win32MouseKeys)action.Win32MouseKeys)
                                {
                                    case Win32MouseKeys.None:
                                        break;
                                    case Win32MouseKeys.LeftButton:
                                        macroData[length] = (byte)EventKeyDown.Left;
                                        length++;
                                        break;
                                    case Win32MouseKeys.RightButton:
                                        macroData[length] = (byte)EventKeyDown.Right;
                                        length++;
                                        break;
                                    case Win32MouseKeys.MiddleButton:
                                        macroData[length] = (byte)EventKeyDown.Middle;
                                        length++;
                                        break;
                                }                               
                            }
                            else
                                throw new MacroFullException();
                            break;
                        case MacroActionTypeEnum.MouseUp:
                            if (length + 1 < maximumMacorDataLength)
                            {
                                // Releases follow the same pattern as MouseDown, using the
                                // UpKeyMouse values.
                                switch ((Win32MouseKeys)action.Win32MouseKeys)
                                {
                                    case Win32MouseKeys.None:
                                        break;
                                    case Win32MouseKeys.LeftButton:
                                        macroData[length] = (byte)UpKeyMouse.Left;
                                        length++;
                                        break;
                                    case Win32MouseKeys.RightButton:
                                        macroData[length] = (byte)UpKeyMouse.Right;
                                        length++;
                                        break;
                                    case Win32MouseKeys.MiddleButton:
                                        macroData[length] = (byte)UpKeyMouse.Middle;
                                        length++;
                                        break;
                                }
                            }
                            else
                                throw new MacroFullException();
                            break;
                        case MacroActionTypeEnum.MouseWheel:
                            if (length + 1 < maximumMacorDataLength)
                            {
                                // Only the sign of Delta is kept: any positive value writes one Up
                                // byte, and zero or negative writes one Down byte, whatever the
                                // magnitude.
                                if (action.Delta >0 )
                                {
                                    macroData[length] = (byte)MouseWheelUp.Up;
                                    length++;
                                }
                                else
                                {
                                    macroData[length] = (byte)MouseWheelDown.Down;
                                    length++;
                                }
                            }
                            else
                                throw new MacroFullException();
                            break;
                        case MacroActionTypeEnum.KeyDown:                            
                            {
                                // Three values steer the key encoding: the virtual-key code, the
                                // low byte of the scan code, and the full scan code, which may
                                // carry an extended prefix.
                                var virtualKeyCode = action.VisualKeyCode;
                                // The cast keeps only the low byte, so a ScanCode of 0xE048 gives
                                // scanCode 0x48 while extendedScanCode stays 0xE048.
                                var scanCode = (byte)action.ScanCode;
                                var extendedScanCode = action.ScanCode;
                                // For VK_RCONTROL (0xA3) with scan code 0x1D, and VK_RMENU (0xA5)
                                // with 0x38, an 0xE0 prefix is added to the full code. This makes
                                // scanCode differ from extendedScanCode, so the lookup below skips
                                // the first table and goes to ScanCodeToVirtualKeyCode2.
                                switch (scanCode)
                                {
                                    case 0x1d:
                                        if (virtualKeyCode == 0xa3)
                                        {
                                            extendedScanCode = 0xe01d;
                                        }
                                        break;
                                    case 0x38:
                                        if (virtualKeyCode == 0xa5)
                                        {
                                            extendedScanCode = 0xe038;
                                        }
                                        break;
                                }


                                // Flags equal to 1 selects a direct one-byte encoding for the scan
                                // codes listed. The output values all appear as HID usage ids in
                                // VirtualKeyCodeToHidUsageMapping1; for example, 0x52 becomes
                                // 0x49, listed there for VK_INSERT, and 0x1C becomes 0x58, listed
                                // for VK_Hz.
                                if (action.Flags == 1)
                                {
                                    byte data = 0;

                                    switch (scanCode)
                                    {
                                        case 0x52:
                                            data = 0x49;
                                            break;
                                        case 0x47:
                                            data = 0x4A;
                                            break;
                                        case 0x49:
                                            data = 0x4B;
                                            break;
                                        case 0x53:
                                            data = 0x4C;
                                            break;
                                        case 0x4F:
                                            data = 0x4D;
                                            break;
                                        case 0x51:
                                            data = 0x4E;
                                            break;
                                        case 0x48:
                                            data = 0x52;
                                            break;
                                        case 0x4B:
                                            data = 0x50;
                                            break;
                                        case 0x50:
                                            data = 0x51;
                                            break;
                                        case 0x4D:
                                            data = 0x4F;
                                            break;
                                        case 0x45:
                                            data = 0x53;
                                            break;
                                        case 0x37:
                                            data = 0x46;
                                            break;
                                        case 0x1C:
                                            data = 0x58;
                                            break;

                                        // These four scan codes are named only to leave data at 0.
                                        // With Flags 1 they, like any unlisted code, fall through
                                        // to the table lookups below.
                                        case 0x46:
                                        case 0x4A:
                                        case 0x4C:
                                        case 0x4E:
                                            break;
                                    }

                                    // A non-zero byte ends this action's handling: the break
                                    // statements here leave the outer switch, so the table lookups
                                    // are skipped.
                                    if (data != 0)
                                    {
                                        // When the byte does not fit, the key is dropped without
                                        // an exception and encoding continues with the next
                                        // action.
                                        if (length + 1 >= maximumMacorDataLength)
                                        {
                                            break;
                                        }

                                        macroData[length] = data;
                                        length++;
                                        break;
                                    }
                                }
                                
                                // The lookups run in priority order and at most one of them
                                // writes. First comes the single-byte scan-code table, used only
                                // when no extended prefix is present; then the extended-code
                                // table; then the multi-byte HID usage table, looked up by
                                // virtual-key code. A key found in none of them adds nothing.
                                if (ScanCodeToVirtualKeyCode.ContainsKey(scanCode) && (scanCode == extendedScanCode))
                                {                                    
                                    if (length +1 < maximumMacorDataLength)
                                    {
                                        macroData[length] = ScanCodeToVirtualKeyCode[scanCode];
                                        length++;
                                    }
                                    else
                                        throw new MacroFullException();
                                }
                                else if (ScanCodeToVirtualKeyCode2.ContainsKey(extendedScanCode))
                                {                                    
                                    if (length +1 < maximumMacorDataLength)
                                    {
                                        macroData[length] = ScanCodeToVirtualKeyCode2[extendedScanCode];
                                        length++;
                                    }
                                    else
                                        throw new MacroFullException();
                                }
                                else if (VirtualKeyCodeToHidUsageMapping2.ContainsKey(virtualKeyCode))
                                {                                    
                                    // Keys reached by virtual-key code need three bytes:
                                    // GenericKeyDown and the 16-bit usage id, low byte first. For
                                    // example, VK 0xAF maps to 0x00E9 and is written as
                                    // GenericKeyDown, 0xE9, 0x00.
                                    if (length + 3  < maximumMacorDataLength)
                                    {
                                        var hidUsageId = VirtualKeyCodeToHidUsageMapping2[virtualKeyCode];
                                        macroData[length] = (byte)MacroCommandEnum.GenericKeyDown;
                                        length++;
                                        macroData[length] = (byte)(hidUsageId & 0xFF);
                                        length++;
                                        macroData[length] = (byte)((hidUsageId >> 8) & 0xFF);
                                        length++;
                                    }
                                    else
                                        throw new MacroFullException();
                                }
                            }
                            break;
                        case MacroActionTypeEnum.KeyUp:                            
                            {
                                // Key releases derive the three values exactly as key presses do;
                                // only the bytes written differ.
                                var virtualKeyCode = action.VisualKeyCode;
                                var scanCode = (byte)action.ScanCode;                         
                                var extendedScanCode = action.ScanCode;
                                switch (scanCode)
                                {
                                    case 0x1d:
                                        if (virtualKeyCode == 0xa3)
                                        {
                                            extendedScanCode = 0xe01d;
                                        }
                                        break;
                                    case 0x38:
                                        if (virtualKeyCode == 0xa5)
                                        {
                                            extendedScanCode = 0xe038;
                                        }
                                        break;
                                }

                                // Uses the same one-byte table as KeyDown, but the byte is written
                                // with bit 0x80 set.
                                if (action.Flags == 1)
                                {
                                    byte newData = 0;

                                    switch (scanCode)
                                    {
                                        case 0x52:
                                            newData = 0x49;
                                            break;
                                        case 0x47:
                                            newData = 0x4A;
                                            break;
                                        case 0x49:
                                            newData = 0x4B;
                                            break;
                                        case 0x53:
                                            newData = 0x4C;
                                            break;
                                        case 0x4F:
                                            newData = 0x4D;
                                            break;
                                        case 0x51:
                                            newData = 0x4E;
                                            break;
                                        case 0x48:
                                            newData = 0x52;
                                            break;
                                        case 0x4B:
                                            newData = 0x50;
                                            break;
                                        case 0x50:
                                            newData = 0x51;
                                            break;
                                        case 0x4D:
                                            newData = 0x4F;
                                            break;
                                        case 0x45:
                                            newData = 0x53;
                                            break;
                                        case 0x37:
                                            newData = 0x46;
                                            break;
                                        case 0x1C:
                                            newData = 0x58;
                                            break;

                                        case 0x46:
                                        case 0x4A:
                                        case 0x4C:
                                        case 0x4E:
                                            break;
                                    }

                                    if (newData != 0)
                                    {
                                        if (length + 1 >= maximumMacorDataLength)
                                        {
                                            break;
                                        }

                                        // Setting the top bit is what separates a release from a
                                        // press here: 0x52 becomes 0xD2.
                                        macroData[length] = (byte)(newData | 0x80);
                                        length++;
                                        break;
                                    }
                                }
                                
                                // The table lookups keep the KeyDown order and also OR in 0x80.
                                if (ScanCodeToVirtualKeyCode.ContainsKey(scanCode) && scanCode == extendedScanCode)
                                {                                   
                                    if (length + 1 >= maximumMacorDataLength)
                                        throw new MacroFullException();
                                    macroData[length] = (byte)(ScanCodeToVirtualKeyCode[scanCode] | 0x80);
                                    length++;
                                }
                                else if (ScanCodeToVirtualKeyCode2.ContainsKey(extendedScanCode))
                                {                                    
                                    if (length + 1 >= maximumMacorDataLength)
                                        throw new MacroFullException();
                                    macroData[length] = (byte)(ScanCodeToVirtualKeyCode2[extendedScanCode] | 0x80);
                                    length++;
                                }
                                else if (VirtualKeyCodeToHidUsageMapping2.ContainsKey(virtualKeyCode))
                                {                                    
                                    if (length +3 < maximumMacorDataLength)
                                    {
                                        // The generic release writes GenericKeyUp and two zero
                                        // bytes in place of the usage id. As a result, every key
                                        // in VirtualKeyCodeToHidUsageMapping2 produces the same
                                        // release sequence.
                                        macroData[length] = (byte)MacroCommandEnum.GenericKeyUp;
                                        length++;
                                        macroData[length] = 0;
                                        length++;
                                        macroData[length] = 0;
                                        length++;
                                    }
                                    else
                                        throw new MacroFullException();
                                }

                                break;
                            }
                            // Action types not handled above contribute only their delay prefix.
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
                // Only the capacity signal is absorbed; any other exception leaves the method
                // without a result.
                throw;
            }

            // The number of bytes written, which SaveMacro stores as LengthOfMacroData.
            return length;
        }

        /// <summary>
        /// Counts, by macro name, how many key definitions on the device refer to each macro. Every
        /// LedKeyPosition except MAX_COUNT and LEDNA is queried twice, with different sub-commands.
        /// While IsMacro is false nothing is sent and the result is empty.
        /// </summary>
        protected override Dictionary<string, byte> GetMacroBindingList()
        {
            Dictionary<string, byte> result = new Dictionary<string, byte>(); ;
            foreach (LedKeyPosition keyPosition in Enum.GetValues(typeof(LedKeyPosition)))
            {
                if (IsMacro && keyPosition != LedKeyPosition.MAX_COUNT && keyPosition != LedKeyPosition.LEDNA)
                {
                    KeyFunctionRamFeatureReport keyInfo;
                    // The first query passes Unknown as the second sub-command. A reply whose
                    // function is MacroFunction names its macro index in Parameter1.
                    keyInfo = new KeyFunctionRamFeatureReport(GeneralUsbSubCommand.Set, GeneralUsbSubCommand.Unknown, keyPosition, new KeyDefine());
                    // A failed query is ignored, and that position adds nothing from it.
                    if (ExecuteReport(ref keyInfo, 5))
                    {
                        if (keyInfo.KeyDefine.Function == KeyFunction.MacroFunction)
                        {
                            // Names come from GetMacroName by index, and each match raises that
                            // name's count by one. For example, a macro found in both queries for
                            // one key and in one query for another key ends with a count of 3.
                            string name = GetMacroName(keyInfo.KeyDefine.Parameter1);
                            if (result.ContainsKey(name))
                            {
                                result[name]++;
                            }
                            else
                            {
                                result.Add(name, 1);
                            }
                        }                       
                    }
                    if (IsMacro)
                    {
                        // The second query differs only in passing Set as the second sub-command;
                        // its matches are added to the same counts.
                        keyInfo = new KeyFunctionRamFeatureReport(GeneralUsbSubCommand.Set, GeneralUsbSubCommand.Set, keyPosition, new KeyDefine());
                        if (ExecuteReport(ref keyInfo, 5))
                        {
                            if (keyInfo.KeyDefine.Function == KeyFunction.MacroFunction)
                            {
                                string name = GetMacroName(keyInfo.KeyDefine.Parameter1);
                                if (result.ContainsKey(name))
                                {
                                    result[name]++;
                                }
                                else
                                {
                                    result.Add(name, 1);
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Marks a slot as deleted by sending a Save report with status 0xFF, both lengths set to 0
        /// and no name set. Returns false, sending nothing, when IsMacro is false or the index is
        /// 0; otherwise returns the result of ExecuteReport.
        /// </summary>
        protected override bool DoDeleteMacro(byte macroIndex)
        {
            if (!IsMacro) return false;
            if (macroIndex > 0)
            {
                var report = new MacroUsbFeatureReport(MacroFunction.Save, macroIndex, ResponseCommand.DefaultResponeByte);
                // 0xFF is not the 0x01 that LoadMapping looks for in the slot status table.
                report.MacroStatusOfUse = 0xFF;
                report.LengthOfMacroData = 0;
                report.LengthOfMacroName = 0;
                report.CalculateCheckSum();

                return ExecuteReport(ref report, 150);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// <para>Key: Key Position</para>
        /// <para>Value: USB HID Usage Id</para>
        /// </summary>
        protected static Dictionary<byte, byte> KeyPositionToHidUsageMapping { get; } = new Dictionary<byte, byte>()
        {
            {1, 41 }, {2, 58 }, {3, 59 }, {4, 60 }, {5, 61 }, {6, 62 }, {7, 63 }, {8, 64 }, {9, 65 }, {10, 66 }, {11, 67 }, {12, 68 }, {13, 69 }, {14, 70 }, {15, 71 }, {16, 72 }, {17, 183 }, {18, 182 }, {19, 205 }, {20, 181 }, {21, 165 }, {22, 53 }, {23, 30 }, {24, 31 }, {25, 32 }, {26, 33 }, {27, 34 }, {28, 35 }, {29, 36 }, {30, 37 }, {31, 38 }, {32, 39 }, {33, 45 }, {34, 46 }, {35, 42 }, {36, 73 }, {37, 74 }, {38, 75 }, {39, 83 }, {40, 84 }, {41, 85 }, {42, 86 }, {43, 166 }, {44, 43 }, {45, 20 }, {46, 26 }, {47, 8 }, {48, 21 }, {49, 23 }, {50, 28 }, {51, 24 }, {52, 12 }, {53, 18 }, {54, 19 }, {55, 47 }, {56, 48 }, {57, 49 }, {58, 76 }, {59, 77 }, {60, 78 }, {61, 95 }, {62, 96 }, {63, 97 }, {64, 87 }, {65, 167 }, {66, 57 }, {67, 4 }, {68, 22 }, {69, 7 }, {70, 9 }, {71, 10 }, {72, 11 }, {73, 13 }, {74, 14 }, {75, 15 }, {76, 51 }, {77, 52 }, {78, 40 }, {79, 92 }, {80, 93 }, {81, 94 }, {82, 168 }, {83, 113 }, {84, 29 }, {85, 27 }, {86, 6 }, {87, 25 }, {88, 5 }, {89, 17 }, {90, 16 }, {91, 54 }, {92, 55 }, {93, 56 }, {94, 117 }, {95, 170 }, {96, 82 }, {97, 171 }, {98, 89 }, {99, 90 }, {100, 91 }, {101, 88 }, {102, 169 }, {103, 112 }, {104, 115 }, {105, 114 }, {106, 44 }, {107, 118 }, {108, 119 }, {109, 101 }, {110, 116 }, {111, 80 }, {112, 81 }, {113, 79 }, {114, 98 }, {115, 99 }
        };

        /// <summary>
        /// Inverse of KeyPositionToHidUsageMapping: each of its 115 pairs appears here reversed, so
        /// HID usage 41 gives position 1. Both tables are written in decimal while the virtual-key
        /// tables use hex. For example, position 67 maps to usage 4, the same value as 0x04 in
        /// HidUsageToVirtualKeyCodeMapping1.
        /// </summary>
        protected static Dictionary<byte, byte> HidUsageToKeyPositionMapping { get; } = new Dictionary<byte, byte>()
        {
            {41, 1 }, {58, 2 }, {59, 3 }, {60, 4 }, {61, 5 }, {62, 6 }, {63, 7 }, {64, 8 }, {65, 9 }, {66, 10 }, {67, 11 }, {68, 12 }, {69, 13 }, {70, 14 }, {71, 15 }, {72, 16 }, {183, 17 }, {182, 18 }, {205, 19 }, {181, 20 }, {165, 21 }, {53, 22 }, {30, 23 }, {31, 24 }, {32, 25 }, {33, 26 }, {34, 27 }, {35, 28 }, {36, 29 }, {37, 30 }, {38, 31 }, {39, 32 }, {45, 33 }, {46, 34 }, {42, 35 }, {73, 36 }, {74, 37 }, {75, 38 }, {83, 39 }, {84, 40 }, {85, 41 }, {86, 42 }, {166, 43 }, {43, 44 }, {20, 45 }, {26, 46 }, {8, 47 }, {21, 48 }, {23, 49 }, {28, 50 }, {24, 51 }, {12, 52 }, {18, 53 }, {19, 54 }, {47, 55 }, {48, 56 }, {49, 57 }, {76, 58 }, {77, 59 }, {78, 60 }, {95, 61 }, {96, 62 }, {97, 63 }, {87, 64 }, {167, 65 }, {57, 66 }, {4, 67 }, {22, 68 }, {7, 69 }, {9, 70 }, {10, 71 }, {11, 72 }, {13, 73 }, {14, 74 }, {15, 75 }, {51, 76 }, {52, 77 }, {40, 78 }, {92, 79 }, {93, 80 }, {94, 81 }, {168, 82 }, {113, 83 }, {29, 84 }, {27, 85 }, {6, 86 }, {25, 87 }, {5, 88 }, {17, 89 }, {16, 90 }, {54, 91 }, {55, 92 }, {56, 93 }, {117, 94 }, {170, 95 }, {82, 96 }, {171, 97 }, {89, 98 }, {90, 99 }, {91, 100 }, {88, 101 }, {169, 102 }, {112, 103 }, {115, 104 }, {114, 105 }, {44, 106 }, {118, 107 }, {119, 108 }, {101, 109 }, {116, 110 }, {80, 111 }, {81, 112 }, {79, 113 }, {98, 114 }, {99, 115 }
         };

        /// <summary>
        /// Maps a virtual-key code to a one-byte HID usage id for ordinary keys, modifiers and
        /// VK_LBUTTON; HidUsageToVirtualKeyCodeMapping1 holds the same pairs reversed. Usage ids
        /// 0x32 and 0x64 have no entry in either table.
        /// </summary>
        protected static Dictionary<byte, byte> VirtualKeyCodeToHidUsageMapping1 { get; } = new Dictionary<byte, byte>
        {
            { 0x41, 0x04 }, // A
            { 0x42, 0x05 }, // B
            { 0x43, 0x06 }, // C
            { 0x44, 0x07 }, // D		
            { 0x45, 0x08 }, // E
            { 0x46, 0x09 }, // F
            { 0x47, 0x0A }, // G
            { 0x48, 0x0B }, // H
            { 0x49, 0x0C }, // I
            { 0x4A, 0x0D }, // J
            { 0x4B, 0x0E }, // K
            { 0x4C, 0x0F }, // L
            { 0x4D, 0x10 }, // M
            { 0x4E, 0x11 }, // N
            { 0x4F, 0x12 }, // O           
            { 0x50, 0x13 }, // P
            { 0x51, 0x14 }, // Q
            { 0x52, 0x15 }, // R
            { 0x53, 0x16 }, // S
            { 0x54, 0x17 }, // T
            { 0x55, 0x18 }, // U
            { 0x56, 0x19 }, // V
            { 0x57, 0x1A }, // W
            { 0x58, 0x1B }, // X
            { 0x59, 0x1C }, // Y
            { 0x5A, 0x1D }, // Z
            { 0x31, 0x1E }, // 1
            { 0x32, 0x1F }, // 2
            { 0x33, 0x20 }, // 3
            { 0x34, 0x21 }, // 4
            { 0x35, 0x22 }, // 5
            { 0x36, 0x23 }, // 6
            { 0x37, 0x24 }, // 7
            { 0x38, 0x25 }, // 8
            { 0x39, 0x26 }, // 9
            { 0x30, 0x27 }, // 0         
            { 0x0D, 0x28 }, // VK_RETURN
            { 0x1B, 0x29 }, // VK_ESCAPE
            { 0x08, 0x2A }, // VK_BACK
            { 0x09, 0x2B }, // VK_TAB
            { 0x20, 0x2C }, // VK_SPACE           
            { 0xBD, 0x2D }, // VK_OEM_MINUS
            { 0xBB, 0x2E }, // VK_OEM_PLUS
            { 0xDB, 0x2F }, // VK_OEM_4
            { 0xDD, 0x30 }, // VK_OEM_6
            { 0xDC, 0x31 }, // VK_OEM_5       
            { 0xBA, 0x33 }, // VK_OEM_1
            { 0xDE, 0x34 }, // VK_OEM_7
			{ 0xC0, 0x35}, // VK_OEM_3
			{ 0xBC, 0x36}, // VK_OEM_COMMA
			{ 0xBE, 0x37}, // VK_OEM_PEROID
			{ 0xBF, 0x38}, // VK_OEM_2
            { 0x14, 0x39 }, // VK_CAPITAL
            { 0x70, 0x3A }, // VK_F1
            { 0x71, 0x3B }, // VK_F2
            { 0x72, 0x3C }, // VK_F3
            { 0x73, 0x3D }, // VK_F4
            { 0x74, 0x3E }, // VK_F5
            { 0x75, 0x3F }, // VK_F6
            { 0x76, 0x40 }, // VK_F7
            { 0x77, 0x41 }, // VK_F8
            { 0x78, 0x42 }, // VK_F9
            { 0x79, 0x43 }, // VK_F10
            { 0x7A, 0x44 }, // VK_F11
            { 0x7B, 0x45 }, // VK_F12
			{ 0x2C, 0x46 }, // VK_SNAPSHOT
			{ 0x91, 0x47 }, // VK_SCROLL
			{ 0x13, 0x48 }, // VK_PAUSE
			{ 0x2D, 0x49 }, // VK_INSERT
			{ 0x24, 0x4A }, // VK_HOME
			{ 0x21, 0x4B }, // VK_PRIOR
			{ 0x2E, 0x4C }, // VK_DELETE
			{ 0x23, 0x4D }, // VK_END
			{ 0x22, 0x4E }, // VK_NEXT
			{ 0x27, 0x4F }, // VK_RIGHT
			{ 0x25, 0x50 }, // VK_LEFT
			{ 0x28, 0x51 }, // VK_DOWN
			{ 0x26, 0x52 }, // VK_UP
            { 0x90, 0x53 }, // VK_NUMLOCK
            { 0x6F, 0x54 }, // VK_DIVIDE
			{ 0x6A, 0x55 }, // VK_MULTIPLY
			{ 0x6D, 0x56 }, // VK_SUBTRACT
			{ 0x6B, 0x57 }, // VK_ADD
			{ 0xe1, 0x58 }, // VK_Hz
			{ 0x61, 0x59 }, // VK_NUMPAD1
			{ 0x62, 0x5A }, // VK_NUMPAD2
			{ 0x63, 0x5B }, // VK_NUMPAD3
			{ 0x64, 0x5C }, // VK_NUMPAD4
			{ 0x65, 0x5D }, // VK_NUMPAD5
			{ 0x66, 0x5E }, // VK_NUMPAD6
			{ 0x67, 0x5F }, // VK_NUMPAD7
			{ 0x68, 0x60 }, // VK_NUMPAD8
			{ 0x69, 0x61 }, // VK_NUMPAD9
			{ 0x60, 0x62 }, // VK_NUMPAD0
			{ 0x6E, 0x63 }, // VK_DECIMAL
			{ 0x5D, 0x65 }, // VK_APPS
			{ 0xA2, 0x70 }, // VK_LCONTROL
			{ 0xA0, 0x71 }, // VK_LSHIFT
			{ 0xA4, 0x72 }, // VK_LMENU
			{ 0x5B, 0x73 }, // LWIN
			{ 0xA3, 0x74 }, // VK_RCONTROL
			{ 0xA1, 0x75 }, // VK_RSHIFT
			{ 0xA5, 0x76 }, // VK_RMENU
            { 0x5C, 0x77}, // RWIN
            { 0x01 , 0x81} // VK_LBUTTON

    };

        /// <summary>
        /// Virtual-key codes whose usage ids range from 0x00B5 to 0x022A, hence the ushort values.
        /// GetMacorData uses this table for the three-byte GenericKeyDown encoding.
        /// HidUsageToVirtualKeyCodeMapping2 holds the same pairs reversed.
        /// </summary>
        protected static Dictionary<byte, ushort> VirtualKeyCodeToHidUsageMapping2 { get; } = new Dictionary<byte, ushort>()
        {
            { 0xB0, 0x00B5 },   // VK_MEDIA_NEXT_TRACK
            { 0xB1, 0x00B6 },   // VK_MEDIA_PREV_TRACK
            { 0xB2, 0x00B7 },   // VK_MEDIA_STOP
            { 0xB3, 0x00CD },   // VK_MEDIA_PLAY
            { 0xAD, 0x00E2 },   // VK_VOLUME_MUTE
            { 0xAF, 0x00E9 },   // VK_VOLUME_UP
            { 0xAE, 0x00EA },   // VK_VOLUME_DOWN
            { 0xB5, 0x0183 },   // VK_MEDIA_SAVE
            { 0xB4, 0x018A },   // VK_LAUNCH_MAIL
            { 0xB7, 0x0196 },   // VK_LAUNCH_App2
            { 0xB6, 0x0198 },   // VK_LAUNCH_App1
            { 0xAC, 0x0223 },   // VK_BROWSER_HOME
            { 0xA6, 0x0224 },   // VK_BROWSER_BACK
            { 0xA7, 0x0225 },   // VK_BROWSER_FORWARD
            { 0xA8, 0x0227 },   // VK_BROWSER_REFRESH
            { 0xAB, 0x022A },   // VK_BROWSER_FAVORITES
        };

        /// <summary>
        /// Reverse of VirtualKeyCodeToHidUsageMapping1, turning a one-byte usage id back into a
        /// virtual-key code; for example, 0x04 gives 0x41.
        /// </summary>
        protected static Dictionary<byte, byte> HidUsageToVirtualKeyCodeMapping1 { get; } = new Dictionary<byte, byte>()
        {
            { 0x04, 0x41 }, // A
            { 0x05, 0x42 }, // B
            { 0x06, 0x43 }, // C
            { 0x07, 0x44 }, // D        
            { 0x08, 0x45 }, // E
            { 0x09, 0x46 }, // F
            { 0x0A, 0x47 }, // G
            { 0x0B, 0x48 }, // H
            { 0x0C, 0x49 }, // I
            { 0x0D, 0x4A }, // J
            { 0x0E, 0x4B }, // K
            { 0x0F, 0x4C }, // L
            { 0x10, 0x4D }, // M
            { 0x11, 0x4E }, // N
            { 0x12, 0x4F }, // O           
            { 0x13, 0x50 }, // P
            { 0x14, 0x51 }, // Q
            { 0x15, 0x52 }, // R
            { 0x16, 0x53 }, // S
            { 0x17, 0x54 }, // T
            { 0x18, 0x55 }, // U
            { 0x19, 0x56 }, // V
            { 0x1A, 0x57 }, // W
            { 0x1B, 0x58 }, // X
            { 0x1C, 0x59 }, // Y
            { 0x1D, 0x5A }, // Z
            { 0x1E, 0x31 }, // 1
            { 0x1F, 0x32 }, // 2
            { 0x20, 0x33 }, // 3
            { 0x21, 0x34 }, // 4
            { 0x22, 0x35 }, // 5
            { 0x23, 0x36 }, // 6
            { 0x24, 0x37 }, // 7
            { 0x25, 0x38 }, // 8
            { 0x26, 0x39 }, // 9
            { 0x27, 0x30 }, // 0         
            { 0x28, 0x0D }, // VK_RETURN
            { 0x29, 0x1B }, // VK_ESCAPE
            { 0x2A, 0x08 }, // VK_BACK
            { 0x2B, 0x09 }, // VK_TAB
            { 0x2C, 0x20 }, // VK_SPACE           
            { 0x2D, 0xBD }, // VK_OEM_MINUS
            { 0x2E, 0xBB }, // VK_OEM_PLUS
            { 0x2F, 0xDB }, // VK_OEM_4
            { 0x30, 0xDD }, // VK_OEM_6
            { 0x31, 0xDC }, // VK_OEM_5       
            { 0x33, 0xBA }, // VK_OEM_1
            { 0x34, 0xDE }, // VK_OEM_7
            { 0x35, 0xC0 }, // VK_OEM_3
            { 0x36, 0xBC }, // VK_OEM_COMMA
            { 0x37, 0xBE }, // VK_OEM_PERIOD
            { 0x38, 0xBF }, // VK_OEM_2
            { 0x39, 0x14 }, // VK_CAPITAL
            { 0x3A, 0x70 }, // VK_F1
            { 0x3B, 0x71 }, // VK_F2
            { 0x3C, 0x72 }, // VK_F3
            { 0x3D, 0x73 }, // VK_F4
            { 0x3E, 0x74 }, // VK_F5
            { 0x3F, 0x75 }, // VK_F6
            { 0x40, 0x76 }, // VK_F7
            { 0x41, 0x77 }, // VK_F8
            { 0x42, 0x78 }, // VK_F9
            { 0x43, 0x79 }, // VK_F10
            { 0x44, 0x7A }, // VK_F11
            { 0x45, 0x7B }, // VK_F12             
            { 0x46, 0x2C }, // VK_SNAPSHOT
            { 0x47, 0x91 }, // VK_SCROLL
            { 0x48, 0x13 }, // VK_PAUSE
            { 0x49, 0x2D }, // VK_INSERT
            { 0x4A, 0x24 }, // VK_HOME
            { 0x4B, 0x21 }, // VK_PRIOR
            { 0x4C, 0x2E }, // VK_DELETE
            { 0x4D, 0x23 }, // VK_END
            { 0x4E, 0x22 }, // VK_NEXT
            { 0x4F, 0x27 }, // VK_RIGHT
            { 0x50, 0x25 }, // VK_LEFT
            { 0x51, 0x28 }, // VK_DOWN
            { 0x52, 0x26 }, // VK_UP
            { 0x53, 0x90 }, // VK_NUMLOCK
            { 0x54, 0x6F }, // VK_DIVIDE
            { 0x55, 0x6A }, // VK_MULTIPLY
            { 0x56, 0x6D }, // VK_SUBTRACT
            { 0x57, 0x6B }, // VK_ADD
            { 0x58, 0xe1 }, // VK_Hz
            { 0x59, 0x61 }, // VK_NUMPAD1
            { 0x5A, 0x62 }, // VK_NUMPAD2
            { 0x5B, 0x63 }, // VK_NUMPAD3
            { 0x5C, 0x64 }, // VK_NUMPAD4
            { 0x5D, 0x65 }, // VK_NUMPAD5
            { 0x5E, 0x66 }, // VK_NUMPAD6
            { 0x5F, 0x67 }, // VK_NUMPAD7
            { 0x60, 0x68 }, // VK_NUMPAD8
            { 0x61, 0x69 }, // VK_NUMPAD9
            { 0x62, 0x60 }, // VK_NUMPAD0
            { 0x63, 0x6E }, // VK_DECIMAL
            { 0x65, 0x5D }, // VK_APPS
            { 0x70, 0xA2 }, // VK_LCONTROL
            { 0x71, 0xA0 }, // VK_LSHIFT
            { 0x72, 0xA4 }, // VK_LMENU
            { 0x73, 0x5B }, // LWIN
            { 0x74, 0xA3 }, // VK_RCONTROL
            { 0x75, 0xA1 }, // VK_RSHIFT
            { 0x76, 0xA5 }, // VK_RMENU
            { 0x77, 0x5C }, // RWIN
            { 0x81, 0x01 } // VK_LBUTTON
        };

        /// <summary>
        /// Reverse of VirtualKeyCodeToHidUsageMapping2, keyed by the 16-bit usage id; for example,
        /// 0x00E9 gives 0xAF.
        /// </summary>
        protected static Dictionary<ushort, byte> HidUsageToVirtualKeyCodeMapping2 { get; } = new Dictionary<ushort, byte>()
        {
            { 0x00B5, 0xB0 },   // VK_MEDIA_NEXT_TRACK
            { 0x00B6, 0xB1 },   // VK_MEDIA_PREV_TRACK
            { 0x00B7, 0xB2 },   // VK_MEDIA_STOP
            { 0x00CD, 0xB3 },   // VK_MEDIA_PLAY
            { 0x00E2, 0xAD },   // VK_VOLUME_MUTE
            { 0x00E9, 0xAF },   // VK_VOLUME_UP
            { 0x00EA, 0xAE },   // VK_VOLUME_DOWN
            { 0x0183, 0xB5 },   // VK_MEDIA_SAVE
            { 0x018A, 0xB4 },   // VK_LAUNCH_MAIL
            { 0x0196, 0xB7 },   // VK_LAUNCH_App2
            { 0x0198, 0xB6 },   // VK_LAUNCH_App1
            { 0x0223, 0xAC },   // VK_BROWSER_HOME
            { 0x0224, 0xA6 },   // VK_BROWSER_BACK
            { 0x0225, 0xA7 },   // VK_BROWSER_FORWARD
            { 0x0227, 0xA8 },   // VK_BROWSER_REFRESH
            { 0x022A, 0xAB },   // VK_BROWSER_FAVORITES
        };
    }
}
