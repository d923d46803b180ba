using Prism.Events;

namespace UnleashRGB.Core.Events
{
    /// <summary>
    /// Payload is a profile string passed to subscribers unchanged.
    /// </summary>
    public class SelectProfile:PubSubEvent<string>
    {
    }
}
