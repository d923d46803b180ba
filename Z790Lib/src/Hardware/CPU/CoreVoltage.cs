/*
 * Carries one voltage domain's override flag, target and offset, and reads or writes them through
 * the overclocking mailbox. Mailbox command 0x10 reads a 32-bit word: bit 20 is the override flag,
 * bits 8–19 the target and bits 21–31 a signed offset. Command 0x11 writes that word back. Values
 * are converted between the mailbox unit and this class's integer units by the factor 1024/1000.
 */
using MyNetLibrary.WinRing0;
using System;

namespace Z790Lib.Hardware.CPU
{
    public class CoreVoltage
    {
        //Core 0x20, 0,
        //UnCore 0x1F, 2
        //Analog 0x1F, 1
        //Digital 0x10, 0
        //SA 0x1E, 0
        //IO 0x1E, 1
        private byte domainID; 

        public bool IsOverride { get; set; }
        public int TargetVol { get; set; }
        public int OffsetVol { get; set; }

        /// <summary>
        /// While true, GetVoltage and SetVoltage return false without any mailbox access, so only
        /// instances built with isCore false talk to hardware.
        /// </summary>
        private bool isCore = true;
        public CoreVoltage(byte domainID = 0, bool isCore = true)
        {
            this.domainID = domainID;
            this.isCore = isCore;
            IsOverride = false;
            TargetVol = 0;
            OffsetVol = 0;
        }

        public CoreVoltage(string profile)
        {
            domainID = 0;
            isCore = true;

            string[] vols = profile.Split(',');
            // Parses the "flag,target,offset" text made by ToString, for example "True,1200,-50".
            // Only the exact text "True" sets the flag. int.Parse throws on non-numeric fields,
            // and fewer than three fields throw too. Profile instances always have isCore true.
            IsOverride = vols[0] == "True" ? true : false;
            TargetVol = int.Parse(vols[1]);
            OffsetVol = int.Parse(vols[2]);
        }

        public override string ToString()
        {
            var vols = IsOverride.ToString() + "," +
                TargetVol.ToString() + "," + OffsetVol.ToString();
            return vols;
        }

        public bool GetVoltage()
        {
            if (isCore)
            {
                return false;
            }

            bool overrideStatus = false;
            UInt16 tv = 0;
            UInt16 ofv = 0;

            bool successful = false;

            uint CPUID;
            if (Ring0.getOverclockingMailbox(0x10, domainID, 0x00, out CPUID))
            {
                overrideStatus = ((CPUID & (1 << 20)) > 0);
                tv = (ushort)((CPUID >> 8) & 0xFFF);
                ofv = (ushort)(CPUID >> 21);
                if ((ofv & (1 << 10)) > 0)
                    ofv |= 0xF800;
                this.IsOverride = overrideStatus;
                this.TargetVol = MailboxToVoltage(tv);
                this.OffsetVol = MailboxToVoltage(ofv);
                successful = true;
            }

            return successful;
        }

        public bool SetVoltage(bool isOverride, int targetVol, int offsetVol)
        {
            if (isCore)
            {
                return false;
            }
            UInt16 tv = VoltageToMailbox(targetVol);
            UInt16 ofv = VoltageToMailbox(offsetVol);

            bool successful = false;
            uint CPUID;
            if (Ring0.getOverclockingMailbox(0x10, domainID, 0x00, out CPUID))
            {
                // Read-modify-write: bits outside the target, offset and override fields keep
                // their current values. The cached properties change only if the 0x11 write
                // succeeds.
                CPUID &= 0xFFF000FF;
                CPUID |= ((uint)tv & 0xFFF) << 8;
                CPUID &= ~(0x7FFu << 21);
                // Shifting the 16-bit offset left by 21 leaves only its low 11 bits inside the
                // uint, which keeps the two's-complement sign of negative offsets.
                CPUID |= ((uint)ofv << 21);
                CPUID = isOverride ? CPUID | (1u << 20) : (CPUID & ~(1u << 20));
                if (Ring0.setOverclockingMailbox(0x11, domainID, 0x00, CPUID))
                {
                    this.IsOverride = isOverride;
                    this.TargetVol = targetVol;
                    this.OffsetVol = offsetVol;
                    successful = true;
                }
            }

            return successful;
        }

        public UInt16 VoltageToMailbox(int vol)
        {
            if (vol == 0)
                return 0;
            // Negative values wrap to 16-bit two's complement, for example −50 → round(−51.2) =
            // −51 → 0xFFCD.
            return unchecked((UInt16)(int)Math.Round(vol * 1024 / 1000.0f));
        }

        public int MailboxToVoltage(UInt16 value)
        {
            if (value == 0)
                return 0;
            int vid = value;
            // When bit 15 is set the value is treated as negative before scaling back by
            // 1000/1024.
            if ((value & (1 << 15)) > 0)
                vid = value | unchecked((int)0xffff0000);
            vid = (int)Math.Round(vid * 1000 / 1024.0f);
            return vid;
        }
    }
}
