/*
 * Prism aggregator event carrying one string, named for device insertion.
 */
using Prism.Events;

namespace ELeetX.Core.Events
{
    public class DeviceInsertedID : PubSubEvent<string>
    {
    }
}
