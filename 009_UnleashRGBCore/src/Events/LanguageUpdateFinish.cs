using Prism.Events;
using UnleashRGB.Core.Events;

namespace UnleashRGB.Core.Events
{
    /// <summary>
    /// Carries the same LanguageEnum type as LanguageSelect.
    /// </summary>
    public class LanguageUpdateFinish : PubSubEvent<LanguageEnum>
    {
    }
}
