/*
 * Holds one fan's record as FanBiosInfo reads it: six single-byte settings widened to int, then
 * eight temperature bytes and eight speed bytes.
 */
namespace SmartFan.UI.Structures
{
    public class FanStruct
    {
        public int DetectMode { get; set; }
        public int MonitorSource { get; set; }
        public int PWM { get; set; }
        public int AdvancedMode { get; set; }
        public int Tolerance { get; set; }
        public int StepMode { get; set; }
        public byte[] Temperatures { get; set; }
        public byte[] Speeds { get; set; }
    }
}
