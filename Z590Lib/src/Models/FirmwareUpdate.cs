/*
 * Checks attached HID devices as soon as an instance is built, and hands off to an external
 * updater when firmware needs flashing. A device found under the _iappid product ID triggers
 * doFirmwareUpdate, and so does a normal device reporting a version below the one in settings.
 * That method checks the firmware file, then starts the updater and ends this process.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using ZensaLix.Hardwares;

namespace Z590Lib.Models
{
    class FirmwareUpdate
    {
        private ushort _vid;
        private ushort _pid;
        private ushort _iappid;
        private string _version;
        private string _binFile;


        public FirmwareUpdate()
        {
            _vid = 0x3842;
            _pid = 0x300A;
            _iappid = 0x3009;
            _version = Properties.Settings.Default.Z590_Firmware_Version;
            _binFile = Properties.Settings.Default.Z590_Firmware;
            CheckFirmware();
        }

        public bool CheckFirmware()
        {
            //CheckIapFirmware
            var list = HidDevice.FindAll(_vid, _iappid, UsagePage.Simulation, false);
            // A device found under _iappid is handled first; if that launches the updater the
            // process exits and the version check below never runs.
            if (list.Count > 0)
            {
                //try to update firmware
                doFirmwareUpdate();
            }
            //Update LCD Firmware
            ushort iversion = ushort.Parse(_version, NumberStyles.HexNumber);
            // The settings version is parsed as hex, so "0105" means 0x0105 and a device reporting
            // 0x0104 gets updated; a non-hex value makes Parse throw.
            list = HidDevice.FindAll(_vid, _pid, UsagePage.Simulation, false);
            if (list.Count > 0 && list[0].VersionNumber < iversion)
            {
                //try to update firmware
                doFirmwareUpdate();
            }

            return true;
        }

        private bool doFirmwareUpdate()
        {
            string currentDirectory = Directory.GetCurrentDirectory();
            string filepath = string.Format("{0}\\FirmwareHid\\{1}", currentDirectory, _binFile);
            // The file is looked up under the current working directory, not the application base
            // directory, and a missing file skips the update.
            if (!File.Exists(filepath))
            {
                return false;
            }

            byte[] firmwareBinary = File.ReadAllBytes(filepath);
            //find vendorId and productId in binary file
            if (!findId(firmwareBinary, _vid, _pid))
            {
                return false;
            }


            string param = "--pid 0x" + _pid.ToString("X4");
            param += " --iappid 0x" + _iappid.ToString("X4");
            param += " --version 0x" + _version;
            param += " --productname Z590";
            string temp = string.Format(" --fullname \"{0}\"", filepath);
            param += temp;
            temp = string.Format(" --app \"{0}\\ELeetX.exe\"", currentDirectory);
            param += temp;
            Process.Start(string.Format("{0}\\FirmwareHid\\Update\\FirmwareUpdate.exe", currentDirectory), param);
            // Exit ends this process right after starting the updater, without waiting for it.
            Environment.Exit(0);
            return true;
        }

        /// <summary>
        /// Searches the binary for both IDs as four bytes, each low byte first: vendorId 0x1234 and
        /// productId 0x5678 give 34 12 78 56; data no longer than the pattern returns false.
        /// </summary>
        private bool findId(byte[] data, ushort vendorId, ushort productId)
        {
            bool find = false;
            byte[] id = new byte[]
            {
                (byte)(vendorId & 0x00FF),
                (byte)((vendorId >> 8) & 0x00FF),
                (byte)(productId & 0x00FF),
                (byte)((productId >> 8) & 0x00FF)
            };

            for (int i = 0; i < data.Length - id.Length; i++)
            {
                find = true;
                for (int j = 0; j < id.Length; j++)
                {
                    if (data[i + j] != id[j])
                    {
                        find = false;
                        break;
                    }
                }
                if (find == true)
                {
                    break;
                }
            }
            return find;
        }
    }
}
