/*
 * Prism aggregator event whose payload is a single byte value.
 */
using Prism.Events;

namespace ELeetX.Core.Events
{
    public class VKVisibilityChanged : PubSubEvent<byte>
    {
    }
}
