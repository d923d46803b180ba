using ELeetX.Core.Models;
using System.Collections.Generic;
using Prism.Events;

namespace ELeetX.Core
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

        public static bool IsRing0NotOpen { get; set; }

        /// <summary>
        /// On at start: the start gives LED control away only when another program holds it.
        /// </summary>
        public static bool IsLEDControlOn { get; set; } = true;

        /// <summary>
        /// One entry per board module: true when the module found its board on this machine.
        /// </summary>
        public static Dictionary<string, bool> SupportLibs { get; set; }

        public static bool IsWifiLibSupport { get; set; }
    }
}
