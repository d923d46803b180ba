using Prism.Events;

namespace ELeetX.Core.Events
{
    /// <summary>
    /// Payload: the number of the profile that has just been loaded.
    /// </summary>
    public class ProfileNLoaded : PubSubEvent<int>
    {
    }
}
