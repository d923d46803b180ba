/*
 * Prism event with a bool payload, the type of AppProperties.IsStartMinimized.
 */
using System;


namespace ELeetX.Core.Events
{
    public class StartMinimized_Changed : Prism.Events.PubSubEvent<Boolean>
    {
    }
}
