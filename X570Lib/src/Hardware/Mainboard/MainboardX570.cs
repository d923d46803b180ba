using MyNetLibrary;
using System;
using System.Collections.Generic;
using X570Lib.Hardware.LPC;
using Z590Lib.Hardware;
using Z590Lib.Hardware.Mainboard;
using IProfile = Z590Lib.Models.IProfile;
using ProfileSetting = Z590Lib.Models.ProfileSetting;

namespace X570Lib.Hardware.Mainboard
{
  /// <summary>
  /// Picks the board layout from the SMBIOS product name. CreateSuperIO must run before SuperIO,
  /// SuperIOmain, SubHardware, Load or Save are used; until then the backing fields are null.
  /// </summary>
  internal class MainboardX570 : IHardware, IMainboard, IProfile
  {
    SMBIOS _smbios;
    LPCIO_EC _lpcio;
    string _model;
    ProfileSetting.ProfileType _profileType;
    IHardware[] _superIOHardware;

    public MainboardX570()
    {
      _smbios = SMBIOS.Instance;
      _model = getModel();
      Name = _model;
    }

    /// <summary>
    /// Any unrecognised product name maps to "X570".
    /// </summary>
    string getModel()
    {
      switch (_smbios.Board.ProductName)
      {
        case "X570 DARK":
        case "X570 DARK WIFI":
          return "A579";
        case "X570 FTW":
        case "X570 FTW WIFI":
          return "A577";
        default:
          return "X570";
      }
    }

    public void CreateSuperIO()
    {
      _lpcio = new LPCIO_EC();
      var sio = _lpcio.SuperIO;

      // One layout serves every model; it names the fans by the model itself.
      SuperIOmain = new SuperIO(sio);

      _superIOHardware = new IHardware[] { SuperIOmain as IHardware };
    }

    public string MainboardModel => _model;

    public ISuperIO SuperIO => _lpcio.SuperIO;

    public ISuperIOmain SuperIOmain { get; private set; }

    /// <summary>
    /// On first read, fills in the model as Type and an empty Conditions list. Later reads return
    /// the stored values.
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
    /// Each entry must be "Name=Value". An entry without '=' throws IndexOutOfRangeException, and a
    /// repeated name throws on Dictionary.Add. Anything after a second '=' is dropped. Names that
    /// match no control are ignored, and controls missing from the profile keep their current
    /// setting.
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
    /// Writes one "Name=Value" entry per voltage control, in list order. The value is the currently
    /// selected item of the Default mode list, in the same form that Load hands back through
    /// VoltageUI.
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

    public void Update()
    {
    }

    /// <summary>
    /// Returns without doing anything if CreateSuperIO was never called.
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
