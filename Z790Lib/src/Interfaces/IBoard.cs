using System;
using System.Collections.Generic;
using ELeetX.Core.Enums;
using ELeetX.Core.Structs;

namespace Z790Lib.Interfaces
{
    /// <summary>
    /// A part whose settings a profile holds: its type and conditions, and its "Name=Value" lines.
    /// </summary>
    public interface IProfile
    {
        Models.ProfileSetting.ProfileType ProfileType { get; }
        void Load(List<string> profile);
        void Save(out List<string> profile);
    }

    /// <summary>
    /// The board's own voltage regulators.
    /// </summary>
    public interface IMainboard : IHaveItems<IVoltageControl>, IProfile
    {
    }

    /// <summary>
    /// The memory controller: what it runs now and the timings that can be set.
    /// </summary>
    public interface IMemory : IProfile
    {
        bool IsSupportOC { get; }
        string MemoryType { get; }
        string MemoryChannels { get; }
        int DramMultiplier { get; }
        float DramFrequency { get; }
        int GetMonitorTiming(PropertyNameEnum propertyName);
        PropertyNameEnum[] ControlPropertyNames();
        int GetProperty(PropertyNameEnum propertyName);
        Range GetRange(PropertyNameEnum propertyName);
        bool SetProperty(PropertyNameEnum propertyName, int value);
    }

    /// <summary>
    /// The board's sensors by name: voltages, temperatures and fans, with their EC indexes.
    /// </summary>
    public interface ISuperIO
    {
        Dictionary<PropertyNameEnum, int> TempIndexPairs { get; }
        Dictionary<PropertyNameEnum, int> FanIndexPairs { get; }
        PropertyNameEnum[] VoltageNames { get; }
        float VoltageMonitor(PropertyNameEnum propertyName);
        PropertyNameEnum[] TemperatureNames { get; }
        int TemperatureMonitor(PropertyNameEnum propertyName);
        PropertyNameEnum[] FanNames { get; }
        int FanMonitor(PropertyNameEnum propertyName);
    }

    /// <summary>
    /// Readings that are polled only while someone registered for them; MonitorChanged gives the
    /// monitor's name as sender.
    /// </summary>
    public interface IMonitoring<T>
    {
        event EventHandler<T> MonitorChanged;
        PropertyNameEnum[] Monitors { get; }
        T GetValue(PropertyNameEnum propertyName);
        void RegisterMonitor(PropertyNameEnum propertyName, bool isRegister = true);
    }

    /// <summary>
    /// One tab of the overclocking page (package or per-core); the page passes its commands and
    /// events to the selected one.
    /// </summary>
    public interface IOverclockVM
    {
        void EnterUI();
        void ExitUI();
        void OnApply();
        void OnDefault();
        void OnProfileLoaded();
        void OnWindowsClosing();
        void RestoreUI();
    }
}
