/*
 * Prism event carrying a uint, the type of AppProperties.UpdatePeriod.
 */
using Prism.Events;
using ELeetX.Core.Events;

namespace ELeetX.Core.Events
{
    public class UpdatePeriodSelect : PubSubEvent<uint>
    {
    }
}
