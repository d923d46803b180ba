/*
 * Prism event whose payload is its own type, carrying an IsVisible flag.
 */
using System;
using Prism.Events;

namespace ELeetX.Core.Events
{
    public class SetupViewStatusChanged : PubSubEvent<SetupViewStatusChanged>
    {
        public Boolean IsVisible { get; set; }
    }
}
