/*
 * Packed lighting area: an ARGB length, three TemperatureRGB entries (Low, Middle, Hight) and a
 * signed current temperature.
 */
using System.Runtime.InteropServices;

namespace Precision.Core.Protocols.Led;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct AreaTemperatureRGBDefine
{
    public byte ARGB_Length;
    public TemperatureRGB Low;
    public TemperatureRGB Middle;
    public TemperatureRGB Hight;
    public short CurrentTemperature;
}
