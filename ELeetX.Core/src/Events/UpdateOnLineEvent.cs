/*
 * Prism aggregator event whose payload is one string value.
 */
using Prism.Events;
using System;

namespace ELeetX.Core.Events
{
    public class UpdateOnLineEvent : PubSubEvent<String>
    {
    }
}
