/*
 * Packed LED strip description: an ARGB count with its source, type and direction, one field after
 * another without padding.
 */
using System.Runtime.InteropServices;
using Precision.Core.Enumerations;

namespace Precision.Core.Protocols.Led;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct LedDefine
{
    public byte ARGBNumber;
    public ARGBNumberSource ARGBNumberSource;
    public ARGBType ARGBType;
    public ARGBDirection ARGBDirection;
}
