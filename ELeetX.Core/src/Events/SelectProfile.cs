/*
 * Prism aggregator event whose payload is a single string.
 */
using Prism.Events;

namespace ELeetX.Core.Events
{
    public class SelectProfile:PubSubEvent<string>
    {
    }
}
