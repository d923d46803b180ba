// Stands for the boards' LED controller (MCU), a USB HID device that is not here: it takes the
// feature reports of ZensaLix.Hardwares.Z590/Z690/Z790.Led as bytes, keeps what they set and
// answers the get requests from it. Byte layout and numbers as chosen in README.
using System;
using System.Collections.Generic;
using System.Linq;
using ZensaLix.Converters;
using ZensaLix.Hardwares;

namespace Stubs
{
    public class LedMcu : IHidDevice
    {
        // Header: report ID, main, sub 1, sub 2, response, checksum; LED reports then the zone
        // byte and one entry per zone position.
        private const int Main = 1, Sub = 2, Response = 4, CheckSum = 5, Zone = 6, Entries = 7;
        private const byte Get = 0x01, Default = 0x03;
        private const byte DarkMode = 0x21, Sync = 0x22, LoadDefault = 0x23, Save = 0x24;
        private const byte LedNumber = 0x02, ColorStack = 0x0A, SpeedRanges = 0x0B;

        // Min, default and max cycle of Breathing, Rainbow, Pulse, Rainbow Wave, Wave, Star and
        // Color Stack; a test may give the device ranges of its own.
        public ushort[] Ranges =
        {
            1000, 5000, 20000, 1000, 5000, 20000, 1000, 5000, 20000, 1008, 3000, 10000,
            10, 40, 500, 500, 2000, 10000, 10, 40, 500,
        };

        private readonly int _zones;
        private readonly int _argbZones;
        private readonly byte _defaultLedNumber;
        private readonly Dictionary<byte, byte[]> _settings = new Dictionary<byte, byte[]>();
        private byte _lightsOn = 0x01;
        private byte[] _answer;

        /// <summary>
        /// zones and argbZones as the board's Led has them (LEDZones.Count, ArgbZonesCount).
        /// </summary>
        public LedMcu(int zones, int argbZones, ushort versionNumber = 0xA123, byte defaultLedNumber = 30,
            ushort vendorId = 0x3842, ushort productId = 0x300A)
        {
            _zones = zones;
            _argbZones = argbZones;
            _defaultLedNumber = defaultLedNumber;
            VersionNumber = versionNumber;
            VendorId = vendorId;
            ProductId = productId;
        }

        public bool IsInitialized => true;

        public ushort VendorId { get; }

        public ushort ProductId { get; }

        public ushort VersionNumber { get; }

        /// <summary>
        /// The zone byte of the last sync request.
        /// </summary>
        public byte SyncedZones { get; private set; }

        public bool SetFeature<T>(T report)
        {
            _answer = answer(StructToByteArrayConverter.Serialize(report));
            return true;
        }

        public bool GetFeature<T>(ref T report)
        {
            if (_answer == null)
                return false;

            report = StructToByteArrayConverter.Deserialize<T>(_answer);
            return true;
        }

        public bool SetAndGetFeature<T>(ref T report, int delay)
        {
            return SetFeature(report) && GetFeature(ref report);
        }

        private byte[] answer(byte[] request)
        {
            byte[] reply = (byte[])request.Clone();
            bool valid = request.Aggregate(0, (sum, b) => sum + b) % 256 == 0;
            if (valid)
            {
                execute(request, reply);
            }
            reply[Response] = (byte)(valid ? ResponseCommand.Success : ResponseCommand.Fail);
            reply[CheckSum] = 0;
            reply[CheckSum] = (byte)(0 - reply.Aggregate(0, (sum, b) => sum + b));
            return reply;
        }

        private void execute(byte[] request, byte[] reply)
        {
            byte main = request[Main];
            switch (main)
            {
                case DarkMode:
                    if (request[Sub] == Get)
                        reply[Zone] = _lightsOn;
                    else
                        _lightsOn = request[Zone];
                    return;
                case Sync:
                    SyncedZones = request[Zone];
                    return;
                case LoadDefault:
                    _settings.Clear();
                    return;
                case Save:
                    // The settings stay as they are; this stand-in has no power cycle to keep
                    // them over.
                    return;
                case SpeedRanges:
                    Buffer.BlockCopy(Ranges, 0, reply, Zone, Ranges.Length * 2);
                    return;
            }

            // Effect settings: one entry per zone position.
            int count = (main == ColorStack) ? _argbZones : _zones;
            int size = (request.Length - Entries) / count;
            if (request[Sub] == Default)
            {
                Array.Copy(defaults(main, count * size), 0, reply, Entries, count * size);
                return;
            }

            if (!_settings.ContainsKey(main))
                _settings[main] = defaults(main, count * size);
            byte[] setting = _settings[main];
            if (request[Sub] == Get)
            {
                Array.Copy(setting, 0, reply, Entries, setting.Length);
                return;
            }

            for (int i = 0; i < count; i++)
            {
                if ((request[Zone] & (1 << i)) != 0)
                    Array.Copy(request, Entries + i * size, setting, i * size, size);
            }
        }

        private byte[] defaults(byte main, int length)
        {
            byte[] setting = new byte[length];
            if (main == LedNumber)
            {
                for (int i = 0; i < length; i++)
                    setting[i] = _defaultLedNumber;
            }
            return setting;
        }
    }
}
