using System;


namespace UnleashRGB.Core.Events
{
    /// <summary>
    /// Boolean payload; AppProperties.IsStartMinimized is not set by publishing.
    /// </summary>
    public class IsStartMinimizedChanged : Prism.Events.PubSubEvent<Boolean>
    {
    }
}
