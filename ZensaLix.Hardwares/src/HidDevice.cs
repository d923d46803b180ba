using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using HidSharp;
using ZensaLix.Converters;

namespace ZensaLix.Hardwares
{
    /// <summary>
    /// A USB HID device reached through the HidSharp package. Feature reports carry the
    /// marshalled bytes of the report object, padded to the device's feature report length.
    /// </summary>
    public class HidDevice : IHidDevice
    {
        /// <summary>
        /// What FindAll looks through: the machine's HID devices, unless a test or a stand-in
        /// sets its own finder.
        /// </summary>
        public static Func<ushort, ushort, UsagePage, bool, List<IHidDevice>> Finder { get; set; } = findLocal;

        /// <summary>
        /// Every device with this vendor and product ID that has a collection on usagePage. With
        /// exclusive, each device is opened for this program alone.
        /// </summary>
        public static List<IHidDevice> FindAll(ushort vendorId, ushort productId, UsagePage usagePage, bool exclusive = false)
        {
            return Finder(vendorId, productId, usagePage, exclusive);
        }

        private static List<IHidDevice> findLocal(ushort vendorId, ushort productId, UsagePage usagePage, bool exclusive)
        {
            var devices = new List<IHidDevice>();
            foreach (var device in DeviceList.Local.GetHidDevices(vendorId, productId))
            {
                if (hasUsagePage(device, usagePage))
                {
                    devices.Add(new HidDevice(device, exclusive));
                }
            }
            return devices;
        }

        private static bool hasUsagePage(HidSharp.HidDevice device, UsagePage usagePage)
        {
            try
            {
                return device.GetReportDescriptor().DeviceItems
                    .Any(item => item.Usages.GetAllValues().Any(usage => (usage >> 16) == (uint)usagePage));
            }
            catch (NotSupportedException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }

        private readonly HidSharp.HidDevice _device;
        private readonly HidStream _stream;

        private HidDevice(HidSharp.HidDevice device, bool exclusive)
        {
            _device = device;
            var config = new OpenConfiguration();
            config.SetOption(OpenOption.Exclusive, exclusive);
            IsInitialized = device.TryOpen(config, out _stream);
        }

        public bool IsInitialized { get; }

        public ushort VendorId => (ushort)_device.VendorID;

        public ushort ProductId => (ushort)_device.ProductID;

        public ushort VersionNumber => (ushort)_device.ReleaseNumberBcd;

        public bool SetFeature<T>(T report)
        {
            if (!IsInitialized)
                return false;

            byte[] buffer = toBuffer(StructToByteArrayConverter.Serialize(report));
            try
            {
                _stream.SetFeature(buffer);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        /// <summary>
        /// The report's first byte names the report to read; the answer replaces report.
        /// </summary>
        public bool GetFeature<T>(ref T report)
        {
            if (!IsInitialized)
                return false;

            byte[] buffer = toBuffer(StructToByteArrayConverter.Serialize(report));
            try
            {
                _stream.GetFeature(buffer);
            }
            catch (IOException)
            {
                return false;
            }
            catch (TimeoutException)
            {
                return false;
            }
            report = StructToByteArrayConverter.Deserialize<T>(buffer);
            return true;
        }

        public bool SetAndGetFeature<T>(ref T report, int delay)
        {
            if (!SetFeature(report))
                return false;

            Thread.Sleep(delay);
            return GetFeature(ref report);
        }

        private byte[] toBuffer(byte[] bytes)
        {
            byte[] buffer = new byte[Math.Max(bytes.Length, _device.GetMaxFeatureReportLength())];
            Array.Copy(bytes, buffer, bytes.Length);
            return buffer;
        }
    }
}
