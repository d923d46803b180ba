/*
 * Exposes four ARGB zones as bindable properties, each resolved through the base class's getZoneVM
 * by zone key, with property numbers 1 to 4 matching ARGB_1 to ARGB_4 in order; unlike the sibling
 * layout with the same four keys, no onboard zone is offered.
 */
using ELeetX.Core;
using Prism.Events;
using Prism.Regions;
using Z790Lib.Enums;

namespace Z790Lib.ViewModels.LEDs
{
    internal class LEDforE799ViewModel : LEDBaseVM
    {

        public LEDforE799ViewModel(IRegionManager regionManager, IEventAggregator ea, IApplicationCommands applicationCommands)
            : base(regionManager, ea, applicationCommands)
        {
        }

        public ZoneVM ZoneARGB1
        {
            get { return getZoneVM(LedZoneEnum.ARGB_1); }
        }

        public ZoneVM ZoneARGB2
        {
            get { return getZoneVM(LedZoneEnum.ARGB_2); }
        }

        public ZoneVM ZoneARGB3
        {
            get { return getZoneVM(LedZoneEnum.ARGB_3); }
        }

        public ZoneVM ZoneARGB4
        {
            get { return getZoneVM(LedZoneEnum.ARGB_4); }
        }
    }
}
