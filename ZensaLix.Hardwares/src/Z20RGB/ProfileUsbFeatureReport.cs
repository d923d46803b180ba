/*
 * Builds one keyboard profile as a fixed-size binary feature report. The class is marshalled field
 * by field in declaration order, so the field order, the SizeConst array lengths and each nested
 * type's layout together define the report bytes. The parameterised constructor targets one
 * profile function and number and fills in default lighting-effect blocks, but leaves every byte
 * and key array null. Callers must assign those arrays before calling CalculateCheckSum, which
 * sums the payload into one byte and stores its negation in CheckSum.
 */
namespace ZensaLix.Hardwares.Z20RGB
{
    using System.Runtime.InteropServices;
    using ZensaLix.Hardwares.USBHID.Keyboard.Enums;
    using ZensaLix.Hardwares.USBHID.Keyboard.Enums.LED;
    using ZensaLix.Hardwares.USBHID.Keyboard.Enums.Profile;
    using ZensaLix.Hardwares.USBHID.Keyboard.Protocols.Profile;
    using ZensaLix.Hardwares.Z20RGB.Defines;

    /// <summary>
    /// Pack = 1 places each field directly after the previous one, so adding, removing or
    /// reordering a field shifts every later offset in the report.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ProfileUsbFeatureReport
    {
        public ProfileCommand Command;
        /// <summary>
        /// Not part of its own sum, and neither is Command; CalculateCheckSum writes it.
        /// </summary>
        public byte CheckSum;
        /// <summary>
        /// Added to the checksum as its low byte and then its high byte, so a length of 300 adds 44
        /// and 1.
        /// </summary>
        public ushort LengthOfProfileName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 126)]
        public byte[] ProfileName;
        public GameModeDisableKey DisableKeys;
        public byte ReportRate;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
        public byte[] Reserved;
        public ProfileTof Tof;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 81)]
        public byte[] Reserved1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 121)]
        public KeyDefine[] Primary;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 121)]
        public KeyDefine[] Secondary;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56)]
        public byte[] Reserved2;
        public LedMainLightingEffectMode LedMainLightingEffectMode;
        public LedSubLightingEffectMode LedSubLightingEffectMode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] Reserved3;
        public ProfileStaticOn StaticOn;
        public ProfileBreathing Breathing;
        public ProfilePulse Pulse;
        public ProfileSpiralRainbow SpiralRainbow;
        public ProfileRainbowWave RainbowWave;
        public ProfileTrigger Trigger;
        public ProfileStarShining StarShining;
        public ProfileFadeInOut FadeInOut;
        public ProfileByRow ByRow;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 144)]
        public byte[] ReservedTof;

        public ProfileUsbFeatureReport()
        {
        }
        /// <summary>
        /// Command is the only field taken from the arguments; every other field gets a fixed
        /// default.
        /// </summary>
        public ProfileUsbFeatureReport(ProfileFunction command, byte profileNumber)
        {
            Command = new ProfileCommand(command, profileNumber);
            CheckSum = 0;
            LengthOfProfileName = 0;
            DisableKeys = GameModeDisableKey.ALL;
            ReportRate = 0;
            // The arrays stay null here, and CalculateCheckSum reads the length of each one, so
            // they must all be assigned first.
            ProfileName = null;
            Reserved = null;
            Reserved1 = null;
            Primary = null;
            Secondary = null;
            LedMainLightingEffectMode = LedMainLightingEffectMode.Off;
            LedSubLightingEffectMode = LedSubLightingEffectMode.None;
            Reserved2 = null;
            Reserved3 = null;
            // Each effect block targets all zones, starts with the profile and never stops;
            // StaticOn's colour is ARGB(0xff, 0xff, 0x00, 0x00). FadeInOut and ByRow are not
            // assigned here and keep their field defaults.
            StaticOn = new ProfileStaticOn(LedZoneSelect.All, LedStartMode.WithProfile, LedStopMode.Never, new ARGB(0xff, 0xff, 0x00, 0x00));
            Breathing = new ProfileBreathing(LedZoneSelect.All, LedStartMode.WithProfile, LedStopMode.Never, false, 3000, null);
            Pulse = new ProfilePulse(LedZoneSelect.All, LedStartMode.WithProfile, LedStopMode.Never, false, 8000, 7, 10, 10, new ARGB(0xff, 0, 0, 0), null);
            SpiralRainbow = new ProfileSpiralRainbow(LedZoneSelect.All, LedStartMode.WithProfile, LedStopMode.Never, LedSubLightingEffectMode.None, 3000, 7, null);
            RainbowWave = new ProfileRainbowWave(LedZoneSelect.All, LedStartMode.WithProfile, LedStopMode.Never, false, LedSubLightingEffectMode.None, 3000, 7, null);
            Trigger = new ProfileTrigger(LedZoneSelect.All, LedStartMode.WithProfile, LedStopMode.Never, false, TriggerSubMode.TypeLighting, 100, 7, null);
            StarShining = new ProfileStarShining(LedZoneSelect.All, LedStartMode.WithProfile, LedStopMode.Never, 2000, 255);
        }
        public void CalculateCheckSum()
        {
            // Byte casts wrap at 256, so the total is the payload sum modulo 256. Nested blocks
            // add the value of their own CheckSum method rather than their raw bytes.
            byte sum = 0;
            sum = (byte)(sum + LengthOfProfileName % 0x100);
            sum = (byte)(sum + LengthOfProfileName / 0x100);
            sum = (byte)(sum + (byte)DisableKeys);
            sum = (byte)(sum + ReportRate);
            // The loops use each array's actual length rather than its SizeConst, so a short array
            // adds fewer bytes to the sum.
            for (int i = 0; i < ProfileName.Length; i++)
            {
                sum = (byte)(sum + ProfileName[i]);
            }
            for (int j = 0; j < Reserved.Length; j++)
            {
                sum = (byte)(sum + Reserved[j]);
            }
            sum = (byte)(sum + Tof.CheckSum());
            for (int k = 0; k < Reserved1.Length; k++)
            {
                sum = (byte)(sum + Reserved1[k]);
            }
            for (int l = 0; l < Primary.Length; l++)
            {
                sum = (byte)(sum + Primary[l].CheckSum());
            }
            for (int m = 0; m < Secondary.Length; m++)
            {
                sum = (byte)(sum + Secondary[m].CheckSum());
            }
            for (int n = 0; n < Reserved2.Length; n++)
            {
                sum = (byte)(sum + Reserved2[n]);
            }
            // The two mode enums are cast to byte, so each adds only its low byte to the sum.
            sum = (byte)(sum + (byte)LedMainLightingEffectMode);
            sum = (byte)(sum + (byte)LedSubLightingEffectMode);
            for (int o = 0; o < Reserved3.Length; o++)
            {
                sum = (byte)(sum + Reserved3[o]);
            }
            sum = (byte)(sum + StaticOn.CheckSum()); 
            sum = (byte)(sum + Breathing.CheckSum()); 
            sum = (byte)(sum + Pulse.CheckSum()); 
            sum = (byte)(sum + SpiralRainbow.CheckSum());
            sum = (byte)(sum + RainbowWave.CheckSum());
            sum = (byte)(sum + Trigger.CheckSum());
            sum = (byte)(sum + StarShining.CheckSum());
            sum = (byte)(sum + FadeInOut.CheckSum());
            sum = (byte)(sum + ByRow.CheckSum());
            for (int p = 0; p < ReservedTof.Length; p++)
            {
                sum = (byte)(sum + ReservedTof[p]);
            }
            // Negating the sum makes the payload plus CheckSum total zero modulo 256. For example,
            // a sum of 0x37 stores 0xC9, and 0x37 + 0xC9 = 0x100.
            CheckSum = (byte)(-sum);
        }
    }
}
