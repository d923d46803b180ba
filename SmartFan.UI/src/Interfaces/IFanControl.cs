/*
 * Abstracts the fan hardware behind per-fan getters and setters, each keyed by a PropertyNameEnum
 * that names a fan or a temperature source. FanModel reads every setting through the Get methods
 * when it is built and writes them back through the Set methods in Apply. Each setter reports its
 * outcome as a bool, and ApplyToFlash is a call separate from all of them.
 */
using System.Windows;
using ELeetX.Core.Enums;

namespace SmartFan.UI.Interfaces
{
    public interface IFanControl
    {
        bool IsSupported { get; }

        int StandardNodeCount { get; }
        int AdvancedNodeCount { get; }
        int ToleranceCount { get; }
        PropertyNameEnum[] Fans { get; }
        PropertyNameEnum[] FanSourceNames { get; }

        int GetFanSourceMonitor(PropertyNameEnum source);
        int GetCurFanPWM(PropertyNameEnum propertyName);
        PropertyNameEnum GetFanSource(PropertyNameEnum propertyName);
        bool SetFanSource(PropertyNameEnum propertyName, PropertyNameEnum source);
        int GetFanPwm(PropertyNameEnum propertyName);
        bool SetFanPwm(PropertyNameEnum propertyName, int speed);
        int GetFanMode(PropertyNameEnum propertyName);
        bool SetFanMode(PropertyNameEnum propertyName, int fanMode);
        int GetTolerance(PropertyNameEnum propertyName);
        bool SetTolerance(PropertyNameEnum propertyName, int index);
        int GetStepUp(PropertyNameEnum propertyName);
        bool SetStepUp(PropertyNameEnum propertyName, int index);
        int GetStepDown(PropertyNameEnum propertyName);
        bool SetStepDown(PropertyNameEnum propertyName, int index);
        Point[] GetNodes(PropertyNameEnum propertyName);
        /// <summary>
        /// SetNodes writes a whole curve, while SetNode replaces one point by index; FanModel uses
        /// only SetNodes.
        /// </summary>
        bool SetNodes(PropertyNameEnum propertyName, Point[] nodes);
        bool SetNode(PropertyNameEnum propertyName, int index, Point node);

        bool GetFanManual(PropertyNameEnum propertyName);
        bool SetFanManual(PropertyNameEnum propertyName, bool isManual);
        bool GetSmartAdvanced(PropertyNameEnum propertyName);
        bool SetSmartAdvanced(PropertyNameEnum propertyName, bool isAdvanced);

        void LoadDefault(PropertyNameEnum name);
        void ApplyToFlash();
    }
}
