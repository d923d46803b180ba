/*
 * Writes, deletes and lists keyboard macros on a HID device by exchanging feature reports with it.
 * Macros live in numbered slots starting at 1, and slot 0 means "none" throughout. SaveMacro gets
 * a slot from the base class, packs the actions into the report's byte buffer with GetMacorData,
 * and writes the report. LoadMapping reads back which slots are in use and what each one is
 * called, and GetMacroBindingList counts how many key definitions call each macro. The static
 * tables convert virtual-key codes, HID usages and key positions in both directions; the encoder
 * reads only the two virtual-key-to-usage tables.
 */
using JalnovexCore;
using JalnovexCore.DataStruct;
using JalnovexCore.Enum;
using JalnovexCore.Exceptions;
using JalnovexCore.Interface;
using JalnovexCore.Util;
using System;
using System.Collections.Generic;

namespace ZensaLix.Hardwares.X17
{
    /// <summary>
    /// Device-specific macro support; slot lookup and creation (GetMacroIndex, CreateMacro,
    /// GetMacroName) and ExecuteReport come from MacroFunctionBase.
    /// </summary>
    public class X17Macro : MacroFunctionBase
    {
        /// <summary>
        /// Backing field for IsMacro; nothing in this class reads or sets it apart from the
        /// property.
        /// </summary>
        private bool _isMacro;

        /// <summary>
        /// Number of user macro slots this device reports to the base class.
        /// </summary>
        protected override byte UserMacroCount
        {
            get { return 32; }
        }

        public override bool IsMacro
        {
            get { return _isMacro; }
            set { _isMacro = value; }
        }

        /// <summary>
        /// Holds the pairs of VirtualKeyCodeToHidUsageMapping1 followed by those of
        /// VirtualKeyCodeToHidUsageMapping2 in one table, with ushort values so usages above 255
        /// (such as 387) fit; GetMacorData reads the two split tables instead.
        /// </summary>
        public Dictionary<byte, ushort> VirtualKeyCodToHidUsage = new Dictionary<byte, ushort>
        {
            { 65, 4},
            { 66, 5},
            { 67,6  },
            { 68,7  },
            { 69,8  },
            { 70,9  },
            { 71,10 },
            { 72,11 },
            { 73,12 },
            { 74,13 },
            { 75,14 },
            { 76,15 },
            { 77,16 },
            { 78,17 },
            { 79,18 },
            { 80,19 },
            { 81,20 },
            { 82,21 },
            { 83,22 },
            { 84,23 },
            { 85,24 },
            { 86,25 },
            { 87,26 },
            { 88,27 },
            { 89,28 },
            { 90,29 },
            { 49,30 },
            { 50,31 },
            { 51,32 },
            { 52,33 },
            { 53,34 },
            { 54,35 },
            { 55,36 },
            { 56,37 },
            { 57,38 },
            { 48,39 },
            { 13,40 },
            { 27,41 },
            { 8,42  },
            { 9,43  },
            { 32,44 },
            { 189,45},
            { 187,46},
            { 219, 47},
            { 221, 48},
            { 220, 49},
            { 186, 51},
            { 222, 52},
            { 192, 53},
            { 188, 54},
            { 190, 55},
            {191, 56},
            { 20, 57},
            { 112, 58},
            { 113, 59},
            {114, 60},
            { 115,61},
            {116, 62},
            { 117, 63},
            {118, 64},
            { 119, 65},
            { 120, 66},
            { 121, 67},
            {122, 68},
            { 123, 69},
            { 44, 70},
            { 145, 71},
            { 19, 72},
            {45, 73},
            { 36, 74},
            {33, 75},
            {46, 76},
            { 35, 77},
            { 34, 78},
            {39, 79},
            {37, 80},
            {40, 81},
            { 38, 82},
            { 144, 83},
            { 111, 84},
            {106, 85},
            {109, 86},
            { 107, 87},
            {225, 88},
            {97,  89},
            {98, 90},
            {99,91},
            { 100, 92},
            {101, 93},
            { 102, 94},
            {103,95},
            { 104,96},
            { 105, 97},
            {96, 98},
            {110, 99},
            { 93, 101},
            { 162, 112},
            { 160, 113},
            {164, 114},
            { 91, 115},
            {163, 116},
            { 161, 117},
            { 165, 118},
            { 92, 119},
            { 1, 129},
            { 176, 181},
            { 177, 182},
            { 178, 183},
            { 179, 205},
            { 173, 226},
            { 175, 233},
            { 174, 234},
            { 181, 387},
            { 180, 394},
            { 183, 402},
            { 182, 404},
            { 172, 547},
            { 166, 548},
            { 167, 549},
            { 168, 551},
            { 171, 554},
        };

        /// <summary>
        /// Passes all dependencies to the base class; the HidDevice used by
        /// ExecuteMacroUsbFeatureReport comes from there.
        /// </summary>
        public X17Macro(IMessageService messageService, IHidDevice hidDevice, Guid guid)
            : base(messageService, hidDevice, guid)
        {
            
        }

        /// <summary>
        /// Returns false when no slot can be found or created; otherwise the result of
        /// ExecuteReport on the filled report.
        /// </summary>
        public override bool SaveMacro(string name, List<MacroAction> actions)
        {
            // An existing macro with the same name is overwritten in place rather than given a
            // second slot.
            byte macroNumber = GetMacroIndex(name);
            // Slot numbers start at 1, so 0 is the only value below 1 and means the name is
            // unknown.
            if (macroNumber < 1)
            {
                // A second 0 means no slot could be allocated, so nothing is sent to the device.
                macroNumber = CreateMacro(name);
                if (macroNumber < 1)
                {
                    return false;
                }
            }

            // Fields are filled first and the checksum is computed last, after every value it is
            // computed from has been set.
            MacroUsbFeatureReport report = new MacroUsbFeatureReport();
            report.MacroNumber = macroNumber;
            // 0x02 is the direction used by both writes in this class (save and delete); the read
            // in LoadMapping uses 0x01.
            report.CommandDirection = 0x02;
            // Preset to Fail before sending, so a success value in this field can only come from
            // the device.
            report.ResponseCommand = ResponseCommand.Fail;
            report.SetMacroName(name);
            // 0x01 marks the slot as in use, which is the value LoadMapping looks for;
            // DoDeleteMacro writes 0xFF here instead.
            report.MacroStatusOfUse = 0x01;
            // The limit passed is one less than the buffer length, so the last byte of MacroData
            // is never written; the returned byte count becomes the stored length.
            report.LengthOfMacroData = GetMacorData(actions, report.MacroData, report.MacroData.Length - 1);
            report.CalculateCheckSum();
            return ExecuteReport(ref report, 150);
        }

        /// <summary>
        /// Encodes actions as a byte stream into macroData and returns how many bytes were written.
        /// Each action produces a 3-byte delay record followed by a variable-length action record.
        /// If a record does not fit, MacroFullException stops encoding and the length so far is
        /// returned, so a macro that is too long is cut short rather than rejected.
        /// </summary>
        protected static ushort GetMacorData(List<MacroAction> actions, byte[] macroData, int maximumMacorDataLength)
        {
            // ushort because the count is stored in LengthOfMacroData and also serves as the write
            // index.
            ushort dataSize = 0;

            // The try wraps the whole loop so that throwing MacroFullException from inside any
            // action case ends all encoding at once.
            try
            {
                // A null list throws NullReferenceException here, which the second catch rethrows.
                for (int i = 0; i < actions.Count; i++)
                {
                    // Checks room only for the delay record; each action case below checks again
                    // for its own bytes.
                    if (dataSize + 3 > maximumMacorDataLength)
                    {
                        break;
                    }

                    var action = actions[i];

                    // Every action starts with a delay record: 0x01, then a 16-bit value, low byte
                    // first.
                    if (action.TimeSpan.TotalMilliseconds > 0)
                    {
                        // A delay of exactly 1 ms is stored as the value 0 (bytes 01 00 00),
                        // unlike the doubling used for longer delays.
                        if (action.TimeSpan.TotalMilliseconds == 1)
                        {
                            macroData[dataSize] = 0x01;
                            dataSize++;
                            // The delay is a double, so % and / give fractional results that the
                            // byte cast truncates.
                            macroData[dataSize] = (byte)((action.TimeSpan.TotalMilliseconds - 1) % 256);
                            dataSize++;
                            macroData[dataSize] = (byte)((action.TimeSpan.TotalMilliseconds - 1) / 256);
                            dataSize++;
                        }
                        else
                        {
                            // This second limit applies only to delays longer than 1 ms; at 964 or
                            // more bytes written, encoding ends without writing this action.
                            if (dataSize >= 964)
                            {
                                break;
                            }

                            macroData[dataSize] = 0x01;
                            dataSize++;
                            // Longer delays are stored as 2*ms - 1. For 100 ms that is 199, giving
                            // 01 C7 00; for 300 ms it is 599, giving 87 (599 % 256) and 2 (2.33
                            // truncated), so 01 57 02.
                            macroData[dataSize] = (byte)((action.TimeSpan.TotalMilliseconds * 2 - 1) % 256);
                            dataSize++;
                            macroData[dataSize] = (byte)((action.TimeSpan.TotalMilliseconds * 2 - 1) / 256);
                            dataSize++;
                        }
                    }
                    else
                    {
                        // A zero or negative delay is written as the value 1 (bytes 01 01 00),
                        // which is one more than the value stored for a 1 ms delay.
                        macroData[dataSize] = 0x01;
                        dataSize++;
                        macroData[dataSize] = 0x01;
                        dataSize++;
                        macroData[dataSize] = 0x00;
                        dataSize++;
                    }

                    // Action types not listed here, and keys missing from both tables, leave only
                    // the delay record for that action.
                    switch (action.MacroActionType)
                    {
                        // Writes five fixed bytes that start with the same 0x80 lead byte as the
                        // move record below; no coordinates are taken from the action.
                        case MacroActionTypeEnum.MouseLeftClickDown:
                            {
                                // The test is strict: five bytes must fit with room to spare below
                                // the limit, or encoding stops here and the delay record just
                                // written stays in the output.
                                if ((dataSize + 5) < maximumMacorDataLength)
                                {
                                    macroData[dataSize] = 0x80;
                                    dataSize++;
                                    macroData[dataSize] = 0xD0;
                                    dataSize++;
                                    macroData[dataSize] = 0x8A;
                                    dataSize++;
                                    macroData[dataSize] = 0xD0;
                                    dataSize++;
                                    macroData[dataSize] = 0x8A;
                                    dataSize++;
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }
                            break;
                        // A right-button press is encoded with the same record as a move, using
                        // the action's X and Y.
                        case MacroActionTypeEnum.MouseRightClickDown:
                        case MacroActionTypeEnum.MouseMove:
                            {
                                // The move record is 0x80 followed by X and Y, each as two bytes
                                // with the low byte first.
                                if ((dataSize + 5) < maximumMacorDataLength)
                                {
                                    macroData[dataSize] = 0x80;
                                    dataSize++;
                                    // For example, X = 300 (0x012C) gives the bytes 2C 01.
                                    macroData[dataSize] = (byte)(action.X & 0x00FF);
                                    dataSize++;
                                    macroData[dataSize] = (byte)((action.X >> 8) & 0x00FF);
                                    dataSize++;
                                    macroData[dataSize] = (byte)(action.Y & 0x00FF);
                                    dataSize++;
                                    macroData[dataSize] = (byte)((action.Y >> 8) & 0x00FF);
                                    dataSize++;
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }
                            break;
                        // A button press is one byte: 0x7A for left, 0x7B for right and 0x7C for
                        // middle.
                        case MacroActionTypeEnum.MouseClickDown:
                            {
                                if ((dataSize + 1) < maximumMacorDataLength)
                                {
                                    // Only the three DOWN members are matched; any other value
                                    // writes no button byte after the delay record.
                                    switch (action.Win32MouseKeys)
                                    {
                                        case Win32MouseKeys.MOUSEEVENTF_LEFTDOWN:
                                            macroData[dataSize] = 0x7A;
                                            dataSize++;
                                            break;
                                        case Win32MouseKeys.MOUSEEVENTF_RIGHTDOWN:
                                            macroData[dataSize] = 0x7B;
                                            dataSize++;
                                            break;
                                        case Win32MouseKeys.MOUSEEVENTF_MIDDLEDOWN:
                                            macroData[dataSize] = 0x7C;
                                            dataSize++;
                                            break;
                                    }
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }
                            break;
                        // A release writes the press code with the high bit set (0x7A | 0x80 =
                        // 0xFA), the same rule that key releases follow.
                        case MacroActionTypeEnum.MouseClickUp:
                            {
                                if ((dataSize + 1) < maximumMacorDataLength)
                                {
                                    // The release is also matched against the DOWN members, so the
                                    // action holds the press flag of the button being released.
                                    switch (action.Win32MouseKeys)
                                    {
                                        case Win32MouseKeys.MOUSEEVENTF_LEFTDOWN:
                                            macroData[dataSize] = 0xFA;
                                            dataSize++;
                                            break;
                                        case Win32MouseKeys.MOUSEEVENTF_RIGHTDOWN:
                                            macroData[dataSize] = 0xFB;
                                            dataSize++;
                                            break;
                                        case Win32MouseKeys.MOUSEEVENTF_MIDDLEDOWN:
                                            macroData[dataSize] = 0xFC;
                                            dataSize++;
                                            break;
                                    }
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }
                            break;
                        // The wheel record is one byte, and only the sign of Delta is kept: 0xF8
                        // for a positive Delta and 0x78 for zero or negative, so the size of each
                        // step is lost.
                        case MacroActionTypeEnum.MouseWheel:
                            {
                                if ((dataSize + 1) < maximumMacorDataLength)
                                {
                                    if (action.Delta > 0)
                                    {
                                        macroData[dataSize] = 0xF8;
                                        dataSize++;
                                    }
                                    else
                                    {
                                        macroData[dataSize] = 0x78;
                                        dataSize++;
                                    }
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }
                            break;
                        // Key presses are looked up first in the one-byte usage table and only
                        // then in the wide one.
                        case MacroActionTypeEnum.KeyDown:
                            {
                                // For example, the virtual-key code 65 maps to usage 4 in the
                                // first table and is written as the single byte 0x04.
                                var key = action.VisualKeyCode;
                                if (VirtualKeyCodeToHidUsageMapping1.ContainsKey(key))
                                {
                                    if ((dataSize + 1) < maximumMacorDataLength)
                                    {
                                        macroData[dataSize] = VirtualKeyCodeToHidUsageMapping1[key];
                                        dataSize++;
                                    }
                                    else
                                    {
                                        throw new MacroFullException();
                                    }
                                }
                                else if (VirtualKeyCodeToHidUsageMapping2.ContainsKey(key))
                                {
                                    // A key from the second table is written as 0x03 followed by a
                                    // 16-bit usage, low byte first; the single-byte form cannot
                                    // hold values such as 387.
                                    if ((dataSize + 3) < maximumMacorDataLength)
                                    {
                                        ushort hidUsage = VirtualKeyCodeToHidUsageMapping2[key];

                                        // For example, code 181 maps to usage 387 (0x0183) and is
                                        // written as 03 83 01.
                                        macroData[dataSize] = 0x03;
                                        dataSize++;
                                        macroData[dataSize] = (byte)(hidUsage & 0x00FF);
                                        dataSize++;
                                        macroData[dataSize] = (byte)((hidUsage >> 8) & 0x00FF);
                                        dataSize++;
                                    }
                                    else
                                    {
                                        throw new MacroFullException();
                                    }
                                }
                            }
                            break;
                        // Releases use the same two tables, looked up in the same order as in
                        // KeyDown.
                        case MacroActionTypeEnum.KeyUp:
                            {
                                var key = action.VisualKeyCode;
                                if (VirtualKeyCodeToHidUsageMapping1.ContainsKey(key))
                                {
                                    // Key-up sets the high bit on the usage, so A's release is
                                    // 0x04 | 0x80 = 0x84.
                                    if ((dataSize + 1) < maximumMacorDataLength)
                                    {
                                        // Usage 129 (0x81) already has the high bit set, so for
                                        // code 1 the release byte 0x81 is the same as the press
                                        // byte.
                                        macroData[dataSize] = (byte)((ushort)(VirtualKeyCodeToHidUsageMapping1[key]) | 0x80);
                                        dataSize++;
                                    }
                                    else
                                    {
                                        throw new MacroFullException();
                                    }
                                }
                                else if (VirtualKeyCodeToHidUsageMapping2.ContainsKey(key))
                                {
                                    if ((dataSize + 3) < maximumMacorDataLength)
                                    {
                                        // A wide-usage key is released by writing usage 0 (03 00
                                        // 00), whatever key was pressed.
                                        macroData[dataSize] = 0x03;
                                        dataSize++;
                                        macroData[dataSize] = 0x00;
                                        dataSize++;
                                        macroData[dataSize] = 0x00;
                                        dataSize++;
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
            catch (MacroFullException) { }
            catch (System.Exception) { throw; }

            // MacroFullException is swallowed so the count of bytes already written is returned;
            // any other exception is rethrown unchanged. When a record does not fit, its delay
            // record has already been counted.
            return dataSize;
        }

        /// <summary>
        /// Fills both dictionaries from the device. Only the name is checked for duplicates, so the
        /// caller must pass dictionaries that are empty or in step with each other; a slot number
        /// already in macroNamesMapping would make Add throw.
        /// </summary>
        protected override void LoadMapping(Dictionary<byte, string> macroNamesMapping, Dictionary<string, byte> macroIndexsMapping)
        {
            // If this status read fails, both dictionaries are left as they were passed in.
            MacroStatusFeatureReport report = new MacroStatusFeatureReport();
            if (ExecuteMacroUsbFeatureReport(ref report, 5))
            {
                // Array index 0 is slot 1, so the slot number is the index plus one.
                for (int macroIndex = 0; macroIndex < report.MacroStatusOfUse.Length; macroIndex++)
                {
                    // Only slots whose status byte is 0x01 are read; DoDeleteMacro sets a slot's
                    // status to 0xFF.
                    if (report.MacroStatusOfUse[macroIndex] == 0x01)
                    {
                        byte currentMacroIndex = (byte)(macroIndex + 1);
                        MacroUsbFeatureReport detailReport = new MacroUsbFeatureReport();
                        // 0x01 is the read direction; only the slot number is set before the
                        // report is sent.
                        detailReport.CommandDirection = 0x01;
                        detailReport.MacroNumber = currentMacroIndex;
                        // The detail report is used only if the transfer succeeded and the device
                        // also reported Success; otherwise that slot is skipped.
                        if (ExecuteMacroUsbFeatureReport(ref detailReport, 10) && detailReport.ResponseCommand == ResponseCommand.Success)
                        {
                            string macroName = string.Empty;
                            detailReport.GetMacroName(ref macroName);
                            // The name is stored in a fixed-width field, so the NUL padding is
                            // removed before the name is used as a key.
                            macroName = macroName.Replace("\0", string.Empty);

                            // If two slots share a name, the lower-numbered slot wins, and the
                            // later slot does not appear in either dictionary.
                            if (!macroIndexsMapping.ContainsKey(macroName))
                            {
                                macroIndexsMapping.Add(macroName, currentMacroIndex);
                                macroNamesMapping.Add(currentMacroIndex, macroName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the report by ref, and callers read its fields afterwards as the device's answer;
        /// timeSpan is passed through unchanged.
        /// </summary>
        private bool ExecuteMacroUsbFeatureReport<T>(ref T report, int timeSpan)
        {
            return HidDevice.SetAndGetFeature<T>(ref report, timeSpan);
        }

        /// <summary>
        /// Returns, for each macro name, how many key definitions call it. The primary and
        /// secondary definitions of one key are counted separately, so a macro bound as both on one
        /// key counts 2.
        /// </summary>
        protected override Dictionary<string, byte> GetMacroBindingList()
        {
            Dictionary<string, byte> macroBindingList = new Dictionary<string, byte>();
            // Every key position is queried one report at a time, so this makes as many device
            // round trips as the enum has members, minus the sentinel.
            foreach (Defines.LedKeyPosition keypos in System.Enum.GetValues(typeof(Defines.LedKeyPosition)))
            {
                // MAX_COUNT is the enum's count marker rather than a real key, so it is skipped.
                if (keypos != Defines.LedKeyPosition.MAX_COUNT)
                {
                    KeyFunctionRamFeatureReport keyFunctionFeatureReport = new KeyFunctionRamFeatureReport(keypos);

                    // A key whose report cannot be read is skipped silently and adds nothing to
                    // any count.
                    if (ExecuteReport(ref keyFunctionFeatureReport, 5))
                    {
                        // PrimaryKeyDefine
                        if (keyFunctionFeatureReport.PrimaryKeyDefine.Function == Defines.KeyFunction.MacroFunction)
                        {
                            // Parameter1 holds the macro slot number, and the base class turns it
                            // into the name used as the dictionary key.
                            var macroName = GetMacroName(keyFunctionFeatureReport.PrimaryKeyDefine.Parameter1);
                            if (macroBindingList.ContainsKey(macroName))
                            {
                                macroBindingList[macroName]++;
                            }
                            else
                            {
                                macroBindingList.Add(macroName, 1);
                            }
                        }

                        // SecondaryKeyDefine
                        if (keyFunctionFeatureReport.SecondaryKeyDefine.Function == Defines.KeyFunction.MacroFunction)
                        {
                            var macroName = GetMacroName(keyFunctionFeatureReport.SecondaryKeyDefine.Parameter1);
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

            return macroBindingList;
        }

        /// <summary>
        /// Slot 0 is never sent to the device and returns false. For any other slot, the result of
        /// ExecuteReport is returned.
        /// </summary>
        protected override bool DoDeleteMacro(byte macroIndex)
        {
            if (macroIndex > 0)
            {
                MacroUsbFeatureReport report = new MacroUsbFeatureReport();
                report.CommandDirection = 0x02;
                report.ResponseCommand = ResponseCommand.Fail;
                // 0xFF marks the slot as no longer in use; no name or data is written, only the
                // slot number and status.
                report.MacroStatusOfUse = 0xFF;
                report.MacroNumber = macroIndex;
                report.CalculateCheckSum();
                return ExecuteReport(ref report, 150);
            }
            return false;
        }

        /// <summary>
        /// Maps physical key positions (1 to 115) to HID usages. For example, position 1 maps to
        /// usage 41 and position 67 to usage 4.
        /// </summary>
        protected static Dictionary<byte, byte> KeyPositionToHidUsageMapping { get; } = new Dictionary<byte, byte>()
        {
            { 1, 41 },
            { 2, 58 },
            { 3, 59 },
            { 4, 60 },
            { 5, 61 },
            { 6, 62 },
            { 7, 63 },
            { 8, 64 },
            { 9, 65 },
            { 10, 66 },
            { 11, 67 },
            { 12, 68 },
            { 13, 69 },
            { 14, 70 },
            { 15, 71 },
            { 16, 72 },
            { 17, 183 },
            { 18, 182 },
            { 19, 205 },
            { 20, 181 },
            { 21, 165 },
            { 22, 53 },
            { 23, 30 },
            { 24, 31 },
            { 25, 32 },
            { 26, 33 },
            { 27, 34 },
            { 28, 35 },
            { 29, 36 },
            { 30, 37 },
            { 31, 38 },
            { 32, 39 },
            { 33, 45 },
            { 34, 46 },
            { 35, 42 },
            { 36, 73 },
            { 37, 74 },
            { 38, 75 },
            { 39, 83 },
            { 40, 84 },
            { 41, 85 },
            { 42, 86 },
            { 43, 166 },
            { 44, 43 },
            { 45, 20 },
            { 46, 26 },
            { 47, 8 },
            { 48, 21 },
            { 49, 23 },
            { 50, 28 },
            { 51, 24 },
            { 52, 12 },
            { 53, 18 },
            { 54, 19 },
            { 55, 47 },
            { 56, 48 },
            { 57, 49 },
            { 58, 76 },
            { 59, 77 },
            { 60, 78 },
            { 61, 95 },
            { 62, 96 },
            { 63, 97 },
            { 64, 87 },
            { 65, 167 },
            { 66, 57 },
            { 67, 4 },
            { 68, 22 },
            { 69, 7 },
            { 70, 9 },
            { 71, 10 },
            { 72, 11 },
            { 73, 13 },
            { 74, 14 },
            { 75, 15 },
            { 76, 51 },
            { 77, 52 },
            { 78, 40 },
            { 79, 92 },
            { 80, 93 },
            { 81, 94 },
            { 82, 168 },
            { 83, 113 },
            { 84, 29 },
            { 85, 27 },
            { 86, 6 },
            { 87, 25 },
            { 88, 5 },
            { 89, 17 },
            { 90, 16 },
            { 91, 54 },
            { 92, 55 },
            { 93, 56 },
            { 94, 117 },
            { 95, 170 },
            { 96, 82 },
            { 97, 171 },
            { 98, 89 },
            { 99, 90 },
            { 100, 91 },
            { 101, 88 },
            { 102, 169 },
            { 103, 112 },
            { 104, 115 },
            { 105, 114 },
            { 106, 44 },
            { 107, 118 },
            { 108, 119 },
            { 109, 101 },
            { 110, 116 },
            { 111, 80 },
            { 112, 81 },
            { 113, 79 },
            { 114, 98 },
            { 115, 99 },
        };

        /// <summary>
        /// Reverse lookup of KeyPositionToHidUsageMapping: for example, usage 41 maps back to
        /// position 1 and usage 4 to position 67.
        /// </summary>
        protected static Dictionary<byte, byte> HidUsageToKeyPositionMapping { get; } = new Dictionary<byte, byte>()
        {
            { 41,1 },
            { 58,2 },
            { 59,3 },
            { 60,4 },
            { 61,5 },
            { 62,6 },
            { 63,7 },
            { 64,8 },
            { 65,9 },
            { 66,10 },
            { 67,11 },
            { 68,12 },
            { 69,13 },
            { 70,14 },
            { 71,15 },
            { 72,16 },
            { 183,17 },
            { 182,18 },
            { 205,19 },
            { 181,20 },
            { 165,21 },
            { 53,22 },
            { 30,23 },
            { 31,24 },
            { 32,25 },
            { 33,26 },
            { 34,27 },
            { 35,28 },
            { 36,29 },
            { 37,30 },
            { 38,31 },
            { 39,32 },
            { 45,33 },
            { 46,34 },
            { 42,35 },
            { 73,36 },
            { 74,37 },
            { 75,38 },
            { 83,39 },
            { 84,40 },
            { 85,41 },
            { 86,42 },
            { 166,43 },
            { 43,44 },
            { 20,45 },
            { 26,46 },
            { 8,47 },
            { 21,48 },
            { 23,49 },
            { 28,50 },
            { 24,51 },
            { 12,52 },
            { 18,53 },
            { 19,54 },
            { 47,55 },
            { 48,56 },
            { 49,57 },
            { 76,58 },
            { 77,59 },
            { 78,60 },
            { 95,61 },
            { 96,62 },
            { 97,63 },
            { 87,64 },
            { 167,65 },
            { 57,66 },
            { 4,67 },
            { 22,68 },
            { 7,69 },
            { 9,70 },
            { 10,71 },
            { 11,72 },
            { 13,73 },
            { 14,74 },
            { 15,75 },
            { 51,76 },
            { 52,77 },
            { 40,78 },
            { 92,79 },
            { 93,80 },
            { 94,81 },
            { 168,82 },
            { 113,83 },
            { 29,84 },
            { 27,85 },
            { 6,86 },
            { 25,87 },
            { 5,88 },
            { 17,89 },
            { 16,90 },
            { 54,91 },
            { 55,92 },
            { 56,93 },
            { 117,94 },
            { 170,95 },
            { 82,96 },
            { 171,97 },
            { 89,98 },
            { 90,99 },
            { 91,100 },
            { 88,101 },
            { 169,102 },
            { 112,103 },
            { 115,104 },
            { 114,105 },
            { 44,106 },
            { 118,107 },
            { 119,108 },
            { 101,109 },
            { 116,110 },
            { 80,111 },
            { 81,112 },
            { 79,113 },
            { 98,114 },
            { 99,115 },
        };

        /// <summary>
        /// Virtual-key codes whose usage fits in one byte; GetMacorData writes these as a single
        /// byte, and as the same byte with 0x80 added on release.
        /// </summary>
        protected static Dictionary<byte, byte> VirtualKeyCodeToHidUsageMapping1 { get; } = new Dictionary<byte, byte>()
        {
            { 65, 4},
            { 66, 5},
            { 67, 6},
            { 68, 7},
            { 69, 8},
            { 70, 9},
            { 71, 10},
            { 72, 11},
            { 73, 12},
            { 74, 13},
            { 75, 14},
            { 76, 15},
            { 77, 16},
            { 78, 17},
            { 79, 18},
            { 80, 19},
            { 81, 20},
            { 82, 21},
            { 83, 22},
            { 84, 23},
            { 85, 24},
            { 86, 25},
            { 87, 26},
            { 88, 27},
            { 89, 28},
            { 90, 29},
            { 49, 30},
            { 50, 31},
            { 51, 32},
            { 52, 33},
            { 53, 34},
            { 54, 35},
            { 55, 36},
            { 56, 37},
            { 57, 38},
            { 48, 39},
            { 13, 40},
            { 27, 41},
            { 8, 42},
            { 9, 43},
            { 32, 44},
            { 189, 45},
            { 187, 46},
            { 219, 47},
            { 221, 48},
            { 220, 49},
            { 186, 51},
            { 222, 52},
            { 192, 53},
            { 188, 54},
            { 190, 55},
            { 191, 56},
            { 20, 57},
            { 112, 58},
            { 113, 59},
            { 114, 60},
            { 115, 61},
            { 116, 62},
            { 117, 63},
            { 118, 64},
            { 119, 65},
            { 120, 66},
            { 121, 67},
            { 122, 68},
            { 123, 69},
            { 44, 70},
            { 145, 71},
            { 19, 72},
            { 45, 73},
            { 36, 74},
            { 33, 75},
            { 46, 76},
            { 35, 77},
            { 34, 78},
            { 39, 79},
            { 37, 80},
            { 40, 81},
            { 38, 82},
            { 144, 83},
            { 111, 84},
            { 106, 85},
            { 109, 86},
            { 107, 87},
            { 225, 88},
            { 97, 89},
            { 98, 90},
            { 99, 91},
            { 100, 92},
            { 101, 93},
            { 102, 94},
            { 103, 95},
            { 104, 96},
            { 105, 97},
            { 96, 98},
            { 110, 99},
            { 93, 101},
            { 162, 112},
            { 160, 113},
            { 164, 114},
            { 91, 115},
            { 163, 116},
            { 161, 117},
            { 165, 118},
            { 92, 119},
            { 1, 129},
        };

        /// <summary>
        /// Virtual-key codes whose usages need 16 bits (several exceed 255); GetMacorData writes
        /// these as the 3-byte record starting with 0x03.
        /// </summary>
        protected static Dictionary<byte, ushort> VirtualKeyCodeToHidUsageMapping2 { get; } = new Dictionary<byte, ushort>()
        {
            { 176, 181},
            { 177, 182},
            { 178, 183},
            { 179, 205},
            { 173, 226},
            { 175, 233},
            { 174, 234},
            { 181, 387},
            { 180, 394},
            { 183, 402},
            { 182, 404},
            { 172, 547},
            { 166, 548},
            { 167, 549},
            { 168, 551},
            { 171, 554},
        };

        /// <summary>
        /// Reverse of VirtualKeyCodeToHidUsageMapping1, turning one-byte usages back into
        /// virtual-key codes; for example, 4 maps to 65.
        /// </summary>
        protected static Dictionary<byte, byte> HidUsageToVirtualKeyCodeMapping1 { get; } = new Dictionary<byte, byte>()
        {
            {4 ,65},
            {5 ,66},
            {6 ,67},
            {7 ,68},
            {8 ,69},
            {9 ,70},
            {10 ,71},
            {11 ,72},
            {12 ,73},
            {13 ,74},
            {14 ,75},
            {15 ,76},
            {16 ,77},
            {17 ,78},
            {18 ,79},
            {19 ,80},
            {20 ,81},
            {21 ,82},
            {22 ,83},
            {23 ,84},
            {24 ,85},
            {25 ,86},
            {26 ,87},
            {27 ,88},
            {28 ,89},
            {29 ,90},
            {30 ,49},
            {31 ,50},
            {32 ,51},
            {33 ,52},
            {34 ,53},
            {35 ,54},
            {36 ,55},
            {37 ,56},
            {38 ,57},
            {39 ,48},
            {40 ,13},
            {41 ,27},
            {42 ,8},
            {43 ,9},
            {44 ,32},
            {45 ,189},
            {46 ,187},
            {47 ,219},
            {48 ,221},
            {49 ,220},
            {51 ,186},
            {52 ,222},
            {53 ,192},
            {54 ,188},
            {55 ,190},
            {56 ,191},
            {57 ,20},
            {58 ,112},
            {59 ,113},
            {60 ,114},
            {61 ,115},
            {62 ,116},
            {63 ,117},
            {64 ,118},
            {65 ,119},
            {66 ,120},
            {67 ,121},
            {68 ,122},
            {69 ,123},
            {70 ,44},
            {71 ,145},
            {72 ,19},
            {73 ,45},
            {74 ,36},
            {75 ,33},
            {76 ,46},
            {77 ,35},
            {78 ,34},
            {79 ,39},
            {80 ,37},
            {81 ,40},
            {82 ,38},
            {83 ,144},
            {84 ,111},
            {85 ,106},
            {86 ,109},
            {87 ,107},
            {88 ,225},
            {89 ,97},
            {90 ,98},
            {91 ,99},
            {92 ,100},
            {93 ,101},
            {94 ,102},
            {95 ,103},
            {96 ,104},
            {97 ,105},
            {98 ,96},
            {99 ,110},
            {101 ,93},
            {112 ,162},
            {113 ,160},
            {114 ,164},
            {115 ,91},
            {116 ,163},
            {117 ,161},
            {118 ,165},
            {119 ,92},
            {129 ,1},
        };

        /// <summary>
        /// Reverse of VirtualKeyCodeToHidUsageMapping2, keyed by ushort because usages such as 554
        /// do not fit in a byte.
        /// </summary>
        protected static Dictionary<ushort, byte> HidUsageToVirtualKeyCodeMapping2 { get; } = new Dictionary<ushort, byte>()
        {
            {181, 176},
            {182, 177},
            {183, 178},
            {205, 179},
            {226, 173},
            {233, 175},
            {234, 174},
            {387, 181},
            {394, 180},
            {402, 183},
            {404, 182},
            {547, 172},
            {548, 166},
            {549, 167},
            {551, 168},
            {554, 171},
        };
    }
}
