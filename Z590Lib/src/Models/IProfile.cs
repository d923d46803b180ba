using System.Collections.Generic;

namespace Z590Lib.Models
{
    /// <summary>
    /// A part whose settings a profile holds: its type and conditions, and its "Name=Value" lines.
    /// </summary>
    public interface IProfile
    {
        ProfileSetting.ProfileType ProfileType { get; }
        void Load(List<string> profile);
        void Save(out List<string> profile);
    }
}
