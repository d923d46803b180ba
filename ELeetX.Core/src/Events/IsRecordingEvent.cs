/*
 * Prism aggregator event whose payload is a single bool flag.
 */
using Prism.Events;

namespace ELeetX.Core.Events
{
    public class IsRecordingEvent : PubSubEvent<bool>
    {
    }
}
