/*
 * Builds a pulse-lens light-effect feature report whose field order sets the marshalled byte
 * layout; the parameterless constructor fills only the header fields, while the three-argument
 * constructor also fills the four lens bytes from its three arguments.
 */
using System.Runtime.InteropServices;

namespace ZensaLix.Hardwares.X15
{
    /// <summary>
    /// Pack = 1 keeps every field adjacent, with no padding bytes inserted between them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PulseLensFeatureReport
    {
        public byte ReportId;
        public byte Header1;
        public byte CommandDirection;
        public LedLightEffectCommand LedCommand;
        public byte Lens0;
        public byte Lens1;
        public byte Lens2;
        public byte Lens3;
        /// <summary>
        /// Marshalled as exactly 32 inline bytes placed directly after Lens3.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] Reserved;

        public PulseLensFeatureReport()
        {
            ReportId = 0x07;
            Header1 = 0xEA;
            CommandDirection = 0x01;
            LedCommand = LedLightEffectCommand.PulseLens;
        }
        public PulseLensFeatureReport(byte lens0, byte lens1, byte lens2)
        {
            ReportId = 0x07;
            Header1 = 0xEA;
            CommandDirection = 0x02;
            LedCommand = LedLightEffectCommand.PulseLens;

            Lens0 = lens0;
            Lens1 = lens0;
            Lens2 = lens1;
            Lens3 = lens2;
        }
    }
}
