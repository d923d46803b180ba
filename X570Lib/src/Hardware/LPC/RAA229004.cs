/*
 * Drives a voltage regulator over SMBus in one of two modes chosen by bits 0x30 of its setting
 * register. With both bits set, it holds an override target read from the target register minus an
 * offset; otherwise it holds a raw adaptive offset value. Apply parses the UI voltage, looks it up
 * in the range for the requested mode, and calls SetVoltage only when the mode or value differs
 * from a fresh GetVoltage read. GetVoltage and SetVoltage keep _voltage and _isOverride as the
 * cached hardware state. An optional super I/O source is polled every second for monitoring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Z590Lib.Hardware;
using SMBUS = Z590Lib.Hardware.SMBUS;

namespace X570Lib.Hardware.LPC
{
  internal class RAA229004 : IVoltageCtrl
  {
    private float _monitor;
    protected Timer _timer;
    private SMBUS.SMBUS _smbus;
    private byte _address;
    private byte _page;
    private ISuperIO _superIO;
    private int _index;
    private ushort _voltage;
    private int _offset;
    /// <summary>
    /// Holds the hardware mode as last read or written, while _isOverrideUI holds the mode
    /// requested for the next Apply.
    /// </summary>
    private bool _isOverride;
    private bool _isOverrideUI;
    /// <summary>
    /// Apply needs entries for both AdaptiveOffset and OverrideTarget, and a missing one makes
    /// Apply return false.
    /// </summary>
    private Dictionary<ControlMode, Range> _controlRanges = new Dictionary<ControlMode, Range>();

    public RAA229004(string name, byte address, byte page, ISuperIO superIO = null, int index = 0, ControlMode mode = ControlMode.Default)
    {
      _smbus = SMBUS.SMBUS.Instance;

      this.Name = name;
      _address = address;
      _page = page;

      ushort voltage;
      this.IsInitialized = this.GetVoltage(out voltage);
      this.ControlMode = mode;

      _superIO = superIO;
      _index = index;
      if (_superIO != null)
      {
        _timer = new Timer(1000);
        _timer.Elapsed += timerTick;
      }
    }

    public event EventHandler<string> MonitorChanged;

    public string Name { get; private set; }

    public bool IsInitialized { get; private set; }

    public bool IsSupportMonitor
    {
      get { return _superIO != null; }
    }

    public bool IsMonitoring
    {
      get { return _timer.Enabled; }
      set
      {
        if (_timer.Enabled != value)
        {
          if (value) timerTick(null, null);
          _timer.Enabled = value;
        }
      }
    }

    public string Monitor
    {
      get { return _monitor.ToString("0.000"); }
    }

    public ControlMode ControlMode { get; private set; }

    public bool IsOverride
    {
      get { return _isOverride; }
    }

    public bool IsOverrideUI
    {
      get { return _isOverrideUI; }
      set { _isOverrideUI = value; }
    }

    public string VoltageUI { get; set; }

    public string OffsetUI { get; set; }

    public int VoltageLimit { get; set; }

    public int Offset
    {
      get { return _offset; }
      set
      {
        _offset = value;
        // The offset only shifts override readings, so an adaptive reading needs no reread.
        if (_isOverride)
        {
          ushort voltage;
          GetVoltage(out voltage);
        }
      }
    }

    private void timerTick(object sender, EventArgs e)
    {
      if (_superIO == null)
      {
        _timer.Stop();
        return;
      }

      float voltage = ReadVoltage() / 1000.0f;
      if (voltage != _monitor)
      {
        _monitor = voltage;
        MonitorChanged?.Invoke(this, this.Monitor);
      }
    }

    public int ReadVoltage()
    {
      if (_superIO == null)
        return 0;

      return _superIO.GetVoltage(_index);
    }

    public bool GetVoltage(out ushort voltage)
    {
      voltage = 0;

      if (_smbus.WriteByte(_address, (byte)ISL_Base.REG.Page, _page))
      {
        ushort data = 0;
        if (_smbus.ReadWord(_address, (byte)ISL_Base.REG.Setting, ref data))
        {
          // Both bits must be set, so setting 0x0031 reads as override and 0x0010 as adaptive.
          _isOverride = (data & 0x30) == 0x30;

          ushort adp = 0;
          if (_isOverride)
          {
            if (_smbus.ReadWord(_address, (byte)ISL_Base.REG.Target, ref adp))
            {
              voltage = (ushort)(adp - _offset);
              _voltage = voltage;
              return true;
            }
          }
          else
          {
            if (_smbus.ReadWord(_address, (byte)ISL_Base.REG.Offset, ref adp))
            {
              // Adaptive values are returned raw, without subtracting the offset.
              voltage = adp;
              _voltage = voltage;
              return true;
            }
          }
        }
      }

      return false;
    }

    public bool SetVoltage(ushort voltage)
    {
      bool isSucceed = false;
      ushort data = 0;
      if (_smbus.WriteByte(_address, (byte)ISL_Base.REG.Page, _page))
      {
        // First writes 0x0A to the offset register and clears both mode bits, so every change
        // passes through the same non-override state. If any of these steps fails, nothing else is
        // written.
        if (_smbus.WriteWord(_address, (byte)ISL_Base.REG.Offset, 0x0A) && _smbus.ReadWord(_address, (byte)ISL_Base.REG.Setting, ref data))
        {
          data = (ushort)(data & ~0x30);
          if (_smbus.WriteWord(_address, (byte)ISL_Base.REG.Setting, data))
            isSucceed = true;
        }
        if (!isSucceed) return false;

        if (_isOverrideUI)
        {
          // Adds the offset that GetVoltage subtracts, so voltage 1200 with offset 50 writes 1250,
          // which reads back as 1200. The offset register is then zeroed and both mode bits are
          // set.
          ushort adp = (ushort)(voltage + _offset);
          if (_smbus.WriteWord(_address, (byte)ISL_Base.REG.Target, adp) && _smbus.WriteWord(_address, (byte)ISL_Base.REG.Offset, 0x00) && _smbus.ReadWord(_address, (byte)ISL_Base.REG.Setting, ref data))
          {
            data = (ushort)(data | 0x30);
            if (_smbus.WriteWord(_address, (byte)ISL_Base.REG.Setting, data))
            {
              // The cache changes only after the final register write succeeds.
              _voltage = voltage;
              _isOverride = true;
              return true;
            }
          }
        }
        else
        {
          if (_smbus.WriteWord(_address, (byte)ISL_Base.REG.Offset, voltage) && _smbus.ReadWord(_address, (byte)ISL_Base.REG.Setting, ref data))
          {
            // Leaves only bit 0x10 of the pair set, which GetVoltage reads as adaptive mode.
            data = (ushort)(data & ~0x30);
            data = (ushort)(data | 0x10);
            if (_smbus.WriteWord(_address, (byte)ISL_Base.REG.Setting, data))
            {
              _voltage = voltage;
              _isOverride = false;
              return true;
            }
          }
        }
      }

      return false;
    }

    public Range GetControlRange(ControlMode controlMode)
    {
      // An unknown mode yields a new Range whose items are null, and GetItemsIndex answers that
      // with 0.
      if (_controlRanges.Keys.Contains(controlMode))
        return _controlRanges[controlMode];

      return new Range();
    }

    /// <summary>
    /// Builds the same millivolt list as ISL_Base.SetControlRange and replaces any range already
    /// stored for controlMode.
    /// </summary>
    public void SetControlRange(ControlMode controlMode, int min, int max, int step, int defaultVol)
    {
      Range mode = new Range { mode = ControlMode.Default, min = min, max = max, step = step, defaultVol = defaultVol };

      int index = 0;
      List<string> items = new List<string>();
      Dictionary<int, ushort> values = new Dictionary<int, ushort>();
      for (int v = min; v <= max;)
      {
        float voltage = v / 1000.0f;
        items.Add(voltage.ToString("0.000"));

        ushort value = (ushort)v;
        values.Add(v, value);

        if (defaultVol == v)
          mode.defaultIndex = index;

        index++;
        v += step;
      }

      mode.items = items;
      mode.values = values;

      if (_controlRanges.Keys.Contains(controlMode))
        _controlRanges[controlMode] = mode;
      else
        _controlRanges.Add(controlMode, mode);
    }

    public bool Apply()
    {
      int vol;
      ushort data;
      try
      {
        // VoltageUI is in volts, so "1.250" becomes 1250 mV, which must be a key of the selected
        // range. A parse failure, a missing range or an unlisted value all return false before any
        // write.
        vol = ((int)(float.Parse(this.VoltageUI) * 1000F));
        Range cutrrentRange;
        if (!IsOverrideUI)
          cutrrentRange = _controlRanges[ControlMode.AdaptiveOffset];
        else
          cutrrentRange = _controlRanges[ControlMode.OverrideTarget];

        data = cutrrentRange.values[vol];
      }
      catch (Exception)
      {
        return false;
      }

      ushort cur;
      // Refreshes _isOverride and _voltage so the comparison below uses the current hardware
      // state.
      GetVoltage(out cur);

      bool isChange = false;
      // A mode switch forces a write even when the value is unchanged.
      if (this.IsOverrideUI != _isOverride)
        isChange = true;
      else
      {
        if (data != _voltage)
          isChange = true;
      }

      bool isSucceed = true;

      if (isChange)
      {
        // Monitoring is paused during the register writes and restored to its previous state
        // afterwards; when nothing changes, the result is true.
        bool isPause = false;
        if (_timer != null)
        {
          isPause = _timer.Enabled;
          _timer.Stop();
        }

        if (!SetVoltage(data))
        {
          isSucceed = false;
        }

        if (_timer != null)
          _timer.Enabled = isPause;
      }

      return isSucceed;
    }

    public List<string> GetItems(ControlMode controlMode)
    {
      Range mode = this.GetControlRange(controlMode);
      return mode.items;
    }

    public int GetItemsIndex(ControlMode mode, bool isDefault = false)
    {
      Range controlRange = this.GetControlRange(mode);
      if (controlRange.items == null)
        return 0;

      // Only a mode matching the hardware mode can locate the cached value; the other mode shows
      // its default.
      bool isMatch = ((_isOverride && mode == ControlMode.OverrideTarget) || (!_isOverride && mode == ControlMode.AdaptiveOffset)) ? true : false;

      if (isDefault || !isMatch)
        return controlRange.defaultIndex;

      int index = 0;
      foreach (ushort value in controlRange.values.Values)
      {
        if (value == _voltage)
          return index;

        index++;
      }

      return controlRange.defaultIndex;
    }

    public bool IsVoltageIncorrect(ControlMode mode, string vol)
    {
      return false;
    }
  }
}
