/*
 * Drives a regulator through one SMBus byte register. Bit 7 selects a direction and bits 0–6 a
 * step count from a reference voltage. SetControlRange must run first: it sets the reference and
 * builds two lookup tables between allowed voltages and register bytes. GetVoltage and SetVoltage
 * work only through those tables. A software offset is added to every byte written and subtracted
 * from every byte read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELeetX.Core.Enums;
using ELeetX.Core.Structs;
using Z590Lib.Hardware.SMBUS;
using Z790Lib.Interfaces;

namespace Z790Lib.Hardware.LPC
{
    public class UP1816P : IVoltageControl
    {
        private readonly byte address;
        private readonly byte regOut;
        private readonly int rOhm;
        private readonly bool isSink;

        private int refVol;

        private int currentVoltage;
        private bool isMapping;
        private int offset;

        public PropertyNameEnum Name { get; }
        public bool IsInitialized { get; }
        public Range VoltageRange { get; private set; }
        public int[] VoltageItems { get; private set; }

        private readonly SMBUS smbus = SMBUS.Instance;
        public UP1816P(PropertyNameEnum propertyName, byte address, byte regOut, int rOhm, bool isSink)
        {
            Name = propertyName;

            this.address = address;
            this.regOut = regOut;
            this.rOhm = rOhm;
            this.isSink = isSink;

            ushort volData;
            IsInitialized = GetVolData(out volData);
        }

        public void SetControlRange(int min, int max, int step, int defaultVol)
        {
            // The reference must be set before the loop, since calcOutputReg measures every
            // voltage from it.
            refVol = min;
            volDataPairs.Clear();
            dataVolPairs.Clear();

            // When defaultVol exceeds max, defaultVol is added to every voltage before its
            // register byte is computed. Otherwise nothing is added.
            int offsetMinus = defaultVol > max ? defaultVol : 0;

            List<int> volItems = new List<int>();
            for (int vol = Range.CorrectValue(min, step); vol <= Range.CorrectValue(max, step); vol += step)
            {
                byte data = calcOutputReg(vol + offsetMinus);
                // 0x80 (bit 7 set, zero steps) is stored as 0. GetVolData also reads 0x80 as 0, so
                // both forms meet the same table entry.
                if (data == 0x80) data = 0;
                int key = vol;
                // Endpoints that are off the step grid keep the caller's exact min or max as their
                // key, while the byte comes from the corrected grid value.
                if(vol == Range.CorrectValue(min, step) && min != Range.CorrectValue(min, step))
                {
                    key = min;
                }else if(vol == Range.CorrectValue(max, step) && max != Range.CorrectValue(max, step))
                {
                    key = max;
                }
                volItems.Add(key);
                volDataPairs.Add(key, data);
                // When several voltages give the same byte, only the first, lowest one is kept for
                // reverse lookup.
                if (!dataVolPairs.ContainsKey(data)) dataVolPairs.Add(data, key);
            }
            // True only when every voltage got its own byte, so a read byte maps back to exactly
            // one voltage.
            isMapping = !(volDataPairs.Count != dataVolPairs.Count);

            var v = defaultVol < min ? min : defaultVol;
            if (!volItems.Contains(v))
            {
                v = Range.CorrectValue(v, step);
            }
            VoltageRange = new Range(min, max, step, v);
            VoltageItems = volItems.ToArray();
        }

        public bool IsOverride { get; set; }

        public int GetVoltage()
        {
            ushort data;
            if (GetVolData(out data))
            {
                if (dataVolPairs.ContainsKey(data))
                {
                    var vol = dataVolPairs[data];
                    if (isMapping)
                    {
                        currentVoltage = vol;
                    }
                    else
                    {
                        // When bytes are shared, the last set voltage is kept if it still produces
                        // the byte read. Otherwise the lowest voltage for that byte is used.
                        // Unknown bytes and failed reads return the previous value, which starts
                        // at 0.
                        if (!volDataPairs.ContainsKey(currentVoltage) || volDataPairs[currentVoltage] != data)
                        {
                            currentVoltage = vol;
                        }
                    }
                }
            }
            return currentVoltage;
        }

        public bool SetVoltage(int value)
        {
            // Returns true without writing when the current reading already equals the value. Only
            // voltages that are keys of the table can be set.
            if (GetVoltage() == value) return true;

            if (volDataPairs.ContainsKey(value))
            {
                if (SetVolData(volDataPairs[value]))
                {
                    currentVoltage = value;
                    return true;
                }
            }

            return false;
        }

        private bool GetVolData(out ushort volData)
        {
            volData = 0;
            byte data = 0;
            if (smbus.ReadByte(address, regOut, ref data))
            {
                // The offset is removed before 0x80 is normalized to 0.
                volData = (ushort)(data - offset);
                if (volData == 0x80) volData = 0;
                return true;
            }

            return false;
        }

        private bool SetVolData(ushort volData)
        {
            var data = (byte)(volData + offset);
            byte temp = 0;
            if (smbus.ReadByte(address, regOut, ref temp))
            {
                // When the direction bit must change, the new bit 7 is first written with a zero
                // count, then the full byte. If that first read fails, only the full byte is
                // written.
                if ((temp & 0x80) != (data & 0x80))
                {
                    temp = (byte)(data & 0x80);
                    if (!smbus.WriteByte(address, regOut, temp))
                    {
                        return false;
                    }
                }
            }
            if (smbus.WriteByte(address, regOut, data))
            {
                return true;
            }

            return false;
        }

        public int Offset 
        {
            get => offset;
            set
            {
                offset = value;
                GetVoltage();
            }
        }

        #region cal
        private Dictionary<int, ushort> volDataPairs = new Dictionary<int, ushort>();
        private Dictionary<ushort, int> dataVolPairs = new Dictionary<ushort, int>();

        /// <summary>
        /// Finds the step count nearest to value on the side chosen by operLogic. Each step is
        /// rOhm×10/1000. Example with step 5 and refVol 1000: a source request of 1030 stops at 7
        /// (1035 &gt; 1030), drops back to 6, and returns 0x86. A request of 980 stops at 4 and
        /// returns 0x04. A sink reverses the bit-7 choice (0x06 and 0x84).
        /// </summary>
        private byte calcOutputReg(int value)
        {
            //sinker N-MOS  no effective,   L-->R-->H
            //soure   P-MOS could effective,H-->R-->L
            int operLogic;
            if (value >= refVol) // R<H<     L  <R
            {
                operLogic = isSink ? 0x00 : 0x01;
            }
            else               // R>H>     L  >R
            {
                operLogic = isSink ? 0x01 : 0x00;
            }
            int vol = 0;
            if (operLogic == 0x00)
            {
                // For value equal to refVol: a sink keeps vol 0 and gives 0x00, while a source
                // gives 0x80, which SetControlRange stores as 0.
                for (vol = 0; vol < 128; vol++) //max 128,7bits
                {
                    if (isSink)
                    {
                        if ((refVol + vol * rOhm * 10 / 1000) <= value) continue;
                        vol--;
                        break;
                    }
                    else
                    {
                        if ((refVol - vol * rOhm * 10 / 1000) <= value) break;
                    }
                }
            }
            else
            {
                for (vol = 0; vol < 128; vol++)
                {
                    if (isSink)
                    {
                        if ((refVol - vol * rOhm * 10 / 1000) > value) continue;
                        break;
                    }
                    else
                    {
                        if ((refVol + vol * rOhm * 10 / 1000) > value)
                        {
                            vol--;
                            break;
                        }
                    }
                }
            }

            // A loop that never breaks leaves vol at 128, so it is capped to the 7-bit maximum
            // 127.
            if (vol > 127) vol = 127;
            return (byte)((operLogic << 7) + vol);
        }

        #endregion
    }
}
