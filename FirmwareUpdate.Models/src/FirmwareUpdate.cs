/*
 * Sends firmware to a HID device one block at a time as a feature report and checks the device's
 * reply. The BlockSize setter picks one of two report layouts, with 256 or 512 data bytes.
 * WriteBlock and WriteBlock256 each hand the call to the other when the flag says the other layout
 * is active, so callers can use either one. Each write fills the shared report and computes its
 * checksum. It then sets the report, waits UpdateFwDelay milliseconds and reads the report back. A
 * block counts as written only when the first returned data byte is 0xC0.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using ZensaLix.Hardwares;
using ZensaLix.Hardwares.X17;

namespace FirmwareUpdate.Models
{
    public class FirmwareUpdate
    {
        readonly IHidDevice _hidDevice;

        FirmwareUpdateReport _report;
        /// <summary>
        /// Both reports are reused for every block. The BlockSize setter creates only the one that
        /// matches _isBlock256.
        /// </summary>
        FirmwareUpdateReport256 _report256;
        bool _isBlock256 = false;

        private int _blockSize = 256;

        public FirmwareUpdate(IHidDevice hidDevice)
        {
            _hidDevice = hidDevice;
            // Runs the setter with the default of 256, so _report256 exists before the first
            // write.
            BlockSize = _blockSize;
        }

        public int BlockSize
        {
            get
            {
                return _blockSize;
            }

            set
            {
                _blockSize = value;
                // Only 256 and 512 switch the layout. Any other value is stored as the block size
                // but leaves _isBlock256 and both reports as they were.
                switch (value)
                {
                    case 256:
                        _isBlock256 = true;
                        _report256 = new FirmwareUpdateReport256(FirmwareType.ApFirmware);
                        break;
                    case 512:
                        _isBlock256 = false;
                        _report = new FirmwareUpdateReport(FirmwareType.ApFirmware);
                        break;
                }
            }
        }

        public int UpdateFwDelay { get; set; }

        public bool WriteBlock(UInt16 blockIndex, byte[] data, UInt16 maxDataBlocks)
        {

            if (this._isBlock256)
            {
                return this.WriteBlock256(blockIndex, data, maxDataBlocks);
            }

            if (this._report == null) return false;
            if (!_hidDevice.IsInitialized) return false;
            // Rejects data whose length is not BlockSize and any index past the last block. For
            // example, with maxDataBlocks 256 the valid indices are 0 to 255.
            if (data.Length != this.BlockSize || blockIndex >= maxDataBlocks) return false;

            _report.MaxDataBlocks = maxDataBlocks;
            _report.DataBlockNumber = blockIndex;
            Array.Copy(data, _report.Data, this.BlockSize);
            _report.CalculateCheckSum();

            // GetFeature writes the device's reply over _report. The next call refills every field
            // it sends, so the leftover reply does no harm.
            var result = _hidDevice.SetFeature(_report);
            if (result)
            {
                Thread.Sleep(UpdateFwDelay);
                result = _hidDevice.GetFeature(ref _report);
                if (result)
                {
                    result = (_report.Data[0] == 0xC0);
                }
            }
            return result;
        }

        public bool WriteBlock256(UInt16 blockIndex, byte[] data, UInt16 maxDataBlocks)
        {
            if (!this._isBlock256)
            {
                return this.WriteBlock(blockIndex, data, maxDataBlocks);
            }

            if (this._report256 == null) return false;
            if (!_hidDevice.IsInitialized) return false;
            // Same checks as the 512 path, but against _report256.
            if (data.Length != this.BlockSize || blockIndex >= maxDataBlocks) return false;


            _report256.MaxDataBlocks = maxDataBlocks;
            _report256.DataBlockNumber = blockIndex;
            Array.Copy(data, this._report256.Data, this.BlockSize);
            _report256.CalculateCheckSum();

            var result = _hidDevice.SetFeature(_report256);
            if (result)
            {
                Thread.Sleep(UpdateFwDelay);
                result = _hidDevice.GetFeature(ref _report256);
                if (result)
                {
                    result = (_report256.Data[0] == 0xC0);
                }
            }
            return result;
        }



        /// <summary>
        /// Packed with no padding so the marshalled bytes follow the field order exactly: report
        /// id, two header bytes, firmware type, two 16-bit counters, checksum, then 256 data bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class FirmwareUpdateReport256
        {
            public FeatureReportId ReportId;
            public byte Header1;
            public byte Header2;
            public FirmwareType FirmwareType;
            public UInt16 MaxDataBlocks;
            public UInt16 DataBlockNumber;

            public byte CheckSum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)] public byte[] Data;

            public FirmwareUpdateReport256() { }

            public FirmwareUpdateReport256(FirmwareType firmwareType)
            {
                this.ReportId = FeatureReportId.UpgradeFirmware1;
                this.Header1 = 0xEA;
                this.Header2 = 0x02;
                this.FirmwareType = firmwareType;
                this.Data = new byte[256];
            }

            public FirmwareUpdateReport256(byte commandDirection, FirmwareType firmwareType, ushort count, ushort index)
            {
                this.ReportId = FeatureReportId.UpgradeFirmware1;
                this.Header1 = 0xEA;
                this.Header2 = commandDirection;
                this.FirmwareType = firmwareType;
                this.MaxDataBlocks = count;
                this.DataBlockNumber = index;
                this.Data = new byte[256];
            }

            public void CalculateCheckSum()
            {
                byte sum = 0;
                for (int i = 0; i < this.Data.Length; ++i)
                {
                    sum += this.Data[i];
                }

                // Stores the two's complement of the byte sum, so the data bytes plus CheckSum add
                // to zero modulo 256. For example, data summing to 0x13 gives a CheckSum of 0xED.
                this.CheckSum = (byte)(-sum);
            }

        }
    }

    
}
