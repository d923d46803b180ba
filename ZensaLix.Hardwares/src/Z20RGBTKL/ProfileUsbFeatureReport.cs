/*
 * Holds one keyboard profile as a byte-exact USB feature report: its name, game-mode key
 * disabling, report rate, primary and secondary key assignments, lighting mode and the settings of
 * each lighting effect. Sequential layout with Pack = 1, together with each ByValArray size, fixes
 * every field's offset when the object is marshaled to bytes. The command constructor sets
 * defaults for most effect blocks but leaves every array null, so callers must fill those arrays
 * before CalculateCheckSum, which reads each array's Length. CalculateCheckSum sums every field
 * after CheckSum and stores the byte that brings that total to zero.
 */
using System.Runtime.InteropServices;
using ZensaLix.Hardwares.USBHID.Keyboard.Protocols.Profile;
using ZensaLix.Hardwares.USBHID.Keyboard.Enums;
using ZensaLix.Hardwares.USBHID.Keyboard.Enums.Profile;
using ZensaLix.Hardwares.USBHID.Keyboard.Enums.LED;
using ZensaLix.Hardwares.Z20RGBTKL.Defines;
using ARGB = ZensaLix.Hardwares.USBHID.Keyboard.Enums.LED.ARGB;

namespace ZensaLix.Hardwares.Z20RGBTKL
{
    /// <summary>
    /// Pack = 1 removes padding, so each field sits directly after the one before it in the
    /// marshaled report.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ProfileUsbFeatureReport
    {
        public ProfileCommand Command;
        public byte CheckSum;
        /// <summary>
        /// Feeds the checksum as two bytes, low then high; for example, 300 adds 44 and 1.
        /// </summary>
        public ushort LengthOfProfileName;
        /// <summary>
        /// SizeConst fixes this field at 126 bytes in the marshaled layout, whatever the array's
        /// own length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 126)] public byte[] ProfileName;
        public GameModeDisableKey DisableKeys;
        public byte ReportRate;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)] public byte[] Reserved;
        public ProfileTof Tof;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 81)] public byte[] Reserved1;
        /// <summary>
        /// Each of the 121 entries adds its own CheckSum() to the report checksum; Secondary is
        /// handled the same way.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 121)] public KeyDefine[] Primary;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 121)] public KeyDefine[] Secondary;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56)] public byte[] Reserved2;
        public LedMainLightingEffectMode LedMainLightingEffectMode;
        public LedSubLightingEffectMode LedSubLightingEffectMode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)] public byte[] Reserved3;
        public ProfileStaticOn StaticOn;
        public ProfileBreathing Breathing;
        public ProfilePulse Pulse;
        public ProfileSpiralRainbow SpiralRainbow;
        public ProfileRainbowWave RainbowWave;
        public ProfileTrigger Trigger;
        public ProfileStarShining StarShining;
        public ProfileFadeInOut FadeInOut;
        public ProfileByRow ByRow;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 144)] public byte[] ReservedTof;

        /// <summary>
        /// Leaves every field at its default value, so all arrays stay null.
        /// </summary>
        public ProfileUsbFeatureReport()
        {
        }

        public ProfileUsbFeatureReport(ProfileFunction command, byte profileNumber)
        {
            Command = new ProfileCommand(command, profileNumber);
            CheckSum = 0x00;
            LengthOfProfileName = 0;
            DisableKeys = GameModeDisableKey.ALL;
            ReportRate = 0;
            ProfileName = null;
            Reserved = null;
            Reserved1 = null;
            Primary = null;
            Secondary = null;
            LedMainLightingEffectMode = LedMainLightingEffectMode.Off;
            LedSubLightingEffectMode = LedSubLightingEffectMode.None;
            Reserved2 = null;
            Reserved3 = null;
            // FadeInOut, ByRow and Tof are not set here and keep their default values.
            StaticOn = new ProfileStaticOn(LedZoneSelect.All, LedStartMode.WithProfile, LedStopMode.Never, new ARGB(0xFF, 0xFF, 0x00, 0x00));
            Breathing = new ProfileBreathing(LedZoneSelect.All, LedStartMode.WithProfile, LedStopMode.Never, false, 3000, null);
            Pulse = new ProfilePulse(LedZoneSelect.All, LedStartMode.WithProfile, LedStopMode.Never, false, 8000, 7, 10, 10, new ARGB(0xFF, 0x00, 0x00, 0x00), null);
            SpiralRainbow = new ProfileSpiralRainbow(LedZoneSelect.All, LedStartMode.WithProfile, LedStopMode.Never, LedSubLightingEffectMode.None, 3000, 7, null);
            RainbowWave = new ProfileRainbowWave(LedZoneSelect.All, LedStartMode.WithProfile, LedStopMode.Never, false, LedSubLightingEffectMode.None, 3000, 7, null);
            Trigger = new ProfileTrigger(LedZoneSelect.All, LedStartMode.WithProfile, LedStopMode.Never, false, TriggerSubMode.TypeLighting, 100, 0x07, null);
            StarShining = new ProfileStarShining(LedZoneSelect.All, LedStartMode.WithProfile, LedStopMode.Never, 2000, 0xFF);
        }

        /// <summary>
        /// Adds bytes into a byte, so each sum wraps modulo 256. Command and CheckSum itself are
        /// left out of the sum.
        /// </summary>
        public void CalculateCheckSum()
        {
            byte checkSum = 0;

            checkSum += (byte)((LengthOfProfileName % 256));
            checkSum += (byte)((LengthOfProfileName / 256));
            checkSum += (byte)DisableKeys;
            checkSum += ReportRate;
            // ProfileName and every Reserved array must be non-null here, because Length is read
            // on each of them.
            for (int i = 0; i < ProfileName.Length; i++)
            {
                checkSum += ProfileName[i];
            }
            for (int i = 0; i < Reserved.Length; i++)
            {
                checkSum += Reserved[i];
            }
            // Nested blocks supply their own byte sums through CheckSum() rather than being summed
            // byte by byte here.
            checkSum += Tof.CheckSum();
            for (int i = 0; i < Reserved1.Length; i++)
            {
                checkSum += Reserved1[i];
            }
            for (int i = 0; i < Primary.Length; i++)
            {
                checkSum += Primary[i].CheckSum();
            }
            for (int i = 0; i < Secondary.Length; i++)
            {
                checkSum += Secondary[i].CheckSum();
            }
            for (int i = 0; i < Reserved2.Length; i++)
            {
                checkSum += Reserved2[i];
            }
            checkSum += (byte)LedMainLightingEffectMode;
            checkSum += (byte)LedSubLightingEffectMode;
            for (int i = 0; i < Reserved3.Length; i++)
            {
                checkSum += Reserved3[i];
            }
            checkSum += StaticOn.CheckSum();
            checkSum += Breathing.CheckSum();
            checkSum += Pulse.CheckSum();
            checkSum += SpiralRainbow.CheckSum();
            checkSum += RainbowWave.CheckSum();
            checkSum += Trigger.CheckSum();
            checkSum += StarShining.CheckSum();
            checkSum += FadeInOut.CheckSum();
            checkSum += ByRow.CheckSum();
            for (int i = 0; i < ReservedTof.Length; i++)
            {
                checkSum += ReservedTof[i];
            }
            // Stores the two's-complement negation of the sum. For example, a sum of 0x37 gives
            // 0xC9, and 0x37 + 0xC9 = 0x100, which wraps to 0.
            CheckSum = (byte)(0x00 - checkSum);
        }
    }
}
