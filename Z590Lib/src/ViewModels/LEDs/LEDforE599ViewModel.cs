/*
 * LED page view model for this board; it adds nothing, and all behavior comes from LEDBaseVM.
 */
using ELeetX.Core;
using Prism.Events;
using Prism.Regions;

namespace Z590Lib.ViewModels.LEDs
{
    internal class LEDforE599ViewModel :LEDBaseVM
    {
        public LEDforE599ViewModel(IRegionManager regionManager, IEventAggregator ea, IApplicationCommands applicationCommands) : base(regionManager, ea, applicationCommands)
        {
        }
    }
}
