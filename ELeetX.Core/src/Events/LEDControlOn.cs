/*
 * Prism aggregator event carrying a bool, the type of AppProperties.IsLEDControlOn.
 */
using Prism.Events;

namespace ELeetX.Core.Events
{
    public class LEDControlOn : PubSubEvent<bool>
    {
    }
}
