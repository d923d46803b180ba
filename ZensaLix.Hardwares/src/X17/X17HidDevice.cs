/*
 * Turns mouse settings and firmware commands into HID feature reports sent through an injected
 * IHidDevice. Most methods follow one pattern: return false when the device is not initialized,
 * build one report struct, then either send it with SetFeature for writes, or pass it by ref to
 * SetAndGetFeature for reads so the reply overwrites that struct. Values are converted here
 * between the caller's units and the report encoding, such as DPI counted in steps of 50 and two
 * version bytes joined into one number. Besides the device, the only mutable state is
 * FirmwareFullname, which IsFirmwareNeedUpdate sets, and the two default key arrays.
 */
using ZensaLix.Hardwares.X17.Defines;

using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ZensaLix.Hardwares.X17
{
	public class X17HidDevice
	{
		#region - Static Fields -

		/// <summary>
		/// Firmware images known to this class, searched in array order by IsFirmwareNeedUpdate;
		/// the first entry whose Version is above the device's version is picked. Version uses the
		/// same high-byte-then-low-byte layout that IsFirmwareNeedUpdate builds from the device
		/// reply.
		/// </summary>
		private static readonly FIRMWARE[] firmwares = new FIRMWARE[]
		{
			new FIRMWARE { Filename = "Z5_RGB_104.bin", Version = 0x0104 }
		};

		#endregion - Static Fields -

		#region - Variables -

		/// <summary>
		/// Every device call goes through this object. It is set once in the constructor and never
		/// replaced.
		/// </summary>
		private readonly IHidDevice _hidDevice;

		#endregion - Variables -

		#region - Dll Properties -

		/// <summary>
		/// Reads as 0 when the constructor was given a null device, instead of dereferencing it.
		/// </summary>
		public ushort VendorId => _hidDevice != null ? _hidDevice.VendorId : (ushort)0;

		public ushort ProductId => _hidDevice != null ? _hidDevice.ProductId : (ushort)0;

		public ushort VersionNumber => _hidDevice.VersionNumber;

		/// <summary>
		/// Stays null until IsFirmwareNeedUpdate finds a newer image in the table. After that it
		/// holds a path relative to a "Firmware" folder.
		/// </summary>
		public string FirmwareFullname { get; private set; }

		/// <summary>
		/// Reading this property talks to the device and may also change FirmwareFullname. A failed
		/// version read returns false and leaves FirmwareFullname as it was.
		/// </summary>
		public bool IsFirmwareNeedUpdate
		{
			get
			{
				byte VersionLow = 0;
				byte VersionHigh = 0;

				if ( ReadApFirmwareVersion ( ref VersionLow, ref VersionHigh ) )
				{
					for ( int i = 0; i < firmwares.Length; i++ )
					{
						// The device version is high byte shifted left by 8 plus low byte. For
						// example, high 0x01 and low 0x03 give 0x0103. That is below the table's
						// 0x0104, so the property returns true and FirmwareFullname becomes
						// "Firmware\Z5_RGB_104.bin". A device that reports 0x0104 or more returns
						// false.
						if ( firmwares [ i ].Version > ( (ushort)( VersionHigh << 8 ) + VersionLow ) )
						{
							FirmwareFullname = "Firmware" + "\\" + firmwares [ i ].Filename;
							return true;
						}
					}
				}

				return false;
			}
		}

		private KeyDefine[] _primaryDefaultKeyDefines;
		public KeyDefine[] PrimaryDefaultKeyDefines { get => _primaryDefaultKeyDefines; set => _primaryDefaultKeyDefines = value; }
		private KeyDefine[] _secondaryDefaultKeyDefines;
		public KeyDefine[] SecondaryDefaultKeyDefines { get => _secondaryDefaultKeyDefines; set => _secondaryDefaultKeyDefines = value; }

		#endregion - Dll Properties -

		#region - Dll Methods -

		#region - Functions -

		#region - Read/Erase/Change Firmware -

		/// <summary>
		/// The device is stored as given, with no check. Every method except ReadDefaultKeyFunction
		/// uses it, including its IsInitialized flag.
		/// </summary>
		public X17HidDevice ( IHidDevice hidDevice )
		{
			_hidDevice = hidDevice;
		}

		/// <summary>
		/// Asks for the IAP firmware version rather than the AP one. Apart from the sub-command and
		/// the value passed to SetAndGetFeature, it works the same as ReadApFirmwareVersion.
		/// </summary>
		public bool ReadIapFirmwareVersion ( ref byte VersionLow, ref byte VersionHigh )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			ReadFirmwareVersionFeatureReport report = new ReadFirmwareVersionFeatureReport ( GeneralUsbSubCommand.ReadIapFirmwareVersion );

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );

			if ( Result )
			{
				// The ref outputs are written only after a successful exchange, so on failure the
				// caller keeps whatever values it passed in.
				VersionLow = report.VersionLowByte;
				VersionHigh = report.VersionHighByte;
			}

			return Result;
		}

		/// <summary>
		/// IsFirmwareNeedUpdate uses this method. It sends the ReadApFirmwareVersion sub-command
		/// and takes the two version bytes from the reply.
		/// </summary>
		public bool ReadApFirmwareVersion ( ref byte VersionLow, ref byte VersionHigh )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			ReadFirmwareVersionFeatureReport report = new ReadFirmwareVersionFeatureReport ( GeneralUsbSubCommand.ReadApFirmwareVersion );

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 10 );

			if ( Result )
			{
				VersionLow = report.VersionLowByte;
				VersionHigh = report.VersionHighByte;
			}

			return Result;
		}

		/// <summary>
		/// Success needs two things: the feature exchange must work, and the device's reply must
		/// carry ResponseCommand.Success. A transfer that works while the device reports anything
		/// else still returns false.
		/// </summary>
		public bool EraseApFirmware ()
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			EraseApFirmwareFeatureReport report = new EraseApFirmwareFeatureReport ();

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 350 );

			if ( Result )
				Result = report.Command.ResponseCommand == ResponseCommand.Success;

			return Result;
		}
		/// <summary>
		/// Sends the command without reading a reply. After a successful send it blocks the calling
		/// thread for 350 ms, so any next call from that thread waits until the pause ends. A
		/// failed send returns at once.
		/// </summary>
		public bool EnterIapMode()
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			EnterIapModeFeatureReport report = new EnterIapModeFeatureReport ();

			bool Result = _hidDevice.SetFeature ( report );

			if ( Result )
				Thread.Sleep( 350 );

			return Result;
		}

		#endregion - Read/Erase/Change Firmware -

		/// <summary>
		/// Sends a Reset main command with both sub-commands set to None. The device's answer is
		/// not read, so true only means the report was sent.
		/// </summary>
		public bool ResetMouse()
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			GeneralUsbFeatureReport report = new GeneralUsbFeatureReport(GeneralUsbMainCommand.Reset, GeneralUsbSubCommand.None, GeneralUsbSubCommand.None);

			return _hidDevice.SetFeature ( report );
		}

		#region - Read/Write Key Functional Define -

		/// <summary>
		/// Fills keyDefine from a fixed table of default functions for each key position, without
		/// talking to the device. isPrimary does not change the result. Positions outside the table
		/// return false and leave keyDefine untouched.
		/// </summary>
		public bool ReadDefaultKeyFunction ( bool isPrimary, LedKeyPosition keyPosition, ref KeyDefine keyDefine )
		{
			bool Result = true;

			switch (keyPosition)
			{
				case LedKeyPosition.LKP_L : keyDefine.Function = KeyFunction.MouseLeftClick; break;
				case LedKeyPosition.LKP_R : keyDefine.Function = KeyFunction.MouseRightClick; break;
				case LedKeyPosition.LKP_M : keyDefine.Function = KeyFunction.MouseWheelClick; break;
				case LedKeyPosition.LKP_TL : keyDefine.Function = KeyFunction.MouseTLClick; break;
				case LedKeyPosition.LKP_TR : keyDefine.Function = KeyFunction.MouseTRClick; break;
				case LedKeyPosition.LKP_PROFILE_CYCLE_PLUS : keyDefine.Function = KeyFunction.MouseProfileCyclePlus; break;
				case LedKeyPosition.LKP_DPI_CYCLE_PLUS : keyDefine.Function = KeyFunction.MouseDPICyclePlus; break;
				case LedKeyPosition.LKP_SNIP : keyDefine.Function = KeyFunction.MouseSnipClick; break;
				case LedKeyPosition.LKP_FORWARD : keyDefine.Function = KeyFunction.MouseForwardClick; break;
				case LedKeyPosition.LKP_BACK : keyDefine.Function = KeyFunction.MouseBackClick; break;
				default:
					Result = false; break;
			}

			if (Result)
			{
				// The three parameters are set to 0xff only for a matched key. A remapped key then
				// carries the target key's default function with all parameters at 0xff.
				keyDefine.Parameter1 = 0xff;
				keyDefine.Parameter2 = 0xff;
				keyDefine.Parameter3 = 0xff;
			}

			return Result;
		}

		/// <summary>
		/// A single request returns both the primary and the secondary definition for the key.
		/// isPrimary only picks which of the two is copied into keyDefine.
		/// </summary>
		public bool ReadKeyFunctionFromRam ( bool isPrimary, LedKeyPosition keyPosition, ref KeyDefine keyDefine )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			KeyFunctionRamFeatureReport report = new KeyFunctionRamFeatureReport ( keyPosition );
			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );

			if ( Result )
				keyDefine = isPrimary ? report.PrimaryKeyDefine : report.SecondaryKeyDefine;

			return Result;
		}

		/// <summary>
		/// The report carries keyDefine in both the primary and the secondary slot. Only the slot
		/// chosen by isPrimary is marked Enable; the other is marked Disable.
		/// </summary>
		public bool WriteKeyFunctionToRam ( bool isPrimary, LedKeyPosition keyPosition, KeyDefine keyDefine )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			X17Mode primaryMode = isPrimary ? X17Mode.Enable : X17Mode.Disable;
			X17Mode secondaryMode = isPrimary ? X17Mode.Disable : X17Mode.Enable;

			KeyFunctionRamFeatureReport report = new KeyFunctionRamFeatureReport (
				keyPosition, primaryMode, keyDefine, secondaryMode, keyDefine
			);

			return _hidDevice.SetFeature ( report );
		}

		/// <summary>
		/// Wraps a bare KeyFunction in a KeyDefine and hands it to the KeyDefine overload. That
		/// overload does the initialization check.
		/// </summary>
		public bool WriteKeyFunctionToRam ( bool isPrimary, LedKeyPosition keyPosition, KeyFunction keyFunction )
		{
			KeyDefine keyDefine = new KeyDefine ( keyFunction );

			return WriteKeyFunctionToRam ( isPrimary, keyPosition, keyDefine );
		}

		/// <summary>
		/// Remaps keyPosition so it acts like remapKey's default function. Both overloads share the
		/// same rule: if remapKey has no entry in ReadDefaultKeyFunction's table, nothing is
		/// written and false is returned.
		/// </summary>
		public bool WriteKeyFunctionToRam ( bool isPrimary, LedKeyPosition keyPosition, LedKeyPosition remapKey )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			KeyDefine keyDefine = new KeyDefine();
			bool Result = ReadDefaultKeyFunction ( isPrimary, remapKey, ref keyDefine );

			if ( Result )
				Result = WriteKeyFunctionToRam ( isPrimary, keyPosition, keyDefine );

			return Result;
		}

		#endregion - Read/Write Key Functional Define -

		#region - Read/Write Angle Snapping -

		public bool SetAngleSnap ( bool enable, int angle )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			AngleSnapFeatureReport report = new AngleSnapFeatureReport ( enable, angle );

			return _hidDevice.SetFeature ( report );
		}

		public bool GetAngleSnap(ref bool enable, ref int angle)
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			AngleSnapFeatureReport report = new AngleSnapFeatureReport ();

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );

			if ( Result )
			{
				// Only the raw value 0x80 counts as enabled; any other byte reads as disabled.
				enable = report.Enable == 0x80;
				// The angle is read as a signed byte, so a raw 0xF6 comes back as -10.
				angle = (sbyte)report.Angle;
			}

			return Result;
		}

		#endregion - Read/Write Angle Snapping -

		#region - Read/Write CPI -

		/// <summary>
		/// sleepTime is passed to the report unchanged. GetARGBGotoStaticOffTime reads the same
		/// field back.
		/// </summary>
		public bool SetARGBGotoStaticOffTime ( uint sleepTime )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			ARGBGotoStaticOffTimeFeatureReport report = new ARGBGotoStaticOffTimeFeatureReport ( sleepTime );

			return _hidDevice.SetFeature ( report );
		}

		public bool GetARGBGotoStaticOffTime ( ref uint sleepTime )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			ARGBGotoStaticOffTimeFeatureReport report = new ARGBGotoStaticOffTimeFeatureReport ();

			bool Result = _hidDevice.SetAndGetFeature<ARGBGotoStaticOffTimeFeatureReport> ( ref report, 5 );

			if ( Result )
				sleepTime = report.SleepTime;

			return Result;
		}

		/// <summary>
		/// DPI is sent in units of 50 with integer division, so the remainder is lost. For example,
		/// 1630 is sent as 32 and GetDPI later reports 1600. enableXY true maps to UnlockXY and
		/// false to LockXY.
		/// </summary>
		public bool SetDPI ( bool enableXY, ushort xDPI, ushort yDPI, byte led )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			xDPI /= 50;
			yDPI /= 50;
			DPIFeatureReport report = new DPIFeatureReport (
				( enableXY ? DPILockMode.UnlockXY : DPILockMode.LockXY ), xDPI, yDPI, led
			);

			return _hidDevice.SetFeature ( report );
		}

		public bool GetDPI ( ref bool enableXY, ref ushort xDPI, ref ushort yDPI, ref byte led )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			DPIFeatureReport report = new DPIFeatureReport ();

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );

			if ( Result )
			{
				enableXY = report.LockXY == DPILockMode.UnlockXY;
				// Multiplies the stored units by 50 again, the reverse of SetDPI.
				xDPI = (ushort)( report.XDPI * 50 );
				yDPI = (ushort)( report.YDPI * 50 );

				// Packs the three LED flags into one byte: bit 0 is Down, bit 1 is Middle, bit 2
				// is Up. Down and Up lit with Middle dark give 0x05. Only a flag exactly equal to
				// 0x01 sets its bit.
				led = (byte)( report.DPILEDDown == 0x01 ? 0x01 : 0x00 );
				led |= (byte)( report.DPILEDMiddle == 0x01 ? 0x02 : 0x00 );
				led |= (byte)( report.DPILEDUp == 0x01 ? 0x04 : 0x00 );
			}

			return Result;
		}

		#endregion - Read/Write CPI -

		#region - Read/Write Report Rate -

		/// <summary>
		/// Both the rate enum and the millisecond byte go into the report unchanged. The device's
		/// answer is not read.
		/// </summary>
		public bool SetReportRate ( ReportRate reportRate, byte _reportRateMS )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			ReportRateFeatureReport report = new ReportRateFeatureReport ( reportRate, _reportRateMS );

			return _hidDevice.SetFeature ( report );
		}
		public bool GetReportRate ( ref ReportRate reportRate, ref byte _reportRateMS )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			ReportRateFeatureReport report = new ReportRateFeatureReport ();
			bool Result = _hidDevice.SetAndGetFeature ( ref report, 10 );

			if ( Result )
			{
				reportRate = report.ReportRate;
				_reportRateMS = report.ReportRateMS;
			}

			return Result;
		}

		#endregion - Read/Write Report Rate -

		#region - Read/Write LOD Calibration -

		public bool SetLODCalibration ( LODCalibrationCommand command )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			LODCalibrationFeatureReport report = new LODCalibrationFeatureReport ( command );

			return _hidDevice.SetFeature ( report );
		}

		/// <summary>
		/// One reply holds the current LOD reading with its minimum and maximum for both channels,
		/// plus the command state. The ref outputs are written only on success.
		/// </summary>
		public bool GetLODCalibration ( ref LODCalibrationCommand command, ref byte lod0, ref byte lod0Min, ref byte lod0Max, ref byte lod1, ref byte lod1Min, ref byte lod1Max )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			LODCalibrationFeatureReport report = new LODCalibrationFeatureReport ();

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );

			if ( Result )
			{
				command = report.Command;
				lod0 = report.LOD0_DATA;
				lod0Min = report.LOD0_DATA_min;
				lod0Max = report.LOD0_DATA_max;
				lod1 = report.LOD1_DATA;
				lod1Min = report.LOD1_DATA_min;
				lod1Max = report.LOD1_DATA_max;
			}

			return Result;
		}

		#endregion - Read/Write LOD Calibration -

		#region - Read/Write LOD Function -

		/// <summary>
		/// Each bool becomes X17Mode.Enable or Disable. The leave values go to the device
		/// unchanged.
		/// </summary>
		public bool SetLODFunction ( bool lod0Enable, byte lod0LeaveValue, bool lod1Enable, byte lod1LeaveValue )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			X17Mode lod0Mode = lod0Enable ? X17Mode.Enable : X17Mode.Disable;
			X17Mode lod1Mode = lod1Enable ? X17Mode.Enable : X17Mode.Disable;

			LODFunctionFeatureReport report = new LODFunctionFeatureReport ( lod0Mode, lod0LeaveValue, lod1Mode, lod1LeaveValue );

			return _hidDevice.SetFeature ( report );
		}

		/// <summary>
		/// Returns only the two modes. The leave values written by SetLODFunction are not passed
		/// back here.
		/// </summary>
		public bool GetLODFunction ( ref X17Mode lod0, ref X17Mode lod1 )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			LODFunctionFeatureReport report = new LODFunctionFeatureReport ();

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );

			if ( Result )
			{
				lod0 = report.LOD0;
				lod1 = report.LOD1;
			}

			return Result;
		}

		#endregion - Read/Write LOD Function -

		#region - Read/Write DPI Stage -

		/// <summary>
		/// current defaults to 0x00, so callers that leave it out send stage index 0. LockXY and
		/// UnlockXY map from enableXY as in SetDPI.
		/// </summary>
		public bool SetDPIKeyStage ( bool enableXY, byte length, byte current = 0x00 )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			DPIKeyStageFeatureReport report = new DPIKeyStageFeatureReport (
				( enableXY ? DPILockMode.UnlockXY : DPILockMode.LockXY ), length, current
			);

			return _hidDevice.SetFeature ( report );
		}

		public bool GetDPIKeyStage ( ref bool enableXY, ref byte length, ref byte current )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			DPIKeyStageFeatureReport report = new DPIKeyStageFeatureReport ();

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );

			if ( Result )
			{
				enableXY = report.LockXY == DPILockMode.UnlockXY;
				length = report.Length;
				current = report.Current;
			}

			return Result;
		}

		/// <summary>
		/// Each of the six Y-axis values is divided by 50 with integer division before sending, as
		/// in SetDPI. A stage of 1630 is stored as 32.
		/// </summary>
		public bool SetDPIKeyStageY ( ushort sniper, ushort stage1, ushort stage2, ushort stage3, ushort stage4, ushort stage5 )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			sniper /= 50;
			stage1 /= 50;
			stage2 /= 50;
			stage3 /= 50;
			stage4 /= 50;
			stage5 /= 50;

			DPIKeyStageYFeatureReport report = new DPIKeyStageYFeatureReport (
				sniper, stage1, stage2, stage3, stage4, stage5
			);

			return _hidDevice.SetFeature ( report );
		}

		public bool GetDPIKeyStageY ( ref ushort sniper, ref ushort stage1, ref ushort stage2, ref ushort stage3, ref ushort stage4, ref ushort stage5 )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			DPIKeyStageYFeatureReport report = new DPIKeyStageYFeatureReport ();

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );

			if ( Result )
			{
				// Multiplies each stored value by 50, so values read back are always whole
				// multiples of 50.
				sniper = (ushort)( report.Sniper * 50 );
				stage1 = (ushort)( report.Stage1 * 50 );
				stage2 = (ushort)( report.Stage2 * 50 );
				stage3 = (ushort)( report.Stage3 * 50 );
				stage4 = (ushort)( report.Stage4 * 50 );
				stage5 = (ushort)( report.Stage5 * 50 );
			}

			return Result;
		}

		/// <summary>
		/// Works like SetDPIKeyStageY but for the X-axis report. Callers that keep the axes
		/// unlocked write both reports.
		/// </summary>
		public bool SetDPIKeyStageX ( ushort sniper, ushort stage1, ushort stage2, ushort stage3, ushort stage4, ushort stage5 )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			sniper /= 50;
			stage1 /= 50;
			stage2 /= 50;
			stage3 /= 50;
			stage4 /= 50;
			stage5 /= 50;

			DPIKeyStageXFeatureReport report = new DPIKeyStageXFeatureReport (
				sniper, stage1, stage2, stage3, stage4, stage5
			);

			return _hidDevice.SetFeature ( report );
		}

		public bool GetDPIKeyStageX ( ref ushort sniper, ref ushort stage1, ref ushort stage2, ref ushort stage3, ref ushort stage4, ref ushort stage5 )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			DPIKeyStageXFeatureReport report = new DPIKeyStageXFeatureReport ();

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );

			if ( Result )
			{
				sniper = (ushort)( report.Sniper * 50 );
				stage1 = (ushort)( report.Stage1 * 50 );
				stage2 = (ushort)( report.Stage2 * 50 );
				stage3 = (ushort)( report.Stage3 * 50 );
				stage4 = (ushort)( report.Stage4 * 50 );
				stage5 = (ushort)( report.Stage5 * 50 );
			}   
		
			return Result;
		}

		#endregion - Read/Write DPI Stage -

		#region - Read/Write Sensor Calibration (Lifting Calibration) -

		/// <summary>
		/// Encodes minimumLength as half its value minus one, and timeout as double its value minus
		/// one. For example, minimumLength 10 becomes 4 and timeout 3 becomes 5.
		/// </summary>
		public bool SetSensorCalibrationStart ( uint minimumLength, uint timeout )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			byte minimumLengthByte = (byte)( ( minimumLength / 2 ) - 1 );
			byte timeoutByte = (byte)( ( timeout * 2 ) - 1 );

			SensorCalibrationStartFeatureReport report = new SensorCalibrationStartFeatureReport (
				minimumLengthByte, timeoutByte
			);

			return _hidDevice.SetFeature ( report );
		}

		public bool GetSensorCalibrationStart ( ref uint minimumLength, ref uint timeout )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			SensorCalibrationStartFeatureReport report = new SensorCalibrationStartFeatureReport ();

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );

			if ( Result )
			{
				// Reverses the encoding in SetSensorCalibrationStart: raw 4 gives (4+1)*2 = 10 and
				// raw 5 gives (5+1)/2 = 3. An odd minimumLength such as 11 was halved down when
				// sent, so it reads back as 10.
				minimumLength = (uint)( ( report.MinimumLength + 1 ) * 2 );
				timeout = (uint)( ( report.Timeout + 1 ) / 2 );
			}

			return Result;
		}

		/// <summary>
		/// Reads the calibration state and surface quality from a single report. A caller can call
		/// this repeatedly between start and stop to follow progress.
		/// </summary>
		public bool GetSensorCalibrationState ( ref SensorCalibrationState state, ref byte surfaceQuality )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			SensorCalibrationStateFeatureReport report = new SensorCalibrationStateFeatureReport ();

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );

			if ( Result )
			{
				state = report.State;
				surfaceQuality = report.SurfaceQuality;
			}

			return Result;
		}

		/// <summary>
		/// Always asks the device to keep the calibrated data. No stop mode is offered to callers.
		/// </summary>
		public bool SetSensorCalibrationStop ()
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			SensorCalibrationStopFeatureReport report = new SensorCalibrationStopFeatureReport ( SensorCalibrationStopMode.UseCalibratedData );

			return _hidDevice.SetFeature ( report );
		}

		public bool GetSensorCalibrationStop ( ref SensorCalibrationStopMode mode )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			SensorCalibrationStopFeatureReport report = new SensorCalibrationStopFeatureReport ();

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );

			if ( Result )
				mode = report.Mode;

			return Result;
		}

		/// <summary>
		/// Reads back the threshold and minimum values that the calibration produced.
		/// SetSensorLiftCutFunction accepts the same two values, together with a cut-off height.
		/// </summary>
		public bool GetSensorCalibrationValid ( ref byte rawDataThreshold, ref byte min_SQ_Run )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			SensorCalibrationValidFeatureReport report = new SensorCalibrationValidFeatureReport ();

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );

			if ( Result )
			{
				rawDataThreshold = report.RawDataThreshold;
				min_SQ_Run = report.Min_SQ_Run;
			}

			return Result;
		}

		public bool SetSensorLiftCutFunction ( byte rawDataThreshold, byte min_SQ_Run, byte liftCutOffHeight )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			SensorLiftCutFunctionFeatureReport report = new SensorLiftCutFunctionFeatureReport (
				rawDataThreshold, min_SQ_Run, liftCutOffHeight
			);

			return _hidDevice.SetFeature ( report );
		}

		public bool GetSensorLiftCutFunction ( ref byte rawDataThreshold, ref byte min_SQ_Run, ref byte liftCutOffHeight )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			SensorLiftCutFunctionFeatureReport report = new SensorLiftCutFunctionFeatureReport ();

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );

			if ( Result )
			{
				rawDataThreshold = report.RawDataThreshold;
				min_SQ_Run = report.Min_SQ_Run;
				liftCutOffHeight = report.LiftCutOffHeight;
			}

			return Result;
		}

		#endregion - Read/Write Sensor Calibration (Lifting Calibration) -

		#region - Configurations -

		/// <summary>
		/// The out parameters are zeroed first, so they are assigned on every path. They are filled
		/// only when the exchange works and the reply carries Success.
		/// </summary>
		public bool ReadConfiguration ( out ushort iapSize, out ushort apSize, out ushort sectorSize, out ushort pageSize )
		{
			iapSize = 0;
			apSize = 0;
			sectorSize = 0;
			pageSize = 0;

			if ( !_hidDevice.IsInitialized )
				return false;

			ReadConfigurationFeatureReport report = new ReadConfigurationFeatureReport ();

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );

			if ( Result == true && report.ResponseCommand == ResponseCommand.Success )
			{
				iapSize = report.IAPSize;
				apSize = report.APMaxSize;
				sectorSize = report.SectorSize;
				pageSize = report.PageSize;
			}

			// The return value reflects only the transfer. A reply with a response other than
			// Success returns true but leaves all four sizes at zero.
			return Result;
		}

		#endregion - Configurations -

		#region - Fn Lock -

		/// <summary>
		/// Sends the Default sub-command with 0x01 to disable or 0x00 to enable. The call counts as
		/// a success only when the reply also carries ResponseCommand.Success.
		/// </summary>
		public bool SetFnKeyDisabled ( bool disabled = true )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			byte disabledByte = (byte)( disabled ? 0x01 : 0x00 );

			FnKeyStateFeatureReport report = new FnKeyStateFeatureReport ( GeneralUsbSubCommand.Default, disabledByte );

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );
			if ( Result == true )
				Result = report.Command.ResponseCommand == ResponseCommand.Success;

			return Result;
		}

		public bool GetFnKeyDisabled ( ref bool disabled )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			// The GetState sub-command asks for the current state. The 0x00 data byte is only a
			// placeholder in the request.
			FnKeyStateFeatureReport report = new FnKeyStateFeatureReport ( GeneralUsbSubCommand.GetState, 0x00 );

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );
			if ( Result == true )
			{
				Result = report.Command.ResponseCommand == ResponseCommand.Success;

				if ( Result == true )
					disabled = report.DisableState == 0x01;
			}

			return Result;
		}

		#endregion - Fn Lock -

		#region - Factory Default -

		/// <summary>
		/// Sends the FactoryDefault main command without reading a reply. As with ResetMouse, true
		/// only means the report was sent.
		/// </summary>
		public bool ResetToFactoryDefault ()
		{  
			if ( !_hidDevice.IsInitialized )
				return false;

			GeneralUsbFeatureReport report = new GeneralUsbFeatureReport ( GeneralUsbMainCommand.FactoryDefault, GeneralUsbSubCommand.None, GeneralUsbSubCommand.None );

			return _hidDevice.SetFeature ( report );
		}

		#endregion - Factory Default -

		#region - KeyPosition Information Report -

		public bool SetKeyPositionInformationReport ( bool enable )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			// Enabling is encoded as the AP sub-command and disabling as None.
			// GetKeyPositionInformationReport decodes the state by the same rule.
			GeneralUsbSubCommand subCommand = enable ? GeneralUsbSubCommand.AP : GeneralUsbSubCommand.None;

			KeyPositionInformationReportEnableDisableFeatureReport report 
				= new KeyPositionInformationReportEnableDisableFeatureReport ( GeneralUsbSubCommand.Default, subCommand );

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );

			if ( Result == true )
				Result = report.Command.ResponseCommand == ResponseCommand.Success;

			return Result;
		}

		public bool GetKeyPositionInformationReport ( ref bool enable )
		{
			if ( !_hidDevice.IsInitialized )
				return false;

			KeyPositionInformationReportEnableDisableFeatureReport report
				= new KeyPositionInformationReportEnableDisableFeatureReport ( GeneralUsbSubCommand.GetState, GeneralUsbSubCommand.None );

			bool Result = _hidDevice.SetAndGetFeature ( ref report, 5 );

			if ( Result == true )
			{
				Result = report.Command.ResponseCommand == ResponseCommand.Success;

				if ( Result == true )
					enable = report.State == GeneralUsbSubCommand.AP;
			}

			return Result;
		}

		#endregion - KeyPosition Information Report -

		#endregion - Functions -

		/// <summary>
		/// Pairs a firmware file name with the version it contains. The version is compared against
		/// the device version joined from its high and low bytes.
		/// </summary>
		public struct FIRMWARE
		{
			public string Filename;
			public ushort Version;

			public FIRMWARE ( string filename, ushort version )
			{
				Filename = filename;
				Version = version;
			}
		}

		#endregion - Dll Methods -
	}
}
