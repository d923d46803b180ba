/*
 * Sensor calibration codes for the X15; Start is 0x80, only the high bit, while Nop, Stop and Idle
 * are zero.
 */
namespace ZensaLix.Hardwares.X15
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
