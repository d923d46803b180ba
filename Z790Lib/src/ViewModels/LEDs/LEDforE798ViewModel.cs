/*
 * Exposes five LED zones as bindable properties, each resolved through the base class's getZoneVM
 * by zone key: an onboard zone backed by ARGB_COVER plus four numbered ARGB zones mapped in order.
 */
using ELeetX.Core;
using Prism.Events;
using Prism.Regions;
using Z790Lib.Enums;

namespace Z790Lib.ViewModels.LEDs
{
    internal class LEDforE798ViewModel : LEDBaseVM
    {

        public LEDforE798ViewModel(IRegionManager regionManager, IEventAggregator ea, IApplicationCommands applicationCommands)
            : base(regionManager, ea, applicationCommands)
        {
        }

        /// <summary>
        /// The onboard property is the only one here whose name differs from its zone key.
        /// </summary>
        public ZoneVM ZoneOnboard
        {
            get { return getZoneVM(LedZoneEnum.ARGB_COVER); }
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
