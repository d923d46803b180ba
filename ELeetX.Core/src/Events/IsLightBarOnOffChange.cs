/*
 * Prism aggregator event carrying a bool, the type of AppProperties.IsLightBar.
 */
using Prism.Events;

namespace ELeetX.Core.Events
{
    public class IsLightBarOnOffChange : PubSubEvent<bool>
    {
    }
}
