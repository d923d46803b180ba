namespace SmartFan.Protocols
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// EC page 0xD1, the buffer of the fan settings block in flash (chosen offsets, see README):
    /// AvailableReg 0x00 (0xAA marks a valid block), Checksum 0x01 (the block's bytes sum to 0),
    /// FanMode 0x02-0x03, AdvancedMode 0x04, FanTolerance 0x05, Fan_Step_Modes 0x0D,
    /// FanControlPWMs 0x15, Fans 0x25.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class SmartFanRomProtocol
    {
        public byte AvailableReg;
        public byte Checksum;
        public ushort FanMode;
        public byte AdvancedMode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] FanTolerance = new byte[8];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Fan_Step_Modes = new byte[8];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public FanControlPWMDefine[] FanControlPWMs = new FanControlPWMDefine[8];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public CurvePointDefine[] Fans = new CurvePointDefine[8];

        public SmartFanRomProtocol()
        {
            for (int i = 0; i < Fans.Length; i++)
            {
                Fans[i].Initialize();
            }
        }
    }
}
