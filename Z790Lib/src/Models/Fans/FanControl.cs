using ELeetX.Core;
using ELeetX.Core.Enums;
using ELeetX.Core.Events;
using Prism.Events;
using static Z790Lib.Models.ProfileSetting;
using SmartFan.Hardware;
using SmartFan.Interfaces;
using SmartFan.UI.Interfaces;
using SmartFan.UI.Models;
using SmartFan.UI.Structures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MyNetLibrary;
using Z790Lib.Interfaces;

namespace Z790Lib.Models.Fans
{
    /// <summary>
    /// Singleton front end over the SmartFan layer. Each getter caches a fan's value only after a
    /// successful hardware read. Each setter writes only when the value differs from the cached or
    /// freshly read one, and updates the cache only when the write succeeds.
    /// </summary>
    public class FanControl : IFanControl, Z790Lib.Interfaces.IProfile
    {
        private readonly IEventAggregator _ea;
        private static readonly Lazy<FanControl> _lazyInstance = new Lazy<FanControl>(() => new FanControl());
        public static FanControl Instance { get { return _lazyInstance.Value; } }
        ISmartFan _smartFan;
        ISuperIO _superIO;
        public bool IsSupported { get; }
        public int StandardNodeCount { get; } = 5;
        public int AdvancedNodeCount { get; } = 8;
        public int ToleranceCount { get; } = 6;
        FanStruct[] _fanInfos;
        private Dictionary<PropertyNameEnum, int> _fanIndexPairs;
        private Dictionary<PropertyNameEnum, int> _tempIndexPairs;
        /// <summary>
        /// When SmartFan fails to initialize, IsSupported stays false. The index tables, SMBIOS
        /// defaults and event subscription are then never set up, so callers must check IsSupported
        /// before using any other member except ApplyToFlash.
        /// </summary>
        private FanControl()
        {
            _smartFan = MySmartFan.Instance;
            _smartFan.Initialize();
            if (!_smartFan.IsInitialized)
                return;
            IsSupported = true;
            _ea = AppProperties.MainIEventAggregator;
            // A profile-loaded notification clears every cache and reapplies the last profile
            // passed to Load.
            _ea?.GetEvent<ProfileNLoaded>()?.Subscribe(onProfileLoaded);
            _superIO = ELeetXCtrl.Instance.SuperIO;
            _fanIndexPairs = _superIO.FanIndexPairs;
            _tempIndexPairs = _superIO.TempIndexPairs;
            SMBIOS sMBIOS = SMBIOS.Instance;
            _fanInfos = sMBIOS.FanInfos;
        }

        Dictionary<PropertyNameEnum, PropertyNameEnum> _fanSourcePairs = new Dictionary<PropertyNameEnum, PropertyNameEnum>();
        Dictionary<PropertyNameEnum, int> _fanModePairs = new Dictionary<PropertyNameEnum, int>();
        Dictionary<PropertyNameEnum, int> _fanPwmPairs = new Dictionary<PropertyNameEnum, int>();
        Dictionary<PropertyNameEnum, bool> _fanManualPairs = new Dictionary<PropertyNameEnum, bool>();
        Dictionary<PropertyNameEnum, bool> _smartAdvancedPairs = new Dictionary<PropertyNameEnum, bool>();
        Dictionary<PropertyNameEnum, int> _tolerancePairs = new Dictionary<PropertyNameEnum, int>();
        Dictionary<PropertyNameEnum, int> _stepUpPairs = new Dictionary<PropertyNameEnum, int>();
        Dictionary<PropertyNameEnum, int> _stepDownPairs = new Dictionary<PropertyNameEnum, int>();
        Dictionary<PropertyNameEnum, Point[]> _nodesPairs = new Dictionary<PropertyNameEnum, Point[]>();
        /// <summary>
        /// Only index 0 triggers a reload. All caches are cleared first, so the reapplied settings
        /// are compared against fresh hardware reads rather than stale cached values.
        /// </summary>
        private void onProfileLoaded(int index = 0)
        {
            if (index == 0)
            {
                _fanModePairs.Clear();
                _fanSourcePairs.Clear();
                _fanPwmPairs.Clear();
                _tolerancePairs.Clear();
                _stepUpPairs.Clear();
                _stepDownPairs.Clear();
                _nodesPairs.Clear();
                _fanManualPairs.Clear();
                _smartAdvancedPairs.Clear();

                // Reapplies the entries kept by the most recent Load.
                Load(new List<string>(_loadProfile));
            }
        }

        /// <summary>
        /// The <see cref="PropertyNameEnum"/> of <see cref="Fans"/>, indicate the rows.
        /// </summary>
        public PropertyNameEnum[] Fans => _fanIndexPairs.Keys.ToArray();

        /// <summary>
        /// The <see cref="PropertyNameEnum"/> of the sources of fans can be monitored, indicate the columns of fan source menu.
        /// </summary>
        public PropertyNameEnum[] FanSourceNames => _tempIndexPairs.Keys.ToArray();

        /// <summary>
        /// Get fan source monitor index of the specified <see cref="PropertyNameEnum"/> source names.
        /// </summary>
        /// <param name="source">The specified <see cref="FanSourceNames"/>.</param>
        /// <returns>If succeeded, return corresponding index. Otherwise, return -1.</returns>
        public int GetFanSourceMonitor(PropertyNameEnum source) => _superIO.TemperatureMonitor(source);


        /// <summary>
        /// You can get specified fan's source name or sources monitor index.
        /// </summary>
        /// <param name="PropertyName">The <see cref="Fans"/> indicates specific rows.</param>
        /// <returns>Returns items indicate source names of the specified row.</returns>
        public PropertyNameEnum GetFanSource(PropertyNameEnum propertyName)
        {
            if (_fanSourcePairs.ContainsKey(propertyName))
                return _fanSourcePairs[propertyName]; ;
            // Fallback when the sensor cannot be read or its index has no name. The fallback is
            // not cached, so the next call asks the hardware again.
            PropertyNameEnum res = FanSourceNames[0];
            if (_smartFan.GetFanSensor(_fanIndexPairs[propertyName], out int tmpIndex))
            {
                if (_tempIndexPairs.ContainsValue(tmpIndex))
                {
                    // Reverse lookup from sensor index to name. If several names share an index,
                    // the first in dictionary order wins.
                    res = _tempIndexPairs.FirstOrDefault(x => x.Value == tmpIndex).Key;
                    _fanSourcePairs.Add(propertyName, res);
                }
            }
            return res;
        }

        /// <summary>
        /// Set fan speed source.
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/> which you want to set.</param>
        /// <param name="source">The soure name of selected fan. The source name should be from <see cref="FanSourceNames"/></param>
        /// <returns>If the soucre value is out of range, return false, otherwise return relalty set done or not.</returns>

        public bool SetFanSource(PropertyNameEnum propertyName, PropertyNameEnum source)
        {
            bool res = true;
            // Unknown source names are rejected before any hardware access.
            if (!_tempIndexPairs.ContainsKey(source))
                return false;
            // An unchanged selection returns true without a hardware write.
            PropertyNameEnum olds = GetFanSource(propertyName);
            if (source != olds)
            {
                // Fan1 means the first fan, it is not equal Fans[0] which is the name of CPUFAN.
                res = _smartFan.SetFanSensor(_fanIndexPairs[propertyName], _tempIndexPairs[source]);
                if (res)
                {
                    _fanSourcePairs[propertyName] = source;
                }
            }
            return res;
        }
        /// <summary>
        /// Set fan speed source.
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/> which you want to set.</param>
        /// <param name="index">the source index of selected fan. The index should not be less than zero.</param>
        /// <returns>If the soucre value is out of range, return false, otherwise return relalty set done or not.</returns>
        public bool SetFanSource(PropertyNameEnum propertyName, int index)
        {
            bool res = true;
            // The index is a sensor index stored as a value in _tempIndexPairs, not a position in
            // FanSourceNames.
            if (!_tempIndexPairs.ContainsValue(index))
                return false;
            PropertyNameEnum oldsource = GetFanSource(propertyName);
            // GetFanSource only returns keys of _tempIndexPairs, so this lookup always finds the
            // old index.
            int oldIndex = _tempIndexPairs[oldsource];
            if (index != oldIndex)
            {
                // Fan1 means the first fan, it is not equal Fans[0] which is the name of CPUFAN.
                res = _smartFan.SetFanSensor(_fanIndexPairs[propertyName], index);
                if (res)
                {
                    // The name is cached rather than the index, so both overloads share one cache.
                    _fanSourcePairs[propertyName] = _tempIndexPairs.FirstOrDefault(x => x.Value == index).Key;
                }
            }
            return res;

        }

        /// <summary>
        /// Get fan speed control mode.
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <returns>0 means auto control, the other value means fixed speed or PWM, other custom value may means temperature mode, all other values are reserved.</returns>
        public int GetFanMode(PropertyNameEnum propertyName)
        {
            if (_fanModePairs.ContainsKey(propertyName))
                return _fanModePairs[propertyName];
            // After a failed read the value is returned uncached, so a later call retries the
            // hardware.
            if (_smartFan.GetFanMode(_fanIndexPairs[propertyName], out int mode))
            {
                _fanModePairs.Add(propertyName, mode);
            }
            return mode;
        }

        /// <summary>
        /// Set fan speed control mode.
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <param name="fanMode">0 means auto control, the other value means fixed speed or PWM, other custom value may means temperature mode, all other values are reserved.</param>
        /// <returns>Return relaity set successfully or not.</returns>
        public bool SetFanMode(PropertyNameEnum propertyName, int fanMode)
        {
            bool res = true;

            if (fanMode != GetFanMode(propertyName))
            {
                res = _smartFan.SetFanMode(_fanIndexPairs[propertyName], fanMode);
                if (res)
                {
                    _fanModePairs[propertyName] = fanMode;
                }
            }

            return res;
        }
        public event EventHandler<PropertyNameEnum> FanPwmChanged;
        /// <summary>
        /// Get fan speed. 
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <returns>Return expected fan's speed.</returns>
        public int GetFanPwm(PropertyNameEnum propertyName)
        {
            if (_fanPwmPairs.ContainsKey(propertyName))
                return _fanPwmPairs[propertyName];
            if (_smartFan.GetFanSpeed(_fanIndexPairs[propertyName], out byte pwm))
            {
                _fanPwmPairs.Add(propertyName, pwm);
            }
            return pwm;
        }
        /// <summary>
        /// Set fan speed. 
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <param name="speed">The fan speed you want to set.</param>
        /// <returns>Return relaity set successfully or not.</returns>
        public bool SetFanPwm(PropertyNameEnum propertyName, int speed)
        {
            bool res = true;

            if (speed != GetFanPwm(propertyName))
            {
                // The cast keeps only the low 8 bits, so speed should lie in 0..255. For example,
                // 300 would be sent as 44.
                res = _smartFan.SetFanSpeed(_fanIndexPairs[propertyName], (byte)speed);
                if (res)
                {
                    _fanPwmPairs[propertyName] = speed;
                    // Raised only after a successful hardware change. It is never raised when the
                    // speed was already equal or the write failed.
                    FanPwmChanged?.Invoke(this, propertyName);
                }
            }
            return res;
        }

        /// <summary>
        /// Get real PWM of current.
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <returns>Return real PWM of current, return value between 0 and 100. return 0 if error ocurs.</returns>
        public int GetCurFanPWM(PropertyNameEnum propertyName)
        {
            // Not cached: every call reads the live value. A failed read and a real 0 both return
            // 0.
            bool success = _smartFan.GetCurrentPWM(_fanIndexPairs[propertyName], out byte nPWM);
            if (success)
            {
                return (int)nPWM;
            }

            return 0;
        }


        public event EventHandler<PropertyNameEnum> IsFanManualChanged;
        /// <summary>
        /// Get fan speed is manual or controlled by software or not.
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <returns>Return relaiaty is manual or not.</returns>
        public bool GetFanManual(PropertyNameEnum propertyName)
        {
            // get cached value first.
            if (_fanManualPairs.ContainsKey(propertyName))
                return _fanManualPairs[propertyName];
            if (_smartFan.GetFanControl(_fanIndexPairs[propertyName], out bool manual))
            {
                _fanManualPairs.Add(propertyName, manual);
            }
            return manual;
        }
        /// <summary>
        /// Set fan speed is manual or controlled by software or not.
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <param name="isManual">True, means isn't controlled by BIOS.</param>
        /// <returns>Return relaity set successfuly or not.</returns>
        public bool SetFanManual(PropertyNameEnum propertyName, bool isManual)
        {
            bool res = true;
            //Get cached value first.
            if (isManual != GetFanManual(propertyName))
            {
                res = _smartFan.SetFanControl(_fanIndexPairs[propertyName], isManual);
                if (res)
                {
                    _fanManualPairs[propertyName] = isManual;
                    // Listeners hear only about changes that reached the hardware.
                    IsFanManualChanged?.Invoke(this, propertyName);
                }
            }
            return res;
        }

        /// <summary>
        /// Get fan smart mode is advance or normal.
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <returns>Return fan smart mode is advance or not.</returns>
        public bool GetSmartAdvanced(PropertyNameEnum propertyName)
        {
            if (_smartAdvancedPairs.ContainsKey(propertyName))
                return _smartAdvancedPairs[propertyName];
            if (_smartFan.GetSmartFanMode(_fanIndexPairs[propertyName], out bool advanced))
            {
                _smartAdvancedPairs.Add(propertyName, advanced);
            }
            return advanced;
        }

        /// <summary>
        /// Set fan smart mode is advance or normal.
        /// </summary>
        /// <param name="propertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <param name="isAdvanced">Is or no advance?</param>
        /// <returns>Return relaty set done or not.</returns>
        public bool SetSmartAdvanced(PropertyNameEnum propertyName, bool isAdvanced)
        {
            bool res = true;
            if (isAdvanced != GetSmartAdvanced(propertyName))
            {
                // After the mode switch, nodes StandardNodeCount to AdvancedNodeCount - 1 (5, 6
                // and 7) are rewritten. Advanced mode writes the cached or read curve points.
                // Standard mode writes MaxNode, so the unused tail sits at (127, 100). res
                // reflects only the mode write, and the node cache is left as is.
                res = _smartFan.SetSmartFanMode(_fanIndexPairs[propertyName], isAdvanced);

                if (res)
                {
                    _smartAdvancedPairs[propertyName] = isAdvanced;
                    for (int i = StandardNodeCount; i < AdvancedNodeCount; i++)
                    {
                        Point node = isAdvanced ? GetNode(propertyName, i) : MaxNode;
                        _smartFan.SetFanCurve(_fanIndexPairs[propertyName], i, (byte)node.X, (byte)node.Y);
                    }
                }
            }
            return res;
        }


        /// <summary>
        /// Get fan hysteresis of the specified PropertyName.
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <returns>Return Fan hysteresis.</returns>
        public int GetTolerance(PropertyNameEnum propertyName)
        {
            if (_tolerancePairs.ContainsKey(propertyName))
                return _tolerancePairs[propertyName];
            if (_smartFan.GetFanTolerance(_fanIndexPairs[propertyName], out byte value))
            {
                _tolerancePairs.Add(propertyName, value);
            }
            return value;
        }
        /// <summary>
        /// Set fan hysteresis of the specified PropertyName.
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <param name="index">The fan hysteresis value you want to set.</param>
        /// <returns>Return the result set successfully or not.</returns>
        public bool SetTolerance(PropertyNameEnum propertyName, int index)
        {
            bool res = true;
            //Get cached value first.
            if (index != GetTolerance(propertyName))
            {
                res = _smartFan.SetFanTolerance(_fanIndexPairs[propertyName], (byte)index);
                if (res)
                {
                    _tolerancePairs[propertyName] = index;
                }
            }
            return res;
        }

        /// <summary>
        /// Get fan stepUP mode of the specified PropertyName.
        /// <remarks>
        /// <para>When temperature ramping up, the step way on each node.</para>
        /// <para>0 means standard, 1 means one by one, 2 means jumpy, 3 means half by half.</para>
        /// </remarks>
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <returns>Return Fan stepUP mode value.</returns>
        public int GetStepUp(PropertyNameEnum propertyName)
        {
            if (_stepUpPairs.ContainsKey(propertyName))
                return _stepUpPairs[propertyName];
            if (_smartFan.GetFanStepUpMode(_fanIndexPairs[propertyName], out byte value))
            {
                _stepUpPairs.Add(propertyName, value);
            }
            return value;
        }
        /// <summary>
        /// Set fan stepUP mode of the specified PropertyName.
        /// <remarks>
        /// <para>When temperature ramping up, the step way on each node.</para>
        /// </remarks>
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <param name="index">Fan stepUP mode value you want to set.
        /// <para>0 means standard, 1 means one by one, 2 means jumpy, 3 means half by half.</para>
        /// </param>
        /// <returns>Return the result set successfully or not.</returns>
        public bool SetStepUp(PropertyNameEnum propertyName, int index)
        {
            bool res = true;
            //Get cached value first.
            if (index != GetStepUp(propertyName))
            {
                res = _smartFan.SetFanStepUpMode(_fanIndexPairs[propertyName], (byte)index);
                if (res)
                {
                    _stepUpPairs[propertyName] = index;
                }
            }
            return res;
        }

        /// <summary>
        /// Get fan stepDown mode of the specified PropertyName.
        /// <remarks>
        /// <para>When temperature ramping down, the step way on each node.</para>
        /// <para>0 means standard, 1 means one by one, 2 means jumpy, 3 means half by half.</para>
        /// </remarks>
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <returns>Return Fan stepDown mode value.</returns>
        public int GetStepDown(PropertyNameEnum propertyName)
        {
            if (_stepDownPairs.ContainsKey(propertyName))
                return _stepDownPairs[propertyName];
            if (_smartFan.GetFanStepDownMode(_fanIndexPairs[propertyName], out byte value))
            {
                _stepDownPairs.Add(propertyName, value);
            }
            return value;
        }
        /// <summary>
        /// Set fan stepDown mode of the specified PropertyName.
        /// <para>When temperature ramping down, the step way on each node.</para>
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <param name="index">Fan stepDown mode value you want to set.
        /// <para>0 means standard, 1 means one by one, 2 means jumpy, 3 means half by half.</para>
        /// </param>
        /// <returns>Return the result set successfully or not.</returns>
        public bool SetStepDown(PropertyNameEnum propertyName, int index)
        {
            bool res = true;
            //Get cached value first.
            if (index != GetStepDown(propertyName))
            {
                res = _smartFan.SetFanStepDownMode(_fanIndexPairs[propertyName], (byte)index);
                if (res)
                {
                    _stepDownPairs[propertyName] = index;
                }
            }
            return res;
        }

        /// <summary>
        /// Filler node, with X as temperature and Y as PWM. Used for curve slots beyond the
        /// supplied points and for out-of-range node indices.
        /// </summary>
        public Point MaxNode { get; } = new Point(127, 100);

        public int NodesCount { get; } = 8;

        /// <summary>
        /// Get fan's node temperature and PWM speed of the specified PropertyName.
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <param name="index">Node index.</param>
        /// <returns>Return fan's specified PropertyName and speed no more than 127 and 100 if succeeded, otherwise return Point(127, 100);.</returns>
        public Point GetNode(PropertyNameEnum propertyName, int index)
        {
            // The cached array is shared, so SetNode changes are seen by anyone holding the array
            // GetNodes returned. An unread curve gives MaxNode like an out-of-range index.
            Point[] points = _nodesPairs.ContainsKey(propertyName) ? _nodesPairs[propertyName] : GetNodes(propertyName);
            Point max = MaxNode;
            // An out-of-range index returns MaxNode rather than throwing.
            if (points != null && index >= 0 && index < NodesCount)
            {
                max = points[index];
            }
            return max;
        }

        /// <summary>
        /// Set fan's node temperature and PWM speed for specified PropertyName.
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <param name="index">Node index.</param>
        /// <param name="node">A <see cref="Point"/> value x = temperature, y = pwm speed.</param>
        /// <returns>Return the result set successfully or not.</returns>
        public bool SetNode(PropertyNameEnum propertyName, int index, Point node)
        {
            if (index < 0 || index >= NodesCount)
                return false;
            bool res = true;
            // Point equality compares X and Y, so an identical node skips the hardware write.
            if (node != GetNode(propertyName, index))
            {
                // X and Y are doubles. The byte casts drop fractions, so both values must already
                // lie within 0..255.
                if (_smartFan.SetFanCurve(_fanIndexPairs[propertyName], index, (byte)node.X, (byte)node.Y))
                {
                    // Updates the cached array in place. GetNode above created the cache entry
                    // when the curve could be read.
                    if (_nodesPairs.TryGetValue(propertyName, out Point[] cached))
                        cached[index] = node;
                }
                else
                {
                    res = false;
                }
            }
            return res;
        }

        /// <summary>
        /// Get fan's nodes temperature and PWM speed of the specified PropertyName.
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <returns>Return fan's specified PropertyName and speed no more than 127 and 100 if succeeded, otherwise return null.</returns>
        public Point[] GetNodes(PropertyNameEnum propertyName)
        {
            if (_nodesPairs.ContainsKey(propertyName))
                return _nodesPairs[propertyName];
            Point[] value = null;
            if (_smartFan.GetFanCurve(_fanIndexPairs[propertyName], out byte[] temps, out byte[] pwms))
            {
                value = getNodes(temps, pwms);
                _nodesPairs.Add(propertyName, value);
            }
            return value;
        }

        /// <summary>
        /// Pairs temperatures and speeds by position, so pwms must be at least as long as temps.
        /// </summary>
        private Point[] getNodes(byte[] temps, byte[] pwms)
        {
            List<Point> re = new List<Point>();
            for (int i = 0; i < temps.Length; i++)
            {
                re.Add(new Point(temps[i], pwms[i]));
            }
            return re.ToArray();
        }

        /// <summary>
        /// Set fan's nodes temperature and PWM speed for specified PropertyName.
        /// </summary>
        /// <param name="PropertyName">Fan/Pump's index in <see cref="Fans"/>.</param>
        /// <param name="nodes">A <see cref="Point"/> list, the value x of item = temperature, the value y of item = pwm speed.</param>
        /// <returns>Return the result set successfully or not.</returns>
        public bool SetNodes(PropertyNameEnum propertyName, Point[] nodes)
        {
            //Get cached value first.
            Point[] cache_nodes = GetNodes(propertyName);
            // A different length counts as a change even when the common points match.
            bool changed = cache_nodes == null || cache_nodes.Length != nodes.Length;
            if (!changed)
            {
                for (int i = 0; i < nodes.Length; i++)
                {
                    if (cache_nodes[i] != nodes[i])
                    {
                        changed = true;
                        break;
                    }
                }
            }
            if (!changed)
                return true;
            // The hardware curve always receives NodesCount points. Missing points are padded with
            // MaxNode, and extras beyond NodesCount are dropped. For example, 5 points give nodes
            // 5, 6 and 7 = (127, 100).
            byte[] temps = new byte[NodesCount], pwms = new byte[NodesCount];
            Point[] pnts = new Point[NodesCount];
            for (int i = 0; i < NodesCount; i++)
            {
                temps[i] = i < nodes.Length ? (byte)nodes[i].X : (byte)MaxNode.X;
                pwms[i] = i < nodes.Length ? (byte)nodes[i].Y : (byte)MaxNode.Y;
                pnts[i] = new Point(temps[i], pwms[i]);
            }
            // All points go out in one call. The cache is replaced only when that write succeeds,
            // and it then holds the padded array.
            if (_smartFan.SetFanCurve(_fanIndexPairs[propertyName], temps, pwms))
            {
                _nodesPairs[propertyName] = pnts;
                return true;
            }
            return false;
        }

        public void LoadDefault(PropertyNameEnum name)
        {
            // Defaults come from the SMBIOS fan table, indexed by the fan's hardware index. A fan
            // with no entry keeps its current settings.
            int index = _fanIndexPairs[name];
            if (index >= _fanInfos.Length) return;
            var fanInfo = _fanInfos[index];
            // AIOFAN and CPUOPTFAN keep their current control mode, but every other setting is
            // still restored.
            if (name != PropertyNameEnum.AIOFAN && name != PropertyNameEnum.CPUOPTFAN)
            {
                SetFanMode(name, fanInfo.DetectMode);
            }
            SetFanPwm(name, fanInfo.PWM);
            SetFanSource(name, fanInfo.MonitorSource);
            Point[] nodes = getNodes(fanInfo.Temperatures, fanInfo.Speeds);
            SetNodes(name, nodes);
            SetTolerance(name, fanInfo.Tolerance);
            // StepMode packs step-up in the high nibble and step-down in the low nibble. For
            // example, 0x21 gives step-up 2 and step-down 1.
            SetStepUp(name, (fanInfo.StepMode >> 4) & 0x0f);
            SetStepDown(name, fanInfo.StepMode & 0x0f);
            // Returns the fan to firmware control once the curve and step settings are in place.
            SetFanManual(name, false);
            // Runs last because a mode change rewrites nodes 5 to 7, either with the curve
            // restored above or with MaxNode padding.
            SetSmartAdvanced(name, fanInfo.AdvancedMode > 0);
        }

        /// <summary>
        /// Does nothing when unsupported.
        /// </summary>
        public void ApplyToFlash()
        {
            if (IsSupported)
                _smartFan.ApplyToFlash();
        }

        ProfileType _profileType;
        public ProfileType ProfileType
        {
            get
            {
                // Built on first access. The model-name condition ties saved profiles to the
                // current board model.
                if (_profileType.Type == null)
                {
                    _profileType.Type = "SmartFan";
                    _profileType.Conditions = new List<string>();
                    _profileType.Conditions.Add($"Model={ELeetXCtrl.Instance.ModelName}");
                }
                return _profileType;
            }
        }

        string[] _loadProfile;
        /// <summary>
        /// Each entry has the form FanName=value. An entry without '=' or a repeated name throws.
        /// Text after a second '=' is dropped, because only the first two parts are kept. Names
        /// that match no fan are ignored, and fans with no entry keep their settings.
        /// </summary>
        public void Load(List<string> profile)
        {
            // Kept so a profile-loaded event can reapply the same entries after the caches are
            // cleared.
            _loadProfile = profile.ToArray();
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            foreach (var item in profile)
            {
                string[] kvs = item.Split(new char[] { '=' });
                keyValues.Add(kvs[0], kvs[1]);
            }
            foreach (var item in _fanIndexPairs.Keys)
            {
                if (keyValues.ContainsKey(item.ToString()))
                {
                    var fanModel = new FanModel(item, this);
                    fanModel.SetProfile(keyValues[item.ToString()]);
                    // FanModel receives this instance and parses and applies the fan's value
                    // string.
                    fanModel.Apply();
                }
            }
        }

        /// <summary>
        /// Writes one FanName=value entry per fan, in the form Load reads back.
        /// </summary>
        public void Save(out List<string> profile)
        {
            profile = new List<string>();
            string item;
            foreach (var fanName in _fanIndexPairs.Keys)
            {
                item = fanName.ToString() + "=";
                FanModel fanModel = new FanModel(fanName, this);
                item += fanModel.GetProfile();
                profile.Add(item);
            }
        }
    }
}
