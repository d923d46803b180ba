using Prism.Events;

namespace W999Lib.Events
{
    /// <summary>
    /// Has no payload; subscribers receive no arguments.
    /// </summary>
    public class ProfileLoaded : PubSubEvent { }  
}
