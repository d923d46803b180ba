using System;
using System.Threading.Tasks;

namespace ELeetX.Core.Interfaces
{
    /// <summary>
    /// How often the program looks for a new version when it starts. Boards name the same periods
    /// differently; each spelling is an alias of one value, stored as a number in the settings.
    /// </summary>
    public enum UpdatePeriod
    {
        Never = 0,
        OnStartup = 1,
        OnStartUp = OnStartup,
        Startup = OnStartup,
        EveryTime = OnStartup,
        Daily = 2,
        OnStartupDaily = Daily,
        Weekly = 3,
        OnStartupWeekly = Weekly,
        Monthly = 4,
        OnStartupMonthly = Monthly,
    }

    /// <summary>
    /// The online update check, shared by the main window and the boards' setup dialogs.
    /// </summary>
    public interface IUpdateOnLine
    {
        UpdatePeriod UpdatePeriod { get; set; }

        string LastUpdate { get; set; }

        /// <summary>
        /// Raised with true when a check starts.
        /// </summary>
        event EventHandler<bool> IsCheckNow;

        void InitialUpdateASync();

        Task CheckNowAsync(bool isOnTimeCheck = false);
    }
}
