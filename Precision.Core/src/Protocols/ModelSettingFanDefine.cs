/*
 * Packed per-fan model setting: a manual-mode flag, maximum and minimum RPM, the mode in auto, an
 * OffsetRPMByWho fan index and a fixed duty cycle.
 */
using Precision.Core.Enumerations;
using System.Runtime.InteropServices;

namespace Precision.Core.Protocols;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ModelSettingFanDefine
{
    public BOOL ForManualSettingMode;
    public ushort MaximumRPM;
    public ushort MinimumRPM;
    public FanModeFW40 ModeInAuto;
    public FanIndex OffsetRPMByWho;
    public byte FixedDutyCycle;
}
