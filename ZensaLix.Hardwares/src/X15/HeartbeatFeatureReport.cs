using System.Runtime.InteropServices;

namespace ZensaLix.Hardwares.X15
{
    /// <summary>
    /// HID Feature Report to set Heartbeat
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class HeartbeatFeatureReport
    {
        /// <summary>
        /// Report ID starts at 0x07.
        /// </summary>
        public byte ReportId;

        /// <summary>
        /// header of the Feature Report. 
        /// </summary>
        public byte Header1; //0xEA

        /// <summary>
        /// Communication direction from host to device.
        /// 1: Get; 2: Set
        /// </summary>
        public byte CommandDirection;

        /// <summary>
        /// Command ID in Led Light Commad.
        /// </summary>
        public LedLightEffectCommand LedCommand;

        /// <summary>
        /// Heartbeat Colors set for 4 zones(The number is the LED zone, from bottom)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ARGB[] ZoneColors;

        /// <summary>
        /// Reserved
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] Reserved;

        /// <summary>
        /// constructor for Get access, don't use set.
        /// </summary>
        public HeartbeatFeatureReport()
        {
            // Report ID and header must match what the device expects, so both constructors write
            // the same values.
            ReportId = 7;
            Header1 = 0xEA;
            // Direction 1 asks the device for its current heartbeat colors, so ZoneColors and
            // Reserved stay null until the device fills them.
            CommandDirection = 1;
            LedCommand = LedLightEffectCommand.Heartbeat;
        }

        /// <summary>
        /// Constructor for Set access.
        /// </summary>
        /// <param name="zoneColors">Zone colors</param>
        public HeartbeatFeatureReport(ARGB[] zoneColors)
        {
            ReportId = 7;
            Header1 = 0xEA;
            // Direction 2 tells the device to apply the colors in ZoneColors.
            CommandDirection = 2;
            LedCommand = LedLightEffectCommand.Heartbeat;
            // Clone keeps later edits to the caller's array out of the report; a null array throws
            // here. The marshaller needs exactly 4 entries when sending.
            ZoneColors = (ARGB[]) zoneColors.Clone();
        }
    }
}
