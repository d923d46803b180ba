using Prism.Events;
using UnleashRGB.Core.Events;

namespace UnleashRGB.Core.Events
{
    /// <summary>
    /// Payload is uint, matching the type of AppProperties.UpdatePeriod.
    /// </summary>
    public class UpdatePeriodSelect : PubSubEvent<uint>
    {
    }
}
