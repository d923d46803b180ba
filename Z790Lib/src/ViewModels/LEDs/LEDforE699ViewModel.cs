/*
 * Exposes four LED zones as bindable properties, each resolved by the base class's getZoneVM from
 * a zone key.
 */
using ELeetX.Core;
using Prism.Events;
using Prism.Regions;
using Z790Lib.Enums;

namespace Z790Lib.ViewModels.LEDs
{
    internal class LEDforE699ViewModel : LEDBaseVM
    {

        public LEDforE699ViewModel(IRegionManager regionManager, IEventAggregator ea, IApplicationCommands applicationCommands)
            : base(regionManager, ea, applicationCommands)
        {
        }

        /// <summary>
        /// The first RGB property reads RGB_PWM2 and the second reads RGB_PWM1; the ARGB pair
        /// likewise maps property 1 to ARGB_1202 and property 2 to ARGB_1201.
        /// </summary>
        public ZoneVM ZoneRGB1
        {
            get { return getZoneVM(LedZoneEnum.RGB_PWM2); }
        }

        public ZoneVM ZoneRGB2
        {
            get { return getZoneVM(LedZoneEnum.RGB_PWM1); }
        }

        public ZoneVM ZoneARGB1
        {
            get { return getZoneVM(LedZoneEnum.ARGB_1202); }
        }

        public ZoneVM ZoneARGB2
        {
            get { return getZoneVM(LedZoneEnum.ARGB_1201); }
        }

    }
}
