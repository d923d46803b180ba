using System;
using System.Collections.Generic;
using System.Windows.Media;
using ELeetX.Core.Enums;
using ELeetX.Core.Interfaces;
using Z790Lib.Enums;
using Z790Lib.Models.LEDs;
using Z790Lib.ViewModels.LEDs;

namespace Z790Lib.Interfaces
{
    /// <summary>
    /// The board's LED controller (Z790 or Z690 MCU) as the pages, the profiles and the
    /// temperature lighting use it.
    /// </summary>
    public interface ILEDCtrl : IProfile
    {
        bool IsInitialized { get; }
        string Product { get; }
        string McuVersion { get; }
        List<LedZoneEnum> LEDZones { get; }
        Dictionary<LedZoneEnum, ILightEffect> ZoneModels { get; set; }
        LedZoneEnum ActiveZone { get; set; }
        LedZoneEnum SelectedZone { get; set; }
        bool IsDarkMode { get; set; }
        bool IsUpdateData { get; set; }
        event EventHandler<bool> LEDPageEnable;
        void OnInitialize();
        void Close();
        bool OnDefault();
        ILightEffect CreateModel(LedZoneEnum ledZone, LightEffectEnum effect);
        void ClearModel(ILightEffect model);
        void OnApply(LedZoneEnum ledZone, ILightEffect model, ILightEffect rgbModel = null);
        bool GetDefaultLEDNumber(LedZoneEnum ledZone, out int number);
        bool GetLEDNumber(LedZoneEnum ledZone, out int number);
        bool SetLEDNumber(LedZoneEnum ledZone, int number);
    }

    public static class LEDCtrlExtension
    {
        /// <summary>
        /// Lights a zone in a temperature's colour. Not a member of ILEDCtrl, so that no interface
        /// method of the controllers names a WPF type: they then load where PresentationCore is
        /// missing (the tests under Mono).
        /// </summary>
        public static void SetTempLight(this ILEDCtrl ctrl, LedZoneEnum ledZone, Color color)
        {
            (ctrl as LEDControl)?.SetTempLight(ledZone, color);
            (ctrl as LEDControlZ690)?.SetTempLight(ledZone, color);
        }
    }

    /// <summary>
    /// What a zone asks of the lighting page: its models, its LED count and showing its effect.
    /// </summary>
    public interface ILedVM
    {
        bool SetLEDNumber(string zone, int number);
        void NavigateApply(ZoneVM vm, bool isApply = true);
        ILightEffect CreateModel(string zone, LightEffectEnum effect);
        void ClearModel(ILightEffect model);
    }
}
