namespace MyNetLibrary.WinRing0 {
    /// <summary>
    /// A DeviceIoControl code: device type in bits 16-31, access in bits 14-15, function in bits
    /// 2-13, transfer method in bits 0-1.
    /// </summary>
    public struct IOControlCode {
        public enum Method : uint {
            Buffered = 0,
            InDirect = 1,
            OutDirect = 2,
            Neither = 3
        }

        public enum Access : uint {
            Any = 0,
            Read = 1,
            Write = 2
        }

        public uint Code { get; }

        public IOControlCode(uint deviceType, uint function, Access access)
            : this(deviceType, function, Method.Buffered, access) {
        }

        public IOControlCode(uint deviceType, uint function, Method method, Access access) {
            Code = (deviceType << 16) | ((uint)access << 14) | (function << 2) | (uint)method;
        }
    }
}
