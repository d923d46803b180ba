using Precision.Core.Enumerations;

namespace Precision.Core.Interfaces;

/// <summary>
/// Fan layer interface
/// </summary>
public interface IICXFan : II2cDevice2
{
    /// <summary>
    /// Result after the method Initialize
    /// </summary>
    bool IsInitialized { get; }
    /// <summary>
    /// A delegate returning the current fan control state, so callers can read it without going
    /// through the other methods.
    /// </summary>
    GetFanControlFunc GetFanControl { get; }
    /// <summary>
    /// If rpmOffset equals 0, like normal setting
    /// </summary>
    /// <param name="fanIndex">fan index 1, 2, 3. reference to FanIndex</param>
    /// <param name="fanMode">AUTO or NONE</param>
    /// <param name="duty">duty cycle from 30~100 percent</param>
    /// <param name="rpmOffset">RPM offset from -500 to +1000 RPM, step 100 RPM</param>
    bool SetFanControl(int fanIndex, FanModeFW fanMode, byte duty = 0, ushort rpmOffset = 0);
    /// <summary>
    /// Returns the current mode through the ref parameter; the value holds only when the method
    /// returns true.
    /// </summary>
    bool GetAuto(int fanIndex, ref FanModeFW fanMode);
    bool SetAuto(int fanIndex);
    bool GetFanSpeed(int fanIndex, ref byte fanSpeed);
    bool SetFanSpeed(int fanIndex, byte duty);
    /// <summary>
    /// The factory-mode variants take the same arguments as the normal calls but are used in
    /// factory mode.
    /// </summary>
    bool SetFanSpeedFactoryMode(int fanIndex, byte duty);
    bool GetFanTachometer(int fanIndex, ref ushort tachometer);
    bool GetFanTachometerFactoryMode(int fanIndex, ref ushort tachometer);
    /// <summary>
    /// Save now profile, and next time mainboard custom command 0x61(2Eh) new profile, this profile setting will be using.
    /// </summary>
    bool SaveNowProfile();
}
