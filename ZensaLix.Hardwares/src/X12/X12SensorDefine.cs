/*
 * Calibration codes for the X12 sensor: Start sends 0x80 (only the top bit), while Nop and Stop
 * are zero.
 */
namespace ZensaLix.Hardwares.X12
{
    public enum SensorCalibrationStopMode : byte
    {
        Stop = 0
    }

    public enum SensorCalibrationState : byte
    {
        Idle = 0,
        InProgress = 1,
        MinimumLengthCompleted = 2,
        MinimumLengthCompletedAndTimeout = 3,
        Timeout = 4
    }

    public enum SensorCalibrationStartMode : byte
    {
        Nop   = 0,
        Start = 0x80,
    }
};
