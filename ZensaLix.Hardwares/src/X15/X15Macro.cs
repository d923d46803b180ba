/*
 * Stores keyboard and mouse macros on an X15 device through HID feature reports: it encodes
 * recorded actions into the device's macro byte format, writes and deletes macro slots, reads back
 * slot names, and counts keys bound to each macro. SaveMacro finds or creates a slot through the
 * base class, fills a MacroUsbFeatureReport whose data bytes come from GetMacorData, checksums it
 * and sends it. LoadMapping asks for a status report of used slots, reads each used slot and fills
 * the caller's name and index dictionaries. GetMacroBindingList reads every key's function report
 * and counts macro bindings by name. Static tables translate between virtual key codes, key
 * positions and HID usages.
 */
using JalnovexCore.DataStruct;
using ZensaLix.Hardwares.X15.Defines;
using System;
using System.Collections.Generic;
using System.Threading;
using JalnovexCore.Enum;

namespace ZensaLix.Hardwares.X15
{
    /// <summary>
    /// Device-specific macro support built on MacroFunctionBase, which supplies the slot lookup,
    /// slot creation, name lookup and report execution used here.
    /// </summary>
    public class X15Macro : MacroFunctionBase
    {
        /// <summary>
        /// Capacity reported to the base class: 32 user macro slots.
        /// </summary>
        protected override byte UserMacroCount { get => 32; }

        /// <summary>
        /// Backing field for IsMacro; nothing in this class reads or sets it apart from the
        /// property.
        /// </summary>
        private bool _isMacro;

        public override bool IsMacro { get => _isMacro; set => _isMacro = value; }

        /// <summary>
        /// Public instance table mapping virtual key codes to usages with ushort values, so it
        /// holds the one-byte and two-byte usages together. In decimal, its pairs match those of
        /// VirtualKeyCodeToHidUsageMapping1 followed by VirtualKeyCodeToHidUsageMapping2.
        /// GetMacorData does not use it; it uses the split static tables instead.
        /// </summary>
        public Dictionary<byte, ushort> VirtualKeyCodToHidUsage = new Dictionary<byte, ushort>()
        {
        { 65, 4 },
{ 66, 5 },
{ 67, 6 },
{ 68, 7 },
{ 69, 8 },
{ 70, 9 },
{ 71, 10 },
{ 72, 11 },
{ 73, 12 },
{ 74, 13 },
{ 75, 14 },
{ 76, 15 },
{ 77, 16 },
{ 78, 17 },
{ 79, 18 },
{ 80, 19 },
{ 81, 20 },
{ 82, 21 },
{ 83, 22 },
{ 84, 23 },
{ 85, 24 },
{ 86, 25 },
{ 87, 26 },
{ 88, 27 },
{ 89, 28 },
{ 90, 29 },
{ 49, 30 },
{ 50, 31 },
{ 51, 32 },
{ 52, 33 },
{ 53, 34 },
{ 54, 35 },
{ 55, 36 },
{ 56, 37 },
{ 57, 38 },
{ 48, 39 },
{ 13, 40 },
{ 27, 41 },
{ 8, 42 },
{ 9, 43 },
{ 32, 44 },
{ 189, 45 },
{ 187, 46 },
{ 219, 47 },
{ 221, 48 },
{ 220, 49 },
{ 186, 51 },
{ 222, 52 },
{ 192, 53 },
{ 188, 54 },
{ 190, 55 },
{ 191, 56 },
{ 20, 57 },
{ 112, 58 },
{ 113, 59 },
{ 114, 60 },
{ 115, 61 },
{ 116, 62 },
{ 117, 63 },
{ 118, 64 },
{ 119, 65 },
{ 120, 66 },
{ 121, 67 },
{ 122, 68 },
{ 123, 69 },
{ 44, 70 },
{ 145, 71 },
{ 19, 72 },
{ 45, 73 },
{ 36, 74 },
{ 33, 75 },
{ 46, 76 },
{ 35, 77 },
{ 34, 78 },
{ 39, 79 },
{ 37, 80 },
{ 40, 81 },
{ 38, 82 },
{ 144, 83 },
{ 111, 84 },
{ 106, 85 },
{ 109, 86 },
{ 107, 87 },
{ 225, 88 },
{ 97, 89 },
{ 98, 90 },
{ 99, 91 },
{ 100, 92 },
{ 101, 93 },
{ 102, 94 },
{ 103, 95 },
{ 104, 96 },
{ 105, 97 },
{ 96, 98 },
{ 110, 99 },
{ 93, 101 },
{ 162, 112 },
{ 160, 113 },
{ 164, 114 },
{ 91, 115 },
{ 163, 116 },
{ 161, 117 },
{ 165, 118 },
{ 92, 119 },
{ 1, 129 },
{ 176, 181 },
{ 177, 182 },
{ 178, 183 },
{ 179, 205 },
{ 173, 226 },
{ 175, 233 },
{ 174, 234 },
{ 181, 387 },
{ 180, 394 },
{ 183, 402 },
{ 182, 404 },
{ 172, 547 },
{ 166, 548 },
{ 167, 549 },
{ 168, 551 },
{ 171, 554 },
        };

        /// <summary>
        /// Maps key positions 1 to 115 to one-byte HID usages. HidUsageToKeyPositionMapping below
        /// lists the same pairs in reverse, so the two tables must be edited together.
        /// </summary>
        protected static Dictionary<byte, byte> KeyPositionToHidUsageMapping { get; } = new Dictionary<byte, byte>()
        { { 1, 41 },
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
{ 115, 99 }, };

        /// <summary>
        /// Reverse of KeyPositionToHidUsageMapping, with usage as the key and position as the
        /// value.
        /// </summary>
        protected static Dictionary<byte, byte> HidUsageToKeyPositionMapping { get; } = new Dictionary<byte, byte>()
        { { 41, 1 },
{ 58, 2 },
{ 59, 3 },
{ 60, 4 },
{ 61, 5 },
{ 62, 6 },
{ 63, 7 },
{ 64, 8 },
{ 65, 9 },
{ 66, 10 },
{ 67, 11 },
{ 68, 12 },
{ 69, 13 },
{ 70, 14 },
{ 71, 15 },
{ 72, 16 },
{ 183, 17 },
{ 182, 18 },
{ 205, 19 },
{ 181, 20 },
{ 165, 21 },
{ 53, 22 },
{ 30, 23 },
{ 31, 24 },
{ 32, 25 },
{ 33, 26 },
{ 34, 27 },
{ 35, 28 },
{ 36, 29 },
{ 37, 30 },
{ 38, 31 },
{ 39, 32 },
{ 45, 33 },
{ 46, 34 },
{ 42, 35 },
{ 73, 36 },
{ 74, 37 },
{ 75, 38 },
{ 83, 39 },
{ 84, 40 },
{ 85, 41 },
{ 86, 42 },
{ 166, 43 },
{ 43, 44 },
{ 20, 45 },
{ 26, 46 },
{ 8, 47 },
{ 21, 48 },
{ 23, 49 },
{ 28, 50 },
{ 24, 51 },
{ 12, 52 },
{ 18, 53 },
{ 19, 54 },
{ 47, 55 },
{ 48, 56 },
{ 49, 57 },
{ 76, 58 },
{ 77, 59 },
{ 78, 60 },
{ 95, 61 },
{ 96, 62 },
{ 97, 63 },
{ 87, 64 },
{ 167, 65 },
{ 57, 66 },
{ 4, 67 },
{ 22, 68 },
{ 7, 69 },
{ 9, 70 },
{ 10, 71 },
{ 11, 72 },
{ 13, 73 },
{ 14, 74 },
{ 15, 75 },
{ 51, 76 },
{ 52, 77 },
{ 40, 78 },
{ 92, 79 },
{ 93, 80 },
{ 94, 81 },
{ 168, 82 },
{ 113, 83 },
{ 29, 84 },
{ 27, 85 },
{ 6, 86 },
{ 25, 87 },
{ 5, 88 },
{ 17, 89 },
{ 16, 90 },
{ 54, 91 },
{ 55, 92 },
{ 56, 93 },
{ 117, 94 },
{ 170, 95 },
{ 82, 96 },
{ 171, 97 },
{ 89, 98 },
{ 90, 99 },
{ 91, 100 },
{ 88, 101 },
{ 169, 102 },
{ 112, 103 },
{ 115, 104 },
{ 114, 105 },
{ 44, 106 },
{ 118, 107 },
{ 119, 108 },
{ 101, 109 },
{ 116, 110 },
{ 80, 111 },
{ 81, 112 },
{ 79, 113 },
{ 98, 114 },
{ 99, 115 }, };

        /// <summary>
        /// Keys whose usage fits in one byte. GetMacorData writes a press as that single byte and a
        /// release as the byte with the high bit set. This works because the values are small
        /// enough to leave the high bit free to mark a release.
        /// </summary>
        protected static Dictionary<byte, byte> VirtualKeyCodeToHidUsageMapping1 { get; } = new Dictionary<byte, byte>()
        {
        { 0x41, 4 },
{ 0x42, 5 },
{ 0x43, 6 },
{ 0x44, 7 },
{ 0x45, 8 },
{ 0x46, 9 },
{ 0x47, 10 },
{ 0x48, 11 },
{ 0x49, 12 },
{ 0x4a, 13 },
{ 0x4b, 14 },
{ 0x4c, 15 },
{ 0x4d, 16 },
{ 0x4e, 17 },
{ 0x4f, 18 },
{ 0x50, 19 },
{ 0x51, 20 },
{ 0x52, 21 },
{ 0x53, 22 },
{ 0x54, 23 },
{ 0x55, 24 },
{ 0x56, 25 },
{ 0x57, 26 },
{ 0x58, 27 },
{ 0x59, 28 },
{ 0x5a, 29 },
{ 0x31, 30 },
{ 0x32, 31 },
{ 0x33, 32 },
{ 0x34, 33 },
{ 0x35, 34 },
{ 0x36, 35 },
{ 0x37, 36 },
{ 0x38, 37 },
{ 0x39, 38 },
{ 0x30, 39 },
{ 0x0d, 40 },
{ 0x1b, 41 },
{ 0x08, 42 },
{ 0x09, 43 },
{ 0x20, 44 },
{ 0xbd, 45 },
{ 0xbb, 46 },
{ 0xdb, 47 },
{ 0xdd, 48 },
{ 0xdc, 49 },
{ 0xba, 51 },
{ 0xde, 52 },
{ 0xc0, 53 },
{ 0xbc, 54 },
{ 0xbe, 55 },
{ 0xbf, 56 },
{ 0x14, 57 },
{ 0x70, 58 },
{ 0x71, 59 },
{ 0x72, 60 },
{ 0x73, 61 },
{ 0x74, 62 },
{ 0x75, 63 },
{ 0x76, 64 },
{ 0x77, 65 },
{ 0x78, 66 },
{ 0x79, 67 },
{ 0x7a, 68 },
{ 0x7b, 69 },
{ 0x2c, 70 },
{ 0x91, 71 },
{ 0x13, 72 },
{ 0x2d, 73 },
{ 0x24, 74 },
{ 0x21, 75 },
{ 0x2e, 76 },
{ 0x23, 77 },
{ 0x22, 78 },
{ 0x27, 79 },
{ 0x25, 80 },
{ 0x28, 81 },
{ 0x26, 82 },
{ 0x90, 83 },
{ 0x6f, 84 },
{ 0x6a, 85 },
{ 0x6d, 86 },
{ 0x6b, 87 },
{ 0xe1, 88 },
{ 0x61, 89 },
{ 0x62, 90 },
{ 0x63, 91 },
{ 0x64, 92 },
{ 0x65, 93 },
{ 0x66, 94 },
{ 0x67, 95 },
{ 0x68, 96 },
{ 0x69, 97 },
{ 0x60, 98 },
{ 0x6e, 99 },
{ 0x5d, 101 },
{ 0xa2, 112 },
{ 0xa0, 113 },
{ 0xa4, 114 },
{ 0x5b, 115 },
{ 0xa3, 116 },
{ 0xa1, 117 },
{ 0xa5, 118 },
{ 0x5c, 119 },
{ 0x01, 129 },        
        };

        /// <summary>
        /// Keys whose usage needs sixteen bits, e.g. 0xb5 maps to 0x0183. GetMacorData writes these
        /// in a three-byte form: the marker 3, then the low byte, then the high byte. A key code is
        /// checked against this table only when VirtualKeyCodeToHidUsageMapping1 lacks it.
        /// </summary>
        protected static Dictionary<byte, ushort> VirtualKeyCodeToHidUsageMapping2 { get; } = new Dictionary<byte, ushort>()
        {
        { 0xb0, 0x00b5 },
{ 0xb1, 0x00b6 },
{ 0xb2, 0x00b7 },
{ 0xb3, 0x00cd },
{ 0xad, 0x00e2 },
{ 0xaf, 0x00e9 },
{ 0xae, 0x00ea },
{ 0xb5, 0x0183 },
{ 0xb4, 0x018a },
{ 0xb7, 0x0192 },
{ 0xb6, 0x0194 },
{ 0xac, 0x0223 },
{ 0xa6, 0x0224 },
{ 0xa7, 0x0225 },
{ 0xa8, 0x0227 },
{ 0xab, 0x022a },
        };

        /// <summary>
        /// Reverse of VirtualKeyCodeToHidUsageMapping1, for turning one-byte usages back into
        /// virtual key codes.
        /// </summary>
        protected static Dictionary<byte, byte> HidUsageToVirtualKeyCodeMapping1 { get; } = new Dictionary<byte, byte>()
        {
        { 4, 0x41 },
{ 5, 0x42 },
{ 6, 0x43 },
{ 7, 0x44 },
{ 8, 0x45 },
{ 9, 0x46 },
{ 10, 0x47 },
{ 11, 0x48 },
{ 12, 0x49 },
{ 13, 0x4a },
{ 14, 0x4b },
{ 15, 0x4c },
{ 16, 0x4d },
{ 17, 0x4e },
{ 18, 0x4f },
{ 19, 0x50 },
{ 20, 0x51 },
{ 21, 0x52 },
{ 22, 0x53 },
{ 23, 0x54 },
{ 24, 0x55 },
{ 25, 0x56 },
{ 26, 0x57 },
{ 27, 0x58 },
{ 28, 0x59 },
{ 29, 0x5a },
{ 30, 0x31 },
{ 31, 0x32 },
{ 32, 0x33 },
{ 33, 0x34 },
{ 34, 0x35 },
{ 35, 0x36 },
{ 36, 0x37 },
{ 37, 0x38 },
{ 38, 0x39 },
{ 39, 0x30 },
{ 40, 0x0d },
{ 41, 0x1b },
{ 42, 0x08 },
{ 43, 0x09 },
{ 44, 0x20 },
{ 45, 0xbd },
{ 46, 0xbb },
{ 47, 0xdb },
{ 48, 0xdd },
{ 49, 0xdc },
{ 51, 0xba },
{ 52, 0xde },
{ 53, 0xc0 },
{ 54, 0xbc },
{ 55, 0xbe },
{ 56, 0xbf },
{ 57, 0x14 },
{ 58, 0x70 },
{ 59, 0x71 },
{ 60, 0x72 },
{ 61, 0x73 },
{ 62, 0x74 },
{ 63, 0x75 },
{ 64, 0x76 },
{ 65, 0x77 },
{ 66, 0x78 },
{ 67, 0x79 },
{ 68, 0x7a },
{ 69, 0x7b },
{ 70, 0x2c },
{ 71, 0x91 },
{ 72, 0x13 },
{ 73, 0x2d },
{ 74, 0x24 },
{ 75, 0x21 },
{ 76, 0x2e },
{ 77, 0x23 },
{ 78, 0x22 },
{ 79, 0x27 },
{ 80, 0x25 },
{ 81, 0x28 },
{ 82, 0x26 },
{ 83, 0x90 },
{ 84, 0x6f },
{ 85, 0x6a },
{ 86, 0x6d },
{ 87, 0x6b },
{ 88, 0xe1 },
{ 89, 0x61 },
{ 90, 0x62 },
{ 91, 0x63 },
{ 92, 0x64 },
{ 93, 0x65 },
{ 94, 0x66 },
{ 95, 0x67 },
{ 96, 0x68 },
{ 97, 0x69 },
{ 98, 0x60 },
{ 99, 0x6e },
{ 101, 0x5d },
{ 112, 0xa2 },
{ 113, 0xa0 },
{ 114, 0xa4 },
{ 115, 0x5b },
{ 116, 0xa3 },
{ 117, 0xa1 },
{ 118, 0xa5 },
{ 119, 0x5c },
{ 129, 0x01 },
        };

        /// <summary>
        /// Reverse of VirtualKeyCodeToHidUsageMapping2, keyed by the sixteen-bit usage.
        /// </summary>
        protected static Dictionary<ushort, byte> HidUsageToVirtualKeyCodeMapping2 { get; } = new Dictionary<ushort, byte>()
        {
        { 0x00b5, 0xb0 },
{ 0x00b6, 0xb1 },
{ 0x00b7, 0xb2 },
{ 0x00cd, 0xb3 },
{ 0x00e2, 0xad },
{ 0x00e9, 0xaf },
{ 0x00ea, 0xae },
{ 0x0183, 0xb5 },
{ 0x018a, 0xb4 },
{ 0x0192, 0xb7 },
{ 0x0194, 0xb6 },
{ 0x0223, 0xac },
{ 0x0224, 0xa6 },
{ 0x0225, 0xa7 },
{ 0x0227, 0xa8 },
{ 0x022a, 0xab },
        };

        public X15Macro(JalnovexCore.Interface.IMessageService messageService, IHidDevice hidDevice, Guid guid) : base(messageService, hidDevice, guid)
        {
        }

        /// <summary>
        /// Returns false when no slot can be found or created for the name. Otherwise it returns
        /// whatever ExecuteReport reports for the write.
        /// </summary>
        public override bool SaveMacro(string name, List<MacroAction> actions)
        {
            byte macroIndex = GetMacroIndex(name);

            // GetMacroIndex yields a value below 1 when the name has no slot. Slot numbers start
            // at 1, as LoadMapping's index + 1 shows.
            if (macroIndex < 1)
            {
                macroIndex = CreateMacro(name);

                if (macroIndex < 1)
                {
                    return false;
                }
            }

            MacroUsbFeatureReport macroUsbFeatureReport = new MacroUsbFeatureReport();

            macroUsbFeatureReport.MacroNumber = macroIndex;
            // Direction 2 writes a slot; LoadMapping uses 1 to read one.
            macroUsbFeatureReport.CommandDirection = 2;
            // Starts as Fail before sending. LoadMapping only trusts a reply whose ResponseCommand
            // is Success.
            macroUsbFeatureReport.ResponseCommand = ResponseCommand.Fail;
            macroUsbFeatureReport.SetMacroName(name);
            // 1 marks the slot as in use, the same value LoadMapping looks for in the status
            // report. DoDeleteMacro writes 255 here instead.
            macroUsbFeatureReport.MacroStatusOfUse = 1;
            // The limit is one less than the buffer length, so the last MacroData byte is never
            // written by the encoder. The returned count becomes the data length.
            macroUsbFeatureReport.LengthOfMacroData = GetMacorData(actions, macroUsbFeatureReport.MacroData, macroUsbFeatureReport.MacroData.Length - 1);

            // Must come after every field is set. Any field changed later would leave a stale
            // checksum.
            macroUsbFeatureReport.CalculateCheckSum();

            return ExecuteReport(ref macroUsbFeatureReport, 150);
        }

        /// <summary>
        /// Writes actions into macroData starting at offset 0 and returns the number of bytes used.
        /// Each action is a three-byte delay record followed by an action record of 0, 1, 3 or 5
        /// bytes. Encoding stops quietly once space runs out. A null actions list fails at
        /// actions.Count and is rethrown.
        /// </summary>
        protected static ushort GetMacorData(List<MacroAction> actions, byte[] macroData, int maximumMacorDataLength)
        {
            // Write cursor and return value; it always equals the number of bytes written so far.
            ushort i = 0;

            try
            {
                for (int actionIndex = 0; actionIndex < actions.Count; actionIndex++)
                {
                    // Stops before an action's delay record unless at least three bytes remain up
                    // to the limit. No partial delay record is therefore ever written.
                    if (i + 3 > maximumMacorDataLength)
                    {
                        break;
                    }

                    MacroAction action = actions[actionIndex];

                    // Every delay record is the byte 1 followed by a 16-bit little-endian value.
                    // Doubles are truncated when cast to byte, so 200 ms gives 399, written as 143
                    // then 1.
                    if (action.TimeSpan.TotalMilliseconds > 0)
                    {
                        // A delay of exactly 1 ms encodes as the value 0, giving the bytes 1, 0,
                        // 0.
                        if (action.TimeSpan.TotalMilliseconds == 1d)
                        {
                            macroData[i] = 1; ++i; macroData[i] = (byte)((action.TimeSpan.TotalMilliseconds - 1d ) % 256d);
                            ++i; macroData[i] = (byte)((action.TimeSpan.TotalMilliseconds - 1d) / 256d); ++i;
                        }
                        else
                        {
                            // For delays other than 1 ms, encoding also stops once the cursor
                            // reaches 964. This applies whatever limit the caller passed.
                            if (i >= 964)
                            {
                                break;
                            }

                            macroData[i] = 1; ++i;
                            // Other positive delays encode as twice the milliseconds minus one.
                            // For example, 10 ms gives 19, written as the bytes 1, 19, 0.
                            macroData[i] = (byte)((action.TimeSpan.TotalMilliseconds * 2d - 1d) % 256d); ++i;
                            macroData[i] = (byte)((action.TimeSpan.TotalMilliseconds * 2d - 1d) / 256d); ++i;
                        }
                    }
                    else
                    {
                        // A zero or negative delay encodes as the value 1, giving the bytes 1, 1,
                        // 0.
                        macroData[i] = 1; ++i; macroData[i] = 1; ++i; macroData[i] = 0;
                        ++i;
                    }
                   
                    // Each capacity check below throws MacroFullException. The catch at the end of
                    // the method swallows it, so the method returns the bytes written so far. That
                    // count includes the delay record already written for the action that did not
                    // fit.
                    switch (action.MacroActionType)
                    {
                        // Writes 0x80 and then a fixed four-byte payload. 0x80 is the same lead
                        // byte that MouseMove uses.
                        case MacroActionTypeEnum.MouseReset:
                            {
                                if ((i + 5) < maximumMacorDataLength)
                                {
                                    macroData[i] = 0x80; ++i;
                                    macroData[i] = 0xD0; ++i;
                                    macroData[i] = 0x8A; ++i;
                                    macroData[i] = 0xD0; ++i;
                                    macroData[i] = 0x8A; ++i;
                                }
                                else
                                {
                                    throw new JalnovexCore.Exceptions.MacroFullException();
                                }
                                break;
                            }
                        case MacroActionTypeEnum.MouseDown:
                        case MacroActionTypeEnum.MouseUp:
                            {
                                if ((i + 1) < maximumMacorDataLength)
                                {
                                    // Each button gets one byte, and its release byte is the press
                                    // byte with the high bit set: 122/250, 123/251 and 124/252.
                                    // MouseUseLeftKeyCode and any other value write nothing after
                                    // the delay.
                                    switch (action.Win32MouseKeys)
                                    {
                                        case Win32MouseKeys.MouseUseLeftKeyCode:
                                            break;
                                        case Win32MouseKeys.Left:

                                            if (action.MacroActionType == MacroActionTypeEnum.MouseDown)
                                            {
                                                macroData[i] = 122; ++i;
                                            }
                                            else
                                            {
                                                macroData[i] = 250; ++i;
                                            }
                                            break;
                                        case Win32MouseKeys.Middle:

                                            if (action.MacroActionType == MacroActionTypeEnum.MouseDown)
                                            {
                                                macroData[i] = 123; ++i;
                                            }
                                            else
                                            {
                                                macroData[i] = 251; ++i;
                                            }
                                            break;
                                        case Win32MouseKeys.Right:

                                            if (action.MacroActionType == MacroActionTypeEnum.MouseDown)
                                            {
                                                macroData[i] = 124; ++i;
                                            }
                                            else
                                            {
                                                macroData[i] = 252; ++i;
                                            }
                                            break;
                                        default: break;
                                    }
                                }
                                else
                                {
                                    throw new JalnovexCore.Exceptions.MacroFullException();
                                }
                                break;
                            }
                        case MacroActionTypeEnum.MouseMove:
                        case MacroActionTypeEnum.MouseMoveTo:
                            {
                                // Writes 0x80 and then X and Y, each as a 16-bit little-endian
                                // value. For example, X = 300 becomes 44, 1. MouseMove and
                                // MouseMoveTo produce identical bytes, so nothing in the data
                                // tells them apart.
                                if ((i + 5) < maximumMacorDataLength)
                                {
                                    macroData[i] = 0x80; ++i;
                                    macroData[i] = (byte)(action.X & 0xff); ++i;
                                    macroData[i] = (byte)((action.X >> 8) & 0xff); ++i;
                                    macroData[i] = (byte)(action.Y & 0xff); ++i;
                                    macroData[i] = (byte)((action.Y >> 8) & 0xff); ++i;
                                }
                                else
                                {
                                    throw new JalnovexCore.Exceptions.MacroFullException();
                                }

                                break;
                            }
                        case MacroActionTypeEnum.MouseWheel:
                            {
                                if ((i + 1) < maximumMacorDataLength)
                                {
                                    // Only the sign of Delta is kept, in one byte: 0xF8 for
                                    // positive and 0x78 for zero or negative. The two bytes differ
                                    // only in the high bit.
                                    if (action.Delta > 0)
                                    {
                                        macroData[i] = 0xF8; ++i;
                                    }
                                    else
                                    {
                                        macroData[i] = 0x78; ++i;
                                    }
                                }
                                else
                                {
                                    throw new JalnovexCore.Exceptions.MacroFullException();
                                }
                                break;
                            }
                        case MacroActionTypeEnum.KeyDown:
                            // A key found in neither table writes nothing after its delay record,
                            // so the delay still takes effect on the device.
                            byte b1 = action.VisualKeyCode;

                            // The one-byte table is checked first. A code found there never
                            // reaches the two-byte form.
                            if (VirtualKeyCodeToHidUsageMapping1.ContainsKey(b1))
                            {
                                if ((i + 1) < maximumMacorDataLength)
                                {
                                    macroData[i] = VirtualKeyCodeToHidUsageMapping1[b1];
                                    ++i;
                                }
                                else
                                {
                                    throw new JalnovexCore.Exceptions.MacroFullException();
                                }

                            }
                            else if (VirtualKeyCodeToHidUsageMapping2.ContainsKey(b1))
                            {
                                // Writes marker 3 followed by the 16-bit usage, low byte first.
                                // For example, 0xb5 becomes 3, 0x83, 0x01.
                                if (i + 3 < maximumMacorDataLength)
                                {
                                    ushort b2 = VirtualKeyCodeToHidUsageMapping2[b1];
                                    macroData[i] = 3; ++i;
                                    macroData[i] = (byte)(b2 & 0xff); ++i;
                                    macroData[i] = (byte)((b2 >> 8) & 0xff); ++i;
                                }
                                else
                                {
                                    throw new JalnovexCore.Exceptions.MacroFullException();
                                }
                            }
                            break;

                        case MacroActionTypeEnum.KeyUp:
                            {
                                byte Ab = action.VisualKeyCode;

                                if (VirtualKeyCodeToHidUsageMapping1.ContainsKey(Ab))
                                {
                                    // Key release reuses the key's press code with the high bit
                                    // set, e.g. A (0x41) presses as 4 and releases as 0x84.
                                    if ((i + 1) < maximumMacorDataLength)
                                    {
                                        macroData[i] = (byte)(VirtualKeyCodeToHidUsageMapping1[Ab] | 0x80);
                                        ++i;
                                    }
                                    else
                                    {
                                        throw new JalnovexCore.Exceptions.MacroFullException();
                                    }
                                }
                                else if (VirtualKeyCodeToHidUsageMapping2.ContainsKey(Ab))
                                {
                                    // Release of a two-byte usage is the marker 3 followed by a
                                    // zero usage, rather than the key's own usage with a flag set.
                                    if (i + 3 < maximumMacorDataLength)
                                    { 
                                        macroData[i] = 3; ++i;
                                        macroData[i] = 0x00; ++i;
                                        macroData[i] = 0x00; ++i;
                                    }
                                    else
                                    {
                                        throw new JalnovexCore.Exceptions.MacroFullException();
                                    }
                                }

                                break;
                            }
                        // Action types not handled above add only their delay record.
                        default:
                            break;
                    }
                }
            }
            catch (JalnovexCore.Exceptions.MacroFullException)
            { }
            catch (Exception)
            {
                // Exceptions other than MacroFullException reach the caller unchanged.
                throw;
            }

            return i;
        }

        /// <summary>
        /// Fills both dictionaries from the device. They are expected to arrive empty or already
        /// consistent with each other, because only macroIndexsMapping is checked before adding to
        /// both.
        /// </summary>
        protected override void LoadMapping(Dictionary<byte, string> macroNamesMapping, Dictionary<string, byte> macroIndexsMapping)
        {
            MacroStatusFeatureReport macroStatusFeatureReport = new MacroStatusFeatureReport();

            // If the status request fails, both dictionaries are left as they were.
            if (ExecuteMacroUsbFeatureReport(ref macroStatusFeatureReport, 5))
            {
                for (int status_index = 0; status_index < macroStatusFeatureReport.MacroStatusOfUse.Length; status_index++)
                {
                    if (macroStatusFeatureReport.MacroStatusOfUse[status_index] == 1)
                    {
                        // Status entries are zero-based while macro numbers start at 1, so entry 0
                        // is macro 1.
                        byte macroIndex = (byte)(status_index + 1);

                        MacroUsbFeatureReport macroUsbFeatureReport = new MacroUsbFeatureReport
                        {
                            CommandDirection = 1,
                            MacroNumber = macroIndex
                        };

                        // A slot whose read fails or does not return Success is skipped. That
                        // macro then has no entry in either dictionary.
                        if (ExecuteMacroUsbFeatureReport(ref macroUsbFeatureReport, 10) && macroUsbFeatureReport.ResponseCommand == ResponseCommand.Success)
                        {
                            string name = string.Empty;

                            macroUsbFeatureReport.GetMacroName(ref name);

                            // Names come back padded with NUL characters, which are removed before
                            // they are used as keys.
                            name = name.Replace("\0", string.Empty);

                            // When two slots hold the same name, only the first slot read, the
                            // lower number, is recorded. Later ones are left out of both
                            // dictionaries.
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

        /// <summary>
        /// Waits timeSpan milliseconds before the device call and also passes the same value to
        /// SetAndGetFeature. A larger argument therefore adds that much delay to every request.
        /// </summary>
        private bool ExecuteMacroUsbFeatureReport<T>(ref T report, int timeSpan)
        {
            Thread.Sleep(timeSpan);

            return HidDevice.SetAndGetFeature(ref report, timeSpan);
        }

        /// <summary>
        /// Returns, for each macro name, how many key bindings point to it. A key that has the
        /// macro as both its primary and secondary function counts twice. Keys whose report fails
        /// are skipped, so their bindings are not counted.
        /// </summary>
        protected override Dictionary<string, byte> GetMacroBindingList()
        {
            Dictionary<string, byte> result = new Dictionary<string, byte>();

            foreach (LedKeyPosition keyPosition in Enum.GetValues(typeof(LedKeyPosition)))
            {
                // MAX_COUNT is a member of the enum, not a real key, so it is never queried.
                if (keyPosition != LedKeyPosition.MAX_COUNT  )
                {
                    KeyFunctionRamFeatureReport report = new KeyFunctionRamFeatureReport(keyPosition);

                    if (ExecuteReport(ref report, 5))
                    {
                        // Parameter1 holds the macro number that GetMacroName turns into the name
                        // used as the dictionary key.
                        if (report.PrimaryKeyDefine.Function == KeyFunction.MacroFunction)
                        {
                            string name = GetMacroName(report.PrimaryKeyDefine.Parameter1);

                            if (result.ContainsKey(name))
                            {
                                result[name] += 1;
                            }
                            else
                            {
                                result.Add(name, 1);
                            }
                        }


                        if (report.SecondaryKeyDefine.Function == KeyFunction.MacroFunction)
                        {
                            string name = GetMacroName(report.SecondaryKeyDefine.Parameter1);

                            if (result.ContainsKey(name))
                            {
                                result[name] += 1;
                            }
                            else
                            {
                                result.Add(name, 1);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Slot numbers start at 1, so 0 returns false without sending anything.
        /// </summary>
        protected override bool DoDeleteMacro(byte macroIndex)
        {
            if (macroIndex > 0)
            {
                MacroUsbFeatureReport report = new MacroUsbFeatureReport();

                report.CommandDirection = 2;
                report.ResponseCommand = ResponseCommand.Fail;
                // 255 marks the slot as free, in contrast to 1 for in use. LoadMapping will then
                // skip the slot because it looks only for 1.
                report.MacroStatusOfUse = 255;
                report.MacroNumber = macroIndex;

                // Must come after the other fields are set. No name or macro data is written, so
                // only these fields change.
                report.CalculateCheckSum();

                return ExecuteReport(ref report, 150);
            }

            return false;
        }
    }
}
