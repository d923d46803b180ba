/*
 * A view model that adds nothing to LEDBaseVM and passes its Prism services straight to the base
 * constructor.
 */
using ZensaLix.Hardwares.Z590;
using ELeetX.Core;
using Prism.Events;
using Prism.Regions;
using X570Lib.Models.LEDs;

namespace X570Lib.ViewModels.LEDs
{
    class LEDforA577ViewModel : LEDBaseVM
    {
        public LEDforA577ViewModel(IRegionManager regionManager, IEventAggregator ea, IApplicationCommands applicationCommands)
            :base(regionManager, ea, applicationCommands)
        {
        }
    }
}
