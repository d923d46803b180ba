using Prism.Events;

namespace UnleashRGB.Core.Events
{
    /// <summary>
    /// Payload is a ProductInfo, the same type DeviceRemoved carries.
    /// </summary>
    public class Initialized : PubSubEvent<ProductInfo>
    {
    }
}
