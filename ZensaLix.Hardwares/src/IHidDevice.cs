namespace ZensaLix.Hardwares
{
    /// <summary>
    /// One opened USB HID device. Reports are marshalled report classes or structs: the first
    /// byte is the report ID, and a get request fills the same object with the device's answer.
    /// </summary>
    public interface IHidDevice
    {
        /// <summary>
        /// True when the device was opened; every transfer fails otherwise.
        /// </summary>
        bool IsInitialized { get; }

        ushort VendorId { get; }

        ushort ProductId { get; }

        /// <summary>
        /// The device release number (bcdDevice), which the firmware uses as its version.
        /// </summary>
        ushort VersionNumber { get; }

        bool SetFeature<T>(T report);

        bool GetFeature<T>(ref T report);

        /// <summary>
        /// Sends report, waits delay milliseconds, then reads the answer back into report.
        /// </summary>
        bool SetAndGetFeature<T>(ref T report, int delay);
    }
}
