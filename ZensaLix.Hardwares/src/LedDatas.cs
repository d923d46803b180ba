using System.Runtime.InteropServices;

namespace ZensaLix.Hardwares
{
    /// <summary>
    /// The board LED controllers' report layout, shared by Z590, Z690 and Z790: report ID, main
    /// command, two sub commands, response, checksum, then the payload. The checksum makes the
    /// bytes of a report sum to 0. The numbers are chosen (see README).
    /// </summary>
    public static class LedUsb
    {
        public const byte ReportId = 0x01;
    }

    /// <summary>
    /// Written by the controller into the request it answers; 0 in a request.
    /// </summary>
    public enum ResponseCommand : byte
    {
        Success = 0x01,
        Fail = 0x02,
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ARGB
    {
        public byte Brightness;
        public byte Red;
        public byte Green;
        public byte Blue;

        public ARGB(byte brightness, byte red, byte green, byte blue)
        {
            Brightness = brightness;
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte CheckSum()
        {
            return (byte)(Brightness + Red + Green + Blue);
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RGB
    {
        public byte Red;
        public byte Green;
        public byte Blue;

        public RGB(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte CheckSum()
        {
            return (byte)(Red + Green + Blue);
        }
    }

    /// <summary>
    /// Brightness and a cycle time, low byte first.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ASpeed
    {
        public byte Brightness;
        public byte SpeedL;
        public byte SpeedH;

        public ASpeed(byte brightness, ushort cycle)
        {
            Brightness = brightness;
            SpeedL = (byte)cycle;
            SpeedH = (byte)(cycle >> 8);
        }

        public byte CheckSum()
        {
            return (byte)(Brightness + SpeedL + SpeedH);
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ArgbSpeed
    {
        public ARGB Color;
        public byte SpeedL;
        public byte SpeedH;

        public ArgbSpeed(ARGB color, ushort cycle)
        {
            Color = color;
            SpeedL = (byte)cycle;
            SpeedH = (byte)(cycle >> 8);
        }

        public byte CheckSum()
        {
            return (byte)(Color.CheckSum() + SpeedL + SpeedH);
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Color2Speed
    {
        public byte Brightness;
        public RGB Color1;
        public RGB Color2;
        public byte SpeedL;
        public byte SpeedH;

        public Color2Speed(byte brightness, RGB color1, RGB color2, ushort cycle)
        {
            Brightness = brightness;
            Color1 = color1;
            Color2 = color2;
            SpeedL = (byte)cycle;
            SpeedH = (byte)(cycle >> 8);
        }

        public byte CheckSum()
        {
            return (byte)(Brightness + Color1.CheckSum() + Color2.CheckSum() + SpeedL + SpeedH);
        }
    }

    /// <summary>
    /// The Pulse payload of Z590 and Z690: seven colours, each with its brightness.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Color7Speed
    {
        public byte ColorNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public ARGB[] Colors;
        public byte SpeedL;
        public byte SpeedH;

        public Color7Speed(byte colorNumber, ARGB[] colors, ushort cycle)
        {
            ColorNumber = colorNumber;
            Colors = colors;
            SpeedL = (byte)cycle;
            SpeedH = (byte)(cycle >> 8);
        }

        public byte CheckSum()
        {
            byte value = (byte)(ColorNumber + SpeedL + SpeedH);
            for (int i = 0; i < Colors.Length; i++)
            {
                value += Colors[i].CheckSum();
            }
            return value;
        }
    }

    /// <summary>
    /// The Color Stack payload of Z590 and Z690.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ColorDirectionSpeed
    {
        public byte Direction;
        public byte ColorNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public ARGB[] Colors;
        public byte SpeedL;
        public byte SpeedH;

        public ColorDirectionSpeed(byte direction, byte colorNumber, ARGB[] colors, ushort cycle)
        {
            Direction = direction;
            ColorNumber = colorNumber;
            Colors = colors;
            SpeedL = (byte)cycle;
            SpeedH = (byte)(cycle >> 8);
        }

        public byte CheckSum()
        {
            byte value = (byte)(Direction + ColorNumber + SpeedL + SpeedH);
            for (int i = 0; i < Colors.Length; i++)
            {
                value += Colors[i].CheckSum();
            }
            return value;
        }
    }

    /// <summary>
    /// The Pulse payload of Z790: one brightness for seven colours.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AColorsSpeed
    {
        public byte ColorNumber;
        public byte Brightness;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public RGB[] Colors;
        public byte SpeedL;
        public byte SpeedH;

        public AColorsSpeed(byte colorNumber, byte brightness, RGB[] colors, ushort cycle)
        {
            ColorNumber = colorNumber;
            Brightness = brightness;
            Colors = colors;
            SpeedL = (byte)cycle;
            SpeedH = (byte)(cycle >> 8);
        }

        public byte CheckSum()
        {
            byte value = (byte)(ColorNumber + Brightness + SpeedL + SpeedH);
            for (int i = 0; i < Colors.Length; i++)
            {
                value += Colors[i].CheckSum();
            }
            return value;
        }
    }

    /// <summary>
    /// The Color Stack payload of Z790.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DirectionColorSpeed
    {
        public byte ColorNumber;
        public byte Direction;
        public byte Brightness;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public RGB[] Colors;
        public byte SpeedL;
        public byte SpeedH;

        public DirectionColorSpeed(byte colorNumber, byte direction, byte brightness, RGB[] colors, ushort cycle)
        {
            ColorNumber = colorNumber;
            Direction = direction;
            Brightness = brightness;
            Colors = colors;
            SpeedL = (byte)cycle;
            SpeedH = (byte)(cycle >> 8);
        }

        public byte CheckSum()
        {
            byte value = (byte)(ColorNumber + Direction + Brightness + SpeedL + SpeedH);
            for (int i = 0; i < Colors.Length; i++)
            {
                value += Colors[i].CheckSum();
            }
            return value;
        }
    }

    /// <summary>
    /// One effect's cycle-time range as the controller reports it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SpeedRange
    {
        public ushort SpeedMin;
        public ushort SpeedDef;
        public ushort SpeedMax;

        public byte CheckSum()
        {
            return (byte)(SpeedMin + (SpeedMin >> 8) + SpeedDef + (SpeedDef >> 8) + SpeedMax + (SpeedMax >> 8));
        }
    }
}
