using System.Runtime.InteropServices;
using Precision.Core.Enumerations;

namespace Precision.Core.Protocols.Led;
/// <summary>
/// Led ARGB length define
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct LedLengthDefine
{
    /// <summary>
    /// Write flag for a length entry; the fields are packed in this exact order.
    /// </summary>
    public BOOL WriteFlag;
    public byte ARGB_Length;
}
