using Prism.Events;
using System;

namespace Z490Lib.Models.LEDs
{
    /// <summary>
    /// The board's LED controller as the program's start, main page and setup use it.
    /// </summary>
    public interface ILEDCtrl
    {
        bool InitializeMcu { get; set; }
        string McuVersion { get; }
        event EventHandler<bool> LEDPageEnable;
        event EventHandler<bool> McuFailed;
        void OnInitialize(IEventAggregator ea);
    }

    /// <summary>
    /// The temperatures a zone can follow, in the order of the board's temperature monitors.
    /// </summary>
    public enum TempMonitor
    {
        CPU,
        Power,
        System,
    }

    /// <summary>
    /// A zone's temperature lighting: on or off, the monitor followed, the high, middle and low
    /// temperatures and their colours.
    /// </summary>
    public struct TempInfo
    {
        public bool isActive;
        public TempMonitor monitor;
        public int high;
        public int middle;
        public int low;
        public string colorH;
        public string colorM;
        public string colorL;
    }
}
