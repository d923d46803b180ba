// Stand-in for the WinRing0 kernel driver and the machine behind it: a RingZeroBase whose
// registers are plain banks held here. MSRs (per thread where set so), with the overclocking
// mailbox at MSR 0x150 answering its commands from stored values (per thread where set so); CPUID
// leaves (per thread where set so); I/O ports, among
// them the 0x4E/0x4F Super I/O pair with its indirect path to the EC memory (and to the EC's
// flash through its ROM commands), the 0xCF8/0xCFC (and 0xCD8/0xCDC) PCI configuration pairs
// and an SMBus host controller running transfers against SmbusDevice registers; PCI
// configuration space with AMD's SMN window; physical memory.
// A test plugs it in with Ring0.Use(machine) and Ring0.Open(); the program never picks it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using MyNetLibrary.WinRing0;

namespace MachineStandIn
{
    public class Machine : RingZeroBase
    {
        /// <summary>The affinity mask of a thread not pinned by a Tx call.</summary>
        public const ulong AllThreads = ulong.MaxValue;

        private bool _isOpen;

        #region Backend
        public override Assembly GetAssembly()
        {
            return typeof(Machine).Assembly;
        }

        // There is no driver file behind the stand-in.
        public override bool ExtractDriver(string fileName)
        {
            return false;
        }

        public override bool IsOpen()
        {
            return _isOpen;
        }

        public override void Open()
        {
            _isOpen = true;
            __cpuid = cpuid;
            __rdtsc = () => (ulong)Stopwatch.GetTimestamp();
            m_bIsCpuid = IsCpuid();
            m_bIsMsr = IsMsr();
            m_bIsTsc = IsTsc();
        }

        public override void Close()
        {
            _isOpen = false;
            __cpuid = null;
            __rdtsc = null;
            if (_ocMailboxMutex != null)
            {
                _ocMailboxMutex.Close();
                _ocMailboxMutex = null;
            }
        }

        // No performance counters are kept.
        public override bool Rdpmc(uint counter, ref ulong pullCounter)
        {
            return false;
        }
        #endregion

        #region MSRs and threads
        private readonly Dictionary<uint, ulong> _msrs = new Dictionary<uint, ulong>();
        private readonly Dictionary<(uint, ulong), ulong> _threadMsrs = new Dictionary<(uint, ulong), ulong>();
        private readonly ThreadLocal<ulong> _threadMask = new ThreadLocal<ulong>(() => AllThreads);

        /// <summary>
        /// An MSR of every thread, or, with a one-thread affinity mask, of that thread only (read
        /// and written there by the Tx calls on that mask).
        /// </summary>
        public void SetMsr(uint index, ulong value, ulong threadAffinityMask = AllThreads)
        {
            if (threadAffinityMask == AllThreads)
                _msrs[index] = value;
            else
                _threadMsrs[(index, threadAffinityMask)] = value;
        }

        public ulong GetMsr(uint index, ulong threadAffinityMask = AllThreads)
        {
            return threadAffinityMask != AllThreads && _threadMsrs.TryGetValue((index, threadAffinityMask), out ulong value)
                ? value : _msrs[index];
        }

        protected override bool SetThreadAffinity(ulong mask, out ulong previous)
        {
            previous = _threadMask.Value;
            if (mask == 0)
                return false;
            _threadMask.Value = mask;
            return true;
        }

        // An MSR never set does not exist: reading or writing it fails, as RDMSR/WRMSR fault.
        public override bool Rdmsr(uint index, out uint eax, out uint edx)
        {
            ulong value = 0;
            bool result = index == OcMailbox ? readMailbox(out value)
                : _threadMsrs.TryGetValue((index, _threadMask.Value), out value) || _msrs.TryGetValue(index, out value);
            eax = (uint)value;
            edx = (uint)(value >> 32);
            return result;
        }

        public override bool Wrmsr(uint index, uint eax, uint edx)
        {
            if (index == OcMailbox)
            {
                writeMailbox(eax, edx);
                return true;
            }
            ulong value = (ulong)edx << 32 | eax;
            var key = (index, _threadMask.Value);
            if (_threadMsrs.ContainsKey(key))
                _threadMsrs[key] = value;
            else if (_msrs.ContainsKey(index))
                _msrs[index] = value;
            else
                return false;
            return true;
        }
        #endregion

        #region Overclocking mailbox (MSR 0x150)
        private const uint OcMailbox = 0x150;
        private const uint MailboxBusy = 0x80000000;

        /// <summary>Completion code of a command whose command and parameters hold no value.</summary>
        public const byte MailboxUnknownCommand = 0x01;

        private readonly Dictionary<(byte, byte, byte, ulong), uint> _mailbox = new Dictionary<(byte, byte, byte, ulong), uint>();
        private ulong _mailboxRegister;
        private int _busyReadsLeft;

        /// <summary>
        /// Write commands and the read command whose value each replaces.
        /// </summary>
        public Dictionary<byte, byte> MailboxWrites { get; } = new Dictionary<byte, byte>
        {
            { 0x11, 0x10 }, { 0x15, 0x14 }, { 0x19, 0x18 }, { 0x1D, 0x1C }, { 0x1F, 0x1E },
        };

        /// <summary>
        /// How many reads of MSR 0x150 after each command still show it busy.
        /// </summary>
        public int MailboxBusyReads { get; set; }

        /// <summary>
        /// The value a read command answers for these parameters on every thread, or, with a
        /// one-thread affinity mask, on that thread only (the Tx calls on that mask).
        /// </summary>
        public void SetMailbox(byte command, byte param1, byte param2, uint data, ulong threadAffinityMask = AllThreads)
        {
            _mailbox[(command, param1, param2, threadAffinityMask)] = data;
        }

        public uint GetMailbox(byte command, byte param1, byte param2, ulong threadAffinityMask = AllThreads)
        {
            return _mailbox[(command, param1, param2, threadAffinityMask)];
        }

        // The calling thread's own value where one is set, else the value of every thread.
        private (byte, byte, byte, ulong) mailboxKey(byte command, byte param1, byte param2)
        {
            var key = (command, param1, param2, _threadMask.Value);
            return _mailbox.ContainsKey(key) ? key : (command, param1, param2, AllThreads);
        }

        private void writeMailbox(uint eax, uint edx)
        {
            _mailboxRegister = (ulong)edx << 32 | eax;
            if ((edx & MailboxBusy) == 0)
                return;
            byte command = (byte)edx, param1 = (byte)(edx >> 8), param2 = (byte)(edx >> 16);
            uint data = eax;
            byte status = 0;
            if (MailboxWrites.TryGetValue(command, out byte readCommand) && _mailbox.ContainsKey(mailboxKey(readCommand, param1, param2)))
                _mailbox[mailboxKey(readCommand, param1, param2)] = data;
            else if (!_mailbox.TryGetValue(mailboxKey(command, param1, param2), out data))
                status = MailboxUnknownCommand;
            _mailboxRegister = (ulong)status << 32 | data;
            _busyReadsLeft = MailboxBusyReads;
        }

        private bool readMailbox(out ulong value)
        {
            value = _mailboxRegister;
            if (_busyReadsLeft > 0)
            {
                _busyReadsLeft--;
                value |= (ulong)MailboxBusy << 32;
            }
            return true;
        }
        #endregion

        #region CPUID
        private readonly Dictionary<(uint, uint, ulong), uint[]> _cpuid = new Dictionary<(uint, uint, ulong), uint[]>();

        /// <summary>
        /// A CPUID leaf of every thread, or, with a one-thread affinity mask, of that thread only
        /// (answered there to the Tx calls on that mask); leaves without subleaves are set under
        /// subleaf 0. Leaves never set answer zeros.
        /// </summary>
        public void SetCpuid(uint leaf, uint subleaf, uint eax, uint ebx, uint ecx, uint edx, ulong threadAffinityMask = AllThreads)
        {
            _cpuid[(leaf, subleaf, threadAffinityMask)] = new[] { eax, ebx, ecx, edx };
        }

        private bool cpuid(uint index, uint ecxValue, out uint eax, out uint ebx, out uint ecx, out uint edx)
        {
            uint[] r = _cpuid.TryGetValue((index, ecxValue, _threadMask.Value), out uint[] value)
                || _cpuid.TryGetValue((index, ecxValue, AllThreads), out value) ? value : new uint[4];
            eax = r[0];
            ebx = r[1];
            ecx = r[2];
            edx = r[3];
            return true;
        }
        #endregion

        #region I/O ports
        private readonly Dictionary<uint, byte> _ports = new Dictionary<uint, byte>();

        /// <summary>
        /// A plain port; ports never set read 0xFF.
        /// </summary>
        public void SetIoPort(uint port, byte value)
        {
            _ports[port] = value;
        }

        public override byte ReadIoPortByte(uint port)
        {
            if (isSmbusPort(port))
                return readSmbus(port - _smbusBase);
            if (port == SuperIoData)
                return readSuperIo(_superIoIndex);
            if (port == SuperIoIndex)
                return _superIoIndex;
            return _ports.TryGetValue(port, out byte value) ? value : (byte)0xFF;
        }

        public override void WriteIoPortByte(uint port, byte value)
        {
            if (isSmbusPort(port))
                writeSmbus(port - _smbusBase, value);
            else if (port == SuperIoData)
                writeSuperIo(_superIoIndex, value);
            else if (port == SuperIoIndex)
                _superIoIndex = value;
            else
                _ports[port] = value;
        }

        public override uint ReadIoPortDWORD(uint port)
        {
            if (configTarget(port, out uint pciAddress, out uint register))
            {
                readPci(pciAddress, register, 4, out ulong value);
                return (uint)value;
            }
            if (_configAddress.TryGetValue(port, out uint address))
                return address;
            uint bytes = 0;
            for (int i = 0; i < 4; i++)
                bytes |= (uint)ReadIoPortByte(port + (uint)i) << (8 * i);
            return bytes;
        }

        public override void WriteIoPortDWORD(uint port, uint value)
        {
            if (Array.IndexOf(ConfigAddressPorts, port) >= 0)
                _configAddress[port] = value;
            else if (configTarget(port, out uint pciAddress, out uint register))
                writePci(pciAddress, register, 4, value);
            else
                for (int i = 0; i < 4; i++)
                    WriteIoPortByte(port + (uint)i, (byte)(value >> (8 * i)));
        }
        #endregion

        #region Super I/O and EC memory (ports 0x4E/0x4F)
        private const uint SuperIoIndex = 0x4E;
        private const uint SuperIoData = 0x4F;
        // Super I/O registers 0x2E/0x2F are the index and data of the indirect registers, whose
        // 0x10/0x11 hold the EC memory address (low, high) and 0x12 its data.
        private const byte IndirectIndex = 0x2E;
        private const byte IndirectData = 0x2F;
        private const byte EcAddressLow = 0x10;
        private const byte EcAddressHigh = 0x11;
        private const byte EcData = 0x12;

        private readonly byte[] _superIo = new byte[256];
        private readonly byte[] _indirect = new byte[256];
        private readonly byte[] _ecMemory = new byte[0x10000];
        private byte _superIoIndex;

        /// <summary>
        /// EC memory from address on; an address is page (high byte) and index (low byte).
        /// </summary>
        public void SetEcMemory(ushort address, params byte[] bytes)
        {
            Array.Copy(bytes, 0, _ecMemory, address, bytes.Length);
        }

        public byte GetEcMemory(ushort address)
        {
            return _ecMemory[address];
        }

        private int ecAddress => _indirect[EcAddressHigh] << 8 | _indirect[EcAddressLow];

        private byte readSuperIo(byte index)
        {
            if (index != IndirectData)
                return _superIo[index];
            byte indirect = _superIo[IndirectIndex];
            return indirect == EcData ? _ecMemory[ecAddress] : _indirect[indirect];
        }

        private void writeSuperIo(byte index, byte value)
        {
            if (index != IndirectData)
                _superIo[index] = value;
            else if (_superIo[IndirectIndex] == EcData)
            {
                _ecMemory[ecAddress] = value;
                if (_flash != null && ecAddress == _romCommand && (value & RomBusy) != 0)
                    runRomCommand(value);
            }
            else
                _indirect[_superIo[IndirectIndex]] = value;
        }
        #endregion

        #region EC flash (ROM commands through EC memory)
        private const byte RomBusy = 0x80, RomError = 0x7F;
        private byte[] _flash;
        private ushort _romCommand, _romAddress, _romBuffer;

        /// <summary>
        /// Gives the EC a flash, worked through EC memory: writing the byte at command with bit 7
        /// set starts a command (low bits 0: read the 256-byte block at the flash address into the
        /// page at buffer; 1: erase the block and write that page to it; others answer 0x7F), the
        /// flash address being the three bytes at address, low byte first. Bit 7 clears when done.
        /// </summary>
        public void SetEcFlash(ushort command, ushort address, ushort buffer, byte[] flash)
        {
            _romCommand = command;
            _romAddress = address;
            _romBuffer = buffer;
            _flash = flash;
        }

        private void runRomCommand(byte command)
        {
            int block = _ecMemory[_romAddress] | _ecMemory[_romAddress + 1] << 8 | _ecMemory[_romAddress + 2] << 16;
            switch (command & ~RomBusy)
            {
                case 0:
                    Array.Copy(_flash, block, _ecMemory, _romBuffer, 256);
                    break;
                case 1:
                    Array.Copy(_ecMemory, _romBuffer, _flash, block, 256);
                    break;
                default:
                    _ecMemory[_romCommand] = RomError;
                    return;
            }
            _ecMemory[_romCommand] = (byte)(command & ~RomBusy);
        }
        #endregion

        #region SMBus host controller
        // Registers from the host's base: HST_STS 0x00, HST_CNT 0x02, HST_CMD 0x03, XMIT_SLVA 0x04,
        // HST_D0 0x05, HST_D1 0x06, block data 0x07 (through a 32-byte buffer whose pointer a
        // read of HST_CNT resets), AUX_CTL 0x0D.
        private const byte HostBusy = 0x01, Interrupt = 0x02, DeviceError = 0x04;
        private const byte Start = 0x40;
        private const byte ByteData = 0x08, WordData = 0x0C, Block = 0x14;

        private readonly Dictionary<byte, SmbusDevice> _smbusDevices = new Dictionary<byte, SmbusDevice>();
        private readonly byte[] _smbus = new byte[32];
        private readonly byte[] _smbusBlock = new byte[32];
        private int _blockIndex;
        private uint _smbusBase;
        private bool _hasSmbus;

        /// <summary>
        /// Where the host controller's 32 I/O ports start (the SMBus controller's I/O base).
        /// </summary>
        public void SetSmbusHost(uint baseAddress)
        {
            _smbusBase = baseAddress;
            _hasSmbus = true;
        }

        /// <summary>
        /// A device at address, as the boards write it to XMIT_SLVA (8-bit, read/write bit clear).
        /// </summary>
        public SmbusDevice AddSmbusDevice(byte address, bool paged = false)
        {
            var device = new SmbusDevice(paged);
            _smbusDevices[(byte)(address & 0xFE)] = device;
            return device;
        }

        /// <summary>
        /// A device with behaviour of its own (an SmbusDevice subclass) at address.
        /// </summary>
        public T AddSmbusDevice<T>(byte address, T device) where T : SmbusDevice
        {
            _smbusDevices[(byte)(address & 0xFE)] = device;
            return device;
        }

        private bool isSmbusPort(uint port)
        {
            return _hasSmbus && port >= _smbusBase && port < _smbusBase + 32;
        }

        private byte readSmbus(uint offset)
        {
            switch (offset)
            {
                case 0x02:
                    _blockIndex = 0;
                    return (byte)(_smbus[2] & ~Start);
                case 0x07:
                    return _smbusBlock[_blockIndex++ & 31];
                default:
                    return _smbus[offset];
            }
        }

        private void writeSmbus(uint offset, byte value)
        {
            switch (offset)
            {
                case 0x00:
                    _smbus[0] &= (byte)~value; // status bits clear where 1 is written
                    break;
                case 0x07:
                    _smbusBlock[_blockIndex++ & 31] = value;
                    break;
                default:
                    _smbus[offset] = value;
                    if (offset == 0x02 && (value & Start) != 0)
                        runSmbus();
                    break;
            }
        }

        // Runs the transfer HST_CNT names; the status ends with INTR on success, DEV_ERR when no
        // device answers the address, the register was never set, or the protocol is not served.
        private void runSmbus()
        {
            byte address = _smbus[4], command = _smbus[3];
            bool read = (address & 1) == 1;
            byte status = DeviceError;
            if (_smbusDevices.TryGetValue((byte)(address & 0xFE), out SmbusDevice device))
            {
                byte[] contents = read ? device.Get(command) : null;
                switch (_smbus[2] & 0x1C)
                {
                    case ByteData:
                    case WordData:
                        bool word = (_smbus[2] & 0x1C) == WordData;
                        if (!read)
                            device.Set(command, word ? new[] { _smbus[5], _smbus[6] } : new[] { _smbus[5] });
                        else if (contents == null)
                            break;
                        else
                        {
                            _smbus[5] = contents[0];
                            if (word)
                                _smbus[6] = contents.Length > 1 ? contents[1] : (byte)0;
                        }
                        status = Interrupt;
                        break;
                    case Block:
                        if (!read)
                        {
                            byte[] data = new byte[Math.Min(_smbus[5], (byte)32)];
                            Array.Copy(_smbusBlock, data, data.Length);
                            device.Set(command, data);
                        }
                        else if (contents == null)
                            break;
                        else
                        {
                            _smbus[5] = (byte)Math.Min(contents.Length, 32);
                            Array.Copy(contents, _smbusBlock, _smbus[5]);
                            _blockIndex = 0;
                        }
                        status = Interrupt;
                        break;
                }
            }
            _smbus[0] = (byte)(_smbus[0] & ~HostBusy | status);
        }
        #endregion

        #region PCI configuration space
        // Configuration mechanism #1: an address port (bit 31 enable, bus 16-23, device 11-15,
        // function 8-10, register 2-7) and its data port 4 above it.
        private static readonly uint[] ConfigAddressPorts = { 0xCF8, 0xCD8 };
        // SMN: host bridge 0:0:0 register 0xB8 takes an SMN address, 0xBC reads and writes there.
        private const uint SmnAddress = 0xB8, SmnData = 0xBC;

        private readonly Dictionary<uint, uint> _configAddress = new Dictionary<uint, uint>();
        private readonly Dictionary<uint, byte[]> _pci = new Dictionary<uint, byte[]>();
        private readonly Dictionary<uint, uint> _smn = new Dictionary<uint, uint>();

        /// <summary>
        /// Configuration bytes of a device from register on; the device exists from then on (its
        /// other registers read 0). Registers of absent devices read all ones.
        /// </summary>
        public void SetPciConfig(byte bus, byte device, byte function, uint register, params byte[] bytes)
        {
            uint pciAddress = GetPciAddress(bus, device, function);
            if (!_pci.TryGetValue(pciAddress, out byte[] space))
                _pci[pciAddress] = space = new byte[4096];
            Array.Copy(bytes, 0, space, register, bytes.Length);
        }

        public void SetPciConfigDword(byte bus, byte device, byte function, uint register, uint value)
        {
            SetPciConfig(bus, device, function, register, BitConverter.GetBytes(value));
        }

        /// <summary>
        /// A value in AMD's SMN space, which the program reaches through host bridge 0:0:0
        /// registers 0xB8/0xBC (so the host bridge must be set too).
        /// </summary>
        public void SetSmn(uint address, uint value)
        {
            _smn[address] = value;
        }

        public uint GetSmn(uint address)
        {
            return _smn.TryGetValue(address, out uint value) ? value : 0;
        }

        /// <summary>
        /// A write of the program into SMN space; a test's machine overrides it to answer what
        /// firmware behind an SMN register would (the SMU's message registers).
        /// </summary>
        protected virtual void WriteSmn(uint address, uint value)
        {
            SetSmn(address, value);
        }

        private bool configTarget(uint dataPort, out uint pciAddress, out uint register)
        {
            pciAddress = register = 0;
            if (!_configAddress.TryGetValue(dataPort - 4, out uint address) || (address & 0x80000000) == 0)
                return false;
            pciAddress = (address >> 8) & 0xFFFF;
            register = address & 0xFC;
            return true;
        }

        // Registers of absent devices read all ones; a register past the 4 KiB space fails.
        private bool readPci(uint pciAddress, uint register, int size, out ulong value)
        {
            value = ulong.MaxValue >> (64 - 8 * size);
            if (register > 4096 - size)
                return false;
            if (pciAddress == 0 && register == SmnData && size == 4)
            {
                readPci(0, SmnAddress, 4, out ulong smnAddress);
                value = GetSmn((uint)smnAddress);
            }
            else if (_pci.TryGetValue(pciAddress, out byte[] space))
            {
                value = 0;
                for (int i = 0; i < size; i++)
                    value |= (ulong)space[register + i] << (8 * i);
            }
            return true;
        }

        private bool writePci(uint pciAddress, uint register, int size, ulong value)
        {
            if (register > 4096 - size)
                return false;
            if (pciAddress == 0 && register == SmnData && size == 4)
            {
                readPci(0, SmnAddress, 4, out ulong smnAddress);
                WriteSmn((uint)smnAddress, (uint)value);
            }
            else if (_pci.TryGetValue(pciAddress, out byte[] space))
                for (int i = 0; i < size; i++)
                    space[register + i] = (byte)(value >> (8 * i));
            return true;
        }

        public override bool ReadPciConfigByte(uint pciAddress, uint regAddress, out byte value)
        {
            bool result = readPci(pciAddress, regAddress, 1, out ulong read);
            value = (byte)read;
            return result;
        }

        public override bool ReadPciConfigWord(uint pciAddress, uint regAddress, out ushort value)
        {
            bool result = readPci(pciAddress, regAddress, 2, out ulong read);
            value = (ushort)read;
            return result;
        }

        public override bool ReadPciConfigDword(uint pciAddress, uint regAddress, out uint value)
        {
            bool result = readPci(pciAddress, regAddress, 4, out ulong read);
            value = (uint)read;
            return result;
        }

        public override bool WritePciConfigByte(uint pciAddress, uint regAddress, byte value)
        {
            return writePci(pciAddress, regAddress, 1, value);
        }

        public override bool WritePciConfigWord(uint pciAddress, uint regAddress, ushort value)
        {
            return writePci(pciAddress, regAddress, 2, value);
        }

        public override bool WritePciConfigDword(uint pciAddress, uint regAddress, uint value)
        {
            return writePci(pciAddress, regAddress, 4, value);
        }
        #endregion

        #region Physical memory
        private readonly Dictionary<ulong, byte> _memory = new Dictionary<ulong, byte>();

        /// <summary>
        /// Physical memory bytes from address on; memory never set reads 0xFF.
        /// </summary>
        public void SetMemory(ulong address, params byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
                _memory[address + (ulong)i] = bytes[i];
        }

        public void SetMemoryDword(ulong address, uint value)
        {
            SetMemory(address, BitConverter.GetBytes(value));
        }

        public uint GetMemoryDword(ulong address)
        {
            return (uint)readMemory(address, 4);
        }

        private ulong readMemory(ulong address, int size)
        {
            ulong value = 0;
            for (int i = 0; i < size; i++)
                value |= (ulong)(_memory.TryGetValue(address + (ulong)i, out byte b) ? b : (byte)0xFF) << (8 * i);
            return value;
        }

        private void writeMemory(ulong address, int size, ulong value)
        {
            for (int i = 0; i < size; i++)
                _memory[address + (ulong)i] = (byte)(value >> (8 * i));
        }

        public override uint ReadPhysicalMemory<T>(ulong address, ref T buffer, uint count, uint unitSize)
        {
            buffer = (T)Convert.ChangeType(readMemory(address, Marshal.SizeOf(typeof(T))), typeof(T));
            return count * unitSize;
        }

        public override uint ReadPhysicalMemoryByte(ulong address, ref byte buffer, uint count, uint unitSize)
        {
            buffer = (byte)readMemory(address, 1);
            return count * unitSize;
        }

        public override uint WritePhysicalMemoryByte(ulong address, byte buffer, uint count, uint unitSize)
        {
            writeMemory(address, 1, buffer);
            return 1;
        }

        // Four bytes whatever unitSize says, as PX1Driver sends them.
        public override uint WritePhysicalMemoryUInt(ulong address, uint buffer, uint count, uint unitSize)
        {
            writeMemory(address, 4, buffer);
            return count * unitSize;
        }

        public override uint WritePhysicalMemory<T>(ulong address, ref T buffer, uint count, uint unitSize)
        {
            writeMemory(address, (int)unitSize, Convert.ToUInt64(buffer));
            return count * unitSize;
        }
        #endregion
    }
}
