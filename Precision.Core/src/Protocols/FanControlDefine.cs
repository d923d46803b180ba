/*
 * Per-fan control block with Pack = 1, so its fields lie in declaration order with no padding
 * bytes between them.
 */
using System.Runtime.InteropServices;
using Precision.Core.Enumerations;

namespace Precision.Core.Protocols;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct FanControlDefine
{
    public BOOL FanWriteFlag;
    public FanModeFW40 FanModeFW;
    public byte SettingRPMPercent;
    public ushort OffsetRPM;
    public byte CurrentRPMPercent;
    public ushort CurrentRPM;
}
