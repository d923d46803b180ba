using Z590Lib.Models.LEDs.LightingEffects;

namespace X570Lib.ViewModels.LEDs
{
    /// <summary>
    /// What a zone asks of the lighting page: its models, its LED count and showing its effect.
    /// </summary>
    internal interface ILedVM
    {
        bool SetLEDNumber(string zone, int number);
        void NavigateApply(ZoneVM vm, bool isApply = true);
        ILightEffect CreateModel(string zone, LightEffect effect);
        void ClearModel(ILightEffect model);
    }
}
