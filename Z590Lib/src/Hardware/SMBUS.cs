using Microsoft.Win32.SafeHandles;
using MyNetLibrary.WinRing0;
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Z590Lib.Hardware.SMBUS
{
    /// <summary>
    /// Host-side access to the chipset SMBus controller through I/O ports. Each transaction holds a
    /// machine-wide named mutex, so users of the same name do not interleave register writes.
    /// </summary>
    public class SMBUS
    {
        private static Mutex _smBusMutex;
        private ushort _smbBase = 0;
        private static object _lockSmBus = new object();

        private static readonly Lazy<SMBUS> _lazyInstance = new Lazy<SMBUS>(() => new SMBUS());
        public static SMBUS Instance { get { return _lazyInstance.Value; } }
        public static bool WaitSmBusMutex(int millisecondsTimeout)
        {
            // The mutex is created or opened once per process and then reused.
            if (_smBusMutex == null)
            {
                string str = "Global\\Access_SMBUS.HTP.Method";
                try
                {
                    _smBusMutex = new Mutex(false, str);
                }
                catch (UnauthorizedAccessException)
                {
                    // When creating is denied, the existing mutex is opened with Synchronize
                    // rights instead.
                    try
                    {
                        _smBusMutex = Mutex.OpenExisting(str, MutexRights.Synchronize);
                    }
                    catch { }
                }
                // If the mutex can be neither created nor opened, callers proceed without
                // cross-process locking.
                if (_smBusMutex == null)
                    return true;
            }
            try
            {
                return _smBusMutex.WaitOne(millisecondsTimeout, false);
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex is still acquired by this thread, so the wait counts as
                // success.
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        public static void ReleaseSmbusMutex()
        {
            if (_smBusMutex == null) return;
            _smBusMutex.ReleaseMutex();
        }

        /// <summary>
        /// Each row is the PCI bus, device and function of the SMBus controller. One row covers all
        /// the listed chipsets.
        /// </summary>
        private readonly byte[,] _bySmbus = new byte[,] {
                { 0, 31, 4 }, // Z790/B760/H610/Z690/B660/H610/Z590/B560/H510/Z490/B460/H410
    };

        private SMBUS()
        {
            // The one-time setup waits without limit for the bus mutex. If the wait fails, IsOpen
            // stays false and every transfer returns false.
            if (!WaitSmBusMutex(-1)) return;
            IsOpen = false;
            uint pciAddrs = 0;
            uint data;
            bool flag = false;
            for (int i = 0, maxI = _bySmbus.GetLength(0); i < maxI; i++)
            {
                pciAddrs = Ring0.GetPciAddress(_bySmbus[i, 0], _bySmbus[i, 1], _bySmbus[i, 2]);
                // A successful read of config offset 0x08 that is not all ones (what an absent
                // device answers) is taken to mean a device exists at that address.
                if (Ring0.ReadPciConfigDword(pciAddrs, 0x08, out data) && data != uint.MaxValue)
                {
                    flag = true;
                    break;
                }
            }
            if (flag)
            {
                // Bit 0 of the base register must be set, marking an I/O-space base. The two low
                // bits are flags, not address bits.
                if (Ring0.ReadPciConfigDword(pciAddrs, (uint)PciConfigRegisters.SMB_BASE, out data) && (data & 1u) == 1u)
                {
                    // Keeps the low 16 bits with bits 0 and 1 cleared. For example, 0x0000EFA1
                    // becomes 0xEFA0.
                    _smbBase = (ushort)((data & (ushort.MaxValue & ~3)));
                    IsOpen = true;
                }
            }
            else
            {
                // Used when no listed controller answered. The base is assumed here, not read.
                _smbBase = 0x0B00; // 0xB00
                IsOpen = true;
            }
            ReleaseSmbusMutex();
        }

        #region SmBus Enums
        private enum AUX_CTL_FLAGS : byte
        {
            E32B = 0x02, //32 - Bytes Buffer Enable (CR[5:4]=1 and SCR3[15]=1) or 64 - Bytes Buffer Enable(CR[5] = 0 and SCR3[15] = 1)
            AAC = 0x01, //Automatically Append CRC.For SMB use this can be assumed to map to the PEC_EN flag.
        }

        private enum DataType
        {
            Byte,
            Word,
        }

        private enum HST_CNT_FLAGS : byte
        {
            PEC_EN = 0x80, //Packet Error Check enable
            START = 0x40, //Setting this to one will start the command.
            LAST_BYTE = 0x20, //Control bit to indicate last byte for block read commands
            KILL = 0x02, //This will kill the current host transaction taking place.
            INTREN = 0x01, // SMBus interrupt enable
        }

        private enum HST_STS_FLAGS : byte
        {
            BYTE_DONE_STATUS = 0x80, //This is set when a byte has been successfully received--Only for block commands
            INUSE_STS = 0x40, //Host controller uses this bit as semaphore to maintain ownership of the host controller. Reading a zero returns the bit and sets it to one.
            SMBALERT_STS = 0x20, //A one indicates that SMBALERT# signal has been detected. This bit can only be set if the host controller is programmed for SMBAlert.
            FAILED = 0x10, //A one indicates that a transaction issued by the host controller has failed.
            BUS_ERR = 0x08, //A bus collision or computer executed stop was detected, or the transaction timed out without the device responding.
            DEV_ERR = 0x04, //The failure of the transaction can be attributed to conditions like an illegal command field, unclaimed cycle, or host device timeout.
            INTR = 0x02, //A one indicates that the device has successfully completed its transaction.
            HOST_BUSY = 0x01, //A one indicates that the host controller is running a command.
        }

        private enum PciConfigRegisters : byte
        {
            SMB_BASE = 0x20,
            HOSTC = 0x40,
        }

        private enum SMB_CMD : byte
        {
            /* SC_QUICK does not set the HST_CNT register. It doesn't appear to do anything.
             * Not supported at the moment.
			 */
            SC_QUICK = 0x00,
            SC_BYTE = 0x04,
            SC_BYTE_DATA = 0x08,
            SC_WORD_DATA = 0x0C,
            SC_PROCESS_CALL = 0x10,
            SC_BLOCK = 0x14,
            SC_I2C_READ = 0x18,
            SC_BLOCK_PROCESS = 0x1C,   // unknown 
        }

        private enum SMB_OFFSET : byte
        {
            HST_STS = 0x00,
            HST_CNT = 0x02,
            HST_CMD = 0x03,
            XMIT_SLVA = 0x04,
            HST_D0 = 0x05,
            HST_D1 = 0x06,
            Host_BLOCK_dB = 0x07,
            AUX_CTL = 0x0D,
        }
        #endregion

        public bool IsOpen { get; private set; }
        private bool IsBusAvailable
        {
            get
            {
                // Makes up to 100 checks, each preceded by 500 reads of port 0x80 that serve only
                // as a delay. Returns true as soon as HOST_BUSY in HST_STS is clear.
                for (int i = 0; i < 100; i++)
                {
                    for (int j = 0; j < 500; j++)
                    {
                        Ring0.ReadIoPortByte(0x80);
                    }
                    if ((Ring0.ReadIoPortByte(_smbBase) & (byte)HST_STS_FLAGS.HOST_BUSY) != (byte)HST_STS_FLAGS.HOST_BUSY)
                        return true;
                }
                return false;
            }
        }

        #region SmBus Read Functions
        public bool ReadByte(byte address, byte command, ref byte data)
        {

            ushort tmp = 0;
            if (ReadData(address, command, ref tmp, true))
            {
                data = (byte)tmp;
                return true;
            }
            return false;
        }

        public bool ReadWord(byte address, byte command, ref ushort data)
        {
            ushort tmp = 0;
            if (ReadData(address, command, ref tmp, false))
            {
                data = tmp;
                return true;
            }
            return false;
        }

        private bool ReadData(byte address, byte command, ref ushort data, bool isByte = true)
        {
            if (!IsOpen) return false;
            if (!WaitSmBusMutex(100))
            {
                return false;
            }
            ClearAllStatus();
            // Bit 0 of the slave address is the read/write bit, and setting it requests a read.
            var a = (byte)(address | 1);
            Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.XMIT_SLVA, a);
            Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_CMD, command);
            var b = (byte)HST_CNT_FLAGS.START;
            b |= (byte)(isByte ? SMB_CMD.SC_BYTE_DATA : SMB_CMD.SC_WORD_DATA);//0x08 ? 0x0C
            // HST_CNT is written last because START launches the transaction with the address and
            // command set above.
            Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_CNT, b);
            uint tmp = _smbBase + (uint)SMB_OFFSET.HST_STS;
            int timeout = 0;
            var q = (byte)HST_STS_FLAGS.HOST_BUSY;
            // Polls about once per millisecond for up to 100 tries. A timeout releases the mutex
            // and fails.
            do
            {
                Thread.Sleep(1);
                b = Ring0.ReadIoPortByte(tmp);
                timeout++;
            } while (((b & q) == q) && timeout < 100);
            if (timeout >= 100)
            {
                ReleaseSmbusMutex();
                return false;
            }
            var test = Ring0.ReadIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_D0);
            data = test;
            if (!isByte)
                data += (ushort)(Ring0.ReadIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_D1) << 8);
            ReleaseSmbusMutex();
            // Success is judged only from DEV_ERR in the last status read.
            return !((b & (byte)HST_STS_FLAGS.DEV_ERR) == (byte)HST_STS_FLAGS.DEV_ERR);
        }

        /// <summary>
        /// Writing 0xFF to HST_STS clears status left by an earlier transaction, so the poll sees
        /// only the new one.
        /// </summary>
        private void ClearAllStatus()
        {
            Ring0.WriteIoPortByte(_smbBase, byte.MaxValue);
        }
        #endregion;

        #region Spd Write Functions
        private bool WriteData(byte address, byte command, ushort data, bool isByte = true)
        {
            if (!IsOpen) return false;
            if (!WaitSmBusMutex(100))
            {
                return false;
            }
            ClearAllStatus();
            // Clears the read/write bit so the address selects a write.
            int tmp = address & ~1;
            Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.XMIT_SLVA, (byte)tmp);
            Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_CMD, command);

            // D0 takes the low byte. D1 is written only for word transfers.
            tmp = data & 0xFF;
            Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_D0, (byte)tmp);
            if (isByte == false)
            {
                tmp = data >> 8;
                Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_D1, (byte)tmp);
            }

            tmp = (int)HST_CNT_FLAGS.START;
            tmp |= (byte)(isByte ? SMB_CMD.SC_BYTE_DATA : SMB_CMD.SC_WORD_DATA);//0x08 ? 0x0C
            Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_CNT, (byte)tmp);

            uint temp = _smbBase + (uint)SMB_OFFSET.HST_STS;
            int timeout = 0;
            byte HostStatusReg;
            do
            {
                Thread.Sleep(1);
                HostStatusReg = Ring0.ReadIoPortByte(temp);
                timeout++;
            } while (((HostStatusReg & (byte)HST_STS_FLAGS.HOST_BUSY) == (byte)HST_STS_FLAGS.HOST_BUSY) && timeout < 100);
            if (timeout >= 100)
            {
                ReleaseSmbusMutex();
                return false;
            }
            ReleaseSmbusMutex();
            return !((HostStatusReg & (byte)HST_STS_FLAGS.DEV_ERR) == (byte)HST_STS_FLAGS.DEV_ERR);
        }

        public bool WriteByte(byte address, byte command, byte data)
        {
            ushort tmp = data;
            return WriteData(address, command, tmp);
        }

        public bool WriteWord(byte address, byte command, ushort data)
        {
            var tmp = data;
            return WriteData(address, command, tmp, false);
        }
        #endregion

        #region Block Functions
        public bool ReadBlock(byte address, byte command, ref byte[] data)
        {
            // The array passed in only has to be non-null. It is replaced by a new array sized
            // from the length byte returned in D0.
            if (!IsOpen || data == null) return false;

            if (!WaitSmBusMutex(100))
            {
                return false;
            }
            ClearAllStatus();

            // Enables the 32-byte block buffer before the transaction starts.
            Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.AUX_CTL, (byte)AUX_CTL_FLAGS.E32B);
            Ring0.ReadIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_CNT);

            var tmp = ((address & ushort.MaxValue) | 1);
            Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.XMIT_SLVA, (byte)tmp);
            Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_CMD, command);

            var cmd = (byte)((byte)HST_CNT_FLAGS.START | (byte)SMB_CMD.SC_BLOCK);
            Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_CNT, cmd);
            // Waits a fixed 100 ms instead of polling HOST_BUSY. The result is false when the
            // controller is still busy or reports an error after the wait.
            Thread.Sleep(100);
            byte sts = Ring0.ReadIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_STS);
            if ((sts & (byte)(HST_STS_FLAGS.HOST_BUSY | HST_STS_FLAGS.FAILED | HST_STS_FLAGS.BUS_ERR | HST_STS_FLAGS.DEV_ERR)) != 0)
            {
                ClearAllStatus();
                ReleaseSmbusMutex();
                return false;
            }
            uint length = Ring0.ReadIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_D0);
            data = new byte[length];
            for (int i = 0; i < length; i++)
            {
                data[i] = Ring0.ReadIoPortByte(_smbBase + (uint)SMB_OFFSET.Host_BLOCK_dB);
            }
            ClearAllStatus();
            ReleaseSmbusMutex();
            return true;
        }

        public bool WriteBlock(byte address, byte command, byte[] data)
        {
            int length = data?.Length ?? 0;
            // Allows at most 32 bytes, matching the buffer enabled by E32B.
            if (!IsOpen || data == null || length < 1 || length > 32) return false;

            if (!WaitSmBusMutex(100))
            {
                return false;
            }
            ClearAllStatus();
            // A block write needs an idle controller. The mutex is released before failing.
            if (!IsBusAvailable)
            {
                ReleaseSmbusMutex();
                return false;
            }
            Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_D0, (byte)length);
            Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.AUX_CTL, (byte)AUX_CTL_FLAGS.E32B);
            Ring0.ReadIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_CNT);
            for (int i = 0; i < length; i++)
            {
                Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.Host_BLOCK_dB, data[i]);
            }

            // The address is written unchanged, so callers must pass it with bit 0 cleared for a
            // write.
            Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.XMIT_SLVA, address);
            Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_CMD, command);

            var cmd = (byte)((byte)HST_CNT_FLAGS.START | (byte)SMB_CMD.SC_BLOCK);
            Ring0.WriteIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_CNT, cmd);
            bool idle = IsBusAvailable;
            byte sts = Ring0.ReadIoPortByte(_smbBase + (uint)SMB_OFFSET.HST_STS);
            ReleaseSmbusMutex();
            // The mutex is released after this check. The result reports whether the controller
            // went idle within the polling window without error status bits set.
            return idle && (sts & (byte)(HST_STS_FLAGS.FAILED | HST_STS_FLAGS.BUS_ERR | HST_STS_FLAGS.DEV_ERR)) == 0;
        }
        #endregion
    }
}
