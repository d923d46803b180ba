/*
 * Finds a device to update, reads its update parameters and writes a prepared firmware image to it
 * block by block through FirmwareUpdate. Callers go through the single Instance. InitialHidDevice,
 * or UpdateHidDevice when the device is enumerated again, selects _hidDevice and sets _isApMode.
 * Only InitialHidDevice fills _hidInfo. CheckBinFile then builds _firmwareBuffer from a file using
 * those sizes. UpdateFirmware erases and writes under a lock and raises FirmwareUpdating after
 * each block. Enumeration first looks for a device on the IAP product id, and only then for one on
 * the normal product id whose version is below the target.
 */
using System;
using System.IO;
using System.Threading;
using ZensaLix.Hardwares;
using ZensaLix.Hardwares.X17;

namespace FirmwareUpdate.Models
{
    public class HidNetLib
    {
        /// <summary>
        /// Per-device settings. The delays are in milliseconds and are passed to Thread.Sleep.
        /// BlockSize is the number of bytes sent per write, and FlashSize is the unit the image is
        /// padded up to.
        /// </summary>
        public struct UpdateInfo
        {
            public uint EraseApDelay { get; set; }
            public uint EnterIapDelay { get; set; }
            public uint GetIapApSizeDelay { get; set; }
            public uint UpdateFwDelay { get; set; }
            public int BlockSize { get; set; }
            public uint MaxApSize { get;set; }
            public uint FlashSize { get;set; }
        }

        /// <summary>
        /// Values of the top four bits of the device's version number. DeviceMode masks the version
        /// with 0xF000 and compares the result against these values.
        /// </summary>
        public enum DeviceState: ushort
        {
            None    = 0,
            IAP     = 0xB000,
            AP      = 0xA000,
            Mask    = 0xF000
        }

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode creates the single instance once, even when Instance
        /// is first read from several threads.
        /// </summary>
        static readonly Lazy<HidNetLib> _hidNetLib = new Lazy<HidNetLib>(() => new HidNetLib());


        public static HidNetLib Instance { get { return _hidNetLib.Value; } }


        private HidNetLib() { }

        ushort _pid;
        ushort _iappid;
        ushort _vid = 0x3842;
        ushort _version;
        IHidDevice _hidDevice;
        UpdateInfo _hidInfo;
        /// <summary>
        /// True means the selected device was found through the AP search, so UpdateFirmware sends
        /// EnterIapMode first instead of erasing.
        /// </summary>
        bool _isApMode = true;
        /// <summary>
        /// Lets only one UpdateFirmware call run at a time on the shared device and buffer.
        /// </summary>
        readonly object _updateLock = new object();

        /// <summary>
        /// The padded image with its checksum byte, written by CheckBinFile and read by
        /// UpdateFirmware.
        /// </summary>
        byte[] _firmwareBuffer;

        const int RETRY_COUNT = 10;


        public DeviceState DeviceMode
        {
            get
            {
                if (_hidDevice != null)
                {
                    // For example, a version number of 0xB012 masks to 0xB000 and reports IAP,
                    // while 0xA105 masks to 0xA000 and reports AP.
                    return (DeviceState)((ushort)_hidDevice.VersionNumber & 0xF000);
                }

                return DeviceState.None;
            }
        }

        public bool InitialHidDevice(ushort pid, ushort iappid, ushort version, out string msg)
        {
            msg = "";

            _hidDevice = null;          //3.0.0.13 此語句保證在下一次的枚舉前清空存儲原來讀取到的設備
            _pid = pid;
            _iappid = iappid;
            _version = version;
            
            //第一階段:枚舉IAP
            var hids = HidDevice.FindAll(_vid, iappid, UsagePage.VendorDefinedPage8);
            // For 0x2611 both product ids are the same, so the version's top bits decide which
            // mode a found device is in. _hidDevice is assigned before the check because
            // DeviceMode reads it.
            if (_pid == 0x2611 && _iappid == 0x2611)
            {
                for (int i = 0; i < hids.Count; i++)
                {
                    var hid = hids[i];
                    _hidDevice = hid;
                    if (this.DeviceMode == DeviceState.IAP)
                    {
                        if (initialZ10RGBUpdateInfo(hid, out UpdateInfo updateInfo, out string imsg))
                        {
                            _hidDevice = hid;
                            _hidInfo = updateInfo;
                            _isApMode = false;
                            break;
                        }
                    }
                    else
                    {
                        // Cleared so that a device in the wrong mode is not left selected when the
                        // loop ends.
                        _hidDevice = null;
                    }
                }
            }
            else
            {
                // For other ids, the first IAP device whose delays and sizes can be read is
                // chosen.
                for (int i = 0; i < hids.Count; i++)
                {
                    var hid = hids[i];

                    if (initialUpdateInfo(hid, out UpdateInfo updateInfo, out string imsg))
                    {
                        _hidDevice = hid;
                        _hidInfo = updateInfo;
                        _isApMode = false;
                        break;
                    }
                }
            }

            // Replaces any earlier text, so msg reports the IAP count followed by the AP details
            // added below.
            msg = "iaps:" + hids.Count;

            if (_hidDevice != null)
            {
                return true;
            }

            //第二階段:枚舉AP
            var hids2 = HidDevice.FindAll(_vid, _pid, UsagePage.VendorDefinedPage8,true);

            if (hids2.Count == 0)
            {
                // Searches again with the last argument false when the first search finds nothing.
                hids2 = HidDevice.FindAll(_vid, _pid, UsagePage.VendorDefinedPage8, false);
            }
            if (_pid == 0x2611 && _iappid == 0x2611)
            {
                for (int i = 0; i < hids2.Count; i++)
                {
                    var hid = hids2[i];
                    msg += " version:" + (hid.VersionNumber.ToString("X"));
                    _hidDevice = hid;
                    if (this.DeviceMode == DeviceState.AP)
                    {
                        // Only a device older than the requested version is offered for update. A
                        // device at that version or newer is dropped.
                        if (hid.VersionNumber < version)
                        {
                            if (initialZ10RGBUpdateInfo(hid, out UpdateInfo updateInfo, out string imsg))
                            {
                                msg += " info:OK";
                                _hidDevice = hid;
                                _hidInfo = updateInfo;
                                _isApMode = true;

                                break;
                            }
                            else
                            {
                                msg += " info:" + imsg;
                            }
                        }
                        else
                        {
                            _hidDevice = null;
                        }
                    }
                    else
                    {
                        _hidDevice = null;
                    }
                }
            }
            else
            {
                for (int i = 0; i < hids2.Count; i++)
                {
                    var hid = hids2[i];
                    msg += " version:" + (hid.VersionNumber.ToString("X"));
                    // Unlike the 0x2611 branch, this branch does not check the mode bits. Failed
                    // parameter reads are added to msg, and the search goes on to the next device.
                    if (hid.VersionNumber < this._version)
                    {
                        if (initialUpdateInfo(hid, out UpdateInfo updateInfo, out string imsg))
                        {
                            msg += " info:OK";
                            _hidDevice = hid;
                            _hidInfo = updateInfo;
                            _isApMode = true;

                            break;
                        }
                        else
                        {
                            msg += " info:" + imsg;
                        }
                    }
                }
            }


            msg += " aps:" + hids2.Count;



            // False when neither search selected a device. In that case _hidDevice is null.
            return (_hidDevice != null);
        }

        /// <summary>
        /// update 時重新枚舉時候使用
        /// </summary>
        /// <returns></returns>
        public bool UpdateHidDevice()
        {
            //第一階段:枚舉IAP
            var hids = HidDevice.FindAll(_vid, _iappid, UsagePage.VendorDefinedPage8);

            // Unlike InitialHidDevice, this takes the first matching device without reading its
            // parameters, so the _hidInfo from the earlier InitialHidDevice call stays in use.
            if (_iappid == 0x2611)
            {
                if (hids.Count > 0)
                {
                    _hidDevice = hids[0];
                    if (this.DeviceMode == DeviceState.IAP)
                    {
                        _isApMode = false;
                        return true;
                    }
                }
            }
            else
            {
                if (hids.Count > 0)
                {
                    _hidDevice = hids[0];
                    _isApMode = false;
                    return true;
                }
            }


            
            //第二階段:枚舉AP
            var hids2 = HidDevice.FindAll(_vid, _pid, UsagePage.VendorDefinedPage8,true);

            if (hids2.Count == 0)
            {
                hids2 = HidDevice.FindAll(_vid, _pid, UsagePage.VendorDefinedPage8, false);
            }

            for (int i = 0; i < hids2.Count; i++)
            {
                var hid = hids2[i];
                if (hid.VersionNumber < this._version)
                {
                    _hidDevice = hid;
                    _isApMode = true;

                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Reads the delays first, because GetIapApSizeDelay is the wait used by the size reads.
        /// </summary>
        private bool initialUpdateInfo(IHidDevice hid, out UpdateInfo info, out string msg)
        {
            msg = "hid.IsInitialized...";
            info = new UpdateInfo();

            if (!hid.IsInitialized) return false;

            msg += "ReadDelayTime...";
            if (!ReadDelayTime(hid, ref info)) return false;

            msg += "ReadConfiguration22...";
            // The bool result is not used here. A failed read leaves all four sizes at zero, which
            // leads to the fallback read below.
            ReadConfiguration22(hid, (int)info.GetIapApSizeDelay, out UInt16 iapSize, out UInt16 apSize, out UInt16 sectorSize, out UInt16 pageSize);

            if( iapSize == 0 || apSize == 0 || sectorSize == 0 || pageSize == 0)
            {
                ReadConfiguration(hid, (int)info.GetIapApSizeDelay, out iapSize, out apSize, out sectorSize, out pageSize);
                if (iapSize == 0 || apSize == 0 || sectorSize == 0 || pageSize == 0)
                {
                    msg += "ReadConfiguration:0";
                    return false;
                }
            }

            info.BlockSize = pageSize;
            // The AP size and sector size are multiplied by 1024. For example, apSize 60 and
            // sectorSize 64 give a MaxApSize of 61440 and a FlashSize of 65536.
            info.MaxApSize = (uint)apSize * 1024;
            info.FlashSize = (uint)sectorSize * 1024;

            return true;
        }

        /// <summary>
        /// Does not talk to the device. It fills fixed sizes and delays for the 0x2611 path and
        /// always returns true.
        /// </summary>
        private bool initialZ10RGBUpdateInfo(IHidDevice hid, out UpdateInfo info, out string msg)
        {
           
            bool result = true;
            msg = "hid.IsInitialized...";
            info = new UpdateInfo();
            info.BlockSize = 256;
            info.MaxApSize = 1024 * 64;
            info.FlashSize = 1024 * 64;
            info.UpdateFwDelay = 10;
            info.EraseApDelay = 200;
            info.EnterIapDelay = 200;
            info.GetIapApSizeDelay = 10;
            return result;
        }


        public bool ReadDelayTime(IHidDevice hidDevice, ref UpdateInfo updateInfo)
        {
            if (!hidDevice.IsInitialized) return false;

            var rport = new ReadDelayTimeConfigurationFeatureReport();

            var result = hidDevice.SetFeature(rport);
            if (result)
            {
                // Uses a fixed 5 ms wait, because the device's own delays are not known until this
                // reply arrives.
                Thread.Sleep(5);
                result = hidDevice.GetFeature(ref rport);
                // Copies the delays only when the device answers Ok. Otherwise updateInfo keeps
                // its values and the method returns false.
                if (result && (rport.ResponseCommand == GeneralUsbSubCommand.Ok))
                {
                    updateInfo.EraseApDelay = rport.EraseAPDelay;
                    updateInfo.EnterIapDelay = rport.EnterIAPDelay;
                    updateInfo.GetIapApSizeDelay = rport.GetIAPAPSizeDelay;
                    updateInfo.UpdateFwDelay = rport.UpdateFWDelay;
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }
        public bool ReadConfiguration22(IHidDevice hidDevice, int delayTime, out ushort iapSize, out ushort apSize, out ushort sectorSize, out ushort pageSize)
        {
            iapSize = 0;
            apSize = 0;
            sectorSize = 0;
            pageSize = 0;

            if (!hidDevice.IsInitialized) return false;

            var rport = new ReadConfigurationFeatureReport22();

            var result = hidDevice.SetFeature(rport);
            if (result)
            {
                Thread.Sleep(delayTime);
                result = hidDevice.GetFeature(ref rport);
                // The sizes stay at zero unless the reply is Ok. A set or get that succeeds with a
                // reply other than Ok still returns true, so callers look at the sizes rather than
                // the result.
                if (result && (rport.ResponseCommand == GeneralUsbSubCommand.Ok))
                {
                    iapSize = rport.IAPSize;
                    apSize = rport.APMaxSize;
                    sectorSize = rport.SectorSize;
                    pageSize = rport.PageSize;
                }
            }

            return result;
        }
        /// <summary>
        /// Same exchange as ReadConfiguration22, but it uses ReadConfigurationFeatureReport.
        /// </summary>
        public bool ReadConfiguration(IHidDevice hidDevice, int delayTime, out ushort iapSize, out ushort apSize, out ushort sectorSize, out ushort pageSize)
        {
            iapSize = 0;
            apSize = 0;
            sectorSize = 0;
            pageSize = 0;

            if (!hidDevice.IsInitialized) return false;

            var rport = new ReadConfigurationFeatureReport();

            var result = hidDevice.SetFeature(rport);
            if (result)
            {
                Thread.Sleep(delayTime);
                result = hidDevice.GetFeature(ref rport);
                if (result && (rport.ResponseCommand == GeneralUsbSubCommand.Ok))
                {
                    iapSize = rport.IAPSize;
                    apSize = rport.APMaxSize;
                    sectorSize = rport.SectorSize;
                    pageSize = rport.PageSize;
                }
            }

            return result;
        }


        public bool EnterIapMode()
        {
            // Needs _hidDevice and _hidInfo from an earlier InitialHidDevice call.
            if (!_hidDevice.IsInitialized) return false;

            var rport = new EnterIapModeFeatureReport();

            var result = _hidDevice.SetFeature(rport);
            if (result)
            {
                Thread.Sleep((int)_hidInfo.EnterIapDelay);
                result = _hidDevice.GetFeature(ref rport);
                if (result)
                {
                    result = (rport.Command.ResponseCommand == GeneralUsbSubCommand.Ok);
                }
            }

            return result;
        }

        public bool ResetDevice()
        {
            if (!_hidDevice.IsInitialized) return false;

            var rport = new GeneralUsbFeatureReport(GeneralUsbMainCommand.ResetDevice);
            // Only sends the command. The reply is not read.
            return _hidDevice.SetFeature(rport);
        }


        public bool EraseApFirmware()
        {
            if (!_hidDevice.IsInitialized) return false;

            var rport = new EraseApFirmwareFeatureReport();

            var result = _hidDevice.SetFeature(rport);
            if (result)
            {
                // The erase wait comes from the device's EraseApDelay, for example 200 ms on the
                // 0x2611 path.
                Thread.Sleep((int)_hidInfo.EraseApDelay);
                result = _hidDevice.GetFeature(ref rport);
                if (result)
                {
                    result = (rport.Command.ResponseCommand == GeneralUsbSubCommand.Ok);
                }
            }

            return result;
        }


        public bool CheckBinFile(string binFile)
        {
            var binBytes = File.ReadAllBytes(binFile);
            // Rounds the file size up to a whole number of FlashSize units. For example, a
            // 40000-byte file with a FlashSize of 65536 gives count 1 and a 65536-byte buffer.
            var count = (binBytes.Length + _hidInfo.FlashSize - 1) / _hidInfo.FlashSize;
            var binSize = (int)(count * _hidInfo.FlashSize);
            _firmwareBuffer = new byte[binSize];
            byte sum;
            ushort dataCnt;

            for (int i = 0; i < _firmwareBuffer.Length; i++)
            {
                // Fills the whole buffer with 0x5A, so the bytes after the file's end hold this
                // filler.
                _firmwareBuffer[i] = 0x5A;
            }

            if (binBytes.Length <= _hidInfo.MaxApSize)
            {
                Array.Copy(binBytes, _firmwareBuffer, binBytes.Length);
            }
            else
            {
                return false;
            }

            sum = 0;
            dataCnt = (ushort)(_firmwareBuffer.Length / _hidInfo.BlockSize);
            // With a BlockSize of 256 and a 65536-byte buffer, dataCnt is 256. The loop sums the
            // last byte of blocks 0 to 254 and stores the negation at index 65534, which lies
            // inside the final block.
            for (int i = 0; i < dataCnt-1; i++)
            {
                sum += _firmwareBuffer[(i + 1) * _hidInfo.BlockSize - 1];
            }

            _firmwareBuffer[_firmwareBuffer.Length - 2] = (byte)-sum;
            return true;
        }



        /// <summary>
        /// The int packs the block index into the low 16 bits and the total block count above them.
        /// For example, block 5 of 256 gives 5 + 256 * 0x10000 = 0x01000005.
        /// </summary>
        public event EventHandler<int> FirmwareUpdating;

        /// <summary>
        /// Set to true once the erase step is reached. It stays true even if the erase or the
        /// writes then fail.
        /// </summary>
        public bool IsFirmwareIAP { get; private set; }

        public bool UpdateFirmware()
        {
            // Needs a selected device and a buffer from CheckBinFile.
            if (_firmwareBuffer == null || _hidDevice == null) return false;

            lock (_updateLock)
            {
                IsFirmwareIAP = false;
                var result = false;
                // A device that accepts EnterIapMode is reset, and the method returns false
                // without erasing. Erase and write run only when _isApMode is false. If all 10
                // attempts fail, result stays false and nothing else runs.
                if (_isApMode)
                {
                    for (int retry = 0; retry < RETRY_COUNT; retry++)
                    {
                        result = EnterIapMode();
                        if (result)
                        {
                            this.ResetDevice();
                            return false;
                            
                        }
                    }
                }
                else
                {
                    result = true;
                }



                if (result)
                {
                    IsFirmwareIAP = true;

                    // Tries the erase up to RETRY_COUNT times and stops at the first success.
                    for (int retry = 0; retry < RETRY_COUNT; retry++)
                    {
                        result = EraseApFirmware();
                        if (result) break;
                    }
                }



                if (result)
                {
                    var firmwaleUpdate = new FirmwareUpdate(_hidDevice);
                    firmwaleUpdate.BlockSize = _hidInfo.BlockSize;
                    firmwaleUpdate.UpdateFwDelay = (int)_hidInfo.UpdateFwDelay;

                    byte[] fwBuffer = new byte[_hidInfo.BlockSize];
                    ushort blocks = (ushort)(_firmwareBuffer.Length / _hidInfo.BlockSize);
                    ushort index = 0;
                    // Writes every block but the last, each with up to RETRY_COUNT attempts. The
                    // loop stops at the first block that still fails, and no progress event is
                    // raised for that block.
                    for (; index < blocks - 1; index++)
                    {
                        Array.Copy(_firmwareBuffer, index * _hidInfo.BlockSize, fwBuffer, 0, fwBuffer.Length);

                        for (int retry = 0; retry < RETRY_COUNT; retry++)
                        {
                            result = firmwaleUpdate.WriteBlock(index,fwBuffer,blocks);
                            if (result) break;
                        }

                        if (!result) break;
                        FirmwareUpdating?.Invoke(this, index + blocks * 0x10000);
                    }

                    if (result)
                    {
                        // The final block holds the checksum byte from CheckBinFile. It is written
                        // once, then the device is reset. The method returns the result of the
                        // earlier blocks.
                        Array.Copy(_firmwareBuffer, index * _hidInfo.BlockSize, fwBuffer, 0, fwBuffer.Length);

                        firmwaleUpdate.WriteBlock(index, fwBuffer, blocks);
                        FirmwareUpdating?.Invoke(this, index + blocks * 0x10000);

                        this.ResetDevice();
                    }
                }

                return result;
            }
        }

    }
}
