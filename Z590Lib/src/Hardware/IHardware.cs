namespace Z590Lib.Hardware
{
    /// <summary>
    /// Default is 0, so an unset value means Default. RyzenCPU gives ranges only for AdaptiveOffset
    /// and OverrideTarget.
    /// </summary>
    public enum ControlMode
    {
        Default = 0,
        /// <summary>
        /// Adaptive Vid
        /// </summary>
        AdaptiveTarget,
        AdaptiveOffset,
        OverrideTarget,
    }

    public delegate void HardwareEventHandler(IHardware hardware);

    /// <summary>
    /// Top-level collection of hardware. Added and removed devices are reported through the two
    /// events.
    /// </summary>
    public interface IComputer
    {
        IHardware[] Hardware { get; }

        bool MainboardEnabled { get; }
        bool CPUEnabled { get; }

        event HardwareEventHandler HardwareAdded;
        event HardwareEventHandler HardwareRemoved;
    }

    public interface IGroup
    {
        IHardware[] Hardware { get; }
        void Close();
    }

    /// <summary>
    /// The <c>IHardware</c> class is a representation of a hardware part, which
    /// has its own set of sensors. A mainboard, a SuperIO chip, a CPU or a GPU 
    /// is an example for such a hardware.
    /// </summary>
    public interface IHardware
    {
        string Name { get; }
        HardwareType HardwareType { get; }
        
        IHardware[] SubHardware { get; }

        void Close();
        void Update();
    }

    public enum HardwareType
    {
        Mainboard,
        SuperIO,
        CPU,
        RAM,
        GpuNvidia,
        GpuAti,
        TBalancer,
        Heatmaster,
        HDD
    }
}
