/*
 * Packed two-byte per-fan record: the control byte, then the PWM byte, with no padding.
 */
namespace SmartFan.Protocols
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FanControlPWMDefine
    {
        public byte FanControl;
        public byte PWM;
    }
}
