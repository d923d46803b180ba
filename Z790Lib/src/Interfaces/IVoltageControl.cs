using ELeetX.Core.Enums;
using ELeetX.Core.Structs;

namespace Z790Lib.Interfaces
{
    /// <summary>
    /// A voltage regulator output, in millivolts.
    /// </summary>
    public interface IVoltageControl
    {
        PropertyNameEnum Name { get; }
        bool IsInitialized { get; }
        /// <summary>
        /// The voltages the output can take, or null when any step of VoltageRange will do.
        /// </summary>
        int[] VoltageItems { get; }
        Range VoltageRange { get; }
        bool IsOverride { get; set; }
        void SetControlRange(int min, int max, int step, int defaultVol);
        int GetVoltage();
        bool SetVoltage(int voltage);
    }

    /// <summary>
    /// A voltage in override mode (one target) or adaptive mode (a target and an offset).
    /// </summary>
    public interface IComboVoltage
    {
        PropertyNameEnum PropertyName { get; }
        int Index { get; }
        bool IsOverride { get; set; }
        int AdaptiveLimit { get; set; }
        int GetValue(PropertyNameEnum name);
        bool SetValue(PropertyNameEnum name, int value);
        Range GetRange(PropertyNameEnum name);
        void RestoreData();
        void RestoreDefault();
        void Apply();
    }
}
