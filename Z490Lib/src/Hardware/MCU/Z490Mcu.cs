/*
 * Drives a lighting and firmware microcontroller at SMBus address 0x58 through the shared SMBUS
 * singleton, and exposes it as a lazily created singleton. Each method turns one operation into
 * WriteBlock/ReadBlock calls keyed by a command byte and reports success as a bool or a
 * StatusCode. Read replies come back through a ref array, and the reply's length and leading
 * marker byte decide whether any fields are decoded. A firmware update runs a fixed chain: confirm
 * or enter IAP mode, enable writes, then for each 32 KB sector erase it, set the address, reset
 * the checksum, stream 32-byte blocks and compare checksums, and finally call EnterAPMode.
 * Lighting effects write per-zone parameters to a command byte equal to a base plus the zone
 * index, then commit the mode with SetLedMode, converting 0–100 speeds to device cycle times with
 * ranges read once at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Media;
using SMBUS = Z590Lib.Hardware.SMBUS;

namespace Z490Lib.Hardware.MCU
{
    public class Z490Mcu
    {
        #region Constant Definition
        #region Private Define
        /// <summary>
        /// Flash erase unit. BLOCK_SIZE × BLOCK_COUNT = 32 × 1024 = 32768, so one sector is exactly
        /// the 1024 data blocks that UpdateFirmware sends for each sector.
        /// </summary>
        private const int SECTOR_SIZE = 32768;
        private const int BLOCK_SIZE = 32;
        /// <summary>
        /// Also bounds the progress value, since FirmwareUpdating reports i × 1024 + j.
        /// </summary>
        public const int BLOCK_COUNT = 1024;
        /// <summary>
        /// EraseSector accepts sector indexes 1..6, and UpdateFirmware rejects any image that needs
        /// more than six sectors, that is, more than 6 × 32768 = 196608 bytes.
        /// </summary>
        private const int MAX_SECTOR_COUNT = 6;
        /// <summary>
        /// Equals 196608 bytes, the same limit UpdateFirmware enforces through its sector count.
        /// </summary>
        private const int MAX_APCODE_SIZE = MAX_SECTOR_COUNT * SECTOR_SIZE;
        /// <summary>
        /// Used for three things: the number of EnableWrite attempts, the 10 ms Thread.Sleep in the
        /// ARGB/RGB setters and LoadDefaultProfile, and the number of colors packed into each
        /// LedMapping packet.
        /// </summary>
        private const int RETRY_COUNT = 10;
        /// <summary>
        /// Flash address where the first sector starts. Sector i (0-based in UpdateFirmware) starts
        /// at 0x8000 + i × 32768, so the second sector is at 0x10000.
        /// </summary>
        private const uint AP_BASE = 0x08000U;
        /// <summary>
        /// Zones are bits 0..2 of LedZone, and per-zone commands add the zone index 0..2 to the
        /// effect's base command byte.
        /// </summary>
        private const int MAX_LED_ZONE = 3;
        /// <summary>
        /// Pulse and ColorStack each carry seven color slots, exchanged one slot per transaction.
        /// </summary>
        private const int PulseColorMax = 7;
        private const int ColorStackColorMax = 7;
        /// <summary>
        /// LedMapping is read in 17 packets of 10 colors, which gives 170 colors per zone.
        /// </summary>
        private const int LedMappingColorMax = 17;

        /// <summary>
        /// Byte values sent as the SMBus command code. The Speed* codes read range triples. The
        /// effect codes from StaticOn to LedMapping are bases spaced three apart, so base + zone
        /// index (0..2) addresses one zone; for example Breathing covers 196..198 and Star covers
        /// 214..216. InternalARGB, ExternalARGB and ExternalRGB equal StaticOn + 0, + 1 and + 2, so
        /// StaticOn and InternalARGB cast to the same byte.
        /// </summary>
        private enum Command : byte
        {
            SpeedBreathing = 130,
            SpeedRainbow = 131,
            SpeedPulse = 132,
            SpeedRainbowWave = 133,
            SpeedWave = 134,
            SpeedStar = 135,
            SpeedColorStack = 136,
            SaveNowProfile = 144,
            LoadDefaultProfile = 147,
            LoopBack = 176,
            ReadInformation = 177,
            EnableWrite = 178,
            EraseAP = 179,
            EraseSector = 180,
            EraseChecksum = 181,
            FlashAddress = 182,
            FlashData = 183,
            FlashAPComplete = 185,
            ReadConfiguration = 186,
            ResetSystem = 187,
            FlashAPBreak = 169,
            LEDLightEffectMode = 192,
            InternalARGB = 193,
            ExternalARGB = 194,
            ExternalRGB = 195,
            StaticOn = 193,
            Breathing = 196,
            Rainbow = 199,
            Pulse = 202,
            RainbowWave = 205,
            Wave = 208,
            ColorStack = 211,
            Star = 214,
            LedMapping = 217,
            DarkMode = 221,
        }
        #endregion

        #region Public Define Definition
        /// <summary>
        /// Raised after every successful block write in UpdateFirmware, carrying the running block
        /// number i × 1024 + j. For a three-sector image the values climb from 0 to at most 3071,
        /// so a listener can compare them against the image's sector count times BLOCK_COUNT.
        /// </summary>
        public event EventHandler<int> FirmwareUpdating;
        #endregion
        #endregion

        #region Public Property Definition
        /// <summary>
        /// Set once in the constructor from the bus's IsOpen state. When it is false, the methods
        /// that test it return false or STATUS_INITIALIZE_FAILED without touching the bus.
        /// </summary>
        public bool IsInitialized { get; private set; } = false;
        /// <summary>
        /// Queries the EnableWrite status. True requires a successful read with a 4-byte reply
        /// whose first byte is 0xfc. If the read succeeds but the reply has another length, the
        /// read status itself is returned.
        /// </summary>
        public bool IsWriteEnabled
        {
            get
            {
                var result = false;
                if (IsInitialized == false)
                {
                    return result;
                }

                byte[] buffers = new byte[1];
                // The one-byte array is passed by ref and its length is tested afterwards, so the
                // decoded field comes from the reply ReadBlock leaves in it.
                result = _smbus.ReadBlock(_slaveAddress, (byte)Command.EnableWrite, ref buffers);
                if (result == true && buffers.Length == 4)
                {
                    result = buffers[0] == 0xfc;
                }

                return result;
            }
        }
        #endregion

        #region Member Variable Definition
        /// <summary>
        /// Shared SMBUS instance used for every transaction. WaitSmBusMutex/ReleaseSmbusMutex are
        /// static on SMBUS, and in this class they are taken only in ReadInformation, EnableWrite
        /// and initialSpeedRange.
        /// </summary>
        private SMBUS.SMBUS _smbus;

        /// <summary>
        /// Every read and write in this class goes to this fixed address.
        /// </summary>
        private readonly byte _slaveAddress = 0x58;

        /// <summary>
        /// Fallback cycle-time ranges per effect, as min, max and default. initialSpeedRange
        /// overwrites a triple only when that effect's read succeeds, and getSpeed/getCycleTime map
        /// speed 50 onto the default.
        /// </summary>
        private int BreathingMin = 1000, BreathingMax = 20000, BreathingDef = 5000;
        private int RainbowMin = 1000, RainbowMax = 20000, RainbowDef = 5000;
        private int PulseMin = 1000, PulseMax = 20000, PulseDef = 5000;
        private int RainbowWaveMin = 200, RainbowWaveMax = 10000, RainbowWaveDef = 3000;
        private int WaveMin = 10, WaveMax = 500, WaveDef = 40;
        private int ColorStackMin = 10, ColorStackMax = 500, ColorStackDef = 40;
        private int StarMin = 500, StarMax = 10000, StarDef = 2000;
        #endregion

        #region Singleton Instance
        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safety mode runs the private constructor once, on
        /// the first access to Instance. Construction, including its bus reads, therefore happens
        /// at first use rather than at type load.
        /// </summary>
        private static readonly Lazy<Z490Mcu> _z20RGBKeyboard = new Lazy<Z490Mcu>(() =>
        {
            return new Z490Mcu();
        });
        public static Z490Mcu Instance => _z20RGBKeyboard.Value;
        #endregion

        #region Constructor And Destructor
        /// <summary>
        /// IsInitialized must be assigned before initialSpeedRange runs. GetSpeedRange returns
        /// false while IsInitialized is false, so the range defaults would otherwise stay in place.
        /// </summary>
        private Z490Mcu()
        {
            _smbus = SMBUS.SMBUS.Instance;
            IsInitialized = _smbus.IsOpen;
            if (IsInitialized)
            {
                initialSpeedRange();
            }
        }
        #endregion

        #region Buzy Wait
        /// <summary>
        /// Has an empty body, so the calls after writes add no delay; the Thread.Sleep calls are
        /// the only pauses between transactions.
        /// </summary>
        private void WaitCommand()
        {
        }
        #endregion

        #region Public Method Definition
        /// <summary>
        /// On success the list's contents are replaced by the reply bytes; on failure the list is
        /// left as it was.
        /// </summary>
        public bool ReadLoopBack(List<byte> buffers)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            byte[] blocks = new byte[1];
            result = _smbus.ReadBlock(_slaveAddress, (byte)Command.LoopBack, ref blocks);
            if (result == true)
            {
                buffers.Clear();
                buffers.AddRange(blocks);
            }

            return result;
        }

        /// <summary>
        /// Sends the list's bytes unchanged under the LoopBack command, with no length check here.
        /// </summary>
        public bool WriteLoopBack(List<byte> buffers)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            result = _smbus.WriteBlock(_slaveAddress, (byte)Command.LoopBack, buffers.ToArray());

            return result;
        }

        /// <summary>
        /// The reply is five bytes: 0xfc status, slave address, product ID, major version and minor
        /// version. The outputs stay at zero/Unknown unless that exact shape arrives, yet the
        /// return value reflects only whether the read succeeded. Callers must therefore check
        /// productID, as UpdateFirmware does.
        /// </summary>
        public bool ReadInformation(out byte slaveAddress, out ProductID productID, out byte majorVersion, out byte minorVersion)
        {
            var result = false;
            slaveAddress = 0;
            productID = ProductID.Unknown;
            majorVersion = 0;
            minorVersion = 0;
            if (IsInitialized == false)
            {
                return result;
            }

            // The mutex spans only the read; decoding happens after the release.
            SMBUS.SMBUS.WaitSmBusMutex(-1);

            byte[] buffers = new byte[1];
            result = _smbus.ReadBlock(_slaveAddress, (byte)Command.ReadInformation, ref buffers);
            SMBUS.SMBUS.ReleaseSmbusMutex();
            if (result == true && buffers.Length == 5 && buffers[0] == 0xfc)
            {
                slaveAddress = buffers[1];
                productID = (ProductID)buffers[2];
                majorVersion = buffers[3];
                minorVersion = buffers[4];
            }

            return result;
        }

        /// <summary>
        /// Writes a four-byte key, reads back the status on the same command, and succeeds only
        /// when the reply starts with 0xfc after enabling or 0xfe after disabling. The mutex covers
        /// both transactions, so another holder of the mutex cannot run between the write and its
        /// acknowledgement.
        /// </summary>
        public bool EnableWrite(bool enable = true)
        {
            var result = false;
            var command = Command.EnableWrite;
            if (IsInitialized == false)
            {
                return result;
            }

            /// c6eb ea15 enable write
            /// 90eb cb34 disable write
            byte[] buffers;
            if (enable)
            {
                buffers = new byte[] { 0xc6, 0xeb, 0xea, 0x15 };
            }
            else
            {
                buffers = new byte[] { 0x90, 0xeb, 0xcb, 0x34 };
            }

            SMBUS.SMBUS.WaitSmBusMutex(-1);
            result = _smbus.WriteBlock(_slaveAddress, (byte)command, buffers);
            if (result == true)
            {
                // The read reuses buffers by ref, so the device's reply replaces the key that was
                // just written.
                result = _smbus.ReadBlock(_slaveAddress, (byte)command, ref buffers);
                if (result == true && buffers.Length == 4)
                {
                    result = buffers[0] == (enable ? 0xfc : 0xfe);
                }
            }
            SMBUS.SMBUS.ReleaseSmbusMutex();

            return result;
        }

        /// <summary>
        /// Writes the erase key, waits 120 ms before polling, then requires a 0xfc status byte in a
        /// 4-byte reply.
        /// </summary>
        public bool EraseAP()
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            var buffers = new byte[] { 0x35, 0xeb, 0xeb, 0x55 };

            result = _smbus.WriteBlock(_slaveAddress, (byte)Command.EraseAP, buffers);
            if (result == true)
            {
                Thread.Sleep(120);
                result = _smbus.ReadBlock(_slaveAddress, (byte)Command.EraseAP, ref buffers);
                if (result == true && buffers.Length == 4)
                {
                    result = buffers[0] == 0xfc;
                }
            }

            return result;
        }

        /// <summary>
        /// Sector indexes are 1-based, 1..6; 0, 7 or negative values return false with no bus
        /// traffic. Success needs the reply to echo the index in byte 1 after the 0xfc status,
        /// which ties the acknowledgement to this sector.
        /// </summary>
        public bool EraseSector(int index)
        {
            var result = false;
            var command = Command.EraseSector;
            if (IsInitialized == false || index < 1 || index > MAX_SECTOR_COUNT)
            {
                return result;
            }

            byte[] buffers = new byte[] { 0xba, (byte)index, 0xeb, 0x55 };

            result = _smbus.WriteBlock(_slaveAddress, (byte)command, buffers);
            if (result == true)
            {
                // The 200 ms pause comes before the status read, so UpdateFirmware's next step
                // starts only after this wait.
                Thread.Sleep(200);
                result = _smbus.ReadBlock(_slaveAddress, (byte)command, ref buffers);
                if (result == true && buffers.Length == 4)
                {
                    result = buffers[0] == 0xfc && buffers[1] == index;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads on the EraseChecksum command. The reply is 5 bytes: 0xfc, then the 32-bit sum,
        /// decoded with BitConverter in host byte order. For example, bytes FC 10 27 00 00 give
        /// 10000 on a little-endian host.
        /// </summary>
        public bool ReadChecksum(out uint checksum)
        {
            var result = false;
            checksum = 0;
            if (IsInitialized == false)
            {
                return result;
            }

            byte[] buffers = new byte[1];
            result = _smbus.ReadBlock(_slaveAddress, (byte)Command.EraseChecksum, ref buffers);
            if (result == true && buffers.Length == 5 && buffers[0] == 0xfc)
            {
                checksum = BitConverter.ToUInt32(buffers, 1);
            }

            return result;
        }

        /// <summary>
        /// Sends 0xba followed by the four checksum bytes. UpdateFirmware calls it with 0 before
        /// each sector, so its local sum, which also starts at 0, is compared against a fresh
        /// device value.
        /// </summary>
        public bool ResetChecksum(uint checksum)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            var checksumBuffers = BitConverter.GetBytes(checksum);
            var buffers = new byte[5];
            // BitConverter.GetBytes(uint) returns four bytes, so this branch is taken for every
            // input.
            if (checksumBuffers.Length == sizeof(uint))
            {
                buffers[0] = 0xba;
                for (int i = 0; i < sizeof(uint); i++)
                {
                    buffers[i + 1] = checksumBuffers[i];
                }
            }

            result = _smbus.WriteBlock(_slaveAddress, (byte)Command.EraseChecksum, buffers);

            return result;
        }

        /// <summary>
        /// The four-byte reply is decoded directly as the address; no status byte precedes it here.
        /// </summary>
        public bool GetFlashAddress(out uint address)
        {
            var result = false;
            address = 0;
            if (IsInitialized == false)
            {
                return result;
            }

            byte[] buffers = new byte[1];
            result = _smbus.ReadBlock(_slaveAddress, (byte)Command.FlashAddress, ref buffers);
            if (result == true && buffers.Length == 4)
            {
                address = BitConverter.ToUInt32(buffers, 0);
            }

            return result;
        }

        /// <summary>
        /// Sends the address as four BitConverter bytes. UpdateFirmware uses it to point the device
        /// at each sector's start.
        /// </summary>
        public bool SetFlashAddress(uint address)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            byte[] buffers = BitConverter.GetBytes(address);
            if (buffers.Length == 4)
            {
                result = _smbus.WriteBlock(_slaveAddress, (byte)Command.FlashAddress, buffers);
            }

            return result;
        }

        /// <summary>
        /// Replaces the list's contents only when the read succeeds.
        /// </summary>
        public bool GetFlashData(List<byte> buffers)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            byte[] blocks = new byte[1];
            result = _smbus.ReadBlock(_slaveAddress, (byte)Command.FlashData, ref blocks);
            if (result == true)
            {
                buffers.Clear();
                buffers.AddRange(blocks);
            }

            return result;
        }

        /// <summary>
        /// Each successful block write is followed by a 2 ms pause, so a full 1024-block sector
        /// spends at least 2048 ms sleeping.
        /// </summary>
        public bool SetFlashData(List<byte> buffers)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            result = _smbus.WriteBlock(_slaveAddress, (byte)Command.FlashData, buffers.ToArray());
            if (result == true)
            {
                Thread.Sleep(2);
            }

            return result;
        }

        /// <summary>
        /// Sends the key on FlashAPComplete and waits 500 ms. UpdateFirmware calls this last, after
        /// every sector's checksum matches.
        /// </summary>
        public bool EnterAPMode()
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            var buffers = new byte[] { 0xaa, 0xeb, 0x55, 0x66 };
            result = _smbus.WriteBlock(_slaveAddress, (byte)Command.FlashAPComplete, buffers);
            if (result == true)
            {
                Thread.Sleep(500);
            }

            return result;
        }

        /// <summary>
        /// Same key as EnterAPMode but on the FlashAPBreak command (169), again followed by a 500
        /// ms wait. UpdateFirmware re-reads the product ID afterward to confirm the switch.
        /// </summary>
        public bool EnterIAPMode()
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            var buffers = new byte[] { 0xaa, 0xeb, 0x55, 0x66 };
            result = _smbus.WriteBlock(_slaveAddress, (byte)Command.FlashAPBreak, buffers);
            if (result == true)
            {
                Thread.Sleep(500);
            }

            return result;
        }

        /// <summary>
        /// Expects an 11-byte reply marked 0xba: bytes 1–2 are the IAP limit, 3–6 the AP limit, 7–8
        /// the sector size and 9–10 the page size, all in BitConverter host order. Any other shape
        /// leaves the outputs at zero while still returning the read status.
        /// </summary>
        public bool ReadConfiguration(out ushort iapSizeMax, out uint apSizeMax,
                                      out ushort sectorSize, out ushort pageSize)
        {
            bool result = false;
            iapSizeMax = 0;
            apSizeMax = 0;
            sectorSize = 0;
            pageSize = 0;
            if (IsInitialized == false)
            {
                return result;
            }

            byte[] buffers = new byte[1];
            result = _smbus.ReadBlock(_slaveAddress, (byte)Command.ReadConfiguration, ref buffers);
            if (result == true && buffers.Length == 11 && buffers[0] == 0xba)
            {
                iapSizeMax = BitConverter.ToUInt16(buffers, 1);
                apSizeMax = BitConverter.ToUInt32(buffers, 3);
                sectorSize = BitConverter.ToUInt16(buffers, 7);
                pageSize = BitConverter.ToUInt16(buffers, 9);
            }

            return result;
        }

        /// <summary>
        /// Sends the reset key and pauses 500 ms on success before returning.
        /// </summary>
        public bool ResetSystem()
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            var buffers = new byte[] { 0xbb, 0xeb, 0x55, 0x66 };
            result = _smbus.WriteBlock(_slaveAddress, (byte)Command.ResetSystem, buffers);
            if (result == true)
            {
                Thread.Sleep(500);
            }

            return result;
        }

        /// <summary>
        /// Returns the first failing step as a StatusCode. The steps are: read info; if not in IAP,
        /// enable writes (up to 10 tries) and enter IAP; read info again and require IAP; load the
        /// file; enable writes again; for each sector, erase it, set the address, zero the
        /// checksum, write the blocks and compare sums; finally call EnterAPMode. An early return
        /// skips EnterAPMode.
        /// </summary>
        public StatusCode UpdateFirmware(string fullname)
        {
            bool result = false;
            if (IsInitialized == false)
            {
                return StatusCode.STATUS_INITIALIZE_FAILED;
            }

            byte slaveAddress;
            ProductID productID;
            byte majorVersion;
            byte minorVersion;
            if (ReadInformation(out slaveAddress, out productID, out majorVersion, out minorVersion) == true)
            {
                // If the device already reports IAP, the enable and enter steps are skipped and
                // the flow goes straight to the confirming read.
                if (productID != ProductID.IAP)
                {
                    // Retries run back to back with no pause; after 10 failures the update stops.
                    for (int i = 0; i < RETRY_COUNT; i++)
                    {
                        result = EnableWrite();
                        if (result == true)
                        {
                            break;
                        }
                    }
                    if (result == false)
                    {
                        return StatusCode.STATUS_ENABLE_WRITE_FAILED;
                    }

                    if (EnterIAPMode() == false)
                    {
                        return StatusCode.STATUS_ENTER_IAP_MODE_FAILED;
                    }
                }
            }
            else
            {
                return StatusCode.STATUS_READ_INFORMATION_FAILED;
            }
            // The second read confirms the switch. STILL_IN_Z490 separates a device still
            // reporting Z490 from any other unexpected ID.
            if (ReadInformation(out slaveAddress, out productID, out majorVersion, out minorVersion) == true)
            {
                if (productID != ProductID.IAP)
                {
                    if (productID == ProductID.Z490)
                    {
                        return StatusCode.STATUS_ENTER_IAP_MODE_FAILED_STILL_IN_Z490;
                    }
                    else
                    {
                        return StatusCode.STATUS_ENTER_IAP_MODE_FAILED_INVALID_ID;
                    }
                }
            }
            else
            {
                return StatusCode.STATUS_READ_INFORMATION_FAILED;
            }

            if (File.Exists(fullname) == false)
            {
                return StatusCode.STATUS_FILE_NOT_FOUND;
            }

            var buffers = File.ReadAllBytes(fullname);
            // Example: a 70000-byte file gives (70000 + 32767) / 32768 = 3 sectors. An empty file
            // gives 0, so no sector is erased and the method goes straight to EnterAPMode.
            int sectorCount = (buffers.Length + SECTOR_SIZE - 1) / SECTOR_SIZE;
            if (sectorCount > MAX_SECTOR_COUNT)
            {
                return StatusCode.STATUS_INVALID_FILE;
            }

            // Write enable is requested again here, after the device has switched into IAP.
            for (int i = 0; i < RETRY_COUNT; i++)
            {
                result = EnableWrite();
                if (result == true)
                {
                    break;
                }
            }
            if (result == false)
            {
                return StatusCode.STATUS_ENABLE_WRITE_FAILED;
            }

            // The loop index i is 0-based. EraseSector takes i + 1, while the address uses i
            // directly, so i = 0 erases sector 1 and writes at 0x8000.
            for (int i = 0; i < sectorCount; i++)
            {
                if (EraseSector(i + 1) == false)
                {
                    return StatusCode.STATUS_ERASE_SECTOR_FAILED;
                }

                // Call IIC command flash address to start address
                uint address = (uint)(AP_BASE + (i * SECTOR_SIZE));
                if (SetFlashAddress(address) == false)
                {
                    return StatusCode.STATUS_SET_FLASH_ADDRESS_FAILED;
                }

                // Call IIC command reset checksum
                if (ResetChecksum(0) == false)
                {
                    return StatusCode.STATUS_RESET_CHECKSUM_FAILED;
                }

                // Write data by blocks
                // Update the checksum
                uint checksum = 0;
                // Reused for every block and cleared at the top of each iteration, so SetFlashData
                // sends only that block's bytes.
                var list = new List<byte>();
                for (int j = 0; j < BLOCK_COUNT; j++)
                {
                    list.Clear();
                    // Byte offset of block j within sector i. In the 70000-byte example, the third
                    // sector (i = 2) has block 139 at 69984 with count 16. Block 140 at 70016
                    // gives a negative count, so the loop stops there.
                    int actualIndex = i * SECTOR_SIZE + j * BLOCK_SIZE;
                    int count = Math.Min(BLOCK_SIZE, buffers.Length - actualIndex);
                    if (count <= 0)
                    {
                        break;
                    }

                    for (int k = 0; k < count; k++)
                    {
                        list.Add(buffers[actualIndex + k]);
                        // The checksum is a plain byte sum that wraps in uint; for example, a
                        // 32-byte block of 0xFF adds 8160. It is compared with the device's value
                        // once the sector is written.
                        checksum += buffers[actualIndex + k];
                    }

                    if (SetFlashData(list) == false)
                    {
                        return StatusCode.STATUS_SET_FLASH_DATA_FAILED;
                    }
                    else
                    {
                        // Fires only after a successful write, so the last reported value is the
                        // last block the bus accepted.
                        FirmwareUpdating?.Invoke(this, i * BLOCK_COUNT + j);
                    }
                }

                // Read IIC command read checksum and compare with checksum
                uint checksumRead;
                // The comparison happens once per sector, after all its blocks. A mismatch stops
                // the update before the next sector is erased.
                if (ReadChecksum(out checksumRead) == true)
                {
                    if (checksum != checksumRead)
                    {
                        return StatusCode.STATUS_CHECKSUM_ERROR;
                    }
                }
                else
                {
                    return StatusCode.STATUS_READ_CHECKSUM_FAILED;
                }
            }

            //Call IIC command flash end complete, diable ap mode
            if (EnterAPMode() == false)
            {
                return StatusCode.STATUS_FLASH_AP_COMPLETE_FAILED;
            }

            return StatusCode.STATUS_SUCCESS;
        }

        /// <summary>
        /// Expects a 5-byte reply: byte 0 is not decoded and bytes 1–4 become A, R, G and B. Any
        /// other shape leaves the color black but still returns the read status.
        /// </summary>
        public bool GetInternalARGB(out Color color)
        {
            var result = false;
            color = Colors.Black;
            if (IsInitialized == false)
            {
                return result;
            }

            byte[] buffers = new byte[1];
            result = _smbus.ReadBlock(_slaveAddress, (byte)Command.InternalARGB, ref buffers);
            if (result == true && buffers.Length == 5)
            {
                color.A = buffers[1];
                color.R = buffers[2];
                color.G = buffers[3];
                color.B = buffers[4];
            }

            return result;
        }

        /// <summary>
        /// Length must be 0..5. The method first writes a 6-byte LEDLightEffectMode frame, then the
        /// ARGB color on InternalARGB, with a 10 ms pause after each write.
        /// </summary>
        public bool SetInternalARGB(Color color, byte length = 0)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            if (length > 5)
            {
                return false;
            }

            // Byte 0 sits in zone 0's mode slot as laid out by SetLedMode, with 0xff in the other
            // two mode slots. Byte 3 is zone 0's length slot, the position GetLedLength reads for
            // zone 0.
            byte[] buffers = new byte[] { 0x01, 0xff, 0xff, length, 0x00, 0x00 };
            result = _smbus.WriteBlock(_slaveAddress, (byte)Command.LEDLightEffectMode, buffers);
            if (result == false)
            {
                return false;
            }
            // Sleep(RETRY_COUNT) is a 10 ms pause between the mode frame and the color write.
            Thread.Sleep(RETRY_COUNT);

            buffers = new byte[] { color.A, color.R, color.G, color.B };
            result = _smbus.WriteBlock(_slaveAddress, (byte)Command.InternalARGB, buffers);
            if (result == true)
            {
                Thread.Sleep(RETRY_COUNT);
            }

            return result;
        }

        /// <summary>
        /// A 21-byte reply holds a count in byte 0 and five slots each of alpha (bytes 1–5), G
        /// (6–10), R (11–15) and B (16–20). Alpha is stored on a 0..13 scale and stretched to
        /// 0..255: 13 gives 255 and 6 gives 117. Only the first count slots are returned.
        /// </summary>
        public bool GetExternalARGB(List<Color> buffers)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            byte[] datas = new byte[1];
            result = _smbus.ReadBlock(_slaveAddress, (byte)Command.ExternalARGB, ref datas);
            if (result == true && datas.Length == 21)
            {
                buffers.Clear();
                for (int i = 0; i < datas[0]; i++)
                {
                    Color color = new Color();
                    color.A = (byte)(datas[i + 1] * 255 / 13);
                    color.R = datas[i + 11];
                    color.G = datas[i + 6];
                    color.B = datas[i + 16];
                    buffers.Add(color);
                }
            }

            return result;
        }

        /// <summary>
        /// Same command as the list overload, but this one decodes only a 5-byte reply (marker
        /// byte, then A, R, G, B). The reply length therefore decides which overload yields data.
        /// </summary>
        public bool GetExternalARGB(out Color color)
        {
            var result = false;
            color = Colors.Black;
            if (IsInitialized == false)
            {
                return result;
            }

            byte[] buffers = new byte[1];
            result = _smbus.ReadBlock(_slaveAddress, (byte)Command.ExternalARGB, ref buffers);
            if (result == true && buffers.Length == 5)
            {
                color.A = buffers[1];
                color.R = buffers[2];
                color.G = buffers[3];
                color.B = buffers[4];
            }

            return result;
        }

        /// <summary>
        /// Takes up to five colors. Byte 0 is set to 5 whatever the count, and unused slots stay
        /// zero. Alpha is compressed to 0..13: 255 becomes 13 and 128 becomes 6, which reads back
        /// as 117, so alpha does not round-trip exactly.
        /// </summary>
        public bool SetExternalARGB(List<Color> buffers)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            if (buffers.Count > 5)
            {
                return result;
            }

            byte[] datas = new byte[21];
            datas[0] = 5;
            for (int i = 0; i < buffers.Count; i++)
            {
                var color = buffers[i];
                datas[i + 1] = (byte)(color.A * 13 / 255);
                datas[i + 11] = color.R;
                datas[i + 6] = color.G;
                datas[i + 16] = color.B;
            }
            result = _smbus.WriteBlock(_slaveAddress, (byte)Command.ExternalARGB, datas);

            return result;
        }

        /// <summary>
        /// Length must be 0..170. The mode frame sets zone 1's mode slot (byte 1) to 0x01 and puts
        /// the length in zone 1's length slot (byte 4), with the remaining mode slots at 0xff.
        /// </summary>
        public bool SetExternalARGB(Color color, byte length = 0)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            if (length > 170)
            {
                return false;
            }

            byte[] buffers = new byte[] { 0xff, 0x01, 0xff, 0x00, length, 0x00 };
            result = _smbus.WriteBlock(_slaveAddress, (byte)Command.LEDLightEffectMode, buffers);
            if (result == false)
            {
                return false;
            }
            Thread.Sleep(RETRY_COUNT);

            buffers = new byte[] { color.A, color.R, color.G, color.B };
            result = _smbus.WriteBlock(_slaveAddress, (byte)Command.ExternalARGB, buffers);
            if (result == true)
            {
                Thread.Sleep(RETRY_COUNT);
            }

            return result;
        }

        /// <summary>
        /// Same decoding as GetInternalARGB, but on the ExternalRGB command.
        /// </summary>
        public bool GetExternalRGB(out Color color)
        {
            var result = false;
            color = Colors.Black;
            if (IsInitialized == false)
            {
                return result;
            }

            byte[] buffers = new byte[1];
            result = _smbus.ReadBlock(_slaveAddress, (byte)Command.ExternalRGB, ref buffers);
            if (result == true && buffers.Length == 5)
            {
                color.A = buffers[1];
                color.R = buffers[2];
                color.G = buffers[3];
                color.B = buffers[4];
            }

            return result;
        }

        /// <summary>
        /// The mode frame uses zone 2's slots: mode byte 2 = 0x01 and length byte 5 = 0x01. The
        /// color follows on ExternalRGB after a 10 ms pause.
        /// </summary>
        public bool SetExternalRGB(Color color)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            byte[] buffers = new byte[] { 0xff, 0xff, 0x01, 0x00, 0x00, 0x01 };
            result = _smbus.WriteBlock(_slaveAddress, (byte)Command.LEDLightEffectMode, buffers);
            if (result == false)
            {
                return false;
            }
            Thread.Sleep(RETRY_COUNT);

            buffers = new byte[] { color.A, color.R, color.G, color.B };
            result = _smbus.WriteBlock(_slaveAddress, (byte)Command.ExternalRGB, buffers);
            if (result == true)
            {
                Thread.Sleep(RETRY_COUNT);
            }

            return result;
        }

        /// <summary>
        /// The 9-byte reply has modes in bytes 0–2, lengths in 3–5 and flags in 6–8, one per zone.
        /// Only the lowest zone bit set in zone is reported; for example, zone value 6 (bits 1 and
        /// 2) reads byte 1. If zone has none of bits 0–2, mode stays NOP while the read status is
        /// returned.
        /// </summary>
        public bool GetLedMode(LedZone zone, out LEDLightEffectMode mode)
        {
            var result = false;
            mode = LEDLightEffectMode.NOP;
            if (IsInitialized == false)
            {
                return result;
            }

            byte[] buffers = new byte[1];
            result = _smbus.ReadBlock(_slaveAddress, (byte)Command.LEDLightEffectMode, ref buffers);
            if (result == true && buffers.Length == 9)
            {
                for (int i = 0; i < MAX_LED_ZONE; i++)
                {
                    var zoneRead = (LedZone)(1 << i);
                    if ((zone & zoneRead) == zoneRead)
                    {
                        mode = (LEDLightEffectMode)buffers[i];
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a 9-byte frame. Selected zones get the mode and 0x01 in their flag slot; other
        /// zones get 0xff and flag 0; all lengths are zero. Example: zones value 5 with mode m
        /// sends m, FF, m, 0, 0, 0, 1, 0, 1. SetStaticOff, SetStaticOn and every effect setter
        /// commit through this call.
        /// </summary>
        public bool SetLedMode(LedZone zones, LEDLightEffectMode mode)
        {
            // The initializer must supply exactly MAX_LED_ZONE × 3 = 9 values, because C# rejects
            // a mismatch with a constant array size.
            var buffers = new byte[MAX_LED_ZONE * 3] { 0xff, 0xff, 0xff, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zones & zoneRead) == zoneRead)
                {
                    buffers[i] = (byte)mode;
                    buffers[MAX_LED_ZONE * 2 + i] = 0x01;
                }
                else
                {
                    buffers[i] = 0xff;
                }
            }

            var ret = _smbus.WriteBlock(_slaveAddress, (byte)Command.LEDLightEffectMode, buffers);
            if (ret == true)
            {
                WaitCommand();
            }

            return ret;
        }

        /// <summary>
        /// Uses the same 9-byte reply as GetLedMode, reading the length slot MAX_LED_ZONE + i of
        /// the lowest selected zone.
        /// </summary>
        public bool GetLedLength(LedZone zone, out byte length)
        {
            var result = false;
            length = 0;
            if (IsInitialized == false)
            {
                return result;
            }

            byte[] buffers = new byte[1];
            result = _smbus.ReadBlock(_slaveAddress, (byte)Command.LEDLightEffectMode, ref buffers);
            if (result == true && buffers.Length == 9)
            {
                for (int i = 0; i < MAX_LED_ZONE; i++)
                {
                    var zoneRead = (LedZone)(1 << i);
                    if ((zone & zoneRead) == zoneRead)
                    {
                        length = buffers[MAX_LED_ZONE + i];
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the length only into the lowest selected zone's slot, since the loop breaks after
        /// the first match. In this frame all mode bytes are 0xff and all flags are 0.
        /// </summary>
        public bool SetLedLength(LedZone zone, byte length)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            byte[] buffers = new byte[] { 0xff, 0xff, 0xff, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zone & zoneRead) == zoneRead)
                {
                    buffers[MAX_LED_ZONE + i] = length;
                    break;
                }
            }

            result = _smbus.WriteBlock(_slaveAddress, (byte)Command.LEDLightEffectMode, buffers);
            if (result == true)
            {
                WaitCommand();
            }

            return result;
        }

        /// <summary>
        /// The 1-byte reply uses 0 for dark, so any nonzero byte means not dark.
        /// </summary>
        public bool GetDarkMode(out bool isDark)
        {
            var result = false;
            isDark = false;
            if (IsInitialized == false)
            {
                return result;
            }

            byte[] buffers = new byte[1];
            result = _smbus.ReadBlock(_slaveAddress, (byte)Command.DarkMode, ref buffers);
            if (result == true && buffers.Length == 1)
            {
                isDark = buffers[0] == 0;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Uses the same encoding as GetDarkMode: dark sends 0, otherwise 1.
        /// </summary>
        public bool SetDarkMode(bool isDark = true)
        {
            var buffers = new byte[1];
            buffers[0] = (byte)(isDark ? 0 : 1);
            var ret = _smbus.WriteBlock(_slaveAddress, (byte)Command.DarkMode, buffers);
            if (ret == true)
            {
                WaitCommand();
            }

            return ret;
        }

        /// <summary>
        /// Holds the bus mutex across all seven range reads, so no other holder of the mutex runs
        /// between them. Each effect whose read fails keeps its field defaults.
        /// </summary>
        private void initialSpeedRange()
        {
            SMBUS.SMBUS.WaitSmBusMutex(-1);
            int min, max, def;
            if (GetSpeedRange((byte)Command.SpeedBreathing, out min, out max, out def) == true)
            {
                BreathingMin = min;
                BreathingMax = max;
                BreathingDef = def;
            }
            if (GetSpeedRange((byte)Command.SpeedRainbow, out min, out max, out def) == true)
            {
                RainbowMin = min;
                RainbowMax = max;
                RainbowDef = def;
            }
            if (GetSpeedRange((byte)Command.SpeedPulse, out min, out max, out def) == true)
            {
                PulseMin = min;
                PulseMax = max;
                PulseDef = def;
            }
            if (GetSpeedRange((byte)Command.SpeedRainbowWave, out min, out max, out def) == true)
            {
                RainbowWaveMin = min;
                RainbowWaveMax = max;
                RainbowWaveDef = def;
            }
            if (GetSpeedRange((byte)Command.SpeedWave, out min, out max, out def) == true)
            {
                WaveMin = min;
                WaveMax = max;
                WaveDef = def;
            }
            if (GetSpeedRange((byte)Command.SpeedStar, out min, out max, out def) == true)
            {
                StarMin = min;
                StarMax = max;
                StarDef = def;
            }
            if (GetSpeedRange((byte)Command.SpeedColorStack, out min, out max, out def) == true)
            {
                ColorStackMin = min;
                ColorStackMax = max;
                ColorStackDef = def;
            }
            SMBUS.SMBUS.ReleaseSmbusMutex();
        }

        /// <summary>
        /// Reads a 6-byte reply holding three little-endian 16-bit values: default, min, max.
        /// Example: 88 13 E8 03 20 4E gives def 5000, min 1000 and max 20000. The method is public
        /// and accepts any command byte.
        /// </summary>
        public bool GetSpeedRange(byte cmd, out int min, out int max, out int def)
        {
            var result = false;
            min = max = def = 0;
            if (IsInitialized == false)
            {
                return result;
            }

            // The array starts at size 6 here, unlike the other reads, but the length check after
            // ReadBlock still decides acceptance.
            byte[] buffers = new byte[6];
            result = _smbus.ReadBlock(_slaveAddress, cmd, ref buffers);
            if (result == true && buffers.Length == 6)
            {
                def = buffers[1] << 8 | buffers[0];
                min = buffers[3] << 8 | buffers[2];
                max = buffers[5] << 8 | buffers[4];
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Maps a device cycle time to 0..100, with def at 50, min at 100 and max at 0, so shorter
        /// cycles mean higher speeds. With 1000/20000/5000, cycle 3000 gives (3000 − 10000 + 1000)
        /// × 50 / (1000 − 5000) = 75, and cycle 12500 gives 7500 × 50 / 15000 = 25. Results are
        /// clamped to 0..100.
        /// </summary>
        private int getSpeed(int cycle, int min, int max, int def)
        {
            int speed = 0;

            if (cycle == def)
            {
                speed = 50;
            }
            else if (cycle < def)
            {
                // The arithmetic is integer, so the division truncates before the float cast. A
                // min equal to def throws DivideByZeroException on this branch, as a max equal to
                // def does on the other.
                speed = (int)(float)((cycle - 2 * def + min) * 50 / (min - def));
            }
            else
            {
                speed = (int)(float)((max - cycle) * 50 / (max - def));
            }

            speed = speed < 0 ? 0 : speed;
            speed = speed > 100 ? 100 : speed;

            return speed;
        }

        /// <summary>
        /// Inverse of getSpeed, in float arithmetic: speed 0 gives max, 50 gives def and 100 gives
        /// min. With 1000/20000/5000, speed 25 gives 20000 − 15000 × 25 / 50 = 12500, and 75 gives
        /// −4000 × 1.5 + 9000 = 3000. Speeds outside 0..100 are not clamped: 110 gives 200, below
        /// min.
        /// </summary>
        private int getCycleTime(int speed, int min, int max, int def)
        {
            int cycle = 0;

            if (speed == 50)
            {
                cycle = def;
            }
            else if (speed < 50)
            {
                cycle = (int)(max - ((float)max - (float)def) * speed / 50);
            }
            else
            {
                cycle = (int)(((float)min - (float)def) * speed / 50 + 2 * def - min);
            }

            return cycle;
        }

        /// <summary>
        /// Sends the frame 9E EB 00 followed by the command byte itself, then pauses 120 ms on
        /// success.
        /// </summary>
        public bool SaveNowProfile()
        {
            var result = false;
            var buffers = new byte[] { 0x9E, 0xEB, 0x00, (byte)Command.SaveNowProfile };
            result = _smbus.WriteBlock(_slaveAddress, (byte)Command.SaveNowProfile, buffers);

            if (result)
            {
                Thread.Sleep(120);
            }

            return result;
        }

        /// <summary>
        /// Uses the same framing as SaveNowProfile with the LoadDefaultProfile byte, but pauses
        /// only 10 ms.
        /// </summary>
        public bool LoadDefaultProfile()
        {
            var result = false;
            var buffers = new byte[] { 0x9E, 0xEB, 0x00, (byte)Command.LoadDefaultProfile };
            result = _smbus.WriteBlock(_slaveAddress, (byte)Command.LoadDefaultProfile, buffers);

            if (result)
            {
                Thread.Sleep(RETRY_COUNT);
            }

            return result;
        }

        /// <summary>
        /// Only commits the StaticOff mode through SetLedMode; no per-zone color is written.
        /// </summary>
        public bool SetStaticOff(LedZone zones)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            result = SetLedMode(zones, LEDLightEffectMode.StaticOff);

            return result;
        }

        /// <summary>
        /// Tries zones in bit order and returns from the first one whose read yields 4 bytes
        /// (brightness, R, G, B). A wrong-length reply moves on to the next selected zone.
        /// </summary>
        public bool GetStaticOn(LedZone zone, out byte brightness, out Color color)
        {
            var result = false;
            brightness = 0;
            color = Colors.Black;
            if (IsInitialized == false)
            {
                return result;
            }

            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zone & zoneRead) == zoneRead)
                {
                    byte[] buffers = new byte[1];
                    result = _smbus.ReadBlock(_slaveAddress, (byte)((byte)Command.StaticOn + (byte)i), ref buffers);
                    if (result == true && buffers.Length == 4)
                    {
                        brightness = buffers[0];
                        color = Color.FromRgb(buffers[1], buffers[2], buffers[3]);
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sends color.A in the byte that GetStaticOn reads back as brightness. Each selected zone
        /// gets its own write on StaticOn + index. The first failure stops the loop and skips
        /// SetLedMode. A zones value with none of bits 0–2 leaves result false, so no mode is
        /// committed.
        /// </summary>
        public bool SetStaticOn(LedZone zones, Color color)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }
            byte[] buffers = new byte[] { color.A, color.R, color.G, color.B };
            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zones & zoneRead) == zoneRead)
                {
                    result = _smbus.WriteBlock(_slaveAddress, (byte)((byte)Command.StaticOn + (byte)i), buffers);
                    if (result == false)
                    {
                        break;
                    }
                    WaitCommand();
                }
            }
            if (result == true)
            {
                result = SetLedMode(zones, LEDLightEffectMode.StaticOn);
            }

            return result;
        }

        /// <summary>
        /// The reply is 10 bytes: brightness, two RGB colors, cycle time low/high, and a last byte
        /// that is not decoded. The cycle time is converted back to 0..100 with the breathing
        /// range.
        /// </summary>
        public bool GetBreathing(LedZone zone, out byte brightness, out Color color1, out Color color2, out int speed)
        {
            var result = false;
            brightness = 0;
            color1 = color2 = Colors.Black;
            speed = 0;
            if (IsInitialized == false)
            {
                return result;
            }

            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zone & zoneRead) == zoneRead)
                {
                    byte[] buffers = new byte[1];
                    result = _smbus.ReadBlock(_slaveAddress, (byte)((byte)Command.Breathing + (byte)i), ref buffers);
                    if (result == true && buffers.Length == 10)
                    {
                        brightness = buffers[0];
                        color1 = Color.FromRgb(buffers[1], buffers[2], buffers[3]);
                        color2 = Color.FromRgb(buffers[4], buffers[5], buffers[6]);
                        var cycleTime = buffers[7] + buffers[8] * 256;
                        speed = getSpeed(cycleTime, BreathingMin, BreathingMax, BreathingDef);
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Converts speed with the breathing range and packs the cycle time low byte first: 5000
        /// becomes 136, 19, since 19 × 256 + 136 = 5000. The same 10-byte frame goes to every
        /// selected zone before the mode is committed.
        /// </summary>
        public bool SetBreathing(LedZone zones, byte brightness, Color color1, Color color2, int speed)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            int cycleTime = getCycleTime(speed, BreathingMin, BreathingMax, BreathingDef);
            byte[] buffers = new byte[] { brightness, color1.R, color1.G, color1.B, color2.R,
                                          color2.G, color2.B, (byte)(cycleTime % 256),
                                          (byte)(cycleTime / 256), 0 };
            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zones & zoneRead) == zoneRead)
                {
                    result = _smbus.WriteBlock(_slaveAddress, (byte)((byte)Command.Breathing + (byte)i), buffers);
                    if (result == false)
                    {
                        break;
                    }
                    WaitCommand();
                }
            }
            if (result == true)
            {
                result = SetLedMode(zones, LEDLightEffectMode.Breathing);
            }

            return result;
        }

        /// <summary>
        /// The reply is 4 bytes: brightness, cycle time low/high, and a last byte that is not
        /// decoded.
        /// </summary>
        public bool GetRainbow(LedZone zone, out byte brightness, out int speed)
        {
            var result = false;
            brightness = 0;
            speed = 0;
            if (IsInitialized == false)
            {
                return result;
            }

            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zone & zoneRead) == zoneRead)
                {
                    byte[] buffers = new byte[1];
                    result = _smbus.ReadBlock(_slaveAddress, (byte)((byte)Command.Rainbow + (byte)i), ref buffers);
                    if (result == true && buffers.Length == 4)
                    {
                        brightness = buffers[0];
                        var cycleTime = buffers[1] + buffers[2] * 256;
                        speed = getSpeed(cycleTime, RainbowMin, RainbowMax, RainbowDef);
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Follows the same pattern as SetBreathing, with a 4-byte frame and the rainbow range.
        /// </summary>
        public bool SetRainbow(LedZone zones, byte brightness, int speed)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            int cycleTime = getCycleTime(speed, RainbowMin, RainbowMax, RainbowDef);
            byte[] buffers = new byte[] { brightness, (byte)(cycleTime % 256),
                                          (byte)(cycleTime / 256), 0 };
            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zones & zoneRead) == zoneRead)
                {
                    result = _smbus.WriteBlock(_slaveAddress, (byte)((byte)Command.Rainbow + (byte)i), buffers);
                    if (result == false)
                    {
                        break;
                    }
                    WaitCommand();
                }
            }
            if (result == true)
            {
                result = SetLedMode(zones, LEDLightEffectMode.Rainbow);
            }

            return result;
        }

        /// <summary>
        /// For each of seven slots, writes a request byte 7 + j (7..13) and reads an 8-byte reply:
        /// byte 1 is brightness, bytes 2–4 are RGB and bytes 5–6 are the cycle time. Brightness and
        /// speed come from the last accepted reply, a failed write ends the slot loop, and only the
        /// lowest selected zone is read. The list can hold fewer than seven colors while the method
        /// returns true.
        /// </summary>
        public bool GetPulse(LedZone zone, out byte brightness, out List<Color> colors, out int speed)
        {
            var result = false;
            brightness = 0;
            colors = new List<Color>();
            speed = 0;
            if (IsInitialized == false)
            {
                return result;
            }

            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zone & zoneRead) == zoneRead)
                {
                    for (int j = 0; j < PulseColorMax; j++)
                    {
                        var buffers = new byte[] { (byte)(PulseColorMax + j) };
                        result = _smbus.WriteBlock(_slaveAddress, (byte)((byte)Command.Pulse + (byte)i), buffers);
                        if (result == false)
                        {
                            break;
                        }
                        WaitCommand();
                        result = _smbus.ReadBlock(_slaveAddress, (byte)((byte)Command.Pulse + (byte)i), ref buffers);
                        if (result == true && buffers.Length == 8)
                        {
                            brightness = buffers[1];
                            colors.Add(Color.FromRgb(buffers[2], buffers[3], buffers[4]));
                            var cycleTime = buffers[5] + buffers[6] * 256;
                            speed = getSpeed(cycleTime, PulseMin, PulseMax, PulseDef);
                        }
                    }
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Needs at least seven colors; extra ones are ignored. Each slot j goes as its own 8-byte
        /// frame starting with j, so a zone takes seven writes. Any failure aborts all zones and
        /// skips SetLedMode.
        /// </summary>
        public bool SetPulse(LedZone zones, byte brightness, List<Color> colors, int speed)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            if (colors.Count < PulseColorMax)
            {
                return result;
            }

            int cycleTime = getCycleTime(speed, PulseMin, PulseMax, PulseDef);
            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zones & zoneRead) == zoneRead)
                {
                    for (int j = 0; j < PulseColorMax; j++)
                    {
                        byte[] buffers = new byte[] { (byte)j, brightness, colors[j].R, colors[j].G, colors[j].B, (byte)(cycleTime % 256), (byte)(cycleTime / 256), 0 };
                        result = _smbus.WriteBlock(_slaveAddress, (byte)((byte)Command.Pulse + (byte)i), buffers);
                        if (result == false)
                        {
                            break;
                        }
                        WaitCommand();
                    }
                    if (result == false)
                    {
                        break;
                    }
                }
            }
            if (result == true)
            {
                result = SetLedMode(zones, LEDLightEffectMode.Pulse);
            }

            return result;
        }

        /// <summary>
        /// Same reply shape as GetRainbow, decoded with the rainbow-wave range.
        /// </summary>
        public bool GetRainbowWave(LedZone zone, out byte brightness, out int speed)
        {
            var result = false;
            brightness = 0;
            speed = 0;
            if (IsInitialized == false)
            {
                return result;
            }

            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zone & zoneRead) == zoneRead)
                {
                    byte[] buffers = new byte[1];
                    result = _smbus.ReadBlock(_slaveAddress, (byte)((byte)Command.RainbowWave + (byte)i), ref buffers);
                    if (result == true && buffers.Length == 4)
                    {
                        brightness = buffers[0];
                        var cycleTime = buffers[1] + buffers[2] * 256;
                        speed = getSpeed(cycleTime, RainbowWaveMin, RainbowWaveMax, RainbowWaveDef);
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same 4-byte frame as SetRainbow, but converted with the rainbow-wave range (200..10000,
        /// default 3000, unless the device reported other values).
        /// </summary>
        public bool SetRainbowWave(LedZone zones, byte brightness, int speed)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            int cycleTime = getCycleTime(speed, RainbowWaveMin, RainbowWaveMax, RainbowWaveDef);
            byte[] buffers = new byte[] { brightness, (byte)(cycleTime % 256), (byte)(cycleTime / 256), 0 };
            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zones & zoneRead) == zoneRead)
                {
                    result = _smbus.WriteBlock(_slaveAddress, (byte)((byte)Command.RainbowWave + (byte)i), buffers);
                    if (result == false)
                    {
                        break;
                    }
                    WaitCommand();
                }
            }
            if (result == true)
            {
                result = SetLedMode(zones, LEDLightEffectMode.RainbowWave);
            }

            return result;
        }

        /// <summary>
        /// The reply is 7 bytes: brightness, RGB, cycle time low/high, and a last byte that is not
        /// decoded.
        /// </summary>
        public bool GetWave(LedZone zone, out byte brightness, out Color color, out int speed)
        {
            var result = false;
            brightness = 0;
            color = Colors.Black;
            speed = 0;
            if (IsInitialized == false)
            {
                return result;
            }

            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zone & zoneRead) == zoneRead)
                {
                    byte[] buffers = new byte[1];
                    result = _smbus.ReadBlock(_slaveAddress, (byte)((byte)Command.Wave + (byte)i), ref buffers);
                    if (result == true && buffers.Length == 7)
                    {
                        brightness = buffers[0];
                        color = Color.FromRgb(buffers[1], buffers[2], buffers[3]);
                        var cycleTime = buffers[4] + buffers[5] * 256;
                        speed = getSpeed(cycleTime, WaveMin, WaveMax, WaveDef);
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sends a 7-byte frame mirroring GetWave's reply, converted with the wave range. For
        /// example, speed 50 sends the default 40 as 40, 0.
        /// </summary>
        public bool SetWave(LedZone zones, byte brightness, Color color, int speed)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            int cycleTime = getCycleTime(speed, WaveMin, WaveMax, WaveDef);
            byte[] buffers = new byte[] { brightness, color.R, color.G, color.B, (byte)(cycleTime % 256), (byte)(cycleTime / 256), 0 };
            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zones & zoneRead) == zoneRead)
                {
                    result = _smbus.WriteBlock(_slaveAddress, (byte)((byte)Command.Wave + (byte)i), buffers);
                    if (result == false)
                    {
                        break;
                    }
                    WaitCommand();
                }
            }
            if (result == true)
            {
                result = SetLedMode(zones, LEDLightEffectMode.Wave);
            }

            return result;
        }

        /// <summary>
        /// Uses the same slot-by-slot protocol as GetPulse on the ColorStack command, with request
        /// bytes 7..13, and the color-stack range for speed.
        /// </summary>
        public bool GetColorStack(LedZone zone, out byte brightness, out List<Color> colors, out int speed)
        {
            var result = false;
            brightness = 0;
            colors = new List<Color>();
            speed = 0;
            if (IsInitialized == false)
            {
                return result;
            }

            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zone & zoneRead) == zoneRead)
                {
                    for (int j = 0; j < ColorStackColorMax; j++)
                    {
                        var buffers = new byte[] { (byte)(ColorStackColorMax + j) };
                        result = _smbus.WriteBlock(_slaveAddress, (byte)((byte)Command.ColorStack + (byte)i), buffers);
                        if (result == false)
                        {
                            break;
                        }
                        WaitCommand();
                        result = _smbus.ReadBlock(_slaveAddress, (byte)((byte)Command.ColorStack + (byte)i), ref buffers);
                        if (result == true && buffers.Length == 8)
                        {
                            brightness = buffers[1];
                            colors.Add(Color.FromRgb(buffers[2], buffers[3], buffers[4]));
                            var cycleTime = buffers[5] + buffers[6] * 256;
                            speed = getSpeed(cycleTime, ColorStackMin, ColorStackMax, ColorStackDef);
                        }
                    }
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Works like SetPulse on ColorStack: at least seven colors, one 8-byte frame per slot.
        /// </summary>
        public bool SetColorStack(LedZone zones, byte brightness, List<Color> colors, int speed)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            if (colors.Count < ColorStackColorMax)
            {
                return result;
            }

            int cycleTime = getCycleTime(speed, ColorStackMin, ColorStackMax, ColorStackDef);
            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zones & zoneRead) == zoneRead)
                {
                    for (int j = 0; j < ColorStackColorMax; j++)
                    {
                        byte[] buffers = new byte[] { (byte)j, brightness, colors[j].R, colors[j].G, colors[j].B, (byte)(cycleTime % 256), (byte)(cycleTime / 256), 0 };
                        result = _smbus.WriteBlock(_slaveAddress, (byte)((byte)Command.ColorStack + (byte)i), buffers);
                        if (result == false)
                        {
                            break;
                        }
                        WaitCommand();
                    }
                    if (result == false)
                    {
                        break;
                    }
                }
            }
            if (result == true)
            {
                result = SetLedMode(zones, LEDLightEffectMode.ColorStack);
            }

            return result;
        }

        /// <summary>
        /// Same 4-byte reply as GetRainbow, decoded with the star range.
        /// </summary>
        public bool GetStar(LedZone zone, out byte brightness, out int speed)
        {
            var result = false;
            brightness = 0;
            speed = 0;
            if (IsInitialized == false)
            {
                return result;
            }

            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zone & zoneRead) == zoneRead)
                {
                    byte[] buffers = new byte[1];
                    result = _smbus.ReadBlock(_slaveAddress, (byte)((byte)Command.Star + (byte)i), ref buffers);
                    if (result == true && buffers.Length == 4)
                    {
                        brightness = buffers[0];
                        var cycleTime = buffers[1] + buffers[2] * 256;
                        speed = getSpeed(cycleTime, StarMin, StarMax, StarDef);
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sends a 4-byte frame converted with the star range, then commits the Star mode.
        /// </summary>
        public bool SetStar(LedZone zones, byte brightness, int speed)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            int cycleTime = getCycleTime(speed, StarMin, StarMax, StarDef);
            byte[] buffers = new byte[] { brightness, (byte)(cycleTime % 256), (byte)(cycleTime / 256), 0 };
            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zones & zoneRead) == zoneRead)
                {
                    result = _smbus.WriteBlock(_slaveAddress, (byte)((byte)Command.Star + (byte)i), buffers);
                    if (result == false)
                    {
                        break;
                    }
                    WaitCommand();
                }
            }
            if (result == true)
            {
                result = SetLedMode(zones, LEDLightEffectMode.Star);
            }

            return result;
        }

        /// <summary>
        /// Requests 17 packets with bytes 17 + j (17..33). Each accepted 31-byte reply carries ten
        /// RGB triples starting at byte 1, so a full read yields 170 colors. A wrong-length reply
        /// adds nothing for that packet, and only the lowest selected zone is read.
        /// </summary>
        public bool GetLedMapping(LedZone zone, out List<Color> colors)
        {
            var result = false;
            colors = new List<Color>();
            if (IsInitialized == false)
            {
                return result;
            }

            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zone & zoneRead) == zoneRead)
                {
                    for (int j = 0; j < LedMappingColorMax; j++)
                    {
                        var buffers = new byte[] { (byte)(LedMappingColorMax + j) };
                        result = _smbus.WriteBlock(_slaveAddress, (byte)((byte)Command.LedMapping + (byte)i), buffers);
                        if (result == false)
                        {
                            break;
                        }
                        WaitCommand();
                        result = _smbus.ReadBlock(_slaveAddress, (byte)((byte)Command.LedMapping + (byte)i), ref buffers);
                        if (result == true && buffers.Length == 31)
                        {
                            for (int k = 0; k < RETRY_COUNT; k++)
                            {
                                colors.Add(Color.FromRgb(buffers[1 + k * 3], buffers[2 + k * 3], buffers[3 + k * 3]));
                            }
                        }
                    }
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Splits colors into packets of ten (RETRY_COUNT), each starting with its packet number;
        /// for example, 25 colors go as packets 0, 1 and 2 of 31, 31 and 16 bytes. Only the lowest
        /// selected zone receives the packets, while SetLedMode commits the mapping mode for all
        /// selected zones. An empty list sends nothing and returns false.
        /// </summary>
        public bool SetLedMapping(LedZone zones, List<Color> colors)
        {
            var result = false;
            if (IsInitialized == false)
            {
                return result;
            }

            for (int i = 0; i < MAX_LED_ZONE; i++)
            {
                var zoneRead = (LedZone)(1 << i);
                if ((zones & zoneRead) == zoneRead)
                {
                    for (int j = 0; j < colors.Count; j += RETRY_COUNT)
                    {
                        // The last packet may be short, because count is whatever remains; for
                        // example, the third packet of 25 colors holds 5.
                        int count = Math.Min(RETRY_COUNT, colors.Count - j);
                        byte[] buffers = new byte[1 + count * 3];
                        buffers[0] = (byte)(j / RETRY_COUNT);
                        for (int k = 0; k < count; k++)
                        {
                            buffers[1 + k * 3] = colors[j + k].R;
                            buffers[2 + k * 3] = colors[j + k].G;
                            buffers[3 + k * 3] = colors[j + k].B;
                        }
                        result = _smbus.WriteBlock(_slaveAddress, (byte)((byte)Command.LedMapping + (byte)i), buffers);
                        if (result == false)
                        {
                            break;
                        }
                        WaitCommand();
                    }
                    break;
                }
            }
            if (result == true)
            {
                result = SetLedMode(zones, LEDLightEffectMode.LedMapping);
            }

            return result;
        }
        #endregion

        #region Event Definition
        #endregion
    }
}
