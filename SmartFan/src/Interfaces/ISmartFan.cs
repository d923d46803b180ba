/*
 * Fan control contract: per-fan getters and setters return a success flag and hand values back
 * through out parameters, plus ROM read, ROM write and ApplyToFlash to save settings. MySmartFan
 * implements it with fan and curve point indexes 0 to 7 and returns false when an index is out of
 * range.
 */
namespace SmartFan.Interfaces
{
    using System;

    public interface ISmartFan
    {
        bool IsInitialized { get; }
        Boolean Initialize();
        /// <summary>
        /// fanModeIndex carries the raw two-bit FanMode code for the fan.
        /// </summary>
        Boolean GetFanMode(Int32 fanIndex, out Int32 fanModeIndex);
        Boolean SetFanMode(Int32 fanIndex, Int32 fanModeIndex);
        Boolean GetFanControl(Int32 fanIndex, out Boolean isManual);
        Boolean SetFanControl(Int32 fanIndex, Boolean isManual);
        Boolean GetSmartFanMode(Int32 fanIndex, out Boolean isAdvanced);
        Boolean SetSmartFanMode(Int32 fanIndex, Boolean isAdvanced);
        Boolean GetFanSensor(Int32 fanIndex, out Int32 sensor);
        Boolean SetFanSensor(Int32 fanIndex, Int32 sensorIndex);
        Boolean GetFanSpeed(Int32 fanIndex, out byte speed);
        Boolean SetFanSpeed(Int32 fanIndex, byte speed);
        Boolean GetFanCurve(Int32 fanIndex, Int32 pointIndex, out byte temp, out byte pwm);
        Boolean GetFanCurve(Int32 fanIndex, out byte[] temps, out byte[] pwms);
        Boolean SetFanCurve(Int32 fanIndex, Int32 pointIndex, byte temp, byte pwm);
        Boolean SetFanCurve(Int32 fanIndex, byte[] temps, byte[] pwms);
        Boolean GetFanTolerance(Int32 fanIndex, out byte tolerance);
        Boolean SetFanTolerance(Int32 fanIndex, byte tolerance);
        Boolean GetFanStepUpMode(Int32 fanIndex, out byte stepUp);
        Boolean SetFanStepUpMode(Int32 fanIndex, byte stepUp);
        Boolean GetFanStepDownMode(Int32 fanIndex, out byte stepDown);
        Boolean SetFanStepDownMode(Int32 fanIndex, byte stepDown);
        Boolean GetFanLevel(Int32 fanIndex, out byte fanLevel);
        Boolean GetCurrentPWM(Int32 fanIndex, out byte pwm);
        /// <summary>
        /// addr is sent least significant byte first. The result reports whether the command
        /// finished without staying busy or ending as Function_Error.
        /// </summary>
        Boolean ReadROM(UInt32 addr);
        Boolean WriteROM(UInt32 addr);
        Boolean ApplyToFlash();
    }
}
