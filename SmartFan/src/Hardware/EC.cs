namespace SmartFan.Hardware
{
    using MyNetLibrary.WinRing0;
    using Precision.Core.Extensions;
    using SmartFan.Enumerations;
    using SmartFan.Interfaces;
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// EC memory by page and register, as the boards' EC classes reach it: Super I/O ports
    /// 0x4E/0x4F, whose registers 0x2E/0x2F lead to the EC registers of ECReg (page, register,
    /// data). Every access holds the Global\Access_EC mutex for the whole sequence; a timeout, or
    /// a closed Ring0, reads 0 and drops a write.
    /// </summary>
    public class EC : IEC
    {
        private const UInt32 _indexPort = 0x4E;
        private const UInt32 _dataPort = 0x4F;
        private const Int32 _mutexTimeout = 100;

        private static Mutex _ecMutex;

        public bool IsInitialized => Ring0.IsOpen;

        /// <summary>
        /// The same mutex as the boards' EC classes; when it can be neither created nor opened,
        /// access goes ahead without it.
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
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        public static void ReleaseEcMutex()
        {
            _ecMutex?.ReleaseMutex();
        }

        private static void writeEcReg(ECReg ecReg, Byte value)
        {
            Ring0.WriteIoPortByte(_indexPort, 0x2E);
            Ring0.WriteIoPortByte(_dataPort, (Byte)ecReg);
            Ring0.WriteIoPortByte(_indexPort, 0x2F);
            Ring0.WriteIoPortByte(_dataPort, value);
        }

        public Byte Read(ECPage page, Byte reg)
        {
            Byte result = 0;

            if (!WaitEcMutex(_mutexTimeout))
            {
                return result;
            }

            writeEcReg(ECReg.Page, (Byte)page);
            writeEcReg(ECReg.Reg, reg);
            Ring0.WriteIoPortByte(_indexPort, 0x2E);
            Ring0.WriteIoPortByte(_dataPort, (Byte)ECReg.Data);
            Ring0.WriteIoPortByte(_indexPort, 0x2F);
            result = Ring0.ReadIoPortByte(_dataPort);
            ReleaseEcMutex();

            return result;
        }

        public void Write(ECPage page, Byte reg, Byte data)
        {
            if (!WaitEcMutex(_mutexTimeout))
            {
                return;
            }

            writeEcReg(ECReg.Page, (Byte)page);
            writeEcReg(ECReg.Reg, reg);
            writeEcReg(ECReg.Data, data);
            ReleaseEcMutex();
        }

        /// <summary>
        /// The register is the offset of the named field of T.
        /// </summary>
        public Byte Read<T>(ECPage page, string reg)
        {
            return this.Read(page, (Byte)(Int32)Marshal.OffsetOf<T>(reg));
        }

        public void Write<T>(ECPage page, string reg, Byte data)
        {
            this.Write(page, (Byte)(Int32)Marshal.OffsetOf<T>(reg), data);
        }

        /// <summary>
        /// Low byte at reg, high byte at reg + 1, as a marshalled ushort lies.
        /// </summary>
        public UInt16 ReadWord(ECPage page, Byte reg)
        {
            return (UInt16)(this.Read(page, reg) | (this.Read(page, (Byte)(reg + 1)) << 8));
        }

        public void WriteWord(ECPage page, Byte reg, UInt16 data)
        {
            this.Write(page, reg, (Byte)data);
            this.Write(page, (Byte)(reg + 1), (Byte)(data >> 8));
        }

        /// <summary>
        /// Reads the page from register 0 for the size of T and gives a new T of those bytes.
        /// </summary>
        public void GetProtocol<T>(ECPage page, ref T protocol)
        {
            Byte[] bytes = new Byte[Marshal.SizeOf<T>()];

            for (Int32 i = 0; i < bytes.Length; i++)
            {
                bytes[i] = this.Read(page, (Byte)i);
            }

            protocol = bytes.Deserialize<T>();
        }

        public void SetProtocol<T>(ECPage page, T protocol)
        {
            Byte[] bytes = protocol.Serialize();

            for (Int32 i = 0; i < bytes.Length; i++)
            {
                this.Write(page, (Byte)i, bytes[i]);
            }
        }
    }
}
