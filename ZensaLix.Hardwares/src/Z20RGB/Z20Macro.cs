/*
 * Stores, lists, deletes and counts keyboard macros on the device through HID feature reports, and
 * keeps static tables that convert between key positions, virtual-key codes and key usage codes.
 * LoadMapping reads a table of 100 slot flags, then reads each occupied slot's name, and fills two
 * dictionaries that map name to index and index to name. SaveMacro looks up or creates the slot
 * for a name and sends the action list encoded by GetMacorData. Every device exchange follows the
 * same order: build a report struct, call CalculateCheckSum after its last field is set, pass the
 * struct by ref to ExecuteReport, and read any reply from that same struct. GetMacorData turns
 * each recorded action into a delay record followed by a short action record, and when the buffer
 * runs out it stops and keeps what it has written. The IsMacro flag gates the key-binding count
 * and the delete operation.
 */
namespace ZensaLix.Hardwares.Z20RGB
{
    using global::ZensaLix.Hardwares.Z20RGB.Defines;
    using global::ZensaLix.Hardwares.USBHID.Keyboard.Enums;
    using Converters;
    using System;
    using System.Collections.Generic;
    using JalnovexCore.Enum;
    using JalnovexCore.Exceptions;
    using JalnovexCore.DataStruct;
    using System.Threading;
    using System.Text;
    using JalnovexCore.Interface;

    /// <summary>
    /// Device-specific macro layer over MacroFunctionBase. It overrides loading, saving, deleting
    /// and binding queries, and each one fills a feature report struct, computes its checksum and
    /// hands it to ExecuteReport by ref. Where the code needs the device's answer, it reads it back
    /// from that struct.
    /// </summary>
    public class Z20Macro : MacroFunctionBase
    {
        /// <summary>
        /// 巨集總筆數
        /// </summary>
        protected override byte UserMacroCount { get { return 100; } }

        /// <summary>
        /// Backing field for IsMacro. It starts false, so DoDeleteMacro refuses and
        /// GetMacroBindingList returns an empty dictionary until a caller sets IsMacro to true.
        /// </summary>
        private bool _isMacro = false;
        // 是否巨集模式
        public override bool IsMacro
        {
            get
            {
                return _isMacro;
            }
            // Plain assignment with no device call, so changing the mode sends nothing by itself.
            set
            {
                _isMacro = value;
            }
        }

        /// <summary>
        /// Holds the same virtual-key to usage pairs as VirtualKeyCodeToHidUsageMapping1 and
        /// VirtualKeyCodeToHidUsageMapping2 below, merged into one public instance table. The
        /// values are ushort because several media and browser usages exceed 0xFF, for example
        /// 0x183 and 0x22A.
        /// </summary>
        public Dictionary<byte, UInt16> VirtualKeyCodToHidUsage = new Dictionary<byte, ushort>()
        {
            {0x41,	0x04},  //A
            {0x42,	0x05},  //B
            {0x43,	0x06},  //C
            {0x44,	0x07},  //D
            {0x45,	0x08},  //E
            {0x46,	0x09},  //F
            {0x47,	0x0A},  //G
            {0x48,	0x0B},  //H
            {0x49,	0x0C},  //I
            {0x4A,	0x0D},  //J
            {0x4B,	0x0E},  //K
            {0x4C,	0x0F},  //L
            {0x4D,	0x10},  //M
            {0x4E,	0x11},  //N
            {0x4F,	0x12},  //O
            {0x50,	0x13},  //P
            {0x51,	0x14},  //Q
            {0x52,	0x15},  //R
            {0x53,	0x16},  //S
            {0x54,	0x17},  //T
            {0x55,	0x18},  //U
            {0x56,	0x19},  //V
            {0x57,	0x1A},  //W
            {0x58,	0x1B},  //X
            {0x59,	0x1C},  //Y
            {0x5A,	0x1D},  //Z
            {0x31,	0x1E},  //1
            {0x32,	0x1F},  //2
            {0x33,	0x20},  //3
            {0x34,	0x21},  //4
            {0x35,	0x22},  //5
            {0x36,	0x23},  //6
            {0x37,	0x24},  //7
            {0x38,	0x25},  //8
            {0x39,	0x26},  //9
            {0x30,	0x27},  //0
            {0x0D,	0x28},  //VK_RETURN
            {0x1B,	0x29},  //VK_ESCAPE
            {0x08,	0x2A},  //VK_BACK
            {0x09,	0x2B},  //VK_TAB
            {0x20,	0x2C},  //VK_SPACE
            {0xBD,	0x2D},  //VK_OEM_MINUS
            {0xBB,	0x2E},  //VK_OEM_PLUS
            {0xDB,	0x2F},  //VK_OEM_4
            {0xDD,	0x30},  //VK_OEM_6
            {0xDC,	0x31},  //VK_OEM_5
            {0xBA,	0x33},  //VK_OEM_1
            {0xDE,	0x34},  //VK_OEM_7
            {0xC0,	0x35},  //VK_OEM_3
            {0xBC,	0x36},  //VK_OEM_COMMA
            {0xBE,	0x37},  //VK_OEM_PERIOD
            {0xBF,	0x38},  //VK_OEM_2
            {0x14,	0x39},  //VK_CAPITAL
            {0x70,	0x3A},  //VK_F1
            {0x71,	0x3B},  //VK_F2
            {0x72,	0x3C},  //VK_F3
            {0x73,	0x3D},  //VK_F4
            {0x74,	0x3E},  //VK_F5
            {0x75,	0x3F},  //VK_F6
            {0x76,	0x40},  //VK_F7
            {0x77,	0x41},  //VK_F8
            {0x78,	0x42},  //VK_F9
            {0x79,	0x43},  //VK_F10
            {0x7A,	0x44},  //VK_F11
            {0x7B,	0x45},  //VK_F12
            {0x2C,	0x46},  //VK_SNAPSHOT
            {0x91,	0x47},  //VK_SCROLL
            {0x13,	0x48},  //VK_PAUSE
            {0x2D,	0x49},  //VK_INSERT
            {0x24,	0x4A},  //VK_HOME
            {0x21,	0x4B},  //VK_PRIOR
            {0x2E,	0x4C},  //VK_DELETE
            {0x23,	0x4D},  //VK_END
            {0x22,	0x4E},  //VK_NEXT
            {0x27,	0x4F},  //VK_RIGHT
            {0x25,	0x50},  //VK_LEFT
            {0x28,	0x51},  //VK_DOWN
            {0x26,	0x52},  //VK_UP
            {0x90,	0x53},  //VK_NUMLOCK
            {0x6F,	0x54},  //VK_DIVIDE
            {0x6A,	0x55},  //VK_MULTIPLY
            {0x6D,	0x56},  //VK_SUBTRACT
            {0x6B,	0x57},  //VK_ADD
            {0xE1,	0x58},  //Keypad ENTER
            {0x61,	0x59},  //VK_NUMPAD1
            {0x62,	0x5A},  //VK_NUMPAD2
            {0x63,	0x5B},  //VK_NUMPAD3
            {0x64,	0x5C},  //VK_NUMPAD4
            {0x65,	0x5D},  //VK_NUMPAD5
            {0x66,	0x5E},  //VK_NUMPAD6
            {0x67,	0x5F},  //VK_NUMPAD7
            {0x68,	0x60},  //VK_NUMPAD8
            {0x69,	0x61},  //VK_NUMPAD9
            {0x60,	0x62},  //VK_NUMPAD0
            {0x6E,	0x63},  //VK_DECIMAL
            {0x5D,	0x65},  //VK_APPS
            {0xA2,	0x70},  //VK_LCONTROL
            {0xA0,	0x71},  //VK_LSHIFT
            {0xA4,	0x72},  //VK_LMENU
            {0x5B,	0x73},  //VK_LWIN
            {0xA3,	0x74},  //VK_RCONTROL
            {0xA1,	0x75},  //VK_RSHIFT
            {0xA5,	0x76},  //VK_RMENU
            {0x5C,	0x77},  //VK_RWIN
            {0x01,	0x81},  //VK_LBUTTON
            {0xb0,	0xB5},  //VK_MEDIA_NEXT_TRACK
            {0xb1,	0xB6},  //VK_MEDIA_PREV_TRACK
            {0xb2,	0xB7},  //VK_MEDIA_STOP
            {0xb3,	0xCD},  //VK_MEDIA_PLAY_PAUSE
            {0xad,	0xE2},  //VK_VOLUME_MUTE
            {0xaf,	0xE9},  //VK_VOLUME_UP
            {0xae,	0xEA},  //VK_VOLUME_DOWN
            {0xb5,	0x183}, //VK_LAUNCH_MEDIA_SELECT
            {0xb4,	0x18A}, //VK_LAUNCH_MAIL
            {0xb7,	0x192}, //VK_LAUNCH_APP2
            {0xb6,	0x194}, //VK_LAUNCH_APP1
            {0xac,	0x223}, //VK_BROWSER_HOME
            {0xa6,	0x224}, //VK_BROWSER_BACK
            {0xa7,	0x225}, //VK_BROWSER_FORWARD
            {0xa8,	0x227}, //VK_BROWSER_REFRESH
            {0xab,	0x22A}, //VK_BROWSER_FAVORITES
        };

        /// <summary>
        /// Adds no state of its own: the message service, HID device and guid go straight to the
        /// base constructor.
        /// </summary>
        public Z20Macro(IMessageService messageService, IHidDevice hidDevice, Guid guid)
            :base(messageService, hidDevice, guid)
        {

        }

        /// <summary>
        /// 載入控制板內巨集名稱和巨集Index的對應表，將資料存內Dictionary.
        /// </summary>
        /// <param name="macroNamesMapping">Macro Index 對應 Macro Name</param>
        /// <param name="macroIndexsMapping">Macro Name 對應 Macro Index</param>
		protected override void LoadMapping(Dictionary<byte, string> macroNamesMapping, Dictionary<string, byte> macroIndexsMapping)
        {
            //執行儲存製造商巨集狀態之特徵報告
            MacroUsbFeatureReport macroUsbFeatureReport = new MacroUsbFeatureReport(MacroFunction.Get, 0, ResponseCommand.MacroResponse);
            
            // The checksum is computed once every field of the request is set. A field changed
            // afterwards, as with ReportId in the per-slot read below, is followed by another
            // CalculateCheckSum call before sending.
            macroUsbFeatureReport.CalculateCheckSum();

            // The first request, with index 0, asks for the slot table, and the reply lands in the
            // same struct through ref. If this exchange fails, both dictionaries are left exactly
            // as they were passed in.
            if (ExecuteReport(ref macroUsbFeatureReport, 150)) 
            {

                // Serializing the reply gives a flat byte view in which bytes 8 through 107 are
                // one flag per slot. That is 100 flags, matching UserMacroCount.
                var tempArray = StructToByteArrayConverter.Serialize(macroUsbFeatureReport);   //把struct轉換為array
                // 從第8個byte開始解析巨集存在與否
                for (byte i = 8; i <= 107; i++)
                {
                    // Only a flag of exactly 1 counts as a stored macro. Any other value skips the
                    // slot without sending a further request.
                    if (tempArray[i] == 1)
                    {
                        // Slot numbers are 1-based: byte 8 gives index 1 and byte 107 gives index
                        // 100, so this loop never produces index 0.
                        byte macroIndex = (byte)(i - 7);  //巨集index = 陣列位置 - 7
                                                          // 開始解析巨集
                        macroUsbFeatureReport = new MacroUsbFeatureReport(MacroFunction.Get, macroIndex, ResponseCommand.MacroResponse);
                        // The per-slot read sets report id 10 before the checksum is computed, so
                        // the checksum is calculated on the final contents of the request.
                        macroUsbFeatureReport.Command.ReportId = 10;
                        macroUsbFeatureReport.CalculateCheckSum();
                        // A 10 ms pause precedes each per-slot read. With all 100 slots occupied,
                        // the pauses alone add about one second to LoadMapping.
                        Thread.Sleep(10);
                        // A reply whose data length is 0xFFFF or whose name length is 0xFF is
                        // skipped just like a failed read, so that slot gets no dictionary entry
                        // at all.
                        if (ExecuteReport(ref macroUsbFeatureReport,10) && macroUsbFeatureReport.LengthOfMacroData != UInt16.MaxValue && macroUsbFeatureReport.LengthOfMacroName != Byte.MaxValue) // 取得成功
                        {
                            // If the name array is empty, the name stays an empty string and is
                            // then mapped like any other name.
                            string macroName = string.Empty;
                            if (macroUsbFeatureReport.MacroName.Length > 0)
                            {
                                // The name field has a fixed size, so the decoded string still
                                // contains the zero bytes that pad it.
                                macroName = Encoding.UTF8.GetString(macroUsbFeatureReport.MacroName);
                                // Replace removes every NUL character anywhere in the string, not
                                // only the trailing ones.
                                macroName = macroName.Replace("\0", string.Empty);
                            }

                            // Names are kept unique. If two slots carry the same name, only the
                            // first one read is mapped, which is the lower index when the
                            // dictionaries start empty. Both dictionaries are written together so
                            // that each stays the exact inverse of the other.
                            if (!macroIndexsMapping.ContainsKey(macroName))
                            {
                                macroIndexsMapping.Add(macroName, macroIndex);
                                macroNamesMapping.Add(macroIndex, macroName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 儲存巨集
        /// </summary>
        /// <param name="name">巨集檔名</param>
        /// <param name="actions">巨集內容</param>
        /// <returns></returns>
		public override bool SaveMacro(string name, List<MacroAction> actions)
        {

            // An index below 1, which for a byte means 0, is treated as no slot for this name. An
            // existing name reuses its slot, so saving overwrites that macro in place.
            byte index = GetMacroIndex(name);
            if (index < 1)
            {
                // A new slot is requested for the name. A result of 0 aborts the save before any
                // report is sent.
                index = CreateMacro(name);
                if (index < 1)
                    return false;
            }
            // The request carries Set, the slot index and the same response command used when
            // reading. The name, status and data are filled in below.
            MacroUsbFeatureReport macroUsbFeatureReport = new MacroUsbFeatureReport(MacroFunction.Set, index, ResponseCommand.MacroResponse);
            macroUsbFeatureReport.SetName(name);
            // Status 1 marks the slot as in use, while DoDeleteMacro sends 0xFF in the same field
            // to clear it.
            macroUsbFeatureReport.MacroStatusOfUse = 1;

            // The last byte of MacroData is held back from the encoder. The returned length counts
            // only the bytes actually written, so a macro that does not fit is stored truncated,
            // and SaveMacro still returns true if the exchange succeeds.
            macroUsbFeatureReport.LengthOfMacroData = GetMacorData(actions, macroUsbFeatureReport.MacroData, macroUsbFeatureReport.MacroData.Length - 1);
            // The checksum is computed only after the encoded data and its length are in place.
            macroUsbFeatureReport.CalculateCheckSum();
            // The result reflects only whether the exchange succeeded; the reply contents are not
            // inspected.
            if(ExecuteReport(ref macroUsbFeatureReport, 150))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 將Macro資料轉換為控制板可以解譯的指令資料
        /// </summary>
        /// <param name="actions">巨集指令</param>
        /// <param name="macroData">最後的巨集指令資料</param>
        /// <param name="maximumMacorDataLength">巨集指令資料陣列的最大值 ex. 965 - 1 = 964</param>
        /// <returns>資料長度</returns>
        protected static UInt16 GetMacorData(List<MacroAction> actions, byte[] macroData, int maximumMacorDataLength)
        {

            // Write cursor into macroData, and its final value is the returned byte count. Each
            // action adds a three-byte delay record, unless its TimeSpan is negative, followed by
            // an action record of one, three or five bytes.
            UInt16 startIndex = 0; //保存的指標位置
            try
            {
                //轉換每一個指令欄位組合成DeviceMacroData
                for (int i = 0; i < actions.Count; i++)
                {

                    // Checked before every action. Encoding stops quietly, keeping what was
                    // written, once the cursor plus 3 exceeds the limit, and this path does not
                    // throw MacroFullException. With a limit of 964, a cursor at 961 continues and
                    // a cursor at 962 stops.
                    if ((startIndex + 3) > maximumMacorDataLength)
                        break; //保存的指標位置超過巨集資料容量上限了，故停止以保護記憶體。

                    // Every action first gets a delay record: opcode 1 followed by a 16-bit count,
                    // low byte first. Positive, zero and negative TimeSpans are handled
                    // differently below.
                    var action = actions[i];

                    //把"執行時間"的時間差額外轉換為DeviceMacroData
                    if (action.TimeSpan.TotalMilliseconds > 0) //有"執行時間"的時間差
                    {
                        
                        // Exactly 1 ms is encoded as count 0. Any other positive value is doubled
                        // and reduced by one, so 10 ms gives 19 (bytes 0x13, 0x00) and 200 ms
                        // gives 399 (bytes 0x8F, 0x01).
                        if (action.TimeSpan.TotalMilliseconds == 1) //只有1ms
                        {
                            macroData[startIndex] = 1;      //延遲指令
                            startIndex++;

                            // The arithmetic is done on double, so the byte casts truncate, and
                            // the high byte is the whole part of the quotient by 256.
                            macroData[startIndex] = (byte)((action.TimeSpan.TotalMilliseconds - 1) % 0x100);  // Low Byte
                            startIndex++;
                            macroData[startIndex] = (byte)((action.TimeSpan.TotalMilliseconds - 1) / 0x100);  // High Byte
                            startIndex++;
                        }
                        else
                        {
                            // Besides the check at the top of the loop, this branch also ends the
                            // loop once the cursor reaches a fixed 964, whatever limit was passed
                            // in.
                            if (startIndex >= 964)
                                break;

                            macroData[startIndex] = 1;      //延遲指令
                            startIndex++;

                            // A delay above 32768 ms gives a doubled count above 0xFFFF, which
                            // does not fit the two bytes.
                            macroData[startIndex] = (byte)((action.TimeSpan.TotalMilliseconds * 2 - 1) % 0x100);  // Low Byte
                            startIndex++;
                            macroData[startIndex] = (byte)((action.TimeSpan.TotalMilliseconds * 2 - 1) / 0x100);  // High Byte
                            startIndex++;
                        }

                    }
                    else if (action.TimeSpan.TotalMilliseconds == 0)
                    {
                        // A zero TimeSpan still emits a delay record, with count 4, which is
                        // larger than the count 0 used for 1 ms. A negative TimeSpan matches
                        // neither branch, so it gets no delay record.
                        macroData[startIndex] = 1;      //延遲指令
                        startIndex++;

                        macroData[startIndex] = 4;  // Low Byte
                        startIndex++;
                        macroData[startIndex] = 0;  // High Byte
                        startIndex++;
                    }

                    // The delay record is already in the buffer when the action itself is checked
                    // for room. If the action does not fit, the returned length therefore includes
                    // that trailing delay record.
                    switch (action.MacroActionType)
                    {
                        case MacroActionTypeEnum.MouseStartPosition:
                            // The start position uses the same five-byte layout as a move (marker
                            // 0x80, then two 16-bit values, low byte first), but with fixed bytes
                            // instead of the action's coordinates. Running out of room throws
                            // MacroFullException, which the catch below turns into a normal,
                            // truncated return.
                            if ((startIndex + 5) < maximumMacorDataLength)  //尚有5個Byte可存。
                            {
                                macroData[startIndex] = 0x80;
                                startIndex++;
                                macroData[startIndex] = 0xD0;
                                startIndex++;
                                macroData[startIndex] = 0x8A;
                                startIndex++;
                                macroData[startIndex] = 0xD0;
                                startIndex++;
                                macroData[startIndex] = 0x8A;
                                startIndex++;
                            }
                            else
                            {
                                throw new MacroFullException();
                            }
                            break;
                        case MacroActionTypeEnum.MouseMove:
                        case MacroActionTypeEnum.MouseMoveFromStartPosition:
                            // Both move types share one encoding, so the stored data does not tell
                            // them apart. X = 300 is written as 0x2C, 0x01, and the Y pair follows
                            // in the same order.
                            if ((startIndex + 5) < maximumMacorDataLength)  //尚有5個Byte可存。
                            {
                                macroData[startIndex] = 0x80;
                                startIndex++;
                                macroData[startIndex] = (byte)(action.X & 0xFF);
                                startIndex++;
                                macroData[startIndex] = (byte)(action.X >> 8 & 0xFF);
                                startIndex++;
                                macroData[startIndex] = (byte)(action.Y & 0xFF);
                                startIndex++;
                                macroData[startIndex] = (byte)(action.Y >> 8 & 0xFF);
                                startIndex++;
                            }
                            else
                            {
                                throw new MacroFullException();
                            }
                            break;
                        case MacroActionTypeEnum.MouseButtonDown:
                            // Presses of the left, right and middle buttons become 0x7A, 0x7B and
                            // 0x7C. Any other button value writes nothing and throws nothing,
                            // leaving only the delay record.
                            if ((startIndex + 1) < maximumMacorDataLength)
                            {
                                switch (action.Win32MouseKeys)
                                {
                                    case Win32MouseKeys.LeftButton:
                                        macroData[startIndex] = 0x7A;
                                        startIndex++;
                                        break;
                                    case Win32MouseKeys.RightButton:
                                        macroData[startIndex] = 0x7B;
                                        startIndex++;
                                        break;
                                    case Win32MouseKeys.MiddleButton:
                                        macroData[startIndex] = 0x7C;
                                        startIndex++;
                                        break;
                                }
                            }
                            else
                            {
                                throw new MacroFullException();
                            }
                            break;
                        case MacroActionTypeEnum.MouseButtonUp:
                            if ((startIndex + 1) < maximumMacorDataLength)
                            {
                                // A release is the press code with bit 0x80 set, so left 0x7A
                                // becomes 0xFA. Unlisted buttons again write nothing.
                                switch (action.Win32MouseKeys)
                                {
                                    case Win32MouseKeys.LeftButton:
                                        macroData[startIndex] = 0xFA;
                                        startIndex++;
                                        break;
                                    case Win32MouseKeys.RightButton:
                                        macroData[startIndex] = 0xFB;
                                        startIndex++;
                                        break;
                                    case Win32MouseKeys.MiddleButton:
                                        macroData[startIndex] = 0xFC;
                                        startIndex++;
                                        break;
                                }
                            }
                            else
                            {
                                throw new MacroFullException();
                            }
                            break;
                        case MacroActionTypeEnum.MouseWheel:
                            if ((startIndex + 1) < maximumMacorDataLength)  //尚有1個Byte可存。
                            {
                                // Any Delta above zero becomes a single 0xF8 byte, while zero or a
                                // negative Delta becomes 0x78. The magnitude of Delta is not
                                // stored.
                                if (action.Delta > 0)   //delta == Scroll Up
                                {
                                    macroData[startIndex] = 0xF8;
                                    startIndex++;
                                }
                                else
                                {
                                    macroData[startIndex] = 0x78;
                                    startIndex++;
                                }
                            }
                            else
                            {
                                throw new MacroFullException();
                            }
                            break;
                        case MacroActionTypeEnum.KeyboardDown:
                            #region Keyboard Down

                            // The table lookups use only the low byte of ScanCode, while
                            // newScanCode keeps the full value. For example, ScanCode 0x1E gives
                            // 0x1E in both.
                            byte virtualKeyCode = action.VisualKeyCode;
                            byte scanCode = (byte)action.ScanCode;
                            uint newScanCode = action.ScanCode;

                            // Right Ctrl and right Alt share their low scan byte with the left
                            // keys. The virtual-key code (0xA3 or 0xA5) tells them apart, and
                            // their scan code is promoted to the two-byte form 0xE01D or 0xE038,
                            // which steers them away from the single-byte table below.
                            switch (scanCode)
                            {
                                case 0x1D:  //CONTROL
                                    if (virtualKeyCode == 0xA3)  //VK_RCONTROL
                                    {
                                        newScanCode = 0xE01D;
                                    }
                                    break;
                                case 0x38:  //ALT
                                    if (virtualKeyCode == 0xA5)  //VK_RMENU
                                    {
                                        newScanCode = 0xE038;
                                    }
                                    break;
                            }

                            // When Flags equals 1, the listed navigation, Num Lock, Print Screen
                            // and keypad Enter scan codes are written as one byte each. That byte
                            // equals the usage given for the same key in
                            // VirtualKeyCodeToHidUsageMapping1; for example, INSERT gives 0x49.
                            if (action.Flags == 1)   //特殊鍵(Extended Key)
                            {
                                byte convertedVirtualKeyCode = 0;
                                switch (scanCode)
                                {
                                    case 0x52:  //INSERT
                                        convertedVirtualKeyCode = 0x49;
                                        break;
                                    case 0x47:  //HOME
                                        convertedVirtualKeyCode = 0x4A;
                                        break;
                                    case 0x49:  //PAGE UP
                                        convertedVirtualKeyCode = 0x4B;
                                        break;
                                    case 0x53:  //DELETE
                                        convertedVirtualKeyCode = 0x4C;
                                        break;
                                    case 0x4F:  //END
                                        convertedVirtualKeyCode = 0x4D;
                                        break;
                                    case 0x51:  //PAGE DOWN
                                        convertedVirtualKeyCode = 0x4E;
                                        break;
                                    case 0x48:  //UP ARROW
                                        convertedVirtualKeyCode = 0x52;
                                        break;
                                    case 0x4B:  //LEFT ARROW
                                        convertedVirtualKeyCode = 0x50;
                                        break;
                                    case 0x50:  //DOWN ARROW
                                        convertedVirtualKeyCode = 0x51;
                                        break;
                                    case 0x4D:  //RIGHT ARROW
                                        convertedVirtualKeyCode = 0x4F;
                                        break;
                                    case 0x45:  //NUM LOCK
                                        convertedVirtualKeyCode = 0x53;
                                        break;
                                    case 0x37:  //PRINT SCREEN
                                        convertedVirtualKeyCode = 0x46;
                                        break;
                                    case 0x1C:  //NUM ENTER
                                        convertedVirtualKeyCode = 0x58;
                                        break;
                                }

                                // An extended scan code that is not in this list leaves the value
                                // 0, so the key falls through to the normal lookups below.
                                if (convertedVirtualKeyCode != 0)
                                {
                                    // This break leaves the outer switch, not the loop. When there
                                    // is no room, the key byte is skipped and encoding goes on
                                    // with the next action instead of throwing.
                                    if ((startIndex + 1) >= maximumMacorDataLength)
                                        break;

                                    macroData[startIndex] = convertedVirtualKeyCode;
                                    startIndex++;
                                    // Once the one-byte code is written, the case ends here so
                                    // that the generic lookups are not applied as well.
                                    break;
                                }
                            }

                            // The single-byte table is used only when the scan code was not
                            // promoted and has no high bits, because a byte is compared with the
                            // full uint value. A promoted right Ctrl or Alt (0xE01D or 0xE038)
                            // falls through to ScanCodeToVirtualKeyCode2, which is keyed by the
                            // full value.
                            if ((ScanCodeToVirtualKeyCode.ContainsKey(scanCode)) && (scanCode == newScanCode))
                            {
                                if ((startIndex + 1) < maximumMacorDataLength)
                                {
                                    macroData[startIndex] = ScanCodeToVirtualKeyCode[scanCode];
                                    startIndex++;
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }
                            else if (ScanCodeToVirtualKeyCode2.ContainsKey(newScanCode))
                            {
                                if ((startIndex + 1) < maximumMacorDataLength)
                                {
                                    macroData[startIndex] = ScanCodeToVirtualKeyCode2[newScanCode];
                                    startIndex++;
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }
                            else if (VirtualKeyCodeToHidUsageMapping2.ContainsKey(virtualKeyCode))
                            {
                                // Keys found in neither scan-code table but listed in
                                // VirtualKeyCodeToHidUsageMapping2 get a three-byte record: opcode
                                // 3, then the 16-bit usage, low byte first. VK 0xB5 maps to 0x183
                                // and is written as 0x03, 0x83, 0x01.
                                if ((startIndex + 3) < maximumMacorDataLength)
                                {
                                    ushort hidUsage = VirtualKeyCodeToHidUsageMapping2[virtualKeyCode];
                                    macroData[startIndex] = 3;
                                    startIndex++;
                                    macroData[startIndex] = (byte)(hidUsage & 0xFF);
                                    startIndex++;
                                    macroData[startIndex] = (byte)(hidUsage >> 8 & 0xFF);
                                    startIndex++;
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }

                            #endregion
                            // A key that matches none of the lookups above produces no key byte,
                            // so only its delay record remains in the output.
                            break;
                        case MacroActionTypeEnum.KeyboardUp:
                            #region Keyboard Up


                            // Key-up follows the key-down path step for step, with the same right
                            // Ctrl/Alt promotion and the same extended-key list. Only the bytes
                            // written differ.
                            byte u_virtualKeyCode = action.VisualKeyCode;
                            byte u_scanCode = (byte)action.ScanCode;
                            uint u_newScanCode = action.ScanCode;

                            switch (u_scanCode)
                            {
                                case 0x1D:  //CONTROL
                                    if (u_virtualKeyCode == 0xA3)  //VK_RCONTROL
                                    {
                                        u_newScanCode = 0xE01D;
                                    }
                                    break;
                                case 0x38:  //ALT
                                    if (u_virtualKeyCode == 0xA5)  //VK_RMENU
                                    {
                                        u_newScanCode = 0xE038;
                                    }
                                    break;
                            }

                            if (action.Flags == 1)   //特殊鍵(Extended Key)
                            {
                                byte convertedVirtualKeyCode = 0;

                                switch (u_scanCode)
                                {
                                    case 0x52:  //INSERT
                                        convertedVirtualKeyCode = 0x49;
                                        break;
                                    case 0x47:  //HOME
                                        convertedVirtualKeyCode = 0x4A;
                                        break;
                                    case 0x49:  //PAGE UP
                                        convertedVirtualKeyCode = 0x4B;
                                        break;
                                    case 0x53:  //DELETE
                                        convertedVirtualKeyCode = 0x4C;
                                        break;
                                    case 0x4F:  //END
                                        convertedVirtualKeyCode = 0x4D;
                                        break;
                                    case 0x51:  //PAGE DOWN
                                        convertedVirtualKeyCode = 0x4E;
                                        break;
                                    case 0x48:  //UP ARROW
                                        convertedVirtualKeyCode = 0x52;
                                        break;
                                    case 0x4B:  //LEFT ARROW
                                        convertedVirtualKeyCode = 0x50;
                                        break;
                                    case 0x50:  //DOWN ARROW
                                        convertedVirtualKeyCode = 0x51;
                                        break;
                                    case 0x4D:  //RIGHT ARROW
                                        convertedVirtualKeyCode = 0x4F;
                                        break;
                                    case 0x45:  //NUM LOCK
                                        convertedVirtualKeyCode = 0x53;
                                        break;
                                    case 0x37:  //PRINT SCREEN
                                        convertedVirtualKeyCode = 0x46;
                                        break;
                                    case 0x1C:  //NUM ENTER
                                        convertedVirtualKeyCode = 0x58;
                                        break;
                                }

                                if (convertedVirtualKeyCode != 0)
                                {
                                    // As on key-down, when there is no room this byte is skipped
                                    // and encoding continues with the next action.
                                    if ((startIndex + 1) >= maximumMacorDataLength)
                                        break;

                                    // A release sets bit 0x80 on the same code, so INSERT up
                                    // becomes 0xC9.
                                    macroData[startIndex] = (byte)(convertedVirtualKeyCode | 0x80);
                                    startIndex++;
                                    break;
                                }

                            }

                            // As in the key-down path, these one-byte writes are preceded by a
                            // room check.
                            if ((ScanCodeToVirtualKeyCode.ContainsKey(u_scanCode)) && (u_scanCode == u_newScanCode))
                            {
                                if ((startIndex + 1) < maximumMacorDataLength)
                                {
                                    // The release byte is the press byte with bit 0x80 set; a
                                    // press code of 0x1E, for instance, would be released as 0x9E.
                                    macroData[startIndex] = (byte)(ScanCodeToVirtualKeyCode[u_scanCode] | 0x80);
                                    startIndex++;
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }
                            else if (ScanCodeToVirtualKeyCode2.ContainsKey(u_newScanCode))
                            {
                                if ((startIndex + 1) < maximumMacorDataLength)
                                {
                                    macroData[startIndex] = (byte)(ScanCodeToVirtualKeyCode2[u_newScanCode] | 0x80);
                                    startIndex++;
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }
                            else if (VirtualKeyCodeToHidUsageMapping2.ContainsKey(u_virtualKeyCode))
                            {
                                if ((startIndex + 3) < maximumMacorDataLength)
                                {
                                    // The release of a usage record does not repeat the pressed
                                    // usage. It is written as 0x03, 0x00, 0x00 whatever key was
                                    // pressed.
                                    macroData[startIndex] = 3;
                                    startIndex++;
                                    macroData[startIndex] = 0;
                                    startIndex++;
                                    macroData[startIndex] = 0;
                                    startIndex++;
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }

                            #endregion
                            break;
                    }
                }   //end for
            }
            catch (MacroFullException)
            {

            }
            catch (Exception)
            { 
                // Any other exception propagates unchanged; only MacroFullException is treated as
                // the end of the data.
                throw;
            }
            // Returns the number of bytes written, which SaveMacro stores as LengthOfMacroData.
            // This method does not clear the bytes in macroData beyond that count.
            return startIndex;
        }

        /// <summary>
        /// 取得目前控制板裡面儲存的巨集清單
        /// </summary>
        /// <returns>巨集清單 (巨集名稱,使用次數)</returns>
        protected override Dictionary<string, byte> GetMacroBindingList()
        {
            // Maps each macro name to the number of key bindings counted for it. When IsMacro is
            // false no key is queried, so the dictionary comes back empty.
            Dictionary<string, byte> macroBindingList = new Dictionary<string, byte>(); //保存遊戲狀態下的巨集
            foreach (LedKeyPosition keyPosition in Enum.GetValues(typeof(LedKeyPosition)))
            {

                // The conditions are tested key by key. With IsMacro false, the loop still walks
                // every enum value but sends nothing, and MAX_COUNT and LEDNA are never queried.
                if (IsMacro && keyPosition != LedKeyPosition.MAX_COUNT && keyPosition != LedKeyPosition.LEDNA)
                {
                    //指令模式
                    KeyFunctionRamFeatureReport keyFunctionRamFeatureReport = new KeyFunctionRamFeatureReport(GeneralUsbSubCommand.Set, GeneralUsbSubCommand.Get, keyPosition, default(KeyDefine));
                    // Each key is read with a report whose second sub-command is Get. Only a
                    // successful reply whose key function is MacroFunction counts, and Parameter1
                    // of that key definition is taken as the macro index; failed reads are skipped
                    // silently.
                    if ((ExecuteReport(ref keyFunctionRamFeatureReport, 5)) && keyFunctionRamFeatureReport.KeyDefine.Function == KeyFunction.MacroFunction)
                    {
                        // GetMacroName turns the key's macro index into the name used as the
                        // dictionary key, so all bindings to one name are counted together.
                        string macroName = GetMacroName(keyFunctionRamFeatureReport.KeyDefine.Parameter1);

                        // Counting is by name: three keys bound to the same macro give an entry of
                        // 3.
                        if (macroBindingList.ContainsKey(macroName))
                        {
                            macroBindingList[macroName]++;
                        }
                        else
                        {
                            macroBindingList.Add(macroName, 1);
                        }

                    }


                    if (IsMacro)
                    {
                        // A second report is sent for the same key, this time with Set as the
                        // second sub-command, and its macro binding is counted too. One key can
                        // therefore add 2 to a count when both replies name a macro.
                        keyFunctionRamFeatureReport = new KeyFunctionRamFeatureReport(GeneralUsbSubCommand.Set, GeneralUsbSubCommand.Set, keyPosition, default(KeyDefine));
                        if ((ExecuteReport(ref keyFunctionRamFeatureReport, 5)) && keyFunctionRamFeatureReport.KeyDefine.Function == KeyFunction.MacroFunction)
                        {
                            string macroName = GetMacroName(keyFunctionRamFeatureReport.KeyDefine.Parameter1);

                            if (macroBindingList.ContainsKey(macroName))
                            {
                                macroBindingList[macroName]++;
                            }
                            else
                            {
                                macroBindingList.Add(macroName, 1);
                            }

                        }
                    }

                }

            }

            // Only bound macros appear here; a macro stored on the device but bound to no key gets
            // no entry.
            return macroBindingList;

        }

        // 刪除指定的巨集檔
        protected override bool DoDeleteMacro(byte macroIndex)
        {
            // Deletion is refused while IsMacro is false, and index 0 is refused as well. Both
            // cases return false without any device traffic.
            if (!IsMacro)
                return false;

            if (macroIndex > 0)
            {
                MacroUsbFeatureReport macroUsbFeatureReport = new MacroUsbFeatureReport(MacroFunction.Set, macroIndex, ResponseCommand.MacroResponse);
                macroUsbFeatureReport.MacroStatusOfUse = 0xFF;      //表示要清除巨集name
                // The status and both length fields are set so that the slot is sent with no data
                // and no name.
                macroUsbFeatureReport.LengthOfMacroData = 0;        //LengthOfMacroData
                macroUsbFeatureReport.LengthOfMacroName = 0;        //LengthOfMacroName
                macroUsbFeatureReport.CalculateCheckSum();
                // The result reflects only the exchange. This method does not update the
                // name/index dictionaries filled by LoadMapping.
                return ExecuteReport(ref macroUsbFeatureReport, 150);
            }
            return false;
        }

        /// <summary>
        /// Maps 1-based key positions 1 to 115 to one-byte key codes, and
        /// HidUsageToKeyPositionMapping below holds the same pairs reversed, so the two tables are
        /// edited together. Position 0 and positions above 115 have no entry, and indexing with
        /// them throws KeyNotFoundException.
        /// </summary>
        protected static Dictionary<byte, byte> KeyPositionToHidUsageMapping { get; } = new Dictionary<byte, byte>()
        {
            {1,0x29},   //ESC
            {2,0x3A},   //F1
            {3,0x3B},   //F2
            {4,0x3C},   //F3
            {5,0x3D},   //F4
            {6,0x3E},   //F5
            {7,0x3F},   //F6
            {8,0x40},   //F7
            {9,0x41},   //F8
            {10,0x42},  //F9
            {11,0x43},  //F10
            {12,0x44},  //F11
            {13,0x45},  //F12
            {14,0x46},  //PRINT SCREEN
            {15,0x47},  //SCROLL LOCK
            {16,0x48},  //PAUSE

            {17,0xB7},  //MUTE  KEY_F1(按功能鍵才有用)
            {18,0xB6},  //VOL - KEY_F2(按功能鍵才有用)
            {19,0xCD},  //PALY / PAUSE  KEY_F3(按功能鍵才有用)
            {20,0xB5},  //VOL + KEY_F4(按功能鍵才有用)
            {21,0xA5},  //LOGO
            {22,0x35},  //~ `
            {23,0x1E},  //!
            {24,0x1F},  //@
            {25,0x20},  //#
            {26,0x21},  //$
            {27,0x22},  //%
            {28,0x23},  //^
            {29,0x24},  //&
            {30,0x25},  //*
            {31,0x26},  //(
            {32,0x27},  //)
            {33,0x2D},  //_ -
            {34,0x2E},  //+ =
            {35,0x2A},  //BACKSPACE
            {36,0x49},  //INSERT
            {37,0x4A},  //HOME
            {38,0x4B},  //PAGE UP
            {39,0x53},  //NUM LOCK
            {40,0x54},  //LEDS_KEYPAD_SLASH
            {41,0x55},  //LEDS_KEYPAD_ASTERISK
            {42,0x56},  // LEDS_KEYPAD_MINUS
            {43,0xA6},  //WINDOWS
            {44,0x2B},  //TAB
            {45,0x14},  //Q
            {46,0x1A},  //W
            {47,0x08},  //E
            {48,0x15},  //R
            {49,0x17},  //T
            {50,0x1C},  //Y
            {51,0x18},  //U
            {52,0x0C},  //I
            {53,0x12},  //O
            {54,0x13},  //P
            {55,0x2F},  //{ [
            {56,0x30},  //} ]
            {57,0x31},  //| \
            {58,0x4C},  //DELETE
            {59,0x4D},  //END
            {60,0x4E},  //PAGE DOWN
            {61,0x5F},  //LEDS_KEYPAD_7_HOME
            {62,0x60},  //LEDS_KEYPAD_8_UP
            {63,0x61},  //LEDS_KEYPAD_9_PAGE_UP
            {64,0x57},  //NUM PLUS
            {65,0xA7},  //APPS
            {66,0x39},  //CAPS LOCK
            {67,0x04},  //A
            {68,0x16},  //S
            {69,0x07},  //D
            {70,0x09},  //F
            {71,0x0A},  //G
            {72,0x0B},  //H
            {73,0x0D},  //J
            {74,0x0E},  //K
            {75,0x0F},  //L
            {76,0x33},  //:  ;
            {77,0x34},  //"  '
            {78,0x28},  //RETURN
            {79,0x5C},  //LEDS_KEYPAD_4_LEFT
            {80,0x5D},  //LEDS_KEYPAD_5
            {81,0x5E},  // LEDS_KEYPAD_6_RIGHT
            {82,0xA8},  //REC
            {83,0x71},  //LEFT SHIFT
            {84,0x1D},  //Z
            {85,0x1B},  //X
            {86,0x06},  //C
            {87,0x19},  //V
            {88,0x05},  //B
            {89,0x11},  //N
            {90,0x10},  //M
            {91,0x36},  //<  ,
            {92,0x37},  //>  .
            {93,0x38},  //?  /
            {94,0x75},  //RIGHT SHIFT
            {95,0xAA},  //STOP
            {96,0x52},  //UP ARROW
            {97,0xAB},  //NEXT
            {98,0x59},  //LEDS_KEYPAD_1_END
            {99,0x5A},  //LEDS_KEYPAD_2_DOWN
            {100,0x5B}, //LEDS_KEYPAD_3_PAGE_DOWN
            {101,0x58}, //NUM ENT
            {102,0xA9}, //PREV
            {103,0x70}, //LEFT CTRL
            {104,0x73}, //LEFT WINDOWS
            {105,0x72}, //LEFT ALT
            {106,0x2C}, //SPACE BAR
            {107,0x76}, //RIGHT ALT
            {108,0x77}, //RIGHT WINDOWS
            {109,0x65}, //MENU
            {110,0x74}, //RIGHT CTRL
            {111,0x50}, //LEFT ARROW
            {112,0x51}, //DOWN ARROW
            {113,0x4F}, //RIGHT ARROW
            {114,0x62}, //LEDS_KEYPAD_0_INSERT
            {115,0x63}, //LEDS_KEYPAD_PERIOD_DELETE

        };
        /// <summary>
        /// Reverse of KeyPositionToHidUsageMapping, keyed by the code byte. A code that no position
        /// produces, such as 0x32, has no entry.
        /// </summary>
        protected static Dictionary<byte, byte> HidUsageToKeyPositionMapping { get; } = new Dictionary<byte, byte>()
        {
            {0x29,	1},  //ESC
            {0x3a,	2},  //F1
            {0x3b,	3},  //F2
            {0x3c,	4},  //F3
            {0x3d,	5},  //F4
            {0x3e,	6},  //F5
            {0x3f,	7},  //F6
            {0x40,	8},  //F7
            {0x41,	9},  //F8
            {0x42,	10}, //F9
            {0x43,	11}, //F10
            {0x44,	12}, //F11
            {0x45,	13}, //F12
            {0x46,	14}, //PRINT SCREEN
            {0x47,	15}, //SCROLL LOCK
            {0x48,	16}, //PAUSE
            {0xb7,	17}, //MUTE  KEY_F1
            {0xb6,	18}, //VOL - KEY_F2
            {0xcd,	19}, //PALY / PAUSE  KEY_F3
            {0xb5,	20}, //VOL + KEY_F4
            {0xa5,	21}, //LOGO
            {0x35,	22}, //~ `
            {0x1e,	23}, //!
            {0x1f,	24}, //@
            {0x20,	25}, //#
            {0x21,	26}, //$
            {0x22,	27}, //%
            {0x23,	28}, //^
            {0x24,	29}, //&
            {0x25,	30}, //*
            {0x26,	31}, //(
            {0x27,	32}, //)
            {0x2d,	33}, //_ -
            {0x2e,	34}, //+ =
            {0x2a,	35}, //BACKSPACE
            {0x49,	36}, //INSERT
            {0x4a,	37}, //HOME
            {0x4b,	38}, //PAGE UP
            {0x53,	39}, //NUM LOCK
            {0x54,	40}, //LEDS_KEYPAD_SLASH
            {0x55,	41}, //LEDS_KEYPAD_ASTERISK
            {0x56,	42}, // LEDS_KEYPAD_MINUS
            {0xa6,	43}, //WINDOWS
            {0x2b,	44}, //TAB
            {0x14,	45}, //Q
            {0x1a,	46}, //W
            {0x08,	47}, //E
            {0x15,	48}, //R
            {0x17,	49}, //T
            {0x1c,	50}, //Y
            {0x18,	51}, //U
            {0x0c,	52}, //I
            {0x12,	53}, //O
            {0x13,	54}, //P
            {0x2f,	55}, //{ [
            {0x30,	56}, //} ]
            {0x31,	57}, //| \
            {0x4c,	58}, //DELETE
            {0x4d,	59}, //END
            {0x4e,	60}, //PAGE DOWN
            {0x5f,	61}, //LEDS_KEYPAD_7_HOME
            {0x60,	62}, //LEDS_KEYPAD_8_UP
            {0x61,	63}, //LEDS_KEYPAD_9_PAGE_UP
            {0x57,	64}, //NUM PLUS
            {0xa7,	65}, //APPS
            {0x39,	66}, //CAPS LOCK
            {0x04,	67}, //A
            {0x16,	68}, //S
            {0x07,	69}, //D
            {0x09,	70}, //F
            {0x0a,	71}, //G
            {0x0b,	72}, //H
            {0x0d,	73}, //J
            {0x0e,	74}, //K
            {0x0f,	75}, //L
            {0x33,	76}, //:  ;
            {0x34,	77}, //"  '
            {0x28,	78}, //RETURN
            {0x5c,	79}, //LEDS_KEYPAD_4_LEFT
            {0x5d,	80}, //LEDS_KEYPAD_5
            {0x5e,	81}, //LEDS_KEYPAD_6_RIGHT
            {0xa8,	82}, //REC
            {0x71,	83}, //LEFT SHIFT
            {0x1d,	84}, //Z
            {0x1b,	85}, //X
            {0x06,	86}, //C
            {0x19,	87}, //V
            {0x05,	88}, //B
            {0x11,	89}, //N
            {0x10,	90}, //M
            {0x36,	91}, //<  ,
            {0x37,	92}, //>  .
            {0x38,	93}, //?  /
            {0x75,	94}, //RIGHT SHIFT
            {0xaa,	95}, //STOP
            {0x52,	96}, //UP ARROW
            {0xab,	97}, //NEXT
            {0x59,	98}, //LEDS_KEYPAD_1_END
            {0x5a,	99}, //LEDS_KEYPAD_2_DOWN
            {0x5b,	100},   //LEDS_KEYPAD_3_PAGE_DOWN
            {0x58,	101},   //NUM ENT
            {0xa9,	102}, //PREV
            {0x70,	103},   //LEFT CTRL
            {0x73,	104},   //LEFT WINDOWS
            {0x72,	105},   //LEFT ALT
            {0x2c,	106}, //SPACE BAR
            {0x76,	107},   //RIGHT ALT
            {0x77,	108}, //RIGHT WINDOWS
            {0x65,	109},   //MENU
            {0x74,	110}, //RIGHT CTRL
            {0x50,	111},    //LEFT ARROW
            {0x51,	112}, //DOWN ARROW
            {0x4f,	113}, //RIGHT ARROW
            {0x62,	114},   //LEDS_KEYPAD_0_INSERT
            {0x63,	115},   //LEDS_KEYPAD_PERIOD_DELETE
        };

        /// <summary>
        /// Virtual-key code to one-byte usage for ordinary keys, modifiers and the left mouse
        /// button. The media, volume, launch and browser keys live in
        /// VirtualKeyCodeToHidUsageMapping2 instead, because some of their usages exceed 0xFF.
        /// </summary>
        protected static Dictionary<byte, byte> VirtualKeyCodeToHidUsageMapping1 { get; } = new Dictionary<byte, byte>()
        {
            {0x41,	0x04}, //A
            {0x42,	0x05},  //B
            {0x43,	0x06},  //C
            {0x44,	0x07},  //D
            {0x45,	0x08},  //E
            {0x46,	0x09},  //F
            {0x47,	0x0A},  //G
            {0x48,	0x0B},  //H
            {0x49,	0x0C},  //I
            {0x4A,	0x0D},  //J
            {0x4B,	0x0E},  //K
            {0x4C,	0x0F},  //L
            {0x4D,	0x10},  //M
            {0x4E,	0x11},  //N
            {0x4F,	0x12},  //O
            {0x50,	0x13},  //P
            {0x51,	0x14},  //Q
            {0x52,	0x15},  //R
            {0x53,	0x16},  //S
            {0x54,	0x17},  //T
            {0x55,	0x18},  //U
            {0x56,	0x19},  //V
            {0x57,	0x1A},  //W
            {0x58,	0x1B},  //X
            {0x59,	0x1C},  //Y
            {0x5A,	0x1D},  //Z
            {0x31,	0x1E},  //1
            {0x32,	0x1F},  //2
            {0x33,	0x20},  //3
            {0x34,	0x21},  //4
            {0x35,	0x22},  //5
            {0x36,	0x23},  //6
            {0x37,	0x24},  //7
            {0x38,	0x25},  //8
            {0x39,	0x26},  //9
            {0x30,	0x27},  //0
            {0x0D,	0x28},  //VK_RETURN
            {0x1B,	0x29},  //VK_ESCAPE
            {0x08,	0x2A},  //VK_BACK
            {0x09,	0x2B},  //VK_TAB
            {0x20,	0x2C},  //VK_SPACE
            {0xBD,	0x2D},  //VK_OEM_MINUS
            {0xBB,	0x2E},  //VK_OEM_PLUS
            {0xDB,	0x2F},  //VK_OEM_4  LEFT BRACE {
            {0xDD,	0x30},  //VK_OEM_6  RIGHT BRACE }
            {0xDC,	0x31},  //VK_OEM_5  BACK SLASH \
            {0xBA,	0x33},  //VK_OEM_1  SEMC :
            {0xDE,	0x34},  //VK_OEM_7    "
            {0xC0,	0x35},  //VK_OEM_3
            {0xBC,	0x36},  //VK_OEM_COMMA
            {0xBE,	0x37},  //VK_OEM_PERIOD
            {0xBF,	0x38},  //VK_OEM_2
            {0x14,	0x39},  //VK_CAPITAL
            {0x70,	0x3A},  //VK_F1
            {0x71,	0x3B},  //VK_F2
            {0x72,	0x3C},  //VK_F3
            {0x73,	0x3D},  //VK_F4
            {0x74,	0x3E},  //VK_F5
            {0x75,	0x3F},  //VK_F6
            {0x76,	0x40},  //VK_F7
            {0x77,	0x41},  //VK_F8
            {0x78,	0x42},  //VK_F9
            {0x79,	0x43},  //VK_F10
            {0x7A,	0x44},  //VK_F11
            {0x7B,	0x45},  //VK_F12
            {0x2C,	0x46},  //VK_SNAPSHOT
            {0x91,	0x47},  //VK_SCROLL
            {0x13,	0x48},  //VK_PAUSE
            {0x2D,	0x49},  //VK_INSERT
            {0x24,	0x4A},  //VK_HOME
            {0x21,	0x4B},  //VK_PRIOR
            {0x2E,	0x4C},  //VK_DELETE
            {0x23,	0x4D},  //VK_END
            {0x22,	0x4E},  //VK_NEXT
            {0x27,	0x4F},  //VK_RIGHT
            {0x25,	0x50},  //VK_LEFT
            {0x28,	0x51},  //VK_DOWN
            {0x26,	0x52},  //VK_UP
            {0x90,	0x53},  //VK_NUMLOCK
            {0x6F,	0x54},  //VK_DIVIDE
            {0x6A,	0x55},  //VK_MULTIPLY
            {0x6D,	0x56},  //VK_SUBTRACT
            {0x6B,	0x57},  //VK_ADD
            {0xE1,	0x58},  //Keypad ENTER
            {0x61,	0x59},  //VK_NUMPAD1
            {0x62,	0x5A},  //VK_NUMPAD2
            {0x63,	0x5B},  //VK_NUMPAD3
            {0x64,	0x5C},  //VK_NUMPAD4
            {0x65,	0x5D},  //VK_NUMPAD5
            {0x66,	0x5E},  //VK_NUMPAD6
            {0x67,	0x5F},  //VK_NUMPAD7
            {0x68,	0x60},  //VK_NUMPAD8
            {0x69,	0x61},  //VK_NUMPAD9
            {0x60,	0x62},  //VK_NUMPAD0
            {0x6E,	0x63},  //VK_DECIMAL
            {0x5D,	0x65},  //VK_APPS
            {0xA2,	0x70},   //VK_LCONTROL
            {0xA0,	0x71},   //VK_LSHIFT
            {0xA4,	0x72},   //VK_LMENU
            {0x5B,	0x73},   //VK_LWIN
            {0xA3,	0x74},   //VK_RCONTROL
            {0xA1,	0x75},   //VK_RSHIFT
            {0xA5,	0x76},   //VK_RMENU
            {0x5C,	0x77},   //VK_RWIN
            {0x01,	0x81},   //VK_LBUTTON
        };
        /// <summary>
        /// GetMacorData uses this table for the three-byte opcode 3 record. A key is looked up here
        /// only after both scan-code tables miss.
        /// </summary>
        protected static Dictionary<byte, ushort> VirtualKeyCodeToHidUsageMapping2 { get; } = new Dictionary<byte, ushort>()
        {
            {0xb0,0xB5},    //VK_MEDIA_NEXT_TRACK
            {0xb1,0xB6},    //VK_MEDIA_PREV_TRACK
            {0xb2,0xB7},    //VK_MEDIA_STOP
            {0xb3,0xCD},    //VK_MEDIA_PLAY_PAUSE
            {0xad,0xE2},    //VK_VOLUME_MUTE
            {0xaf,0xE9},    //VK_VOLUME_UP
            {0xae,0xEA},    //VK_VOLUME_DOWN
            {0xb5,0x183},   //VK_LAUNCH_MEDIA_SELECT
            {0xb4,0x18A},   //VK_LAUNCH_MAIL
            {0xb7,0x192},   //VK_LAUNCH_APP2
            {0xb6,0x194},   //VK_LAUNCH_APP1
            {0xac,0x223},   //VK_BROWSER_HOME
            {0xa6,0x224},   //VK_BROWSER_BACK
            {0xa7,0x225},   //VK_BROWSER_FORWARD
            {0xa8,0x227},   //VK_BROWSER_REFRESH
            {0xab,0x22A},   //VK_BROWSER_FAVORITES
        };

        /// <summary>
        /// Reverse of VirtualKeyCodeToHidUsageMapping1, keyed by the usage byte; for example, usage
        /// 0x28 returns 0x0D.
        /// </summary>
        protected static Dictionary<byte,byte> HidUsageToVirtualKeyCodeMapping1 { get; } = new Dictionary<byte, byte>()
        {
            {0x04,0x41},    //'A'
            {0x05,0x42},    //'B'
            {0x06,0x43},    //'C'
            {0x07,0x44},    //'D'
            {0x08,0x45},    //'E'
            {0x09,0x46},    //'F'
            {0x0A,0x47},    //'G'
            {0x0B,0x48},    //'H'
            {0x0C,0x49},    //'I'
            {0x0D,0x4A},    //'J'
            {0x0E,0x4B},    //'K'
            {0x0F,0x4C},    //'L'
            {0x10,0x4D},    //'M'
            {0x11,0x4E},    //'N'
            {0x12,0x4F},    //'O'
            {0x13,0x50},    //'P'
            {0x14,0x51},    //'Q'
            {0x15,0x52},    //'R'
            {0x16,0x53},    //'S'
            {0x17,0x54},    //'T'
            {0x18,0x55},    //'U'
            {0x19,0x56},    //'V'
            {0x1A,0x57},    //'W'
            {0x1B,0x58},    //'X'
            {0x1C,0x59},    //'Y'
            {0x1D,0x5A},    //'Z'
            {0x1E,0x31},    //'1' and '!'
            {0x1F,0x32},    //'2' and '@'
            {0x20,0x33},    //'3' and '#'
            {0x21,0x34},    //'4' and '$'
            {0x22,0x35},    //'5' and '%'
            {0x23,0x36},    //'6' and '^'
            {0x24,0x37},    //'7' and '&'
            {0x25,0x38},    //'8' and '*'
            {0x26,0x39},    //'9' and '('
            {0x27,0x30},    //'0' and ')'
            {0x28,0x0D},    //'Return' ('ENTER')
            {0x29,0x1B},    //'Escape' ('ESC')
            {0x2A,0x08},    //'Delete' (Backspace)
            {0x2B,0x09},    //'Tab'
            {0x2C,0x20},    //'Space'
            {0x2D,0xBD},    //'-' and '_'
            {0x2E,0xBB},    //'=' and '+'
            {0x2F,0xDB},    //'[' and '{'
            {0x30,0xDD},    //']' and '}'
            {0x31,0xDC},    //'\' and '|'
            {0x33,0xBA},    //';' and ':'
            {0x34,0xDE},    //''' and '"'
            {0x35,0xC0},    //'`' and '~'
            {0x36,0xBC},    //',' and '<'
            {0x37,0xBE},    //"." and '>'
            {0x38,0xBF},    //'/' and '?'
            {0x39,0x14},    //CapLock
            {0x3A,0x70},    //'F1'
            {0x3B,0x71},    //'F2'
            {0x3C,0x72},    //'F3'
            {0x3D,0x73},    //'F4'
            {0x3E,0x74},    //'F5'
            {0x3F,0x75},    //'F6'
            {0x40,0x76},    //'F7'
            {0x41,0x77},    //'F8'

            {0x42,0x78},    //'F9'
            {0x43,0x79},    //'F10'
            {0x44,0x7A},    //'F11'
            {0x45,0x7B},    //'F12'
            {0x46,0x2C},    //SnapShot,
            {0x47,0x91},    //ScrBk,
            {0x48,0x13},    //Pause,

            {0x49,0x2D},    // Ins
            {0x4A,0x24},    // Home
            {0x4B,0x21},    // Pg Up
            {0x4C,0x2E},    // Del
            {0x4D,0x23},    // End
            {0x4E,0x22},    // Pg Dn
            {0x4F,0x27},    // Right
            {0x50,0x25},    // Left
            {0x51,0x28},    // Down
            {0x52,0x26},    // Up
            {0x53,0x90},    // NumLock
            {0x54,0x6f},    // Keypad /
            {0x55,0x6a},    //'Keypad *'
            {0x56,0x6d},    //  Keypad -,
            {0x57,0x6b},    // Keypad +
            {0x58,0xE1},    // Keypad ENTER
            {0x59,0x61},    // Keypad 1 and End
            {0x5A,0x62},    // Keypad 2 and Down Arrow
            {0x5B,0x63},    // Keypad 3 and Pg Dn
            {0x5C,0x64},    // Keypad 4 and Left Arrow
            {0x5D,0x65},    // Keypad 5
            {0x5E,0x66},    // Keypad 6 and Right Arrow
            {0x5F,0x67},    // Keypad 7 and Home
            {0x60,0x68},    // Keypad 8 and Up Arrow
            {0x61,0x69},    // Keypad 9 and Pg Up
            {0x62,0x60},    // Keypad 0 and Ins
            {0x63,0x6E},    // Keypad .

            {0x65,0x5D},    //  Keypad App button,
            {0x70,0xA2},    //Left Ctrl
            {0x71,0xA0},    //Left Shift
            {0x72,0xA4},    //Left Alt
            {0x73,0x5B},    //Left Windows (Start) Key
            {0x74,0xA3},    //Right Ctrl
            {0x75,0xA1},    //Right Shift
            {0x76,0xA5},    //Right Alt
            {0x77,0x5C},    //Right Windows (Start) Key
            {0x81,0x01},    //VK_LBUTTON
        };
        /// <summary>
        /// Reverse of VirtualKeyCodeToHidUsageMapping2, keyed by the 16-bit usage so that values
        /// such as 0x22A can be looked up.
        /// </summary>
        protected static Dictionary<ushort, byte> HidUsageToVirtualKeyCodeMapping2 { get; } = new Dictionary<ushort, byte>()
        {
            {0xB5,0xB0},    //VK_MEDIA_NEXT_TRACK
            {0xB6,0xB1},    //VK_MEDIA_PREV_TRACK
            {0xB7,0xB2},    //VK_MEDIA_STOP
            {0xCD,0xB3},    //VK_MEDIA_PLAY_PAUSE
            {0xE2,0xAD},    //VK_VOLUME_MUTE
            {0xE9,0xAF},    //VK_VOLUME_UP
            {0xEA,0xAE},    //VK_VOLUME_DOWN
            {0x183,0xB5},   //VK_LAUNCH_MEDIA_SELECT
            {0x18A,0xB4},   //VK_LAUNCH_MAIL
            {0x192,0xB7},   //VK_LAUNCH_APP2
            {0x194,0xB6},   //VK_LAUNCH_APP1
            {0x223,0xAC},   //VK_BROWSER_HOME
            {0x224,0xA6},   //VK_BROWSER_BACK
            {0x225,0xA7},   //VK_BROWSER_FORWARD
            {0x227,0xA8},   //VK_BROWSER_REFRESH
            {0x22A,0xAB},   //VK_BROWSER_FAVORITES
        };
    }
}
