/*
 * Prism aggregator event whose payload is one LedSyncDisplay object.
 */
using Prism.Events;

namespace ELeetX.Core.Events
{
    public class LedSyncDisplayData : PubSubEvent<LedSyncDisplay>
    {
    }
}
