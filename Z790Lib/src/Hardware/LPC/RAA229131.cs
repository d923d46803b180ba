/*
 * Controls one rail of a paged SMBus regulator. Every access first writes this instance's page
 * into register 0x00, so the following Target or Setting access hits the right rail even when
 * other instances share the address. Voltages pass through a software offset: the device holds
 * voltage + offset. Writing a voltage also sets the override bits in the Setting register.
 */
using ELeetX.Core.Enums;
using ELeetX.Core.Structs;
using Z590Lib.Hardware.SMBUS;
using Z790Lib.Interfaces;

namespace Z790Lib.Hardware.LPC
{
    public class RAA229131 : IVoltageControl
    {
        protected enum REG
        {
            Page = 0x00,
            Target = 0x21,
            Offset = 0x23,
            Setting = 0xF0,
        }

        protected readonly byte address;
        protected readonly byte page;
        protected ushort volData;
        /// <summary>
        /// Defaults to 0. Read and write both apply it, so with offset 10 a request of 1200 writes
        /// 1210, and reading 1210 back gives 1200.
        /// </summary>
        protected int offset;

        public PropertyNameEnum Name { get; }
        public bool IsInitialized { get; }
        public int[] VoltageItems { get; }
        public Range VoltageRange { get; protected set; }

        protected readonly SMBUS smbus = SMBUS.Instance;
        public RAA229131(PropertyNameEnum propertyName, byte address, byte page)
        {
            Name = propertyName;

            this.address = address;
            this.page = page;
            IsInitialized = GetVolData();
        }

        public void SetControlRange(int min, int max, int step, int defaultVol)
        {
            VoltageRange = new Range(min, max, step, defaultVol);
        }

        public int GetVoltage()
        {
            GetVolData();
            return volData;
        }

        public bool SetVoltage(int voltage) => SetVolData((ushort)voltage);

        protected bool GetVolData()
        {
            // If the page write fails, nothing is read and the cached value stays.
            if (smbus.WriteByte(address, (byte)REG.Page, page))
            {
                ushort volData = 0;
                if (smbus.ReadWord(address, (byte)REG.Target, ref volData))
                {
                    this.volData = (ushort)(volData - offset);
                    return true;
                }
            }

            return false;
        }

        public bool SetVolData(ushort voltage)
        {
            if (smbus.WriteByte(address, (byte)REG.Page, page))
            {
                var v = (ushort)(voltage + offset);
                if (smbus.WriteWord(address, (byte)REG.Target, v))
                {
                    ushort temp = 0x00;
                    // Clears the device's Offset register. Its result is ignored, so a failure
                    // here does not stop the override step.
                    smbus.WriteWord(address, (byte)REG.Offset, temp);
                    if(smbus.ReadWord(address, (byte)REG.Setting, ref temp))
                    {
                        // Sets bits 4 and 5 of Setting, the pair checkOverride tests. The cache is
                        // updated only after this write succeeds.
                        temp = (ushort)(temp | 0x30);
                        if (smbus.WriteWord(address, (byte)REG.Setting, temp))
                        {
                            this.volData = voltage;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public int Offset 
        {
            get => offset;
            set
            {
                // The cached voltage is re-read at once so it reflects the new offset.
                offset = value;
                GetVolData();
            }
        }
        public bool IsOverride 
        {
            get => checkOverride();
            set
            {
                // Only clearing is done: bits 4–5 are cleared with mask 0xFFCF when they are
                // currently set. Assigning true has no effect, since override is turned on by
                // SetVolData.
                if (!value && checkOverride())
                {
                    if (smbus.WriteByte(address, (byte)REG.Page, page))
                    {
                        ushort temp = 0;
                        if (smbus.ReadWord(address, (byte)REG.Setting, ref temp))
                        {
                            temp = (ushort)(temp & 0xFFCF);
                            smbus.WriteWord(address, (byte)REG.Setting, temp);
                        }
                    }
                }
            }
        }

        private bool checkOverride()
        {
            bool result = false;
            if (smbus.WriteByte(address, (byte)REG.Page, page))
            {
                ushort temp = 0;
                // True only when both bits 4 and 5 are set. Any bus failure reads as not
                // overridden.
                if (smbus.ReadWord(address, (byte)REG.Setting, ref temp) && ((temp & 0x30) == 0x30))
                {
                    result = true;
                }
            }

            return result;
        }
    }
}
