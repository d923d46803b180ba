/*
 * Parses a raw structure from the base Structure type into eight per-fan FanStruct records held in
 * FanInfos, filled once by the constructor.
 */
using ELeetX.Core.Structs;
using SmartFan.UI.Structures;
using System.Collections.Generic;

namespace SmartFan.UI.Models
{
    public class FanBiosInfo : Structure
    {
        public List<FanStruct> FanInfos { get; } = new List<FanStruct>();

        public FanBiosInfo(byte type, ushort handle, byte[] data, string[] strings)
            : base(type, handle, data, strings)
        {
            fanParser();
        }

        private void fanParser()
        {
            // Records start at byte 0x04 and sit back to back, 22 bytes each: six settings, eight
            // temperatures and eight speeds. Fan 1 starts at 0x04 + 22 = 26, and the last byte
            // read is 0x04 + 8 × 22 − 1 = 179.
            int offset = 0x04;

            for (int i = 0; i < 8; i++)
            {
                FanStruct fs = new FanStruct();

                fs.DetectMode = GetByte(offset++);
                fs.MonitorSource = GetByte(offset++);
                fs.PWM = GetByte(offset++);
                fs.AdvancedMode = GetByte(offset++);
                fs.Tolerance = GetByte(offset++);
                fs.StepMode = GetByte(offset++);

                fs.Temperatures = new byte[8];
                for (int j = 0; j < 8; j++)
                {
                    fs.Temperatures[j] = GetByte(offset++);
                }

                fs.Speeds = new byte[8];
                for (int j = 0; j < 8; j++)
                {
                    fs.Speeds[j] = GetByte(offset++);
                }

                FanInfos.Add(fs);
            }
        }
    }
}
