using System;
using System.Collections.Generic;
using System.Windows.Media;
using ZensaLix.Hardwares.Z590;

namespace X570Lib.Models.LEDs
{
    /// <summary>
    /// The board's LED controller as the program and the temperature lighting use it.
    /// </summary>
    public interface ILEDCtrl
    {
        string Product { get; }
        string McuVersion { get; }
        bool InitializeMcu { get; set; }
        List<LEDZone> LEDZones { get; }
        event EventHandler<bool> LEDPageEnable;
        void OnInitialize();
    }

    public static class LEDCtrlExtension
    {
        /// <summary>
        /// Lights a zone in a temperature's colour. Not a member of ILEDCtrl, so that no interface
        /// method of the controller names a WPF type: the controller then loads where
        /// PresentationCore is missing (the tests under Mono).
        /// </summary>
        public static void SetTempLight(this ILEDCtrl ctrl, LEDZone ledZone, Color color)
        {
            (ctrl as X570LEDCtrl)?.SetTempLight(ledZone, color);
        }
    }

    /// <summary>
    /// The temperature monitors, in the order of the board's temperature list.
    /// </summary>
    public enum TempMonitor
    {
        Motherboard,
        Chipset,
        VRM,
        Storage1,
        Storage2,
        System,
    }
}
