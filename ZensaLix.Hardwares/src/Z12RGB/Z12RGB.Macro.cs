/*
 * Stores, lists and deletes macros on a HID device and works out which macros are bound to keys,
 * all through feature reports sent with ExecuteReport or HidDevice.SetAndGetFeature. LoadMapping
 * reads the device's 100-slot usage table and each used slot's name, and also reads the default
 * profile into _defProfileRead. GetMacroBindingList reads the current profile and compares each
 * key's primary and secondary entries with that default, then asks the device which macro sits
 * behind each changed macro entry. Because _defProfileRead is filled only from LoadMapping, that
 * call has to come first. SaveMacro encodes recorded actions with GetMacorData and sends the image
 * as four 256-byte packets. The static lookup tables are built on first access and shared by all
 * instances.
 */
namespace ZensaLix.Hardwares.Z12RGB {
    using Defines;
    using ZensaLix.Converters;
    using JalnovexCore.DataStruct;
    using JalnovexCore.Enum;
    using JalnovexCore.Exceptions;
    using JalnovexCore.Interface;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;

    public class Z12Macro : MacroFunctionBase
    {
        /// <summary>
        /// Profile selector passed as indexOfProfile to ReadProfile256ByteLoop; GetKeyMapping uses
        /// it to read the active profile into _currentProfileRead.
        /// </summary>
        public const byte ProfileCurrentReadWrite = 0xFF;
        /// <summary>
        /// Profile selector used by GerDefKeyMapping, so the default profile lands in
        /// _defProfileRead, the baseline that GetMacroBindingList compares against.
        /// </summary>
        public const byte ProfileDefaultReadWrite = 0xFE;
        /// <summary>
        /// Backing fields for the lazily built tables below; each stays null until its property is
        /// first read, then holds the one dictionary shared by every instance.
        /// </summary>
        private static Dictionary<byte, byte> _keyPositionToHidUsageMapping;

        private static Dictionary<byte, byte> _hidUsageToKeyPositionMapping;

        private static Dictionary<byte, byte> _virtualKeyCodeToHidUsageMapping1;

        private static Dictionary<byte, ushort> _virtualKeyCodeToHidUsageMapping2;

        private static Dictionary<byte, byte> _hidUsageToVirtualKeyCodeMapping1;

        private static Dictionary<ushort, byte> _hidUsageToVirtualKeyCodeMapping2;

        /// <summary>
        /// Holds every pair of VirtualKeyCodeToHidUsageMapping1 followed by every pair of
        /// VirtualKeyCodeToHidUsageMapping2 in one ushort-valued table, so values above 255 fit;
        /// unlike those, it is a public per-instance field built when the object is constructed.
        /// </summary>
        public Dictionary<byte, ushort> VirtualKeyCodToHidUsage = new Dictionary<byte, ushort> {
            { 65, 4 }, { 66, 5 }, { 67, 6 }, { 68, 7 }, { 69, 8 }, { 70, 9 }, { 71, 10 }, { 72, 11 },
            { 73, 12 }, { 74, 13 }, { 75, 14 }, { 76, 15 }, { 77, 16 }, { 78, 17 }, { 79, 18 }, { 80, 19 },
            { 81, 20 }, { 82, 21 }, { 83, 22 }, { 84, 23 }, { 85, 24 }, { 86, 25 }, { 87, 26 }, { 88, 27 },
            { 89, 28 }, { 90, 29 },
            { 49, 30 }, { 50, 31 }, { 51, 32 }, { 52, 33 }, { 53, 34 }, { 54, 35 }, { 55, 36 }, { 56, 37 },
            { 57, 38 }, { 48, 39 },
            { 13, 40 }, { 27, 41 }, { 8, 42 }, { 9, 43 }, { 32, 44 }, { 189, 45 }, { 187, 46 }, { 219, 47 },
            { 221, 48 }, { 220, 49 }, { 186, 51 }, { 222, 52 }, { 192, 53 }, { 188, 54 }, { 190, 55 }, { 191, 56 },
            { 20, 57 },
            { 112, 58 }, { 113, 59 }, { 114, 60 }, { 115, 61 }, { 116, 62 }, { 117, 63 }, { 118, 64 }, { 119, 65 },
            { 120, 66 }, { 121, 67 }, { 122, 68 }, { 123, 69 },
            { 44, 70 }, { 145, 71 }, { 19, 72 }, { 45, 73 }, { 36, 74 }, { 33, 75 }, { 46, 76 }, { 35, 77 },
            { 34, 78 }, { 39, 79 }, { 37, 80 }, { 40, 81 }, { 38, 82 },
            { 144, 83 }, { 111, 84 }, { 106, 85 }, { 109, 86 }, { 107, 87 }, { 225, 88 }, { 97, 89 }, { 98, 90 },
            { 99, 91 }, { 100, 92 }, { 101, 93 }, { 102, 94 }, { 103, 95 }, { 104, 96 }, { 105, 97 }, { 96, 98 },
            { 110, 99 }, { 93, 101 },
            { 162, 112 }, { 160, 113 }, { 164, 114 }, { 91, 115 }, { 163, 116 }, { 161, 117 }, { 165, 118 }, { 92, 119 },
            { 1, 129 },
            { 176, 181 }, { 177, 182 }, { 178, 183 }, { 179, 205 }, { 173, 226 }, { 175, 233 }, { 174, 234 },
            { 181, 387 }, { 180, 394 }, { 183, 402 }, { 182, 404 }, { 172, 547 }, { 166, 548 }, { 167, 549 },
            { 168, 551 }, { 171, 554 }
        };

        /// <summary>
        /// Number of 256-byte packets that ReadProfile256ByteLoop requests; 6 packets give a
        /// 1536-byte profile image, which GetKeyMapping then indexes.
        /// </summary>
        private UInt32 _readProfileLoop = 6;

        /// <summary>
        /// Raw profile images that ReadProfile256ByteLoop fills through its ref parameter,
        /// replacing the list rather than appending to it; both start empty, so GetKeyMapping
        /// cannot index them until a read has stored data.
        /// </summary>
        private List<Byte> _currentProfileRead = new List<byte>();
        private List<Byte> _defProfileRead = new List<byte>();

        /// <summary>
        /// Per-key parameters decoded by GetKeyMapping: the first pair comes from the current
        /// profile and the def pair from the default profile; GetMacroBindingList compares them
        /// slot by slot to find keys whose binding differs from the default.
        /// </summary>
        PrimaryKeyParameter primaryKeyParameter = new PrimaryKeyParameter();
        SecondaryKeyParameter secondaryParameter = new SecondaryKeyParameter();
        PrimaryKeyParameter defprimaryKeyParameter = new PrimaryKeyParameter();
        SecondaryKeyParameter defsecondaryParameter = new SecondaryKeyParameter();
        /// <summary>
        /// Matches the status bytes scanned in LoadMapping and CleanAllMacroStatus, where bytes 8
        /// through 107 are 100 slots numbered 1 to 100.
        /// </summary>
        protected override byte UserMacroCount => 100;

        /// <summary>
        /// Table keyed by positions 1 to 115, one byte value each; the ?? assignment builds it on
        /// the first read and returns the cached dictionary afterwards.
        /// </summary>
        protected static Dictionary<byte, byte> KeyPositionToHidUsageMapping => _keyPositionToHidUsageMapping ?? (_keyPositionToHidUsageMapping = new Dictionary<byte, byte> {
            { 1, 41 }, { 2, 58 }, { 3, 59 }, { 4, 60 }, { 5, 61 }, { 6, 62 }, { 7, 63 }, { 8, 64 },
            { 9, 65 }, { 10, 66 }, { 11, 67 }, { 12, 68 }, { 13, 69 }, { 14, 70 }, { 15, 71 }, { 16, 72 },
            { 17, 183 }, { 18, 182 }, { 19, 205 }, { 20, 181 }, { 21, 165 }, { 22, 53 }, { 23, 30 }, { 24, 31 },
            { 25, 32 }, { 26, 33 }, { 27, 34 }, { 28, 35 }, { 29, 36 }, { 30, 37 }, { 31, 38 }, { 32, 39 },
            { 33, 45 }, { 34, 46 }, { 35, 42 }, { 36, 73 }, { 37, 74 }, { 38, 75 }, { 39, 83 }, { 40, 84 },
            { 41, 85 }, { 42, 86 }, { 43, 166 }, { 44, 43 }, { 45, 20 }, { 46, 26 }, { 47, 8 }, { 48, 21 },
            { 49, 23 }, { 50, 28 }, { 51, 24 }, { 52, 12 }, { 53, 18 }, { 54, 19 }, { 55, 47 }, { 56, 48 },
            { 57, 49 }, { 58, 76 }, { 59, 77 }, { 60, 78 }, { 61, 95 }, { 62, 96 }, { 63, 97 }, { 64, 87 },
            { 65, 167 }, { 66, 57 }, { 67, 4 }, { 68, 22 }, { 69, 7 }, { 70, 9 }, { 71, 10 }, { 72, 11 },
            { 73, 13 }, { 74, 14 }, { 75, 15 }, { 76, 51 }, { 77, 52 }, { 78, 40 }, { 79, 92 }, { 80, 93 },
            { 81, 94 }, { 82, 168 }, { 83, 113 }, { 84, 29 }, { 85, 27 }, { 86, 6 }, { 87, 25 }, { 88, 5 },
            { 89, 17 }, { 90, 16 }, { 91, 54 }, { 92, 55 }, { 93, 56 }, { 94, 117 }, { 95, 170 }, { 96, 82 },
            { 97, 171 }, { 98, 89 }, { 99, 90 }, { 100, 91 }, { 101, 88 }, { 102, 169 }, { 103, 112 }, { 104, 115 },
            { 105, 114 }, { 106, 44 }, { 107, 118 }, { 108, 119 }, { 109, 101 }, { 110, 116 }, { 111, 80 }, { 112, 81 },
            { 113, 79 }, { 114, 98 }, { 115, 99 }
        });

        /// <summary>
        /// Exact reverse of KeyPositionToHidUsageMapping, one pair per position, so a lookup in one
        /// table and back in the other returns the starting key; keep both in step when editing
        /// either.
        /// </summary>
        protected static Dictionary<byte, byte> HidUsageToKeyPositionMapping => _hidUsageToKeyPositionMapping ?? (_hidUsageToKeyPositionMapping = new Dictionary<byte, byte> {
            { 41, 1 }, { 58, 2 }, { 59, 3 }, { 60, 4 }, { 61, 5 }, { 62, 6 }, { 63, 7 }, { 64, 8 },
            { 65, 9 }, { 66, 10 }, { 67, 11 }, { 68, 12 }, { 69, 13 }, { 70, 14 }, { 71, 15 }, { 72, 16 },
            { 183, 17 }, { 182, 18 }, { 205, 19 }, { 181, 20 }, { 165, 21 }, { 53, 22 }, { 30, 23 }, { 31, 24 },
            { 32, 25 }, { 33, 26 }, { 34, 27 }, { 35, 28 }, { 36, 29 }, { 37, 30 }, { 38, 31 }, { 39, 32 },
            { 45, 33 }, { 46, 34 }, { 42, 35 }, { 73, 36 }, { 74, 37 }, { 75, 38 }, { 83, 39 }, { 84, 40 },
            { 85, 41 }, { 86, 42 }, { 166, 43 }, { 43, 44 }, { 20, 45 }, { 26, 46 }, { 8, 47 }, { 21, 48 },
            { 23, 49 }, { 28, 50 }, { 24, 51 }, { 12, 52 }, { 18, 53 }, { 19, 54 }, { 47, 55 }, { 48, 56 },
            { 49, 57 }, { 76, 58 }, { 77, 59 }, { 78, 60 }, { 95, 61 }, { 96, 62 }, { 97, 63 }, { 87, 64 },
            { 167, 65 }, { 57, 66 }, { 4, 67 }, { 22, 68 }, { 7, 69 }, { 9, 70 }, { 10, 71 }, { 11, 72 },
            { 13, 73 }, { 14, 74 }, { 15, 75 }, { 51, 76 }, { 52, 77 }, { 40, 78 }, { 92, 79 }, { 93, 80 },
            { 94, 81 }, { 168, 82 }, { 113, 83 }, { 29, 84 }, { 27, 85 }, { 6, 86 }, { 25, 87 }, { 5, 88 },
            { 17, 89 }, { 16, 90 }, { 54, 91 }, { 55, 92 }, { 56, 93 }, { 117, 94 }, { 170, 95 }, { 82, 96 },
            { 171, 97 }, { 89, 98 }, { 90, 99 }, { 91, 100 }, { 88, 101 }, { 169, 102 }, { 112, 103 }, { 115, 104 },
            { 114, 105 }, { 44, 106 }, { 118, 107 }, { 119, 108 }, { 101, 109 }, { 116, 110 }, { 80, 111 }, { 81, 112 },
            { 79, 113 }, { 98, 114 }, { 99, 115 }
        });

        /// <summary>
        /// Byte-valued table built on first access; the pairs of VirtualKeyCodeToHidUsageMapping2
        /// are kept apart from it because some of their values exceed 255.
        /// </summary>
        protected static Dictionary<byte, byte> VirtualKeyCodeToHidUsageMapping1 => _virtualKeyCodeToHidUsageMapping1 ?? (_virtualKeyCodeToHidUsageMapping1 = new Dictionary<byte, byte> {
            { 65, 4 }, { 66, 5 }, { 67, 6 }, { 68, 7 }, { 69, 8 }, { 70, 9 }, { 71, 10 }, { 72, 11 },
            { 73, 12 }, { 74, 13 }, { 75, 14 }, { 76, 15 }, { 77, 16 }, { 78, 17 }, { 79, 18 }, { 80, 19 },
            { 81, 20 }, { 82, 21 }, { 83, 22 }, { 84, 23 }, { 85, 24 }, { 86, 25 }, { 87, 26 }, { 88, 27 },
            { 89, 28 }, { 90, 29 },
            { 49, 30 }, { 50, 31 }, { 51, 32 }, { 52, 33 }, { 53, 34 }, { 54, 35 }, { 55, 36 }, { 56, 37 },
            { 57, 38 }, { 48, 39 },
            { 13, 40 }, { 27, 41 }, { 8, 42 }, { 9, 43 }, { 32, 44 }, { 189, 45 }, { 187, 46 }, { 219, 47 },
            { 221, 48 }, { 220, 49 }, { 186, 51 }, { 222, 52 }, { 192, 53 }, { 188, 54 }, { 190, 55 }, { 191, 56 },
            { 20, 57 },
            { 112, 58 }, { 113, 59 }, { 114, 60 }, { 115, 61 }, { 116, 62 }, { 117, 63 }, { 118, 64 }, { 119, 65 },
            { 120, 66 }, { 121, 67 }, { 122, 68 }, { 123, 69 },
            { 44, 70 }, { 145, 71 }, { 19, 72 }, { 45, 73 }, { 36, 74 }, { 33, 75 }, { 46, 76 }, { 35, 77 },
            { 34, 78 }, { 39, 79 }, { 37, 80 }, { 40, 81 }, { 38, 82 },
            { 144, 83 }, { 111, 84 }, { 106, 85 }, { 109, 86 }, { 107, 87 }, { 225, 88 }, { 97, 89 }, { 98, 90 },
            { 99, 91 }, { 100, 92 }, { 101, 93 }, { 102, 94 }, { 103, 95 }, { 104, 96 }, { 105, 97 }, { 96, 98 },
            { 110, 99 }, { 93, 101 },
            { 162, 112 }, { 160, 113 }, { 164, 114 }, { 91, 115 }, { 163, 116 }, { 161, 117 }, { 165, 118 }, { 92, 119 },
            { 1, 129 }
        });

        /// <summary>
        /// ushort-valued table that GetMacorData consults for key actions its scan-code tables do
        /// not cover; a hit is written as the marker 3 followed by the value's low and high bytes,
        /// e.g. 387 becomes 3, 131, 1.
        /// </summary>
        protected static Dictionary<byte, ushort> VirtualKeyCodeToHidUsageMapping2 => _virtualKeyCodeToHidUsageMapping2 ?? (_virtualKeyCodeToHidUsageMapping2 = new Dictionary<byte, ushort> {
            { 176, 181 }, { 177, 182 }, { 178, 183 }, { 179, 205 }, { 173, 226 }, { 175, 233 }, { 174, 234 },
            { 181, 387 }, { 180, 394 }, { 183, 402 }, { 182, 404 }, { 172, 547 }, { 166, 548 }, { 167, 549 },
            { 168, 551 }, { 171, 554 }
        });

        /// <summary>
        /// Reverse of VirtualKeyCodeToHidUsageMapping1, pair for pair.
        /// </summary>
        protected static Dictionary<byte, byte> HidUsageToVirtualKeyCodeMapping1 => _hidUsageToVirtualKeyCodeMapping1 ?? (_hidUsageToVirtualKeyCodeMapping1 = new Dictionary<byte, byte> {
            { 4, 65 }, { 5, 66 }, { 6, 67 }, { 7, 68 }, { 8, 69 }, { 9, 70 }, { 10, 71 }, { 11, 72 },
            { 12, 73 }, { 13, 74 }, { 14, 75 }, { 15, 76 }, { 16, 77 }, { 17, 78 }, { 18, 79 }, { 19, 80 },
            { 20, 81 }, { 21, 82 }, { 22, 83 }, { 23, 84 }, { 24, 85 }, { 25, 86 }, { 26, 87 }, { 27, 88 },
            { 28, 89 }, { 29, 90 },
            { 30, 49 }, { 31, 50 }, { 32, 51 }, { 33, 52 }, { 34, 53 }, { 35, 54 }, { 36, 55 }, { 37, 56 },
            { 38, 57 }, { 39, 48 },
            { 40, 13 }, { 41, 27 }, { 42, 8 }, { 43, 9 }, { 44, 32 }, { 45, 189 }, { 46, 187 }, { 47, 219 },
            { 48, 221 }, { 49, 220 }, { 51, 186 }, { 52, 222 }, { 53, 192 }, { 54, 188 }, { 55, 190 }, { 56, 191 },
            { 57, 20 },
            { 58, 112 }, { 59, 113 }, { 60, 114 }, { 61, 115 }, { 62, 116 }, { 63, 117 }, { 64, 118 }, { 65, 119 },
            { 66, 120 }, { 67, 121 }, { 68, 122 }, { 69, 123 },
            { 70, 44 }, { 71, 145 }, { 72, 19 }, { 73, 45 }, { 74, 36 }, { 75, 33 }, { 76, 46 }, { 77, 35 },
            { 78, 34 }, { 79, 39 }, { 80, 37 }, { 81, 40 }, { 82, 38 },
            { 83, 144 }, { 84, 111 }, { 85, 106 }, { 86, 109 }, { 87, 107 }, { 88, 225 }, { 89, 97 }, { 90, 98 },
            { 91, 99 }, { 92, 100 }, { 93, 101 }, { 94, 102 }, { 95, 103 }, { 96, 104 }, { 97, 105 }, { 98, 96 },
            { 99, 110 }, { 101, 93 },
            { 112, 162 }, { 113, 160 }, { 114, 164 }, { 115, 91 }, { 116, 163 }, { 117, 161 }, { 118, 165 }, { 119, 92 },
            { 129, 1 }
        });

        /// <summary>
        /// Reverse of VirtualKeyCodeToHidUsageMapping2, pair for pair, keyed by the ushort value.
        /// </summary>
        protected static Dictionary<ushort, byte> HidUsageToVirtualKeyCodeMapping2 => _hidUsageToVirtualKeyCodeMapping2 ?? (_hidUsageToVirtualKeyCodeMapping2 = new Dictionary<ushort, byte> {
            { 181, 176 }, { 182, 177 }, { 183, 178 }, { 205, 179 }, { 226, 173 }, { 233, 175 }, { 234, 174 },
            { 387, 181 }, { 394, 180 }, { 402, 183 }, { 404, 182 }, { 547, 172 }, { 548, 166 }, { 549, 167 },
            { 551, 168 }, { 554, 171 }
        });

        /// <summary>
        /// Adds no setup of its own: the tables are built lazily, and the profile lists start empty
        /// until a read fills them.
        /// </summary>
        public Z12Macro(IMessageService messageService, IHidDevice hidDevice, Guid guid) : base(messageService, hidDevice, guid) {
        }

        /// <summary>获取显示用的宏映射</summary>
        /// <param name="macroNamesMapping">保存宏名字与索引值的映射关系</param>
        protected override void LoadMapping(Dictionary<byte, string> macroNamesMapping, Dictionary<string, byte> macroIndexsMapping) {
            // Reads the default profile first so that _defProfileRead is ready for GetKeyMapping,
            // which GetMacroBindingList calls later; the success of this read is not checked.
            GerDefKeyMapping();
            MacroStatus macroStatus = new MacroStatus(MacroDirection.Get);
            // The status report marks which of the 100 slots hold a macro; if this report fails,
            // both mappings are left as they were passed in.
            if(ExecuteReport(ref macroStatus, 150)) {
                byte[] bytes = StructToByteArrayConverter.Serialize(macroStatus);
                // Status byte i describes slot i - 7, so byte 8 is slot 1 and byte 107 is slot
                // 100; only the value 1 counts as in use.
                for(byte i = 8; i <= 107; i++) {
                    if(bytes[i] == 1) {
                        byte macroIndex = (byte)(i - 7);
                        MacroNameData macroNameData = new MacroNameData(MacroDirection.Get, macroIndex);
                        if(ExecuteReport(ref macroNameData, 50)) {
                            // Slots whose NameCount is 0xFF are skipped along with failed
                            // responses, so such slots get no name entry.
                            if((macroNameData.ResponseCommand == ResponseCommand.Success) && (macroNameData.NameCount != 0xFF)) {
                                string macroName = string.Empty;
                                if(macroNameData.Data.Length != 0)
                                {
                                    // Names are stored as UTF-8 and padded with NULs; removing
                                    // every \0 leaves the visible text, and a zero-length buffer
                                    // yields an empty name.
                                    macroName = Encoding.UTF8.GetString(macroNameData.Data);
                                    macroName = macroName.Replace("\0", string.Empty);
                                }

                                // Both dictionaries are updated together, and only when the name
                                // is new; if two slots share a name, the lower slot, seen first,
                                // keeps it and the higher one is absent from both.
                                if(!macroIndexsMapping.ContainsKey(macroName)) {
                                    macroIndexsMapping.Add(macroName, macroIndex);
                                    macroNamesMapping.Add(macroIndex, macroName);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes the macro to the slot that already holds this name, or to a new slot from
        /// CreateMacro. An index of 0 from either call means no slot, and false is returned without
        /// sending anything.
        /// </summary>
        public override Boolean SaveMacro(string name, List<MacroAction> actions) {
            Byte macroIndex = GetMacroIndex(name);
            if (macroIndex == 0) {
                macroIndex = CreateMacro(name);
                if (macroIndex == 0) {
                    return false;
                }
            }
            
            // Builds the full macro image: the name, in-use status 1, the encoded actions and a
            // checksum; GetMacorData gets one byte less than the MacroData buffer as its limit,
            // and its return value becomes LengthOfMacroData.
            MacroUsbFeatureReport macroUsb = new MacroUsbFeatureReport(MacroDirection.Set, macroIndex, ResponseCommand.MacroSet);
            macroUsb.SetName(name);
            macroUsb.MacroStatusOfUse = 1;
            macroUsb.LengthOfMacroData = GetMacorData(actions, macroUsb.MacroData, macroUsb.MacroData.Length - 1);
            macroUsb.CalculateCheckSum();

            MacroData macroData = new MacroData(MacroDirection.Set, macroIndex);
            // The serialized report is sent in slices: bytes 8 to 263 as packet 0, 264 to 519 as
            // packet 1, 520 to 775 as packet 2 and 776 to 1031 as packet 3. The serialized report
            // must therefore be at least 1032 bytes, or BlockCopy throws.
            byte[] bytes1 = StructToByteArrayConverter.Serialize(macroUsb);
            int srcOffset = 8;
            // dstOffset stays 0 because each packet refills macroData.Data from its start; only
            // srcOffset advances, by 256 per packet.
            int dstOffset = 0;
            int count = 256;
            Boolean succeeded = false;
            // The same macroData object is reused, so PackIndex, Data and the checksum are all set
            // again for each packet before it is sent.
            for(byte i = 0; i < 4; i++) {
                macroData.PackIndex = i;
                System.Buffer.BlockCopy(bytes1, srcOffset, macroData.Data, dstOffset, count);
                // Recomputed for every packet, after PackIndex and Data have changed.
                macroData.CalculateCheckSum();
                

                succeeded = ExecuteReport(ref macroData, 150);
                // Stops at the first packet the device rejects; the remaining packets are not sent
                // and false is returned.
                if(!succeeded) {
                    break;
                }

                srcOffset += count;
            }
            return succeeded;
        }
        /// <summary>
        /// Encodes actions into macroData from index 0 and returns the number of bytes written, so
        /// an empty list returns 0. Each action becomes a 3-byte delay record followed by 0 to 5
        /// bytes for the action itself. Encoding stops without error at the buffer limit, at the
        /// 964-byte mark, or when a size check throws MacroFullException, which is caught here.
        /// </summary>
        protected static UInt16 GetMacorData(List<MacroAction> actions, Byte[] macroData, Int32 maximumMacorDataLength) {
            UInt16 offset = 0;
            Int32 i = 0;
            try {
                for (i = 0; i < actions.Count; i++) {
                    // Checked before each action, so no new action starts at or past the limit,
                    // although the last one written can end close to it.
                    if(offset >= maximumMacorDataLength) {
                        break;
                    }
                    MacroAction action = actions[i];
                    // Delay record: 0x01, then the delay in milliseconds, low byte first. Example:
                    // 300 ms gives 300 % 256 = 44 and 300 / 256 = 1.17, cast to 1, so the bytes
                    // are 01 2C 01; the byte casts drop any fractional part.
                    if(action.TimeSpan.TotalMilliseconds > 0) {
                        if(offset >= 964) { // 1024 - 20 * 3
                            break;
                        }
                        macroData[offset] = 0x01;
                        ++offset;
                        macroData[offset] = (Byte)(action.TimeSpan.TotalMilliseconds % 256);
                        ++offset;
                        macroData[offset] = (Byte)(action.TimeSpan.TotalMilliseconds / 256);
                        ++offset;
                    } else {
                        // No new delay record starts once 964 bytes are used, even when
                        // maximumMacorDataLength is larger.
                        if(offset >= 964) { // 1024 - 20 * 3
                            break;
                        }
                        // A zero delay is not written as zero: this branch emits the same bytes
                        // the timed branch would give for 4 ms.
                        macroData[offset] = 0x01;
                        ++offset;
                        macroData[offset] = 0x04;
                        ++offset;
                        macroData[offset] = 0x00;
                        ++offset;
                    }
                    
                    // The action body follows its delay record. Mouse-button and key releases
                    // reuse the press code with bit 0x80 set, so 0x7A becomes 0xFA and a one-byte
                    // key code k becomes k | 128.
                    switch(action.MacroActionType) {
                        // Writes 0x80 and four fixed bytes, in the same five-byte layout the move
                        // case uses for X and Y.
                        case MacroActionTypeEnum.WIN32D:
                            // Needs room beyond these five bytes; otherwise MacroFullException
                            // ends encoding, and this action's delay record stays written and
                            // counted in the returned length.
                            if(offset + 5 < maximumMacorDataLength) {
                                macroData[offset] = 0x80;
                                ++offset;
                                macroData[offset] = 0xD0;
                                ++offset;
                                macroData[offset] = 0x8A;
                                ++offset;
                                macroData[offset] = 0xD0;
                                ++offset;
                                macroData[offset] = 0x8A;
                                ++offset;
                            } else {
                                throw new MacroFullException();
                            }
                            break;
                        // Both cases write 0x80, then X and Y as 16-bit little-endian values, e.g.
                        // X = 300 gives 0x2C, 0x01; only the low 16 bits of each coordinate are
                        // kept.
                        case MacroActionTypeEnum.WIN32M:
                        case MacroActionTypeEnum.WIN32U:
                            if(offset + 5 < maximumMacorDataLength) {
                                macroData[offset] = 0x80;
                                ++offset;
                                macroData[offset] = (Byte)(action.X & 0xFF);
                                ++offset;
                                macroData[offset] = (Byte)(action.X >> 8 & 0xFF);
                                ++offset;
                                macroData[offset] = (Byte)(action.Y & 0xFF);
                                ++offset;
                                macroData[offset] = (Byte)(action.Y >> 8 & 0xFF);
                                ++offset;
                            } else {
                                throw new MacroFullException();
                            }
                            break;
                        case MacroActionTypeEnum.WIN32MD:
                            if(offset + 1 < maximumMacorDataLength) {
                                // Buttons other than left, right and middle write nothing, so the
                                // action contributes only its delay record.
                                switch(action.Win32MouseKeys) {
                                    case Win32MouseKeys.LeftButton:
                                        macroData[offset] = 0x7A;
                                        ++offset;
                                        break;
                                    case Win32MouseKeys.RightButton:
                                        macroData[offset] = 0x7B;
                                        ++offset;
                                        break;
                                    case Win32MouseKeys.MiddleButton:
                                        macroData[offset] = 0x7C;
                                        ++offset;
                                        break;
                                }
                            } else {
                                throw new MacroFullException();
                            }
                            break;
                        case MacroActionTypeEnum.WIN32MU:
                            if(offset + 1 < maximumMacorDataLength) {
                                switch(action.Win32MouseKeys) {
                                    case Win32MouseKeys.LeftButton:
                                        macroData[offset] = 0xFA;
                                        ++offset;
                                        break;
                                    case Win32MouseKeys.RightButton:
                                        macroData[offset] = 0xFB;
                                        ++offset;
                                        break;
                                    case Win32MouseKeys.MiddleButton:
                                        macroData[offset] = 0xFC;
                                        ++offset;
                                        break;
                                }
                            } else {
                                throw new MacroFullException();
                            }
                            break;
                        case MacroActionTypeEnum.WIN32MW:
                            if(offset + 1 < maximumMacorDataLength) {
                                // Only the sign of Delta is encoded: any positive value gives
                                // 0xF8, while zero or a negative value gives 0x78; the magnitude
                                // is not stored.
                                if(action.Delta > 0) {
                                    macroData[offset] = 0xF8;
                                    ++offset;
                                } else {
                                    macroData[offset] = 0x78;
                                    ++offset;
                                }
                            } else {
                                throw new MacroFullException();
                            }
                            break;
                        case MacroActionTypeEnum.WIN32KD:
                            // The low byte of ScanCode drives the special-key switch and the first
                            // table lookup; the full value is kept in scanCode so that wider codes
                            // can be told apart.
                            Byte virtualKeyCode = action.VisualKeyCode;
                            Byte scanCodeLow = (byte)action.ScanCode;
                            UInt32 scanCode = action.ScanCode;
                            // For these two code and virtual-key pairs the scan code is widened:
                            // 0x1D with 0xA3 becomes 57373 (0xE01D), and 0x38 with 0xA5 becomes
                            // 57400 (0xE038). scanCodeLow then differs from scanCode, so the
                            // lookup below skips ScanCodeToVirtualKeyCode and tries
                            // ScanCodeToVirtualKeyCode2 with the widened value.
                            switch(scanCodeLow) {
                                case 0x1D:
                                    if(virtualKeyCode == 0xA3) {
                                        scanCode = 57373;
                                    }
                                    break;
                                case 0x38:
                                    if(virtualKeyCode == 0xA5) {
                                        scanCode = 57400;
                                    }
                                    break;
                            }
                            // When Flags is 1, the listed low codes are written as the single byte
                            // chosen below instead of going through the table lookups; 0x46, 0x4A,
                            // 0x4E and 0x4C leave scanCodeHight at 0 and fall through to the
                            // lookups.
                            if(action.Flags == 1) {
                                Byte scanCodeHight = 0;
                                switch(scanCodeLow) {
                                    case 0x52:
                                        // VK_INSERT
                                        scanCodeHight = 0x49;
                                        break;
                                    case 0x47:
                                        // VK_HOME
                                        scanCodeHight = 0x4A;
                                        break;
                                    case 0x49:
                                        // VK_PRIOR
                                        scanCodeHight = 0x4B;
                                        break;
                                    case 0x53:
                                        // VK_DELETE
                                        scanCodeHight = 0x4C;
                                        break;
                                    case 0x4F:
                                        // VK_END
                                        scanCodeHight = 0x4D;
                                        break;
                                    case 0x51:
                                        // VK_NEXT
                                        scanCodeHight = 0x4E;
                                        break;
                                    case 0x48:
                                        // VK_UP
                                        scanCodeHight = 0x52;
                                        break;
                                    case 0x4B:
                                        // VK_LEFT
                                        scanCodeHight = 0x50;
                                        break;
                                    case 0x50:
                                        // VK_DOWN
                                        scanCodeHight = 0x51;
                                        break;
                                    case 0x4D:
                                        // VK_RIGHT
                                        scanCodeHight = 0x4F;
                                        break;
                                    case 0x45:
                                        // VK_NUMLOCK
                                        scanCodeHight = 0x53;
                                        break;
                                    case 0x37:
                                        // VK_Multiply
                                        scanCodeHight = 0x46;
                                        break;
                                    case 0x1C:
                                        // VK_SEPARATOR
                                        scanCodeHight = 0x58;
                                        break;
                                    case 0x46:
                                        break;
                                    case 0x4A:
                                        break;
                                    case 0x4E:
                                        break;
                                    case 0x4C:
                                        break;
                                }
                                // This break leaves the action-type switch, so a special key never
                                // reaches the table lookups. If there is no room, the byte is
                                // dropped without MacroFullException and encoding continues with
                                // the next action.
                                if(scanCodeHight != 0) {
                                    if(offset + 1 < maximumMacorDataLength) {
                                        macroData[offset] = scanCodeHight;
                                        ++offset;
                                    }
                                    break;
                                }
                            }
                            // Lookup order: ScanCodeToVirtualKeyCode by low byte when ScanCode
                            // fits in one byte (0x1E equals its low byte, 0xE01D does not), then
                            // ScanCodeToVirtualKeyCode2 by the full code, then
                            // VirtualKeyCodeToHidUsageMapping2 by virtual key. If none of them
                            // match, only the delay record is written for this action.
                            if(ScanCodeToVirtualKeyCode.ContainsKey(scanCodeLow) && scanCodeLow == scanCode) {
                                if (offset + 1 < maximumMacorDataLength) {
                                    macroData[offset] = ScanCodeToVirtualKeyCode[scanCodeLow];
                                    ++offset;
                                }
                                else {
                                    throw new MacroFullException();
                                }
                            } else if(ScanCodeToVirtualKeyCode2.ContainsKey(scanCode)) {
                                if (offset + 1 < maximumMacorDataLength) {
                                    macroData[offset] = ScanCodeToVirtualKeyCode2[scanCode];
                                    ++offset;
                                }
                                else {
                                    throw new MacroFullException();
                                }
                            } else if(VirtualKeyCodeToHidUsageMapping2.ContainsKey(virtualKeyCode)) {
                                // Three-byte form: the marker 3, then the ushort value low byte
                                // first, e.g. 387 gives 3, 131, 1.
                                if (offset + 3 < maximumMacorDataLength) {
                                    UInt16 value = VirtualKeyCodeToHidUsageMapping2[virtualKeyCode];
                                    macroData[offset] = 3;
                                    ++offset;
                                    macroData[offset] = (Byte)(value & 0xFF);
                                    ++offset;
                                    macroData[offset] = (Byte)(value >> 8 & 0xFF);
                                    ++offset;
                                }
                                else {
                                    throw new MacroFullException();
                                }
                            }
                            break;
                        // Mirrors the key-down case, with the same widening and the same
                        // special-key table, but each one-byte code is written with bit 0x80 set.
                        case MacroActionTypeEnum.WIN32KU:
                            Byte virtualKeyCode1 = action.VisualKeyCode;
                            Byte scanCodeLow1 = (byte)action.ScanCode;
                            UInt32 scanCode1 = action.ScanCode;
                            switch(scanCodeLow1) {
                                case 0x1D:
                                    if(virtualKeyCode1 == 0xA3) {
                                        scanCode1 = 57373;
                                    }
                                    break;
                                case 0x38:
                                    if(virtualKeyCode1 == 0xA5) {
                                        scanCode1 = 57400;
                                    }
                                    break;
                            }
                            if(action.Flags == 1) {
                                Byte scanCodeHight = 0;
                                // special keys
                                switch(scanCodeLow1) {
                                    case 0x52:
                                        // VK_INSERT
                                        scanCodeHight = 0x49;
                                        break;
                                    case 0x47:
                                        // VK_HOME
                                        scanCodeHight = 0x4A;
                                        break;
                                    case 0x49:
                                        // VK_PRIOR
                                        scanCodeHight = 0x4B;
                                        break;
                                    case 0x53:
                                        // VK_DELETE
                                        scanCodeHight = 0x4C;
                                        break;
                                    case 0x4F:
                                        // VK_END
                                        scanCodeHight = 0x4D;
                                        break;
                                    case 0x51:
                                        // VK_NEXT
                                        scanCodeHight = 0x4E;
                                        break;
                                    case 0x48:
                                        // VK_UP
                                        scanCodeHight = 0x52;
                                        break;
                                    case 0x4B:
                                        // VK_LEFT
                                        scanCodeHight = 0x50;
                                        break;
                                    case 0x50:
                                        // VK_DOWN
                                        scanCodeHight = 0x51;
                                        break;
                                    case 0x4D:
                                        // VK_RIGHT
                                        scanCodeHight = 0x4F;
                                        break;
                                    case 0x45:
                                        // VK_NUMLOCK
                                        scanCodeHight = 0x53;
                                        break;
                                    case 0x37:
                                        // VK_Multiply
                                        scanCodeHight = 0x46;
                                        break;
                                    case 0x1C:
                                        // VK_SEPARATOR
                                        scanCodeHight = 0x58;
                                        break;
                                    case 0x46:
                                        break;
                                    case 0x4A:
                                        break;
                                    case 0x4E:
                                        break;
                                    case 0x4C:
                                        break;
                                }
                                if(scanCodeHight != 0) {
                                    if(offset + 1 < maximumMacorDataLength) {
                                        // Release form of the special key, e.g. 0x49 becomes 0xC9.
                                        macroData[offset] = (Byte)(scanCodeHight | 128);
                                        ++offset;
                                    }
                                    break;
                                }
                            }
                            // Same lookup order as for key down; the one-byte results are written
                            // with 0x80 set.
                            if(ScanCodeToVirtualKeyCode.ContainsKey(scanCodeLow1) && scanCodeLow1 == scanCode1) {
                                macroData[offset] = (Byte)(ScanCodeToVirtualKeyCode[scanCodeLow1] | 128);
                                ++offset;
                            } else if(ScanCodeToVirtualKeyCode2.ContainsKey(scanCode1)) {
                                macroData[offset] = (Byte)(ScanCodeToVirtualKeyCode2[scanCode1] | 128);
                                ++offset;
                            } else if(VirtualKeyCodeToHidUsageMapping2.ContainsKey(virtualKeyCode1)) {
                                // Releasing a three-byte key writes the marker 3 with a zero value
                                // instead of repeating the key's value.
                                if (offset + 3 < maximumMacorDataLength)
                                {
                                    macroData[offset] = 3;
                                    ++offset;
                                    macroData[offset] = 0;
                                    ++offset;
                                    macroData[offset] = 0;
                                    ++offset;
                                }
                                else
                                {
                                    throw new MacroFullException();
                                }
                            }
                            break;
                    }
                }
            } catch(MacroFullException) {
                //do nothing
            } catch(Exception) {
                // Any other exception is rethrown with its original stack trace; only
                // MacroFullException turns into a normal return with the bytes written so far.
                throw;
            }
            

            // Count of bytes written so far, which SaveMacro stores as LengthOfMacroData.
            return offset;
        }
        
        /// <summary>获取显示用的按键绑定信息</summary>
        /// <returns>返回显示用的按键绑定信息</returns>
        protected override Dictionary<string, Byte> GetMacroBindingList() {
           // Fills the four parameter sets from the current and default profile images;
           // _defProfileRead must already hold data from LoadMapping, or the indexing in
           // GetKeyMapping throws.
           GetKeyMapping();
            
           // Maps each macro name to how many primary or secondary bindings use it; a key bound on
           // both layers counts twice.
           Dictionary<string, Byte> macroBindingList = new Dictionary<string, byte>();
            // Index i serves both as the index into the parameter arrays and, cast to
            // LedKeyPosition, as the key position in the device queries.
            for (Int32 i = 0; i < primaryKeyParameter.KeyParameter.Length; i++)
            {
               // A slot counts as changed when any of its four primary bytes differs from the
               // default profile; the secondary bytes are compared only when the primary ones all
               // match.
               bool isChang = primaryKeyParameter.KeyParameter[i ].KeyParameterFunction != defprimaryKeyParameter.KeyParameter[i].KeyParameterFunction ||
                                                  primaryKeyParameter.KeyParameter[i ].KeyParameter1 != defprimaryKeyParameter.KeyParameter[i].KeyParameter1 ||
                                                  primaryKeyParameter.KeyParameter[i ].KeyParameter2 != defprimaryKeyParameter.KeyParameter[i].KeyParameter2 ||
                                                  primaryKeyParameter.KeyParameter[i ].KeyParameter3 != defprimaryKeyParameter.KeyParameter[i].KeyParameter3
                                                  ;
               if (!isChang)
               {
                   isChang = secondaryParameter.KeyParameter[i].KeyParameterFunction !=   defsecondaryParameter.KeyParameter[i].KeyParameterFunction ||
                                    secondaryParameter.KeyParameter[i].KeyParameter1 != defsecondaryParameter.KeyParameter[i].KeyParameter1 ||
                                    secondaryParameter.KeyParameter[i].KeyParameter2 != defsecondaryParameter.KeyParameter[i].KeyParameter2 ||
                                    secondaryParameter.KeyParameter[i].KeyParameter3 != defsecondaryParameter.KeyParameter[i].KeyParameter3;
               }
                // Keys that match the default profile on both layers are skipped without any
                // device query, so a macro binding that is already part of the default profile is
                // not counted.
                if (isChang)
                {
                    #region Primary
                    // The profile byte only selects candidates: the device is asked for the live
                    // key definition, and only a confirmed MacroFunction has its Parameter1
                    // resolved to a name with GetMacroName.
                    if(primaryKeyParameter.KeyParameter[i].KeyParameterFunction == (Byte)KeyFunction.MacroFunction) {
                        KeyFunctionRamFeatureReport keyFunctionRamFeatureReport = new KeyFunctionRamFeatureReport(GeneralUsbSubCommand.Get, GeneralUsbSubCommand.Primary, (LedKeyPosition)i, new KeyDefine());
                        if(ExecuteReport(ref keyFunctionRamFeatureReport, 5)) {
                            if(keyFunctionRamFeatureReport.KeyDefine.Function == KeyFunction.MacroFunction) {
                                string macroName = GetMacroName(keyFunctionRamFeatureReport.KeyDefine.Parameter1);
                                // The first binding adds the name with a count of 1; later
                                // bindings increment it.
                                if(macroBindingList.ContainsKey(macroName)) {
                                    ++macroBindingList[macroName];
                                } else {
                                    macroBindingList.Add(macroName, 1);
                                }
                            }
                        }
                    }
                    #endregion

                    #region Secondary
                    // Same query for the secondary layer; its count is added to the same entry, so
                    // a name's total spans both layers.
                    if (secondaryParameter.KeyParameter[i].KeyParameterFunction == (Byte)KeyFunction.MacroFunction)
                    {
                        KeyFunctionRamFeatureReport keyFunctionRamFeatureReport = new KeyFunctionRamFeatureReport(GeneralUsbSubCommand.Get, GeneralUsbSubCommand.Secondary, (LedKeyPosition)i, new KeyDefine());
                        if (ExecuteReport(ref keyFunctionRamFeatureReport, 5))
                        {
                            if (keyFunctionRamFeatureReport.KeyDefine.Function == KeyFunction.MacroFunction)
                            {
                                string macroName = GetMacroName(keyFunctionRamFeatureReport.KeyDefine.Parameter1);
                                if (macroBindingList.ContainsKey(macroName))
                                {
                                    ++macroBindingList[macroName];
                                }
                                else
                                {
                                    macroBindingList.Add(macroName, 1);
                                }
                            }
                        }
                    }
                    #endregion
                }
                
            }
            return macroBindingList;
        }
        /// <summary>
        /// Deletes a macro by sending one report that marks the slot with status 0xFF and zero data
        /// and name lengths. Returns false without sending when IsMacro is false or the index is 0.
        /// </summary>
        protected override Boolean DoDeleteMacro(Byte macroIndex) {
            if (!IsMacro) { return false; }
            if(macroIndex > 0) {
                MacroUsbFeatureReport macroUsb = new MacroUsbFeatureReport(MacroDirection.Set, macroIndex, ResponseCommand.MacroSet);
                macroUsb.MacroStatusOfUse = 0xFF;
                macroUsb.LengthOfMacroData = 0;
                macroUsb.LengthOfMacroName = 0;
                macroUsb.CalculateCheckSum();
                // Unlike SaveMacro, the whole report is sent directly instead of in 256-byte
                // MacroData packets.
                return ExecuteReport(ref macroUsb, 150);
            }
            return false;
        }
        /// <summary>
        /// Gate checked by DoDeleteMacro and ReadProfile256ByteLoop: while it is false, deletes
        /// return false, and profile reads neither send packets nor replace the target list. Starts
        /// true.
        /// </summary>
        public override bool IsMacro { 
            get { 
                return _isMacro; 
            } 
            set {
                _isMacro = value;
            }
        }
        private bool _isMacro = true;
        /// <summary>
        /// Clears every slot the status report marks as used by writing an empty name, status 0xFF
        /// and a zero data length. Only packet 0, bytes 8 to 263 of the serialized report, is sent
        /// for each slot.
        /// </summary>
        public void CleanAllMacroStatus() {
            MacroStatus macroStatus = new MacroStatus(MacroDirection.Get);
            if (ExecuteReport(ref macroStatus, 150))
            {
                byte[] bytes = StructToByteArrayConverter.Serialize(macroStatus);
                // Same slot numbering as LoadMapping: byte i describes slot i - 7.
                for (byte i = 8; i <= 107; i++)
                {
                    if (bytes[i] == 1)
                    {
                        byte macroIndex = (byte)(i - 7);
                        MacroUsbFeatureReport macroUsb = new MacroUsbFeatureReport(MacroDirection.Set, macroIndex, ResponseCommand.MacroSet);
                        macroUsb.SetName("");
                        macroUsb.MacroStatusOfUse = 0xFF;
                        macroUsb.LengthOfMacroData = 0;
                        macroUsb.CalculateCheckSum();

                        MacroData macroData = new MacroData(MacroDirection.Set, macroIndex);
                        byte[] bytes1 = StructToByteArrayConverter.Serialize(macroUsb);
                        int srcOffset = 8;
                        int dstOffset = 0;
                        int count = 256;
                        Boolean succeeded = false;
                        macroData.PackIndex = 0;
                        System.Buffer.BlockCopy(bytes1, srcOffset, macroData.Data, dstOffset, count);
                        macroData.CalculateCheckSum();

                        succeeded = ExecuteReport(ref macroData, 150);
                        // This break leaves the slot loop, so the first failed send ends the whole
                        // scan and later slots stay untouched.
                        if (!succeeded)
                        {
                            break;
                        }

                        srcOffset += count;
                    }
                }
            }
        }
        /// <summary>
        /// Reads a profile image as up to _readProfileLoop packets of 256 bytes, asking for packet
        /// i with index i and appending each packet's Reserved bytes in order; a full read yields
        /// 1536 bytes, with packet 1 starting at index 256. Returns false at once when the device
        /// is not initialized, leaving the list untouched.
        /// </summary>
        public bool ReadProfile256ByteLoop(Byte indexOfProfile, ref List<Byte> _ProfileRead) {
            if(!HidDevice.IsInitialized) {
                return false;
            }
            Boolean success = false;
            if (IsMacro)
            {
                List<Byte> totalData = new List<Byte>();
                for (Int32 i = 0; i < _readProfileLoop; i++)
                {
                    // IsMacro is checked again for each packet; if it turns false during the read,
                    // later packets are skipped and the check after the loop discards the partial
                    // data.
                    if (IsMacro)
                    {
                        ProfileUsbFeatureReport256 profileUsbFeatureReport256 = new ProfileUsbFeatureReport256(indexOfProfile, (Byte)i);
                        success = HidDevice.SetAndGetFeature(ref profileUsbFeatureReport256, 120);
                        // A failed packet ends the loop, yet the bytes gathered so far are still
                        // stored below while IsMacro is true, so the list can be shorter than 1536
                        // bytes while the method returns false.
                        if (!success)
                        {
                            break;
                        }
                        for (Int32 j = 0; j < 256; j++)
                        {
                            totalData.Add(profileUsbFeatureReport256.Reserved[j]);
                        }
                    }
                }
                // Assigning through ref replaces the caller's list with a new one, so earlier
                // contents are dropped rather than merged.
                if (IsMacro)
                    _ProfileRead = totalData;
            }
            // Returns the result of the last packet attempted, and false when IsMacro was false
            // from the start.
            return success;
        }
        /// <summary>
        /// Refreshes _defProfileRead from the default profile; its success flag is not checked.
        /// </summary>
        private void GerDefKeyMapping() {
            ReadProfile256ByteLoop(ProfileDefaultReadWrite, ref _defProfileRead);
        }
        /// <summary>
        /// Decodes 4-byte key entries from the current and default images into the four parameter
        /// sets. Primary entries start at 206 and secondary entries at 690, which is 484 bytes, or
        /// 121 entries, later. Both lists must reach index 690 + 4 * Length - 1, or the List
        /// indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public void GetKeyMapping() {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Reset();
            stopWatch.Start();
            // Refreshes only the current image; the default image is reused from the last
            // LoadMapping.
            ReadProfile256ByteLoop(ProfileCurrentReadWrite, ref _currentProfileRead);
            Int32 offsetSrc = 206;
            Int32 offsetSrc2 = 690;
            // Entry i occupies bytes 206 + 4i to 209 + 4i for primary and 690 + 4i to 693 + 4i for
            // secondary, e.g. i = 2 reads 214 to 217 and 698 to 701; each entry is the function
            // byte followed by parameters 1 to 3.
            for (Int32 i = 0; i < primaryKeyParameter.KeyParameter.Length; i++)
            {
                primaryKeyParameter.KeyParameter[i].KeyParameterFunction = _currentProfileRead[offsetSrc];
                primaryKeyParameter.KeyParameter[i].KeyParameter1 = _currentProfileRead[offsetSrc + 1];
                primaryKeyParameter.KeyParameter[i].KeyParameter2 = _currentProfileRead[offsetSrc + 2];
                primaryKeyParameter.KeyParameter[i].KeyParameter3 = _currentProfileRead[offsetSrc + 3];

                secondaryParameter.KeyParameter[i].KeyParameterFunction = _currentProfileRead[offsetSrc2];
                secondaryParameter.KeyParameter[i].KeyParameter1 = _currentProfileRead[offsetSrc2 + 1];
                secondaryParameter.KeyParameter[i].KeyParameter2 = _currentProfileRead[offsetSrc2 + 2];
                secondaryParameter.KeyParameter[i].KeyParameter3 = _currentProfileRead[offsetSrc2 + 3];

                defprimaryKeyParameter.KeyParameter[i].KeyParameterFunction = _defProfileRead[offsetSrc];
                defprimaryKeyParameter.KeyParameter[i].KeyParameter1 = _defProfileRead[offsetSrc + 1];
                defprimaryKeyParameter.KeyParameter[i].KeyParameter2 = _defProfileRead[offsetSrc + 2];
                defprimaryKeyParameter.KeyParameter[i].KeyParameter3 = _defProfileRead[offsetSrc + 3];

                defsecondaryParameter.KeyParameter[i].KeyParameterFunction = _defProfileRead[offsetSrc2];
                defsecondaryParameter.KeyParameter[i].KeyParameter1 = _defProfileRead[offsetSrc2 + 1];
                defsecondaryParameter.KeyParameter[i].KeyParameter2 = _defProfileRead[offsetSrc2 + 2];
                defsecondaryParameter.KeyParameter[i].KeyParameter3 = _defProfileRead[offsetSrc2 + 3];
                offsetSrc += 4;
                offsetSrc2 += 4;
            }
            // The elapsed time of the read and decode is written to the console on every call.
            stopWatch.Stop();
            Console.WriteLine("Time : " + stopWatch.Elapsed.TotalMilliseconds.ToString());
        }
}
}
