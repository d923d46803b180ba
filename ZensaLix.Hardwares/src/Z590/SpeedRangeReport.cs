/*
 * Lays out a packed, byte-exact report: a command header, a checksum byte, seven speed-range
 * entries and 145 trailing bytes. CalculateCheckSum reads Command and Datas, so call it after both
 * are set.
 */
using System.Runtime.InteropServices;

namespace ZensaLix.Hardwares.Z590
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class SpeedRangeReport
    {
        public LEDUsbCommand Command;

        public byte CheckSum;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public SpeedRange[] Datas;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 145)]
        public byte[] Reversed;

        public SpeedRangeReport()
        {
        }


        public SpeedRangeReport(LEDUsbCommand ledCommand, SpeedRange[] datas)
        {
            Command = ledCommand;
            Datas = datas;
        }



        public void CalculateCheckSum()
        {
            // 计算头跟その他のデータ和
            byte value = Command.CheckSum();
            for (int i = 0; i < Datas.Length; i++)
            {
                // Byte addition wraps modulo 256.
                value += Datas[i].CheckSum();
            }

            // 0x0000 - datas 总和
            CheckSum = (byte)(0x00 - value);            
        }

    }


}
