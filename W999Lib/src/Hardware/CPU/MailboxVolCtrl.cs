/*
 * Reads and writes one overclocking-mailbox domain's voltage word through Ring0, caching the last
 * successful result in its properties. The word holds a 12-bit target in bits 19:8, an override
 * flag in bit 20 and an 11-bit signed offset in bits 31:21.
 */
using MyNetLibrary.WinRing0;

namespace W999Lib.Hardware.CPU
{
    internal class MailboxVolCtrl
    {
        byte _domainID;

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

            if (Ring0.getOverclockingMailbox(0x10, _domainID, 0x00, out uint tmp))
            {
                isOverride = (tmp & 0x100000) > 0 ? true : false;
                target = (ushort)(tmp >> 8 & 0xfff);
                offset = (ushort)(tmp >> 21);

                // Bit 10 is the offset's sign, so the value is extended to 16 bits; a field of
                // 0x7FF becomes 0xFFFF.
                if ((offset & 0x400) > 0)
                    offset |= 0xf800;

                IsOverride = isOverride;
                TargetVol = target;
                OffsetVol = offset;

                return true;
            }
            return false;
        }

        // offset is UInt16, value(e.g. 2000mv) should be calculated before passed in.
        public bool SetVoltage(bool isOverride, ushort target, ushort offset)
        {
            if (Ring0.getOverclockingMailbox(0x10, _domainID, 0x00, out uint tmp))
            {
                // Read-modify-write keeps bits 7:0. The upper bits of a sign-extended offset fall
                // off in the shift, so 0xFFFF is stored as 0x7FF.
                tmp &= 0xfff000ff;
                tmp |= (uint)((target & 0xfff) << 8);
                tmp &= 0x1fffff;
                tmp |= (uint)offset << 21;
                tmp = isOverride ? tmp | 0x100000 : tmp & 0xffefffff;

                if (Ring0.setOverclockingMailbox(0x11, _domainID, 0, tmp))
                {
                    // The cached properties change only after the write succeeds.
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
            // Example: 1250 gives 1280, with integer division truncating.
            return (ushort)(value * 1024 / 1000);
        }
    }
}
