// Stands for the Z490 boards' LED controller, an MCU on the SMBus (the board's device, not here):
// an SmbusDevice of the machine stand-in that answers the block commands of
// Z490Lib.Hardware.MCU.Z490Mcu. It reports its product and version, takes the write-enable
// handshake, switches between its application and its programmer, erases, flashes and sums the
// firmware, keeps the zones' modes and lengths of the mode block, and keeps every other command
// (the effects' parameters, dark mode) as a register. Numbers as chosen in README.
using System;
using MachineStandIn;

namespace Stubs
{
    public class SmbusMcu : SmbusDevice
    {
        private const byte Ok = 0xFC, Disabled = 0xFE, Refused = 0xFF;
        private const byte FlashAPBreak = 169, ReadInformation = 177, EnableWrite = 178, EraseAP = 179,
            EraseSector = 180, Checksum = 181, FlashAddress = 182, FlashData = 183, FlashAPComplete = 185,
            ModeBlock = 192, DarkMode = 221;
        private const int Zones = 3, SectorSize = 0x8000, ApBase = 0x8000;

        private readonly byte _application, _programmer;
        private readonly byte[] _modes = { 0, 0, 0 }, _lengths = new byte[Zones];
        private byte _product, _writeStatus = Refused;
        private uint _checksum, _address;

        /// <param name="application">The product ID its application reports.</param>
        /// <param name="programmer">The product ID its programmer (IAP) reports.</param>
        public SmbusMcu(byte application, byte programmer, byte major, byte minor)
        {
            _application = _product = application;
            _programmer = programmer;
            Major = major;
            Minor = minor;
            // Factory state: lights on; speed ranges (default, minimum, maximum cycle in ms) of
            // Breathing, Rainbow, Pulse, Rainbow Wave, Wave, Star, Colour Stack (130-136).
            base.Set(DarkMode, 1);
            ushort[][] ranges = { new ushort[] { 5000, 1000, 20000 }, new ushort[] { 5000, 1000, 20000 },
                new ushort[] { 5000, 1000, 20000 }, new ushort[] { 3000, 1008, 10000 }, new ushort[] { 40, 10, 500 },
                new ushort[] { 2000, 500, 10000 }, new ushort[] { 40, 10, 500 } };
            for (int i = 0; i < ranges.Length; i++)
            {
                var range = new byte[6];
                for (int j = 0; j < 3; j++)
                    BitConverter.GetBytes(ranges[i][j]).CopyTo(range, 2 * j);
                base.Set((byte)(130 + i), range);
            }
        }

        public byte Major { get; set; }
        public byte Minor { get; set; }
        public bool IsWriteEnabled => _writeStatus == Ok;
        public bool IsProgrammer => _product == _programmer;

        /// <summary>The firmware as flashed, from the first sector's start on.</summary>
        public byte[] Flash { get; } = new byte[6 * SectorSize];

        public override void Set(byte command, params byte[] contents)
        {
            switch (command)
            {
                case EnableWrite:
                    _writeStatus = match(contents, 0xC6, 0xEB, 0xEA, 0x15) ? Ok
                        : match(contents, 0x90, 0xEB, 0xCB, 0x34) ? Disabled : Refused;
                    break;
                case FlashAPBreak:
                    if (match(contents, 0xAA, 0xEB, 0x55, 0x66))
                        _product = _programmer;
                    break;
                case FlashAPComplete:
                    if (match(contents, 0xAA, 0xEB, 0x55, 0x66))
                    {
                        _product = _application;
                        _writeStatus = Refused;
                    }
                    break;
                case EraseSector:
                    int sector = contents.Length == 4 ? contents[1] : 0;
                    bool erased = IsWriteEnabled && sector >= 1 && sector <= 6 && match(contents, 0xBA, contents[1], 0xEB, 0x55);
                    if (erased)
                        Array.Clear(Flash, (sector - 1) * SectorSize, SectorSize);
                    base.Set(command, erased ? Ok : Refused, (byte)sector, 0xEB, 0x55);
                    break;
                case Checksum:
                    if (contents.Length == 5 && contents[0] == 0xBA)
                        _checksum = BitConverter.ToUInt32(contents, 1);
                    break;
                case FlashAddress:
                    if (contents.Length == 4)
                        _address = BitConverter.ToUInt32(contents, 0);
                    break;
                case FlashData:
                    foreach (byte b in contents)
                    {
                        long at = (long)_address - ApBase;
                        if (IsWriteEnabled && at >= 0 && at < Flash.Length)
                        {
                            Flash[at] = b;
                            _checksum += b;
                        }
                        _address++;
                    }
                    break;
                case ModeBlock:
                    // Nine bytes: modes, lengths, then a flag per zone whose mode is set; six bytes:
                    // a channel mark (0x01) per zone and its length.
                    for (int i = 0; i < Zones; i++)
                    {
                        if (contents.Length == 9 && contents[2 * Zones + i] == 1)
                            _modes[i] = contents[i];
                        if (contents.Length == 9 ? contents[Zones + i] != 0 : contents.Length == 6 && contents[i] == 1)
                            _lengths[i] = contents[Zones + i];
                    }
                    break;
                default:
                    base.Set(command, contents);
                    break;
            }
        }

        public override byte[] Get(byte command)
        {
            switch (command)
            {
                case ReadInformation:
                    return new byte[] { Ok, 0x58, _product, Major, Minor };
                case EnableWrite:
                    return new byte[] { _writeStatus, 0xEB, 0x00, 0x00 };
                case Checksum:
                    var reply = new byte[5];
                    reply[0] = Ok;
                    BitConverter.GetBytes(_checksum).CopyTo(reply, 1);
                    return reply;
                case FlashAddress:
                    return BitConverter.GetBytes(_address);
                case ModeBlock:
                    var block = new byte[3 * Zones];
                    _modes.CopyTo(block, 0);
                    _lengths.CopyTo(block, Zones);
                    return block;
                default:
                    return base.Get(command);
            }
        }

        private static bool match(byte[] contents, params byte[] expected)
        {
            if (contents.Length != expected.Length)
                return false;
            for (int i = 0; i < expected.Length; i++)
                if (contents[i] != expected[i])
                    return false;
            return true;
        }
    }
}
