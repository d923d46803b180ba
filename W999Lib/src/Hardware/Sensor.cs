using System.Linq;
using Z590Lib.Hardware;

namespace W999Lib.Hardware
{
    /// <summary>
    /// Where stored sensor settings would come from; the CPU passes it on to its sensors.
    /// </summary>
    public interface ISettings
    {
    }

    public enum SensorType
    {
        Clock,
        Temperature,
    }

    /// <summary>
    /// A sensor parameter as the CPU describes it: its name, what it means and its starting value.
    /// </summary>
    public class ParameterDescription
    {
        public ParameterDescription(string name, string description, float defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public float DefaultValue { get; private set; }
    }

    public class SensorParameter
    {
        public float Value { get; set; }
    }

    /// <summary>
    /// One reading of a hardware part; Value is null while the reading is invalid. Parameters hold
    /// the values the reading is computed with (for a temperature: TjMax and the slope), starting
    /// at their descriptions' defaults.
    /// </summary>
    public class Sensor
    {
        public Sensor(string name, int index, SensorType sensorType, IHardware hardware, ISettings settings)
            : this(name, index, sensorType, hardware, new ParameterDescription[0], settings)
        {
        }

        public Sensor(string name, int index, SensorType sensorType, IHardware hardware, ParameterDescription[] parameterDescriptions, ISettings settings)
        {
            Parameters = parameterDescriptions.Select(d => new SensorParameter { Value = d.DefaultValue }).ToArray();
        }

        public SensorParameter[] Parameters { get; private set; }
        public float? Value { get; set; }
    }
}
