/*
 * Talks to an embedded controller through index/data I/O ports 0x4E/0x4F. Each access selects a
 * page (register 0x11), a register index (0x10), then reads or writes the data register 0x12. A
 * named, system-wide mutex brackets every access so other processes using the same name do not
 * interleave port sequences. The PCI configuration-port helpers use the same mutex.
 */
using MyNetLibrary.WinRing0;
using System;
using System.Threading;

namespace Z790Lib.Hardware.LPC
{
    public class EC
    {
        private const int VoltageCount = 22;
        private const int TemperatureCount = 8;
        private const int FanCount = 8;

        private static Mutex _ecMutex;
        private static object _lockEC = new object();

        public bool IsSupported { get; }
        public EC()
        {
            // Checks two signature bytes at EC memory 0 and 1. Only when both match is the
            // controller marked supported and its version read.
            if (ReadEcMem(0) == 0x42 && ReadEcMem(1) == 0x38)
            {
                IsSupported = true;
                initialVersion();
            }
        }

        /// <summary>
        /// Creates or opens the global mutex lazily on the first call. If it can be neither created
        /// nor opened, this returns true and callers go ahead without any lock.
        /// </summary>
        public static bool WaitEcMutex(int millisecondsTimeout)
        {
            if (_ecMutex == null)
            {
                var mutexName = "Global\\Access_EC";
                try
                {
                    _ecMutex = new Mutex(false, mutexName);
                }
                catch (UnauthorizedAccessException)
                {
                    try
                    {
                        _ecMutex = Mutex.OpenExisting(mutexName, System.Security.AccessControl.MutexRights.Synchronize);
                    }
                    catch { }
                }
                if (_ecMutex == null)
                    return true;
            }

            try
            {
                return _ecMutex.WaitOne(millisecondsTimeout, false);
            }
            catch (AbandonedMutexException)
            {
                // In .NET an abandoned mutex is still acquired by this thread, so the caller
                // proceeds and must release it.
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        public static void ReleaseEcMutex()
        {
            if (_ecMutex == null)
                return;
            _ecMutex.ReleaseMutex();
        }

        /// <summary>
        /// A timed-out wait returns 0, which cannot be told apart from a real 0 byte. ReadEcMem
        /// behaves like Read with page 0xC4.
        /// </summary>
        public static byte ReadEcMem(byte index)
        {
            byte result = 0;
            if (!WaitEcMutex(100))
            {
                return result;
            }
            // Send EC command & HM801 index
            Ring0.WriteIoPortByte(0x4E, (byte)0x2E);
            Ring0.WriteIoPortByte(0x4F, (byte)0x11);
            Ring0.WriteIoPortByte(0x4E, (byte)0x2F);
            Ring0.WriteIoPortByte(0x4F, (byte)0xC4);

            Ring0.WriteIoPortByte(0x4E, (byte)0x2E);
            Ring0.WriteIoPortByte(0x4F, (byte)0x10);
            Ring0.WriteIoPortByte(0x4E, (byte)0x2F);
            // The three index/data pairs must go in this order: page, register, then data
            // register. Another process writing the ports in between would change the selection,
            // which is why the mutex is held throughout.
            Ring0.WriteIoPortByte(0x4F, index);

            Ring0.WriteIoPortByte(0x4E, (byte)0x2E);
            Ring0.WriteIoPortByte(0x4F, (byte)0x12);
            Ring0.WriteIoPortByte(0x4E, (byte)0x2F);
            result = Ring0.ReadIoPortByte(0x4F);
            ReleaseEcMutex();
            return result;
        }

        public void WriteEcMem(byte index, byte data)
        {
            if (!WaitEcMutex(100))
            {
                return;
            }
            // Send EC command & HM801 index
            Ring0.WriteIoPortByte(0x4E, (byte)0x2E);
            Ring0.WriteIoPortByte(0x4F, (byte)0x11);
            Ring0.WriteIoPortByte(0x4E, (byte)0x2F);
            Ring0.WriteIoPortByte(0x4F, (byte)0xC4);

            Ring0.WriteIoPortByte(0x4E, (byte)0x2E);
            Ring0.WriteIoPortByte(0x4F, (byte)0x10);
            Ring0.WriteIoPortByte(0x4E, (byte)0x2F);
            Ring0.WriteIoPortByte(0x4F, index);

            Ring0.WriteIoPortByte(0x4E, (byte)0x2E);
            Ring0.WriteIoPortByte(0x4F, (byte)0x12);
            Ring0.WriteIoPortByte(0x4E, (byte)0x2F);
            Ring0.WriteIoPortByte(0x4F, data);
            ReleaseEcMutex();
        }

        /// <summary>
        /// Uses the standard PCI configuration ports 0xCF8/0xCFC: 0x80000000 + 0xB8 selects an
        /// index register, and 0x80000000 + 0xBC selects the data register. The two steps must stay
        /// under one lock. On timeout it returns 0.
        /// </summary>
        public static uint SMN_Read(uint index)
        {
            uint result = 0;
            if (!WaitEcMutex(100))
            {
                return result;
            }
            // index
            Ring0.WriteIoPortDWORD(0xCF8, 0x80000000 + 0xB8);
            Ring0.WriteIoPortDWORD(0xCFC, index);

            // data
            Ring0.WriteIoPortDWORD(0xCF8, 0x80000000 + 0xBC);
            result = Ring0.ReadIoPortDWORD(0xCFC);
            ReleaseEcMutex();
            return result;
        }

        public static void SMN_Write(uint index, uint data)
        {
            if (!WaitEcMutex(100))
            {
                return;
            }
            // index
            Ring0.WriteIoPortDWORD(0xCF8, 0x80000000 + 0xB8);
            Ring0.WriteIoPortDWORD(0xCFC, index);

            // data
            Ring0.WriteIoPortDWORD(0xCF8, 0x80000000 + 0xBC);
            Ring0.WriteIoPortDWORD(0xCFC, data);
            ReleaseEcMutex();
        }

        public int GetFanSpeed(int index)
        {
            if (index >= FanCount) return 0;
            byte data = 0;
            // A speed is a 16-bit value with its high byte at 0xA0 + 2i + 1 and its low byte at
            // 0xA0 + 2i. The OR equals addition for i < 8. Example: i = 3 reads 0xA7 and 0xA6. The
            // two reads take the mutex separately.
            data = ReadEcMem((byte)(0xA0 | index * 2 + 1));
            var value = (ushort)(data << 8);

            data = ReadEcMem((byte)(0xA0 + index * 2));
            return (value | data);
        }
        public int GetTemperature(int index)
        {
            if (index >= TemperatureCount) return 0;
            // One byte per sensor at 0x7D through 0x84. Out-of-range indices return 0.
            return ReadEcMem((byte)(0x7D + index));
        }

        public int GetVoltage(int index)
        {
            if (index >= VoltageCount) return 0;
            byte data = 0;
            // Same high/low byte layout as fans, starting at 0x50. Index 21 reads 0x7B and 0x7A.
            data = ReadEcMem((byte)(0x51 + index * 2));
            var value = (ushort)(data << 8);

            data = ReadEcMem((byte)(0x50 + index * 2));

            return (value | data);
        }

        /// <summary>
        /// General form of ReadEcMem with a caller-chosen page. It returns 0 when the mutex wait
        /// times out.
        /// </summary>
        public byte Read(byte page, byte reg)
        {
            byte result = 0;
            if (!WaitEcMutex(100))
            {
                return result;
            }
            // Send EC command & HM801 index
            Ring0.WriteIoPortByte(0x4E, (byte)0x2E);
            Ring0.WriteIoPortByte(0x4F, (byte)0x11);
            Ring0.WriteIoPortByte(0x4E, (byte)0x2F);
            Ring0.WriteIoPortByte(0x4F, page);

            Ring0.WriteIoPortByte(0x4E, (byte)0x2E);
            Ring0.WriteIoPortByte(0x4F, (byte)0x10);
            Ring0.WriteIoPortByte(0x4E, (byte)0x2F);
            Ring0.WriteIoPortByte(0x4F, reg);

            Ring0.WriteIoPortByte(0x4E, (byte)0x2E);
            Ring0.WriteIoPortByte(0x4F, (byte)0x12);
            Ring0.WriteIoPortByte(0x4E, (byte)0x2F);
            result = Ring0.ReadIoPortByte(0x4F);
            ReleaseEcMutex();
            return result;
        }

        public void Write(byte page, byte reg, byte data)
        {
            if (!WaitEcMutex(100))
            {
                return;
            }
            // Send EC command & HM801 index
            Ring0.WriteIoPortByte(0x4E, (byte)0x2E);
            Ring0.WriteIoPortByte(0x4F, (byte)0x11);
            Ring0.WriteIoPortByte(0x4E, (byte)0x2F);
            Ring0.WriteIoPortByte(0x4F, page);

            Ring0.WriteIoPortByte(0x4E, (byte)0x2E);
            Ring0.WriteIoPortByte(0x4F, (byte)0x10);
            Ring0.WriteIoPortByte(0x4E, (byte)0x2F);
            Ring0.WriteIoPortByte(0x4F, reg);

            Ring0.WriteIoPortByte(0x4E, (byte)0x2E);
            Ring0.WriteIoPortByte(0x4F, (byte)0x12);
            Ring0.WriteIoPortByte(0x4E, (byte)0x2F);
            Ring0.WriteIoPortByte(0x4F, data);
            ReleaseEcMutex();
        }

        public byte MajorVersion { get; private set; }
        public byte MinorVersion { get; private set; }
        private void initialVersion()
        {
            // Page 196 is 0xC4, the same page ReadEcMem uses, so these are EC memory bytes 4 and
            // 5.
            MajorVersion = Read(196, 0x4);
            MinorVersion = Read(196, 0x5);
        }
    }
}
