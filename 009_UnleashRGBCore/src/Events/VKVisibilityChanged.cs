using Prism.Events;

namespace UnleashRGB.Core.Events
{
    /// <summary>
    /// Payload is a single byte passed to subscribers unchanged.
    /// </summary>
    public class VKVisibilityChanged : PubSubEvent<byte>
    {
    }
}
