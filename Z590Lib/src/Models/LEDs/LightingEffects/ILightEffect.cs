using System;

namespace Z590Lib.Models.LEDs.LightingEffects
{
    /// <summary>
    /// The lighting effects. The first nine are numbered as the controller's LEDMode, since the
    /// two are cast into each other.
    /// </summary>
    public enum LightEffect : byte
    {
        StaticOff = 0,
        StaticOn,
        Breathing,
        Rainbow,
        Pulse,
        RainbowWave,
        Wave,
        Star,
        ColorStack,
        Temperature,
        LedMapping,
        Music,
        Undefined,
        // The X570 board's name of Undefined.
        None = Undefined,
        Unknown,
    }

    public enum Direction : byte
    {
        TwoWay,
        LeftToRight,
        RightToLeft,
    }

    /// <summary>
    /// The settings of one effect. ValueChanged is raised when a setting is edited; the profile
    /// string holds the settings without '='.
    /// </summary>
    public interface ILightEffect
    {
        LightEffect LightEffect { get; }
        event EventHandler<LightEffect> ValueChanged;
        string GetProfile();
        void SetProfile(string profile);
    }
}
