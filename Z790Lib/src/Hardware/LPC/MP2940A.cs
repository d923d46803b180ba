/*
 * Controls a regulator over SMBus through one word register (0x21), whose low byte encodes the
 * voltage in steps of 10 offset by 19 steps. Readings are cached in volData. IsInitialized records
 * whether the first read in the constructor succeeded.
 */
using System;
using ELeetX.Core.Enums;
using ELeetX.Core.Structs;
using Z590Lib.Hardware.SMBUS;
using Z790Lib.Interfaces;

namespace Z790Lib.Hardware.LPC
{
    public class MP2940A : IVoltageControl
    {
        protected const byte VoutCommand = 0x21;

        protected readonly byte address;
        protected ushort volData;

        public PropertyNameEnum Name { get; }
        public bool IsInitialized { get; }
        public int[] VoltageItems { get; }
        public Range VoltageRange { get; protected set; }

        protected readonly SMBUS smbus = SMBUS.Instance;
        public MP2940A(PropertyNameEnum propertyName, byte address)
        {
            Name = propertyName;

            this.address = address;
            IsInitialized = GetVolData();
        }

        public void SetControlRange(int min, int max, int step, int defaultVol)
        {
            // A default below min is raised to min, then passed through Range.CorrectValue with
            // the step.
            var voltage = defaultVol < min ? min : defaultVol;
            voltage = Range.CorrectValue(voltage, step);
            VoltageRange = new Range(min, max, step, voltage);
        }

        public bool IsOverride { get; set; }

        public int GetVoltage()
        {
            GetVolData();
            return volData;
        }

        public bool SetVoltage(int voltage) => SetVolData((ushort)voltage);

        private bool GetVolData()
        {
            ushort volData = 0;
            if (smbus.ReadWord(address, VoutCommand, ref volData))
            {
                // Only the low byte counts. Example: 0x64 (100) gives (100 + 19) × 10 = 1190.
                volData = (ushort)(volData & 0xFF);
                volData += 19;
                volData *= 10;
                this.volData = volData;
                return true;
            }

            return false;
        }

        private bool SetVolData(ushort volData)
        {
            ushort v = 0;
            if (smbus.ReadWord(address, VoutCommand, ref v))
            {
                // Inverse of the read formula, for example 1200 gives 101. The register's high
                // byte is kept from the read, and the cache changes only if the write succeeds.
                var vo = (byte)(volData / 10 - 19);
                v = (ushort)(v & 0xFF00);
                v = (ushort)(v | vo);
                if (smbus.WriteWord(address, VoutCommand, v))
                {
                    this.volData = volData;
                    return true;
                }
            }
            return false;
        }
    }
}
