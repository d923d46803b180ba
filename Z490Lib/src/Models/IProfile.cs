using System.Collections.Generic;

namespace Z490Lib.Models
{
    /// <summary>
    /// A part whose settings a profile holds: its type and conditions, and its "Name=Value" lines.
    /// </summary>
    public interface IProfile
    {
        ELeetXSetting.ProfileType ProfileType { get; }
        void Load(List<string> profile);
        void Save(out List<string> profile);
    }
}
