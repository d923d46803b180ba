/*
 * Reads a voltage regulator's target value over SMBus by selecting a register page and reading a
 * word, minus a configurable offset. It also builds a list of selectable millivolt values for
 * display. When a super I/O source is supplied, a one-second timer polls it and raises
 * MonitorChanged with the reading in volts whenever it changes. GetVoltage caches the last
 * reading, which GetItemsIndex uses to find the current list position.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Z590Lib.Hardware;
using SMBUS = Z590Lib.Hardware.SMBUS;

namespace X570Lib.Hardware.LPC
{
  internal class ISL_Base
  {
    public enum REG : int
    {
      Page = 0x00,
      Target = 0x21,
      Offset = 0x23,
      Setting = 0xF0
    }

    protected SMBUS.SMBUS _smbus;
    protected byte _address;
    protected byte _page;
    private float _monitor;
    protected Timer _timer;
    protected Range _controlRange;
    private bool _isNoDefault;
    private ISuperIO _superIO;
    private int _index;
    protected ushort _voltage;
    protected int _offset;

    public ISL_Base(string name, byte address, byte page, ISuperIO superIO = null, int index = 0, ControlMode mode = ControlMode.Default)
    {
      _smbus = SMBUS.SMBUS.Instance;

      this.Name = name;
      _address = address;
      _page = page;

      ushort voltage;
      // True only when both the page write and the target read succeed; it runs before the super
      // I/O is stored, so it depends on SMBus alone.
      this.IsInitialized = this.GetVoltage(out voltage);
      this.ControlMode = mode;

      _superIO = superIO;
      _index = index;
      if (_superIO != null)
      {
        // The timer is created stopped and is started through IsMonitoring; Elapsed runs on a
        // thread-pool thread.
        _timer = new Timer(1000);
        _timer.Elapsed += timerTick;
      }
    }

    public event EventHandler<string> MonitorChanged;

    public string Name { get; private set; }

    public bool IsInitialized { get; private set; }

    public ControlMode ControlMode { get; private set; }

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
          // An immediate tick refreshes Monitor before the first interval elapses.
          if (value) timerTick(null, null);
          _timer.Enabled = value;
        }
      }
    }

    public string Monitor
    {
      get { return _monitor.ToString("0.000"); }
    }

    public string VoltageUI { get; set; }

    public string OffsetUI { get; set; }

    public int VoltageLimit { get; set; }

    public int Offset
    {
      get { return _offset; }
      set
      {
        // Rereads so the cached voltage uses the new offset; for example, register 1250 with
        // offset 50 caches 1200.
        _offset = value;
        ushort voltage;
        GetVoltage(out voltage);
      }
    }

    private void timerTick(object sender, EventArgs e)
    {
      if (_superIO == null)
      {
        _timer.Stop();
        return;
      }

      // ReadVoltage gives millivolts, so dividing by 1000 yields volts, and the event fires only
      // when the value changes.
      float voltage = ReadVoltage() / 1000.0f;
      if (voltage != _monitor)
      {
        _monitor = voltage;
        MonitorChanged?.Invoke(this, this.Monitor);
      }
    }

    public Range GetControlRange(ControlMode controlMode)
    {
      return _controlRange;
    }

    public void SetControlRange(int min, int max, int step, int defaultVol)
    {
      Range mode = new Range { mode = ControlMode.Default, min = min, max = max, step = step, defaultVol = defaultVol };

      // A negative default marks the range as having none, so GetItemsIndex skips the default
      // shortcut.
      if (defaultVol < 0)
      {
        _isNoDefault = true;
        mode.defaultIndex = 0;
      }

      int index = 0;
      List<string> items = new List<string>();
      Dictionary<int, ushort> values = new Dictionary<int, ushort>();
      // Walks from min to max in step increments, and step must be positive for the loop to end.
      // With min 1000, max 1100 and step 50 the items are 1.000, 1.050 and 1.100, and defaultVol
      // 1050 sets defaultIndex 1.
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

      _controlRange = mode;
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

      // The page must be selected first because the target register is read within that page.
      if (_smbus.WriteByte(_address, (byte)REG.Page, _page))
      {
        ushort data = 0;
        if (_smbus.ReadWord(_address, (byte)REG.Target, ref data))
        {
          // A reading smaller than the offset wraps around in the ushort cast.
          voltage = (ushort)(data - _offset);
          _voltage = voltage;

          return true;
        }
      }

      return false;
    }

    public bool IsVoltageIncorrect(ControlMode mode, string vol)
    {
      return false;
    }

    public List<string> GetItems(ControlMode controlMode)
    {
      return _controlRange.items;
    }

    public int GetItemsIndex(ControlMode mode, bool isDefault = false)
    {
      if (isDefault && !_isNoDefault)
        return _controlRange.defaultIndex;

      int index = 0;
      // Returns the position of the first value equal to the cached reading, or defaultIndex when
      // none matches.
      foreach (ushort value in _controlRange.values.Values)
      {
        if (value == _voltage)
          return index;

        index++;
      }

      return _controlRange.defaultIndex;
    }
  }
}
