namespace Z590Lib.Hardware.Mainboard
{
    /// <summary>
    /// The board: its model code ("E597", "E599") and, once created, its sensor chip and monitors.
    /// </summary>
    public interface IMainboard
    {
        string MainboardModel { get; }
        void CreateSuperIO();
        ISuperIO SuperIO { get; }
        ISuperIOmain SuperIOmain { get; }
    }
}
