using System;

namespace MyNetLibrary.WinRing0 {
    /// <summary>
    /// The program's one way to the machine. Open() opens PX1Driver (on Windows) unless another
    /// backend was plugged in with Use; while nothing is open every call fails: false, 0, or no
    /// effect.
    /// </summary>
    public static class Ring0 {
        private static readonly object _lock = new object();
        private static RingZeroBase ring;

        /// <summary>
        /// Plugs a backend in place of PX1Driver (the machine stand-in of the tests); Open() then
        /// opens it.
        /// </summary>
        public static void Use(RingZeroBase backend) {
            lock (_lock)
                ring = backend;
        }

        public static bool IsOpen {
            get { return ring != null && ring.IsOpen(); }
        }

        public static void Open() {
            lock (_lock) {
                if (ring == null)
                    ring = new PX1Driver();
                ring.Open();
            }
        }

        /// <summary>
        /// Closes the backend (PX1Driver releases its CPU code and the driver); every call then
        /// fails until Open.
        /// </summary>
        public static void Close() {
            lock (_lock)
                ring?.Close();
        }

        public static uint GetPciAddress(byte bus, byte device, byte function) {
            return RingZeroBase.GetPciAddress(bus, device, function);
        }

        #region MSR and CPUID
        public static bool Rdmsr(uint index, out uint eax, out uint edx) {
            eax = edx = 0;
            return IsOpen && ring.Rdmsr(index, out eax, out edx);
        }

        public static bool Wrmsr(uint index, uint eax, uint edx) {
            return IsOpen && ring.Wrmsr(index, eax, edx);
        }

        public static bool RdmsrTx(uint index, out uint eax, out uint edx, ulong threadAffinityMask) {
            eax = edx = 0;
            return IsOpen && ring.RdmsrTx(index, out eax, out edx, threadAffinityMask);
        }

        public static bool WrmsrTx(uint index, uint eax, uint edx, ulong threadAffinityMask) {
            return IsOpen && ring.WrmsrTx(index, eax, edx, threadAffinityMask);
        }

        public static bool CpuidTx(uint index, uint ecxValue, out uint eax, out uint ebx, out uint ecx, out uint edx, ulong threadAffinityMask) {
            eax = ebx = ecx = edx = 0;
            return IsOpen && ring.CpuidTx(index, ecxValue, out eax, out ebx, out ecx, out edx, threadAffinityMask);
        }

        public static ulong Rdtsc() {
            return IsOpen ? ring.Rdtsc() : 0;
        }
        #endregion

        #region Overclocking mailbox
        public static bool getOverclockingMailbox(byte command, byte param1, byte param2, out uint data) {
            data = 0;
            return IsOpen && ring.getOverclockingMailbox(command, param1, param2, out data);
        }

        public static bool setOverclockingMailbox(byte command, byte param1, byte param2, uint data) {
            return IsOpen && ring.setOverclockingMailbox(command, param1, param2, data);
        }

        public static bool getOverclockingMailboxTx(byte command, byte param1, byte param2, out uint data, ulong threadAffinityMask) {
            data = 0;
            return IsOpen && ring.getOverclockingMailboxTx(command, param1, param2, out data, threadAffinityMask);
        }

        public static bool setOverclockingMailboxTx(byte command, byte param1, byte param2, uint data, ulong threadAffinityMask) {
            return IsOpen && ring.setOverclockingMailboxTx(command, param1, param2, data, threadAffinityMask);
        }

        public static bool WaitOcMailboxMutex(int millisecondsTimeout) {
            return IsOpen && ring.WaitOcMailboxMutex(millisecondsTimeout);
        }

        public static void ReleaseOcMailboxMutex() {
            if (IsOpen)
                ring.ReleaseOcMailboxMutex();
        }
        #endregion

        #region I/O ports
        public static byte ReadIoPortByte(uint port) {
            return IsOpen ? ring.ReadIoPortByte(port) : (byte)0;
        }

        public static void WriteIoPortByte(uint port, byte value) {
            if (IsOpen)
                ring.WriteIoPortByte(port, value);
        }

        public static uint ReadIoPortDWORD(uint port) {
            return IsOpen ? ring.ReadIoPortDWORD(port) : 0;
        }

        public static void WriteIoPortDWORD(uint port, uint value) {
            if (IsOpen)
                ring.WriteIoPortDWORD(port, value);
        }
        #endregion

        #region PCI configuration space
        // The register is taken as int as well, for offsets computed from a byte (b2Cap + 0x0C).
        public static bool ReadPciConfigByte(uint pciAddress, uint regAddress, out byte value) {
            value = 0xFF;
            return IsOpen && ring.ReadPciConfigByte(pciAddress, regAddress, out value);
        }

        public static bool ReadPciConfigByte(uint pciAddress, int regAddress, out byte value) {
            return ReadPciConfigByte(pciAddress, (uint)regAddress, out value);
        }

        public static bool ReadPciConfigWord(uint pciAddress, uint regAddress, out ushort value) {
            value = 0xFFFF;
            return IsOpen && ring.ReadPciConfigWord(pciAddress, regAddress, out value);
        }

        public static bool ReadPciConfigWord(uint pciAddress, int regAddress, out ushort value) {
            return ReadPciConfigWord(pciAddress, (uint)regAddress, out value);
        }

        public static bool ReadPciConfigDword(uint pciAddress, uint regAddress, out uint value) {
            value = 0xFFFFFFFF;
            return IsOpen && ring.ReadPciConfigDword(pciAddress, regAddress, out value);
        }

        public static bool ReadPciConfigDword(uint pciAddress, int regAddress, out uint value) {
            return ReadPciConfigDword(pciAddress, (uint)regAddress, out value);
        }
        #endregion

        #region Physical memory
        public static bool getMchbar(out uint mchbar) {
            mchbar = 0;
            return IsOpen && ring.getMchbar(out mchbar);
        }

        public static uint ReadPhysicalMemory<T>(UInt64 address, ref T buffer, uint count, uint unitSize) {
            return IsOpen ? ring.ReadPhysicalMemory(address, ref buffer, count, unitSize) : 0;
        }

        public static uint ReadPhysicalMemoryByte(UInt64 address, ref byte buffer, uint count, uint unitSize) {
            return IsOpen ? ring.ReadPhysicalMemoryByte(address, ref buffer, count, unitSize) : 0;
        }

        public static uint WritePhysicalMemoryUInt(UInt64 address, UInt32 buffer, uint count, uint unitSize) {
            return IsOpen ? ring.WritePhysicalMemoryUInt(address, buffer, count, unitSize) : 0;
        }
        #endregion
    }
}
