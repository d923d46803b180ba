using System.Runtime.InteropServices;

namespace ZensaLix.Hardwares.Z790
{
    /// <summary>
    /// Header of every LED report: report ID, main command, two sub commands and the response
    /// the controller writes back.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LEDUsbCommand
    {
        public byte ReportId;
        public LEDMainCommand MainCommand;
        public LEDSubCommand SubCommand1;
        public LEDSubCommand SubCommand2;
        public ResponseCommand ResponseCommand;

        public LEDUsbCommand(LEDMainCommand mainCommand, LEDSubCommand subCommand1, LEDSubCommand subCommand2)
        {
            ReportId = LedUsb.ReportId;
            MainCommand = mainCommand;
            SubCommand1 = subCommand1;
            SubCommand2 = subCommand2;
            ResponseCommand = 0;
        }

        public byte CheckSum()
        {
            return (byte)(ReportId + (byte)MainCommand + (byte)SubCommand1 + (byte)SubCommand2 + (byte)ResponseCommand);
        }
    }

    /// <summary>
    /// Header of the general reports (dark mode, sync, default, save); same layout as
    /// LEDUsbCommand.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GeneralUsbCommand
    {
        public byte ReportId;
        public GeneralMainCommand MainCommand;
        public GeneralSubCommand SubCommand1;
        public GeneralSubCommand SubCommand2;
        public ResponseCommand ResponseCommand;

        public GeneralUsbCommand(GeneralMainCommand mainCommand, GeneralSubCommand subCommand1, GeneralSubCommand subCommand2)
        {
            ReportId = LedUsb.ReportId;
            MainCommand = mainCommand;
            SubCommand1 = subCommand1;
            SubCommand2 = subCommand2;
            ResponseCommand = 0;
        }

        public byte CheckSum()
        {
            return (byte)(ReportId + (byte)MainCommand + (byte)SubCommand1 + (byte)SubCommand2 + (byte)ResponseCommand);
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class CommandReport
    {
        public GeneralUsbCommand Command;

        public byte CheckSum;

        public CommandReport()
        {
        }

        public CommandReport(GeneralUsbCommand command)
        {
            Command = command;
            CheckSum = (byte)(0x00 - Command.CheckSum());
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class Data1Report
    {
        public GeneralUsbCommand Command;

        public byte CheckSum;

        public byte Data;

        public Data1Report()
        {
        }

        public Data1Report(GeneralUsbCommand command, byte data)
        {
            Command = command;
            Data = data;
            CheckSum = (byte)(0x00 - (Command.CheckSum() + Data));
        }
    }

    /// <summary>
    /// Datas holds one entry per zone position; Zone is the low byte of the zone
    /// flags the entries apply to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class LEDModeReport
    {
        public LEDUsbCommand Command;

        public byte CheckSum;

        public byte Zone;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] Datas;

        public LEDModeReport()
        {
        }

        public LEDModeReport(LEDUsbCommand command, LEDZone zone, byte[] datas)
        {
            Command = command;
            Zone = (byte)zone;
            Datas = datas;
        }

        public void CalculateCheckSum()
        {
            byte value = (byte)(Command.CheckSum() + Zone);
            for (int i = 0; i < Datas.Length; i++)
            {
                value += Datas[i];
            }
            CheckSum = (byte)(0x00 - value);
        }
    }

    /// <summary>
    /// Datas holds one entry per zone position; Zone is the low byte of the zone
    /// flags the entries apply to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class StaticOnReport
    {
        public LEDUsbCommand Command;

        public byte CheckSum;

        public byte Zone;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public ARGB[] Datas;

        public StaticOnReport()
        {
        }

        public StaticOnReport(LEDUsbCommand command, LEDZone zone, ARGB[] datas)
        {
            Command = command;
            Zone = (byte)zone;
            Datas = datas;
        }

        public void CalculateCheckSum()
        {
            byte value = (byte)(Command.CheckSum() + Zone);
            for (int i = 0; i < Datas.Length; i++)
            {
                value += Datas[i].CheckSum();
            }
            CheckSum = (byte)(0x00 - value);
        }
    }

    /// <summary>
    /// Datas holds one entry per zone position; Zone is the low byte of the zone
    /// flags the entries apply to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class BreathingReport
    {
        public LEDUsbCommand Command;

        public byte CheckSum;

        public byte Zone;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public Color2Speed[] Datas;

        public BreathingReport()
        {
        }

        public BreathingReport(LEDUsbCommand command, LEDZone zone, Color2Speed[] datas)
        {
            Command = command;
            Zone = (byte)zone;
            Datas = datas;
        }

        public void CalculateCheckSum()
        {
            byte value = (byte)(Command.CheckSum() + Zone);
            for (int i = 0; i < Datas.Length; i++)
            {
                value += Datas[i].CheckSum();
            }
            CheckSum = (byte)(0x00 - value);
        }
    }

    /// <summary>
    /// Datas holds one entry per zone position; Zone is the low byte of the zone
    /// flags the entries apply to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ASpeedReport
    {
        public LEDUsbCommand Command;

        public byte CheckSum;

        public byte Zone;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public ASpeed[] Datas;

        public ASpeedReport()
        {
        }

        public ASpeedReport(LEDUsbCommand command, LEDZone zone, ASpeed[] datas)
        {
            Command = command;
            Zone = (byte)zone;
            Datas = datas;
        }

        public void CalculateCheckSum()
        {
            byte value = (byte)(Command.CheckSum() + Zone);
            for (int i = 0; i < Datas.Length; i++)
            {
                value += Datas[i].CheckSum();
            }
            CheckSum = (byte)(0x00 - value);
        }
    }

    /// <summary>
    /// Datas holds one entry per zone position; Zone is the low byte of the zone
    /// flags the entries apply to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ArgbSpeedReport
    {
        public LEDUsbCommand Command;

        public byte CheckSum;

        public byte Zone;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public ArgbSpeed[] Datas;

        public ArgbSpeedReport()
        {
        }

        public ArgbSpeedReport(LEDUsbCommand command, LEDZone zone, ArgbSpeed[] datas)
        {
            Command = command;
            Zone = (byte)zone;
            Datas = datas;
        }

        public void CalculateCheckSum()
        {
            byte value = (byte)(Command.CheckSum() + Zone);
            for (int i = 0; i < Datas.Length; i++)
            {
                value += Datas[i].CheckSum();
            }
            CheckSum = (byte)(0x00 - value);
        }
    }

    /// <summary>
    /// Datas holds one entry per zone position; Zone is the low byte of the zone
    /// flags the entries apply to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class AColorsReport
    {
        public LEDUsbCommand Command;

        public byte CheckSum;

        public byte Zone;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public AColorsSpeed[] Datas;

        public AColorsReport()
        {
        }

        public AColorsReport(LEDUsbCommand command, LEDZone zone, AColorsSpeed[] datas)
        {
            Command = command;
            Zone = (byte)zone;
            Datas = datas;
        }

        public void CalculateCheckSum()
        {
            byte value = (byte)(Command.CheckSum() + Zone);
            for (int i = 0; i < Datas.Length; i++)
            {
                value += Datas[i].CheckSum();
            }
            CheckSum = (byte)(0x00 - value);
        }
    }

    /// <summary>
    /// Datas holds one entry per zone position (the first ArgbZonesCount positions); Zone is the low byte of the zone
    /// flags the entries apply to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class AColorStackReport
    {
        public LEDUsbCommand Command;

        public byte CheckSum;

        public byte Zone;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public DirectionColorSpeed[] Datas;

        public AColorStackReport()
        {
        }

        public AColorStackReport(LEDUsbCommand command, LEDZone zone, DirectionColorSpeed[] datas)
        {
            Command = command;
            Zone = (byte)zone;
            Datas = datas;
        }

        public void CalculateCheckSum()
        {
            byte value = (byte)(Command.CheckSum() + Zone);
            for (int i = 0; i < Datas.Length; i++)
            {
                value += Datas[i].CheckSum();
            }
            CheckSum = (byte)(0x00 - value);
        }
    }
}
