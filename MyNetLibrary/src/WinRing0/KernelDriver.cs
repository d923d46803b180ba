using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace MyNetLibrary.WinRing0 {
    /// <summary>
    /// A kernel driver run as a Windows service: installs and starts it from its .sys file, opens
    /// its device \\.\id, sends it DeviceIoControl requests, stops and removes it.
    /// </summary>
    internal class KernelDriver {
        private readonly string id;
        private SafeFileHandle device;

        public KernelDriver(string id) {
            this.id = id;
        }

        public bool IsOpen {
            get { return device != null; }
        }

        public bool Install(string path, out string errorMessage) {
            IntPtr manager = NativeMethods.OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (manager == IntPtr.Zero) {
                errorMessage = "OpenSCManager returned the error code: " + lastError();
                return false;
            }
            try {
                IntPtr service = NativeMethods.CreateService(manager, id, id, SERVICE_ALL_ACCESS,
                    SERVICE_KERNEL_DRIVER, SERVICE_DEMAND_START, SERVICE_ERROR_NORMAL, path,
                    null, IntPtr.Zero, null, null, null);
                if (service == IntPtr.Zero) {
                    errorMessage = Marshal.GetLastWin32Error() == ERROR_SERVICE_EXISTS
                        ? "Service already exists"
                        : "CreateService returned the error code: " + lastError();
                    return false;
                }
                try {
                    if (!NativeMethods.StartService(service, 0, null)
                        && Marshal.GetLastWin32Error() != ERROR_SERVICE_ALREADY_RUNNING) {
                        errorMessage = "StartService returned the error code: " + lastError();
                        return false;
                    }
                } finally {
                    NativeMethods.CloseServiceHandle(service);
                }
            } finally {
                NativeMethods.CloseServiceHandle(manager);
            }
            errorMessage = null;
            return true;
        }

        public bool Open() {
            device = NativeMethods.CreateFile(@"\\.\" + id, GENERIC_READ | GENERIC_WRITE,
                0, IntPtr.Zero, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
            if (device.IsInvalid) {
                device.Close();
                device = null;
            }
            return IsOpen;
        }

        public bool DeviceIOControl(IOControlCode ioControlCode, object inBuffer) {
            return device != null && control(ioControlCode, inBuffer, inSize(inBuffer), IntPtr.Zero, 0);
        }

        public bool DeviceIOControlReSize(IOControlCode ioControlCode, object inBuffer, uint inBufferSize) {
            return device != null && control(ioControlCode, inBuffer, inBufferSize, IntPtr.Zero, 0);
        }

        public bool DeviceIOControl<T>(IOControlCode ioControlCode, object inBuffer, ref T outBuffer) {
            if (device == null)
                return false;
            int outSize = Marshal.SizeOf(typeof(T));
            IntPtr output = Marshal.AllocHGlobal(outSize);
            try {
                if (!control(ioControlCode, inBuffer, inSize(inBuffer), output, (uint)outSize))
                    return false;
                outBuffer = (T)Marshal.PtrToStructure(output, typeof(T));
                return true;
            } finally {
                Marshal.FreeHGlobal(output);
            }
        }

        public void Close() {
            if (device != null) {
                device.Close();
                device = null;
            }
        }

        public bool Delete() {
            IntPtr manager = NativeMethods.OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (manager == IntPtr.Zero)
                return false;
            try {
                IntPtr service = NativeMethods.OpenService(manager, id, SERVICE_ALL_ACCESS);
                if (service == IntPtr.Zero)
                    return true;
                try {
                    NativeMethods.ControlService(service, SERVICE_CONTROL_STOP, out _);
                    return NativeMethods.DeleteService(service);
                } finally {
                    NativeMethods.CloseServiceHandle(service);
                }
            } finally {
                NativeMethods.CloseServiceHandle(manager);
            }
        }

        private static uint inSize(object inBuffer) {
            return inBuffer == null ? 0 : (uint)Marshal.SizeOf(inBuffer);
        }

        // The input is copied into unmanaged memory as its raw bytes; inBufferSize of them are sent.
        private bool control(IOControlCode ioControlCode, object inBuffer, uint inBufferSize, IntPtr output, uint outSize) {
            IntPtr input = IntPtr.Zero;
            try {
                if (inBuffer != null) {
                    input = Marshal.AllocHGlobal(Marshal.SizeOf(inBuffer));
                    Marshal.StructureToPtr(inBuffer, input, false);
                }
                return NativeMethods.DeviceIoControl(device, ioControlCode.Code, input, inBufferSize,
                    output, outSize, out _, IntPtr.Zero);
            } finally {
                if (input != IntPtr.Zero)
                    Marshal.FreeHGlobal(input);
            }
        }

        private static string lastError() {
            return new Win32Exception(Marshal.GetLastWin32Error()).Message;
        }

        #region NativeMethods
        private const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
        private const uint SERVICE_ALL_ACCESS = 0xF01FF;
        private const uint SERVICE_KERNEL_DRIVER = 1;
        private const uint SERVICE_DEMAND_START = 3;
        private const uint SERVICE_ERROR_NORMAL = 1;
        private const uint SERVICE_CONTROL_STOP = 1;
        private const int ERROR_SERVICE_ALREADY_RUNNING = 1056;
        private const int ERROR_SERVICE_EXISTS = 1073;
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        [StructLayout(LayoutKind.Sequential)]
        private struct ServiceStatus {
            public uint serviceType;
            public uint currentState;
            public uint controlsAccepted;
            public uint win32ExitCode;
            public uint serviceSpecificExitCode;
            public uint checkPoint;
            public uint waitHint;
        }

        private static class NativeMethods {
            private const string ADVAPI = "advapi32.dll";
            private const string KERNEL = "kernel32.dll";

            [DllImport(ADVAPI, CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr OpenSCManager(string machineName, string databaseName, uint desiredAccess);

            [DllImport(ADVAPI, CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr CreateService(IntPtr manager, string serviceName, string displayName,
                uint desiredAccess, uint serviceType, uint startType, uint errorControl, string binaryPathName,
                string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password);

            [DllImport(ADVAPI, CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr OpenService(IntPtr manager, string serviceName, uint desiredAccess);

            [DllImport(ADVAPI, CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool StartService(IntPtr service, uint numServiceArgs, string[] serviceArgVectors);

            [DllImport(ADVAPI, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool ControlService(IntPtr service, uint control, out ServiceStatus status);

            [DllImport(ADVAPI, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool DeleteService(IntPtr service);

            [DllImport(ADVAPI, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool CloseServiceHandle(IntPtr handle);

            [DllImport(KERNEL, CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode,
                IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

            [DllImport(KERNEL, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool DeviceIoControl(SafeFileHandle device, uint ioControlCode, IntPtr inBuffer,
                uint inBufferSize, IntPtr outBuffer, uint outBufferSize, out uint bytesReturned, IntPtr overlapped);
        }
        #endregion
    }
}
