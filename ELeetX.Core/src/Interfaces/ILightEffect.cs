using System;
using ELeetX.Core.Enums;

namespace ELeetX.Core.Interfaces
{
    /// <summary>
    /// The settings of one effect. ValueChanged is raised when a setting is edited; the profile
    /// string holds the settings without '='.
    /// </summary>
    public interface ILightEffect
    {
        LightEffectEnum LightEffect { get; }
        event EventHandler<LightEffectEnum> ValueChanged;
        string GetProfile();
        void SetProfile(string profile);
    }
}
