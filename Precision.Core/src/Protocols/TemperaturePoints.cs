/*
 * Ten signed temperature points, marshaled inline as a fixed block of ten shorts.
 */
using System.Runtime.InteropServices;

namespace Precision.Core.Protocols;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TemperaturePoints
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
    public short[] Points;
}
