/*
 * Models the Z590 mainboards. MainboardZ590 maps the SMBIOS board name to a model code, and
 * CreateSuperIO then wraps the EC-backed ISuperIO in either SuperIOE597 or SuperIOE599. Each
 * wrapper fixes a set of voltage, temperature and fan monitors keyed by channel index. It also
 * builds a list of the voltage regulators that initialize, taking each control range from SMBIOS
 * data when present and from built-in numbers otherwise. Update copies fresh readings from the
 * ISuperIO into the monitors, and profiles are saved and loaded as "Name=value" lines matched to
 * the voltage controls by name.
 */
using MyNetLibrary;
using System;
using System.Collections.Generic;
using Z590Lib.Hardware.LPC;
using Z590Lib.Hardware.CPU;
using Z590Lib.Models;

namespace Z590Lib.Hardware.Mainboard
{
  /// <summary>
  /// Board wrapper for the E597 model; the constructor builds the monitors first and the voltage
  /// controls last, and the lists do not change after construction.
  /// </summary>
  internal class SuperIOE597 : IHardware, ISuperIOmain
  {
    readonly ISuperIO _superIO;
    readonly SMBIOS _smbios;
    readonly List<Monitor> _voltages = new List<Monitor>();
    readonly List<Monitor> _temperatures = new List<Monitor>();
    readonly List<Monitor> _fans = new List<Monitor>();

    public SuperIOE597(ISuperIO superIO)
    {
      _superIO = superIO;
      // Taken before the create methods run, because createVoltageCtrl reads its SystemInfos and
      // IsExtremeOCMode.
      _smbios = SMBIOS.Instance;
      createVoltageMonitors();
      createTempMonitors();
      createFanMonitors();
      createVoltageCtrl();
    }

    public List<IVoltageCtrl> VoltageControls { get; private set; }

    public List<Monitor> VoltageMonitors => _voltages;

    public List<Monitor> TemperatureMonitors => _temperatures;

    public List<Monitor> FanMonitors => _fans;

    void createVoltageMonitors()
    {
      // The second argument is the channel index passed to ISuperIO.GetVoltage, so these monitors
      // read channels 4, 6 and 7.
      _voltages.Add(new Monitor("VCC", 4, MonitorType.Voltage));
      _voltages.Add(new Monitor("+12V", 6, MonitorType.Voltage));
      _voltages.Add(new Monitor("VCC3", 7, MonitorType.Voltage));
    }

    void createTempMonitors()
    {
      _temperatures.Add(new Monitor("CPU Temperature", 0, MonitorType.Temperature));
      _temperatures.Add(new Monitor("PWM Temperature", 1, MonitorType.Temperature));
      _temperatures.Add(new Monitor("SYS Temperature", 2, MonitorType.Temperature));
    }

    void createFanMonitors()
    {
      // List order differs from channel order: SYS_FAN1 (channel 3) and SYS_FAN2 (channel 7) are
      // added last, so code walking the list reaches them after PUMP_FAN.
      _fans.Add(new Monitor("CPU_FAN1", 0, MonitorType.Fan));
      _fans.Add(new Monitor("CPU_FAN2", 1, MonitorType.Fan));
      _fans.Add(new Monitor("CHA_FAN", 2, MonitorType.Fan));
      _fans.Add(new Monitor("PWR_FAN", 4, MonitorType.Fan));
      _fans.Add(new Monitor("AUX_FAN", 5, MonitorType.Fan));
      _fans.Add(new Monitor("PUMP_FAN", 6, MonitorType.Fan));

      _fans.Add(new Monitor("SYS_FAN1", 3, MonitorType.Fan));
      _fans.Add(new Monitor("SYS_FAN2", 7, MonitorType.Fan));
    }

    /// <summary>
    /// A regulator is added only if IsInitialized is true, so VoltageControls can hold fewer
    /// entries than there are candidates. SetControlRange takes min, max, step and default in that
    /// order. The SMBIOS entry for the matching SystemInfoMode is used when present; otherwise the
    /// built-in fallback applies, with a higher maximum in extreme OC mode.
    /// </summary>
    void createVoltageCtrl()
    {
      VoltageControls = new List<IVoltageCtrl>();
      var infos = _smbios.SystemInfos;
      var cpu = ELeetXCtrl.Instance.CPU;
            
      var vsa = new ISL69269("VSA", 202, 0, _superIO, 8, ControlMode.Default);

      if (vsa.IsInitialized)
      {
        var si = SMBIOS.SystemInfoMode.VSA;

        if (infos.ContainsKey(si))
        {
          var info = infos[si];
          vsa.SetControlRange(info.Min, info.Max, 1, info.Default);
        }
        else
        {
          // Example: with no SMBIOS entry, the VSA range is 800 to 1550 with step 1 and default
          // 1050, or 800 to 1650 in extreme OC mode.
          vsa.SetControlRange(800, _smbios.IsExtremeOCMode ? 1650 : 1550, 1, 1050);
        }

        VoltageControls.Add(vsa);
      }

      var up1816p = new UP1816P("DIMM Voltage", 32, 1, 1200, 2490, true, _superIO, 3);

      if (up1816p.IsInitialized)
      {
        var si = SMBIOS.SystemInfoMode.DIMMVoltage0;

        if (infos.ContainsKey(si))
        {
          var info = infos[si];
          up1816p.SetControlRange(info.Min, info.Max, 25, info.Default);
        }
        else
        {
          up1816p.SetControlRange(1000, _smbios.IsExtremeOCMode ? 2300 : 1600, 25, 1200);
        }

        VoltageControls.Add(up1816p);
      }

      // The VCCIO default depends on the CPU: 950 for Comet Lake and 1050 otherwise. The fallback
      // range also starts at this value.
      int defaultVal = cpu.SupportMicroArchitecture == MicroArchitecture.CometLake ? 950 : 1050;

      up1816p = new UP1816P("VCCIO", 32, 3, defaultVal, 2490, true, _superIO, 9);

      if (up1816p.IsInitialized)
      {
        var si = SMBIOS.SystemInfoMode.VCCIO;

        if (infos.ContainsKey(si))
        {
          var info = infos[si];
          up1816p.SetControlRange(info.Min, info.Max, 25, info.Default);
        }
        else
        {
          up1816p.SetControlRange(defaultVal, _smbios.IsExtremeOCMode ? 1650 : 1550, 25, defaultVal);
        }

        VoltageControls.Add(up1816p);
      }

      // The VCCPLL control is created only for Comet Lake CPUs; on any other CPU it never appears
      // in VoltageControls.
      if (cpu.SupportMicroArchitecture == MicroArchitecture.CometLake)
      {
        up1816p = new UP1816P("VCCPLL", 42, 1, 1050, 2490, false,_superIO, 11);

        if (up1816p.IsInitialized)
        {
          var si = SMBIOS.SystemInfoMode.VCCPLL;

          if (infos.ContainsKey(si))
          {
            var info = infos[si];
            up1816p.SetControlRange(info.Min, info.Max, 25, info.Default);
          }
          else
          {
            up1816p.SetControlRange(1000, _smbios.IsExtremeOCMode ? 2500 : 1400, 25, 1050);
          }

          VoltageControls.Add(up1816p);
        }
      }

      up1816p = new UP1816P("VCCPLL_OC", 42, 2, 1200, 2490, true, _superIO, 12);

      if (up1816p.IsInitialized)
      {
        var si = SMBIOS.SystemInfoMode.VCCPLL_OC;

        if (infos.ContainsKey(si))
        {
          var info = infos[si];
          up1816p.SetControlRange(info.Min, info.Max, 25, info.Default);
        }
        else
        {
          up1816p.SetControlRange(1200, _smbios.IsExtremeOCMode ? 2400 : 1400, 25, 1200);
        }

        VoltageControls.Add(up1816p);
      }

      up1816p = new UP1816P("VCCST", 42, 3, 1050, 2490, true, _superIO, 10);

      if (up1816p.IsInitialized)
      {
        var si = SMBIOS.SystemInfoMode.VCCST;

        if (infos.ContainsKey(si))
        {
          var info = infos[si];
          up1816p.SetControlRange(info.Min, info.Max, 25, info.Default);
        }
        else
        {
          up1816p.SetControlRange(1000, _smbios.IsExtremeOCMode ? 1550 : 1200, 25, 1050);
        }

        VoltageControls.Add(up1816p);
      }

      up1816p = new UP1816P("VCCIO AUX", 34, 1, 1000, 2490, true, _superIO, 14);

      if (up1816p.IsInitialized)
      {
        var si = SMBIOS.SystemInfoMode.VCCIO_AUX;

        if (infos.ContainsKey(si))
        {
          var info = infos[si];
          up1816p.SetControlRange(info.Min, info.Max, 25, info.Default);
        }
        else
        {
          up1816p.SetControlRange(900, _smbios.IsExtremeOCMode ? 1650 : 1550, 25, 1050);
        }

        VoltageControls.Add(up1816p);
      }

      up1816p = new UP1816P("VCCSTG", 34, 2, 1050, 2490, false, null, 0);

      if (up1816p.IsInitialized)
      {
        var si = SMBIOS.SystemInfoMode.VCCSTG;

        if (infos.ContainsKey(si))
        {
          var info = infos[si];
          up1816p.SetControlRange(info.Min, info.Max, 25, info.Default);
        }
        else
        {
          up1816p.SetControlRange(900, _smbios.IsExtremeOCMode ? 1700 : 1300, 25, 1050);
        }

        VoltageControls.Add(up1816p);
      }

      up1816p = new UP1816P("PCH Voltage", 34, 3, 1800, 2490, true, _superIO, 5);

      if (up1816p.IsInitialized)
      {
        var si = SMBIOS.SystemInfoMode.PCHVoltage;

        if (infos.ContainsKey(si))
        {
          var info = infos[si];
          up1816p.SetControlRange(info.Min, info.Max, 25, info.Default);
        }
        else
        {
          up1816p.SetControlRange(1800, _smbios.IsExtremeOCMode ? 2300 : 2000, 25, 1800);
        }

        VoltageControls.Add(up1816p);
      }
    }

    /// <summary>
    /// Voltage readings come in thousandths and are divided by 1000, so a raw 1200 becomes 1.2.
    /// Temperatures and fans are stored as returned. Any other MonitorType changes nothing.
    /// </summary>
    public void UpdateMonitor(MonitorType type)
    {
      switch (type)
      {
        case MonitorType.Voltage:
          foreach (var item in _voltages)
          {
            item.Value = _superIO.GetVoltage(item.Index) / 1000.0f;
          }
          break;
        case MonitorType.Temperature:
          foreach (var item in _temperatures)
          {
            item.Value = _superIO.GetTemperature(item.Index);
          }
          break;
        case MonitorType.Fan:
          foreach (var item in _fans)
          {
            item.Value = _superIO.GetFan(item.Index);
          }
          break;
      }
    }

    public string Name => "SuperIO597";

    public HardwareType HardwareType => HardwareType.SuperIO;

    /// <summary>
    /// Returns a new empty array on each access; this wrapper has no children.
    /// </summary>
    public IHardware[] SubHardware => new IHardware[] { };

    public void Close()
    {
    }

    /// <summary>
    /// Reads voltages, then temperatures, then fans; each reading goes through ISuperIO, so one
    /// call issues many port sequences.
    /// </summary>
    public void Update()
    {
      UpdateMonitor(MonitorType.Voltage);
      UpdateMonitor(MonitorType.Temperature);
      UpdateMonitor(MonitorType.Fan);
    }
  }

  
  /// <summary>
  /// Board wrapper used for E599 and for any product name not mapped to E597; it has the same
  /// structure as SuperIOE597 but different regulators, channel indexes and fan names.
  /// </summary>
  internal class SuperIOE599: IHardware, ISuperIOmain
  {
    readonly ISuperIO _superIO;
    readonly SMBIOS _smbios;
    readonly List<Monitor> _voltages = new List<Monitor>();
    readonly List<Monitor> _temperatures = new List<Monitor>();
    readonly List<Monitor> _fans = new List<Monitor>();

    public SuperIOE599(ISuperIO superIO)
    {
      _superIO = superIO;
      _smbios = SMBIOS.Instance;
      createVoltageMonitors();
      createTempMonitors();
      createFanMonitors();
      createVoltageCtrl();
    }

    public List<IVoltageCtrl> VoltageControls { get; private set; }

    public List<Monitor> VoltageMonitors => _voltages;

    public List<Monitor> TemperatureMonitors => _temperatures;

    public List<Monitor> FanMonitors => _fans;

    void createVoltageMonitors()
    {
      _voltages.Add(new Monitor("VCC", 4, MonitorType.Voltage));
      _voltages.Add(new Monitor("+12V", 6, MonitorType.Voltage));
      _voltages.Add(new Monitor("VCC3", 7, MonitorType.Voltage));
    }

    void createTempMonitors()
    {
      _temperatures.Add(new Monitor("CPU Temperature", 0, MonitorType.Temperature));
      _temperatures.Add(new Monitor("PWM Temperature", 1, MonitorType.Temperature));
      _temperatures.Add(new Monitor("SYS Temperature", 2, MonitorType.Temperature));
    }

    void createFanMonitors()
    {
      // Unlike the E597 list, fans are added here in channel order 0 to 7.
      _fans.Add(new Monitor("CPU_FAN1", 0, MonitorType.Fan));
      _fans.Add(new Monitor("CPU_FAN2", 1, MonitorType.Fan));
      _fans.Add(new Monitor("CHA_FAN", 2, MonitorType.Fan));
      _fans.Add(new Monitor("SYS_FAN", 3, MonitorType.Fan));
      _fans.Add(new Monitor("PWR_FAN", 4, MonitorType.Fan));
      _fans.Add(new Monitor("AUX_FAN", 5, MonitorType.Fan));
      _fans.Add(new Monitor("PUMP1", 6, MonitorType.Fan));
      _fans.Add(new Monitor("PUMP2", 7, MonitorType.Fan));
    }

    void createVoltageCtrl()
    {
      VoltageControls = new List<IVoltageCtrl>();
      var infos = _smbios.SystemInfos;
      var cpu = ELeetXCtrl.Instance.CPU;

      var vsa = new ISL69269("VSA", 202, 0, _superIO, 8, ControlMode.Default);

      if (vsa.IsInitialized)
      {
        var si = SMBIOS.SystemInfoMode.VSA;

        if (infos.ContainsKey(si))
        {
          var info = infos[si];
          vsa.SetControlRange(info.Min, info.Max, 1, info.Default);
        }
        else
        {
          vsa.SetControlRange(800, _smbios.IsExtremeOCMode ? 1650 : 1550, 1, 1050);
        }
        // Offset is set only after the range, and only when the part initialized; the value
        // differs per control (45 here, 25 for DIMM, 2 for VCCIO AUX).
        vsa.Offset = 45;
        VoltageControls.Add(vsa);
      }

      // On this board, DIMM voltage uses an ISL69138 stepped by 1, where the E597 uses a UP1816P
      // stepped by 25.
      var isl69138 = new ISL69138("DIMM Voltage", 198, 0, _superIO, 3, ControlMode.Default);

      if (isl69138.IsInitialized)
      {
        var si = SMBIOS.SystemInfoMode.DIMMVoltage0;

        if (infos.ContainsKey(si))
        {
          var info = infos[si];
          isl69138.SetControlRange(info.Min, info.Max, 1, info.Default);
        }
        else
        {
          isl69138.SetControlRange(1000, _smbios.IsExtremeOCMode ? 2300 : 1600, 1, 1200);
        }
        isl69138.Offset = 25;
        VoltageControls.Add(isl69138);
      }

      int defaultVal = cpu.SupportMicroArchitecture == MicroArchitecture.CometLake ? 950 : 1050;
      var up1816p = new UP1816P("VCCIO", 36, 2, defaultVal, 2490, true, _superIO, 9);

      if (up1816p.IsInitialized)
      {
        var si = SMBIOS.SystemInfoMode.VCCIO;

        if (infos.ContainsKey(si))
        {
          var info = infos[si];
          up1816p.SetControlRange(info.Min, info.Max, 25, info.Default);
        }
        else
        {
          up1816p.SetControlRange(defaultVal, _smbios.IsExtremeOCMode ? 1650 : 1550, 25, defaultVal);
        }

        VoltageControls.Add(up1816p);
      }

      if (cpu.SupportMicroArchitecture == MicroArchitecture.CometLake)
      {
        up1816p = new UP1816P("VCCPLL", 42, 1, 1050, 2490, false, _superIO, 11);

        if (up1816p.IsInitialized)
        {
          var si = SMBIOS.SystemInfoMode.VCCPLL;

          if (infos.ContainsKey(si))
          {
            var info = infos[si];
            up1816p.SetControlRange(info.Min, info.Max, 25, info.Default);
          }
          else
          {
            up1816p.SetControlRange(1000, _smbios.IsExtremeOCMode ? 2500 : 1400, 25, 1050);
          }

          VoltageControls.Add(up1816p);
        }
      }

      up1816p = new UP1816P("VCCPLL_OC", 42, 2, 1200, 2490, true, _superIO, 12);

      if (up1816p.IsInitialized)
      {
        var si = SMBIOS.SystemInfoMode.VCCPLL_OC;

        if (infos.ContainsKey(si))
        {
          var info = infos[si];
          up1816p.SetControlRange(info.Min, info.Max, 25, info.Default);
        }
        else
        {
          up1816p.SetControlRange(1200, _smbios.IsExtremeOCMode ? 2400 : 1400, 25, 1200);
        }

        VoltageControls.Add(up1816p);
      }

      // VCCST limits depend on the board version: "1.0.0" gets a maximum of 2490 and a step of 25,
      // and every other version gets 1070 and 10. The chosen step applies to both the SMBIOS range
      // and the fallback range.
      int max = 1070, step = 10;

      if (_smbios.Board.Version == "1.0.0")
      {
        max = 2490;
        step = 25;
      }

      up1816p = new UP1816P("VCCST", 42, 3, 1050, max, true, _superIO, 10);

      if (up1816p.IsInitialized)
      {
        var si = SMBIOS.SystemInfoMode.VCCST;

        if (infos.ContainsKey(si))
        {
          var info = infos[si];
          up1816p.SetControlRange(info.Min, info.Max, step, info.Default);
        }
        else
        {
          up1816p.SetControlRange(1000, _smbios.IsExtremeOCMode ? 1550 : 1200, step, 1050);
        }

        VoltageControls.Add(up1816p);
      }

      up1816p = new UP1816P("VCCIO AUX", 32, 1, 1000, 2490, true, _superIO, 18);

      if (up1816p.IsInitialized)
      {
        var si = SMBIOS.SystemInfoMode.VCCIO_AUX;

        if (infos.ContainsKey(si))
        {
          var info = infos[si];
          up1816p.SetControlRange(info.Min, info.Max, 25, info.Default);
        }
        else
        {
          up1816p.SetControlRange(900, _smbios.IsExtremeOCMode ? 1650 : 1550, 25, 1050);
        }
        up1816p.Offset = 2;

        VoltageControls.Add(up1816p);
      }

      up1816p = new UP1816P("VCCSTG", 32, 3, 1050, 2490, false, _superIO, 19);

      if (up1816p.IsInitialized)
      {
        var si = SMBIOS.SystemInfoMode.VCCSTG;

        if (infos.ContainsKey(si))
        {
          var info = infos[si];
          up1816p.SetControlRange(info.Min, info.Max, 25, info.Default);
        }
        else
        {
          up1816p.SetControlRange(900, _smbios.IsExtremeOCMode ? 1700 : 1300, 25, 1050);
        }

        VoltageControls.Add(up1816p);
      }

      up1816p = new UP1816P("PCH Voltage", 34, 1, 1800, 2490, true, _superIO, 5);

      if (up1816p.IsInitialized)
      {
        var si = SMBIOS.SystemInfoMode.PCHVoltage;

        if (infos.ContainsKey(si))
        {
          var info = infos[si];
          up1816p.SetControlRange(info.Min, info.Max, 25, info.Default);
        }
        else
        {
          up1816p.SetControlRange(1800, _smbios.IsExtremeOCMode ? 2300 : 2000, 25, 1800);
        }

        VoltageControls.Add(up1816p);
      }
    }

    public void UpdateMonitor(MonitorType type)
    {
      switch (type)
      {
        case MonitorType.Voltage:
          foreach (var item in _voltages)
          {
            item.Value = _superIO.GetVoltage(item.Index) / 1000.0f;
          }
          break;
        case MonitorType.Temperature:
          foreach (var item in _temperatures)
          {
            item.Value = _superIO.GetTemperature(item.Index);
          }
          break;
        case MonitorType.Fan:
          foreach (var item in _fans)
          {
            item.Value = _superIO.GetFan(item.Index);
          }
          break;
      }
    }

    public string Name => "SuperIO599";

    public HardwareType HardwareType => HardwareType.SuperIO;

    public IHardware[] SubHardware => new IHardware[] { };

    public void Close()
    {
    }

    public void Update()
    {
      UpdateMonitor(MonitorType.Voltage);
      UpdateMonitor(MonitorType.Temperature);
      UpdateMonitor(MonitorType.Fan);
    }
  }


  /// <summary>
  /// The constructor only resolves the model. CreateSuperIO must run before SuperIO, SuperIOmain,
  /// SubHardware, Load or Save are used, because they read fields that it sets.
  /// </summary>
  internal class MainboardZ590 : IHardware, IMainboard, IProfile
  {
    SMBIOS _smbios;
    LPCIO_EC _lpcio;
    string _model;
    ProfileSetting.ProfileType _profileType;
    IHardware[] _superIOHardware;

    public MainboardZ590()
    {
      _smbios = SMBIOS.Instance;
      _model = getModel();
      Name = _model;
    }

    /// <summary>
    /// An unlisted product name yields "Z590", which CreateSuperIO handles the same way as E599.
    /// </summary>
    string getModel()
    {
      switch (_smbios.Board.ProductName)
      {
        case "Z590 DARK":
        case "Z590 DARK WIFI":
          return "E599";
        case "Z590 FTW":
        case "Z590 FTW WIFI":
          return "E597";
        default:
          return "Z590";
      }
    }

    public void CreateSuperIO()
    {
      _lpcio = new LPCIO_EC();
      var sio = _lpcio.SuperIO;

      if (_model == "E597")
      {
        SuperIOmain = new SuperIOE597(sio);
      }
      else
      {
        SuperIOmain = new SuperIOE599(sio);
      }

      // SubHardware exposes only the one wrapper created above.
      _superIOHardware = new IHardware[] { SuperIOmain as IHardware };
    }

    public string MainboardModel => _model;

    /// <summary>
    /// Reads through _lpcio, which stays null until CreateSuperIO runs.
    /// </summary>
    public ISuperIO SuperIO => _lpcio.SuperIO;

    public ISuperIOmain SuperIOmain { get; private set; }

    /// <summary>
    /// Filled on the first access where Type is still null, with the model code and an empty
    /// conditions list.
    /// </summary>
    public ProfileSetting.ProfileType ProfileType
    {
      get
      {
        if (_profileType.Type == null)
        {
          _profileType.Type = _model;
          _profileType.Conditions = new List<string>();
        }

        return _profileType;
      }
    }

    /// <summary>
    /// Each entry is split on '='. An entry without '=' throws when index 1 is read, a repeated
    /// name throws from Dictionary.Add, and any text after a second '=' is dropped. Names that
    /// match no control are ignored, and controls with no entry keep their current value.
    /// </summary>
    public void Load(List<string> profile)
    {
      Dictionary<string, string> controls = new Dictionary<string, string>();

      foreach (var item in profile)
      {
        var strSplit = item.Split('=');
        controls.Add(strSplit[0], strSplit[1]);
      }

      foreach (var item in SuperIOmain.VoltageControls)
      {
        if (controls.ContainsKey(item.Name))
        {
          item.VoltageUI = controls[item.Name];
        }
      }
    }

    /// <summary>
    /// Writes one line per voltage control: its name, '=', and the item at the index GetItemsIndex
    /// returns for the default mode. For example, a control named VCCIO gives a line starting
    /// "VCCIO=".
    /// </summary>
    public void Save(out List<string> profile)
    {
      profile = new List<string>();

      foreach (var item in SuperIOmain.VoltageControls)
      {
        var strItem = item.Name + "=";
        var items = item.GetItems(ControlMode.Default);
        var index = item.GetItemsIndex(ControlMode.Default, false);
        strItem += items[index];

        profile.Add(strItem);
      }
    }

    #region IHardware Implementation
    public string Name { get; set; }

    public HardwareType HardwareType => HardwareType.Mainboard;

    public IHardware[] SubHardware => _superIOHardware;

    /// <summary>
    /// Reads nothing itself; sensor values are refreshed by the SuperIO wrapper's Update.
    /// </summary>
    public void Update()
    {
    }

    /// <summary>
    /// Returns early if CreateSuperIO never ran; otherwise closes each child.
    /// </summary>
    public void Close()
    {
      if (_superIOHardware == null) return;

      foreach (var hardware in _superIOHardware)
      {
        hardware.Close();
      }
    }
    #endregion
  }
}
