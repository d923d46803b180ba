/*
 * Turns a recorded list of key, mouse and delay actions into the device's macro byte stream and
 * writes it to a HID device in fixed-size packages, keeping macro names per storage slot in an ini
 * file. The constructor reads the active Windows keyboard layout once, which picks either the
 * QWERTY or the QWERTZ key table for encoding. SaveMacro drives the main path:
 * CreateNewMacroDataSize picks a slot by name and erases it through DoDeleteMacro, GetMacorData
 * encodes the actions into MacroPackages, a create report announces slot and length, and each
 * package follows with its offset. Every device exchange sleeps between attempts and polls while
 * the device reports busy. DataPath must be set first, because its setter builds the ini reader
 * that slot lookup and GetMacroBindingList depend on.
 */
using ZensaLix.Hardwares.X20.Defines;
using JalnovexCore.DataStruct;
using JalnovexCore.Enum;
using JalnovexCore.Exceptions;
using JalnovexCore.Interface;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ZensaLix.Hardwares.X20
{
    /// <summary>
    /// State is per instance: the ini reader, the package list and the layout flag are shared
    /// between SaveMacro and its helpers, so two saves running at once on one instance would mix
    /// their packages in the same list.
    /// </summary>
    public class X20Macro : MacroFunctionBase
    {
        #region Constructor...

        /// <summary>
        /// Capacity of the buffer that receives the layout ID. CheckKeyboardQWERTYLayout compares
        /// the result against eight-character IDs, so nine leaves room for the terminating null the
        /// native call writes.
        /// </summary>
        private const int KL_NAMELENGTH = 9;

        /// <summary>
        /// The layout is read only here, so IsQWERTY reflects the layout active when the object was
        /// built. A later layout switch is not noticed unless IsQWERTY is assigned again, and
        /// GetMacorData reads that flag for every key action it encodes.
        /// </summary>
        public X20Macro(IMessageService messageService, IHidDevice hidDevice, Guid guid, ZensaLix.Hardwares.X20.Defines.CommandDeviceID commandDeviceID) : base(messageService, hidDevice, guid)
        {
            CommandDeviceID = commandDeviceID;
            //handle keyboard layout

            StringBuilder szKLName = new StringBuilder(KL_NAMELENGTH);
            // The native call's return value is not checked; whatever text the builder holds
            // afterwards becomes KeyboardLayoutName and is what decides the layout flag below.
            GetKeyboardLayoutName(szKLName);
            KeyboardLayoutName = szKLName.ToString();

            IsQWERTY = CheckKeyboardQWERTYLayout(KeyboardLayoutName);
        }
        [DllImport("user32.dll")]
        private static extern long GetKeyboardLayoutName(StringBuilder pwszKLID);

        #endregion

        #region Private methods...

        /// <summary>
        /// These five flags gate GetMacroBindingList: if any is true when it starts it returns an
        /// empty result at once, and setting one while a scan runs stops any further button
        /// requests.
        /// </summary>
        private bool _isGeneral;
        private bool _isDPI;
        private bool _isLOD;
        private bool _isLED;
        private bool _isKeyAssignment;
        private ZensaLix.Hardwares.X20.Defines.CommandDeviceID _commandDeviceID;
        private IniManager iniManager;
        private bool _isQWERTY;
        private bool _isMacro;
        /// <summary>
        /// Value handed to MacroFunctionBase through the override; the slot search in
        /// CreateNewMacroDataSize does not consult it and walks its own fixed range instead.
        /// </summary>
        protected override byte UserMacroCount => 32;

        public bool IsGeneral { get => _isGeneral; set => _isGeneral = value; }
        public bool IsDPI { get => _isDPI; set => _isDPI = value; }
        public bool IsLOD { get => _isLOD; set => _isLOD = value; }
        public bool IsLED { get => _isLED; set => _isLED = value; }
        public bool IsKeyAssignment { get => _isKeyAssignment; set => _isKeyAssignment = value; }
        public byte[] MacroPackage { get => _macroPackage; set => _macroPackage = value; }
        /// <summary>
        /// Assigning a path also rebuilds the ini reader for X20MacroData.ini in that folder, so
        /// this must happen before SaveMacro or GetMacroBindingList, and each later assignment
        /// points macro-name lookups at a different file.
        /// </summary>
        public string DataPath { get => _dataPath; set { _dataPath = value; X20MacroSetting(); } }
        /// <summary>
        /// Profile number sent with each button-mapping query in GetMacroBindingList; it starts at
        /// 1.
        /// </summary>
        public byte ProFileID { get => _profileID; set => _profileID = value; }
        /// <summary>
        /// Target ID placed in every create, write, delete and button-mapping report; the write
        /// report receives it cast to a byte.
        /// </summary>
        public ZensaLix.Hardwares.X20.Defines.CommandDeviceID CommandDeviceID { get => _commandDeviceID; set => _commandDeviceID = value; }
        /// <summary>
        /// Holds the layout ID read in the constructor; assigning it later does not recompute
        /// IsQWERTY.
        /// </summary>
        public string KeyboardLayoutName { get => _keyboardLayoutName; set => _keyboardLayoutName = value; }
        public bool IsQWERTY { get => _isQWERTY; set => _isQWERTY = value; }
        public override bool IsMacro { get => _isMacro; set => _isMacro = value; }

        #endregion
        #region Mapping...

        /// <summary>
        /// Physical key positions 1 to 115 mapped to one-byte HID usages; the next table holds
        /// exactly these pairs with key and value swapped. Because a collection initializer calls
        /// Add, a repeated key in any of these static tables throws when the type is first used, so
        /// values here must stay distinct for the reverse table to build.
        /// </summary>
        protected static Dictionary<byte, byte> KeyPositionToHidUsageMapping { get; } = new Dictionary<byte, byte>
        {
            { 1, 0x29 }, { 2, 0x3A }, { 3, 0x3B }, { 4, 0x3C }, { 5, 0x3D }, { 6, 0x3E }, { 7, 0x3F }, { 8, 0x40 }, { 9, 0x41 }, { 10, 0x42 },
            { 11, 0x43 }, { 12, 0x44 }, { 13, 0x45 }, { 14, 0x46 }, { 15, 0x47 }, { 16, 0x48 }, { 17, 0xB7 }, { 18, 0xB6 }, { 19, 0xCD }, { 20, 0xB5 },
            { 21, 0xA5 }, { 22, 0x35 }, { 23, 0x1E }, { 24, 0x1F }, { 25, 0x20 }, { 26, 0x21 }, { 27, 0x22 }, { 28, 0x23 }, { 29, 0x24 }, { 30, 0x25 },
            { 31, 0x26 }, { 32, 0x27 }, { 33, 0x2D }, { 34, 0x2E }, { 35, 0x2A }, { 36, 0x49 }, { 37, 0x4A }, { 38, 0x4B }, { 39, 0x53 }, { 40, 0x54 },
            { 41, 0x55 }, { 42, 0x56 }, { 43, 0xA6 }, { 44, 0x2B }, { 45, 0x14 }, { 46, 0x1A }, { 47, 0x08 }, { 48, 0x15 }, { 49, 0x17 }, { 50, 0x1C },
            { 51, 0x18 }, { 52, 0x0C }, { 53, 0x12 }, { 54, 0x13 }, { 55, 0x2F }, { 56, 0x30 }, { 57, 0x31 }, { 58, 0x4C }, { 59, 0x4D }, { 60, 0x4E },
            { 61, 0x5F }, { 62, 0x60 }, { 63, 0x61 }, { 64, 0x57 }, { 65, 0xA7 }, { 66, 0x39 }, { 67, 0x04 }, { 68, 0x16 }, { 69, 0x07 }, { 70, 0x09 },
            { 71, 0x0A }, { 72, 0x0B }, { 73, 0x0D }, { 74, 0x0E }, { 75, 0x0F }, { 76, 0x33 }, { 77, 0x34 }, { 78, 0x28 }, { 79, 0x5C }, { 80, 0x5D },
            { 81, 0x5E }, { 82, 0xA8 }, { 83, 0x71 }, { 84, 0x1D }, { 85, 0x1B }, { 86, 0x06 }, { 87, 0x19 }, { 88, 0x05 }, { 89, 0x11 }, { 90, 0x10 },
            { 91, 0x36 }, { 92, 0x37 }, { 93, 0x38 }, { 94, 0x75 }, { 95, 0xAA }, { 96, 0x52 }, { 97, 0xAB }, { 98, 0x59 }, { 99, 0x5A }, { 100, 0x5B },
            { 101, 0x58 }, { 102, 0xA9 }, { 103, 0x70 }, { 104, 0x73 }, { 105, 0x72 }, { 106, 0x2C }, { 107, 0x76 }, { 108, 0x77 }, { 109, 0x65 }, { 110, 0x74 },
            { 111, 0x50 }, { 112, 0x51 }, { 113, 0x4F }, { 114, 0x62 }, { 115, 0x63 }
        };
        /// <summary>
        /// Reverse of the position table above; an entry added to one must be added to the other
        /// with key and value swapped, or lookups in the two directions stop agreeing.
        /// </summary>
        protected static Dictionary<byte, byte> HidUsageToKeyPositionMapping { get; } = new Dictionary<byte, byte>
        {
            { 0x29, 1 }, { 0x3A, 2 }, { 0x3B, 3 }, { 0x3C, 4 }, { 0x3D, 5 }, { 0x3E, 6 }, { 0x3F, 7 }, { 0x40, 8 }, { 0x41, 9 }, { 0x42, 10 },
            { 0x43, 11 }, { 0x44, 12 }, { 0x45, 13 }, { 0x46, 14 }, { 0x47, 15 }, { 0x48, 16 }, { 0xB7, 17 }, { 0xB6, 18 }, { 0xCD, 19 }, { 0xB5, 20 },
            { 0xA5, 21 }, { 0x35, 22 }, { 0x1E, 23 }, { 0x1F, 24 }, { 0x20, 25 }, { 0x21, 26 }, { 0x22, 27 }, { 0x23, 28 }, { 0x24, 29 }, { 0x25, 30 },
            { 0x26, 31 }, { 0x27, 32 }, { 0x2D, 33 }, { 0x2E, 34 }, { 0x2A, 35 }, { 0x49, 36 }, { 0x4A, 37 }, { 0x4B, 38 }, { 0x53, 39 }, { 0x54, 40 },
            { 0x55, 41 }, { 0x56, 42 }, { 0xA6, 43 }, { 0x2B, 44 }, { 0x14, 45 }, { 0x1A, 46 }, { 0x08, 47 }, { 0x15, 48 }, { 0x17, 49 }, { 0x1C, 50 },
            { 0x18, 51 }, { 0x0C, 52 }, { 0x12, 53 }, { 0x13, 54 }, { 0x2F, 55 }, { 0x30, 56 }, { 0x31, 57 }, { 0x4C, 58 }, { 0x4D, 59 }, { 0x4E, 60 },
            { 0x5F, 61 }, { 0x60, 62 }, { 0x61, 63 }, { 0x57, 64 }, { 0xA7, 65 }, { 0x39, 66 }, { 0x04, 67 }, { 0x16, 68 }, { 0x07, 69 }, { 0x09, 70 },
            { 0x0A, 71 }, { 0x0B, 72 }, { 0x0D, 73 }, { 0x0E, 74 }, { 0x0F, 75 }, { 0x33, 76 }, { 0x34, 77 }, { 0x28, 78 }, { 0x5C, 79 }, { 0x5D, 80 },
            { 0x5E, 81 }, { 0xA8, 82 }, { 0x71, 83 }, { 0x1D, 84 }, { 0x1B, 85 }, { 0x06, 86 }, { 0x19, 87 }, { 0x05, 88 }, { 0x11, 89 }, { 0x10, 90 },
            { 0x36, 91 }, { 0x37, 92 }, { 0x38, 93 }, { 0x75, 94 }, { 0xAA, 95 }, { 0x52, 96 }, { 0xAB, 97 }, { 0x59, 98 }, { 0x5A, 99 }, { 0x5B, 100 },
            { 0x58, 101 }, { 0xA9, 102 }, { 0x70, 103 }, { 0x73, 104 }, { 0x72, 105 }, { 0x2C, 106 }, { 0x76, 107 }, { 0x77, 108 }, { 0x65, 109 }, { 0x74, 110 },
            { 0x50, 111 }, { 0x51, 112 }, { 0x4F, 113 }, { 0x62, 114 }, { 0x63, 115 }
        };
        /// <summary>
        /// Windows virtual-key codes to one-byte HID keyboard usages. The encoder in GetMacorData
        /// does not read this table; it uses the layout-specific QWERTY or QWERTZ copy chosen by
        /// IsQWERTY.
        /// </summary>
        protected static Dictionary<byte, byte> VirtualKeyCodeToHidUsageMapping1 { get; } = new Dictionary<byte, byte>
        {
            { 0x41, 0x04 }, { 0x42, 0x05 }, { 0x43, 0x06 }, { 0x44, 0x07 }, { 0x45, 0x08 }, { 0x46, 0x09 }, { 0x47, 0x0A }, { 0x48, 0x0B }, { 0x49, 0x0C }, { 0x4A, 0x0D },
            { 0x4B, 0x0E }, { 0x4C, 0x0F }, { 0x4D, 0x10 }, { 0x4E, 0x11 }, { 0x4F, 0x12 }, { 0x50, 0x13 }, { 0x51, 0x14 }, { 0x52, 0x15 }, { 0x53, 0x16 }, { 0x54, 0x17 },
            { 0x55, 0x18 }, { 0x56, 0x19 }, { 0x57, 0x1A }, { 0x58, 0x1B }, { 0x59, 0x1C }, { 0x5A, 0x1D }, { 0x31, 0x1E }, { 0x32, 0x1F }, { 0x33, 0x20 }, { 0x34, 0x21 },
            { 0x35, 0x22 }, { 0x36, 0x23 }, { 0x37, 0x24 }, { 0x38, 0x25 }, { 0x39, 0x26 }, { 0x30, 0x27 }, { 0x0D, 0x28 }, { 0x1B, 0x29 }, { 0x08, 0x2A }, { 0x09, 0x2B },
            { 0x20, 0x2C }, { 0xBD, 0x2D }, { 0xBB, 0x2E }, { 0xDB, 0x2F }, { 0xDD, 0x30 }, { 0xDC, 0x31 }, { 0xBA, 0x33 }, { 0xDE, 0x34 }, { 0xC0, 0x35 }, { 0xBC, 0x36 },
            { 0xBE, 0x37 }, { 0xBF, 0x38 }, { 0x14, 0x39 }, { 0x70, 0x3A }, { 0x71, 0x3B }, { 0x72, 0x3C }, { 0x73, 0x3D }, { 0x74, 0x3E }, { 0x75, 0x3F }, { 0x76, 0x40 },
            { 0x77, 0x41 }, { 0x78, 0x42 }, { 0x79, 0x43 }, { 0x7A, 0x44 }, { 0x7B, 0x45 }, { 0x2C, 0x46 }, { 0x91, 0x47 }, { 0x13, 0x48 }, { 0x2D, 0x49 }, { 0x24, 0x4A },
            { 0x21, 0x4B }, { 0x2E, 0x4C }, { 0x23, 0x4D }, { 0x22, 0x4E }, { 0x27, 0x4F }, { 0x25, 0x50 }, { 0x28, 0x51 }, { 0x26, 0x52 }, { 0x90, 0x53 }, { 0x6F, 0x54 },
            { 0x6A, 0x55 }, { 0x6D, 0x56 }, { 0x6B, 0x57 }, { 0xE1, 0x58 }, { 0x61, 0x59 }, { 0x62, 0x5A }, { 0x63, 0x5B }, { 0x64, 0x5C }, { 0x65, 0x5D }, { 0x66, 0x5E },
            { 0x67, 0x5F }, { 0x68, 0x60 }, { 0x69, 0x61 }, { 0x60, 0x62 }, { 0x6E, 0x63 }, { 0x5D, 0x65 }, { 0xA2, 0x70 }, { 0xA0, 0x71 }, { 0xA4, 0x72 }, { 0x5B, 0x73 },
            { 0xA3, 0x74 }, { 0xA1, 0x75 }, { 0xA5, 0x76 }, { 0x5C, 0x77 }, { 0x01, 0x81 }
        };
        /// <summary>
        /// Virtual-key codes translated to two-byte usages, stored as ushort because several values
        /// exceed 0xFF. GetMacorData writes each value low byte first after a consumer code: 0xB5
        /// maps to 0x183 and is written as 0x83 then 0x01. None of these keys appears in the
        /// keyboard tables.
        /// </summary>
        protected static Dictionary<byte, ushort> VirtualKeyCodeToHidUsageMapping2 { get; } = new Dictionary<byte, ushort>
        {
            { 0xB0, 0xB5 }, { 0xB1, 0xB6 }, { 0xB2, 0xB7 }, { 0xB3, 0xCD }, { 0xAD, 0xE2 }, { 0xAF, 0xE9 }, { 0xAE, 0xEA }, { 0xB5, 0x183 },
            { 0xB4, 0x18A }, { 0xB7, 0x192 }, { 0xB6, 0x194 }, { 0xAC, 0x223 }, { 0xA6, 0x224 }, { 0xA7, 0x225 }, { 0xA8, 0x227 }, { 0xAB, 0x22A }
        };
        /// <summary>
        /// Holds the pairs of VirtualKeyCodeToHidUsageMapping1 reversed, turning a one-byte usage
        /// back into a virtual-key code.
        /// </summary>
        protected static Dictionary<byte, byte> HidUsageToVirtualKeyCodeMapping1 { get; } = new Dictionary<byte, byte>
        {
            { 0x04, 0x41 }, { 0x05, 0x42 }, { 0x06, 0x43 }, { 0x07, 0x44 }, { 0x08, 0x45 }, { 0x09, 0x46 }, { 0x0A, 0x47 }, { 0x0B, 0x48 }, { 0x0C, 0x49 }, { 0x0D, 0x4A },
            { 0x0E, 0x4B }, { 0x0F, 0x4C }, { 0x10, 0x4D }, { 0x11, 0x4E }, { 0x12, 0x4F }, { 0x13, 0x50 }, { 0x14, 0x51 }, { 0x15, 0x52 }, { 0x16, 0x53 }, { 0x17, 0x54 },
            { 0x18, 0x55 }, { 0x19, 0x56 }, { 0x1A, 0x57 }, { 0x1B, 0x58 }, { 0x1C, 0x59 }, { 0x1D, 0x5A }, { 0x1E, 0x31 }, { 0x1F, 0x32 }, { 0x20, 0x33 }, { 0x21, 0x34 },
            { 0x22, 0x35 }, { 0x23, 0x36 }, { 0x24, 0x37 }, { 0x25, 0x38 }, { 0x26, 0x39 }, { 0x27, 0x30 }, { 0x28, 0x0D }, { 0x29, 0x1B }, { 0x2A, 0x08 }, { 0x2B, 0x09 },
            { 0x2C, 0x20 }, { 0x2D, 0xBD }, { 0x2E, 0xBB }, { 0x2F, 0xDB }, { 0x30, 0xDD }, { 0x31, 0xDC }, { 0x33, 0xBA }, { 0x34, 0xDE }, { 0x35, 0xC0 }, { 0x36, 0xBC },
            { 0x37, 0xBE }, { 0x38, 0xBF }, { 0x39, 0x14 }, { 0x3A, 0x70 }, { 0x3B, 0x71 }, { 0x3C, 0x72 }, { 0x3D, 0x73 }, { 0x3E, 0x74 }, { 0x3F, 0x75 }, { 0x40, 0x76 },
            { 0x41, 0x77 }, { 0x42, 0x78 }, { 0x43, 0x79 }, { 0x44, 0x7A }, { 0x45, 0x7B }, { 0x46, 0x2C }, { 0x47, 0x91 }, { 0x48, 0x13 }, { 0x49, 0x2D }, { 0x4A, 0x24 },
            { 0x4B, 0x21 }, { 0x4C, 0x2E }, { 0x4D, 0x23 }, { 0x4E, 0x22 }, { 0x4F, 0x27 }, { 0x50, 0x25 }, { 0x51, 0x28 }, { 0x52, 0x26 }, { 0x53, 0x90 }, { 0x54, 0x6F },
            { 0x55, 0x6A }, { 0x56, 0x6D }, { 0x57, 0x6B }, { 0x58, 0xE1 }, { 0x59, 0x61 }, { 0x5A, 0x62 }, { 0x5B, 0x63 }, { 0x5C, 0x64 }, { 0x5D, 0x65 }, { 0x5E, 0x66 },
            { 0x5F, 0x67 }, { 0x60, 0x68 }, { 0x61, 0x69 }, { 0x62, 0x60 }, { 0x63, 0x6E }, { 0x65, 0x5D }, { 0x70, 0xA2 }, { 0x71, 0xA0 }, { 0x72, 0xA4 }, { 0x73, 0x5B },
            { 0x74, 0xA3 }, { 0x75, 0xA1 }, { 0x76, 0xA5 }, { 0x77, 0x5C }, { 0x81, 0x01 }
        };
        /// <summary>
        /// Holds the pairs of VirtualKeyCodeToHidUsageMapping2 reversed; its keys are ushort so
        /// usages above 0xFF, such as 0x22A, can be looked up.
        /// </summary>
        protected static Dictionary<ushort, byte> HidUsageToVirtualKeyCodeMapping2 { get; } = new Dictionary<ushort, byte>
        {
            { 0xB5, 0xB0 }, { 0xB6, 0xB1 }, { 0xB7, 0xB2 }, { 0xCD, 0xB3 }, { 0xE2, 0xAD }, { 0xE9, 0xAF }, { 0xEA, 0xAE }, { 0x183, 0xB5 },
            { 0x18A, 0xB4 }, { 0x192, 0xB7 }, { 0x194, 0xB6 }, { 0x223, 0xAC }, { 0x224, 0xA6 }, { 0x225, 0xA7 }, { 0x227, 0xA8 }, { 0x22A, 0xAB }
        };
        /// <summary>
        /// Used by GetMacorData for key-down and key-up of ordinary keys when IsQWERTY is true.
        /// Modifier keys listed in the encoder's affected-key switch never reach this lookup even
        /// though they have entries here.
        /// </summary>
        protected static Dictionary<byte, byte> QWERTYKeyCodeToHidUsageMapping1 { get; } = new Dictionary<byte, byte>
        {
            { 0x41, 0x04 }, { 0x42, 0x05 }, { 0x43, 0x06 }, { 0x44, 0x07 }, { 0x45, 0x08 }, { 0x46, 0x09 }, { 0x47, 0x0A }, { 0x48, 0x0B }, { 0x49, 0x0C }, { 0x4A, 0x0D },
            { 0x4B, 0x0E }, { 0x4C, 0x0F }, { 0x4D, 0x10 }, { 0x4E, 0x11 }, { 0x4F, 0x12 }, { 0x50, 0x13 }, { 0x51, 0x14 }, { 0x52, 0x15 }, { 0x53, 0x16 }, { 0x54, 0x17 },
            { 0x55, 0x18 }, { 0x56, 0x19 }, { 0x57, 0x1A }, { 0x58, 0x1B }, { 0x59, 0x1C }, { 0x5A, 0x1D }, { 0x31, 0x1E }, { 0x32, 0x1F }, { 0x33, 0x20 }, { 0x34, 0x21 },
            { 0x35, 0x22 }, { 0x36, 0x23 }, { 0x37, 0x24 }, { 0x38, 0x25 }, { 0x39, 0x26 }, { 0x30, 0x27 }, { 0x0D, 0x28 }, { 0x1B, 0x29 }, { 0x08, 0x2A }, { 0x09, 0x2B },
            { 0x20, 0x2C }, { 0xBD, 0x2D }, { 0xBB, 0x2E }, { 0xDB, 0x2F }, { 0xDD, 0x30 }, { 0xDC, 0x31 }, { 0xBA, 0x33 }, { 0xDE, 0x34 }, { 0xC0, 0x35 }, { 0xBC, 0x36 },
            { 0xBE, 0x37 }, { 0xBF, 0x38 }, { 0x14, 0x39 }, { 0x70, 0x3A }, { 0x71, 0x3B }, { 0x72, 0x3C }, { 0x73, 0x3D }, { 0x74, 0x3E }, { 0x75, 0x3F }, { 0x76, 0x40 },
            { 0x77, 0x41 }, { 0x78, 0x42 }, { 0x79, 0x43 }, { 0x7A, 0x44 }, { 0x7B, 0x45 }, { 0x2C, 0x46 }, { 0x91, 0x47 }, { 0x13, 0x48 }, { 0x2D, 0x49 }, { 0x24, 0x4A },
            { 0x21, 0x4B }, { 0x2E, 0x4C }, { 0x23, 0x4D }, { 0x22, 0x4E }, { 0x27, 0x4F }, { 0x25, 0x50 }, { 0x28, 0x51 }, { 0x26, 0x52 }, { 0x90, 0x53 }, { 0x6F, 0x54 },
            { 0x6A, 0x55 }, { 0x6D, 0x56 }, { 0x6B, 0x57 }, { 0xE1, 0x58 }, { 0x61, 0x59 }, { 0x62, 0x5A }, { 0x63, 0x5B }, { 0x64, 0x5C }, { 0x65, 0x5D }, { 0x66, 0x5E },
            { 0x67, 0x5F }, { 0x68, 0x60 }, { 0x69, 0x61 }, { 0x60, 0x62 }, { 0x6E, 0x63 }, { 0x5D, 0x65 }, { 0xA2, 0x70 }, { 0xA0, 0x71 }, { 0xA4, 0x72 }, { 0x5B, 0x73 },
            { 0xA3, 0x74 }, { 0xA1, 0x75 }, { 0xA5, 0x76 }, { 0x5C, 0x77 }, { 0x01, 0x81 }
        };
        /// <summary>
        /// Used when IsQWERTY is false. Unlike the QWERTY table, key 0x5A maps to 0x1C and key 0x59
        /// maps to 0x1D, so those two codes trade places when encoded.
        /// </summary>
        protected static Dictionary<byte, byte> QWERTZKeyCodeToHidUsageMapping1 { get; } = new Dictionary<byte, byte>
        {
            { 0x41, 0x04 }, { 0x42, 0x05 }, { 0x43, 0x06 }, { 0x44, 0x07 }, { 0x45, 0x08 }, { 0x46, 0x09 }, { 0x47, 0x0A }, { 0x48, 0x0B }, { 0x49, 0x0C }, { 0x4A, 0x0D },
            { 0x4B, 0x0E }, { 0x4C, 0x0F }, { 0x4D, 0x10 }, { 0x4E, 0x11 }, { 0x4F, 0x12 }, { 0x50, 0x13 }, { 0x51, 0x14 }, { 0x52, 0x15 }, { 0x53, 0x16 }, { 0x54, 0x17 },
            { 0x55, 0x18 }, { 0x56, 0x19 }, { 0x57, 0x1A }, { 0x58, 0x1B }, { 0x5A, 0x1C }, { 0x59, 0x1D }, { 0x31, 0x1E }, { 0x32, 0x1F }, { 0x33, 0x20 }, { 0x34, 0x21 },
            { 0x35, 0x22 }, { 0x36, 0x23 }, { 0x37, 0x24 }, { 0x38, 0x25 }, { 0x39, 0x26 }, { 0x30, 0x27 }, { 0x0D, 0x28 }, { 0x1B, 0x29 }, { 0x08, 0x2A }, { 0x09, 0x2B },
            { 0x20, 0x2C }, { 0xBD, 0x2D }, { 0xBB, 0x2E }, { 0xDB, 0x2F }, { 0xDD, 0x30 }, { 0xDC, 0x31 }, { 0xBA, 0x33 }, { 0xDE, 0x34 }, { 0xC0, 0x35 }, { 0xBC, 0x36 },
            { 0xBE, 0x37 }, { 0xBF, 0x38 }, { 0x14, 0x39 }, { 0x70, 0x3A }, { 0x71, 0x3B }, { 0x72, 0x3C }, { 0x73, 0x3D }, { 0x74, 0x3E }, { 0x75, 0x3F }, { 0x76, 0x40 },
            { 0x77, 0x41 }, { 0x78, 0x42 }, { 0x79, 0x43 }, { 0x7A, 0x44 }, { 0x7B, 0x45 }, { 0x2C, 0x46 }, { 0x91, 0x47 }, { 0x13, 0x48 }, { 0x2D, 0x49 }, { 0x24, 0x4A },
            { 0x21, 0x4B }, { 0x2E, 0x4C }, { 0x23, 0x4D }, { 0x22, 0x4E }, { 0x27, 0x4F }, { 0x25, 0x50 }, { 0x28, 0x51 }, { 0x26, 0x52 }, { 0x90, 0x53 }, { 0x6F, 0x54 },
            { 0x6A, 0x55 }, { 0x6D, 0x56 }, { 0x6B, 0x57 }, { 0xE1, 0x58 }, { 0x61, 0x59 }, { 0x62, 0x5A }, { 0x63, 0x5B }, { 0x64, 0x5C }, { 0x65, 0x5D }, { 0x66, 0x5E },
            { 0x67, 0x5F }, { 0x68, 0x60 }, { 0x69, 0x61 }, { 0x60, 0x62 }, { 0x6E, 0x63 }, { 0x5D, 0x65 }, { 0xA2, 0x70 }, { 0xA0, 0x71 }, { 0xA4, 0x72 }, { 0x5B, 0x73 },
            { 0xA3, 0x74 }, { 0xA1, 0x75 }, { 0xA5, 0x76 }, { 0x5C, 0x77 }, { 0x01, 0x81 }
        };

        /// <summary>
        /// Public per-instance table combining the one-byte entries of Mapping1 with the ushort
        /// entries of Mapping2. Since the initializer calls Add, the two key sets must not overlap,
        /// otherwise constructing an X20Macro throws.
        /// </summary>
        public Dictionary<byte, ushort> VirtualKeyCodToHidUsage = new Dictionary<byte, ushort>
        {
            { 0x41, 0x04 }, { 0x42, 0x05 }, { 0x43, 0x06 }, { 0x44, 0x07 }, { 0x45, 0x08 }, { 0x46, 0x09 }, { 0x47, 0x0A }, { 0x48, 0x0B }, { 0x49, 0x0C }, { 0x4A, 0x0D },
            { 0x4B, 0x0E }, { 0x4C, 0x0F }, { 0x4D, 0x10 }, { 0x4E, 0x11 }, { 0x4F, 0x12 }, { 0x50, 0x13 }, { 0x51, 0x14 }, { 0x52, 0x15 }, { 0x53, 0x16 }, { 0x54, 0x17 },
            { 0x55, 0x18 }, { 0x56, 0x19 }, { 0x57, 0x1A }, { 0x58, 0x1B }, { 0x59, 0x1C }, { 0x5A, 0x1D }, { 0x31, 0x1E }, { 0x32, 0x1F }, { 0x33, 0x20 }, { 0x34, 0x21 },
            { 0x35, 0x22 }, { 0x36, 0x23 }, { 0x37, 0x24 }, { 0x38, 0x25 }, { 0x39, 0x26 }, { 0x30, 0x27 }, { 0x0D, 0x28 }, { 0x1B, 0x29 }, { 0x08, 0x2A }, { 0x09, 0x2B },
            { 0x20, 0x2C }, { 0xBD, 0x2D }, { 0xBB, 0x2E }, { 0xDB, 0x2F }, { 0xDD, 0x30 }, { 0xDC, 0x31 }, { 0xBA, 0x33 }, { 0xDE, 0x34 }, { 0xC0, 0x35 }, { 0xBC, 0x36 },
            { 0xBE, 0x37 }, { 0xBF, 0x38 }, { 0x14, 0x39 }, { 0x70, 0x3A }, { 0x71, 0x3B }, { 0x72, 0x3C }, { 0x73, 0x3D }, { 0x74, 0x3E }, { 0x75, 0x3F }, { 0x76, 0x40 },
            { 0x77, 0x41 }, { 0x78, 0x42 }, { 0x79, 0x43 }, { 0x7A, 0x44 }, { 0x7B, 0x45 }, { 0x2C, 0x46 }, { 0x91, 0x47 }, { 0x13, 0x48 }, { 0x2D, 0x49 }, { 0x24, 0x4A },
            { 0x21, 0x4B }, { 0x2E, 0x4C }, { 0x23, 0x4D }, { 0x22, 0x4E }, { 0x27, 0x4F }, { 0x25, 0x50 }, { 0x28, 0x51 }, { 0x26, 0x52 }, { 0x90, 0x53 }, { 0x6F, 0x54 },
            { 0x6A, 0x55 }, { 0x6D, 0x56 }, { 0x6B, 0x57 }, { 0xE1, 0x58 }, { 0x61, 0x59 }, { 0x62, 0x5A }, { 0x63, 0x5B }, { 0x64, 0x5C }, { 0x65, 0x5D }, { 0x66, 0x5E },
            { 0x67, 0x5F }, { 0x68, 0x60 }, { 0x69, 0x61 }, { 0x60, 0x62 }, { 0x6E, 0x63 }, { 0x5D, 0x65 }, { 0xA2, 0x70 }, { 0xA0, 0x71 }, { 0xA4, 0x72 }, { 0x5B, 0x73 },
            { 0xA3, 0x74 }, { 0xA1, 0x75 }, { 0xA5, 0x76 }, { 0x5C, 0x77 }, { 0x01, 0x81 },
            { 0xB0, 0xB5 }, { 0xB1, 0xB6 }, { 0xB2, 0xB7 }, { 0xB3, 0xCD }, { 0xAD, 0xE2 }, { 0xAF, 0xE9 }, { 0xAE, 0xEA }, { 0xB5, 0x183 },
            { 0xB4, 0x18A }, { 0xB7, 0x192 }, { 0xB6, 0x194 }, { 0xAC, 0x223 }, { 0xA6, 0x224 }, { 0xA7, 0x225 }, { 0xA8, 0x227 }, { 0xAB, 0x22A }
        };

        byte[] _macroPackage = new byte[X20Define.WriteMacroDataMaximumSizePerPackage];

        /// <summary>
        /// Filled by GetMacorData and sent by SaveMacro; each entry is
        /// WriteMacroDataMaximumSizePerPackage + 1 bytes. The list lives across calls, which is why
        /// SaveMacro clears it before encoding.
        /// </summary>
        List<byte[]> MacroPackages = new List<byte[]>();
        string _dataPath = "";
        byte _profileID = 1;
        string _keyboardLayoutName = "";

        #endregion

        #region Protected methods...

        /// <summary>
        /// Compares the ID as an exact, case-sensitive string. The eleven listed IDs select the
        /// QWERTZ table; every other value, the empty string included, falls to the default and
        /// selects QWERTY.
        /// </summary>
        private bool CheckKeyboardQWERTYLayout(string KeyboardLayoutName)
        {
            bool isQWERTY = true;
            switch (KeyboardLayoutName)
            {
                case "0000041c":
                case "00000405":
                case "00010405":
                case "00020405":
                case "0000040e":
                case "0001040e":
                case "00000407":
                case "00010407":
                case "00000807":
                case "0000046e":
                case "00000c1a":
                    isQWERTY = false;
                    break;
                default:
                    isQWERTY = true;
                    break;
            }
            return isQWERTY;
        }

        private void X20MacroSetting()
        {
            // Replaces any earlier reader, so CreateNewMacroDataSize and GetMacroBindingList
            // always read names from the folder most recently assigned to DataPath. The file name
            // is joined with a backslash, so DataPath is expected to name a folder.
            this.iniManager = new IniManager(this.DataPath + "\\X20MacroData.ini");
        }

        /// <summary>
        /// Runs synchronously with Thread.Sleep between device exchanges, so calling it on the UI
        /// thread blocks that thread for at least 50 ms per attempt. It returns false after showing
        /// a message box when the create step or any package write fails, and true once every
        /// package has been acknowledged.
        /// </summary>
        public override bool SaveMacro(string name, List<MacroAction> actions)
        {
            System.Console.WriteLine(name);
            // Must run before GetMacorData, which appends to this list; without it, packages left
            // over from an earlier save would be sent again ahead of the new ones.
            this.MacroPackages.Clear();
            //create macro size
            byte macroIndex = this.CreateNewMacroDataSize(name);

            bool result = false;
            // The slot index becomes the 16-bit value that both the create and the write reports
            // carry.
            ushort macroDataSize = macroIndex;

            //DataReverse
            byte[] temp = BitConverter.GetBytes(macroDataSize);
            // Swapping the two bytes moves the index into the high byte: index 3 gives bytes 03
            // 00, reversed to 00 03 and read back as 0x0300. This is the same value DoDeleteMacro
            // builds with a shift by 8.
            Array.Reverse(temp);
            macroDataSize = BitConverter.ToUInt16(temp, 0);

            uint reverseHidMacroDataSize;
            // GetMacorData both fills MacroPackages and returns the encoded byte count; the create
            // report announces this unpadded count, not the total size of the packages.
            reverseHidMacroDataSize = GetMacorData(actions);

            //DataReverse

            temp = BitConverter.GetBytes(reverseHidMacroDataSize);
            // All four bytes of the count are swapped the same way: a 70-byte stream, 0x00000046,
            // is sent as 0x46000000.
            Array.Reverse(temp);
            reverseHidMacroDataSize = BitConverter.ToUInt32(temp, 0);
            // Up to ten create attempts, each preceded by 50 ms. A false from ExecuteReport leaves
            // result false and simply moves on to the next attempt.
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(50);
                
                // A new report is built on every attempt; the status checked below is read from
                // this same object after the ref call.
                CreateMacroFeatureReport createMacroFeatureReport = new CreateMacroFeatureReport(CommandDeviceID, macroDataSize, reverseHidMacroDataSize);
                result = this.ExecuteReport(ref createMacroFeatureReport, 50);

                if (result)
                {
                    if (result && createMacroFeatureReport.Command.CommandStatus == CommandStatus.CommandSuccessful)
                    {
                        break;
                    }
                    else if (result && createMacroFeatureReport.Command.CommandStatus == CommandStatus.CommandBusy)
                    {
                        // Polling stops at the first successful status, which also ends the
                        // create attempts. If all 10 polls fail, result stays false and the outer
                        // loop sends the create request again.
                        for (int j = 0; j < 10; j++)
                        {
                            Thread.Sleep(50);

                            createMacroFeatureReport = new CreateMacroFeatureReport(CommandDeviceID, macroDataSize, reverseHidMacroDataSize);
                            // Busy polls go through HidDevice.GetFeature with 50 ms between them,
                            // about half a second in all before the outer loop tries again.
                            result = this.HidDevice.GetFeature(ref createMacroFeatureReport);

                            if (result && createMacroFeatureReport.Command.CommandStatus == CommandStatus.CommandSuccessful)
                            {
                                break;
                            }
                            result = false;
                        }
                        if (result)
                        {
                            break;
                        }
                    }
                    else
                    {
                        // Any other status counts as a failed attempt, and the create request is
                        // sent again on the next pass.
                        result = false;
                    }
                }
            }
            // Reached after ten attempts without success. No package has been written, but
            // CreateNewMacroDataSize has already erased whatever was stored in the chosen slot.
            if (!result)
            {
                MessageBox.Show("Create Macro size fail !");
                return result;
            }

            // Byte position of the current package within the macro, advanced by the full package
            // length after each write.
            uint offest = 0;
            // Stays null when MacroPackages is empty; the final check after the loop depends on
            // that.
            MacroDataFeatureReport macroDataFeatureReport = null;

            foreach (byte[] macroPackage in this.MacroPackages)
            {
                temp = BitConverter.GetBytes(offest);
                Array.Reverse(temp);
                // The offset is byte-swapped like the size and count above, so the package at
                // offset C is sent as C with its four bytes reversed.
                uint fwMacroOffest = BitConverter.ToUInt32(temp, 0);

                // Up to fifty attempts per package, 50 ms apart. Unlike the create step, a status
                // that is neither success nor busy ends the attempts for this package at once.
                for (int i = 0; i < 50; i++)
                {
                    Thread.Sleep(50);
                    

                    // The package length appears twice and is cast to byte, so the package size
                    // must fit in a byte. The last package goes out at full length, including its
                    // zero padding.
                    macroDataFeatureReport = new MacroDataFeatureReport(
                        (byte)CommandDeviceID,
                        (byte)macroPackage.Length,
                        macroDataSize,
                        fwMacroOffest,
                        (byte)macroPackage.Length,
                        macroPackage);

                    result = this.ExecuteReport(ref macroDataFeatureReport, 50);

                    if (result)
                    {
                        if (result && macroDataFeatureReport.Command.CommandStatus == CommandStatus.CommandSuccessful)
                        {
                            break;
                        }
                        else if (result && macroDataFeatureReport.Command.CommandStatus == CommandStatus.CommandBusy)
                        {
                            // Busy leads to up to 30 polls, about 1.5 s. Whatever they find, the
                            // break below ends the attempts for this package, so a busy reply
                            // never causes the same package to be resent.
                            for (int j = 0; j < 30; j++)
                            {
                                Thread.Sleep(50);

                               macroDataFeatureReport = new MacroDataFeatureReport(
                                    (byte)CommandDeviceID,
                                    (byte)macroPackage.Length,
                                    macroDataSize,
                                    fwMacroOffest,
                                    (byte)macroPackage.Length,
                                    macroPackage);
                                result = this.HidDevice.GetFeature(ref macroDataFeatureReport);

                                if (result && macroDataFeatureReport.Command.CommandStatus == CommandStatus.CommandSuccessful)
                                {
                                    break;
                                }
                                result = false;
                            }
                            break;
                        }
                        else
                        {
                            result = false;
                            break;
                        }
                    }
                }

                // The whole save stops at the first package that fails, and later packages are not
                // sent.
                if (!result)
                {
                    MessageBox.Show("Write Macro data fail !");
                    return result;
                }

                // With package size C, packages go out at offsets 0, C, 2C, and so on, however
                // much of the last one is padding.
                offest += (uint)macroPackage.Length;
            }

            // An empty action list has no package to write; the created macro is all there is.
            if (macroDataFeatureReport == null || macroDataFeatureReport.Command.CommandStatus == CommandStatus.CommandSuccessful)
                return true;
            return false;

        }

        /// <summary>
        /// This picks the storage index for a macro name. If a name in slots 1 to 254 of the ini
        /// file matches, that slot is reused; otherwise the first slot without a name is used, or
        /// slot 1 when every slot has one. iniManager exists only after DataPath has been set, so
        /// DataPath must be assigned before saving.
        /// </summary>
        private byte CreateNewMacroDataSize(string name)
        {
            byte nIndex = 1;
            byte freeIndex = 0;
            bool bSameNameMacroExist = false;
            //尋找有沒有同名的Macro;
            for (nIndex = 1; nIndex < 255; nIndex++)
            {
                // A missing key reads back as the empty default, so an absent name and an empty
                // stored name look the same. An empty name argument therefore matches the first
                // unnamed slot, which gives the same index the free-slot search would.
                string storedName = this.iniManager.ReadIniFile("MacroName", nIndex.ToString(), "");
                if (storedName == name)
                {
                    bSameNameMacroExist = true;
                    break;
                }
                // Only the first empty slot is remembered; the loop keeps going so that a matching
                // name further on still wins. The byte counter stops at 255, a bound it can reach,
                // whereas a bound of 256 would wrap it to 0 and never end the loop.
                if (freeIndex == 0 && storedName.Length == 0)
                {
                    freeIndex = nIndex;
                }

            }
            // When the loop finds no match it ends at 255, so the index is reset to the first
            // free slot, or the default slot, here.
            if (!bSameNameMacroExist)
            {
                nIndex = freeIndex > 0 ? freeIndex : (byte)1;
            }

            //刪除前一個Macro資料
            this.DoDeleteMacro(nIndex);
            // The erase result is not checked above: a failed erase shows its own message box, the
            // index is still returned, and SaveMacro goes on to create the macro in that slot.
            return nIndex;
        }

        /// <summary>
        /// Each action becomes a code byte from X20Define.MacroCode plus its operands, always
        /// followed by a delay. The byte stream is then cut into MacroPackages, and its unpadded
        /// length is returned.
        /// </summary>
        protected UInt16 GetMacorData(List<MacroAction> actions)
        {
            // Scratch buffer reused by both mouse-move cases to lay out the four coordinate bytes
            // before they are appended.
            byte[] Temp = new byte[4];
            List<byte> macroDatas = new List<byte>();

            try
            {
                for (int macroCount = 0; macroCount < actions.Count; macroCount++)
                {
                    MacroAction action = actions[macroCount];
                    MacroAction nextAction;
                    // The delay written after an action is the TimeSpan of the action that follows
                    // it; the last action has none, so it reuses its own. Example: TimeSpans 0,
                    // 80, 300 produce delays 80, 300, 300.
                    if (macroCount + 1 < actions.Count)
                        nextAction = actions[macroCount + 1];
                    else
                        nextAction = actions[macroCount];

                    byte virtualKeyCode = action.VisualKeyCode;
                    // Set for the left and right Win, Ctrl, Shift and Alt keys, which are written
                    // as affected-key codes rather than HID usages. The generic Shift, Control and
                    // Menu codes are not in this list and go through the table lookups instead.
                    bool isVirtualKeyCodeAffectedFlag = false;

                    switch ((Keys)action.VisualKeyCode)
                    {
                        case Keys.LWin:
                        case Keys.RWin:
                        case Keys.LControlKey:
                        case Keys.RControlKey:
                        case Keys.LShiftKey:
                        case Keys.RShiftKey:
                        case Keys.LMenu:
                        case Keys.RMenu:
                            isVirtualKeyCodeAffectedFlag = true;
                            break;
                    }

                    switch (action.MacroActionType)
                    {
                        case MacroActionTypeEnum.KeyDown:
                            if (isVirtualKeyCodeAffectedFlag)
                            {
                                // Modifier key-down is two bytes: the affected-key-down code, then
                                // the X20AffectedKey value chosen by the switch below.
                                macroDatas.Add((byte)X20Define.MacroCode.AffectedKeyDown);
                                switch ((Keys)action.VisualKeyCode)
                                {
                                    case Keys.LWin:
                                        macroDatas.Add((byte)X20AffectedKey.AffectedKeyLWIN);
                                        break;
                                    case Keys.RWin:
                                        macroDatas.Add((byte)X20AffectedKey.AffectedKeyRWIN);
                                        break;
                                    case Keys.LControlKey:
                                        macroDatas.Add((byte)X20AffectedKey.AffectedKeyL_CTRL);
                                        break;
                                    case Keys.RControlKey:
                                        macroDatas.Add((byte)X20AffectedKey.AffectedKeyR_CTRL);
                                        break;
                                    case Keys.LMenu:
                                        macroDatas.Add((byte)X20AffectedKey.AffectedKeyL_ALT);
                                        break;
                                    case Keys.RMenu:
                                        macroDatas.Add((byte)X20AffectedKey.AffectedKeyR_ALT);
                                        break;
                                    case Keys.LShiftKey:
                                        macroDatas.Add((byte)X20AffectedKey.AffectedKeyL_SHIFT);
                                        break;
                                    case Keys.RShiftKey:
                                        macroDatas.Add((byte)X20AffectedKey.AffectedKeyR_SHIFT);
                                        break;
                                }
                            }
                            else
                            {
                                // A key missing from the chosen table adds nothing here. If it is
                                // also missing from the consumer table, the action leaves only its
                                // delay in the stream.
                                if (IsQWERTY)
                                {
                                    if (QWERTYKeyCodeToHidUsageMapping1.ContainsKey(virtualKeyCode))
                                    {
                                        macroDatas.Add((byte)X20Define.MacroCode.KeyDown);
                                        macroDatas.Add(QWERTYKeyCodeToHidUsageMapping1[action.VisualKeyCode]);
                                    }
                                }
                                else
                                {
                                    if (QWERTZKeyCodeToHidUsageMapping1.ContainsKey(virtualKeyCode))
                                    {
                                        macroDatas.Add((byte)X20Define.MacroCode.KeyDown);
                                        macroDatas.Add(QWERTZKeyCodeToHidUsageMapping1[action.VisualKeyCode]);
                                    }
                                }
                            }

                            // This check runs regardless of the branch above. The consumer table
                            // shares no key with the keyboard tables, so at most one of the two
                            // lookups adds bytes. The value is written low byte first: 0x223 gives
                            // 0x23 then 0x02.
                            if (VirtualKeyCodeToHidUsageMapping2.ContainsKey(virtualKeyCode))
                            {
                                macroDatas.Add((byte)X20Define.MacroCode.ConsumerDown);
                                macroDatas.Add((byte)(VirtualKeyCodeToHidUsageMapping2[action.VisualKeyCode] & 0x00FF));
                                macroDatas.Add((byte)(VirtualKeyCodeToHidUsageMapping2[action.VisualKeyCode] >> 8 & 0x00FF));
                            }

                            break;
                        case MacroActionTypeEnum.KeyUp:
                            // Key-up mirrors key-down with the up codes, so a down and up pair for
                            // the same key resolves through the same table.
                            if (isVirtualKeyCodeAffectedFlag)
                            {
                                macroDatas.Add((byte)X20Define.MacroCode.AffectedKeyUp);
                                switch ((Keys)action.VisualKeyCode)
                                {
                                    case Keys.LWin:
                                        macroDatas.Add((byte)X20AffectedKey.AffectedKeyLWIN);
                                        break;
                                    case Keys.RWin:
                                        macroDatas.Add((byte)X20AffectedKey.AffectedKeyRWIN);
                                        break;
                                    case Keys.LControlKey:
                                        macroDatas.Add((byte)X20AffectedKey.AffectedKeyL_CTRL);
                                        break;
                                    case Keys.RControlKey:
                                        macroDatas.Add((byte)X20AffectedKey.AffectedKeyR_CTRL);
                                        break;
                                    case Keys.LMenu:
                                        macroDatas.Add((byte)X20AffectedKey.AffectedKeyL_ALT);
                                        break;
                                    case Keys.RMenu:
                                        macroDatas.Add((byte)X20AffectedKey.AffectedKeyR_ALT);
                                        break;
                                    case Keys.LShiftKey:
                                        macroDatas.Add((byte)X20AffectedKey.AffectedKeyL_SHIFT);
                                        break;
                                    case Keys.RShiftKey:
                                        macroDatas.Add((byte)X20AffectedKey.AffectedKeyR_SHIFT);
                                        break;
                                }
                            }
                            else
                            {
                                if (IsQWERTY)
                                {
                                    if (QWERTYKeyCodeToHidUsageMapping1.ContainsKey(virtualKeyCode))
                                    {
                                        macroDatas.Add((byte)X20Define.MacroCode.KeyUp);
                                        macroDatas.Add(QWERTYKeyCodeToHidUsageMapping1[action.VisualKeyCode]);
                                    }
                                }
                                else
                                {
                                    if (QWERTZKeyCodeToHidUsageMapping1.ContainsKey(virtualKeyCode))
                                    {
                                        macroDatas.Add((byte)X20Define.MacroCode.KeyUp);
                                        macroDatas.Add(QWERTZKeyCodeToHidUsageMapping1[action.VisualKeyCode]);
                                    }
                                }
                            }
                            if (VirtualKeyCodeToHidUsageMapping2.ContainsKey(virtualKeyCode))
                            {
                                macroDatas.Add((byte)X20Define.MacroCode.ConsumerUp);
                                macroDatas.Add((byte)(VirtualKeyCodeToHidUsageMapping2[action.VisualKeyCode] & 0x00FF));
                                macroDatas.Add((byte)(VirtualKeyCodeToHidUsageMapping2[action.VisualKeyCode] >> 8 & 0x00FF));
                            }

                            break;
                        case MacroActionTypeEnum.MouseWheel:
                            macroDatas.Add((byte)X20Define.MacroCode.MouseWheel);
                            
                            // Only a delta of exactly 120 is written as 0x01; every other value,
                            // 240 and 0 included, becomes 0xFF.
                            if (action.Delta == 120)
                                macroDatas.Add(0x01);
                            else
                                macroDatas.Add(0xFF);
                            break;
                        case MacroActionTypeEnum.MouseMove:
                        case MacroActionTypeEnum.MouseAbsoludeMove:
                            macroDatas.Add((byte)X20Define.MacroCode.MouseMove);
                            // X then Y, each as two bytes with the high byte first: X = 300
                            // (0x012C) gives 0x01, 0x2C. Relative and absolute moves are encoded
                            // identically under the same code byte.
                            Temp[0] = (byte)(action.X >> 8);
                            Temp[1] = (byte)(action.X & 0x00ff);
                            Temp[2] = (byte)(action.Y >> 8);
                            Temp[3] = (byte)(action.Y & 0x00ff);
                            macroDatas.Add(Temp[0]);
                            macroDatas.Add(Temp[1]);
                            macroDatas.Add(Temp[2]);
                            macroDatas.Add(Temp[3]);
                            break;
                        case MacroActionTypeEnum.MouseStop:
                            macroDatas.Add((byte)X20Define.MacroCode.MouseMove);
                            // Fixed bytes written under the MouseMove code, the same pair for X
                            // and for Y.
                            Temp[0] = 0xF4;
                            Temp[1] = 0x48;
                            Temp[2] = 0xF4;
                            Temp[3] = 0x48;
                            macroDatas.Add(Temp[0]);
                            macroDatas.Add(Temp[1]);
                            macroDatas.Add(Temp[2]);
                            macroDatas.Add(Temp[3]);
                            break;
                        case MacroActionTypeEnum.MouseClick:
                            macroDatas.Add((byte)X20Define.MacroCode.MouseButton);
                            // Buttons other than left, right and middle add no button byte after
                            // the code byte.
                            switch (action.Win32MouseKeys)
                            {
                                case Win32MouseKeys.MouseL:
                                    macroDatas.Add((byte)JalnovexCore.Enum.MouseButton.LeftButton);
                                    break;
                                case Win32MouseKeys.MouseR:
                                    macroDatas.Add((byte)JalnovexCore.Enum.MouseButton.RightButton);
                                    break;
                                case Win32MouseKeys.MouseM:
                                    macroDatas.Add((byte)JalnovexCore.Enum.MouseButton.MiddleButton);
                                    break;
                            }
                            break;
                        case MacroActionTypeEnum.MouseStopClick:
                            macroDatas.Add((byte)X20Define.MacroCode.MouseButton);
                            macroDatas.Add((byte)0x00);      //stop button
                            break;
                        default:
                            break;
                    }
                    // Delays of 255 ms or less take one byte; longer ones take two, high then low.
                    // Example: 300 ms gives LongDelay, then 1 (300/256 truncated), then 44 (300 %
                    // 256). The byte casts drop fractional milliseconds.
                    if (nextAction.TimeSpan.TotalMilliseconds <= 255)
                    {
                        macroDatas.Add((byte)X20Define.MacroCode.ShortDelay);
                        macroDatas.Add((byte)(nextAction.TimeSpan.TotalMilliseconds % 256));
                    }
                    else
                    {
                        macroDatas.Add((byte)X20Define.MacroCode.LongDelay);
                        macroDatas.Add((byte)(nextAction.TimeSpan.TotalMilliseconds / 256));
                        macroDatas.Add((byte)(nextAction.TimeSpan.TotalMilliseconds % 256));
                    }
                }
            }
            catch (MacroFullException) { }
            catch (Exception)
            {
                // Any other exception propagates before packing, so MacroPackages stays as
                // SaveMacro left it after clearing, and the save does not continue.
                throw;
            }

            // n is the write position inside the current package and p is that package's index in
            // MacroPackages; a new zero-filled package is started each time n returns to 0.
            int n = 0, p = 0;
            foreach (var b in macroDatas)
            {
                if (n == 0)
                {
                    MacroPackages.Add(new byte[X20Define.WriteMacroDataMaximumSizePerPackage + 1]);
                }

                MacroPackages[p][n] = b;
                n++;

                // Packages hold WriteMacroDataMaximumSizePerPackage + 1 bytes. With that size C, a
                // stream of 2C + 3 bytes fills two packages and leaves 3 bytes followed by zeros
                // in the third.
                if (n == X20Define.WriteMacroDataMaximumSizePerPackage + 1)
                {
                    n = 0;
                    p++;
                }
            }

            // An empty action list returns 0 and adds no package, which SaveMacro's final check
            // treats as success.
            return (ushort)macroDatas.Count;
        }

        /// <summary>
        /// Queries the macro memory figures only when HidDevice is not null; GetMacrosSpaceInfo
        /// itself returns false without sending anything when the device is not initialized.
        /// </summary>
        protected override void LoadMapping(Dictionary<byte, string> macroNamesMapping, Dictionary<string, byte> macroIndexsMapping)
        {
            if (this.HidDevice != null)
            {
                if (this.GetMacrosSpaceInfo(out uint maximumMemory, out uint availableMemory))
                {
                    uint maxMemory = maximumMemory;
                    uint avlMemory = availableMemory;
                }
            }
        }

        /// <summary>
        /// Sleeps for timeSpan before the exchange and passes the same value on to
        /// SetAndGetFeature, so a caller passing 20 waits 20 ms before each request, in addition to
        /// whatever that call does with the value.
        /// </summary>
        private bool ExecuteMacroUsbFeatureReport<T>(ref T report, int timeSpan)
        {
            Thread.Sleep(timeSpan);
            return this.HidDevice.SetAndGetFeature(ref report, timeSpan);
        }

        /// <summary>
        /// Counts how many buttons in the current profile are bound to each macro name by querying
        /// the mapping of every ButtonID. It returns an empty dictionary when any of the five Is*
        /// flags is set, and it needs DataPath set for the name lookup.
        /// </summary>
        protected override Dictionary<string, byte> GetMacroBindingList()
        {
            Dictionary<string, byte> bindingMacros = new Dictionary<string, byte>();

            if (!IsKeyAssignment && !IsGeneral && !IsDPI && !IsLOD && !IsLED)
            {
                bool result = false;
                // Each ButtonID gets up to ten attempts; a button whose attempts all fail is left
                // out of the counts.
                foreach(ButtonID id in Enum.GetValues(typeof(ButtonID)))
                {
                    // The flags are checked again on every attempt, so setting one during the scan
                    // stops further requests. The foreach still walks the remaining ButtonIDs, but
                    // each exits at once and the partial counts are returned.
                    for (int i = 0; i < 10; i++)
                    {
                        //強行跳出
                        if (IsKeyAssignment || IsGeneral || IsDPI || IsLOD || IsLED)
                            break;

                        ButtonMappingFeatureReport Report = new ButtonMappingFeatureReport(
                            CommandDeviceID: CommandDeviceID,
                            ProfileID: ProFileID,
                            ButtonID: id
                            );

                        result = ExecuteMacroUsbFeatureReport(ref Report, 20);
                        if (result)
                        {
                            string n = "";
                            if (result && Report.Command.CommandStatus == CommandStatus.CommandSuccessful)
                            {
                                if (Report.FunctionID == FunctionID.MacroI || Report.FunctionID == FunctionID.MacroII || Report.FunctionID == FunctionID.MacroIII)
                                {
                                    // Report.Data[1] is used as the slot key into the ini file; a
                                    // slot with no stored name is counted under the empty string.
                                    // Example: two buttons reporting slot 5, stored as Copy, give
                                    // Copy mapped to 2.
                                    n = this.iniManager.ReadIniFile("MacroName", Report.Data[1].ToString(), "");
                                    if (bindingMacros.ContainsKey(n))
                                    {
                                        bindingMacros[n]++;
                                        break;
                                    }
                                    else
                                    {
                                        bindingMacros.Add(n, 1);
                                    }
                                }
                                break;
                            }
                            else
                            {
                                // A reply with any other status is retried, within the ten
                                // attempts for this button.
                                result = false;
                            }
                        }
                    }
                }
            }
            return bindingMacros;
        }

        /// <summary>
        /// Sends a delete report for one slot, retrying up to ten times, and shows a message box
        /// before returning false when no attempt succeeds.
        /// </summary>
        protected override bool DoDeleteMacro(byte macroIndex)
        {
            if (macroIndex >= 0)
            {
                // The slot index goes into the high byte: 3 becomes 0x0300, the same value
                // SaveMacro obtains by byte-swapping.
                ushort macroDataSize = (ushort)(macroIndex << 8);
                bool result = false;
                for (int i = 0; i < 10; i++)
                {
                    // Together with the 20 ms inside ExecuteMacroUsbFeatureReport, each attempt
                    // waits about 40 ms before its request goes out.
                    Thread.Sleep(20);
                    DeleteMacroFeatureReport deleteMacroFeatureReport = new DeleteMacroFeatureReport(CommandDeviceID, macroDataSize);

                    result = ExecuteMacroUsbFeatureReport(ref deleteMacroFeatureReport, 20);

                    if (result)
                    {
                        if (result && deleteMacroFeatureReport.Command.CommandStatus == CommandStatus.CommandSuccessful)
                        {
                            break;
                        }
                        else if (result && deleteMacroFeatureReport.Command.CommandStatus == CommandStatus.CommandBusy)
                        {
                            // Busy is followed by up to ten GetFeature polls, 50 ms apart.
                            for (int j = 0; j < 10; j++)
                            {
                                Thread.Sleep(50);
                                deleteMacroFeatureReport = new DeleteMacroFeatureReport(CommandDeviceID, macroDataSize);
                                result = HidDevice.GetFeature(ref deleteMacroFeatureReport);

                                if (result && deleteMacroFeatureReport.Command.CommandStatus == CommandStatus.CommandSuccessful)
                                {
                                    break;
                                }
                                result = false;
                            }
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
                if (!result)
                {
                    MessageBox.Show("Erase macro data fail !");
                }
                return result;
            }
            return false;
        }

        /// <summary>
        /// Returns false with both outputs left at 0 when the device is not initialized. The
        /// outputs hold the figures from the last successful reply.
        /// </summary>
        public bool GetMacrosSpaceInfo(out uint maximumMemory, out uint availableMemory)
        {
            maximumMemory = 0;
            availableMemory = 0;

            if (!HidDevice.IsInitialized)
                return false;

            bool result = false;
            for (int i = 0; i < 10; i++)
            {
                // A new report per attempt means the in-place reversal below never runs twice on
                // the same arrays.
                MacrosSpaceInfoFeatureReport Report = new MacrosSpaceInfoFeatureReport();
                result = HidDevice.SetAndGetFeature(ref Report, 20);
            
                if (result && Report.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    // The arrays are reversed in place before reading, so the four bytes are taken
                    // high byte first: on a little-endian machine, 00 01 00 00 yields 65536.
                    Array.Reverse(Report.MaximumMemory);
                    maximumMemory = BitConverter.ToUInt32(Report.MaximumMemory, 0);
                    Array.Reverse(Report.AvailableMemory);
                    availableMemory = BitConverter.ToUInt32(Report.AvailableMemory, 0);
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        #endregion

    }
}
