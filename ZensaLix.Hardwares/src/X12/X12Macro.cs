namespace ZensaLix.Hardwares.X12
{
    using ZensaLix.Hardwares.X12.Defines;
    using JalnovexCore.DataStruct;
    using JalnovexCore.Exceptions;
    using JalnovexCore.Enum;
    using JalnovexCore.Interface;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Macro storage for this keyboard. Macros live in 32 numbered slots (1 to 32), and each one is
    /// read, written or freed through one MacroUsbFeatureReport per slot.
    /// </summary>
    public class X12Macro : MacroFunctionBase
    {
        /// <summary>
        /// _isMacro
        /// </summary>
        private bool _isMacro;

        /// <summary>
        /// Windows virtual-key code to HID usage, covering both the one-byte key usages and the
        /// 16-bit consumer usages in a single table. The encoder below uses
        /// VirtualKeyCodeToHidUsageMapping1 and VirtualKeyCodeToHidUsageMapping2 instead.
        /// </summary>
        public Dictionary<byte, ushort> VirtualKeyCodToHidUsage = new Dictionary<byte, ushort>()
        {
            // A ~ Z
            {65, 0x04},     // Virtual Key Code = VK_A, Hid Usage = 0x04
            {66, 0x05},     // Virtual Key Code = VK_B, Hid Usage = 0x05
            {67, 0x06},     // Virtual Key Code = VK_C, Hid Usage = 0x06
            {68, 0x07},     // Virtual Key Code = VK_D, Hid Usage = 0x07
            {69, 0x08},     // Virtual Key Code = VK_E, Hid Usage = 0x08
            {70, 0x09},     // Virtual Key Code = VK_F, Hid Usage = 0x09
            {71, 0x0A},     // Virtual Key Code = VK_G, Hid Usage = 0x0A
            {72, 0x0B},     // Virtual Key Code = VK_H, Hid Usage = 0x0B
            {73, 0x0C},     // Virtual Key Code = VK_I, Hid Usage = 0x0C
            {74, 0x0D},     // Virtual Key Code = VK_J, Hid Usage = 0x0D
            {75, 0x0E},     // Virtual Key Code = VK_K, Hid Usage = 0x0E
            {76, 0x0F},     // Virtual Key Code = VK_L, Hid Usage = 0x0F
            {77, 0x10},     // Virtual Key Code = VK_M, Hid Usage = 0x10
            {78, 0x11},     // Virtual Key Code = VK_N, Hid Usage = 0x11
            {79, 0x12},     // Virtual Key Code = VK_O, Hid Usage = 0x12
            {80, 0x13},     // Virtual Key Code = VK_P, Hid Usage = 0x13
            {81, 0x14},     // Virtual Key Code = VK_Q, Hid Usage = 0x14
            {82, 0x15},     // Virtual Key Code = VK_R, Hid Usage = 0x15
            {83, 0x16},     // Virtual Key Code = VK_S, Hid Usage = 0x16
            {84, 0x17},     // Virtual Key Code = VK_T, Hid Usage = 0x17
            {85, 0x18},     // Virtual Key Code = VK_U, Hid Usage = 0x18
            {86, 0x19},     // Virtual Key Code = VK_V, Hid Usage = 0x19
            {87, 0x1A},     // Virtual Key Code = VK_W, Hid Usage = 0x1A
            {88, 0x1B},     // Virtual Key Code = VK_X, Hid Usage = 0x1B
            {89, 0x1C},     // Virtual Key Code = VK_Y, Hid Usage = 0x1C
            {90, 0x1D},     // Virtual Key Code = VK_Z, Hid Usage = 0x1D

            // 1 ~ 0
            {49, 0x1E},     // Virtual Key Code = VK_1, Hid Usage = 0x1E
            {50, 0x1F},     // Virtual Key Code = VK_2, Hid Usage = 0x1F
            {51, 0x20},     // Virtual Key Code = VK_3, Hid Usage = 0x20
            {52, 0x21},     // Virtual Key Code = VK_4, Hid Usage = 0x21
            {53, 0x22},     // Virtual Key Code = VK_5, Hid Usage = 0x22
            {54, 0x23},     // Virtual Key Code = VK_6, Hid Usage = 0x23
            {55, 0x24},     // Virtual Key Code = VK_7, Hid Usage = 0x24
            {56, 0x25},     // Virtual Key Code = VK_8, Hid Usage = 0x25
            {57, 0x26},     // Virtual Key Code = VK_9, Hid Usage = 0x26
            {48, 0x27},     // Virtual Key Code = VK_0, Hid Usage = 0x27
            {13, 0x28},     // Virtual Key Code = VK_RETURN, Hid Usage = 0x28
            {27, 0x29},     // Virtual Key Code = VK_ESCAPE, Hid Usage = 0x29
            {8, 0x2A},      // Virtual Key Code = VK_BACK, Hid Usage = 0x2A
            {9, 0x2B},      // Virtual Key Code = VK_TAB, Hid Usage = 0x2B
            {32, 0x2C},     // Virtual Key Code = VK_SPACE, Hid Usage = 0x2C
            {189, 0x2D},    // Virtual Key Code = VK_OEM_MINUS, Hid Usage = 0x2D
            {187, 0x2E},    // Virtual Key Code = VK_OEM_PLUS, Hid Usage = 0x2E
            {219, 0x2F},    // Virtual Key Code = VK_OEM_4, Hid Usage = 0x2F
            {221, 0x30},    // Virtual Key Code = VK_OEM_6, Hid Usage = 0x30
            {220, 0x31},    // Virtual Key Code = VK_OEM_5, Hid Usage = 0x31
            {186, 0x33},    // Virtual Key Code = VK_OEM_1, Hid Usage = 0x33
            {222, 0x34},    // Virtual Key Code = VK_OEM_7, Hid Usage = 0x34
            {192, 0x35},    // Virtual Key Code = VK_OEM_3, Hid Usage = 0x35
            {188, 0x36},    // Virtual Key Code = VK_OEM_COMMA, Hid Usage = 0x36
            {190, 0x37},    // Virtual Key Code = VK_OEM_PERIOD, Hid Usage = 0x37
            {191, 0x38},    // Virtual Key Code = VK_OEM_2, Hid Usage = 0x38
            {20, 0x39},     // Virtual Key Code = VK_CAPITAL, Hid Usage = 0x39
            {112, 0x3A},    // Virtual Key Code = VK_F1, Hid Usage = 0x3A
            {113, 0x3B},    // Virtual Key Code = VK_F2, Hid Usage = 0x3B
            {114, 0x3C},    // Virtual Key Code = VK_F3, Hid Usage = 0x3C
            {115, 0x3D},    // Virtual Key Code = VK_F4, Hid Usage = 0x3D
            {116, 0x3E},    // Virtual Key Code = VK_F5, Hid Usage = 0x3E
            {117, 0x3F},    // Virtual Key Code = VK_F6, Hid Usage = 0x3F
            {118, 0x40},    // Virtual Key Code = VK_F7, Hid Usage = 0x40
            {119, 0x41},    // Virtual Key Code = VK_F8, Hid Usage = 0x41
            {120, 0x42},    // Virtual Key Code = VK_F9, Hid Usage = 0x42
            {121, 0x43},    // Virtual Key Code = VK_F10, Hid Usage = 0x43
            {122, 0x44},    // Virtual Key Code = VK_F11, Hid Usage = 0x44
            {123, 0x45},    // Virtual Key Code = VK_F12, Hid Usage = 0x45
            {44, 0x46},     // Virtual Key Code = VK_SNAPSHOT, Hid Usage = 0x46
            {145, 0x47},    // Virtual Key Code = VK_SCROLL, Hid Usage = 0x47
            {19, 0x48},     // Virtual Key Code = VK_PAUSE, Hid Usage = 0x48
            {45, 0x49},     // Virtual Key Code = VK_INSERT, Hid Usage = 0x49
            {36, 0x4A},     // Virtual Key Code = VK_HOME, Hid Usage = 0x4A
            {33, 0x4B},     // Virtual Key Code = VK_PRIOR, Hid Usage = 0x4B
            {46, 0x4C},     // Virtual Key Code = VK_DELETE, Hid Usage = 0x4C
            {35, 0x4D},     // Virtual Key Code = VK_END, Hid Usage = 0x4D
            {34, 0x4E},     // Virtual Key Code = VK_NEXT, Hid Usage = 0x4E
            {39, 0x4F},     // Virtual Key Code = VK_RIGHT, Hid Usage = 0x4F
            {37, 0x50},     // Virtual Key Code = VK_LEFT, Hid Usage = 0x50
            {40, 0x51},     // Virtual Key Code = VK_DOWN, Hid Usage = 0x51
            {38, 0x52},     // Virtual Key Code = VK_UP, Hid Usage = 0x52
            {144, 0x53},    // Virtual Key Code = VK_NUMLOCK, Hid Usage = 0x53
            {111, 0x54},    // Virtual Key Code = VK_DIVIDE, Hid Usage = 0x54
            {106, 0x55},    // Virtual Key Code = VK_MULTIPLY, Hid Usage = 0x55
            {109, 0x56},    // Virtual Key Code = VK_SUBTRACT, Hid Usage = 0x56
            {107, 0x57},    // Virtual Key Code = VK_ADD, Hid Usage = 0x57
            {225, 0x58},    // Virtual Key Code = VK_RETURN, Hid Usage = 0x58

            //  Keypad 1 to 0
            {97, 0x59},      // Virtual Key Code = VK_NUMPAD1, Hid Usage = 0x59
            {98, 0x5A},      // Virtual Key Code = VK_NUMPAD2, Hid Usage = 0x5A
            {99, 0x5B},      // Virtual Key Code = VK_NUMPAD3, Hid Usage = 0x5B
            {100, 0x5C},     // Virtual Key Code = VK_NUMPAD4, Hid Usage = 0x5C
            {101, 0x5D},     // Virtual Key Code = VK_NUMPAD5, Hid Usage = 0x5D
            {102, 0x5E},     // Virtual Key Code = VK_NUMPAD6, Hid Usage = 0x5E
            {103, 0x5F},     // Virtual Key Code = VK_NUMPAD7, Hid Usage = 0x5F
            {104, 0x60},     // Virtual Key Code = VK_NUMPAD8, Hid Usage = 0x60
            {105, 0x61},     // Virtual Key Code = VK_NUMPAD9, Hid Usage = 0x61
            {96, 0x62},      // Virtual Key Code = VK_NUMPAD0, Hid Usage = 0x62
            {110, 0x63},     // Virtual Key Code = VK_DECIMAL, Hid Usage = 0x63
            {93, 0x65},      // Virtual Key Code = VK_APPS, Hid Usage = 0x65
            {162, 0x70},     // Virtual Key Code = VK_LCONTROL, Hid Usage = 0x70
            {160, 0x71},     // Virtual Key Code = VK_LSHIFT, Hid Usage = 0x71
            {164, 0x72},     // Virtual Key Code = VK_LMENU, Hid Usage = 0x72
            {91, 0x73},      // Virtual Key Code = VK_LWIN, Hid Usage = 0x73
            {163, 0x74},     // Virtual Key Code = VK_RCONTROL, Hid Usage = 0x74
            {161, 0x75},     // Virtual Key Code = VK_RSHIFT, Hid Usage = 0x75
            {165, 0x76},     // Virtual Key Code = VK_RMENU, Hid Usage = 0x76
            {92, 0x77},      // Virtual Key Code = VK_RWIN, Hid Usage = 0x77
            {1, 0x81},       // Left Mouse button
            {176, 0xB5},     // VK_MEDIA_NEXT_TRACK
            {177, 0xB6},     // VK_MEDIA_PREV_TRACK
            {178, 0xB7},     // VK_MEDIA_STOP
            {179, 0xCD},     // VK_MEDIA_PLAY_PAUSE
            {173, 0xE2},     // VK_VOLUME_MUTE
            {175, 0xE9},     // VK_VOLUME_UP
            {174, 0xEA},     // VK_VOLUME_DOWN
            {181, 0x183},    // VK_LAUNCH_MEDIA_SELECT
            {180, 0x18A},    // VK_LAUNCH_MAIL
            {183, 0x192},    // VK_LAUNCH_APP2
            {182, 0x194},    // VK_LAUNCH_APP1
            {172, 0x223},    // VK_BROWSER_HOME
            {166, 0x224},    // VK_BROWSER_BACK
            {167, 0x225},    // VK_BROWSER_FORWARD
            {168, 0x227},    // VK_BROWSER_REFRESH
            {171, 0x22A}     // VK_BROWSER_FAVORITES
        };

        public X12Macro(IMessageService messageService, IHidDevice hidDevice, Guid guid)
            : base(messageService, hidDevice, guid)
        {
        }

        /// <summary>
        ///  will record this macro is override or not.
        /// </summary>
        public override bool IsMacro
        {
            get { return this._isMacro; }
            set { this._isMacro = value; }
        }

        /// <summary>
        /// The number of macro slots the device holds: 0x20 = 32, matching the 1 to 32 range used
        /// for macro numbers.
        /// </summary>
        protected override byte UserMacroCount
        {
            get
            {
                return 0x20;
            }
        }

        /// <summary>
        /// 將巨集存入鍵盤
        /// </summary>
        /// <param name="name"></param>
        /// <param name="actions"></param>
        /// <returns></returns>
        public override bool SaveMacro(string name, List<MacroAction> actions)
        {
            // An index below 1 means no slot holds this name yet. Slot numbers start at 1, so 0 is
            // never a valid slot.
            byte macroNumber = this.GetMacroIndex(name);

            if (macroNumber < 1)
            {
                // CreateMacro also returns a value below 1 on failure, for example when no slot is
                // free. The save then stops, and nothing is sent to the device.
                macroNumber = this.CreateMacro(name);    // create new macro

                if (macroNumber < 1)
                {
                    return false;
                }
            }

            MacroUsbFeatureReport report = new MacroUsbFeatureReport();
            report.MacroNumber = macroNumber;
            // Direction 2 is the write direction used by both save and delete. LoadMapping reads
            // with direction 1.
            report.CommandDirection = 2;
            report.ResponseCommand = ResponseCommand.Fail; // 此欄位不使用
            report.SetMacroName(name);
            report.MacroStatusOfUse = 1; // 必須為01，否則顯示失敗
            // The last buffer byte is held back from the encoder. The returned byte count is
            // stored as the data length.
            report.LengthOfMacroData = GetMacorData(actions, report.MacroData, report.MacroData.Length - 1);

            // Must run after every field is set. A field changed after this point would not be
            // covered by the checksum.
            report.CalculateCheckSum();

            // Waits up to 150 for the device to answer. The result is whether the exchange
            // succeeded.
            return this.ExecuteReport<MacroUsbFeatureReport>(ref report, 150);
        }

        /// <summary>
        /// 開始刪除指定序號的巨集
        /// </summary>
        /// <param name="macroIndex">巨集序號 1~32</param>
        /// <returns></returns>
        protected override bool DoDeleteMacro(byte macroIndex)
        {
            // Slot 0 does not exist, so it is refused without contacting the device.
            if (macroIndex > 0)
            {
                MacroUsbFeatureReport report = new MacroUsbFeatureReport();
                report.CommandDirection = 2;
                report.ResponseCommand = ResponseCommand.Fail; // 此欄位不使用
                // 0xFF marks the slot as free. LoadMapping only lists slots whose status is 0x01,
                // so a deleted slot drops out of the list.
                report.MacroStatusOfUse = 0xFF;
                report.MacroNumber = macroIndex;

                report.CalculateCheckSum();

                return this.ExecuteReport<MacroUsbFeatureReport>(ref report, 150);
            }

            return false;
        }

        /// <summary>
        /// Counts how many key assignments point at each macro name. Each key position is read
        /// separately, and both its primary and secondary functions are checked. A macro bound as
        /// both the primary and secondary function of one key counts 2. A macro bound nowhere is
        /// absent from the result.
        /// </summary>
        protected override Dictionary<string, byte> GetMacroBindingList()
        {
            Dictionary<string, byte> boundMacroList = new Dictionary<string, byte>();

            foreach (LedKeyPosition position in Enum.GetValues(typeof(LedKeyPosition)))
            {
                // MAX_COUNT is the enum's count marker, not a real key, so no report is sent for
                // it.
                if (position != LedKeyPosition.MAX_COUNT)
                {
                    KeyFunctionRamFeatureReport report = new KeyFunctionRamFeatureReport(position);

                    // A key whose read fails is skipped, so its bindings are missing from the
                    // counts rather than raising an error.
                    if (this.ExecuteReport<KeyFunctionRamFeatureReport>(ref report, 5))
                    {
                        if (report.PrimaryKeyDefine.Function == KeyFunction.MacroFunction)
                        {
                            // Parameter1 holds the macro slot number. The name is looked up so
                            // that the counts are keyed by name.
                            string macroName = GetMacroName(report.PrimaryKeyDefine.Parameter1);
                            if (boundMacroList.ContainsKey(macroName))
                            {
                                boundMacroList[macroName]++;
                            }
                            else
                            {
                                boundMacroList.Add(macroName, 1);
                            }
                        }

                        if (report.SecondaryKeyDefine.Function == KeyFunction.MacroFunction)
                        {
                            string macroName = GetMacroName(report.SecondaryKeyDefine.Parameter1);
                            if (boundMacroList.ContainsKey(macroName))
                            {
                                boundMacroList[macroName]++;
                            }
                            else
                            {
                                boundMacroList.Add(macroName, 1);
                            }
                        }
                    }
                }
            }
            return boundMacroList;
        }

        /// <summary>
        /// 讀取巨集狀態
        /// </summary>
        protected override void LoadMapping(Dictionary<byte, string> macroNamesMapping, Dictionary<string, byte> macroIndexsMapping)
        {
            // Reads the status of every slot, then reads the name of each slot in use, filling
            // both dictionaries together so they stay mirror images of each other.
            MacroStatusFeatureReport macroStatusReport = new MacroStatusFeatureReport();

            if (this.ExecuteMacroUsbFeatureReport<MacroStatusFeatureReport>(ref macroStatusReport, 5))
            {
                // Status index i belongs to macro number i + 1. For example, index 0 is slot 1 and
                // index 31 is slot 32.
                for (int macroStatusIterator = 0; macroStatusIterator < macroStatusReport.MacroStatusOfUse.Length; macroStatusIterator++)
                {
                    // Only status 0x01 counts as in use. This is the same value SaveMacro writes;
                    // 0xFF and other values are skipped.
                    if (macroStatusReport.MacroStatusOfUse[macroStatusIterator] == 0x01)
                    {
                        byte macroNumber = (byte)(macroStatusIterator + 1);
                        MacroUsbFeatureReport macroReport = new MacroUsbFeatureReport
                        {
                            CommandDirection = 1,
                            MacroNumber = macroNumber,
                        };

                        // Both the transfer and the device's Success response are required. If
                        // either fails, the slot is left out of the mapping.
                        if (this.ExecuteMacroUsbFeatureReport<MacroUsbFeatureReport>(ref macroReport, 10)
                            && macroReport.ResponseCommand == ResponseCommand.Success)
                        {
                            string macroName = String.Empty;

                            macroReport.GetMacroName(ref macroName);

                            // Names come back padded with NUL characters to the field width. The
                            // padding is removed so that they match the names callers use.
                            macroName = macroName.Replace("\0", string.Empty);

                            // If two slots carry the same name, the lower slot number wins, and
                            // the later one is left out of both dictionaries. This keeps a name
                            // and its slot number one-to-one.
                            if (!macroIndexsMapping.ContainsKey(macroName))
                            {
                                macroIndexsMapping.Add(macroName, macroNumber);
                                macroNamesMapping.Add(macroNumber, macroName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set Feature Report
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="report"></param>
        /// <param name="timeSpan"></param>
        /// <returns></returns>
        private bool ExecuteMacroUsbFeatureReport<T>(ref T report, int timeSpan)
        {
            // Sends the report and reads the reply back into the same struct through ref. This is
            // why the callers inspect report fields, such as ResponseCommand and the name, after
            // the call.
            return this.HidDevice.SetAndGetFeature<T>(ref report, timeSpan);
        }

        /// <summary>
        /// Encodes the actions into macroData and returns the number of bytes written, which
        /// becomes the report's data length. Every action starts with a 3-byte delay record (0x01,
        /// low byte, high byte), followed by the action's own bytes. When an action does not fit,
        /// MacroFullException is caught below, and the bytes written so far are returned. The macro
        /// is then saved truncated rather than rejected. An empty action list returns 0.
        /// </summary>
        protected static UInt16 GetMacorData(List<MacroAction> actions, byte[] macroData, int maximumMacorDataLength)
        {
            UInt16 dataIndex = 0;

            try
            {
                for (int i = 0; i < actions.Count; i++)
                {
                    // Checked before each action so that no new delay record starts past the
                    // limit. The caller passes MacroData.Length - 1, so the last buffer byte is
                    // never the start of an action.
                    if (dataIndex >= maximumMacorDataLength)
                    {
                        break;
                    }

                    MacroAction info = actions[i];

                    if ((dataIndex + 3) > maximumMacorDataLength)
                    {
                        throw new MacroFullException();
                    }

                    // delay ---------
                    if (info.TimeSpan.TotalMilliseconds > 0)
                    {
                        // A 1 ms delay is stored as the value 0 (1 - 1), giving the bytes 01 00
                        // 00. Other delays are stored as ms * 2 - 1 below, so 1 ms is handled
                        // separately and is not doubled.
                        if (info.TimeSpan.TotalMilliseconds == 1)
                        {
                            macroData[dataIndex] = 0x01;
                            dataIndex++;
                            macroData[dataIndex] = (Byte)((info.TimeSpan.TotalMilliseconds - 1) % 256);
                            dataIndex++;
                            macroData[dataIndex] = (Byte)((info.TimeSpan.TotalMilliseconds - 1) / 256);
                            dataIndex++;
                        }
                        else
                        {
                            // This early stop applies only to delays other than 1 ms. At index 964
                            // or above, the remaining actions are dropped without throwing, and
                            // the bytes written so far are kept.
                            if (dataIndex >= 964)
                            {
                                break;
                            }

                            macroData[dataIndex] = 0x01;
                            dataIndex++;
                            // The delay is written as ms * 2 - 1, little-endian, low byte first.
                            // For example, 100 ms gives 199, which is the bytes C7 00. 500 ms
                            // gives 999, which is E7 03. The high byte is cast to a byte, so
                            // values over 65535 do not fit the two bytes.
                            macroData[dataIndex] = (Byte)((info.TimeSpan.TotalMilliseconds * 2 - 1) % 256);
                            dataIndex++;
                            macroData[dataIndex] = (Byte)((info.TimeSpan.TotalMilliseconds * 2 - 1) / 256);
                            dataIndex++;
                        }
                    }
                    else
                    {
                        // A zero or negative TimeSpan still writes a delay record, 01 01 00, so
                        // every action has the same leading 3 bytes.
                        macroData[dataIndex] = 0x01;
                        dataIndex++;
                        macroData[dataIndex] = 0x01;
                        dataIndex++;
                        macroData[dataIndex] = 0x00;
                        dataIndex++;
                    }

                    // Action types not listed here write only their delay record.
                    switch (info.MacroActionType)
                    {
                        // The cursor step uses fixed coordinate bytes D0 8A D0 8A instead of
                        // info.X and info.Y. The layout matches the absolute cursor case below: a
                        // 0x80 marker, then X and Y as little-endian 16-bit values.
                        case MacroActionTypeEnum.AdvanceLeftButton:
                            // Needs 5 bytes. The strict < leaves at least one byte spare after the
                            // step. If the step does not fit, the exception ends encoding, and the
                            // delay record already written for this action stays in the count.
                            if ((dataIndex + 5) < maximumMacorDataLength)
                            {
                                macroData[dataIndex] = 0x80;
                                dataIndex++;
                                macroData[dataIndex] = 0xD0;
                                dataIndex++;
                                macroData[dataIndex] = 0x8A;
                                dataIndex++;
                                macroData[dataIndex] = 0xD0;
                                dataIndex++;
                                macroData[dataIndex] = 0x8A;
                                dataIndex++;
                            }
                            else
                            {
                                throw new MacroFullException();
                            }
                            break;
                        // A one-shot left button shares the absolute cursor encoding. Only the
                        // position from info.X and info.Y is written here.
                        case MacroActionTypeEnum.OneShotLeftButton:
                        case MacroActionTypeEnum.AbsoluteCursorMovement:
                            if ((dataIndex + 5) < maximumMacorDataLength)
                            {
                                // Layout is 0x80, X low, X high, Y low, Y high. For example, X =
                                // 1920 (0x0780) and Y = 1080 (0x0438) give 80 80 07 38 04.
                                macroData[dataIndex] = 0x80;
                                dataIndex++;
                                macroData[dataIndex] = (Byte)(info.X & 0xFF);
                                dataIndex++;
                                macroData[dataIndex] = (Byte)(info.X >> 8 & 0xFF);
                                dataIndex++;
                                macroData[dataIndex] = (Byte)(info.Y & 0xFF);
                                dataIndex++;
                                macroData[dataIndex] = (Byte)(info.Y >> 8 & 0xFF);
                                dataIndex++;
                            }
                            else
                            {
                                throw new MacroFullException();
                            }
                            break;
                        case MacroActionTypeEnum.UnitedMouseKeyDown:
                            {
                                // Needs 1 byte. A button other than left, middle or right writes
                                // nothing, so only the delay record remains for that action.
                                if ((dataIndex + 1) < maximumMacorDataLength)
                                {
                                    switch (info.Win32MouseKeys)
                                    {
                                        case Win32MouseKeys.LeftButton:
                                            // Press codes are 0x7A, 0x7B and 0x7C for left, middle
                                            // and right. The release codes below are the same
                                            // values with bit 7 set: 0xFA, 0xFB and 0xFC.
                                            macroData[dataIndex] = 0x7A;         // 左鍵 press
                                            dataIndex++;
                                            break;
                                        case Win32MouseKeys.MiddleButton:
                                            macroData[dataIndex] = 0x7B;         // 中鍵 press
                                            dataIndex++;
                                            break;
                                        case Win32MouseKeys.RightButton:
                                            macroData[dataIndex] = 0x7C;         // 右鍵 press
                                            dataIndex++;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }
                            break;
                        case MacroActionTypeEnum.UnitedMouseKeyUp:
                            {
                                if ((dataIndex + 1) < maximumMacorDataLength)
                                {
                                    switch (info.Win32MouseKeys)
                                    {
                                        case Win32MouseKeys.LeftButton:
                                            macroData[dataIndex] = 0xFA;         // 左鍵 release
                                            dataIndex++;
                                            break;
                                        case Win32MouseKeys.MiddleButton:
                                            macroData[dataIndex] = 0xFB;         // 中鍵 release
                                            dataIndex++;
                                            break;
                                        case Win32MouseKeys.RightButton:
                                            macroData[dataIndex] = 0xFC;         // 右鍵 release
                                            dataIndex++;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }
                            break;
                        case MacroActionTypeEnum.MouseWheel:
                            {
                                if ((dataIndex + 1) < maximumMacorDataLength)
                                {
                                    // Only the direction is stored. A positive delta gives 0xF8,
                                    // and zero or a negative delta gives 0x78. The wheel amount
                                    // itself is not kept.
                                    if (info.Delta > 0)
                                    {
                                        macroData[dataIndex] = 0xF8;
                                        dataIndex++;
                                    }
                                    else
                                    {
                                        macroData[dataIndex] = 0x78;
                                        dataIndex++;
                                    }
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }
                            break;
                        case MacroActionTypeEnum.UnitedKeyDown:
                            {
                                // Keys found in VirtualKeyCodeToHidUsageMapping1 take one byte:
                                // the HID usage itself. Keys found in
                                // VirtualKeyCodeToHidUsageMapping2 take three bytes. A key in
                                // neither table writes nothing beyond its delay record.
                                Byte visualkey = info.VisualKeyCode;

                                if (VirtualKeyCodeToHidUsageMapping1.ContainsKey(visualkey))
                                {
                                    if ((dataIndex + 1) < maximumMacorDataLength)
                                    {
                                        macroData[dataIndex] = VirtualKeyCodeToHidUsageMapping1[visualkey];
                                        dataIndex++;
                                    }
                                    else
                                    {
                                        throw new MacroFullException();
                                    }
                                }
                                else if (VirtualKeyCodeToHidUsageMapping2.ContainsKey(visualkey))
                                {
                                    // Media and launch keys are written as 0x03 followed by the
                                    // 16-bit usage, little-endian. For example, usage 0x18A
                                    // becomes 03 8A 01, and usage 0xCD becomes 03 CD 00.
                                    if ((dataIndex + 3) < maximumMacorDataLength)
                                    {
                                        UInt16 mediakey = VirtualKeyCodeToHidUsageMapping2[visualkey];
                                        macroData[dataIndex] = 0x03;
                                        dataIndex++;
                                        macroData[dataIndex] = (Byte)(mediakey & 0xFF);
                                        dataIndex++;
                                        macroData[dataIndex] = (Byte)(mediakey >> 8 & 0xFF);
                                        dataIndex++;
                                    }
                                    else
                                    {
                                        throw new MacroFullException();
                                    }
                                }
                            }
                            break;
                        case MacroActionTypeEnum.UnitedKeyUp:
                            {
                                Byte visualkey = info.VisualKeyCode;

                                if (VirtualKeyCodeToHidUsageMapping1.ContainsKey(visualkey))
                                {
                                    // A key release is the press usage with bit 7 set. For
                                    // example, A (usage 0x04) is released as 0x84.
                                    if ((dataIndex + 1) < maximumMacorDataLength)
                                    {
                                        macroData[dataIndex] = (Byte)(VirtualKeyCodeToHidUsageMapping1[visualkey] | 0x80);
                                        dataIndex++;
                                    }
                                    else
                                    {
                                        throw new MacroFullException();
                                    }
                                }
                                else if (VirtualKeyCodeToHidUsageMapping2.ContainsKey(visualkey))
                                {
                                    if ((dataIndex + 3) < maximumMacorDataLength)
                                    {
                                        // A release of a media or launch key is written as 0x03
                                        // with usage 0, which is 03 00 00, not the usage of the
                                        // key that was pressed.
                                        macroData[dataIndex] = 0x03;
                                        dataIndex++;
                                        macroData[dataIndex] = 0x00;
                                        dataIndex++;
                                        macroData[dataIndex] = 0x00;
                                        dataIndex++;
                                    }
                                    else
                                    {
                                        throw new MacroFullException();
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch (MacroFullException)
            {

            }
            catch (Exception)
            {
                throw;
            }

            return dataIndex;
        }

        /// <summary>
        /// Key position on the device to the HID usage printed on that key. Positions without a
        /// label map to values in the 0xA5 to 0xAB range. Any entry changed here must also be
        /// changed in HidUsageToKeyPositionMapping, which is its exact reverse.
        /// </summary>
        protected static Dictionary<byte, byte> KeyPositionToHidUsageMapping { get; } = new Dictionary<byte, byte>
        {
            { 0x01, 0x29 },   //L1 ESCAPE  
            { 0x02, 0x3A },   //F1
            { 0x03, 0x3B },   //F2
            { 0x04, 0x3C },   //F3 
            { 0x05, 0x3D },   //F4
            { 0x06, 0x3E },   //F5
            { 0x07, 0x3F },   //F6 
            { 0x08, 0x40 },   //F7 
            { 0x09, 0x41 },   //F8
            { 0x0A, 0x42 },   //F9 
            { 0x0B, 0x43 },   //F10 
            { 0x0C, 0x44 },   //F11
            { 0x0D, 0x45 },   //F12
            { 0x0E, 0x46 },   //L4 PRINT SCREEN 
            { 0x0F, 0x47 },   //L5 SCROLL LOCK 
            { 0x10, 0x48 },   //L6 PAUSE
            { 0x11, 0xB7 },   //L7 STOP
            { 0x12, 0xB6 },   //L8 番茄遙控器上一首
            { 0x13, 0xCD },   //L9 番茄遙控器播放 ||
            { 0x14, 0xB5 },   //L10 番茄遙控器下一首
            { 0x15, 0xA5 },   //L11 AP1
            { 0x16, 0x35 },   //Z1 `~
            { 0x17, 0x1E },   //Z2 1!
            { 0x18, 0x1F },   //Z3 2@
            { 0x19, 0x20 },   //Z4 3#
            { 0x1A, 0x21 },   //Z5 4$
            { 0x1B, 0x22 },   //Z6 5%
            { 0x1C, 0x23 },   //Z7 6^
            { 0x1D, 0x24 },   //Z8 7&
            { 0x1E, 0x25 },   //Z9 8*
            { 0x1F, 0x26 },   //Z10 9(
            { 0x20, 0x27 },   //Z11 0)
            { 0x21, 0x2D },   //Z12 -_
            { 0x22, 0x2E },   //Z13 =+
            { 0x23, 0x2A },   //Z14 BKSP
            { 0x24, 0x49 },   //Z15 INSERT
            { 0x25, 0x4A },   //Z16 Home
            { 0x26, 0x4B },   //Z17 PAGE UP
            { 0x27, 0x53 },   //Z18 NUM LOCK
            { 0x28, 0x54 },   //Z19 KP / 
            { 0x29, 0x55 },   //Z20 KP *
            { 0x2A, 0x56 },   //Z21 KP -
            { 0x2B, 0xA6 },
            { 0x2C, 0x2B },   //TAB
            { 0x2D, 0x14 },   //Q
            { 0x2E, 0x1A },   //W
            { 0x2F, 0x08 },   //E
            { 0x30, 0x15 },   //R
            { 0x31, 0x17 },   //T
            { 0x32, 0x1C },   //Y
            { 0x33, 0x18 },   //U
            { 0x34, 0x0C },   //I
            { 0x35, 0x12 },   //O
            { 0x36, 0x13 },   //P
            { 0x37, 0x2F },   //[{
            { 0x38, 0x30 },   //]}
            { 0x39, 0x31 },   //\|
            { 0x3A, 0x4C },   //DELETE
            { 0x3B, 0x4D },   //END
            { 0x3C, 0x4E },   //PAGE DOWN
            { 0x3D, 0x5F },   //KP 7/Home 
            { 0x3E, 0x60 },   //KP 8/↑ 
            { 0x3F, 0x61 },   //KP 9/PgUp 
            { 0x40, 0x57 },   //KP + 
            { 0x41, 0xA7 },
            { 0x42, 0x39 },   //CAPS
            { 0x43, 0x04 },   //A 
            { 0x44, 0x16 },   //S 
            { 0x45, 0x07 },   //D
            { 0x46, 0x09 },   //F 
            { 0x47, 0x0A },   //G
            { 0x48, 0x0B },   //H 
            { 0x49, 0x0D },   //J
            { 0x4A, 0x0E },   //K 
            { 0x4B, 0x0F },   //L 
            { 0x4C, 0x33 },   //;:
            { 0x4D, 0x34 },   //'"
            { 0x4E, 0x28 },   //Enter
            { 0x4F, 0x5C },   //KP 4/← 
            { 0x50, 0x5D },   //KP5 
            { 0x51, 0x5E },   //KP 6/→ 
            { 0x52, 0xA8 },
            { 0x53, 0x71 },   //LSHIFT
            { 0x54, 0x1D },   //Z
            { 0x55, 0x1B },   //X
            { 0x56, 0x06 },   //C
            { 0x57, 0x19 },   //V
            { 0x58, 0x05 },   //B
            { 0x59, 0x11 },   //N
            { 0x5A, 0x10 },   //M 
            { 0x5B, 0x36 },   //<,
            { 0x5C, 0x37 },   //>.
            { 0x5D, 0x38 },   ///?
            { 0x5E, 0x75 },   //RSHIFT
            { 0x5F, 0xAA },
            { 0x60, 0x52 },   //UP Arrow
            { 0x61, 0xAB },
            { 0x62, 0x59 },   //KP1/End 
            { 0x63, 0x5A },   //KP2/↓ 
            { 0x64, 0x5B },   //KP3/PgDn  
            { 0x65, 0x58 },   //KP Enter
            { 0x66, 0xA9 },
            { 0x67, 0x70 },   //LCtrl
            { 0x68, 0x73 },   //LGUI Windows
            { 0x69, 0x72 },   //LALT
            { 0x6A, 0x2C },   //SPACE
            { 0x6B, 0x76 },   //RALT
            { 0x6C, 0x77 },   //RWin
            { 0x6D, 0x65 },   //Application
            { 0x6E, 0x74 },   //RCtrl
            { 0x6F, 0x50 },   //LEFT Arrow
            { 0x70, 0x51 },   //DOWN Arrow
            { 0x71, 0x4F },   //RIGHT Arrow
            { 0x72, 0x62 },   //KP 0/Ins 
            { 0x73, 0x63 },   //KP ./Del 
        };

        /// <summary>
        /// The reverse of KeyPositionToHidUsageMapping. Each usage appears only once, otherwise the
        /// initializer would throw on a duplicate key.
        /// </summary>
        protected static Dictionary<byte, byte> HidUsageToKeyPositionMapping { get; } = new Dictionary<byte, byte>
        {
            { 0x29, 0x01 },   //L1 ESCAPE  
            { 0x3A, 0x02 },   //F1
            { 0x3B, 0x03 },   //F2
            { 0x3C, 0x04 },   //F3 
            { 0x3D, 0x05 },   //F4
            { 0x3E, 0x06 },   //F5
            { 0x3F, 0x07 },   //F6 
            { 0x40, 0x08 },   //F7 
            { 0x41, 0x09 },   //F8
            { 0x42, 0x0A },   //F9 
            { 0x43, 0x0B },   //F10 
            { 0x44, 0x0C },   //F11
            { 0x45, 0x0D },   //F12
            { 0x46, 0x0E },   //L4 PRINT SCREEN 
            { 0x47, 0x0F },   //L5 SCROLL LOCK 
            { 0x48, 0x10 },   //L6 PAUSE
            { 0xB7, 0x11 },   //L7 STOP
            { 0xB6, 0x12 },   //L8 番茄遙控器上一首
            { 0xCD, 0x13 },   //L9 番茄遙控器播放 ||
            { 0xB5, 0x14 },   //L10 番茄遙控器下一首
            { 0xA5, 0x15 },   //L11 AP1
            { 0x35, 0x16 },   //Z1 `~
            { 0x1E, 0x17 },   //Z2 1!
            { 0x1F, 0x18 },   //Z3 2@
            { 0x20, 0x19 },   //Z4 3#
            { 0x21, 0x1A },   //Z5 4$
            { 0x22, 0x1B },   //Z6 5%
            { 0x23, 0x1C },   //Z7 6^
            { 0x24, 0x1D },   //Z8 7&
            { 0x25, 0x1E },   //Z9 8*
            { 0x26, 0x1F },   //Z10 9(
            { 0x27, 0x20 },   //Z11 0)
            { 0x2D, 0x21 },   //Z12 -_
            { 0x2E, 0x22 },   //Z13 =+
            { 0x2A, 0x23 },   //Z14 BKSP
            { 0x49, 0x24 },   //Z15 INSERT
            { 0x4A, 0x25 },   //Z16 Home
            { 0x4B, 0x26 },   //Z17 PAGE UP
            { 0x53, 0x27 },   //Z18 NUM LOCK
            { 0x54, 0x28 },   //Z19 KP / 
            { 0x55, 0x29 },   //Z20 KP *
            { 0x56, 0x2A },   //Z21 KP -
            { 0xA6, 0x2B },
            { 0x2B, 0x2C },   //TAB
            { 0x14, 0x2D },   //Q
            { 0x1A, 0x2E },   //W
            { 0x08, 0x2F },   //E
            { 0x15, 0x30 },   //R
            { 0x17, 0x31 },   //T
            { 0x1C, 0x32 },   //Y
            { 0x18, 0x33 },   //U
            { 0x0C, 0x34 },   //I
            { 0x12, 0x35 },   //O
            { 0x13, 0x36 },   //P
            { 0x2F, 0x37 },   //[{
            { 0x30, 0x38 },   //]}
            { 0x31, 0x39 },   //\|
            { 0x4C, 0x3A },   //DELETE
            { 0x4D, 0x3B },   //END
            { 0x4E, 0x3C },   //PAGE DOWN
            { 0x5F, 0x3D },   //KP 7/Home 
            { 0x60, 0x3E },   //KP 8/↑ 
            { 0x61, 0x3F },   //KP 9/PgUp 
            { 0x57, 0x40 },   //KP + 
            { 0xA7, 0x41 },
            { 0x39, 0x42 },   //CAPS
            { 0x04, 0x43 },   //A 
            { 0x16, 0x44 },   //S 
            { 0x07, 0x45 },   //D
            { 0x09, 0x46 },   //F 
            { 0x0A, 0x47 },   //G
            { 0x0B, 0x48 },   //H 
            { 0x0D, 0x49 },   //J
            { 0x0E, 0x4A },   //K 
            { 0x0F, 0x4B },   //L 
            { 0x33, 0x4C },   //;:
            { 0x34, 0x4D },   //'"
            { 0x28, 0x4E },   //Enter
            { 0x5C, 0x4F },   //KP 4/← 
            { 0x5D, 0x50 },   //KP5 
            { 0x5E, 0x51 },   //KP 6/→ 
            { 0xA8, 0x52 },
            { 0x71, 0x53 },   //LSHIFT
            { 0x1D, 0x54 },   //Z
            { 0x1B, 0x55 },   //X
            { 0x06, 0x56 },   //C
            { 0x19, 0x57 },   //V
            { 0x05, 0x58 },   //B
            { 0x11, 0x59 },   //N
            { 0x10, 0x5A },   //M 
            { 0x36, 0x5B },   //<,
            { 0x37, 0x5C },   //>.
            { 0x38, 0x5D },   ///?
            { 0x75, 0x5E },   //RSHIFT
            { 0xAA, 0x5F },
            { 0x52, 0x60 },   //UP Arrow
            { 0xAB, 0x61 },
            { 0x59, 0x62 },   //KP1/End 
            { 0x5A, 0x63 },   //KP2/↓ 
            { 0x5B, 0x64 },   //KP3/PgDn  
            { 0x58, 0x65 },   //KP Enter
            { 0xA9, 0x66 },
            { 0x70, 0x67 },   //LCtrl
            { 0x73, 0x68 },   //LGUI Windows
            { 0x72, 0x69 },   //LALT
            { 0x2C, 0x6A },   //SPACE
            { 0x76, 0x6B },   //RALT
            { 0x77, 0x6C },   //RWin
            { 0x65, 0x6D },   //Application
            { 0x74, 0x6E },   //RCtrl
            { 0x50, 0x6F },    //LEFT Arrow
            { 0x51, 0x70 },    //DOWN Arrow
            { 0x4F, 0x71 },    //RIGHT Arrow
            { 0x62, 0x72 },    //KP 0/Ins 
            { 0x63, 0x73 },    //KP ./Del 
        };

        /// <summary>
        /// Virtual keys whose usage fits in one byte. The encoder writes these usages directly, and
        /// adds 0x80 for a release. That is why every usage here except the mouse entry stays below
        /// 0x80. The left mouse button is listed as usage 0x81.
        /// </summary>
        protected static Dictionary<byte, byte> VirtualKeyCodeToHidUsageMapping1 { get; } = new Dictionary<byte, byte>()
        {
            { 0x41, 0x04 },     // Virtual Key Code = VK_A, Hid Usage = 0x04
            { 0x42, 0x05 },     // Virtual Key Code = VK_B, Hid Usage = 0x05
            { 0x43, 0x06 },     // Virtual Key Code = VK_C, Hid Usage = 0x06
            { 0x44, 0x07 },     // Virtual Key Code = VK_D, Hid Usage = 0x07
            { 0x45, 0x08 },     // Virtual Key Code = VK_E, Hid Usage = 0x08
            { 0x46, 0x09 },     // Virtual Key Code = VK_F, Hid Usage = 0x09
            { 0x47, 0x0A },     // Virtual Key Code = VK_G, Hid Usage = 0x0A
            { 0x48, 0x0B },     // Virtual Key Code = VK_H, Hid Usage = 0x0B
            { 0x49, 0x0C },     // Virtual Key Code = VK_I, Hid Usage = 0x0C
            { 0x4A, 0x0D },     // Virtual Key Code = VK_J, Hid Usage = 0x0D
            { 0x4B, 0x0E },     // Virtual Key Code = VK_K, Hid Usage = 0x0E
            { 0x4C, 0x0F },     // Virtual Key Code = VK_L, Hid Usage = 0x0F
            { 0x4D, 0x10 },     // Virtual Key Code = VK_M, Hid Usage = 0x10
            { 0x4E, 0x11 },     // Virtual Key Code = VK_N, Hid Usage = 0x11
            { 0x4F, 0x12 },     // Virtual Key Code = VK_O, Hid Usage = 0x12
            { 0x50, 0x13 },     // Virtual Key Code = VK_P, Hid Usage = 0x13
            { 0x51, 0x14 },     // Virtual Key Code = VK_Q, Hid Usage = 0x14
            { 0x52, 0x15 },     // Virtual Key Code = VK_R, Hid Usage = 0x15
            { 0x53, 0x16 },     // Virtual Key Code = VK_S, Hid Usage = 0x16
            { 0x54, 0x17 },     // Virtual Key Code = VK_T, Hid Usage = 0x17
            { 0x55, 0x18 },     // Virtual Key Code = VK_U, Hid Usage = 0x18
            { 0x56, 0x19 },     // Virtual Key Code = VK_V, Hid Usage = 0x19
            { 0x57, 0x1A },     // Virtual Key Code = VK_W, Hid Usage = 0x1A
            { 0x58, 0x1B },     // Virtual Key Code = VK_X, Hid Usage = 0x1B
            { 0x59, 0x1C },     // Virtual Key Code = VK_Y, Hid Usage = 0x1C
            { 0x5A, 0x1D },     // Virtual Key Code = VK_Z, Hid Usage = 0x1D

            // 1 ~ 0
            { 0x31, 0x1E },     // Virtual Key Code = VK_1, Hid Usage = 0x1E
            { 0x32, 0x1F },     // Virtual Key Code = VK_2, Hid Usage = 0x1F
            { 0x33, 0x20 },     // Virtual Key Code = VK_3, Hid Usage = 0x20
            { 0x34, 0x21 },     // Virtual Key Code = VK_4, Hid Usage = 0x21
            { 0x35, 0x22 },     // Virtual Key Code = VK_5, Hid Usage = 0x22
            { 0x36, 0x23 },     // Virtual Key Code = VK_6, Hid Usage = 0x23
            { 0x37, 0x24 },     // Virtual Key Code = VK_7, Hid Usage = 0x24
            { 0x38, 0x25 },     // Virtual Key Code = VK_8, Hid Usage = 0x25
            { 0x39, 0x26 },     // Virtual Key Code = VK_9, Hid Usage = 0x26
            { 0x30, 0x27 },     // Virtual Key Code = VK_0, Hid Usage = 0x27
            { 0x0D, 0x28 },     // Virtual Key Code = VK_RETURN, Hid Usage = 0x28
            { 0x1B, 0x29 },     // Virtual Key Code = VK_ESCAPE, Hid Usage = 0x29
            { 0x08, 0x2A },     // Virtual Key Code = VK_BACK, Hid Usage = 0x2A
            { 0x09, 0x2B },     // Virtual Key Code = VK_TAB, Hid Usage = 0x2B
            { 0x20, 0x2C },     // Virtual Key Code = VK_SPACE, Hid Usage = 0x2C
            { 0xBD, 0x2D },     // Virtual Key Code = VK_OEM_MINUS, Hid Usage = 0x2D
            { 0xBB, 0x2E },     // Virtual Key Code = VK_OEM_PLUS, Hid Usage = 0x2E
            { 0xDB, 0x2F },     // Virtual Key Code = VK_OEM_4, Hid Usage = 0x2F
            { 0xDD, 0x30 },     // Virtual Key Code = VK_OEM_6, Hid Usage = 0x30
            { 0xDC, 0x31 },     // Virtual Key Code = VK_OEM_5, Hid Usage = 0x31
            { 0xBA, 0x33 },     // Virtual Key Code = VK_OEM_1, Hid Usage = 0x33
            { 0xDE, 0x34 },     // Virtual Key Code = VK_OEM_7, Hid Usage = 0x34
            { 0xC0, 0x35 },     // Virtual Key Code = VK_OEM_3, Hid Usage = 0x35
            { 0xBC, 0x36 },     // Virtual Key Code = VK_OEM_COMMA, Hid Usage = 0x36
            { 0xBE, 0x37 },     // Virtual Key Code = VK_OEM_PERIOD, Hid Usage = 0x37
            { 0xBF, 0x38 },     // Virtual Key Code = VK_OEM_2, Hid Usage = 0x38
            { 0x14, 0x39 },     // Virtual Key Code = VK_CAPITAL, Hid Usage = 0x39
            { 0x70, 0x3A },     // Virtual Key Code = VK_F1, Hid Usage = 0x3A
            { 0x71, 0x3B },     // Virtual Key Code = VK_F2, Hid Usage = 0x3B
            { 0x72, 0x3C },     // Virtual Key Code = VK_F3, Hid Usage = 0x3C
            { 0x73, 0x3D },     // Virtual Key Code = VK_F4, Hid Usage = 0x3D
            { 0x74, 0x3E },     // Virtual Key Code = VK_F5, Hid Usage = 0x3E
            { 0x75, 0x3F },     // Virtual Key Code = VK_F6, Hid Usage = 0x3F
            { 0x76, 0x40 },     // Virtual Key Code = VK_F7, Hid Usage = 0x40
            { 0x77, 0x41 },     // Virtual Key Code = VK_F8, Hid Usage = 0x41
            { 0x78, 0x42 },     // Virtual Key Code = VK_F9, Hid Usage = 0x42
            { 0x79, 0x43 },     // Virtual Key Code = VK_F10, Hid Usage = 0x43
            { 0x7A, 0x44 },     // Virtual Key Code = VK_F11, Hid Usage = 0x44
            { 0x7B, 0x45 },     // Virtual Key Code = VK_F12, Hid Usage = 0x45
            { 0x2C, 0x46 },     // Virtual Key Code = VK_SNAPSHOT, Hid Usage = 0x46
            { 0x91, 0x47 },     // Virtual Key Code = VK_SCROLL, Hid Usage = 0x47
            { 0x13, 0x48 },     // Virtual Key Code = VK_PAUSE, Hid Usage = 0x48
            { 0x2D, 0x49 },     // Virtual Key Code = VK_INSERT, Hid Usage = 0x49
            { 0x24, 0x4A },     // Virtual Key Code = VK_HOME, Hid Usage = 0x4A
            { 0x21, 0x4B },     // Virtual Key Code = VK_PRIOR, Hid Usage = 0x4B
            { 0x2E, 0x4C },     // Virtual Key Code = VK_DELETE, Hid Usage = 0x4C
            { 0x23, 0x4D },     // Virtual Key Code = VK_END, Hid Usage = 0x4D
            { 0x22, 0x4E },     // Virtual Key Code = VK_NEXT, Hid Usage = 0x4E
            { 0x27, 0x4F },     // Virtual Key Code = VK_RIGHT, Hid Usage = 0x4F
            { 0x25, 0x50 },     // Virtual Key Code = VK_LEFT, Hid Usage = 0x50
            { 0x28, 0x51 },     // Virtual Key Code = VK_DOWN, Hid Usage = 0x51
            { 0x26, 0x52 },     // Virtual Key Code = VK_UP, Hid Usage = 0x52
            { 0x90, 0x53 },     // Virtual Key Code = VK_NUMLOCK, Hid Usage = 0x53
            { 0x6F, 0x54 },     // Virtual Key Code = VK_DIVIDE, Hid Usage = 0x54
            { 0x6A, 0x55 },     // Virtual Key Code = VK_MULTIPLY, Hid Usage = 0x55
            { 0x6D, 0x56 },     // Virtual Key Code = VK_SUBTRACT, Hid Usage = 0x56
            { 0x6B, 0x57 },     // Virtual Key Code = VK_ADD, Hid Usage = 0x57
            { 0xE1, 0x58 },     // Virtual Key Code = VK_RETURN, Hid Usage = 0x58

            //  Keypad 1 to 0
            { 0x61, 0x59 },      // Virtual Key Code = VK_NUMPAD1, Hid Usage = 0x59
            { 0x62, 0x5A },      // Virtual Key Code = VK_NUMPAD2, Hid Usage = 0x5A
            { 0x63, 0x5B },      // Virtual Key Code = VK_NUMPAD3, Hid Usage = 0x5B
            { 0x64, 0x5C },      // Virtual Key Code = VK_NUMPAD4, Hid Usage = 0x5C
            { 0x65, 0x5D },      // Virtual Key Code = VK_NUMPAD5, Hid Usage = 0x5D
            { 0x66, 0x5E },      // Virtual Key Code = VK_NUMPAD6, Hid Usage = 0x5E
            { 0x67, 0x5F },      // Virtual Key Code = VK_NUMPAD7, Hid Usage = 0x5F
            { 0x68, 0x60 },      // Virtual Key Code = VK_NUMPAD8, Hid Usage = 0x60
            { 0x69, 0x61 },      // Virtual Key Code = VK_NUMPAD9, Hid Usage = 0x61
            { 0x60, 0x62 },      // Virtual Key Code = VK_NUMPAD0, Hid Usage = 0x62
            { 0x6E, 0x63 },      // Virtual Key Code = VK_DECIMAL, Hid Usage = 0x63
            { 0x5D, 0x65 },      // Virtual Key Code = VK_APPS, Hid Usage = 0x65
            { 0xA2, 0x70 },      // Virtual Key Code = VK_LCONTROL, Hid Usage = 0x70
            { 0xA0, 0x71 },      // Virtual Key Code = VK_LSHIFT, Hid Usage = 0x71
            { 0xA4, 0x72 },      // Virtual Key Code = VK_LMENU, Hid Usage = 0x72
            { 0x5B, 0x73 },      // Virtual Key Code = VK_LWIN, Hid Usage = 0x73
            { 0xA3, 0x74 },      // Virtual Key Code = VK_RCONTROL, Hid Usage = 0x74
            { 0xA1, 0x75 },      // Virtual Key Code = VK_RSHIFT, Hid Usage = 0x75
            { 0xA5, 0x76 },      // Virtual Key Code = VK_RMENU, Hid Usage = 0x76
            { 0x5C, 0x77 },      // Virtual Key Code = VK_RWIN, Hid Usage = 0x77
            { 0x01, 0x81 }      // Left Mouse button
        };

        /// <summary>
        /// Media and launch keys, whose usages need 16 bits (up to 0x22A). The encoder writes these
        /// behind a 0x03 marker. A virtual key must not appear in both tables, because
        /// VirtualKeyCodeToHidUsageMapping1 is checked first.
        /// </summary>
        protected static Dictionary<byte, UInt16> VirtualKeyCodeToHidUsageMapping2 { get; } = new Dictionary<byte, UInt16>()
        {
            { 0xB0, 0xB5 },
            { 0xB1, 0xB6 },
            { 0xB2, 0xB7 },
            { 0xB3, 0xCD },
            { 0xAD, 0xE2 },
            { 0xAF, 0xE9 },
            { 0xAE, 0xEA },
            { 0xB5, 0x183 },
            { 0xB4, 0x18A },
            { 0xB7, 0x192 },
            { 0xB6, 0x194 },
            { 0xAC, 0x223 },
            { 0xA6, 0x224 },
            { 0xA7, 0x225 },
            { 0xA8, 0x227 },
            { 0xAB, 0x22A }
        };

        /// <summary>
        /// The reverse of VirtualKeyCodeToHidUsageMapping1. It must stay in step with that table
        /// when keys are added or removed.
        /// </summary>
        protected static Dictionary<byte, byte> HidUsageToVirtualKeyCodeMapping1 { get; } = new Dictionary<byte, byte>()
        {
            { 0x04, 0x41 },     // Virtual Key Code = VK_A, Hid Usage = 0x04
            { 0x05, 0x42 },     // Virtual Key Code = VK_B, Hid Usage = 0x05
            { 0x06, 0x43 },     // Virtual Key Code = VK_C, Hid Usage = 0x06
            { 0x07, 0x44 },     // Virtual Key Code = VK_D, Hid Usage = 0x07
            { 0x08, 0x45 },     // Virtual Key Code = VK_E, Hid Usage = 0x08
            { 0x09, 0x46 },     // Virtual Key Code = VK_F, Hid Usage = 0x09
            { 0x0A, 0x47 },     // Virtual Key Code = VK_G, Hid Usage = 0x0A
            { 0x0B, 0x48 },     // Virtual Key Code = VK_H, Hid Usage = 0x0B
            { 0x0C, 0x49 },     // Virtual Key Code = VK_I, Hid Usage = 0x0C
            { 0x0D, 0x4A },     // Virtual Key Code = VK_J, Hid Usage = 0x0D
            { 0x0E, 0x4B },     // Virtual Key Code = VK_K, Hid Usage = 0x0E
            { 0x0F, 0x4C },     // Virtual Key Code = VK_L, Hid Usage = 0x0F
            { 0x10, 0x4D },     // Virtual Key Code = VK_M, Hid Usage = 0x10
            { 0x11, 0x4E },     // Virtual Key Code = VK_N, Hid Usage = 0x11
            { 0x12, 0x4F },     // Virtual Key Code = VK_O, Hid Usage = 0x12
            { 0x13, 0x50 },     // Virtual Key Code = VK_P, Hid Usage = 0x13
            { 0x14, 0x51 },     // Virtual Key Code = VK_Q, Hid Usage = 0x14
            { 0x15, 0x52 },     // Virtual Key Code = VK_R, Hid Usage = 0x15
            { 0x16, 0x53 },     // Virtual Key Code = VK_S, Hid Usage = 0x16
            { 0x17, 0x54 },     // Virtual Key Code = VK_T, Hid Usage = 0x17
            { 0x18, 0x55 },     // Virtual Key Code = VK_U, Hid Usage = 0x18
            { 0x19, 0x56 },     // Virtual Key Code = VK_V, Hid Usage = 0x19
            { 0x1A, 0x57 },     // Virtual Key Code = VK_W, Hid Usage = 0x1A
            { 0x1B, 0x58 },     // Virtual Key Code = VK_X, Hid Usage = 0x1B
            { 0x1C, 0x59 },     // Virtual Key Code = VK_Y, Hid Usage = 0x1C
            { 0x1D, 0x5A },     // Virtual Key Code = VK_Z, Hid Usage = 0x1D

            // 1 ~ 0
            { 0x1E, 0x31 },     // Virtual Key Code = VK_1, Hid Usage = 0x1E
            { 0x1F, 0x32 },     // Virtual Key Code = VK_2, Hid Usage = 0x1F
            { 0x20, 0x33 },     // Virtual Key Code = VK_3, Hid Usage = 0x20
            { 0x21, 0x34 },     // Virtual Key Code = VK_4, Hid Usage = 0x21
            { 0x22, 0x35 },     // Virtual Key Code = VK_5, Hid Usage = 0x22
            { 0x23, 0x36 },     // Virtual Key Code = VK_6, Hid Usage = 0x23
            { 0x24, 0x37 },     // Virtual Key Code = VK_7, Hid Usage = 0x24
            { 0x25, 0x38 },     // Virtual Key Code = VK_8, Hid Usage = 0x25
            { 0x26, 0x39 },     // Virtual Key Code = VK_9, Hid Usage = 0x26
            { 0x27, 0x30 },     // Virtual Key Code = VK_0, Hid Usage = 0x27
            { 0x28, 0x0D },     // Virtual Key Code = VK_RETURN, Hid Usage = 0x28
            { 0x29, 0x1B },     // Virtual Key Code = VK_ESCAPE, Hid Usage = 0x29
            { 0x2A, 0x08 },     // Virtual Key Code = VK_BACK, Hid Usage = 0x2A
            { 0x2B, 0x09 },     // Virtual Key Code = VK_TAB, Hid Usage = 0x2B
            { 0x2C, 0x20 },     // Virtual Key Code = VK_SPACE, Hid Usage = 0x2C
            { 0x2D, 0xBD },     // Virtual Key Code = VK_OEM_MINUS, Hid Usage = 0x2D
            { 0x2E, 0xBB },     // Virtual Key Code = VK_OEM_PLUS, Hid Usage = 0x2E
            { 0x2F, 0xDB },     // Virtual Key Code = VK_OEM_4, Hid Usage = 0x2F
            { 0x30, 0xDD },     // Virtual Key Code = VK_OEM_6, Hid Usage = 0x30
            { 0x31, 0xDC },     // Virtual Key Code = VK_OEM_5, Hid Usage = 0x31
            { 0x33, 0xBA },     // Virtual Key Code = VK_OEM_1, Hid Usage = 0x33
            { 0x34, 0xDE },     // Virtual Key Code = VK_OEM_7, Hid Usage = 0x34
            { 0x35, 0xC0 },     // Virtual Key Code = VK_OEM_3, Hid Usage = 0x35
            { 0x36, 0xBC },     // Virtual Key Code = VK_OEM_COMMA, Hid Usage = 0x36
            { 0x37, 0xBE },     // Virtual Key Code = VK_OEM_PERIOD, Hid Usage = 0x37
            { 0x38, 0xBF },     // Virtual Key Code = VK_OEM_2, Hid Usage = 0x38
            { 0x39, 0x14 },     // Virtual Key Code = VK_CAPITAL, Hid Usage = 0x39
            { 0x3A, 0x70 },     // Virtual Key Code = VK_F1, Hid Usage = 0x3A
            { 0x3B, 0x71 },     // Virtual Key Code = VK_F2, Hid Usage = 0x3B
            { 0x3C, 0x72 },     // Virtual Key Code = VK_F3, Hid Usage = 0x3C
            { 0x3D, 0x73 },     // Virtual Key Code = VK_F4, Hid Usage = 0x3D
            { 0x3E, 0x74 },     // Virtual Key Code = VK_F5, Hid Usage = 0x3E
            { 0x3F, 0x75 },     // Virtual Key Code = VK_F6, Hid Usage = 0x3F
            { 0x40, 0x76 },     // Virtual Key Code = VK_F7, Hid Usage = 0x40
            { 0x41, 0x77 },     // Virtual Key Code = VK_F8, Hid Usage = 0x41
            { 0x42, 0x78 },     // Virtual Key Code = VK_F9, Hid Usage = 0x42
            { 0x43, 0x79 },     // Virtual Key Code = VK_F10, Hid Usage = 0x43
            { 0x44, 0x7A },     // Virtual Key Code = VK_F11, Hid Usage = 0x44
            { 0x45, 0x7B },     // Virtual Key Code = VK_F12, Hid Usage = 0x45
            { 0x46, 0x2C },     // Virtual Key Code = VK_SNAPSHOT, Hid Usage = 0x46
            { 0x47, 0x91 },     // Virtual Key Code = VK_SCROLL, Hid Usage = 0x47
            { 0x48, 0x13 },     // Virtual Key Code = VK_PAUSE, Hid Usage = 0x48
            { 0x49, 0x2D },     // Virtual Key Code = VK_INSERT, Hid Usage = 0x49
            { 0x4A, 0x24 },     // Virtual Key Code = VK_HOME, Hid Usage = 0x4A
            { 0x4B, 0x21 },     // Virtual Key Code = VK_PRIOR, Hid Usage = 0x4B
            { 0x4C, 0x2E },     // Virtual Key Code = VK_DELETE, Hid Usage = 0x4C
            { 0x4D, 0x23 },     // Virtual Key Code = VK_END, Hid Usage = 0x4D
            { 0x4E, 0x22 },     // Virtual Key Code = VK_NEXT, Hid Usage = 0x4E
            { 0x4F, 0x27 },     // Virtual Key Code = VK_RIGHT, Hid Usage = 0x4F
            { 0x50, 0x25 },     // Virtual Key Code = VK_LEFT, Hid Usage = 0x50
            { 0x51, 0x28 },     // Virtual Key Code = VK_DOWN, Hid Usage = 0x51
            { 0x52, 0x26 },     // Virtual Key Code = VK_UP, Hid Usage = 0x52
            { 0x53, 0x90 },     // Virtual Key Code = VK_NUMLOCK, Hid Usage = 0x53
            { 0x54, 0x6F },      // Virtual Key Code = VK_DIVIDE, Hid Usage = 0x54
            { 0x55, 0x6A },      // Virtual Key Code = VK_MULTIPLY, Hid Usage = 0x55
            { 0x56, 0x6D },      // Virtual Key Code = VK_SUBTRACT, Hid Usage = 0x56
            { 0x57, 0x6B },      // Virtual Key Code = VK_ADD, Hid Usage = 0x57
            { 0x58, 0xE1 },      // Virtual Key Code = VK_RETURN, Hid Usage = 0x58

            //  Keypad 1 to 0
            { 0x59, 0x61 },      // Virtual Key Code = VK_NUMPAD1, Hid Usage = 0x59
            { 0x5A, 0x62 },      // Virtual Key Code = VK_NUMPAD2, Hid Usage = 0x5A
            { 0x5B, 0x63 },      // Virtual Key Code = VK_NUMPAD3, Hid Usage = 0x5B
            { 0x5C, 0x64 },      // Virtual Key Code = VK_NUMPAD4, Hid Usage = 0x5C
            { 0x5D, 0x65 },      // Virtual Key Code = VK_NUMPAD5, Hid Usage = 0x5D
            { 0x5E, 0x66 },      // Virtual Key Code = VK_NUMPAD6, Hid Usage = 0x5E
            { 0x5F, 0x67 },      // Virtual Key Code = VK_NUMPAD7, Hid Usage = 0x5F
            { 0x60, 0x68 },      // Virtual Key Code = VK_NUMPAD8, Hid Usage = 0x60
            { 0x61, 0x69 },      // Virtual Key Code = VK_NUMPAD9, Hid Usage = 0x61
            { 0x62, 0x60 },      // Virtual Key Code = VK_NUMPAD0, Hid Usage = 0x62
            { 0x63, 0x6E },      // Virtual Key Code = VK_DECIMAL, Hid Usage = 0x63
            { 0x65, 0x5D },      // Virtual Key Code = VK_APPS, Hid Usage = 0x65
            { 0x70, 0xA2 },      // Virtual Key Code = VK_LCONTROL, Hid Usage = 0x70
            { 0x71, 0xA0 },      // Virtual Key Code = VK_LSHIFT, Hid Usage = 0x71
            { 0x72, 0xA4 },      // Virtual Key Code = VK_LMENU, Hid Usage = 0x72
            { 0x73, 0x5B },      // Virtual Key Code = VK_LWIN, Hid Usage = 0x73
            { 0x74, 0xA3 },      // Virtual Key Code = VK_RCONTROL, Hid Usage = 0x74
            { 0x75, 0xA1 },      // Virtual Key Code = VK_RSHIFT, Hid Usage = 0x75
            { 0x76, 0xA5 },      // Virtual Key Code = VK_RMENU, Hid Usage = 0x76
            { 0x77, 0x5C },      // Virtual Key Code = VK_RWIN, Hid Usage = 0x77
            { 0x81, 0x01 }      // Left Mouse button
        };

        /// <summary>
        /// The reverse of VirtualKeyCodeToHidUsageMapping2, keyed by the 16-bit usage.
        /// </summary>
        protected static Dictionary<UInt16, byte> HidUsageToVirtualKeyCodeMapping2 { get; } = new Dictionary<UInt16, byte>()
        {
            { 0xB5, 0xB0 },
            { 0xB6, 0xB1 },
            { 0xB7, 0xB2 },
            { 0xCD, 0xB3 },
            { 0xE2, 0xAD },
            { 0xE9, 0xAF },
            { 0xEA, 0xAE },
            { 0x183, 0xB5 },
            { 0x18A, 0xB4 },
            { 0x192, 0xB7 },
            { 0x194, 0xB6 },
            { 0x223, 0xAC },
            { 0x224, 0xA6 },
            { 0x225, 0xA7 },
            { 0x227, 0xA8 },
            { 0x22A, 0xAB }
        };
    }
}
