// Stand-in for a device on the SMBus (SPD EEPROM, voltage regulator, MCU): its registers, each
// command code holding its contents (little-endian, one byte for a byte register, two for a word,
// any length up to 32 for a block). Part of the machine stand-in (Machine.cs).
using System.Collections.Generic;

namespace MachineStandIn
{
    public class SmbusDevice
    {
        private readonly Dictionary<int, byte[]> _registers = new Dictionary<int, byte[]>();

        /// <param name="paged">PMBus paging: every command but PAGE (0x00) is kept per page, the
        /// page being what was last written to command 0x00.</param>
        public SmbusDevice(bool paged = false)
        {
            Paged = paged;
        }

        public bool Paged { get; }

        /// <summary>
        /// Sets a register on the current page; Set(0x00, page) chooses the page of a paged device.
        /// </summary>
        public virtual void Set(byte command, params byte[] contents)
        {
            _registers[key(command)] = (byte[])contents.Clone();
        }

        /// <summary>
        /// One byte register each, from command first on (an SPD image).
        /// </summary>
        public void SetBytes(byte first, params byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
                Set((byte)(first + i), bytes[i]);
        }

        /// <summary>
        /// The contents of a register on the current page; null when it was never set.
        /// </summary>
        public virtual byte[] Get(byte command)
        {
            return _registers.TryGetValue(key(command), out byte[] contents) ? contents : null;
        }

        private int key(byte command)
        {
            if (!Paged || command == 0x00)
                return command;
            byte[] page = _registers.TryGetValue(0x00, out byte[] p) ? p : new byte[1];
            return page[0] << 8 | command;
        }
    }
}
