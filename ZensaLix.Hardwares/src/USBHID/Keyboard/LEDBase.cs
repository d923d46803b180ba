/*
 * Sends keyboard LED commands to a HID device, one feature report per call. Each public method
 * returns false without sending anything when the device is not initialized or an argument fails
 * its check. Otherwise it builds the matching feature report and returns the result of SetFeature.
 * The effect methods share one mode byte layout: the start mode goes in the high nibble, the stop
 * mode in the low nibble, and bit 7 is set when reInitialize is true. The only state is the device
 * handle passed to the constructor.
 */
using ZensaLix.Hardwares.USBHID.Keyboard.Enums.LED;
using ZensaLix.Hardwares.USBHID.Keyboard.Enums.Profile;
using ZensaLix.Hardwares.USBHID.Keyboard.Protocols.LED;
using System.Windows.Media;

namespace ZensaLix.Hardwares.USBHID.Keyboard
{
    /// <summary>
    /// LED 기능을 제공
    /// </summary>
    public abstract class LEDBase
    {
        /// <summary>
        /// Every report goes through this device; it is set once in the constructor and cannot be
        /// replaced afterwards.
        /// </summary>
        protected readonly IHidDevice _hidDevice;

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="hidDevice"></param>
        public LEDBase(IHidDevice hidDevice)
        {
            _hidDevice = hidDevice;
        }

        /// <summary>
        /// 색상 조정모드 진입
        /// </summary>
        /// <returns></returns>
        public bool EnterColorSetting(Color[] ledColors)
        {
            // An uninitialized device gets no report, so the caller sees false rather than an
            // exception.
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            LedColorSettingFeatureReport featureReport = new LedColorSettingFeatureReport(ColorSettingCommand.Enter);

            // Colors are copied only when the caller supplies at least as many as the report has
            // groups, and any extras are ignored. A shorter array skips the copy entirely, and the
            // report is still sent with GroupColor as the constructor left it.
            if (featureReport.GroupColor.Length <= ledColors.Length)
            {
                for (int i = 0; i < featureReport.GroupColor.Length; i++)
                {
                    Color color = ledColors[i];
                    // The WPF color's channels are placed into ARGB in alpha, red, green, blue
                    // order.
                    featureReport.GroupColor[i] = new ARGB((byte)color.A, (byte)color.R, (byte)color.G, (byte)color.B);
                }
            }

            // The checksum is computed after the group colors are written so it reflects the final
            // report contents.
            featureReport.CalculateCheckSum();

            return _hidDevice.SetFeature(featureReport);
        }
        /// <summary>
        /// This overload copies index by index up to the shorter of the two lengths, so a short
        /// array still fills the leading groups. With two colors, groups 0 and 1 are set and the
        /// rest keep their constructed values.
        /// </summary>
        public bool EnterColorSetting(JalnovexCore.DataStruct.Color[] colors)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            LedColorSettingFeatureReport featureReport = new LedColorSettingFeatureReport(ColorSettingCommand.Enter);

            for (int i = 0; i < featureReport.GroupColor.Length; i++)
            {
                if (i < colors.Length)
                {
                    featureReport.GroupColor[i] = new ARGB(colors[i].A, colors[i].R, colors[i].G, colors[i].B);
                }
            }

            featureReport.CalculateCheckSum();

            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// 색상 조정모드 해제
        /// </summary>
        /// <returns></returns>
        public bool LeaveColorSetting()
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The leave report is sent as constructed, with no group colors and no checksum call.
            LedColorSettingFeatureReport featureReport = new LedColorSettingFeatureReport(ColorSettingCommand.Leave);

            return _hidDevice.SetFeature(featureReport);
        }

        public bool StaticOff()
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The static-off report takes no arguments, so the only failure path before sending is
            // the initialization check.
            StaticOffFeatureReport featureReport = new StaticOffFeatureReport();

            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// Static On
        /// </summary>
        public bool StaticOn(LedZoneSelect zoneSelect, bool reInitialize, LedStartMode startMode, LedStopMode stopMode, ARGB color)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Example: startMode 2 and stopMode 1 give 0x21, and reInitialize turns that into
            // 0xA1. The stop mode is ORed in as is, so only values up to 15 stay within the low
            // nibble.
            byte modeData = (byte)((byte)(startMode) << 4 | (byte)(stopMode));
            if (reInitialize)
            {
                modeData |= 0b1000_0000;
            }

            // The zone, packed mode byte and single ARGB color are handed to the report unchanged.
            StaticOnFeatureReport featureReport = new StaticOnFeatureReport(zoneSelect, modeData, color);

            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// 숨쉬기 기능
        /// </summary>
        public bool Breathing(ushort currentTime, ushort speedTime, LedZoneSelect zoneSelect, bool reInitialize, LedStartMode startMode, LedStopMode stopMode, byte brightness, RGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Breathing accepts exactly two colors. Any other count, including an empty array,
            // returns false before a report is built.
            if (groupColor.Length != 2)
            {
                return false;
            }

            byte modeData = (byte)((byte)(startMode) << 4 | (byte)(stopMode));
            if (reInitialize)
            {
                modeData |= 0b1000_0000;
            }

            // Both times, the brightness and the two colors pass through to the report without
            // range checks here.
            BreathingFeatureReport featureReport = new BreathingFeatureReport(currentTime, speedTime, zoneSelect, modeData, brightness, groupColor);

            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// 파도 기능
        /// </summary>
        public bool Pulse(ushort currentTime, ushort speedTime, LedZoneSelect zoneSelect, bool reInitialize, LedStartMode startMode, LedStopMode stopMode, byte brightness, RGB backgroundColor, RGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Pulse needs exactly seven group colors; the background color is a separate argument
            // and is not counted among them.
            if (groupColor.Length != 7)
            {
                return false;
            }

            byte modeData = (byte)((byte)(startMode) << 4 | (byte)(stopMode));
            if (reInitialize)
            {
                modeData |= 0b1000_0000;
            }

            PulseFeatureReport featureReport = new PulseFeatureReport(currentTime, speedTime, zoneSelect, modeData, brightness, backgroundColor, groupColor);

            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// 무지개 기능
        /// </summary>
        public bool SpiralRainbow(LedSubLightingEffectMode direction, ushort currentTime, ushort speedTime, LedZoneSelect zoneSelect, bool reInitialize, LedStartMode startMode, LedStopMode stopMode, byte brightness)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Only the two rotational directions are allowed for the spiral effect. Any other
            // sub-effect value is rejected with false.
            if (direction != LedSubLightingEffectMode.Clockwise && direction != LedSubLightingEffectMode.CounterClockwise)
            {
                return false;
            }

            byte modeData = (byte)((byte)(startMode) << 4 | (byte)(stopMode));
            if (reInitialize)
            {
                modeData |= 0b1000_0000;
            }

            SpiralRainbowFeatureReport featureReport = new SpiralRainbowFeatureReport(direction, currentTime, speedTime, zoneSelect, modeData, brightness);

            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// 파도회전 기능
        /// </summary>
        public bool RainbowWave(LedSubLightingEffectMode direction, ushort currentTime, ushort speedTime, LedZoneSelect zoneSelect, bool reInitialize, LedStartMode startMode, LedStopMode stopMode, byte brightness, RGB[] groupColor)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Rainbow wave also accepts Right and Left besides the two rotational directions. The
            // direction is checked before the color count, so either failure returns false.
            if (direction != LedSubLightingEffectMode.Clockwise && direction != LedSubLightingEffectMode.CounterClockwise && direction != LedSubLightingEffectMode.Right && direction != LedSubLightingEffectMode.Left)
            {
                return false;
            }

            if (groupColor.Length != 7)
            {
                return false;
            }

            byte modeData = (byte)((byte)(startMode) << 4 | (byte)(stopMode));
            if (reInitialize)
            {
                modeData |= 0b1000_0000;
            }

            RainbowWaveFeatureReport featureReport = new RainbowWaveFeatureReport(direction, currentTime, speedTime, zoneSelect, modeData, brightness, groupColor);

            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// 트리거 기능
        /// </summary>
        public bool Trigger(TriggerSubMode subMode, ushort currentTime, ushort speedTime, LedZoneSelect zoneSelect, bool reInitialize, LedStartMode startMode, LedStopMode stopMode, byte brightness, RGB[] groupColor, byte key)
        {
            // The checks run in a fixed order: initialization, then sub-mode, then color count.
            // The first one that fails decides the false result.
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Only All, OneKey and ThreeByThreeGrid are accepted as trigger sub-modes.
            if (subMode != TriggerSubMode.All && subMode != TriggerSubMode.OneKey && subMode != TriggerSubMode.ThreeByThreeGrid)
            {
                return false;
            }

            if (groupColor.Length != 7)
            {
                return false;
            }

            byte modeData = (byte)((byte)(startMode) << 4 | (byte)(stopMode));
            if (reInitialize)
            {
                modeData |= 0b1000_0000;
            }

            // The key byte is forwarded as given, whichever sub-mode was chosen.
            TriggerFeatureReport featureReport = new TriggerFeatureReport(subMode, currentTime, speedTime, zoneSelect, modeData, brightness, groupColor, key);

            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// 동기화 모드 종료
        /// </summary>
        /// <returns></returns>
        public bool ExitSyncMode()
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // Like the other commands, this sends a fixed report after the initialization check,
            // with no extra arguments to validate.
            ExitSyncModeFeatureReport featureReport = new ExitSyncModeFeatureReport();

            return _hidDevice.SetFeature(featureReport);
        }

        /// <summary>
        /// 모두켜기
        /// </summary>
        /// <returns></returns>
        public bool TestAllOn(Color color)
        {
            if (!_hidDevice.IsInitialized)
            {
                return false;
            }

            // The alpha channel is dropped, and only red, green and blue reach the test report.
            RGB rgbValue = new RGB(color.R, color.G, color.B);

            // The AllOn sub-command is paired with the single RGB value built above.
            LedTestFeatureReport featureReport = new LedTestFeatureReport(LedTestSubCommand.AllOn, rgbValue);

            return _hidDevice.SetFeature(featureReport);
        }
    }
}
