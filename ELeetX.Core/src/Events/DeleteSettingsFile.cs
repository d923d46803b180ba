using Prism.Events;

namespace ELeetX.Core.Events
{
    /// <summary>
    /// Payload: the ConfigurationErrorsException thrown while a corrupt user settings file was read.
    /// </summary>
    public class DeleteSettingsFile : PubSubEvent<object>
    {
    }
}
