/*
 * Defines ten language values numbered from English at zero, and a Prism event that publishes one
 * of them.
 */
using Prism.Events;
using ELeetX.Core.Events;

namespace ELeetX.Core.Events
{
	public enum LanguageEnum
	{
		English = 0,
		UnitedKingdom,
		France,
		Spanish,
		Deutsch,
		Portuguese,
		Italiano,
		Russian,
		TraditionalChinese,
		SimplifiedChinese,
	};
}

namespace ELeetX.Core.Events
{
	public class LanguageSelect : PubSubEvent<LanguageEnum>
	{
	}
}
