namespace ELeetX.Core.Structs
{
    /// <summary>
    /// The limits of a setting: lowest and highest value, step, and the default.
    /// </summary>
    public struct Range
    {
        public Range(int min, int max, int step, int defaultValue)
        {
            Min = min;
            Max = max;
            Step = step;
            DefaultValue = defaultValue;
        }

        public int Min { get; set; }

        public int Max { get; set; }

        public int Step { get; set; }

        public int DefaultValue { get; set; }

        /// <summary>
        /// The multiple of step nearest to value, halves away from zero: 1234 with step 25 gives
        /// 1225, 1238 gives 1250.
        /// </summary>
        public static int CorrectValue(int value, int step)
        {
            return (int)System.Math.Round((double)value / step, System.MidpointRounding.AwayFromZero) * step;
        }
    }
}
