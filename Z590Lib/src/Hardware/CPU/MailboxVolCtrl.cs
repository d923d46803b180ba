/*
 * Reads and writes one voltage domain's target, offset and override flag through the overclocking
 * mailbox, using command 0x10 to read and 0x11 to write, and caches the last values read or
 * written in its properties.
 */
using MyNetLibrary.WinRing0;

namespace Z590Lib.Hardware.CPU
{
    public class MailboxVolCtrl
    {
        private byte _domainID;
        public MailboxVolCtrl(byte domainID)
        {
            _domainID = domainID;
            IsOverride = false;
            TargetVol = 0;
            OffsetVol = 0;
        }

        public bool IsOverride { get; private set; }
        public ushort TargetVol { get; private set; }
        public ushort OffsetVol { get; private set; }

        public bool GetVoltage(out bool isOverride, out ushort target, out ushort offset)
        {
            isOverride = false;
            target = offset = 0;
            if (Ring0.getOverclockingMailbox(0x10, _domainID, 0, out var value))
            {
                // Reply layout: bits 8-19 target, bit 20 override, bits 21-31 an 11-bit signed
                // offset; bit 10 set means negative, so raw 0x7CE extends to 0xFFCE, which is -50
                // as a 16-bit value.
                isOverride = (value & 0x100000) > 0;
                target = (ushort)((value >> 8) & 0xfff);
                offset = (ushort)((value >> 21) & 0x7ff);
                if ((offset & (1u << 10)) > 0)
                {
                    offset |= 0xF800;
                }
                IsOverride = isOverride;
                TargetVol = target;
                OffsetVol = offset;
                return true;
            }
            return false;
        }

        public bool SetVoltage(bool isOverride, ushort target, ushort offset)
        {
            if (Ring0.getOverclockingMailbox(0x10, _domainID, 0, out var value))
            {
                // Read-modify-write keeps the other reply bits; the shift leaves only the offset's
                // low 11 bits in the 32-bit word, so 0xFFCE goes in as 0x7CE.
                value &= ~((uint)0xfff << 8);
                value |= (uint)(target & 0xfff) << 8;
                value &= ~((uint)0x7ff << 21);
                value |= (uint)(offset) << 21;
                value = isOverride ? value | 0x100000 : value & ~((uint)0x100000);
                if (Ring0.setOverclockingMailbox(0x11, _domainID, 0, value))
                {
                    IsOverride = isOverride;
                    TargetVol = target;
                    OffsetVol = offset;
                    return true;
                }
            }
            return false;

        }

        public ushort CalcOutputReg(int value)
        {
            // Scales by 1024/1000 and rounds, so 1000 gives 1024; unchecked wraps negatives, so
            // -50 gives -51, stored as 0xFFCD.
            return unchecked((ushort)(int)System.Math.Round(value * 1024 / 1000.0f));
        }
    }
}
