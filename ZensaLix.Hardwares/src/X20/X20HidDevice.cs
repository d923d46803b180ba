/*
 * Wraps a raw HID handle and exposes one get or set method per device setting, each building a
 * typed feature report and exchanging it through SetAndGetFeature. Almost every method follows the
 * same pattern: it returns false at once if the handle is not initialized, then makes up to
 * ReTryCount attempts, sleeping before each one. An attempt counts only when the transport call
 * returns true and the echoed command status is CommandSuccessful. The profile ID found by
 * GetDeviceProfileInfo, or set through CurrentActiveProfileId, is stored and reused by the
 * calibration enable and data methods, so a profile read should come before calibration calls.
 */
using ZensaLix.Hardwares.X20.Defines;
using System;
using System.Linq;
using System.Text;

namespace ZensaLix.Hardwares.X20 { 
    /// <summary>
    /// Nearly all reports are addressed to commandDevice, which the constructor picks from the
    /// product ID. The firmware and connection-status queries build their reports without it.
    /// </summary>
    public class X20HidDevice
    {
        #region Private Member
        /// <summary>
        /// Every method reads this handle without a null check. The constructor also dereferences
        /// it, so it must be non-null from the start.
        /// </summary>
        private readonly IHidDevice _hidDevice;
        #endregion

        #region Public Properties
        /// <summary>
        /// Returns 0 instead of reading the handle when it is null, so callers can query the IDs
        /// without dereferencing a missing device.
        /// </summary>
        public ushort VendorId { get { return _hidDevice == null ? (ushort)0 : _hidDevice.VendorId; } }
        public ushort ProductId { get { return _hidDevice == null ? (ushort)0 : _hidDevice.ProductId; } }
        /// <summary>
        /// Set only in the constructor. For any product ID other than the one checked there, it
        /// keeps the enum's default value.
        /// </summary>
        public readonly CommandDeviceID commandDevice; 
        #endregion

        #region private Members
        /// <summary>
        /// Profile ID passed to SetCalibrationEnable, SetCalibrationData and GetCalibrationData. It
        /// starts at 1, is overwritten by GetDeviceProfileInfo whenever the device reports a
        /// non-zero profile, and can also be set through CurrentActiveProfileId.
        /// </summary>
        private uint _currentActiveProfileId = 1;
        /// <summary>
        /// Upper bound on attempts for most exchanges. With the usual 20 ms pre-send sleep, a call
        /// that fails every time waits at least 10 × 20 = 200 ms before returning false.
        /// </summary>
        private uint ReTryCount = 10;
        #endregion

        #region Ctor
        public X20HidDevice(IHidDevice hidDevice)
        {
            _hidDevice = hidDevice;
            // Product ID 9218 selects the wireless command target. Every other product ID falls
            // through with commandDevice left at its default.
            if(_hidDevice.ProductId == 9218)
            {
                commandDevice = CommandDeviceID.Wireless;
            }
        }
        #endregion


        /// <summary>
        /// Queries the version of the unit addressed as CommandDeviceID.Device, regardless of
        /// commandDevice. The four ref outputs are written only on a successful attempt and left
        /// unchanged on failure.
        /// </summary>
        public bool GetFirmwareVersion(ref byte versionHigh, ref byte versionMiddle, ref byte versionLow, ref byte versionTest)
        {
            if (_hidDevice.IsInitialized == false)
                return false;
            bool Ret = false;
            for(int i = 0; i < ReTryCount; i++)
            {
                // Each attempt starts with a 20 ms pause, so back-to-back requests to the device
                // are spaced at least that far apart.
                System.Threading.Thread.Sleep(20);
                // A fresh report is built every attempt because SetAndGetFeature takes it by ref
                // and fills it with the reply. Reusing it would resend the previous reply's
                // contents.
                FirmwareVersionFeatureReport feature = new FirmwareVersionFeatureReport( CommandDeviceID.Device);
                Ret = _hidDevice.SetAndGetFeature<FirmwareVersionFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    versionHigh = feature.VersionHigh;
                    versionMiddle = feature.VersionMiddle;
                    versionLow = feature.VersionLow;
                    versionTest = feature.VersionTest;
                    break;
                }
                // Clears Ret when the transport succeeded but the status was not
                // CommandSuccessful. Without this, running out of attempts could still return
                // true.
                Ret = false;
            }

            return Ret;
        }
        /// <summary>
        /// Same exchange as GetFirmwareVersion, but the report is addressed to
        /// CommandDeviceID.Mouse rather than Device, so the reply describes the other unit.
        /// </summary>
        public bool GetFirmwareVersionDongleToMouse(ref byte versionHigh, ref byte versionMiddle, ref byte versionLow, ref byte versionTest)
        {
            if (_hidDevice.IsInitialized == false)
                return false;
            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(20);
                FirmwareVersionFeatureReport feature = new FirmwareVersionFeatureReport(CommandDeviceID.Mouse);
                Ret = _hidDevice.SetAndGetFeature<FirmwareVersionFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    versionHigh = feature.VersionHigh;
                    versionMiddle = feature.VersionMiddle;
                    versionLow = feature.VersionLow;
                    versionTest = feature.VersionTest;
                    break;
                }
                Ret = false;
            }

            return Ret;
        }

        /// <summary>
        /// Reads the charging state and battery level from the unit selected by commandDevice. Both
        /// outputs stay untouched unless an attempt succeeds.
        /// </summary>
        public bool GetDeviceBatteryInfo(ref ChargingStatus chargingStatus, ref byte batteryLevel)
        {
            bool Ret = false;
            if (_hidDevice.IsInitialized == false)
                return false;

            for(int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(20);
                DeviceBatteryInfoFeatureReport feature = new DeviceBatteryInfoFeatureReport(this.commandDevice);
                Ret = _hidDevice.SetAndGetFeature<DeviceBatteryInfoFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    chargingStatus = feature.ChargingStatus;
                    batteryLevel = feature.BatteryLevel;
                    break;
                }
                Ret = false;
            }

            return Ret;
        }
        /// <summary>
        /// Reads the active profile and caches it in _currentActiveProfileId for the calibration
        /// methods.
        /// </summary>
        public bool GetDeviceProfileInfo(ref byte activeProfileID)
        {
            if (_hidDevice.IsInitialized == false)
                return false;

            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                Console.WriteLine("GetDeviceProfileInfo : " + i);
                System.Threading.Thread.Sleep(20);
                DeviceProfileInfoFeatureReport feature = new DeviceProfileInfoFeatureReport(this.commandDevice);
                Ret = _hidDevice.SetAndGetFeature<DeviceProfileInfoFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    // A reported profile of 0 is treated as not ready yet. The attempt is counted
                    // as a failure and the loop retries, so neither the output nor the cached ID
                    // is ever set to 0 here.
                    if( feature.ActiveProfileID != 0 )
                    {
                        activeProfileID = feature.ActiveProfileID;
                        _currentActiveProfileId = feature.ActiveProfileID;
                        break;
                    }
                    else
                    {
                        Ret = false;
                        continue;
                    }
                }
                Ret = false;
            }

            return Ret;
        }
        /// <summary>
        /// Writes the sleep time once, returning on the first successful attempt. The report is
        /// built once outside the loop and reused across retries.
        /// </summary>
        public bool SetDeviceSleepTime(ushort sleepTime)
        {
            if (_hidDevice.IsInitialized == false)
                return false;

            DeviceSleepTimeFeatureReport feature = new DeviceSleepTimeFeatureReport(commandDevice, sleepTime);
            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                // The device expects the value byte-swapped. GetBytes and ToUInt16 use the same
                // host order, so reversing in between always swaps the two bytes: 300 (0x012C) is
                // sent as 0x2C01, which is 11265.
                var buff = BitConverter.GetBytes(sleepTime);
                Array.Reverse(buff);
                // Reassigned on every attempt because the previous SetAndGetFeature call may have
                // overwritten the reused report with the reply.
                feature.SleepTime = BitConverter.ToUInt16(buff, 0);
                System.Threading.Thread.Sleep(20);
                Ret = _hidDevice.SetAndGetFeature<DeviceSleepTimeFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    return Ret;
                }
                Ret = false;
            }

            return Ret;
        }

        /// <summary>
        /// Reads the sleep time and applies the same byte swap in reverse. A raw field of 0x2C01
        /// comes back to the caller as 300.
        /// </summary>
        public bool GetDeviceSleepTime(ref ushort sleepTime)
        {
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }

            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(20);
                DeviceSleepTimeFeatureReport feature = new DeviceSleepTimeFeatureReport(commandDevice);
                Ret = _hidDevice.SetAndGetFeature<DeviceSleepTimeFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    var buffer = BitConverter.GetBytes(feature.SleepTime);
                    Array.Reverse(buffer);
                    sleepTime = BitConverter.ToUInt16(buffer, 0);
                    return Ret;
                }
                Ret = false;
            }

            return Ret;
        }
        /// <summary>
        /// Sends the connect mode and report rate for one profile. The profile ID and both values
        /// are passed straight into the report constructor without range checks.
        /// </summary>
        public bool SetDevicePollingInfo(byte profileID, ConnectMode mode, ReportRate reportRate)
        {
            if (_hidDevice.IsInitialized == false)
                return false;

            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(20);
                DevicePollingInfoFeatureReport feature = new DevicePollingInfoFeatureReport(this.commandDevice, profileID, mode, reportRate);
                Ret = _hidDevice.SetAndGetFeature<DevicePollingInfoFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    break;
                }
                Ret = false;
            }

            return Ret;
        }
        /// <summary>
        /// Requests polling data for one profile and narrows the reply to known enum values.
        /// </summary>
        public bool GetDevicePollingInfo(byte profileID, ref ConnectMode mode, ref ReportRate reportRate)
        {
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }

            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(20);
                DevicePollingInfoFeatureReport feature = new DevicePollingInfoFeatureReport(this.commandDevice);
                feature.ProfileID = profileID;
                // Polling is set to Unknown before the request so the outgoing report carries no
                // stale rate value for this query.
                feature.Polling = ReportRate.Unknown;
                Ret = _hidDevice.SetAndGetFeature<DevicePollingInfoFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    // Any mode other than the three listed is returned as ConnectMode.Unknown, so
                    // callers only ever see recognized modes or Unknown.
                    switch(feature.Mode)
                    {
                        case ConnectMode.Wired:
                        case ConnectMode.Wireless24G:
                        case ConnectMode.Wireless50G:
                            mode = feature.Mode;
                            break;
                        default:
                            mode = ConnectMode.Unknown;
                            break;
                    }

                    // Only these four rates are passed through; any other value in the reply is
                    // reported as ReportRate.Unknown.
                    switch( feature.Polling )
                    {
                        case ReportRate.Wired:
                        case ReportRate.Wireless:
                        case ReportRate._250Hz:
                        case ReportRate._125Hz:
                            reportRate = feature.Polling;
                            break;
                        default:
                            reportRate = ReportRate.Unknown;
                            break;
                    }
                    return Ret;
                }
                Ret = false;
            }

            return Ret;
        }

        /// <summary>
        /// Writes up to five DPI stages for a profile. Longer arrays are rejected before anything
        /// is sent.
        /// </summary>
        public bool SetDeviceDPIStagesInfo(byte profileID, byte stageCount, Stage[] stages)
        {
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }
            if( stages.Length > 5 )
            {
                return false;
            }

            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(20);
                DeviceDPIStagesInfoFeatureReport feature = new DeviceDPIStagesInfoFeatureReport(this.commandDevice, profileID,stages);
                // MaxStage comes from stageCount, not from stages.Length. The caller can therefore
                // declare fewer active stages than the array holds, for example 3 active out of 5
                // supplied.
                feature.MaxStage = stageCount;
                Ret = _hidDevice.SetAndGetFeature<DeviceDPIStagesInfoFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    break;
                }
                Ret = false;
            }
            
            return Ret;
        }
        /// <summary>
        /// Reads the stage table into the caller's array. Its length, at most 5, decides how many
        /// entries are copied. This method uses 30 ms for both the pause and the exchange argument,
        /// instead of the usual 20.
        /// </summary>
        public bool GetDeviceDPIStagesInfo(byte profileID, ref Stage[] stages, ref byte _maxStages)
        {
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }
            if (stages.Length > 5)
            {
                return false;
            }

            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(30);//寫入之後換停止的時間
                DeviceDPIStagesInfoFeatureReport feature = new DeviceDPIStagesInfoFeatureReport(this.commandDevice);
                feature.ProfileID = profileID;
                Ret = _hidDevice.SetAndGetFeature<DeviceDPIStagesInfoFeatureReport>(ref feature, 30);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    _maxStages = feature.MaxStage;
                    // Copies only stages.Length entries. A 3-element array receives stages 0 to 2
                    // of the reply, and any further reported stages are dropped.
                    for( int j = 0; j < stages.Length; j ++)
                    {
                        stages[j] = feature.Stages[j];
                    }
                    break;
                }
                Ret = false;
            }

            return Ret;
        }
        /// <summary>
        /// Selects which stored DPI stage of the profile is active. The stage index goes to the
        /// device unchecked.
        /// </summary>
        public bool SetDeviceDPIActiveStageInfo(byte profileID, byte activeStage)
        {
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }

            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(20);
                DeviceDPIActiveStageInfoFeatureReport feature = new DeviceDPIActiveStageInfoFeatureReport(this.commandDevice, profileID,activeStage);
                Ret = _hidDevice.SetAndGetFeature<DeviceDPIActiveStageInfoFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    break;
                }
                Ret = false;
            }

            return Ret;
        }
        /// <summary>
        /// Reads the active stage index for a profile, using the longer 30 ms spacing. activeStage
        /// changes only on success.
        /// </summary>
        public bool GetDeviceDPIActiveStageInfo(byte profileID, ref byte activeStage)
        {
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }

            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(30);//寫入之後換停止的時間
                DeviceDPIActiveStageInfoFeatureReport feature = new DeviceDPIActiveStageInfoFeatureReport(this.commandDevice);
                feature.ProfileID = profileID;
                Ret = _hidDevice.SetAndGetFeature<DeviceDPIActiveStageInfoFeatureReport>(ref feature, 30);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    activeStage = feature.ActiveStage;
                    break;
                }
                Ret = false;
            }

            return Ret;
        }
        /// <summary>
        /// Writes the sensor mode for a profile, reusing one report across all attempts.
        /// </summary>
        public bool SetSensorAdvanceInfo(byte profileID, SensorMode sensorMode)
        {
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }

            SensorAdvanceInfoFeatureReport feature = new SensorAdvanceInfoFeatureReport(this.commandDevice, sensorMode);
            feature.ProfileID = profileID;
            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                // ProfileID is restored before each send because the previous attempt's
                // SetAndGetFeature may have replaced the report's contents with the reply.
                feature.ProfileID = profileID;
                System.Threading.Thread.Sleep(20);
                Ret = _hidDevice.SetAndGetFeature<SensorAdvanceInfoFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    break;
                }
                Ret = false;
            }

            return Ret;
        }
        /// <summary>
        /// sensorMode is assigned SensorMode.None up front to satisfy the out contract. It keeps
        /// that value on every failure path, including an uninitialized handle.
        /// </summary>
        public bool GetSensorAdvanceInfo(byte profileID, out SensorMode sensorMode)
        {
            sensorMode = SensorMode.None;
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }

            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(20);
                SensorAdvanceInfoFeatureReport feature = new SensorAdvanceInfoFeatureReport(this.commandDevice);
                feature.ProfileID = profileID;
                Ret = _hidDevice.SetAndGetFeature<SensorAdvanceInfoFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    sensorMode = feature.SensorMode;
                    return Ret;
                }
                Ret = false;
            }

            return Ret;
        }

        public bool SetJumpToDPIInfo()
        {
            return false;
        }

        public bool GetJumpToDPIInfo()
        {
            return false;
        }

        /// <summary>
        /// Sends a calibration mode command to the unit selected by commandDevice.
        /// </summary>
        public bool SetCalibrationInfo(CalibrationMode  calibrationMode)
        {
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }

            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(20);
                CalibrationInfoFeatureReport feature = new CalibrationInfoFeatureReport(this.commandDevice,calibrationMode);
                Ret = _hidDevice.SetAndGetFeature<CalibrationInfoFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    break;
                }
                Ret = false;
            }
            
            return Ret;
        }
        /// <summary>
        /// Reads the current calibration mode. The out value is CalibrationMode.Stop whenever the
        /// call returns false.
        /// </summary>
        public bool GetCalibrationInfo(out CalibrationMode calibrationMode)
        {
            calibrationMode = CalibrationMode.Stop;
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }

            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(20);
                CalibrationInfoFeatureReport feature = new CalibrationInfoFeatureReport(this.commandDevice);
                Ret = _hidDevice.SetAndGetFeature<CalibrationInfoFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    calibrationMode = feature.CalibrationMode;
                    break;
                }
                Ret = false;
            }
            
            return Ret;
        }
        /// <summary>
        /// Enables or disables calibration for the cached active profile, not a caller-supplied
        /// one. Call GetDeviceProfileInfo or set CurrentActiveProfileId first if the cached value
        /// of 1 is not the right profile.
        /// </summary>
        public bool SetCalibrationEnable(bool enable = true)
        {
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }

            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(20);
                CalibrationEnableFeatureReport feature = new CalibrationEnableFeatureReport(this.commandDevice, _currentActiveProfileId, enable);
                Ret = _hidDevice.SetAndGetFeature<CalibrationEnableFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    break;
                }
                Ret = false;
            }
            
            return Ret;
        }
        /// <summary>
        /// Writes the low and high thresholds for one sensor in the cached active profile. Note
        /// that the profile ID is the first constructor argument here, unlike the other report
        /// types.
        /// </summary>
        public bool SetCalibrationData(byte sensorId, byte lowThreshold, byte highThreshold)
        {
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }

            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(20);
                CalibrationDataFeatureReport feature = new CalibrationDataFeatureReport(_currentActiveProfileId, this.commandDevice, sensorId, lowThreshold, highThreshold);
                Ret = _hidDevice.SetAndGetFeature<CalibrationDataFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    break;
                }
                Ret = false;
            }

            return Ret;
        }
        /// <summary>
        /// Reads one sensor's thresholds for the cached active profile. Both ref outputs are left
        /// as passed in when every attempt fails.
        /// </summary>
        public bool GetCalibrationData(byte sensorId, ref byte lowThreshold, ref byte highThreshold)
        {
            if(_hidDevice.IsInitialized == false)
            {
                return false;
            }

            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(20);
                CalibrationDataFeatureReport feature = new CalibrationDataFeatureReport(_currentActiveProfileId, commandDevice, sensorId);
                Ret = _hidDevice.SetAndGetFeature<CalibrationDataFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    lowThreshold = feature.LowThreshold;
                    highThreshold = feature.Highthreshold;
                    break;
                }
                Ret = false;
            }

            return Ret;
        }        

        /// <summary>
        /// Maps a button to another button ID by packing the target into a single data byte with
        /// FunctionID.Button and function-key mode off.
        /// </summary>
        public bool SetButtonMapping(byte profileID, ButtonID buttonID, ButtonID newButtonID)
        {
            bool Ret = false;
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }

            byte[] data = { (byte)newButtonID };

            for(int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(20);
                ButtonMappingFeatureReport feature = new ButtonMappingFeatureReport(this.commandDevice, profileID, buttonID, false, FunctionID.Button, data);
                // The two sizes are overwritten after construction: 10 for the command header size
                // and 1 for the payload length, matching the one-byte data array.
                feature.Command.DataSize = 10;
                feature.DataSize = 1;
                Ret = _hidDevice.SetAndGetFeature<ButtonMappingFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    break;
                }
                Ret = false;
            }
            
            return Ret;
        }
        /// <summary>
        /// Reads a button's mapping with its own budget of 20 attempts at 30 ms, ignoring
        /// ReTryCount. The out values are preset so they are defined even when the handle is
        /// uninitialized or every attempt fails.
        /// </summary>
        public bool GetButtonMapping(byte profileID, ButtonID buttonID, out bool fnOnOff, out FunctionID functionID, out byte[] Datas)
        {
            bool Ret = false;
            fnOnOff = false;
            functionID = FunctionID.OFF;
            Datas = new byte[5];
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }

            for (int i= 0; i < 20; i++)
            {
                System.Threading.Thread.Sleep(30);//寫入之後換停止的時間
                ButtonMappingFeatureReport feature = new ButtonMappingFeatureReport(this.commandDevice, profileID, buttonID);
                Ret = _hidDevice.SetAndGetFeature<ButtonMappingFeatureReport>(ref feature, 30);
                // Besides the status, the reply must echo the requested profile and carry
                // CommandID.DeviceModeGet. A reply for another profile or command counts as a
                // failed attempt and is retried.
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful && feature.ProfileID == profileID && feature.Command.CommandID == CommandID.DeviceModeGet)
                {
                    // Any non-zero FnOnOff byte is reported as true, not only 1.
                    fnOnOff = (feature.FnOnOff == 0) ? false : true;
                    functionID = feature.FunctionID;
                    // Replaces the preset 5-byte array with the reply's Data array rather than
                    // copying into it.
                    Datas = feature.Data;
                    break;
                }
                Ret = false;
            }

            return Ret;
        }

        /// <summary>
        /// General mapping write that takes the function ID, function-key flag and payload bytes
        /// from the caller. Like GetButtonMapping, it uses 20 attempts at 30 ms.
        /// </summary>
        public bool SetButtonMapping(byte profileID, ButtonID buttonID, bool fnOnOff, FunctionID functionID, byte[] data)
        {
            bool Ret = false;
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }

            for (int i= 0; i < 20; i++)
            {
                System.Threading.Thread.Sleep(30);//寫入之後換停止的時間
                ButtonMappingFeatureReport feature = new ButtonMappingFeatureReport(this.commandDevice, profileID, buttonID, fnOnOff, functionID, data);
                Ret = _hidDevice.SetAndGetFeature<ButtonMappingFeatureReport>(ref feature, 30);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    break;
                }
                Ret = false;
            }

            return Ret;
        }

        /// <summary>
        /// Writes a mapping described by a KeyDefine. Its function ID, size and data go into the
        /// report unchanged, and function-key mode is always off.
        /// </summary>
        public bool SetButtonMapping(byte profileID, ButtonID buttonID, KeyDefine keyDefine)
        {
            bool Ret = false;
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }
            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(20);
                ButtonMappingFeatureReport feature = new ButtonMappingFeatureReport(this.commandDevice, profileID, buttonID, false, keyDefine.FunctionID, keyDefine.Size, keyDefine.Data);
                Ret = _hidDevice.SetAndGetFeature<ButtonMappingFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    break;
                }
                Ret = false;
            }
                       
            return Ret;
        }

        /// <summary>
        /// Reads a button mapping into an existing KeyDefine. The request carries FunctionID.OFF
        /// and five zero bytes as placeholders. keyDefine is updated only when the reply matches
        /// the requested profile and CommandID.DeviceModeGet.
        /// </summary>
        public bool GetCurrentButtonMapping(byte profileID, ButtonID buttonID, ref KeyDefine keyDefine)
        {
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }
            FunctionID functionID = FunctionID.OFF;
            byte[] tempBuffer = { 0, 0, 0, 0, 0 };
            bool Ret = false;
            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(30);//寫入之後換停止的時間
                ButtonMappingFeatureReport feature = new ButtonMappingFeatureReport(this.commandDevice, profileID, buttonID, functionID, tempBuffer);
                feature.FunctionID = functionID;
                Ret = _hidDevice.SetAndGetFeature<ButtonMappingFeatureReport>(ref feature, 30);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful && feature.ProfileID == profileID && feature.Command.CommandID == CommandID.DeviceModeGet)
                {
                    keyDefine.FunctionID = feature.FunctionID;
                    keyDefine.Size = feature.DataSize;
                    // Like GetButtonMapping, this stores the reply's Data array itself rather than
                    // copying it.
                    keyDefine.Data = feature.Data;
                    break;
                }
                Ret = false;
            }
            
            return Ret;
        }

        public bool SetLeftButtonMapping(byte profileID, ButtonID buttonID, ButtonID newButtonID)
        {
            return false;
        }

        public bool SetMacroData()
        {
            bool Ret = false;
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }

            return Ret;
        }

        public bool GetMacroData()
        {
            bool Ret = false;
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }

            return Ret;
        }

        /// <summary>
        /// Reads the sensor wake-up flag. The reply's Enable byte 1 maps to true and 0 maps to
        /// false.
        /// </summary>
        public bool GetSensorwakeUp(ref bool enable)
        {
            bool Ret = false;
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }

            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(20);
                SensorWakeUpENFeatureReport feature = new SensorWakeUpENFeatureReport(this.commandDevice);
                Ret = _hidDevice.SetAndGetFeature<SensorWakeUpENFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    if(feature.Enable == 1)
                    {
                        enable = true;
                        break;
                    }
                    else if( feature.Enable == 0)
                    {
                        enable = false;
                        break;
                    }
                    else
                    {
                        // Any other Enable byte still ends the loop with Ret true, but enable
                        // keeps whatever value the caller passed in.
                        break;
                    }                    
                }
                Ret = false;
            }

            return Ret;
        }

        /// <summary>
        /// Encodes the flag as byte 1 or 0 and writes it to the unit selected by commandDevice.
        /// </summary>
        public bool SetSensorwakeUp(bool enable)
        {
            bool Ret = false;
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }

            for (int i = 0; i < ReTryCount; i++)
            {
                byte temp = 0;
                if ( enable )
                {
                    temp = 1;
                }
                else
                {
                    temp = 0;
                }
                System.Threading.Thread.Sleep(20);
                SensorWakeUpENFeatureReport feature = new SensorWakeUpENFeatureReport(commandDevice, temp);
                Ret = _hidDevice.SetAndGetFeature<SensorWakeUpENFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    break;
                }
                Ret = false;
            }

            return Ret;
        }


        /// <summary>
        /// Sends the same reset report three times through SetFeature, with no initialization
        /// check, no delay and no reply read. Only the third send's result is returned; the first
        /// two results are discarded.
        /// </summary>
        public bool ResetToFactoryDefault()
        {
            ResetFactoryFeatureReport feature = new ResetFactoryFeatureReport(commandDevice);
            _hidDevice.SetFeature<ResetFactoryFeatureReport>(feature);
            _hidDevice.SetFeature<ResetFactoryFeatureReport>(feature);
            return _hidDevice.SetFeature<ResetFactoryFeatureReport>(feature);
        }

        /// <summary>
        /// Reads the link state with a report built by the parameterless constructor, so it is not
        /// addressed through commandDevice. Only a Connected byte of exactly 1 is reported as true.
        /// </summary>
        public bool GetDeviceconnectionstatus(ref bool connect)
        {
            bool Ret = false;
            if (_hidDevice.IsInitialized == false)
            {
                return false;
            }
            for (int i = 0; i < ReTryCount; i++)
            {
                System.Threading.Thread.Sleep(20);
                DeviceConnectionStatusFeatureReport feature = new DeviceConnectionStatusFeatureReport();
                Ret = _hidDevice.SetAndGetFeature<DeviceConnectionStatusFeatureReport>(ref feature, 20);
                if (Ret == true && feature.Command.CommandStatus == CommandStatus.CommandSuccessful)
                {
                    connect = (feature.Connected == 1) ? true : false;
                    break;
                }
                Ret = false;
            }
            return Ret;
        }

        /// <summary>
        /// Exposes the cached profile ID used by the calibration methods. Setting it bypasses
        /// GetDeviceProfileInfo, and no range check is applied, so 0 can be stored here even though
        /// GetDeviceProfileInfo never caches 0.
        /// </summary>
        public uint CurrentActiveProfileId
        {
            get => _currentActiveProfileId;
            set => _currentActiveProfileId = value;
        }
    }
}
