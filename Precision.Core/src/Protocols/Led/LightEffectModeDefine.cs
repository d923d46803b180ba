/*
 * Packed pair of a write flag and a light effect mode.
 */
using System.Runtime.InteropServices;
using Precision.Core.Enumerations;

namespace Precision.Core.Protocols.Led;
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct LightEffectModeDefine
{
    public BOOL WriteFlag;
    public LightEffectMode Mode;
}
