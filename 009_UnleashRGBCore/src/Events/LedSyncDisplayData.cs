using Prism.Events;

namespace UnleashRGB.Core.Events
{
    /// <summary>
    /// Payload is a LedSyncDisplay instance passed to subscribers by reference.
    /// </summary>
    public class LedSyncDisplayData : PubSubEvent<LedSyncDisplay>
    {
    }
}
