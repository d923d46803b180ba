/*
 * Sets an output through a single SMBus register byte. Bit 7 picks the direction relative to a
 * reference voltage, and the low seven bits count steps of rOhm*10/1000 mV. SetControlRange
 * precomputes the register byte for every selectable millivolt value through calcOutputReg, and
 * Apply writes the chosen byte. A successful change raises VoltageChanged with the millivolt
 * value. OnVoltageChanged can be subscribed to another source's VoltageChanged, taking half its
 * voltage as the new reference and rebuilding the range. An optional super I/O source is polled
 * every second for monitoring.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Z590Lib.Hardware;
using SMBUS = Z590Lib.Hardware.SMBUS;

namespace X570Lib.Hardware.LPC
{
  internal class UP1816P : IVoltageCtrl
  {
    private SMBUS.SMBUS _smbus;
    private byte _address;
    private byte _out;
    private int _refV;
    private int _rOhm;
    private bool _isSink;
    private string _model;
    private float _monitor;
    private Timer _timer;
    private Range _controlRange;
    private ISuperIO _superIO;
    private int _index;
    private ushort _voltage;

    public UP1816P(string name, byte address, byte regOut, int refV, int rOhm, bool isSink, ISuperIO superIO = null, int index = 0)
    {
      _smbus = SMBUS.SMBUS.Instance;

      this.Name = name;
      this.ControlMode = ControlMode.Default;
      _address = address;
      _out = regOut;

      ushort voltage;
      this.IsInitialized = this.GetVoltage(out voltage);

      _refV = refV;
      _rOhm = rOhm;
      _isSink = isSink;
      // The mainboard model string is read once here and is used only by ReadVoltage.
      this._model = X570Lib.Models.ELeetXCtrl.Instance.Mainboard.MainboardModel;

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
          if (value) timerTick(null, null);
          _timer.Enabled = value;
        }
      }
    }

    public string Monitor
    {
      get { return _monitor.ToString("0.000"); }
    }

    public bool IsOverride
    {
      get { return false; }
    }

    public bool IsOverrideUI { get; set; }

    public string VoltageUI { get; set; }

    public string OffsetUI { get; set; }

    public int VoltageLimit { get; set; }

    public event EventHandler<int> VoltageChanged;

    /// <summary>
    /// Reverse lookup that returns the millivolt key whose register byte equals the cached byte, or
    /// 0 when none matches.
    /// </summary>
    public int GetVoltage()
    {
      int vol = 0;
      var values = _controlRange.values;
      foreach (var key in values.Keys)
      {
        ushort dKey = (ushort)key;
        if (values[dKey] == _voltage)
        {
          vol = dKey;
          break;
        }
      }

      return vol;
    }

    public void OnVoltageChanged(object sender, int e)
    {
      // Halves the sender's millivolts, so 2400 becomes a 1200 reference. The range is rebuilt
      // only when this differs, reusing the stored limits, so SetControlRange must have run
      // before.
      int updateRefV = e / 2;
      if (_refV != updateRefV)
      {
        _refV = updateRefV;
        SetControlRange(_controlRange.min,
          _controlRange.max,
          _controlRange.step,
          _controlRange.defaultVol
          );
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

    public Range GetControlRange(ControlMode controlMode)
    {
      return _controlRange;
    }

    public void SetControlRange(int min, int max, int step, int defaultVol)
    {
      Range mode = new Range { mode = ControlMode.Default, min = min, max = max, step = step, defaultVol = defaultVol };

      int index = 0;
      // When the reference exceeds max, list values are added to the reference; with reference
      // 1200, entry 100 computes the byte for 1300.
      int offset = _refV > max ? _refV : 0;
      List<string> items = new List<string>();
      Dictionary<int, ushort> values = new Dictionary<int, ushort>();
      // A default below min becomes a leading "Default" entry at index 0, keyed by defaultVol.
      if (defaultVol < min)
      {
        items.Add("Default");
        values.Add(defaultVol, (ushort)defaultVol);

        mode.defaultIndex = 0;
        index++;
      }
      for (int v = min; v <= max;)
      {
        float voltage = v / 1000.0f;
        items.Add(voltage.ToString("0.000"));

        ushort value = calcOutputReg(v + offset);
        // calcOutputReg returns 0x80 for a value equal to the reference, meaning zero steps
        // upward, and it is stored as 0x00, the other zero-step encoding.
        if (value == 0x80)
          value = 0x00;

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

      // Sensor 19 gets a fixed addition that depends on the mainboard model.
      if (_index == 19)
        return _superIO.GetVoltage(_index) + (_model == "A577" ? 100 : 20);

      return _superIO.GetVoltage(_index);
    }

    public bool GetVoltage(out ushort voltage)
    {
      voltage = 0;

      byte data = 0;
      if (_smbus.ReadByte(_address, _out, ref data))
      {
        voltage = data;
        _voltage = data;
        return true;
      }

      return false;
    }

    public bool SetVoltage(ushort voltage)
    {
      byte data = (byte)voltage;

      byte cData = 0;
      // When bit 7 must change, only the new direction bit is written first, with zero steps. For
      // example, current 0x05 and target 0x84 write 0x80 and then 0x84. A failed read skips this
      // step.
      if (_smbus.ReadByte(_address, _out, ref cData) && (cData & 0x80) != (data & 0x80))
      {
        cData = (byte)(data & 0x80);
        if (!_smbus.WriteByte(_address, _out, cData))
          return false;
      }
      if (_smbus.WriteByte(_address, _out, data))
      {
        _voltage = voltage;
        return true;
      }

      return false;
    }

    private byte calcOutputReg(int value)
    {
      int type;
      // Direction is 1 without sink and 0 with sink when the value is at or above the reference,
      // and the reverse below it.
      if (value >= _refV)
        type = _isSink ? 0 : 1;
      else
        type = _isSink ? 1 : 0;

      int i = 0;

      // Searches for the step count i whose offset of i*rOhm*10/1000 mV reaches the value. Take no
      // sink, reference 1000 and rOhm 500, which gives 5 mV per step. For 1023 the search stops at
      // i 5, since 1025 is above 1023, and steps back to 4, giving 0x84 for 1020. For 980 it stops
      // at i 4, giving 0x04.
      if (type == 0)
      {
        for (; i < 128; i++)
        {
          if (_isSink)
          {
            if (_refV + (i * _rOhm * 10) / 1000 > value)
            {
              i--;
              break;
            }
          }
          else
          {
            if (_refV - (i * _rOhm * 10) / 1000 <= value)
              break;
          }
        }
      }
      else
      {
        for (; i < 128; i++)
        {
          if (_isSink)
          {
            if (_refV - (i * _rOhm * 10) / 1000 <= value)
              break;
          }
          else
          {
            if (_refV + (i * _rOhm * 10) / 1000 > value)
            {
              i--;
              break;
            }
          }
        }
      }

      // A value out of reach runs the loop to 128, which is clamped to the largest count, 127.
      if (i > 127) i = 127;
      return (byte)((type << 7) + i);
    }

    public bool Apply()
    {
      int vol = 0;
      ushort data = 0;
      // "Default" skips parsing and leaves vol 0 and data 0x00, so zero steps are written.
      if (this.VoltageUI != "Default")
      {
        try
        {
          vol = ((int)(float.Parse(this.VoltageUI) * 1000F));
          data = _controlRange.values[vol];
        }
        catch (Exception)
        {
          return false;
        }
      }

      ushort cur;
      GetVoltage(out cur);

      bool isChange = false;
      // Compared with the byte just read back, so an unchanged selection writes nothing and
      // returns true.
      if (data != _voltage)
        isChange = true;

      bool isSucceed = true;
      if (isChange)
      {
        bool isPause = false;
        if (_timer != null)
        {
          isPause = _timer.Enabled;
          _timer.Stop();
        }

        if (!SetVoltage(data))
          isSucceed = false;
        else
        {
          // Listeners receive millivolts, and only after a successful write.
          VoltageChanged?.Invoke(this, vol);
        }

        if (_timer != null)
          _timer.Enabled = isPause;
      }

      return isSucceed;
    }

    public List<string> GetItems(ControlMode controlMode)
    {
      return _controlRange.items;
    }

    public int GetItemsIndex(ControlMode mode, bool isDefault = false)
    {
      if (isDefault)
        return _controlRange.defaultIndex;

      int index = 0;
      foreach (ushort value in _controlRange.values.Values)
      {
        if (value == _voltage)
          return index;

        index++;
      }

      return _controlRange.defaultIndex;
    }

    public bool IsVoltageIncorrect(ControlMode mode, string vol)
    {
      return false;
    }
  }
}
