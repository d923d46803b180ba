using ZensaLix.Hardwares;
using ZensaLix.Hardwares.Z590;
using ELeetX.Core;
using ELeetX.Core.Events;
using Prism.Events;
using Z590Lib.Models.LEDs.LightingEffects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using IProfile = Z590Lib.Models.IProfile;
using ProfileSetting = Z590Lib.Models.ProfileSetting;

namespace X570Lib.Models.LEDs
{
    internal class X570LEDCtrl : ILEDCtrl
        ,IProfile
    {
		private readonly IEventAggregator _ea;
		private Led _mcu;
		private LEDMode _zoneAllMode;
		private LEDMode _rgbMode;
		private LEDTempCtrl _tempCtrl;
		private bool _isLEDCtrlOn;

		public Led Mcu
		{
			get { return _mcu; }
		}

		public bool IsInitialized { get; private set; }

		/// <summary>
		/// If no device is found or it fails to initialise, _mcu stays null, IsInitialized stays
		/// false and LEDZones is never set.
		/// </summary>
		public X570LEDCtrl(IEventAggregator ea, string model)
		{
			_ea = ea;
			_ea?.GetEvent<LEDControlOn>()?.Subscribe(onLEDCtrlOn);

			//Get Product Name:
			this.Product = model;

			//Initialize MCU:
			IsInitialized = false;

			//1. Get MCU
			var mcus = HidDevice.FindAll(0x3842, 0x300A, UsagePage.GIPIO, false);
			if (mcus.Count == 0)
			{
				return;
			}

			//2. Open MCU
			_mcu = new Led(mcus[0]);
			IsInitialized = _mcu.IsInitialized;
			if (!IsInitialized)
			{
				_mcu = null;
				return;
			}

			//MCU Version:
			this.McuVersion = _mcu.McuVersion;

			//Dark Mode:
			bool isDarkMode;
			if (_mcu.GetDarkMode(out isDarkMode))
			{
				_isDarkMode = isDarkMode;
			}

			//3. initialize Zones
			initialZones();
		}

		/// <summary>
		/// Stays true unless the device reports its dark mode.
		/// </summary>
		private bool _isDarkMode = true;

		public void Close()
		{
			//EC Animation
			_mcu?.SaveProfile();
			// Uses the field rather than TempCtrl so that closing never creates a temperature
			// controller.
			_tempCtrl?.SaveProfile();

			//Save profile:
			if (IsInitialized)
			{
				ELeetXProfile.Instance.SaveProfile(-1, this);
			}
		}

		public void OnInitialize()
		{
			//Initialize:
			this.ZoneModels = new Dictionary<LEDZone, ILightEffect>();
			// ZoneModels is created even when LED control is off, which lets onLEDCtrlOn react to
			// a later switch-on.
			_isLEDCtrlOn = AppProperties.IsLEDControlOn;
			if (_isLEDCtrlOn)
			{
				updateData();
			}
		}

		private void updateData()
		{
			//Load profile if there is one:
			var prof = ELeetXProfile.Instance;
			// A stored profile wins over the device state; Load fills ZoneModels and applies every
			// zone.
			if (prof.IsProfileData(-1))
			{
				//Load Profile:
				prof.LoadProfile(-1, this);
				return;
			}

			//1. Load previous animation:
			LEDMode mode;
			foreach (var zone in LEDZones)
			{
				// Zones whose mode cannot be read get no entry; saveZone then falls back to the
				// temperature model or the device.
				if (_mcu.GetLEDMode(zone, out mode))
				{
					var eff = CreateModel(zone, ToLightEffect(mode));
					// Add throws if the zone is already present; OnDefault uses the indexer
					// instead.
					ZoneModels.Add(zone, eff);
				}
			}

			SelectedZone = LEDZones[0];
			ActiveZone = SelectedZone;
		}

		public event EventHandler<bool> LEDPageEnable;

		public bool IsDarkMode
		{
			get { return _isDarkMode; }
			set
			{
				if (_isDarkMode != value)
				{
					if (_mcu.SetDarkMode(value))
					{
						_isDarkMode = value;
					}
				}
			}
		}

		public List<LEDZone> LEDZones { get; private set; }
		private void initialZones()
		{
			//LED Zones 
			this.LEDZones = new List<LEDZone>(_mcu.LEDZones);
			// For these products OardLED is never read, applied or saved.
			switch (Product)
			{
				case "A577":
				case "A579":
					LEDZones.Remove(LEDZone.OardLED);
					break;

				default:
					break;
			}

		}

		public bool GetLightEffect(LEDZone zone, out LightEffect lightEffect)
		{
			lightEffect = LightEffect.StaticOff;
			LEDMode mode;
			if (_mcu.GetLEDMode(zone, out mode))
			{
				lightEffect = ToLightEffect(mode);
				return true;
			}
			return false;
		}

		public bool SetLightEffect(LEDZone zone, LightEffect effect)
		{
			if (_mcu.SetLEDMode(zone, ToLEDMode(effect)))
				return true;


			return false;
		}

		#region convert
		public LightEffect ToLightEffect(LEDMode mode)
		{
			// Both casts need LightEffect and LEDMode to share numeric values even where names
			// differ (StaticOff/LightingOff, RainbowWave/WaveRainbow).
			return (LightEffect)mode;
		}

		public LEDMode ToLEDMode(LightEffect effect)
		{
			return (LEDMode)(byte)effect;
		}

		#endregion

		#region active/select effect
		/// <summary>
		/// The lighting page names all zones, with the RGB headers on the model SetRgbModel
		/// stored, LEDZone.RGB; the controller knows them as AllArgbLED.
		/// </summary>
		public LEDZone ActiveZone
		{
			get { return _activeZone; }
			set { _activeZone = value == LEDZone.RGB ? LEDZone.AllArgbLED : value; }
		}
		private LEDZone _activeZone;
		public LEDZone SelectedZone { get; set; }
		#endregion

		#region Create Model
		public ILightEffect CreateModel(LEDZone zone, LightEffect effect)
		{
			switch (effect)
			{
				// StaticOff gets no ValueChanged handler; ClearModel relies on this and skips
				// unsubscribing it.
				case LightEffect.StaticOff:
					return new StaticOn(true);

				case LightEffect.StaticOn:
					var staticOn = new StaticOn(false);
					byte bri;
					Color color1;
					if (_mcu.GetStaticOn(zone, out bri, out color1))
					{
						staticOn.Brightness = bri;
						staticOn.StaticOnColor = color1.ToString();
					}
					staticOn.ValueChanged += onValueChanged;
					return staticOn;

				case LightEffect.Breathing:
					var breathing = new Breathing();
					Color color2;
					int speed;
					if (_mcu.GetBreathing(zone, out bri, out color1, out color2, out speed))
					{
						breathing.Brightness = bri;
						breathing.Color1 = color1.ToString();
						breathing.Color2 = color2.ToString();
						breathing.Speed = speed;
					}
					breathing.ValueChanged += onValueChanged;
					return breathing;

				case LightEffect.Rainbow:
					var rainbow = new Rainbow();
					if (_mcu.GetRainbow(zone, out bri, out speed))
					{
						rainbow.Brightness = bri;
						rainbow.Speed = speed;
					}
					rainbow.ValueChanged += onValueChanged;
					return rainbow;

				case LightEffect.Pulse:
					var pulse = new Pulse();
					byte colorNo;
					List<Color> colors;
					if (_mcu.GetPulse(zone, out colorNo, out bri, out colors, out speed))
					{
						pulse.ColorsCount = colorNo;
						pulse.Colors = LightingEffect.GetColorStrs(255, colors);
						pulse.Brightness = bri;
						pulse.Speed = speed;
					}
					pulse.ValueChanged += onValueChanged;
					return pulse;

				case LightEffect.RainbowWave:
					var rainbowWave = new RainbowWave();
					if (_mcu.GetRainbowWave(zone, out bri, out speed))
					{
						rainbowWave.Brightness = bri;
						rainbowWave.Speed = speed;
					}
					rainbowWave.ValueChanged += onValueChanged;
					return rainbowWave;

				case LightEffect.Wave:
					var wave = new Wave();
					if (_mcu.GetWave(zone, out bri, out color1, out speed))
					{
						wave.Color = color1.ToString();
						wave.Brightness = bri;
						wave.Speed = speed;
					}
					wave.ValueChanged += onValueChanged;
					return wave;

				case LightEffect.Star:
					var star = new Star();
					if (_mcu.GetStar(zone, out bri, out speed))
					{
						star.Brightness = bri;
						star.Speed = speed;
					}
					star.ValueChanged += onValueChanged;
					return star;
				case LightEffect.ColorStack:
					var stack = new ColorStack();
					byte direction;
					if (_mcu.GetColorStack(zone, out direction, out colorNo, out bri, out colors, out speed))
					{
						stack.Direction = (Direction)direction;
						stack.ColorsCount = colorNo;
						stack.Colors = LightingEffect.GetColorStrs(255, colors);
						stack.Brightness = bri;
						stack.Speed = speed;
					}
					stack.ValueChanged += onValueChanged;
					return stack;

				case LightEffect.Temperature:
					//Get Temperature Model
					Temperature temperature;
					TempCtrl.CreateTempModel(zone, out temperature);

					temperature.ValueChanged += onValueChanged;
					return temperature;


			}

			return null;
		}

		public void ClearModel(ILightEffect model)
		{
			if (model.LightEffect != LightEffect.StaticOff)
			{
				model.ValueChanged -= onValueChanged;
			}
			// Only the local parameter is cleared; the caller's reference is untouched.
			model = null;
		}

		private void onValueChanged(object sender, LightEffect e)
		{
			var model = sender as ILightEffect;
			// Edits go to ActiveZone, not to the zone the model was built for, so while zones are
			// linked every edit drives the linked zone.
			OnApply(ActiveZone, model);
		}

		public void OnApply(LEDZone zone, ILightEffect model)
		{
			if (zone == LEDZone.RGB) zone = LEDZone.AllArgbLED;
			//Prosess Temperature Animation for the zone
			if (TempCtrl.OnApply(zone, model)) return;

			//No Temperature animation
			applyPreset(zone, model);
		}

		/// <summary>
		/// Parameters are written first, and the mode is switched only if that write succeeded and
		/// isApply is true. StaticOff goes straight to the device, so it skips the All-sync
		/// tracking and ignores isApply. Temperature is not handled here and does nothing.
		/// </summary>
		private void applyPreset(LEDZone zone, ILightEffect model, bool isApply = true)
		{
			switch (model.LightEffect)
			{
				case LightEffect.StaticOff:
					_mcu.SetLEDMode(zone, LEDMode.LightingOff);
					break;

				case LightEffect.StaticOn:
					var staticOn = model as StaticOn;
					var color = LightingEffect.GetColor(staticOn.Brightness, staticOn.StaticOnColor);
					if (_mcu.SetStaticOn(zone, color) && isApply)
						//set zone
						setLEDMode(zone, LEDMode.StaticOn);
					return;

				case LightEffect.Breathing:
					var breathing = model as Breathing;
					var bri = breathing.Brightness;
					var color1 = LightingEffect.GetColor(bri, breathing.Color1);
					var color2 = LightingEffect.GetColor(bri, breathing.Color2);
					if (_mcu.SetBreathing(zone, bri, color1, color2, breathing.Speed) && isApply)
						//set zone
						setLEDMode(zone, LEDMode.Breathing);
					return;

				case LightEffect.Rainbow:
					var rainbow = model as Rainbow;
					if (_mcu.SetRainbow(zone, rainbow.Brightness, rainbow.Speed) && isApply)
						//set zone
						setLEDMode(zone, LEDMode.Rainbow);
					return;

				case LightEffect.Pulse:
					var pl = model as Pulse;
					bri = pl.Brightness;
					var colors = LightingEffect.GetColors(bri, pl.Colors);
					if (_mcu.SetPulse(zone, (byte)pl.ColorsCount, bri, colors, pl.Speed) && isApply)
						//set zone
						setLEDMode(zone, LEDMode.Pulse);
					return;
				case LightEffect.RainbowWave:
					var rw = model as RainbowWave;
					if (_mcu.SetRainbowWave(zone, rw.Brightness, rw.Speed) && isApply)
						//set zone
						setLEDMode(zone, LEDMode.WaveRainbow);
					return;

				case LightEffect.Wave:
					var wv = model as Wave;
					bri = wv.Brightness;
					var cl1 = LightingEffect.GetColor(bri, wv.Color);
					if (_mcu.SetWave(zone, bri, cl1, wv.Speed) && isApply)
						//set zone
						setLEDMode(zone, LEDMode.WaveColor);
					return;

				case LightEffect.Star:
					var sr = model as Star;
					if (_mcu.SetStar(zone, sr.Brightness, sr.Speed) && isApply)
						//set zone
						setLEDMode(zone, LEDMode.Star);

					return;
				case LightEffect.ColorStack:
					var stack = model as ColorStack;
					bri = stack.Brightness;
					if (_mcu.SetColorStack(zone, (byte)stack.Direction, (byte)stack.ColorsCount
						, bri, LightingEffect.GetColors(bri, stack.Colors), stack.Speed)
						&& isApply)
						//set zone
						setLEDMode(zone, LEDMode.ColorStack);
					return;
			}
		}

		/// <summary>
		/// AllArgbLED is sent as AllLED with _rgbMode as an extra argument, so the ARGB zones run
		/// mode while the RGB header runs the mode stored by SetRgbModel. Any zone named "All..."
		/// syncs all LEDs only when the mode differs from the last All mode; a per-zone apply
		/// resets that to 0, so the next All apply syncs again even with the same mode.
		/// </summary>
		private void setLEDMode(LEDZone zone, LEDMode mode)
		{
			//LED Mode control
			if (zone == LEDZone.AllArgbLED)
			{
				_mcu.SetLEDMode(LEDZone.AllLED, mode, (int)_rgbMode);
			}
			else
			{
				_mcu.SetLEDMode(zone, mode);
			}

			//Check if it is linked to All Zone:
			if (zone.ToString().Contains("All"))
			{
				//Check if it has previous mode:
				if (_zoneAllMode != mode)
				{
					_zoneAllMode = mode;
					_mcu.SetLEDSync(LEDZone.AllLED);
				}
			}
			else
			{
				_zoneAllMode = 0;
			}
		}

		/// <summary>
		/// Only stores the RGB header mode and its parameters; it shows on the next AllArgbLED
		/// apply.
		/// </summary>
		public void SetRgbModel(ILightEffect model)
		{
			_rgbMode = ToLEDMode(model.LightEffect);
			applyPreset(LEDZone.RGBLED, model, false);
		}

		#endregion

		public bool OnDefault()
		{
			bool isUpdate = false;
			//Load Temperature Animation
			TempCtrl?.OnDefault();

			LEDMode mode;
			// Models are rebuilt only if the device reloaded its defaults.
			if (_mcu.LoadDefaultProfile())
			{
				//1. Load previous animation:
				foreach (var zone in LEDZones)
				{
					if (_mcu.GetLEDMode(zone, out mode))
					{
						var eff = CreateModel(zone, ToLightEffect(mode));
						ZoneModels[zone] = eff;
					}
				}
				SelectedZone = LEDZones[0];
				ActiveZone = SelectedZone;
				isUpdate = true;
			}

			return isUpdate;
		}


		#region temperature control
		public LEDTempCtrl TempCtrl
		{
			get
			{
				if (_tempCtrl == null)
				{
					_tempCtrl = new LEDTempCtrl(this);
				}
				return _tempCtrl;
			}
		}
		#endregion


		#region event handler
		/// <summary>
		/// Does nothing before OnInitialize or when the state is unchanged. Switching off saves the
		/// temperature and LED profiles before disabling.
		/// </summary>
		private void onLEDCtrlOn(bool isOn)
		{
			if (this.ZoneModels == null)
			{
				return;
			}
			if (_isLEDCtrlOn != isOn)
			{
				//Set light effect ON/OFF
				_isLEDCtrlOn = isOn;
				if (isOn)
				{
					//Power On
					this.IsUpdateData = true;
					updateData();
					LEDPageEnable?.Invoke(this, true);
				}
				else
				{
					////Power off
					_tempCtrl?.SaveProfile();
					_tempCtrl?.DoDisable();

					//Save profile:
					if (IsInitialized)
						ELeetXProfile.Instance.SaveProfile(-1, this);

					LEDPageEnable?.Invoke(this, false);
				}
			}
		}
		#endregion

		public bool InitializeMcu
		{
			get { return IsInitialized; }

			set { }
		}

		public string Product { get; private set; }

		public string McuVersion { get; private set; }

		public bool IsUpdateData { get; set; }

		public bool SetRGB(string color)
		{
			// Throws on text the converter cannot parse, such as an empty string; "#FF0000" is
			// accepted.
			var clr = (Color)ColorConverter.ConvertFromString(color);
			if (_mcu.SetStaticOn(LEDZone.AllLED, clr))
			{
				return true;
			}
			return false;
		}

		#region SetTempLight
		public void SetTempLight(LEDZone ledZone, Color color)
		{
			// While all zones are linked, the temperature colour goes to AllLED whatever zone is
			// passed.
			LEDZone zone = ActiveZone == LEDZone.AllLED ? LEDZone.AllLED : ledZone;
			if (_mcu.SetStaticOn(zone, color))
			{
				_mcu.SetLEDMode(zone, LEDMode.StaticOn);
			}
		}
		#endregion

		#region Implementation of IProfile
		public ProfileSetting.ProfileType ProfileType
		{
			get
			{
				if (_profileType.Type == null)
				{
					_profileType.Type = "X570LED";
					_profileType.Conditions = new List<string>();
					// For example "Model=A577" keeps profiles from being shared across products.
					_profileType.Conditions.Add("Model=" + Product);
				}

				return _profileType;
			}
		}

		private ProfileSetting.ProfileType _profileType;

		private const string LED_ZONE = "LEDZone";
		private const string LED_LINK = "IsLEDLinked";
		/// <summary>
		/// Entries look like "LEDZone=ARGB1". An entry with no '=' or a repeated key throws, and
		/// text after a second '=' is dropped.
		/// </summary>
		public void Load(List<string> profile)
		{
			var dt = new Dictionary<string, string>();
			foreach (var kv in profile)
			{
				var ss = kv.Split('=');
				dt.Add(ss[0], ss[1]);
			}

			//Active Zone
			bool isAllLinked = false;
			if (dt.ContainsKey(LED_LINK))
			{
				// Only the exact text "True" counts, matching what Save writes.
				isAllLinked = dt[LED_LINK] == "True" ? true : false;
			}
			if (dt.ContainsKey(LED_ZONE))
			{
				var zn = dt[LED_ZONE];
				SelectedZone = (LEDZone)Enum.Parse(typeof(LEDZone), zn);
				ActiveZone = isAllLinked ? LEDZone.AllLED : SelectedZone;
			}

			//Load each zone
			ZoneModels.Clear();
			for (int i = 0; i < LEDZones.Count; i++)
			{
				ILightEffect model;
				// loadZone always returns true, so every zone in LEDZones gets a model. Zones
				// missing their effect or Model key become StaticOff.
				if (loadZone(LEDZones[i], out model, dt))
				{
					ZoneModels.Add(LEDZones[i], model);
				}
			}

			if (isAllLinked)
			{
				// SelectedZone must be one of LEDZones or this lookup throws.
				var model = ZoneModels[SelectedZone];
				// The RGB header cannot show an ARGB-only effect, so a Rainbow preset is written
				// for it without switching modes, then the ARGB zones get the stored effect
				// through AllArgbLED. Later edits then go to AllArgbLED too.
				if (LightingEffect.IsArgbOnly(model.LightEffect))
				{
					var rgb = CreateModel(SelectedZone, LightEffect.Rainbow);
					SetRgbModel(rgb);
					ClearModel(rgb);
					ActiveZone = LEDZone.AllArgbLED;
					OnApply(LEDZone.AllArgbLED, model);
				}
				else
				{
					//Update LED:
					OnApply(ActiveZone, model);
				}
			}
			else
			{
				for (int i = 0; i < LEDZones.Count; i++)
				{
					var zn = LEDZones[i];
					OnApply(zn, ZoneModels[zn]);
				}
			}
		}

		private bool loadZone(LEDZone zone, out ILightEffect model, Dictionary<string, string> pairs)
		{
			model = null;

			//Zone effect:
			var zoneStr = zone.ToString();
			var zoneModelStr = zoneStr + "Model";
			var zoneLedStr = zoneStr + "LEDs";
			if (pairs.ContainsKey(zoneStr) && pairs.ContainsKey(zoneModelStr))
			{
				var le = (LightEffect)Enum.Parse(typeof(LightEffect), pairs[zoneStr]);
				model = CreateModel(zone, le);
				model.SetProfile(pairs[zoneModelStr]);
				//LED
				if ((zone == LEDZone.ARGB3 || zone == LEDZone.ARGB4) && pairs.ContainsKey(zoneLedStr))
				{
					// Byte.Parse throws on text that is not a number from 0 to 255. A count of 0
					// falls back to the device default, or to 10 if that cannot be read.
					byte leds = Byte.Parse(pairs[zoneLedStr]);
					if (leds <= 0)
					{
						if (!_mcu.GetDefaultLEDNumber(zone, out leds))
						{
							leds = 10;
						}
					}
					_mcu.SetLEDNumber(zone, leds);
				}
			}
			else
			{
				model = CreateModel(zone, LightEffect.StaticOff);
			}

			return true;
		}

		public Dictionary<LEDZone, ILightEffect> ZoneModels { get; set; }

		public void Save(out List<string> profile)
		{
			profile = new List<string>();
			string str;
			//All linked to each other
			bool isAllLinked = ActiveZone.ToString().Contains("All");
			str = LED_LINK + "=";
			str += isAllLinked ? "True" : "False";
			profile.Add(str);

			//Active Zone
			str = LED_ZONE + "=";
			str += SelectedZone.ToString();
			profile.Add(str);

			//Each zone:
			List<string> strs;
			for (int i = 0; i < LEDZones.Count; i++)
			{
				if (saveZone(LEDZones[i], out strs))
				{
					profile.AddRange(strs);
				}
			}
		}

		private bool saveZone(LEDZone zone, out List<string> strs)
		{
			strs = new List<string>();

			//LED
			ILightEffect model = null;
			// Source order is stored model, then temperature model, then the effect read from the
			// device, then StaticOff.
			if (ZoneModels.ContainsKey(zone))
			{
				model = ZoneModels[zone];
			}
			else if (_tempCtrl != null && _tempCtrl.ZoneTemps.ContainsKey(zone))
			{
				model = _tempCtrl.ZoneTemps[zone].Model;
			}
			else
			{
				//Read from EC:
				LEDMode mode;
				if (_mcu.GetLEDMode(zone, out mode))
				{
					var effect = ToLightEffect(mode);
					model = CreateModel(zone, effect);
				}
				else
				{
					model = CreateModel(zone, LightEffect.StaticOff);
				}
			}
			var str = zone.ToString() + "=" + model.LightEffect.ToString();
			strs.Add(str);
			//Models
			if (model.LightEffect != LightEffect.StaticOff)
			{
				// StaticOff has no Model line, which makes loadZone rebuild it as StaticOff.
				str = zone.ToString() + "Model=" + model.GetProfile();
				strs.Add(str);
			}
			// Only these two zones store an LED count, and only when the device reports it.
			if (zone == LEDZone.ARGB3 || zone == LEDZone.ARGB4)
			{
				byte count;
				if (_mcu.GetLEDNumber(zone, out count))
				{
					str = zone.ToString() + "LEDs=" + count.ToString();
					strs.Add(str);
				}
			}
			return true;
		}

		#endregion Implementation of IProfile
	}
}
