/*
 * A profile type name with its condition strings; copies of this struct share a single Conditions
 * list.
 */
using System.Collections.Generic;

namespace Precision.Core.Structs;

public struct ProfileType
{
    public string Type;
    public List<string> Conditions;
}
