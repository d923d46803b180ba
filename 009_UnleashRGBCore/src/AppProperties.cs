using UnleashRGB.Core.Models;
using Prism.Events;

namespace UnleashRGB.Core
{
    /// <summary>
    /// Process-wide settings held in static properties; nothing in this class loads or saves them.
    /// </summary>
    public class AppProperties
    {
        public static bool IsStartMinimized
        {
            get;
            set;
        }

        public static bool IsStartWithOS
        {
            get;
            set;
        }

        public static IEventAggregator MainIEventAggregator
        {
            get;
            set;
        }

        public static bool IsAppRunAlready
        {
            get;
            set;
        }

        public static string ExceptionPath
        {
            get;
            set;
        }

        public static bool IsLightBar
        {
            get;
            set;
        }

        public static string Language
        {
            get;
            set;
        }

        public static string LastUpdate
        {
            get;
            set;
        }


        public static uint UpdatePeriod
        {
            get;
            set;
        }

        /// <summary>
        /// Single shared hotkey slot; replacing it does not unregister the previous instance.
        /// </summary>
        public static HotKey hotKey { get; set; }
    }
}
