/*
 * Reads live clock, voltage and temperature data for a hybrid CPU whose CPUID table lists the big
 * cores first and the atom cores after them. Each reading targets one core by sending the MSR
 * access to that core's first thread through an affinity mask. Clocks, voltages and temperatures
 * are each cached and refreshed at most once per second by their own timestamp, so repeated getter
 * calls inside that window return the stored values. TjMax values are read once in the
 * constructor, and every temperature is computed against them.
 */
using ELeetX.Core.Enums;
using MyNetLibrary;
using MyNetLibrary.WinRing0;
using System;
using Z790Lib.Interfaces;

namespace Z790Lib.Hardware.CPU
{
    public class CoreHybridMonitors : ICoreHybridMonitors
    {
        /// <summary>
        /// Indexed [core][thread]. Entries 0..coreCount-1 are big cores and
        /// coreCount..coreCount+atomCount-1 are atoms, so the table must hold at least coreCount +
        /// atomCount rows.
        /// </summary>
        private CPUID[][] cpuids;
        private int coreCount;
        private int atomCount;
        private float busClock;
        private int[] coreMultipliers;
        private int[] atomMultipliers;
        private int ringMultiplier;
        private float ringClock;

        private float[] coreVoltages;
        private float[] coreTemperatures;
        private float[] coreTjMaxes;

        private float[] atomVoltages;
        private float[] atomTemperatures;
        private float[] atomTjMaxes;

        /// <summary>
        /// Shared refresh window for the three timestamps below. A refresh runs only when strictly
        /// more than 1000 ms have passed. Starting at DateTime.MinValue forces the first call to
        /// read the hardware.
        /// </summary>
        private static readonly TimeSpan interval = TimeSpan.FromMilliseconds(1000);
        private DateTime lastClockTime = DateTime.MinValue;
        private DateTime lastVoltageTime = DateTime.MinValue;
        private DateTime lastTemperatureTime = DateTime.MinValue;

        public CoreHybridMonitors(CPUID[][] cpuids, int coreCount, int atomCount)
        {
            this.cpuids = cpuids;
            this.coreCount = coreCount;
            this.atomCount = atomCount;
            this.coreMultipliers = new int[coreCount];
            this.coreVoltages = new float[coreCount];
            this.coreTemperatures = new float[coreCount];
            // This reads MSRs during construction, so Ring0 must already be usable when the object
            // is created. Atom arrays stay null when atomCount is 0.
            this.coreTjMaxes = getTjMaxes(0, coreCount);
            if (atomCount > 0)
            {
                this.atomMultipliers = new int[atomCount];
                this.atomVoltages = new float[atomCount];
                this.atomTemperatures = new float[atomCount];
                this.atomTjMaxes = getTjMaxes(this.coreCount, atomCount);
            }
        }

        private void getClocks()
        {
            var now = DateTime.Now;
            // Returns without touching the hardware while the last clock refresh is still within
            // the interval, so callers get the cached busClock and multipliers.
            if (now - lastClockTime > interval)
            {
                lastClockTime = now;

                uint bclk;
                if (Ring0.getOverclockingMailbox(0x05, 0x00, 0x00, out bclk))
                {
                    // The mailbox value is divided by 1000, for example 100000 becomes 100.0. If
                    // the read fails, the previous busClock is kept.
                    this.busClock = (float)bclk / 1000;
                }

                uint eax, edx;
                uint ring = 0;
                if (Ring0.Rdmsr(0x621, out eax, out edx))
                {
                    ring = (eax & 0x7F);
                    this.ringMultiplier = (int)ring;
                    // Ring clock uses the busClock set just above, so the order matters. Example:
                    // low 7 bits = 45 and busClock 100 give 4500.
                    this.ringClock = ring * busClock;
                }

                // Both calls return new arrays, replacing the cached ones. With no atoms the atom
                // array becomes an empty array rather than null after the first refresh.
                this.coreMultipliers = TryGetCoreMultipliersForMonitor();
                this.atomMultipliers = TryGetCoreMultipliersForMonitor(true);
            }
        }

        /// <summary>
        /// Same with TryGetCoreMultipliers except core/atom is fixed
        /// </summary>
        private int[] TryGetCoreMultipliersForMonitor(bool isAtom = false)
        {
            int start = isAtom ? coreCount : 0;
            int count = isAtom ? atomCount : coreCount;

            var mlts = getCoreMultipliers(start, count);
            for (int i = 0; i < mlts.Length; i++)
            {
                // A multiplier of 8 or less is treated as a suspect reading. That core alone is
                // re-read up to twice, and the first value above 8 replaces it. If both retries
                // also read 8 or less, the low value stays.
                if (mlts[i] <= 8)
                {
                    for (int n = 0; n < 2; n++)
                    {
                        var temps = getCoreMultipliers(start + i, 1);
                        if (temps[0] > 8)
                        {
                            mlts[i] = temps[0];
                            break;
                        }
                    }
                }
            }
            return mlts;
        }

        /// <summary>
        /// Writes directly into the cached multiplier arrays (mlts is the same reference), so the
        /// result also changes what GetCoreMultipliers returns until the next refresh.
        /// </summary>
        public int[] TryGetCoreMultipliers(bool isAtom = false)
        {
            int start = isAtom ? coreCount : 0;
            int count = isAtom ? atomCount : coreCount;
            var mlts = isAtom ? atomMultipliers : coreMultipliers;
            // Makes up to three full passes. A pass ends the loop early when no core needed a low
            // value stored.
            for (int i = 0; i < 3; i++)
            {
                bool flag = false;
                var temps = getCoreMultipliers(start, count);
                for (int j = 0; j < temps.Length; j++)
                {
                    if (temps[j] > 8)
                    {
                        mlts[j] = temps[j];
                    }
                    else
                    {
                        // A low reading replaces the stored value only if that value is also low,
                        // so a good earlier value is never overwritten by a suspect one. Storing a
                        // low value requests another pass.
                        if (mlts[j] <= 8)
                        {
                            mlts[j] = temps[j];
                            flag = true;
                        }
                    }
                }

                if (!flag)
                {
                    break;
                }
            }
            return mlts;
        }

        private int[] getCoreMultipliers(int start, int count)
        {
            uint eax, edx;
            uint mlt = 0;
            int[] mlts = new int[count];
            for (int i = start; i < start + count; i++)
            {
                // Bit n of the mask pins the read to logical thread n. A failed read leaves that
                // slot at 0.
                if (Ring0.RdmsrTx(0x198, out eax, out edx, 1ul << cpuids[i][0].Thread))
                {
                    // Multiplier is bits 8–15 of EAX, for example EAX 0x3700 gives 55.
                    mlt = ((eax >> 8) & 0xFF);
                    mlts[i - start] = (int)mlt;
                }
            }
            return mlts;
        }

        private void getVoltages()
        {
            var now = DateTime.Now;
            if (now - lastVoltageTime > interval)
            {
                lastVoltageTime = now;

                int vid = 0;
                for (int i = 0; i < coreCount; i++)
                {
                    uint eax, edx;
                    if (Ring0.RdmsrTx(0x198, out eax, out edx, 1ul << cpuids[i][0].Thread))
                    {
                        // Low 16 bits of EDX are scaled by 1000/8192 with integer division, then
                        // divided by 1000. Example: 9830 gives 9830000/8192 = 1199, so 1.199. 8192
                        // gives exactly 1.0.
                        vid = (int)(((edx & 0xFFFF) * 1000) / 8192);
                        this.coreVoltages[i] = vid / 1000F;
                    }
                }
                for (int i = 0; i < atomCount; i++)
                {
                    uint eax, edx;
                    if (Ring0.RdmsrTx(0x198, out eax, out edx, 1ul << cpuids[coreCount + i][0].Thread))
                    {
                        vid = (int)(((edx & 0xFFFF) * 1000) / 8192);
                        this.atomVoltages[i] = vid / 1000F;
                    }
                }
            }
        }

        private void getTemperatures()
        {
            var now = DateTime.Now;
            if (now - lastTemperatureTime > interval)
            {
                lastTemperatureTime = now;

                for (int i = 0; i < coreCount; i++)
                {
                    uint eax, edx;
                    if (Ring0.RdmsrTx(0x19C, out eax, out edx, 1ul << cpuids[i][0].Thread))
                    {
                        // A core is updated only when bit 31 is set. Otherwise, or when the read
                        // fails, its previous temperature stays.
                        if ((eax & 0x80000000) != 0)
                        {
                            float digitalReadout = (eax & 0x007F0000) >> 16;
                            float tJMax = this.coreTjMaxes[i];
                            float resolution = 1F;
                            // Readout is bits 16–22 of EAX, subtracted from TjMax at a resolution
                            // of 1. Example: TjMax 100 and readout 35 give 65.
                            this.coreTemperatures[i] = tJMax - (resolution * digitalReadout);
                        }
                    }
                }

                for (int i = 0; i < atomCount; i++)
                {
                    uint eax, edx;
                    if (Ring0.RdmsrTx(0x19C, out eax, out edx, 1ul << cpuids[i + coreCount][0].Thread))
                    {
                        if ((eax & 0x80000000) != 0)
                        {
                            float digitalReadout = (eax & 0x007F0000) >> 16;
                            float tJMax = this.atomTjMaxes[i];
                            float resolution = 1F;
                            this.atomTemperatures[i] = tJMax - (resolution * digitalReadout);
                        }
                    }
                }
            }
        }

        private float[] getTjMaxes(int start, int count)
        {
            uint eax, edx;
            var tjMaxes = new float[count];
            for (int i = 0; i < count; i++)
            {
                if (Ring0.RdmsrTx(0x1A2, out eax, out edx, 1ul << cpuids[i + start][0].Thread))
                {
                    // TjMax is bits 16–23 of EAX. When the read fails the value falls back to 100.
                    tjMaxes[i] = ((eax >> 16) & 0xFF);
                }
                else
                {
                    tjMaxes[i] = 100;
                }
            }
            return tjMaxes;
        }

        public float GetBCLK()
        {
            getClocks();
            return busClock;
        }

        public float GetRingClock()
        {
            getClocks();
            return ringClock;
        }

        public int[] GetCoreMultipliers()
        {
            getClocks();
            return coreMultipliers;
        }

        public int[] GetAtomMultipliers()
        {
            getClocks();
            return atomMultipliers;
        }

        public float[] GetCoreMonitors(PropertyNameEnum type)
        {
            switch (type)
            {
                case PropertyNameEnum.Clock:
                    getClocks();
                    float[] cores = new float[coreCount];
                    for (int i = 0; i < coreCount; i++)
                    {
                        // Clock values are computed fresh on each call from the cached bus clock,
                        // for example 100 × 55 = 5500.
                        cores[i] = busClock * coreMultipliers[i];
                    }
                    return cores;
                case PropertyNameEnum.Temperature:
                    getTemperatures();
                    // Temperature and voltage return the internal arrays themselves, so a caller
                    // holding one sees later refreshes overwrite its contents. Any other type
                    // returns null.
                    return coreTemperatures;
                case PropertyNameEnum.Voltage:
                    getVoltages();
                    return coreVoltages;
            }
            return null;
        }

        public float[] GetAtomMonitors(PropertyNameEnum type)
        {
            // Without atom cores every type returns null.
            if (atomCount > 0)
            {
                switch (type)
                {
                    case PropertyNameEnum.Clock:
                        getClocks();
                        float[] atoms = new float[atomCount];
                        for (int i = 0; i < atomCount; i++)
                        {
                            atoms[i] = busClock * atomMultipliers[i];
                        }
                        return atoms;
                    case PropertyNameEnum.Temperature:
                        getTemperatures();
                        return atomTemperatures;
                    case PropertyNameEnum.Voltage:
                        getVoltages();
                        return atomVoltages;
                }
            }
            return null;
        }
    }
}
