/*
 * Packed record of one fan's current mode, AI status and AI behavior, followed by its current
 * speed as a percent and in RPM.
 */
using System.Runtime.InteropServices;
using Precision.Core.Enumerations;

namespace Precision.Core.Protocols;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct FanBehaviorDefine
{
    public FanModeFW40 FanModeFW;
    public FanStatusInAI FanCurrentStatusInAI;
    public FanBehaviorInAI FanCurrentBehaviorInAI;
    public byte CurrentRPMPercent;
    public ushort CurrentRPM;
}
