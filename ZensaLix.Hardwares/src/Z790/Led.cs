/*
 * Reads and writes the LED settings of an HID device through feature reports, and keeps a per-zone
 * cache of the values last read from or written to it. Each effect uses the same three methods. An
 * Initial method sends a GET with a zone-sized array and fills the cache by array position. A Get
 * method fills an empty cache on first use, then answers from it. A Set method builds one entry,
 * copies it to every position whose bit is in the zone mask, sends it, and updates the cache only
 * on a Success reply. The speed ranges read at construction convert between device cycle times and
 * a 0 to 100 slider value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace ZensaLix.Hardwares.Z790
{
	/// <summary>
	/// State is one cache dictionary per effect plus the speed-range fields. Apart from the speed
	/// ranges read by the constructor, nothing is read from the device until a Get finds its cache
	/// empty, an Initial method is called, or LoadDefaultProfile runs.
	/// </summary>
	public class Led
	{
		#region Variable

		#region Device

		/// <summary>
		/// Every exchange goes through SetAndGetFeature with the report passed by ref. The code
		/// then reads the device's reply (ResponseCommand and Datas) from that same report
		/// variable.
		/// </summary>
		private readonly IHidDevice _hidDevice;
		/// <summary>
		/// A zone's position in this list is its position in every per-zone report array. The
		/// Initial methods use LEDZones[index] as the cache key for array element index.
		/// </summary>
		public List<LEDZone> LEDZones { get; private set; }

		/// <summary>
		/// Read once from the device in the constructor and never refreshed. While it is false,
		/// every public Get and Set returns false and every Initial method returns without sending
		/// anything.
		/// </summary>
		public bool IsInitialized { get; private set; }
		/// <summary>
		/// Length of the Colors array in each Pulse and Color Stack entry. SetPulse and
		/// SetColorStack read exactly this many entries from the caller's list.
		/// </summary>
		public int ColorsCount { get; private set; } // = 7;
		/// <summary>
		/// Stays null when the device was not initialized at construction.
		/// </summary>
		public string McuVersion { get; private set; } // MCU Version
		/// <summary>
		/// Sizes the Color Stack arrays and bounds the SetLEDNumber loop. Every other effect sizes
		/// its arrays by LEDZones.Count, which is also 5 here.
		/// </summary>
		public int ArgbZonesCount { get; private set; } // = 5;

		#endregion

		#region LED Mode

		// LED Mode
		private Dictionary<LEDZone, LEDMode> _zonesLEDMode = new Dictionary<LEDZone, LEDMode>();

		#endregion

		#region LED Default Number

		// LED Default Number
		private Dictionary<LEDZone, byte> _zonesDefaultLEDNumber = new Dictionary<LEDZone, byte>();

		#endregion

		#region LED Number

		// LED Number
		private Dictionary<LEDZone, byte> _zonesLEDNumber = new Dictionary<LEDZone, byte>();

		#endregion

		#region LED Static On

		/// <summary>
		/// Like every cache here, it is cleared and refilled whole by its Initial method, and
		/// patched per zone by its update helper after a successful Set. A failed read leaves the
		/// previous content in place.
		/// </summary>
		private Dictionary<LEDZone, ARGB> _zonesStaticOn = new Dictionary<LEDZone, ARGB>();

		#endregion

		#region LED Breathing

		// Breathing
		private int BreathingMin = 1000;
		/// <summary>
		/// Each effect's Min, Max and Def bound the cycle time that getSpeed and getCycleTime map
		/// to and from 0 to 100. These values apply only until initialSpeedRange overwrites them,
		/// and they stay in use if that read fails or the device is not initialized.
		/// </summary>
		private int BreathingMax = 20000;
		private int BreathingDef = 5000;

		/// <summary>
		/// Keyed by single zones. A combined mask such as two zone bits ORed together is never a
		/// key, so Get calls must pass one zone.
		/// </summary>
		private Dictionary<LEDZone, Color2Speed> _zoneBreathing = new Dictionary<LEDZone, Color2Speed>();

		#endregion

		#region LED Rainbow

		// Rainbow
		private int RainbowMin = 1000;
		private int RainbowMax = 20000;
		private int RainbowDef = 5000;

		/// <summary>
		/// Holds brightness plus a two-byte cycle time per zone.
		/// </summary>
		private Dictionary<LEDZone, ASpeed> _zoneRainbow = new Dictionary<LEDZone, ASpeed>();

		#endregion

		#region LED Pulse

		// Pulse
		private int PulseMin = 1000;
		private int PulseMax = 20000;
		private int PulseDef = 5000;

		/// <summary>
		/// Each entry carries a colour count, a brightness, a ColorsCount-long colour array and a
		/// two-byte cycle time.
		/// </summary>
		private Dictionary<LEDZone, AColorsSpeed> _zonePulse = new Dictionary<LEDZone, AColorsSpeed>();

		#endregion

		#region LED Rainbow Wave

		// Rainbow Wave
		private int RainbowWaveMinOnboard = 112;
		/// <summary>
		/// RainbowWaveMinOnboard (112) is not part of the device's speed-range reply and always
		/// keeps its initial value. It replaces RainbowWaveMin only for the zone bit 0x10, which is
		/// the value the zone loops produce for index 4.
		/// </summary>
		private int RainbowWaveMin = 1008;
		private int RainbowWaveMax = 10000;
		private int RainbowWaveDef = 3000;

		/// <summary>
		/// For a zone set through SetRainbowWave, the stored cycle time was computed with the
		/// minimum that matches that zone's bit.
		/// </summary>
		private Dictionary<LEDZone, ASpeed> _zoneRainbowWave = new Dictionary<LEDZone, ASpeed>();

		#endregion

		#region LED Wave

		// Wave
		private int WaveMin = 10;
		private int WaveMax = 500;
		private int WaveDef = 40;

		/// <summary>
		/// The brightness lives inside the ARGB colour of each entry, not in a separate field.
		/// </summary>
		private Dictionary<LEDZone, ArgbSpeed> _zoneWave = new Dictionary<LEDZone, ArgbSpeed>();

		#endregion

		#region LED Star

		// Star
		private int StarMin = 500;
		private int StarMax = 10000;
		private int StarDef = 2000;

		/// <summary>
		/// Same ASpeed layout as Rainbow and Rainbow Wave, with its own speed range.
		/// </summary>
		private Dictionary<LEDZone, ASpeed> _zoneStar = new Dictionary<LEDZone, ASpeed>();

		#endregion

		#region LED Color Stack

		// Color Stack
		private int ColorStackMin = 10;
		private int ColorStackMax = 500;
		private int ColorStackDef = 40;

		/// <summary>
		/// The entries also carry a direction byte. Report arrays for this effect are sized by
		/// ArgbZonesCount rather than LEDZones.Count.
		/// </summary>
		private Dictionary<LEDZone, DirectionColorSpeed> _zoneColorStack = new Dictionary<LEDZone, DirectionColorSpeed>();

		#endregion

		#endregion

		#region Initial

		/// <summary>
		/// Every count and the zone list are fixed here, before any device call, because
		/// initialSpeedRange and every later report size their arrays from them.
		/// </summary>
		public Led(IHidDevice hidDevice)
		{
			_hidDevice = hidDevice;
			// Read once and never re-read, so a device that becomes ready later still leaves this
			// object inactive.
			IsInitialized = _hidDevice.IsInitialized;

			ColorsCount = 7;
			ArgbZonesCount = 5;
			LEDZones = new List<LEDZone>() { LEDZone.ARGB1, LEDZone.ARGB2, LEDZone.ARGB3, LEDZone.ARGB4, LEDZone.ARGB5, };

			if (IsInitialized)
			{
				// The high part 0xA000 is stripped and the rest shown as three hex digits with a
				// dot after the first. For example, VersionNumber 0xA123 gives 0x123, then "123",
				// then "1.23".
				int version = _hidDevice.VersionNumber - 0xA000;
				string strVer = version.ToString("X3");
				McuVersion = strVer.Insert(1, ".");

				// Runs only for an initialized device. Otherwise the field initializer ranges
				// remain.
				initialSpeedRange();
			}
		}

		#endregion

		#region General Command

		/// <summary>
		/// Check Dark Mode is enable or not.
		/// </summary>
		/// <param name="isDark">True-Enable ; False-Disable</param>
		/// <returns></returns>
		public bool GetDarkMode(out bool isDark)
		{
			// isDark comes back true whenever the call fails, so callers must check the return
			// value before trusting it.
			isDark = true;
			if (!IsInitialized)
			{
				return false;
			}

			// The data byte 0x00 is only a placeholder in the GET request. The reply's Data byte
			// replaces it, and 0x00 there means dark mode is on.
			Data1Report report = new Data1Report(new GeneralUsbCommand(GeneralMainCommand.CMD_DARK_MODE, GeneralSubCommand.GET, GeneralSubCommand.NO_USE), 0x00);
			// The first check only says whether the transfer itself worked. The reply is then
			// checked for Success before its data is used.
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);

			if (retVal)
			{
				retVal = report.Command.ResponseCommand == ResponseCommand.Success;
				if (retVal)
				{
					isDark = report.Data == 0x00;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Set Dark Mode is enable or not.
		/// </summary>
		/// <param name="isDark">True-Enable ; False-Disable</param>
		/// <returns></returns>
		public bool SetDarkMode(bool isDark = true)
		{
			if (!IsInitialized)
			{
				return false;
			}

			GeneralUsbCommand command = new GeneralUsbCommand(GeneralMainCommand.CMD_DARK_MODE, GeneralSubCommand.SET, GeneralSubCommand.NO_USE);

			// Same encoding as GetDarkMode reads back: 0x00 for dark, 0x01 for not dark.
			int data = isDark ? 0x00 : 0x01;
			Data1Report report = new Data1Report(command, (byte)data);
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal)
			{
				retVal = report.Command.ResponseCommand == ResponseCommand.Success;
			}
			return retVal;
		}

		/// <summary>
		/// Load default profile includes LED setting.
		/// </summary>
		/// <returns></returns>
		public bool LoadDefaultProfile()
		{
			if (!IsInitialized)
			{
				return false;
			}

			CommandReport report = new CommandReport(new GeneralUsbCommand(GeneralMainCommand.CMD_LOAD_DEFAULT_SETTING, GeneralSubCommand.NO_USE, GeneralSubCommand.NO_USE));
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal)
			{
				// The caches below are re-read whenever the transfer succeeded, even when the
				// reply is not Success. The default LED number cache is not among them and keeps
				// its earlier content.
				retVal = report.Command.ResponseCommand == ResponseCommand.Success;

				// get
				InitialLEDMode();
				InitialLEDNumber();
				InitialStaticOn();
				InitialBreathing();
				InitialPulse();
				InitialRainbow();
				InitialRainbowWave();
				InitialWave();
				InitialStar();
				InitialColorStack();
			}
			return retVal;
		}

		/// <summary>
		/// Save current setting to firmware profile.
		/// </summary>
		/// <returns></returns>
		public bool SaveProfile()
		{
			if (!IsInitialized)
			{
				return false;
			}

			// Only tells the device to store its current settings; no cache is read or changed.
			CommandReport report = new CommandReport(new GeneralUsbCommand(GeneralMainCommand.CMD_SAVE_CONFIG, GeneralSubCommand.NO_USE, GeneralSubCommand.NO_USE));
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal)
			{
				retVal = report.Command.ResponseCommand == ResponseCommand.Success;
			}
			return retVal;
		}

		#endregion

		#region Common LED

		/// <summary>
		/// Fills the seven speed ranges from one reply. A failed transfer or a non-Success reply
		/// leaves every range at its previous value.
		/// </summary>
		private void initialSpeedRange()
		{
			if (!IsInitialized)
			{
				return;
			}

			// One SpeedRange entry for each effect that has a speed: Breathing, Rainbow, Pulse,
			// Rainbow Wave, Wave, Star and Color Stack.
			int count = 7;

			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_GET_MODE_SPEED_RANGE, LEDSubCommand.DEFAULT_MODE_VALUE, LEDSubCommand.NO_USE);
			SpeedRange[] datas = new SpeedRange[count];
			SpeedRangeReport report = new SpeedRangeReport(command, datas);

			// The checksum is computed once the command and data array are in place, just before
			// the report is sent. This happens for every report that carries a per-zone or
			// per-entry array.
			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal && report.Command.ResponseCommand == ResponseCommand.Success)
			{
				// Get
				SpeedRange[] ret = report.Datas;
				// The entries arrive in a fixed order. The index++ on each Max line moves to the
				// next entry after its Min, Def and Max are taken, so reordering these blocks
				// changes which effect gets which range.
				int index = 0;
				BreathingMin = ret[index].SpeedMin;
				BreathingDef = ret[index].SpeedDef;
				BreathingMax = ret[index++].SpeedMax;

				RainbowMin = ret[index].SpeedMin;
				RainbowDef = ret[index].SpeedDef;
				RainbowMax = ret[index++].SpeedMax;

				PulseMin = ret[index].SpeedMin;
				PulseDef = ret[index].SpeedDef;
				PulseMax = ret[index++].SpeedMax;

				RainbowWaveMin = ret[index].SpeedMin;
				RainbowWaveDef = ret[index].SpeedDef;
				RainbowWaveMax = ret[index++].SpeedMax;

				WaveMin = ret[index].SpeedMin;
				WaveDef = ret[index].SpeedDef;
				WaveMax = ret[index++].SpeedMax;

				StarMin = ret[index].SpeedMin;
				StarDef = ret[index].SpeedDef;
				StarMax = ret[index++].SpeedMax;

				ColorStackMin = ret[index].SpeedMin;
				ColorStackDef = ret[index].SpeedDef;
				ColorStackMax = ret[index++].SpeedMax;
			}
		}

		#region LED Mode

		// LED Mode
		public void InitialLEDMode()
		{
			if (!IsInitialized)
			{
				return;
			}

			// Get
			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_MODE, LEDSubCommand.GET, LEDSubCommand.NO_USE);
			// The zero-filled array only sets the request size. The reply's Datas holds one mode
			// byte per position of LEDZones.
			byte[] datas = new byte[LEDZones.Count];
			LEDModeReport report = new LEDModeReport(command, LEDZone.AREA_NONE, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal && report.Command.ResponseCommand == ResponseCommand.Success)
			{
				// The cache is cleared before the Adds because Dictionary.Add throws on a key that
				// is already present. That would happen on every re-read without the Clear.
				_zonesLEDMode.Clear();
				byte[] ret = report.Datas;
				for (int index = 0; index < ret.Length; index++)
				{
					// One-to-One mapping
					_zonesLEDMode.Add(LEDZones[index], (LEDMode)ret[index]);
				}
			}
		}

		/// <summary>
		/// Get the mode of the ARGB header.
		/// </summary>
		/// <param name="zone"></param>
		/// <param name="mode"></param>
		/// <returns></returns>
		public bool GetLEDMode(LEDZone zone, out LEDMode mode)
		{
			// mode is StaticOff whenever the method returns false.
			mode = LEDMode.StaticOff;

			if (!IsInitialized)
			{
				return false;
			}

			// Unlike the effect getters, this one does not check the count again after loading. A
			// failed load simply falls through to the ContainsKey test and returns false.
			if (_zonesLEDMode.Count == 0)
			{
				InitialLEDMode();
			}

			// Get Value from Dictionary
			if (_zonesLEDMode.ContainsKey(zone))
			{
				mode = _zonesLEDMode[zone];
				return true;
			}

			return false;
		}

		/// <summary>
		/// Only the sign of rgbMode matters. Any value of zero or more switches to the All_ARGB
		/// branch.
		/// </summary>
		public bool SetLEDMode(LEDZone zone, LEDMode mode, int rgbMode = -1)
		{
			if (!IsInitialized)
			{
				return false;
			}

			int zoneLenth = LEDZones.Count;

			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_MODE, LEDSubCommand.SET, LEDSubCommand.NO_USE);
			byte[] datas = new byte[zoneLenth];

			if (rgbMode < 0)
			{
				for (int index = 0; index < zoneLenth; index++)
				{
					// Position index maps to bit 1 << index, so position 0 is 0x01 and position 4
					// is 0x10. A mask of 0x01 | 0x04 fills positions 0 and 2, and the other
					// positions stay 0.
					LEDZone each = (LEDZone)(1 << (index));
					if ((zone & each) == each)
					{
						datas[index] = (byte)mode;
					}
				}
			}
			else
			{
				// In this branch the data covers every bit of All_ARGB whatever mask was passed,
				// while the report header still carries the caller's zone.
				LEDZone supportZone = LEDZone.All_ARGB;
				for (int index = 0; index < zoneLenth; index++)
				{
					LEDZone each = (LEDZone)(1 << (index));
					if ((supportZone & each) == each)
					{
						datas[index] = (byte)mode;
					}
				}
			}

			LEDModeReport report = new LEDModeReport(command, zone, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal)
			{
				retVal = report.Command.ResponseCommand == ResponseCommand.Success;
				if (retVal)
				{
					// The cache is updated with the same mask that filled the data array, so it
					// matches what was actually sent.
					if (rgbMode < 0)
					{
						updateZonesLEDMode(zone, mode);
					}
					else
					{
						updateZonesLEDMode(LEDZone.All_ARGB, mode);
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// The keys written here are the bit values 1 &lt;&lt; index, while the Initial methods use
		/// LEDZones[index]. The two key sets coincide only while the list holds those bit values in
		/// that order, and every update helper below relies on the same mapping.
		/// </summary>
		private void updateZonesLEDMode(LEDZone zone, LEDMode mode)
		{
			for (int index = 0; index < LEDZones.Count; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{
					if (_zonesLEDMode.ContainsKey(each))
					{
						_zonesLEDMode[each] = mode;
					}
					else
					{
						_zonesLEDMode.Add(each, mode);
					}
				}
			}
		}

		/// <summary>
		/// Sync ARGB header LED.
		/// </summary>
		/// <param name="zone"></param>
		/// <returns></returns>
		public bool SetLEDSync(LEDZone zone)
		{
			if (!IsInitialized)
			{
				return false;
			}

			// The whole zone mask is sent as one data byte, so only its low eight bits reach the
			// device. No cache changes.
			Data1Report report = new Data1Report(new GeneralUsbCommand(GeneralMainCommand.CMD_LED_SYNC, GeneralSubCommand.SET, GeneralSubCommand.NO_USE), (byte)zone);
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal)
			{
				retVal = report.Command.ResponseCommand == ResponseCommand.Success;
			}
			return retVal;
		}

		#endregion

		#region LED Default Number

		// LED Default Number
		public void InitialDefaultLEDNumber()
		{
			if (!IsInitialized)
			{
				return;
			}

			// Get
			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_NUMBER, LEDSubCommand.DEFAULT_MODE_VALUE, LEDSubCommand.NO_USE);
			// Uses the LED_NUMBER command with the DEFAULT_MODE_VALUE subcommand, where
			// InitialLEDNumber uses GET, and the reply has the same one-byte-per-zone layout. This
			// cache is loaded only here and has no setter.
			byte[] datas = new byte[LEDZones.Count];
			LEDModeReport report = new LEDModeReport(command, LEDZone.AREA_NONE, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal && report.Command.ResponseCommand == ResponseCommand.Success)
			{
				_zonesDefaultLEDNumber.Clear();
				byte[] ret = report.Datas;
				for (int index = 0; index < ret.Length; index++)
				{
					// One-to-One mapping
					_zonesDefaultLEDNumber.Add(LEDZones[index], ret[index]);
				}
			}
		}

		/// <summary>
		/// Get ARGB Header of specify device support LED Count.
		/// </summary>
		/// <param name="zone"></param>
		/// <param name="number"></param>
		/// <returns></returns>
		public bool GetDefaultLEDNumber(LEDZone zone, out byte number)
		{
			// number is 1 whenever the method returns false.
			number = 1;

			if (!IsInitialized)
			{
				return false;
			}

			if (_zonesDefaultLEDNumber.Count == 0)
			{
				InitialDefaultLEDNumber();
			}

			// Get Value from Dictionary
			if (_zonesDefaultLEDNumber.ContainsKey(zone))
			{
				number = _zonesDefaultLEDNumber[zone];
				return true;
			}
			return false;
		}

		#endregion

		#region LED Number

		// LED Number
		public void InitialLEDNumber()
		{
			if (!IsInitialized)
			{
				return;
			}

			// Get
			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_NUMBER, LEDSubCommand.GET, LEDSubCommand.NO_USE);
			byte[] datas = new byte[LEDZones.Count];
			LEDModeReport report = new LEDModeReport(command, LEDZone.AREA_NONE, datas);
			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal && report.Command.ResponseCommand == ResponseCommand.Success)
			{
				_zonesLEDNumber.Clear();
				byte[] ret = report.Datas;
				for (int index = 0; index < ret.Length; index++)
				{
					// One-to-One mapping
					_zonesLEDNumber.Add(LEDZones[index], ret[index]);
				}
			}
		}

		public bool GetLEDNumber(LEDZone zone, out byte number)
		{
			// number is 1 whenever the method returns false. As with GetLEDMode, a failed lazy
			// load ends in the ContainsKey test.
			number = 1;

			if (!IsInitialized)
			{
				return false;
			}

			if (_zonesLEDNumber.Count == 0)
			{
				InitialLEDNumber();
			}

			// Get Value from Dictionary
			if (_zonesLEDNumber.ContainsKey(zone))
			{
				number = _zonesLEDNumber[zone];
				return true;
			}

			return false;
		}

		public bool SetLEDNumber(LEDZone zone, byte number)
		{
			if (!IsInitialized)
			{
				return false;
			}

			int zoneLenth = LEDZones.Count;

			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_NUMBER, LEDSubCommand.SET, LEDSubCommand.NO_USE);
			byte[] datas = new byte[zoneLenth];

			// The bound is ArgbZonesCount, not LEDZones.Count. With both at 5 every position is
			// reachable, but positions beyond ArgbZonesCount would always be sent as 0.
			for (int index = 0; index < ArgbZonesCount; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{
					datas[index] = number;
				}
			}

			LEDModeReport report = new LEDModeReport(command, zone, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal)
			{
				retVal = report.Command.ResponseCommand == ResponseCommand.Success;
				if (retVal)
				{
					// The cache helper walks LEDZones.Count bits, so it records the value for
					// every bit of the mask it reaches.
					updateZonesLEDNumber(zone, number);
				}
			}
			return retVal;
		}

		private void updateZonesLEDNumber(LEDZone zone, byte number)
		{
			for (int index = 0; index < LEDZones.Count; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{
					if (_zonesLEDNumber.ContainsKey(each))
					{
						_zonesLEDNumber[each] = number;
					}
					else
					{
						_zonesLEDNumber.Add(each, number);
					}
				}
			}
		}

		#endregion

		#region LED Speed Calculate

		/// <summary>
		/// Scale speed to 0 ~ 100(cycle time) for UI Slider Control UI.
		/// </summary>
		/// <param name="cycle"></param>
		/// <param name="min"></param>
		/// <param name="max"></param>
		/// <param name="def"></param>
		/// <returns></returns>
		private int getSpeed(int cycle, int min, int max, int def)
		{
			// Longer cycle times mean slower effects, so the result falls as cycle rises: min
			// gives 100, def gives 50 and max gives 0.
			int calSpeed = 0;

			if (cycle == def)
			{
				calSpeed = 50;
			}
			else if (cycle < def)
			{
				// Below def the line runs from (min, 100) to (def, 50). With Breathing's
				// 1000/5000/20000, cycle 3000 gives (3000 - 10000 + 1000) * 50 / (1000 - 5000),
				// which is -300000 / -4000, or 75. The division is integer; the float cast comes
				// after it.
				calSpeed = (int)(float)((cycle - 2 * def + min) * 50 / (min - def));
			}
			else
			{
				// Above def the line runs from (def, 50) to (max, 0). With the same range, cycle
				// 12500 gives 7500 * 50 / 15000, or 25.
				calSpeed = (int)(float)((max - cycle) * 50 / (max - def));
			}

			// ReCalculate
			calSpeed = calSpeed < 0 ? 0 : calSpeed;
			// A stored cycle outside min to max would give a result outside 0 to 100, so the
			// result is clamped to that slider range.
			calSpeed = calSpeed > 100 ? 100 : calSpeed;

			return calSpeed;
		}

		/// <summary>
		/// Calculate cycle time by speed for compare with "Xxx::Min(Max, Def)".
		/// </summary>
		/// <param name="speed"></param>
		/// <param name="min"></param>
		/// <param name="max"></param>
		/// <param name="def"></param>
		/// <returns></returns>
		private int getCycleTime(int speed, int min, int max, int def)
		{
			int cycle = 0;

			if (speed == 50)
			{
				cycle = def;
			}
			else if (speed < 50)
			{
				// This is the inverse of getSpeed's upper branch, computed in float and truncated
				// toward zero. With 1000/5000/20000, speed 25 gives 20000 - 15000 * 25 / 50, or
				// 12500, which getSpeed turns back into 25.
				cycle = (int)(max - ((float)max - def) * speed / 50);
			}
			else
			{
				// Speed 75 gives (1000 - 5000) * 75 / 50 + 10000 - 1000, or 3000. Speed 100 gives
				// 1000, which is min.
				cycle = (int)(((float)min - def) * speed / 50 + 2 * def - min);
			}

			// Nothing is clamped here. A speed outside 0 to 100 gives a cycle outside min to max,
			// and the callers pass it on through an unchecked ushort cast.
			return cycle;
		}

		#endregion

		#region LED Static On

		// Static On
		public void InitialStaticOn()
		{
			if (!IsInitialized)
			{
				return;
			}

			// Get
			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_MODE_COLOR, LEDSubCommand.GET, LEDSubCommand.NO_USE);
			ARGB[] datas = new ARGB[LEDZones.Count];
			// ARGB entries hold brightness plus red, green and blue; one entry per LEDZones
			// position.
			StaticOnReport report = new StaticOnReport(command, LEDZone.AREA_NONE, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal && report.Command.ResponseCommand == ResponseCommand.Success)
			{
				_zonesStaticOn.Clear();
				ARGB[] ret = report.Datas;
				for (int index = 0; index < ret.Length; index++)
				{
					// One-to-One mapping
					_zonesStaticOn.Add(LEDZones[index], ret[index]);
				}
			}
		}

		/// <param name="zone"></param>
		/// <param name="brightness"></param>
		/// <param name="color"></param>
		/// <returns></returns>
		public bool GetStaticOn(LEDZone zone, out byte brightness, out System.Windows.Media.Color color)
		{
			brightness = 0;
			// brightness 0 and black come back whenever the method returns false.
			color = System.Windows.Media.Colors.Black;

			if (!IsInitialized)
			{
				return false;
			}

			if (_zonesStaticOn.Count == 0)
			{
				InitialStaticOn();
				if (_zonesStaticOn.Count == 0)
				{
					return false;
				}
			}

			// Get Value from Dictionary
			if (_zonesStaticOn.ContainsKey(zone))
			{
				ARGB tempTo = _zonesStaticOn[zone];
				brightness = tempTo.Brightness;
				// Color.FromRgb sets alpha to 255, so the stored brightness comes back only
				// through the separate brightness output.
				color = System.Windows.Media.Color.FromRgb(tempTo.Red, tempTo.Green, tempTo.Blue);
				return true;
			}
			return false;
		}

		public bool SetStaticOn(LEDZone zone, System.Windows.Media.Color color)
		{
			if (!IsInitialized)
			{
				return false;
			}

			int zoneLenth = LEDZones.Count;

			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_MODE_COLOR, LEDSubCommand.SET, LEDSubCommand.NO_USE);
			ARGB[] datas = new ARGB[zoneLenth];
			// The colour's alpha byte goes into the first ARGB slot, the slot SetWave fills with
			// brightness and GetStaticOn reads back as Brightness. Callers therefore set static
			// brightness through the colour's alpha.
			ARGB argb = new ARGB(color.A, color.R, color.G, color.B);
			for (int index = 0; index < zoneLenth; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{  // GON_BYTE: Only Support Device has LED Number(not 0xFF)
					datas[index] = argb;
				}
			}

			StaticOnReport report = new StaticOnReport(command, zone, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal)
			{
				retVal = report.Command.ResponseCommand == ResponseCommand.Success;
				if (retVal)
				{
					updateZonesStaticOn(zone, argb);
				}
			}
			return retVal;
		}

		private void updateZonesStaticOn(LEDZone zone, ARGB color)
		{
			for (int index = 0; index < LEDZones.Count; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{
					if (_zonesStaticOn.ContainsKey(each))
					{
						_zonesStaticOn[each] = color;
					}
					else
					{
						_zonesStaticOn.Add(each, color);
					}
				}
			}
		}

		#endregion

		#region LED Breathing

		// Breathing
		public void InitialBreathing()
		{
			if (!IsInitialized)
			{
				return;
			}

			// Get
			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_MODE_COLOR_SPEED, LEDSubCommand.GET, LEDSubCommand.NO_USE);
			// Each Color2Speed entry holds brightness, two RGB colours and the cycle time split
			// into two bytes.
			Color2Speed[] datas = new Color2Speed[LEDZones.Count];
			BreathingReport report = new BreathingReport(command, LEDZone.AREA_NONE, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal && report.Command.ResponseCommand == ResponseCommand.Success)
			{
				_zoneBreathing.Clear();
				Color2Speed[] ret = report.Datas;
				for (int index = 0; index < ret.Length; index++)
				{
					// One-to-One mapping
					_zoneBreathing.Add(LEDZones[index], ret[index]);
				}
			}
		}

		/// <param name="zone"></param>
		/// <param name="brightness"></param>
		/// <param name="color1"></param>
		/// <param name="color2"></param>
		/// <param name="speed"> 0 to 100(cycle time)</param>
		/// <returns></returns>
		public bool GetBreathing(LEDZone zone, out byte brightness, out System.Windows.Media.Color color1, out System.Windows.Media.Color color2, out int speed)
		{
			brightness = 0;
			color1 = color2 = System.Windows.Media.Colors.Black;
			speed = 0;

			if (!IsInitialized)
			{
				return false;
			}

			if (_zoneBreathing.Count == 0)
			{
				InitialBreathing();
				if (_zoneBreathing.Count == 0)
				{
					return false;
				}
			}

			// Get Value from Dictionary
			if (_zoneBreathing.ContainsKey(zone))
			{
				Color2Speed temp = _zoneBreathing[zone];
				brightness = temp.Brightness;
				RGB tempRgb = temp.Color1;
				color1 = System.Windows.Media.Color.FromRgb(tempRgb.Red, tempRgb.Green, tempRgb.Blue);
				tempRgb = temp.Color2;
				color2 = System.Windows.Media.Color.FromRgb(tempRgb.Red, tempRgb.Green, tempRgb.Blue);
				// The cycle time is stored low byte first. For example, SpeedL 0x88 and SpeedH
				// 0x13 give 0x1388, which is 5000 and maps to 50 with the default Breathing range.
				int timeStandard = temp.SpeedL + temp.SpeedH * 0x0100;
				speed = getSpeed(timeStandard, BreathingMin, BreathingMax, BreathingDef);
				return true;
			}
			return false;
		}

		public bool SetBreathing(LEDZone zone, byte brightness, System.Windows.Media.Color color1, System.Windows.Media.Color color2, int speed)
		{
			if (!IsInitialized)
			{
				return false;
			}

			// The slider speed is turned into a device cycle time with the ranges last read by
			// initialSpeedRange.
			int cycleTime = getCycleTime(speed, BreathingMin, BreathingMax, BreathingDef);
			int zoneLenth = LEDZones.Count;

			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_MODE_COLOR_SPEED, LEDSubCommand.SET, LEDSubCommand.NO_USE);
			Color2Speed[] datas = new Color2Speed[zoneLenth];
			// One entry is shared by every selected position, and the same value goes into the
			// cache on success, so the cache holds exactly what was sent.
			Color2Speed update = new Color2Speed(brightness, new RGB(color1.R, color1.G, color1.B), new RGB(color2.R, color2.G, color2.B), (ushort)cycleTime);
			for (int index = 0; index < zoneLenth; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{  // GON_BYTE: Only Support Device has LED Number(not 0xFF)
					datas[index] = update;
				}
			}
			BreathingReport report = new BreathingReport(command, zone, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal)
			{
				retVal = report.Command.ResponseCommand == ResponseCommand.Success;
				if (retVal)
				{
					updateZonesBreathing(zone, update);
				}
			}
			return retVal;
		}

		private void updateZonesBreathing(LEDZone zone, Color2Speed mode)
		{
			for (int index = 0; index < LEDZones.Count; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{
					if (_zoneBreathing.ContainsKey(each))
					{
						_zoneBreathing[each] = mode;
					}
					else
					{
						_zoneBreathing.Add(each, mode);
					}
				}
			}
		}

		#endregion

		#region LED Rainbow

		// Rainbow
		public void InitialRainbow()
		{
			if (!IsInitialized)
			{
				return;
			}

			// Get
			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_RAINBOW, LEDSubCommand.GET, LEDSubCommand.NO_USE);
			ASpeed[] datas = new ASpeed[LEDZones.Count];
			ASpeedReport report = new ASpeedReport(command, LEDZone.AREA_NONE, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal && report.Command.ResponseCommand == ResponseCommand.Success)
			{
				_zoneRainbow.Clear();
				ASpeed[] ret = report.Datas;
				for (int index = 0; index < ret.Length; index++)
				{
					// One-to-One mapping
					_zoneRainbow.Add(LEDZones[index], ret[index]);
				}
			}
		}

		/// <param name="zone"></param>
		/// <param name="brightness"></param>
		/// <param name="speed"> 0 to 100(cycle time)</param>
		/// <returns></returns>
		public bool GetRainbow(LEDZone zone, out byte brightness, out int speed)
		{
			brightness = 0;
			speed = 0;

			if (!IsInitialized)
			{
				return false;
			}

			if (_zoneRainbow.Count == 0)
			{
				InitialRainbow();
				if (_zoneRainbow.Count == 0)
				{
					return false;
				}
			}

			// Get Value from Dictionary
			if (_zoneRainbow.ContainsKey(zone))
			{
				ASpeed temp = _zoneRainbow[zone];
				brightness = temp.Brightness;
				// The cycle time is rebuilt from its two bytes, low byte first, before being
				// mapped to the slider scale.
				int tempSpeed = temp.SpeedL + temp.SpeedH * 0x0100;
				speed = getSpeed(tempSpeed, RainbowMin, RainbowMax, RainbowDef);
				return true;
			}
			return false;
		}

		public bool SetRainbow(LEDZone zone, byte brightness, int speed)
		{
			if (!IsInitialized)
			{
				return false;
			}

			int cycleTime = getCycleTime(speed, RainbowMin, RainbowMax, RainbowDef);
			int zoneLenth = LEDZones.Count;

			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_RAINBOW, LEDSubCommand.SET, LEDSubCommand.NO_USE);
			ASpeed[] datas = new ASpeed[zoneLenth];
			// The value is built once with the Rainbow range and copied to every zone in the mask.
			ASpeed update = new ASpeed(brightness, (ushort)cycleTime);
			for (int index = 0; index < zoneLenth; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{  // GON_BYTE: Only Support Device has LED Number(not 0xFF)
					datas[index] = update;
				}
			}
			ASpeedReport report = new ASpeedReport(command, zone, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal)
			{
				retVal = report.Command.ResponseCommand == ResponseCommand.Success;
				if (retVal)
				{
					updateZonesRainbow(zone, update);
				}
			}
			return retVal;
		}

		private void updateZonesRainbow(LEDZone zone, ASpeed mode)
		{
			for (int index = 0; index < LEDZones.Count; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{
					if (_zoneRainbow.ContainsKey(each))
					{
						_zoneRainbow[each] = mode;
					}
					else
					{
						_zoneRainbow.Add(each, mode);
					}
				}
			}
		}

		#endregion

		#region LED Pulse

		// Pulse
		public void InitialPulse()
		{
			if (!IsInitialized)
			{
				return;
			}

			// Get
			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_PULSE, LEDSubCommand.GET, LEDSubCommand.NO_USE);
			AColorsSpeed[] datas = new AColorsSpeed[LEDZones.Count];
			// Every entry, including zones not being read, is given a ColorsCount-long Colors
			// array, so no entry carries a null array into the report.
			for (int index = 0; index < datas.Length; index++)
			{
				datas[index].Colors = new RGB[ColorsCount];
			}
			AColorsReport report = new AColorsReport(command, LEDZone.AREA_NONE, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal && report.Command.ResponseCommand == ResponseCommand.Success)
			{
				_zonePulse.Clear();
				AColorsSpeed[] ret = report.Datas;
				for (int index = 0; index < ret.Length; index++)
				{
					// One-to-One mapping
					_zonePulse.Add(LEDZones[index], ret[index]);
				}
			}
		}

		/// <param name="zone"></param>
		/// <param name="colorNumber"></param>
		/// <param name="brightness"></param>
		/// <param name="colors"></param>
		/// <param name="speed"> 0 to 100(cycle time)</param>
		/// <returns></returns>
		public bool GetPulse(LEDZone zone,
			out byte colorNumber, out byte brightness,
			out List<System.Windows.Media.Color> colors, out int speed)
		{
			// colorNumber defaults to ColorsCount and colors to an empty list when the method
			// returns false.
			colorNumber = (byte)ColorsCount;
			brightness = 0;

			colors = new List<System.Windows.Media.Color>();
			speed = 0;

			if (!IsInitialized)
			{
				return false;
			}

			if (_zonePulse.Count == 0)
			{
				InitialPulse();
				if (_zonePulse.Count == 0)
				{
					return false;
				}
			}

			// Get Value from Dictionary
			if (_zonePulse.ContainsKey(zone))
			{
				AColorsSpeed temp = _zonePulse[zone];

				colorNumber = temp.ColorNumber;
				brightness = temp.Brightness;

				// All entries of the stored colour array are returned, whatever ColorNumber says.
				// Callers use colorNumber to know how many are meaningful.
				for (int index = 0; index < temp.Colors.Length; index++)
				{
					RGB tmp = temp.Colors[index];
					System.Windows.Media.Color _color = System.Windows.Media.Color.FromRgb(tmp.Red, tmp.Green, tmp.Blue);
					colors.Add(_color);
				}

				int tempSpeed = temp.SpeedL + temp.SpeedH * 0x0100;
				speed = getSpeed(tempSpeed, PulseMin, PulseMax, PulseDef);
				return true;
			}
			return false;
		}

		public bool SetPulse(LEDZone zone,
			byte colorNumber, byte brightness,
			List<System.Windows.Media.Color> colors, int speed)
		{
			if (!IsInitialized)
			{
				return false;
			}

			int cycleTime = getCycleTime(speed, PulseMin, PulseMax, PulseDef);
			int zoneLenth = LEDZones.Count;

			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_PULSE, LEDSubCommand.SET, LEDSubCommand.NO_USE);
			AColorsSpeed[] datas = new AColorsSpeed[zoneLenth];
			for (int index = 0; index < datas.Length; index++)
			{
				// Unselected positions also need a full-length colour array so that every entry
				// has the same shape.
				datas[index].Colors = new RGB[ColorsCount];
			}
			RGB[] argbColors = new RGB[ColorsCount];
			// The list must hold at least ColorsCount (7) colours, or the List indexer throws
			// ArgumentOutOfRangeException. Extra colours are ignored, and each colour's alpha is
			// dropped.
			for (int index = 0; index < ColorsCount; index++)
			{
				System.Windows.Media.Color _color = colors[index];
				argbColors[index].Red = _color.R;
				argbColors[index].Green = _color.G;
				argbColors[index].Blue = _color.B;
			}
			// colorNumber is passed through as given and is not checked against the number of
			// colours.
			AColorsSpeed update = new AColorsSpeed(colorNumber, brightness, argbColors, (ushort)cycleTime);
			for (int index = 0; index < zoneLenth; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{  // GON_BYTE: Only Support Device has LED Number(not 0xFF)
					datas[index] = update;
				}
			}
			AColorsReport report = new AColorsReport(command, zone, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal)
			{
				retVal = report.Command.ResponseCommand == ResponseCommand.Success;
				if (retVal)
				{
					updateZonesPulse(zone, update);
				}
			}
			return retVal;
		}

		private void updateZonesPulse(LEDZone zone, AColorsSpeed mode)
		{
			for (int index = 0; index < LEDZones.Count; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{
					if (_zonePulse.ContainsKey(each))
					{
						_zonePulse[each] = mode;
					}
					else
					{
						_zonePulse.Add(each, mode);
					}
				}
			}
		}

		#endregion

		#region LED Rainbow Wave

		// Rainbow Wave
		public void InitialRainbowWave()
		{
			if (!IsInitialized)
			{
				return;
			}

			// Get
			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_RAINBOW_WAVE, LEDSubCommand.GET, LEDSubCommand.NO_USE);
			ASpeed[] datas = new ASpeed[LEDZones.Count];
			ASpeedReport report = new ASpeedReport(command, LEDZone.AREA_NONE, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal && report.Command.ResponseCommand == ResponseCommand.Success)
			{
				_zoneRainbowWave.Clear();
				ASpeed[] ret = report.Datas;
				for (int index = 0; index < ret.Length; index++)
				{
					// One-to-One mapping
					_zoneRainbowWave.Add(LEDZones[index], ret[index]);
				}
			}
		}

		/// <param name="zone"></param>
		/// <param name="brightness"></param>
		/// <param name="speed"> 0 to 100(cycle time)</param>
		/// <returns></returns>
		public bool GetRainbowWave(LEDZone zone, out byte brightness, out int speed)
		{
			brightness = 0;
			speed = 0;

			if (!IsInitialized)
			{
				return false;
			}

			if (_zoneRainbowWave.Count == 0)
			{
				InitialRainbowWave();
				if (_zoneRainbowWave.Count == 0)
				{
					return false;
				}
			}

			// Get Value from Dictionary
			if (_zoneRainbowWave.ContainsKey(zone))
			{
				ASpeed temp = _zoneRainbowWave[zone];
				brightness = temp.Brightness;
				int tempSpeed = temp.SpeedL + temp.SpeedH * 0x0100;
				// Any query with bit 0x10 set uses the onboard minimum. This matches how
				// SetRainbowWave computed that zone's cycle time, so the two map the same values.
				int min = (((byte)zone & 0x10) > 0 ? RainbowWaveMinOnboard : RainbowWaveMin);
				speed = getSpeed(tempSpeed, min, RainbowWaveMax, RainbowWaveDef);
				return true;
			}
			return false;
		}

		public bool SetRainbowWave(LEDZone zone, byte brightness, int speed)
		{
			if (!IsInitialized)
			{
				return false;
			}

			// This value serves every zone except bit 0x10. At speed 50 or below, min is not used,
			// so both minimums give the same cycle; for example speed 25 gives 6500 with 10000 and
			// 3000.
			int cycleTime = getCycleTime(speed, RainbowWaveMin, RainbowWaveMax, RainbowWaveDef);
			int zoneLenth = LEDZones.Count;

			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_RAINBOW_WAVE, LEDSubCommand.SET, LEDSubCommand.NO_USE);
			ASpeed[] datas = new ASpeed[zoneLenth];
			ASpeed update = new ASpeed(brightness, (ushort)cycleTime);
			ASpeed updateOnboard = new ASpeed();
			// Only above speed 50 do the two minimums differ. Speed 75 gives 2004 with
			// RainbowWaveMin 1008 and 1556 with RainbowWaveMinOnboard 112.
			if (((byte)zone & 0x10) > 0)
			{
				int cycl = getCycleTime(speed, RainbowWaveMinOnboard, RainbowWaveMax, RainbowWaveDef);
				updateOnboard = new ASpeed(brightness, (ushort)cycl);
			}
			for (int index = 0; index < zoneLenth; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{  // GON_BYTE: Only Support Device has LED Number(not 0xFF)
					// updateOnboard stays a default ASpeed when the mask lacks 0x10, but it is
					// then never placed, because this test is false for every position reached.
					datas[index] = (((byte)each & 0x10) > 0 ? updateOnboard : update);
				}
			}
			ASpeedReport report = new ASpeedReport(command, zone, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal)
			{
				retVal = report.Command.ResponseCommand == ResponseCommand.Success;
				if (retVal)
				{
					// The cache stores the value computed with RainbowWaveMin for every requested
					// zone, and the zone sent updateOnboard then stores that value instead.
					updateZonesRainbowWave(zone, update);
					if (((byte)zone & 0x10) > 0)
					{
						updateZonesRainbowWave((LEDZone)0x10, updateOnboard);
					}
				}
			}
			return retVal;
		}

		private void updateZonesRainbowWave(LEDZone zone, ASpeed mode)
		{
			for (int index = 0; index < LEDZones.Count; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{
					if (_zoneRainbowWave.ContainsKey(each))
					{
						_zoneRainbowWave[each] = mode;
					}
					else
					{
						_zoneRainbowWave.Add(each, mode);
					}
				}
			}
		}

		#endregion

		#region LED Wave

		// Wave
		public void InitialWave()
		{
			if (!IsInitialized)
			{
				return;
			}

			// Get
			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_WAVE, LEDSubCommand.GET, LEDSubCommand.NO_USE);
			// ArgbSpeed entries carry an ARGB colour, whose first field is brightness, plus a
			// two-byte cycle time.
			ArgbSpeed[] datas = new ArgbSpeed[LEDZones.Count];
			ArgbSpeedReport report = new ArgbSpeedReport(command, LEDZone.AREA_NONE, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal && report.Command.ResponseCommand == ResponseCommand.Success)
			{
				_zoneWave.Clear();
				ArgbSpeed[] ret = report.Datas;
				for (int index = 0; index < ret.Length; index++)
				{
					// One-to-One mapping
					_zoneWave.Add(LEDZones[index], ret[index]);
				}
			}
		}

		/// <param name="zone"></param>
		/// <param name="brightness"></param>
		/// <param name="color"></param>
		/// <param name="speed"> 0 to 100(cycle time)</param>
		/// <returns></returns>
		public bool GetWave(LEDZone zone, out byte brightness, out System.Windows.Media.Color color, out int speed)
		{
			brightness = 0;
			color = System.Windows.Media.Colors.Black;
			speed = 0;

			if (!IsInitialized)
			{
				return false;
			}

			if (_zoneWave.Count == 0)
			{
				InitialWave();
				if (_zoneWave.Count == 0)
				{
					return false;
				}
			}

			// Get Value from Dictionary
			if (_zoneWave.ContainsKey(zone))
			{
				ArgbSpeed temp = _zoneWave[zone];
				ARGB tempARB = temp.Color;
				// Brightness is read from inside the colour, matching how SetWave packs it.
				brightness = tempARB.Brightness;
				color = System.Windows.Media.Color.FromRgb(tempARB.Red, tempARB.Green, tempARB.Blue);
				int tempSpeed = temp.SpeedL + temp.SpeedH * 0x0100;
				// Wave's range (10 to 500 by default) is far shorter than Breathing's, so the same
				// stored cycle maps to a very different slider value depending on the effect.
				speed = getSpeed(tempSpeed, WaveMin, WaveMax, WaveDef);
				return true;
			}
			return false;
		}

		public bool SetWave(LEDZone zone, byte brightness, System.Windows.Media.Color color, int speed)
		{
			if (!IsInitialized)
			{
				return false;
			}

			int cycleTime = getCycleTime(speed, WaveMin, WaveMax, WaveDef);
			int zoneLenth = LEDZones.Count;

			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_WAVE, LEDSubCommand.SET, LEDSubCommand.NO_USE);
			ArgbSpeed[] datas = new ArgbSpeed[zoneLenth];
			// The brightness argument is packed into the ARGB colour's first slot, and the
			// colour's own alpha is not used.
			ArgbSpeed update = new ArgbSpeed(new ARGB(brightness, color.R, color.G, color.B), (ushort)cycleTime);
			for (int index = 0; index < zoneLenth; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{  // GON_BYTE: Only Support Device has LED Number(not 0xFF)
					datas[index] = update;
				}
			}
			ArgbSpeedReport report = new ArgbSpeedReport(command, zone, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal)
			{
				retVal = report.Command.ResponseCommand == ResponseCommand.Success;
				if (retVal)
				{
					updateZonesWave(zone, update);
				}
			}
			return retVal;
		}

		private void updateZonesWave(LEDZone zone, ArgbSpeed mode)
		{
			for (int index = 0; index < LEDZones.Count; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{
					if (_zoneWave.ContainsKey(each))
					{
						_zoneWave[each] = mode;
					}
					else
					{
						_zoneWave.Add(each, mode);
					}
				}
			}
		}

		#endregion

		#region LED Star

		// Star
		public void InitialStar()
		{
			if (!IsInitialized)
			{
				return;
			}

			// Get
			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_STAR, LEDSubCommand.GET, LEDSubCommand.NO_USE);
			ASpeed[] datas = new ASpeed[LEDZones.Count];
			ASpeedReport report = new ASpeedReport(command, LEDZone.AREA_NONE, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal && report.Command.ResponseCommand == ResponseCommand.Success)
			{
				_zoneStar.Clear();
				ASpeed[] ret = report.Datas;
				for (int index = 0; index < ret.Length; index++)
				{
					// One-to-One mapping
					_zoneStar.Add(LEDZones[index], ret[index]);
				}
			}
		}

		/// <param name="zone"></param>
		/// <param name="brightness"></param>
		/// <param name="speed"> 0 to 100(cycle time)</param>
		/// <returns></returns>
		public bool GetStar(LEDZone zone, out byte brightness, out int speed)
		{
			brightness = 0;
			speed = 0;

			if (!IsInitialized)
			{
				return false;
			}

			if (_zoneStar.Count == 0)
			{
				InitialStar();
				if (_zoneStar.Count == 0)
				{
					return false;
				}
			}

			// Get Value from Dictionary
			if (_zoneStar.ContainsKey(zone))
			{
				ASpeed temp = _zoneStar[zone];
				brightness = temp.Brightness;
				int tempSpeed = temp.SpeedL + temp.SpeedH * 0x0100;
				// Star's default range is 500/2000/10000, so cycle 2000 maps to 50.
				speed = getSpeed(tempSpeed, StarMin, StarMax, StarDef);
				return true;
			}
			return false;
		}

		public bool SetStar(LEDZone zone, byte brightness, int speed)
		{
			if (!IsInitialized)
			{
				return false;
			}

			int cycleTime = getCycleTime(speed, StarMin, StarMax, StarDef);
			int zoneLenth = LEDZones.Count;

			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_STAR, LEDSubCommand.SET, LEDSubCommand.NO_USE);
			ASpeed[] datas = new ASpeed[zoneLenth];
			// The value is built once with the Star range and copied to every zone in the mask.
			ASpeed update = new ASpeed(brightness, (ushort)cycleTime);
			for (int index = 0; index < zoneLenth; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{  // GON_BYTE: Only Support Device has LED Number(not 0xFF)
					datas[index] = update;
				}
			}
			ASpeedReport report = new ASpeedReport(command, zone, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal)
			{
				retVal = report.Command.ResponseCommand == ResponseCommand.Success;
				if (retVal)
				{
					updateZonesStar(zone, update);
				}
			}
			return retVal;
		}

		private void updateZonesStar(LEDZone zone, ASpeed mode)
		{
			for (int index = 0; index < LEDZones.Count; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{
					if (_zoneStar.ContainsKey(each))
					{
						_zoneStar[each] = mode;
					}
					else
					{
						_zoneStar.Add(each, mode);
					}
				}
			}
		}

		#endregion

		#region LED Color Stack

		// Color Stack
		public void InitialColorStack()
		{
			if (!IsInitialized)
			{
				return;
			}

			// Get
			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_COLOR_STACK, LEDSubCommand.GET, LEDSubCommand.NO_USE);
			// The request array is sized by ArgbZonesCount, and each entry gets a ColorsCount-long
			// Colors array before sending.
			DirectionColorSpeed[] datas = new DirectionColorSpeed[ArgbZonesCount];
			for (int index = 0; index < datas.Length; index++)
			{
				datas[index].Colors = new RGB[ColorsCount];
			}
			AColorStackReport report = new AColorStackReport(command, LEDZone.AREA_NONE, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);

			if (retVal && report.Command.ResponseCommand == ResponseCommand.Success)
			{
				_zoneColorStack.Clear();
				DirectionColorSpeed[] ret = report.Datas;
				// The reply is mapped to LEDZones by position, so its length must not exceed the
				// list's length.
				for (int index = 0; index < ret.Length; index++)
				{
					// One-to-One mapping
					_zoneColorStack.Add(LEDZones[index], ret[index]);
				}
			}
		}

		public bool GetColorStack(LEDZone zone,
			out byte direction, out byte colorNumber, out byte brightness,
			out List<System.Windows.Media.Color> colors, out int speed)
		{
			direction = 0;
			// colorNumber defaults to ColorsCount and colors to an empty list when the method
			// returns false.
			colorNumber = (byte)ColorsCount;
			brightness = 0;
			colors = new List<System.Windows.Media.Color>();
			speed = 0;

			if (!IsInitialized)
			{
				return false;
			}

			if (_zoneColorStack.Count == 0)
			{
				InitialColorStack();
				if (_zoneColorStack.Count == 0)
				{
					return false;
				}
			}

			// Get Value from Dictionary
			if (_zoneColorStack.ContainsKey(zone))
			{
				DirectionColorSpeed temp = _zoneColorStack[zone];

				direction = temp.Direction;
				colorNumber = temp.ColorNumber;
				brightness = temp.Brightness;

				// As in GetPulse, every stored colour is returned regardless of ColorNumber.
				for (int index = 0; index < temp.Colors.Length; index++)
				{
					RGB tmp = temp.Colors[index];
					System.Windows.Media.Color _color = System.Windows.Media.Color.FromRgb(tmp.Red, tmp.Green, tmp.Blue);
					colors.Add(_color);
				}

				int tempSpeed = temp.SpeedL + temp.SpeedH * 0x0100;
				speed = getSpeed(tempSpeed, ColorStackMin, ColorStackMax, ColorStackDef);
				return true;
			}
			return false;
		}

		public bool SetColorStack(LEDZone zone,
			byte direction, byte colorNumber, byte brightness,
			List<System.Windows.Media.Color> colors, int speed)
		{
			if (!IsInitialized)
			{
				return false;
			}

			int cycleTime = getCycleTime(speed, ColorStackMin, ColorStackMax, ColorStackDef);
			// Only ArgbZonesCount positions are built and scanned here. updateZonesColorStack
			// walks LEDZones.Count bits, which is the same 5 as the counts stand.
			int zoneLenth = ArgbZonesCount;

			LEDUsbCommand command = new LEDUsbCommand(LEDMainCommand.LED_COLOR_STACK, LEDSubCommand.SET, LEDSubCommand.NO_USE);
			DirectionColorSpeed[] datas = new DirectionColorSpeed[zoneLenth];
			for (int index = 0; index < datas.Length; index++)
			{
				datas[index].Colors = new RGB[ColorsCount];
			}
			RGB[] argbColors = new RGB[ColorsCount];
			// At least ColorsCount colours are required, just as in SetPulse.
			for (int index = 0; index < ColorsCount; index++)
			{
				System.Windows.Media.Color _color = colors[index];
				argbColors[index].Red = _color.R;
				argbColors[index].Green = _color.G;
				argbColors[index].Blue = _color.B;
			}
			// The constructor takes colorNumber before direction, the reverse of this method's
			// parameter order, so both must be kept in step when either signature changes.
			DirectionColorSpeed update = new DirectionColorSpeed(colorNumber, direction, brightness, argbColors, (ushort)cycleTime);
			for (int index = 0; index < zoneLenth; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{  // GON_BYTE: Only Support Device has LED Number(not 0xFF)
					datas[index] = update;
				}
			}
			AColorStackReport report = new AColorStackReport(command, zone, datas);

			report.CalculateCheckSum();
			bool retVal = _hidDevice.SetAndGetFeature(ref report, 5);
			if (retVal)
			{
				retVal = report.Command.ResponseCommand == ResponseCommand.Success;
				if (retVal)
				{
					updateZonesColorStack(zone, update);
				}
			}
			return retVal;
		}

		private void updateZonesColorStack(LEDZone zone, DirectionColorSpeed mode)
		{
			// As with the other helpers, each selected bit gets the same shared entry, keyed by
			// its bit value.
			for (int index = 0; index < LEDZones.Count; index++)
			{
				LEDZone each = (LEDZone)(1 << index);
				if ((zone & each) == each)
				{
					if (_zoneColorStack.ContainsKey(each))
					{
						_zoneColorStack[each] = mode;
					}
					else
					{
						_zoneColorStack.Add(each, mode);
					}
				}
			}
		}

		#endregion

		#endregion
	}
}
