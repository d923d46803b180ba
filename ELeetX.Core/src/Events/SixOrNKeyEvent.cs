/*
 * Prism aggregator event carrying one bool value as its payload.
 */
using Prism.Events;

namespace ELeetX.Core.Events
{
    public class SixOrNKeyEvent : PubSubEvent<bool>
    {
    }
}
