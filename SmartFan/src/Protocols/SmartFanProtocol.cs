namespace SmartFan.Protocols
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// EC page 0xC7 from register 0, one entry per fan (chosen offsets, see README): AdvancedMode
    /// 0x00, FanTolerance 0x01, Fan_Step_Modes 0x09, FanLevel 0x11, Current_PWM 0x19, Fans 0x21
    /// (sixteen bytes a fan).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class SmartFanProtocol
    {
        public byte AdvancedMode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] FanTolerance = new byte[8];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Fan_Step_Modes = new byte[8];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] FanLevel = new byte[8];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Current_PWM = new byte[8];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public CurvePointDefine[] Fans = new CurvePointDefine[8];

        public SmartFanProtocol()
        {
            for (int i = 0; i < Fans.Length; i++)
            {
                Fans[i].Initialize();
            }
        }
    }
}
