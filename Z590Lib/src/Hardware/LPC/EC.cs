/*
 * Reads and writes bytes in a paged register space through port I/O on 0x4E/0x4F, and turns
 * selected bytes into voltage, temperature and fan readings. Each access writes a selector to 0x4E
 * and then a value to 0x4F, three times: selector 0x11 takes the page, 0x10 the register, and 0x12
 * the data byte. ReadEcMem and WriteEcMem are Read and Write with the page fixed at 0xC4. The Get
 * methods build their values from those reads and cache the last result for each channel.
 */
using MyNetLibrary.WinRing0;
using System;

namespace Z590Lib.Hardware.LPC
{
  public class EC : ISuperIO
  {
    /// <summary>
    /// Static, so all instances share one lock; a single access spans several port writes, and two
    /// interleaved accesses would leave the wrong page or register selected.
    /// </summary>
    static object _lockEC = new object();
    readonly byte _address;
    /// <summary>
    /// Last result of each Get call per index; voltages and temperatures stay null until first
    /// read, while fans start at 0.
    /// </summary>
    readonly float?[] _voltages;
    readonly float?[] _temperatures;
    readonly float?[] _fans;
    readonly float?[] _controls;

    public EC(byte slaveAddress)
    {
      _address = slaveAddress;
      initialVersion();
      _voltages = new float?[22];
      _temperatures = new float?[3];
      _fans = new float?[8];
      for (int i = 0; i < _fans.Length; i++)
      {
        _fans[i] = 0f;
      }
      _controls = new float?[0];
    }

    /// <summary>
    /// Same steps as Read with the page fixed at 0xC4; being static, it needs no instance but still
    /// takes the shared _lockEC.
    /// </summary>
    public static byte ReadEcMem(byte index)
    {
      lock (_lockEC)
      {
        Ring0.WriteIoPortByte(0x4E, 0x2E);
        Ring0.WriteIoPortByte(0x4F, 0x11);
        Ring0.WriteIoPortByte(0x4E, 0x2F);
        Ring0.WriteIoPortByte(0x4F, 0xC4);

        Ring0.WriteIoPortByte(0x4E, 0x2E);
        Ring0.WriteIoPortByte(0x4F, 0x10);
        Ring0.WriteIoPortByte(0x4E, 0x2F);
        Ring0.WriteIoPortByte(0x4F, index);

        Ring0.WriteIoPortByte(0x4E, 0x2E);
        Ring0.WriteIoPortByte(0x4F, 0x12);
        Ring0.WriteIoPortByte(0x4E, 0x2F);
        return Ring0.ReadIoPortByte(0x4F);
      }
    }

    /// <summary>
    /// Same selection steps as ReadEcMem, but the last step writes data to 0x4F instead of reading
    /// it.
    /// </summary>
    public void WriteEcMem(byte index, byte data)
    {
      lock (_lockEC)
      {
        Ring0.WriteIoPortByte(0x4E, 0x2E);
        Ring0.WriteIoPortByte(0x4F, 0x11);
        Ring0.WriteIoPortByte(0x4E, 0x2F);
        Ring0.WriteIoPortByte(0x4F, 0xC4);

        Ring0.WriteIoPortByte(0x4E, 0x2E);
        Ring0.WriteIoPortByte(0x4F, 0x10);
        Ring0.WriteIoPortByte(0x4E, 0x2F);
        Ring0.WriteIoPortByte(0x4F, index);

        Ring0.WriteIoPortByte(0x4E, 0x2E);
        Ring0.WriteIoPortByte(0x4F, 0x12);
        Ring0.WriteIoPortByte(0x4E, 0x2F);
        Ring0.WriteIoPortByte(0x4F, data);
      }
    }

    #region ISuperIO Implementation
    /// <summary>
    /// High byte comes from 0x51 + 2*index and low byte from 0x50 + 2*index. Example: index 4 reads
    /// 0x59 then 0x58; bytes 0x04 and 0xB0 give 0x04B0 = 1200, cached as 1.2f and returned as 1200.
    /// An index of 22 or more returns 0 without touching the ports.
    /// </summary>
    public int GetVoltage(int index)
    {
      if (index >= _voltages.Length) return 0;

      UInt16 val = 0;
      byte t = 0;
      t = ReadEcMem((byte)(0x51 + index * 2));
      val = t;
      val <<= 8;
      t = ReadEcMem((byte)(0x50 + index * 2));
      val |= t;
      _voltages[index] = val / 1000.0f;
      return val;
    }

    /// <summary>
    /// One byte per channel at 0x7D + index, so indexes 0 to 2 read 0x7D to 0x7F; the raw byte is
    /// both cached and returned.
    /// </summary>
    public int GetTemperature(int index)
    {
      if (index >= _temperatures.Length) return 0;

      UInt16 val = 0;
      val = ReadEcMem((byte)(0x7D + index));
      _temperatures[index] = val;
      return val;
    }

    public int GetFan(int index)
    {
      if (index >= _fans.Length) return 0;

      UInt16 val = 0;
      byte t = 0;
      // For indexes 0 to 7, 2*index+1 fits in the low four bits, so OR-ing it with 0xA0 equals
      // adding it: index 3 reads high byte 0xA7, then low byte 0xA6.
      t = ReadEcMem((byte)(0xA0 | (index * 2 + 1)));
      val = t;
      val <<= 8;
      t = ReadEcMem((byte)(0xA0 + index * 2));
      val |= t;
      _fans[index] = val;
      return val;
    }
    #endregion

    public byte Read(byte page, byte reg)
    {
      lock (_lockEC)
      {
        Ring0.WriteIoPortByte(0x4E, 0x2E);
        Ring0.WriteIoPortByte(0x4F, 0x11);
        Ring0.WriteIoPortByte(0x4E, 0x2F);
        Ring0.WriteIoPortByte(0x4F, page);

        Ring0.WriteIoPortByte(0x4E, 0x2E);
        Ring0.WriteIoPortByte(0x4F, 0x10);
        Ring0.WriteIoPortByte(0x4E, 0x2F);
        Ring0.WriteIoPortByte(0x4F, reg);

        Ring0.WriteIoPortByte(0x4E, 0x2E);
        Ring0.WriteIoPortByte(0x4F, 0x12);
        Ring0.WriteIoPortByte(0x4E, 0x2F);
        return Ring0.ReadIoPortByte(0x4F);
      }
    }

    public void Write(byte page, byte reg, byte data)
    {
      lock (_lockEC)
      {
        Ring0.WriteIoPortByte(0x4E, 0x2E);
        Ring0.WriteIoPortByte(0x4F, 0x11);
        Ring0.WriteIoPortByte(0x4E, 0x2F);
        Ring0.WriteIoPortByte(0x4F, page);

        Ring0.WriteIoPortByte(0x4E, 0x2E);
        Ring0.WriteIoPortByte(0x4F, 0x10);
        Ring0.WriteIoPortByte(0x4E, 0x2F);
        Ring0.WriteIoPortByte(0x4F, reg);

        Ring0.WriteIoPortByte(0x4E, 0x2E);
        Ring0.WriteIoPortByte(0x4F, 0x12);
        Ring0.WriteIoPortByte(0x4E, 0x2F);
        Ring0.WriteIoPortByte(0x4F, data);
      }
    }

    #region Version
    public byte MajorVersion { get; private set; }
    public byte MinorVersion { get; private set; }

    /// <summary>
    /// Runs once from the constructor, so the version properties keep the values read at
    /// construction.
    /// </summary>
    void initialVersion()
    {
      MajorVersion = Read(0xc4, 0x04);
      MinorVersion = Read(0xc4, 0x05);
    }
    #endregion
  }
}
