namespace Z590Lib.ViewModels.Mains
{
    /// <summary>
    /// The positions of the tabs in OverclockVMs.
    /// </summary>
    public enum OverclockType
    {
        Package = 0,
        PerCore = 1,
    }

    /// <summary>
    /// One tab of the overclocking page (package or per-core); the page passes its commands and
    /// events to the selected one.
    /// </summary>
    public interface IOverclockVM
    {
        bool IsInitialized { get; }
        void OnApply();
        void OnDefault();
        void OnProfileLoaded();
        void OnWindowsClosing();
        void RevertUIbyHardware();
        void EnterUI();
        void ExitUI();
    }
}
