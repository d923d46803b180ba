/*
 * Maps a SuperIO chip model to the sensor channels it exposes and reads those sensors through an
 * EC instance. The constructor fills three dictionaries, one each for voltages, temperatures and
 * fan speeds, that link a property name to a channel index. Some entries are added only for
 * certain model strings. Each monitor method looks up the index for a name and passes it to the
 * EC, or returns zero when the name is not in that model's table. The name arrays expose the same
 * keys, so callers can ask only for what the chosen model supports.
 */
using ELeetX.Core.Enums;
using System.Collections.Generic;
using System.Linq;
using Z790Lib.Hardware.LPC;
using Z790Lib.Interfaces;

namespace Z790Lib.Hardware.Mainboard
{
    /// <summary>
    /// 对应不同型号的SuperIO芯片
    /// </summary>
    public class SuperIO : ISuperIO
    {
        #region 定义字段变量

        /// <summary>
        /// 电压与索引对
        /// </summary>
        private Dictionary<PropertyNameEnum, int> voltagePairs = new Dictionary<PropertyNameEnum, int>();

        /// <summary>
        /// 温度与索引对
        /// </summary>
        private Dictionary<PropertyNameEnum, int> temperaturePairs = new Dictionary<PropertyNameEnum, int>();

        /// <summary>
        /// 风扇转速与索引对
        /// </summary>
        private Dictionary<PropertyNameEnum, int> fanSpeedPairs = new Dictionary<PropertyNameEnum, int>();


        /// <summary>
        /// SuperIO芯片型号
        /// </summary>
        private string _modelName;

        /// <summary>
        /// CPU微架构名称
        /// </summary>
        private CpuEnum _cpu;

        //取温度风扇转速和电压
        private EC _ec;
        #endregion

        #region 字段属性

        /// <summary>
        /// Returns the live dictionary rather than a copy, so an entry added or removed through
        /// this property changes what TemperatureMonitor reads and what TemperatureNames lists. The
        /// voltage table has no such accessor.
        /// </summary>
        public Dictionary<PropertyNameEnum, int> TempIndexPairs => temperaturePairs;

        public Dictionary<PropertyNameEnum, int> FanIndexPairs => fanSpeedPairs;
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="modelName">SuperIO芯片型号</param>
        /// <param name="cpu">CPU微架构名称</param>
        public SuperIO(string modelName, CpuEnum cpu)
        {
            // The model name has to be stored before the create methods run, because each of them
            // picks its extra entries by comparing against _modelName.
            _modelName = modelName;
            _cpu = cpu;
            _ec = new EC();
            //创建电压属性名
            createVoltages();

            //创建温度属性名
            createTemperatures();

            //创建风扇转速属性名
            createFanSpeeds();
        }


        /// <summary>
        /// 创建电压属性名
        /// </summary>
        private void createVoltages()
        {

            // Channels 0x1 through 0xB are registered for every model. Index 0xC is never
            // assigned, so the optional entry below leaves a gap rather than continuing the
            // sequence.
            voltagePairs.Add(PropertyNameEnum.BootVoltage, 0x1);
            voltagePairs.Add(PropertyNameEnum.Pch_3_3V, 0x2);
            voltagePairs.Add(PropertyNameEnum.Vcc, 0x3);
            voltagePairs.Add(PropertyNameEnum.Pch_1_0V, 0x4);
            voltagePairs.Add(PropertyNameEnum.Sa_vcc_dvp, 0x5);
            voltagePairs.Add(PropertyNameEnum.Page_resv_pch1, 0x6);
            voltagePairs.Add(PropertyNameEnum.Pch_1_8V, 0x7);
            voltagePairs.Add(PropertyNameEnum.CpuCore, 0x8);
            voltagePairs.Add(PropertyNameEnum.CpuVddq, 0x9);
            voltagePairs.Add(PropertyNameEnum.CpuVccsa, 0xA);
            voltagePairs.Add(PropertyNameEnum.Vdd_pch_aux, 0xB);
            // This is an exact, case-sensitive string match, so a model string in any other form
            // gets only the eleven common voltages.
            if(_modelName == "E798" || _modelName == "E698")
            {
                voltagePairs.Add(PropertyNameEnum.Pm_ddr56_vdd2, 0xD);
            }
            
            
        }

        /// <summary>
        /// 创建温度属性名
        /// </summary>
        private void createTemperatures()
        {
            // Indices 0, 1, 2 and the Pch entry at 7 are common to all models. E799 and E798 add 3
            // and 6, E699 adds 3 to 6, E698 adds only 4 and 5, and any other model string keeps
            // just the four common entries.
            temperaturePairs.Add(PropertyNameEnum.CpuTemp, 0);
            temperaturePairs.Add(PropertyNameEnum.TMPIN1, 1);
            temperaturePairs.Add(PropertyNameEnum.TMPIN2, 2);
            if(_modelName == "E799" || _modelName == "E798")
            {
                temperaturePairs.Add(PropertyNameEnum.TMPIN3, 3);
                temperaturePairs.Add(PropertyNameEnum.CPU_VR, 6);
                
            }
            else if(_modelName == "E699" )
            {
                temperaturePairs.Add(PropertyNameEnum.VRM1, 3);
                temperaturePairs.Add(PropertyNameEnum.VRM2, 4);
                temperaturePairs.Add(PropertyNameEnum.VRM3, 5);
                temperaturePairs.Add(PropertyNameEnum.CPU_VR, 6);
            }
            else if(_modelName == "E698")
            {
                temperaturePairs.Add(PropertyNameEnum.VRM2, 4);
                temperaturePairs.Add(PropertyNameEnum.VRM3, 5);
            }
            // Added after the model branches so that every model, including unknown ones, has a
            // Pch reading at index 7.
            temperaturePairs.Add(PropertyNameEnum.Pch, 7);
            



        }

        /// <summary>
        /// 创建风扇转速属性名
        /// </summary>
        private void createFanSpeeds()
        {
            // Eight fans on indices 0 to 7. The index order does not follow the fan numbering:
            // SysFan5 reads index 3, while SysFan2 to SysFan4 read 4 to 6.
            fanSpeedPairs.Add( PropertyNameEnum.CpuFan, 0);
            fanSpeedPairs.Add(PropertyNameEnum.PumpFan, 1);
            fanSpeedPairs.Add(PropertyNameEnum.SysFan1, 2);
            fanSpeedPairs.Add(PropertyNameEnum.SysFan5, 3);
            fanSpeedPairs.Add(PropertyNameEnum.SysFan2, 4);
            fanSpeedPairs.Add(PropertyNameEnum.SysFan3, 5);
            fanSpeedPairs.Add(PropertyNameEnum.SysFan4, 6);
            fanSpeedPairs.Add(PropertyNameEnum.SysFan6, 7);
        }

        #region SuperIO接口实现

        /// <summary>
        /// 支持的电压属性名
        /// </summary>
        public PropertyNameEnum[] VoltageNames => voltagePairs.Keys.ToArray();

        /// <summary>
        /// 电压监控
        /// </summary>
        /// <param name="propertyName">电压属性名</param>
        public float VoltageMonitor(PropertyNameEnum propertyName)
        {
            // The EC value is divided by 1000 to give the returned float, so a raw 1200 becomes
            // 1.2f. A name the model lacks returns 0.0f without touching the EC.
            if (voltagePairs.ContainsKey(propertyName))
                return _ec.GetVoltage(voltagePairs[propertyName]) / 1000.0f;
            return 0.0f;
        }

        /// <summary>
        /// 支持的温度属性名
        /// </summary>
        public PropertyNameEnum[] TemperatureNames => temperaturePairs.Keys.ToArray();

        /// <summary>
        /// 温度监控
        /// </summary>
        /// <param name="propertyName">温度属性名</param>
        public int TemperatureMonitor(PropertyNameEnum propertyName)
        {
            // The EC result is returned unscaled. Names absent from this model's table yield 0,
            // which cannot be told apart from a real zero reading.
            if (temperaturePairs.ContainsKey(propertyName))
                return _ec.GetTemperature(temperaturePairs[propertyName]);
            return 0;
        }

        /// <summary>
        /// 支持的风扇转速属性名
        /// </summary>
        public PropertyNameEnum[] FanNames => fanSpeedPairs.Keys.ToArray();

        /// <summary>
        /// 风扇转速监控
        /// </summary>
        /// <param name="propertyName">风扇转速属性名</param>
        public int FanMonitor(PropertyNameEnum propertyName)
        {
            // Same lookup pattern as the temperatures: unknown fan names return 0 and the EC is
            // not queried.
            if (fanSpeedPairs.ContainsKey(propertyName))
                return _ec.GetFanSpeed(fanSpeedPairs[propertyName]);
            return 0;
        }

        #endregion
    }
}
