using System.Collections.Generic;
using Precision.Core.Structs;

namespace Precision.Core.Interfaces;

/// <summary>
/// A profile is saved and loaded as a list of text lines, so Save followed by Load should give back
/// the same settings.
/// </summary>
public interface IProfile
{
    ProfileType ProfileType { get; }
    /// <summary>
    /// Load profile with strings
    /// </summary>
    /// <param name="profile">profile in strings</param>
    void Load(List<string> profile);
    /// <summary>
    /// Save profile with List<string>
    /// </summary>
    /// <param name="profile">output List<string> of profile</param>
    void Save(out List<string> profile);
}
