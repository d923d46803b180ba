/*
 * Packs a feature report for a profile held in RAM: the second constructor sets the fixed header
 * and commands, CalculateCheckSum serializes a payload struct into Data and sets CheckSum, and Get
 * reads Data back as a struct. Only CalculateCheckSum fills Data, so call it before marshaling.
 */
using System.Runtime.InteropServices;
using ZensaLix.Converters;

namespace ZensaLix.Hardwares.Z5RGB
{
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

        public ProfileInRamUsbFeatureReport()
        {
        }

        public ProfileInRamUsbFeatureReport(MainCommand mainCommand, SubCommand subCommand)
        {
            ReportId = FeatureReportId.LedPreset;
            Header1 = 0xea;
            Header2 = 2;
            MainCommand = mainCommand;
            SubCommand = subCommand;
        }

        public void CalculateCheckSum<T>(T s)
        {
            Data = StructToByteArrayConverter.Serialize(s);
            byte num = 0;
            for (int i = 0; i < Data.Length; i++)
            {
                num += Data[i];
            }

            // Negating the wrapped sum makes the payload bytes plus CheckSum total zero modulo
            // 256; a sum of 0x05 gives 0xFB.
            CheckSum = unchecked((byte)(-num));
        }

        public T Get<T>()
        {
            return StructToByteArrayConverter.Deserialize<T>(Data);
        }
    }
}
