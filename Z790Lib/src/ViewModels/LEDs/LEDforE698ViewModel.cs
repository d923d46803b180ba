/*
 * Names six of the base class's zone view models for one board layout, each looked up by a fixed
 * zone. The pairing is set here, for example ZoneRGB1 reads RGB_PWM2 and ZoneARGB1 reads
 * ARGB_1202. A property returns null when the controller did not report its zone.
 */
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ELeetX.Core;
using ELeetX.Core.Enums;
using Z790Lib.Enums;

namespace Z790Lib.ViewModels.LEDs
{
    class LEDforE698ViewModel : LEDBaseVM
    {
        public LEDforE698ViewModel(IRegionManager regionManager, IEventAggregator ea, IApplicationCommands applicationCommands) : base(regionManager, ea, applicationCommands)
        {
        }

        public ZoneVM ZoneOnboard { get { return getZoneVM(LedZoneEnum.ARGB_COVER); } }
        public ZoneVM ZoneOnboardPCH { get { return getZoneVM(LedZoneEnum.ARGB_PCH); } }
        public ZoneVM ZoneRGB1 { get { return getZoneVM(LedZoneEnum.RGB_PWM2); } }
        public ZoneVM ZoneRGB2 { get { return getZoneVM(LedZoneEnum.RGB_PWM1); } }
        public ZoneVM ZoneARGB1 { get { return getZoneVM(LedZoneEnum.ARGB_1202); } }
        public ZoneVM ZoneARGB2 { get { return getZoneVM(LedZoneEnum.ARGB_1201); } }
    }
}
