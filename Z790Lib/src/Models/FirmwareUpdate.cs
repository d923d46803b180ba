/*
 * Checks the board's HID controller firmware at construction and hands off to an external updater
 * when needed. The constructor picks device IDs, product name and firmware settings from the
 * SMBIOS board name. CheckFirmware then looks for the device under its update-mode ID, and in
 * normal mode with an older version. doFirmwareUpdate confirms the firmware file carries the
 * expected IDs, launches the updater with them and ends this process.
 */
using ZensaLix.Hardwares;
using System;
using System.IO;
using MyNetLibrary;

namespace Z790Lib.Models
{
    internal class FirmwareUpdate
    {
        private ushort _vid;
        private ushort _pid;
        private ushort _iappid;
        private string _version;
        private string _binFile;
        private string _product;

        public FirmwareUpdate()
        {
            string product = SMBIOS.Instance.Board.ProductName;
            bool doFWUpdate = false;
            // Z790 is tested before Z690; on any other board no IDs are set and no check runs.
            if (product.Contains("Z790"))
            {
                _vid = 0x3842;
                _pid = 0x300E;
                _iappid = 0x300D;
                _product = "Z790";
                _version = Properties.Settings.Default.FirmwareVersion;
                _binFile = Properties.Settings.Default.Firmware;
                doFWUpdate = true;
            }
            else if (product.Contains("Z690"))
            {
                _vid = 0x3842;
                _pid = 0x300C;
                _iappid = 0x300B;
                _product = "Z690";
                _version = Properties.Settings.Default.Z690FirmwareVersion;
                _binFile = Properties.Settings.Default.Z690Firmware;
                doFWUpdate = true;
            }

            if (doFWUpdate) CheckFirmware();
        } 

        public bool CheckFirmware()
        {
            // A device found under the update-mode ID starts the updater at once, before the
            // version comparison.
            var iappDevs = HidDevice.FindAll(_vid, _iappid, UsagePage.VendorDefined, false);
            if (iappDevs.Count > 0)
            {
                doFirmwareUpdate();
            }



            // The version setting is a hex string without prefix, so "1A2B" parses to 6699; a
            // non-hex value makes ushort.Parse throw.
            ushort curVersion = ushort.Parse(_version, System.Globalization.NumberStyles.HexNumber);
            var devs = HidDevice.FindAll(_vid, _pid, UsagePage.VendorDefined, false);
            // Without the device in normal mode the method returns false; only the first device
            // found is compared.
            if (devs.Count == 0 ) return false;
    
            if(devs[0].VersionNumber < curVersion)
            {
                doFirmwareUpdate();
            }

            return true;
        }
        /// <summary>
        /// Returns false without launching anything when the firmware file is absent or lacks the
        /// IDs; otherwise Environment.Exit ends the process, so callers never receive true.
        /// </summary>
        private bool doFirmwareUpdate()
        {
            string dir = Directory.GetCurrentDirectory();
            string binFileName = string.Format("{0}\\FirmwareHid\\{1}", dir, _binFile);
            if (!File.Exists(binFileName)) return false;

            byte[] data = File.ReadAllBytes(binFileName);
            if (!findId(data, _vid, _pid)) return false;
            
            // X4 gives four uppercase hex digits, so _pid 0x300E becomes "--pid 0x300E"; the
            // version is passed as stored with 0x prefixed, and both paths are quoted.
            string arg = "--pid 0x" + _pid.ToString("X4");
            arg += " --iappid 0x" + _iappid.ToString("X4");
            arg += " --version 0x" + _version;
            arg += " --productname " + _product;
            string tmp = string.Format(" --fullname \"{0}\"", binFileName);
            arg += tmp;
            tmp = string.Format(" --app \"{0}\\ELeetX.exe\"", dir);
            arg += tmp;

            System.Diagnostics.Process.Start(string.Format("{0}\\FirmwareHid\\Update\\FirmwareUpdate.exe", dir), arg);

            Environment.Exit(0);
            return true;
        }

        /// <summary>
        /// Searches the file for the vendor ID followed by the product ID, each stored low byte
        /// first, so product 0x300E appears as 0x0E then 0x30. A file of four bytes or fewer gives
        /// false.
        /// </summary>
        private bool findId(byte[] data, ushort vendorId, ushort productId)
        {
            bool isFind = false;
            byte[] keys =
            {
                (byte)(vendorId & 0xFF),
                (byte)(vendorId >> 8),
                (byte)(productId & 0xFF),
                (byte)(productId >> 8),
            };
            for (int i = 0; i < data.Length - keys.Length; i++)
            {
                isFind = true;
                for (int j = 0; j < keys.Length; j++)
                {
                    if (data[i + j] != keys[j])
                    {
                        isFind = false;
                        break;
                    }
                }
                if (isFind) break;
            }
            return isFind;
        }
    }
}
