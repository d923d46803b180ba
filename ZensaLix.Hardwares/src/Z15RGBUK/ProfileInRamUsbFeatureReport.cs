/*
 * Holds a feature report with a command pair and a payload; callers build it with the command
 * constructor, call CalculateCheckSum to serialize a struct into Data, and read a payload back
 * with Get.
 */
using System.Runtime.InteropServices;

using ZensaLix.Converters;

namespace ZensaLix.Hardwares.Z15RGBUK
{
    /// <summary>
    /// Pack = 1 stops padding between the byte fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal class ProfileInRamUsbFeatureReport
    {
        public FeatureReportId ReportId;
        public byte Header1;
        public byte Header2;
        public MainCommand MainCommand;
        public SubCommand SubCommand;
        public ResponseCommand ResponseCommand;
        public byte CheckSum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] Data;

        public ProfileInRamUsbFeatureReport() { }

        public ProfileInRamUsbFeatureReport(MainCommand mainCommand, SubCommand subCommand)
        {
            ReportId = FeatureReportId.LedPreset;
            Header1 = 0xEA;
            Header2 = 0x02;
            MainCommand = mainCommand;
            SubCommand = subCommand;
        }

        public void CalculateCheckSum<T>(T s)
        {
            Data = StructToByteArrayConverter.Serialize(s);

            byte checkSum = 0x00;
            for (int i = 0; i < Data.Length; i++)
            {
                checkSum += Data[i];
            }
            // Negating the wrapped byte sum makes data plus checksum total zero modulo 256; bytes
            // summing to 0x05 give 0xFB.
            CheckSum = (byte)-checkSum;
        }

        public T Get<T>()
        {
            return StructToByteArrayConverter.Deserialize<T>(Data);
        }
    }
}
