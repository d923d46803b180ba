using System.Collections.Generic;
using Precision.Core.Enumerations;
using Precision.Core.Protocols;
using Precision.Core.Protocols.Led;

namespace Precision.Core.Interfaces;
/// <summary>
/// Controller interface covering fans, thermistors, lighting, profiles and firmware; each bool
/// method returns false when the transfer fails.
/// </summary>
public interface IICX4Ctrl: II2cDevice2
{
    #region Device of WMI_ICX4_AP
    /// <summary>
    /// Result after the method Initialize
    /// </summary>
    bool IsInitialized { get; }
    /// <summary>
    /// On Reset
    /// 1. Polling
    /// 2. When reset is done, read the following protocol:
    ///     3131 - ReadModelSettingData
    ///     3231 - ReadThermistorTemperatureCurveData_Main
    ///     3232 - ReadThermistorTemperatureCurveData_Auxiliary
    ///     3233 - ReadThermistorTemperatureCurveData_CPU
    ///     3234 - ReadThermistorTemperatureCurveData_GPU_1
    ///     3235 - ReadThermistorTemperatureCurveData_GPU_2
    ///     3331 - ReadThermistorTemperatureCurveOffsetData_Main
    ///     3332 - ReadThermistorTemperatureCurveOffsetData_Auxiliary
    ///     3333 - ReadThermistorTemperatureCurveOffsetData_CPU
    ///     3334 - ReadThermistorTemperatureCurveOffsetData_GPU_1
    ///     3335 - ReadThermistorTemperatureCurveOffsetData_GPU_2
    ///     3634 - DefaultProfileSetFlagStatus, LED/RGB use this value to judge to use default. AC/RGB use this value to judge which type of AC behavior.
    ///     3635 - SaveProfileFlag, LED/RGB use this value to judge which profile reading.
    /// </summary>
    bool UpdateModelSettingData(ref ModelSettingDataProtocol protocol, bool checksumEnable = true);
    /// <summary>
    /// Fills the protocol from the device; the result is meaningful only when the method returns
    /// true.
    /// </summary>
    bool ReadModelSettingData(out ModelSettingDataProtocol protocol);
    /// <summary>
    /// Writes the thermistor temperature curve; with checksumEnable false the frame is sent without
    /// its checksum byte.
    /// </summary>
    bool UpdateThermistorTemperatureCurveData(ref ThermistorTemperatureDataProtocol protocol, bool checksumEnable = true);
    bool ReadThermistorTemperatureCurveData(out ThermistorTemperatureDataProtocol protocol);
    /// <summary>
    /// Writes the per-thermistor offsets, which use the same protocol layout as the curve data.
    /// </summary>
    bool UpdateThermistorTemperatureOffsetData(ref ThermistorTemperatureDataProtocol protocol, bool checksumEnable = true);
    bool ReadThermistorTemperatureOffsetData(out ThermistorTemperatureDataProtocol protocol);
    /// <summary>
    /// Passed by ref so the value the device reports back can be read after the call.
    /// </summary>
    bool ModelSettingDataUpdateEnable(ref bool updateEnable, bool checksumEnable = true);
    /// <summary>
    /// Set fan all information
    /// </summary>
    /// <param name="fanIndex">MAIN, AUXILIARY, CPU, GPU_1, GPU_2</param>
    /// <param name="fanModeFW">AUTO or NONE</param>
    bool SetFanControl(FanIndex fanIndex, FanModeFW40 fanModeFW, byte settingRPMPercent, ushort offsetRPM, bool checksumEnable = true);
    /// <summary>
    /// 現在風扇的可能設置及資訊
    /// </summary>
    bool GetFanControl40(FanIndex fanIndex, out FanModeFW40 fanModeFW, out byte settingRPMPercent, out ushort offsetRPM, out byte currentRPMPercent, out ushort currentRPM);
    /// <summary>
    /// Sets every fan in one transfer; each fan's write flag in the protocol decides whether its
    /// entry is applied.
    /// </summary>
    bool SetAllFanControl(ref AllFanControlProtocol protocol, bool checksumEnable = true);
    bool GetAllFanControl(out AllFanControlProtocol protocol);
    bool ReadAllFanCurrentBehavior(out AllFanCurrentBehaviorProtocol protocol);
    /// <summary>
    /// The caller owns the array and gets one flag per fan; it must be long enough for every fan
    /// index.
    /// </summary>
    bool ReadAllFanDetect(bool[] fans);
    bool ReadPowerConnectorStatus(out PowerConnectorStatusProtocol protocol);
    bool ReadThermistorADC_Step(out ThermistorADC_StepProtocol protocol);
    bool ReadThermistorVoltage(out ThermistorVoltageProtocol protocol);
    bool ReadThermistorTemperature(out ThermistorTemperatureProtocol protocol);
    bool ReadThermistorOffsetTemperature(out ThermistorOffsetTemperatureProtocol protocol);
    bool SetPowerConnectorAlertLED(ref PowerConnectorAlertLED_Protocol protocol, bool checksumEnable = true);
    bool GetPowerConnectorAlertLED(out PowerConnectorAlertLED_Protocol protocol);
    /// <summary>
    /// fanIndex selects one fan's thermistor source and curve points; the all-fan calls below cover
    /// every fan at once.
    /// </summary>
    bool SetFanTemperatureCurveThermistorSelectAndCurvePoint(uint fanIndex, ref FanTemperatureCurveThermistorSelectAndCurvePointProtocol protocol, bool checksumEnable = true);
    bool GetFanTemperatureCurveThermistorSelectAndCurvePoint(uint fanIndex, out FanTemperatureCurveThermistorSelectAndCurvePointProtocol protocol);
    bool SetAllFanTemperatureCurveThermistorSelect(ref AllFanTemperatureCurveThermistorSelectProtocol protocol, bool checksumEnable = true);
    bool GetAllFanTemperatureCurveThermistorSelect(out AllFanTemperatureCurveThermistorSelectProtocol protocol);
    bool SetAllFanTemperatureCurvePoint(ref AllFanTemperatureCurvePointProtocol protocol, bool checksumEnable = true);
    bool GetAllFanTemperatureCurvePoint(out AllFanTemperatureCurvePointProtocol protocol);
    /// <summary>
    /// Commits the current settings to the profile so they survive a reset or reload.
    /// </summary>
    bool SaveProfile(bool checksumEnable = true);
    /// <summary>
    /// 3633 + 3634 = 0xFF
    /// 6633 + 6634 = 0xFF
    /// </summary>
    bool ResetToFactoryDefault(bool checksumEnable = true);
    /// <summary>
    /// 當切換到AC且使用 MS 3632 + mb HotKey改變 in “0x30A2 - FanControl” 時，自動執行 3633
    /// </summary>
    bool ResetFanOfProfileToDefault(bool checksumEnable = true);
    /// <summary>
    /// Only the fans marked true are reset; the overload without an array resets every fan.
    /// </summary>
    bool ResetFanOfProfileToDefault(bool[] fans, bool checksumEnable = true);
    /// <summary>
    /// Resets the temperature curves of all fans in the profile.
    /// </summary>
    bool ResetTemperatureCurveOfProfileToDefault(bool checksumEnable = true);
    /// <summary>
    /// 當切換到AC且使用 MS 3632 + mb HotKey改變 in “0x30A2 - FanControl” 時，自動執行 3634
    /// </summary>
    bool ResetTemperatureCurveOfProfileToDefault(SaveOption[] fans, bool checksumEnable = true);
    /// <summary>
    /// Resets the lighting of every LED in the profile; the overload below takes one flag per LED.
    /// </summary>
    bool ResetARGBofProfileToDefault(bool checksumEnable = true);
    bool ResetARGBofProfileToDefault(bool[] leds, bool checksumEnable = true);
    /// <summary>
    /// ReloadProfile reads back the saved profile, while ReloadDefaultProfile reads back the
    /// factory default.
    /// </summary>
    bool ReloadProfile(bool checksumEnable = true);
    bool ReloadDefaultProfile(bool checksumEnable = true);
    /// <summary>
    /// Using in AR and AP share
    /// </summary>
    bool SetARGB_SingleControl<T>(LedIndex ledIndex, ref T protocol, bool checksumEnable = true) where T : ProtocolResponseBase;
    /// <summary>
    /// Using in AR and AP share
    /// </summary>
    bool GetARGB_SingleControl<T>(LedIndex ledIndex, out T protocol) where T : ProtocolBase, new();
    /// <summary>
    /// Using in AP, AR port a command
    /// </summary>
    bool SetARGB_LengthControl(LedIndex ledIndex, ref byte length, bool checksumEnable = true);
    /// <summary>
    /// Using in AP, AR port a command
    /// </summary>
    bool GetARGB_LengthControl(LedIndex ledIndex, out byte length);
    /// <summary>
    /// Sends raw test bytes, and GetProtocolTest reads them back, so the bus can be checked with a
    /// round trip.
    /// </summary>
    bool SetProtocolTest(byte[] testData, bool checksumEnable = true);
    bool GetProtocolTest(out byte[] testData);
    bool ReadDeviceInformation(out DeviceInformationProtocol protocol);
    bool SetLightEffectModeControl(LedIndex ledIndex, ref LightEffectMode mode, ref bool synchronize, bool checksumEnable = true);
    /// <summary>
    /// Sets the modes of all LEDs in one call; the ref arguments return what the device reports
    /// back.
    /// </summary>
    bool SetLightEffectModeControl(ref LightEffectMode[] modes, ref bool synchronize, bool checksumEnable = true);
    bool GetLightEffectModeControl(LedIndex ledIndex, out LightEffectMode mode);
    /// <summary>
    /// Using in AP
    /// </summary>
    bool SetLightEffectControl<T>(Register register, ref T protocol, bool checksumEnable = true) where T : ProtocolResponseBase;
    /// <summary>
    /// Using in AP
    /// </summary>
    bool GetLightEffectControl<T>(Register register, out T protocol) where T : ProtocolResponseBase, new();
    /// <summary>
    /// 6833 + 6834 = 0xFF
    /// 6633 + 6634 = 0xFF
    /// </summary>
    bool SetLightEffectStaticOnControl(LedIndex ledIndex, ref Protocols.Led.ARGB color, bool changeLightEffect = false, bool checksumEnable = true);
    /// <summary>
    /// The Get variants of the light effects return the values currently stored on the device for
    /// that LED.
    /// </summary>
    bool GetLightEffectStaticOnControl(LedIndex ledIndex, out Protocols.Led.ARGB color);
    /// <summary>
    /// 6833 + 6834 = 0xFF
    /// 6633 + 6634 = 0xFF
    /// </summary>
    bool SetLightEffectBreathingControl(LedIndex ledIndex, ref byte brightness, ref Protocols.Led.RGB[] colors, ref ushort cycleTime, bool changeLightEffect = false, bool checksumEnable = true);
    bool GetLightEffectBreathingControl(LedIndex ledIndex, out byte brightness, out Protocols.Led.RGB[] colors, out ushort cycleTime);
    /// <summary>
    /// 6833 + 6834 = 0xFF
    /// 6633 + 6634 = 0xFF
    /// </summary>
    bool SetLightEffectRainbowControl(LedIndex ledIndex, ref byte brightness, ref ushort cycleTime, bool changeLightEffect = false, bool checksumEnable = true);
    bool GetLightEffectRainbowControl(LedIndex ledIndex, out byte brightness, out ushort cycleTime);
    /// <summary>
    /// 6833 + 6834 = 0xFF
    /// 6633 + 6634 = 0xFF
    /// </summary>
    bool SetLightEffectPulseControl(LedIndex ledIndex, ref byte brightness, ref Protocols.Led.RGB[] colors, ref ushort cycleTime, bool changeLightEffect = false, bool checksumEnable = true);
    bool GetLightEffectPulseControl(LedIndex ledIndex, out byte brightness, out Protocols.Led.RGB[] colors, out ushort cycleTime);
    /// <summary>
    /// 6833 + 6834 = 0xFF
    /// 6633 + 6634 = 0xFF
    /// </summary>
    bool SetLightEffectRainbowWaveControl(LedIndex ledIndex, ref byte brightness, ref ushort cycleTime, bool changeLightEffect = false, bool checksumEnable = true);
    bool GetLightEffectRainbowWaveControl(LedIndex ledIndex, out byte brightness, out ushort cycleTime);
    /// <summary>
    /// 6833 + 6834 = 0xFF
    /// 6633 + 6634 = 0xFF
    /// </summary>
    bool SetLightEffectWaveControl(LedIndex ledIndex, ref byte brightness, ref Protocols.Led.RGB color, ref ushort cycleTime, bool changeLightEffect = false, bool checksumEnable = true);
    bool GetLightEffectWaveControl(LedIndex ledIndex, out byte brightness, out Protocols.Led.RGB color, out ushort cycleTime);
    /// <summary>
    /// 6833 + 6834 = 0xFF
    /// 6633 + 6634 = 0xFF
    /// </summary>
    bool SetLightEffectStarControl(LedIndex ledIndex, ref byte brightness, ref ushort cycleTime, bool changeLightEffect = false, bool checksumEnable = true);
    bool GetLightEffectStarControl(LedIndex ledIndex, out byte brightness, out ushort cycleTime);
    /// <summary>
    /// 6833 + 6834 = 0xFF
    /// 6633 + 6634 = 0xFF
    /// </summary>
    bool SetLightEffectColorStackControl(LedIndex ledIndex, ref byte brightness, ref ICXLed.Direction direction, ref Protocols.Led.RGB[] colors, ref ushort cycleTime, bool changeLightEffect = false, bool checksumEnable = true);
    bool GetLightEffectColorStackControl(LedIndex ledIndex, out byte brightness, out ICXLed.Direction direction, out Protocols.Led.RGB[] colors, out ushort cycleTime);
    /// <summary>
    /// 6833 + 6834 = 0xFF
    /// 6633 + 6634 = 0xFF
    /// </summary>
    bool SetLightEffectTemperatureControl(LedIndex ledIndex, List<AreaTemperatureRGBDefine> areas, bool changeLightEffect = false, bool checksumEnable = true);
    /// <summary>
    /// The caller owns the list, and the method fills it with the temperature areas of the LED.
    /// </summary>
    bool GetLightEffectTemperatureControl(LedIndex ledIndex, List<AreaTemperatureRGBDefine> areas);
    /// <summary>
    /// Erase APFW main flash. Need one byte checksum from APFW
    /// </summary>
    bool EraseAPFirmware(int delayTime, bool checksumEnable = true);
    /// <summary>
    /// Erase APFW main flash. Need one byte checksum from APFW
    /// </summary>
    bool EraseSector(byte sectorNumber, int delayTime, bool checksumEnable = true);
    /// <summary>
    /// 1. Bin file need send to APFW main flash, plus using 3931 from ICX
    /// 2. This command need add a delay time send to next packet(suggestion: 250ms)
    /// </summary>
    /// <param name="delayTime">The delay time is suggestion for 10ms</param>
    bool UpdateAPFirmware(ushort maximumFirmwareDataBlock, ushort currentFirmwareDataBlock, byte[] firmwareData, int delayTime, bool checksumEnable = true);
    /// <summary>
    /// Reads one block into the caller's buffer, which must be large enough for a whole block.
    /// </summary>
    bool ReadAPFirmware(ushort firmwareDataBlock, byte[] firmwareData, int delayTime, bool checksumEnable = true);
    /// <summary>
    /// Need checksum, checksum from ICX
    /// </summary>
    bool UpdateAPFirmwareMaximumFirmwareDataBlockAndChecksum(ref ushort maximumFirmwareDataBlock, ref byte firmwareChecksum, bool checksumEnable = true);
    /// <summary>
    /// Returns the block count and checksum the firmware update uses.
    /// </summary>
    bool ReadFirmwareUpdateParameter(out FirmwareUpdateParameterProtocol protocol);
    /// <summary>
    /// Reset APFW, please wait 1000 - 3000ms to online, suggestion is 1500ms.
    /// </summary>
    bool MCU_Reset(int delayTime, bool checksumEnable = true);
    /// <summary>
    /// Power on self test mode to IAPFW
    /// </summary>
    bool EnterIAPFirmware(int delayTime, bool checksumEnable = true);
    /// <summary>
    /// UpdateFirmware
    /// </summary>
    StatusCode UpdateFirmware(string fullname);
    #endregion
}
