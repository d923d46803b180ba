/*
 * Prism event with a bool payload, the type of AppProperties.IsStartWithOS.
 */
using Prism.Events;
using System;

namespace ELeetX.Core.Events
{
    public class StartWithOS_Changed : PubSubEvent<Boolean>
    {
    }
}
