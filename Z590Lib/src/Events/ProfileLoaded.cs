/*
 * Declares a Prism pub-sub event with no payload, published as a bare signal.
 */
using Prism.Events;

namespace Z590Lib.Events
{
    public class ProfileLoaded : PubSubEvent { }  
}
