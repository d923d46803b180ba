/*
 * Payload-free Prism aggregator event; publishing it only signals its subscribers.
 */
using Prism.Events;

namespace ELeetX.Core.Events
{
    public class StopTimer : PubSubEvent
    {
    }
}
