using Prism.Events;

namespace UnleashRGB.Core.Events
{
    /// <summary>
    /// Boolean payload; subscribers receive the on or off state.
    /// </summary>
    public class IsLEDSyncOnOff : PubSubEvent<bool>
    {
    }
}
