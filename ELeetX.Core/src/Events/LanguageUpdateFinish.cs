/*
 * Prism aggregator event carrying a LanguageEnum, the same payload as LanguageSelect.
 */
using Prism.Events;
using ELeetX.Core.Events;

namespace ELeetX.Core.Events
{
    public class LanguageUpdateFinish : PubSubEvent<LanguageEnum>
    {
    }
}
