/*
 * Holds one LED display setting (mode, color channels, speed, brightness and zone) as the object
 * that LedSyncDisplayData hands to subscribers.
 */
using Prism.Events;
using Prism.Mvvm;

namespace ELeetX.Core.Events
{
    /// <summary>
    /// Derives from BindableBase, but plain auto-properties raise no change notifications.
    /// </summary>
    public class LedSyncDisplay : BindableBase
    {
        public int ColorMode { get; set; }

        public int ColorNumber { get; set; }

        public bool SetColor { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// A, R, G and B are bytes, so each is limited to 0 to 255; ColorMode, ColorNumber and
        /// Index are never range-checked here.
        /// </summary>
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public byte Speed { get; set; }

        public byte Brightness { get; set; }

        public byte LedZone { get; set; }
    }
}
