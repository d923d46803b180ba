/*
 * A write flag, then _length inline AreaTemperatureRGBDefine entries, then a ChangeLightEffect
 * flag; Pack = 1 keeps all of them contiguous.
 */
using System.Runtime.InteropServices;
using Precision.Core.Enumerations;
namespace Precision.Core.Protocols.Led;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TemperatureDefine
{
    const int _length = 3;

    public BOOL WriteFlag;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = _length)]
    public AreaTemperatureRGBDefine[] Areas;
    public BOOL ChangeLightEffect;
}
