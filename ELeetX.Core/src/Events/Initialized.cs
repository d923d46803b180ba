/*
 * Prism aggregator event publishing a ProductInfo, the same payload as DeviceRemoved.
 */
using Prism.Events;

namespace ELeetX.Core.Events
{
    public class Initialized : PubSubEvent<ProductInfo>
    {
    }
}
