using Prism.Events;

namespace UnleashRGB.Core.Events
{
    /// <summary>
    /// Boolean payload; subscribers receive the recording state as published.
    /// </summary>
    public class IsRecordingEvent : PubSubEvent<bool>
    {
    }
}
