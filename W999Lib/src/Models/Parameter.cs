namespace W999Lib.Models
{
    /// <summary>
    /// Keys of the navigation parameters the pages pass on: the hardware id (the key the main
    /// window uses) and the main page's RegionView.
    /// </summary>
    public static class Parameter
    {
        public const string HardwareId = "Hardware ID";
        public const string MainRegion = "MainRegion";
    }
}
