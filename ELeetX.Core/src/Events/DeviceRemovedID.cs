/*
 * Prism aggregator event carrying one string, paired by name with DeviceInsertedID.
 */
using Prism.Events;

namespace ELeetX.Core.Events
{
    public class DeviceRemovedID : PubSubEvent<string>
    {
    }
}
