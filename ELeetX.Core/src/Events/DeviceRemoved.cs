/*
 * Prism aggregator event whose payload is a ProductInfo device description.
 */
using Prism.Events;

namespace ELeetX.Core.Events
{
    public class DeviceRemoved: PubSubEvent<ProductInfo>
    {
    }
}
