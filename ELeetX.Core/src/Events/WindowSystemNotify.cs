/*
 * Prism aggregator event that publishes a WindowNotifyArgs payload of three strings.
 */
using Prism.Events;

namespace ELeetX.Core.Events
{
    public class WindowSystemNotify : PubSubEvent<WindowNotifyArgs>
    {
    }
}
