using Prism.Events;

namespace ELeetX.Core.Events
{
    /// <summary>
    /// Payload: true while wifi scanning is on, false when a scan has ended.
    /// </summary>
    public class WifiScanChanged : PubSubEvent<bool>
    {
    }
}
