namespace ZensaLix.Hardwares.Z12RGB
{
    /// <summary>
    /// Names for different main modes share values, so read the byte according to the main mode.
    /// </summary>
    public enum LedSubLightingEffectMode : byte
    {
        /// <summary>
        /// Modes without a direction send 0.
        /// </summary>
        None = 0,               // BackLight is None

        StaticOff = 0,          // BackLight is Static Off
        StaticOn = 0,           // BackLight is Static On
        Breathing = 0,          // BackLight is Breathing
        Pulse = 0,              // BackLight is Pulse

        /// <summary>
        /// Rainbow effects use only 0 and 1.
        /// </summary>
        Clockwise = 0,          // Spiral Rainbow and Rainbow wave Clockwise
        CounterClockwise = 1,   // Spiral Rainbow and Rainbow wave CounterClockwise

        /// <summary>
        /// Star shining uses directions 0 to 3.
        /// </summary>
        Up = 0,                 // Star Shining Twinkle Up
        Down = 1,               // Star Shining Twinkle Down
        Right = 2,              // Star Shining Twinkle Right
        Left = 3,               // Star Shining Twinkle Left

        StarShining = 0,
        TypeLighting = 0,       // Trigger
        OneKey = 1,             // Trigger
        ThreeByThreeGrid = 2,   // Trigger
    }
}
