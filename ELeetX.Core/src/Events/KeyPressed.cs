/*
 * Prism aggregator event with an untyped object payload that subscribers must cast.
 */
using Prism.Events;

namespace ELeetX.Core.Events
{
    public class KeyPressed : PubSubEvent<object>
    {
    }
}
