/*
 * A write flag followed by three signed area temperatures; ByValArray places _length shorts
 * inline, so the marshaled size stays fixed.
 */
using System.Runtime.InteropServices;
using Precision.Core.Enumerations;

namespace Precision.Core.Protocols.Led;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct CurrentTemperatureDefine
{
    const int _length = 3;

    public BOOL WriteFlag;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = _length)]
    public short[] Areas;
}
