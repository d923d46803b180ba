namespace Z590Lib.ViewModels.Mains
{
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
