namespace SmartFan.Protocols
{
    using SmartFan.Enumerations;
    using System.Runtime.InteropServices;

    /// <summary>
    /// EC page 0xC4 from register 0; field order fixes the register offsets (chosen values, see
    /// README): FanVer 0x06, FanMode 0x07-0x08, FanControlPWMs 0x09-0x18, ROM_Addr 0x19-0x1B,
    /// ROM_CMD 0x1C. The boards' EC classes read the signature (0x00-0x01) and version
    /// (0x04-0x05) in Reserved, and the sensors above 0x50.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class AcpiRamProtocol
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] Reserved = new byte[6];
        /// <summary>
        /// Fan control is supported from version 3 on.
        /// </summary>
        public byte FanVer;
        public ushort FanMode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public FanControlPWMDefine[] FanControlPWMs = new FanControlPWMDefine[8];
        /// <summary>
        /// Flash address of a ROM command, low byte first.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] ROM_Addr = new byte[3];
        public ROM_CMD ROM_CMD;
    }
}
