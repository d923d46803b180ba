using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Threading;

namespace MyNetLibrary.WinRing0 {
    /// <summary>
    /// What a ring-0 backend gives: MSRs, I/O ports, PCI configuration space and physical memory
    /// (the abstract members), and what is built on them once for every backend: the CPUID/RDTSC
    /// code, the Tx forms that run on the threads of an affinity mask, the overclocking mailbox
    /// over MSR 0x150 with its named mutex, and MCHBAR.
    /// </summary>
    public abstract class RingZeroBase {
        #region Fields
        protected readonly object _lockMsr = new object();
        protected Mutex _ocMailboxMutex;

        protected ulong size;
        protected IntPtr codeBuffer;
        protected RdtscDelegate __rdtsc;
        protected CpuidDelegate __cpuid;
        protected bool m_bIsCpuid;
        protected bool m_bIsMsr;
        protected bool m_bIsTsc;

        private const uint OC_MAILBOX = 0x150;
        private const uint OC_MAILBOX_BUSY = 0x80000000;
        private const string OC_MAILBOX_MUTEX = "Global\\Access_OC_Mailbox";
        #endregion

        #region Code run by the CPU (copied to executable memory by the backend)
        public delegate ulong RdtscDelegate();
        public delegate bool CpuidDelegate(uint index, uint ecxValue, out uint eax, out uint ebx, out uint ecx, out uint edx);

        // rdtsc; ret (EDX:EAX is the 64-bit result)
        public static readonly byte[] RDTSC_32 = { 0x0F, 0x31, 0xC3 };
        // rdtsc; shl rdx, 32; or rax, rdx; ret
        public static readonly byte[] RDTSC_64 = { 0x0F, 0x31, 0x48, 0xC1, 0xE2, 0x20, 0x48, 0x09, 0xD0, 0xC3 };
        // stdcall (index, ecxValue, *eax, *ebx, *ecx, *edx): push ebx; push esi; load EAX/ECX from
        // the stack; cpuid; store the four registers through the pointers; pop; return 1; ret 18h
        public static readonly byte[] CPUID_32 = {
            0x53, 0x56, 0x8B, 0x44, 0x24, 0x0C, 0x8B, 0x4C, 0x24, 0x10, 0x0F, 0xA2,
            0x8B, 0x74, 0x24, 0x14, 0x89, 0x06, 0x8B, 0x74, 0x24, 0x18, 0x89, 0x1E,
            0x8B, 0x74, 0x24, 0x1C, 0x89, 0x0E, 0x8B, 0x74, 0x24, 0x20, 0x89, 0x16,
            0x5E, 0x5B, 0xB8, 0x01, 0x00, 0x00, 0x00, 0xC2, 0x18, 0x00 };
        // Windows x64 (RCX index, RDX ecxValue, R8 *eax, R9 *ebx, stack *ecx, *edx): push rbx;
        // mov eax, ecx; mov ecx, edx; cpuid; store through R8, R9 and the two stack pointers;
        // pop rbx; return 1
        public static readonly byte[] CPUID_64_WINDOWS = {
            0x53, 0x89, 0xC8, 0x89, 0xD1, 0x0F, 0xA2, 0x41, 0x89, 0x00, 0x41, 0x89, 0x19,
            0x48, 0x8B, 0x44, 0x24, 0x30, 0x89, 0x08, 0x48, 0x8B, 0x44, 0x24, 0x38, 0x89, 0x10,
            0x5B, 0xB8, 0x01, 0x00, 0x00, 0x00, 0xC3 };

        protected bool IsCpuid() {
            return __cpuid != null && __cpuid(0, 0, out _, out _, out _, out _);
        }

        // CPUID leaf 1, EDX bit 5: RDMSR/WRMSR are present.
        protected bool IsMsr() {
            return __cpuid(1, 0, out _, out _, out _, out uint edx) && (edx & 0x20) != 0;
        }

        // CPUID leaf 1, EDX bit 4: RDTSC is present.
        protected bool IsTsc() {
            return __cpuid(1, 0, out _, out _, out _, out uint edx) && (edx & 0x10) != 0;
        }
        #endregion

        #region Backend
        public abstract Assembly GetAssembly();
        public abstract bool ExtractDriver(string fileName);
        public abstract bool IsOpen();
        public abstract void Open();
        public abstract void Close();

        public abstract bool Rdmsr(uint index, out uint eax, out uint edx);
        public abstract bool Rdpmc(uint counter, ref UInt64 pullCounter);
        public abstract bool Wrmsr(uint index, uint eax, uint edx);

        public abstract byte ReadIoPortByte(uint port);
        public abstract void WriteIoPortByte(uint port, byte value);
        public abstract uint ReadIoPortDWORD(uint port);
        public abstract void WriteIoPortDWORD(uint port, uint value);

        public abstract uint ReadPhysicalMemory<T>(UInt64 address, ref T buffer, uint count, uint unitSize);
        public abstract uint ReadPhysicalMemoryByte(UInt64 address, ref Byte buffer, uint count, uint unitSize);
        public abstract uint WritePhysicalMemoryByte(UInt64 address, Byte buffer, uint count, uint unitSize);
        public abstract uint WritePhysicalMemoryUInt(UInt64 address, UInt32 buffer, uint count, uint unitSize);
        public abstract uint WritePhysicalMemory<T>(UInt64 address, ref T buffer, uint count, uint unitSize);

        public abstract bool ReadPciConfigByte(uint pciAddress, uint regAddress, out Byte value);
        public abstract bool ReadPciConfigWord(uint pciAddress, uint regAddress, out UInt16 value);
        public abstract bool ReadPciConfigDword(uint pciAddress, uint regAddress, out UInt32 value);
        public abstract bool WritePciConfigByte(uint pciAddress, uint regAddress, Byte value);
        public abstract bool WritePciConfigWord(uint pciAddress, uint regAddress, UInt16 value);
        public abstract bool WritePciConfigDword(uint pciAddress, uint regAddress, UInt32 value);
        #endregion

        #region Threads
        /// <summary>
        /// Moves the calling thread onto the logical processors of mask; previous is the mask to
        /// put back. False when the mask names no processor of this machine.
        /// </summary>
        protected virtual bool SetThreadAffinity(ulong mask, out ulong previous) {
            previous = (ulong)NativeMethods.SetThreadAffinityMask(NativeMethods.GetCurrentThread(), (UIntPtr)mask);
            return previous != 0;
        }

        private bool onThreads(ulong threadAffinityMask, Func<bool> operation) {
            // The managed thread stays on its OS thread while the affinity is changed.
            Thread.BeginThreadAffinity();
            try {
                if (!SetThreadAffinity(threadAffinityMask, out ulong previous))
                    return false;
                try {
                    return operation();
                } finally {
                    SetThreadAffinity(previous, out _);
                }
            } finally {
                Thread.EndThreadAffinity();
            }
        }

        public bool RdmsrTx(uint index, out uint eax, out uint edx, ulong threadAffinityMask) {
            uint a = 0, d = 0;
            bool result = onThreads(threadAffinityMask, () => Rdmsr(index, out a, out d));
            eax = a;
            edx = d;
            return result;
        }

        public bool WrmsrTx(uint index, uint eax, uint edx, ulong threadAffinityMask) {
            return onThreads(threadAffinityMask, () => Wrmsr(index, eax, edx));
        }

        // The time-stamp counter of the processor the calling thread runs on; 0 without RDTSC.
        public ulong Rdtsc() {
            return m_bIsTsc && __rdtsc != null ? __rdtsc() : 0;
        }

        public bool CpuidTx(uint index, uint ecxValue, out uint eax, out uint ebx, out uint ecx, out uint edx, ulong threadAffinityMask) {
            uint a = 0, b = 0, c = 0, d = 0;
            bool result = __cpuid != null
                && onThreads(threadAffinityMask, () => __cpuid(index, ecxValue, out a, out b, out c, out d));
            eax = a;
            ebx = b;
            ecx = c;
            edx = d;
            return result;
        }
        #endregion

        #region Overclocking mailbox (MSR 0x150)
        /// <summary>
        /// One mailbox command: EDX = busy bit 31 | param2 (bits 16-23) | param1 (bits 8-15) |
        /// command (bits 0-7), EAX = data. The CPU clears the busy bit when done and leaves the
        /// completion code in EDX bits 0-7 (0 = success) and the answer in EAX.
        /// </summary>
        private bool ocMailbox(byte command, byte param1, byte param2, ref uint data) {
            lock (_lockMsr) {
                uint edx = OC_MAILBOX_BUSY | (uint)param2 << 16 | (uint)param1 << 8 | command;
                if (!Wrmsr(OC_MAILBOX, data, edx))
                    return false;
                for (int i = 0; i < 100; i++) {
                    if (!Rdmsr(OC_MAILBOX, out uint eax, out edx))
                        return false;
                    if ((edx & OC_MAILBOX_BUSY) == 0) {
                        if ((edx & 0xFF) != 0)
                            return false;
                        data = eax;
                        return true;
                    }
                    Thread.Sleep(1);
                }
                return false;
            }
        }

        public bool getOverclockingMailbox(byte command, byte param1, byte param2, out uint data) {
            data = 0;
            return ocMailbox(command, param1, param2, ref data);
        }

        public bool setOverclockingMailbox(byte command, byte param1, byte param2, uint data) {
            return ocMailbox(command, param1, param2, ref data);
        }

        public bool getOverclockingMailboxTx(byte command, byte param1, byte param2, out uint data, ulong threadAffinityMask) {
            uint value = 0;
            bool result = onThreads(threadAffinityMask, () => ocMailbox(command, param1, param2, ref value));
            data = value;
            return result;
        }

        public bool setOverclockingMailboxTx(byte command, byte param1, byte param2, uint data, ulong threadAffinityMask) {
            return onThreads(threadAffinityMask, () => ocMailbox(command, param1, param2, ref data));
        }

        /// <summary>
        /// The mailbox is shared with other programs: a sequence of commands holds this machine-wide
        /// mutex. When it can be neither created nor opened, access goes ahead without it.
        /// </summary>
        public bool WaitOcMailboxMutex(int millisecondsTimeout) {
            if (_ocMailboxMutex == null) {
                try {
                    _ocMailboxMutex = new Mutex(false, OC_MAILBOX_MUTEX);
                } catch (UnauthorizedAccessException) {
                    try {
                        _ocMailboxMutex = Mutex.OpenExisting(OC_MAILBOX_MUTEX, MutexRights.Synchronize);
                    } catch { }
                }
                if (_ocMailboxMutex == null)
                    return true;
            }
            try {
                return _ocMailboxMutex.WaitOne(millisecondsTimeout, false);
            } catch (AbandonedMutexException) {
                // An abandoned mutex is still acquired by this thread.
                return true;
            } catch (InvalidOperationException) {
                return false;
            }
        }

        public void ReleaseOcMailboxMutex() {
            if (_ocMailboxMutex == null)
                return;
            _ocMailboxMutex.ReleaseMutex();
        }
        #endregion

        #region PCI
        /// <summary>
        /// The address form the PCI calls take: bus in bits 8-15, device in bits 3-7, function in
        /// bits 0-2.
        /// </summary>
        public static uint GetPciAddress(byte bus, byte device, byte function) {
            return (uint)(bus << 8) | (uint)((device & 0x1F) << 3) | (uint)(function & 0x07);
        }

        /// <summary>
        /// MCHBAR, the memory controller's register window: host bridge 0:0:0 register 0x48, bit 0
        /// the enable bit, the base from bit 15 up. True when it is enabled.
        /// </summary>
        public bool getMchbar(out uint mchbar) {
            bool result = ReadPciConfigDword(GetPciAddress(0, 0, 0), 0x48, out uint value);
            mchbar = value & 0xFFFF8000;
            return result && (value & 1) == 1;
        }
        #endregion

        private static class NativeMethods {
            [DllImport("kernel32.dll")]
            public static extern UIntPtr SetThreadAffinityMask(IntPtr handle, UIntPtr mask);

            [DllImport("kernel32.dll")]
            public static extern IntPtr GetCurrentThread();
        }
    }
}
