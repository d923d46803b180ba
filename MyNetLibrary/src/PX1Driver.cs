using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace MyNetLibrary.WinRing0 {
    #region OPENLIBSYS
    public class PX1Driver : RingZeroBase {
        #region Fields
        private static readonly StringBuilder report = new StringBuilder();

        private static KernelDriver driver;
        private static string fileName;

        private const uint OLS_TYPE = 0x8000;

        #endregion

        #region Methods

        public override Assembly GetAssembly() {
            return typeof(PX1Driver).Assembly;
        }
        public override bool ExtractDriver(string fileName) {


            string resource = OperatingSystem.Is64BitOperatingSystem() ? "driver-x64.sys" : "driver-x86.sys";

            var assembly = GetAssembly() ;
            var assemblyName = assembly.GetManifestResourceNames() ;

            byte[] buffer = null;
            for (int i = 0; i < assemblyName.Length; i++) {
                if (assemblyName[i].Contains(resource))
                {
                    using (Stream stream = assembly.GetManifestResourceStream(assemblyName[i])) {

                        buffer = new byte[stream.Length];
                        stream.Read(buffer, 0, buffer.Length);
                    }
                }
            }

            if (buffer == null) {

                return false;
            }

            // Write the driver to be extracted....
            try {
                using (var fs = new FileStream(fileName, FileMode.Create))  // ExtractDriver...
                {
                    fs.Write(buffer, 0, buffer.Length);
                    fs.Flush();
                }
            } catch (IOException) { return false; }

            for (int iRetry = 0; iRetry < 20; iRetry++) {
                try {
                    if (File.Exists(fileName) && (new FileInfo(fileName).Length == buffer.Length))
                    {
                        return true;
                    }

                    Thread.Sleep(100);

                } catch (IOException) {
                    Thread.Sleep(10);
                }
            }
            return false;
        }
        
        public override bool IsOpen() {
            return ((driver != null) && driver.IsOpen);
        }

        public override void Open() {
            System.PlatformID p = System.Environment.OSVersion.Platform;
            if (p == System.PlatformID.Unix || (int)p == 128)
                return;


            if (driver != null)
                return;


            byte[] filedata_cpuid;
            byte[] filedata_rdtsc;
            if (IntPtr.Size == 4) {
                filedata_rdtsc = RingZeroBase.RDTSC_32;
                filedata_cpuid = RingZeroBase.CPUID_32;


            } else {
                filedata_rdtsc = RingZeroBase.RDTSC_64;
                filedata_cpuid = RingZeroBase.CPUID_64_WINDOWS;
            }


            size = (ulong)(filedata_rdtsc.Length + filedata_cpuid.Length);
            codeBuffer = NativeMethods.VirtualAlloc(
            IntPtr.Zero,
            (UIntPtr)size,
            AllocationType.COMMIT | AllocationType.RESERVE,
            MemoryProtection.EXECUTE_READWRITE);

            Marshal.Copy(filedata_rdtsc, 0, codeBuffer, filedata_rdtsc.Length);
            this.__rdtsc = Marshal.GetDelegateForFunctionPointer(codeBuffer, typeof(RingZeroBase.RdtscDelegate)) as RingZeroBase.RdtscDelegate;



            Marshal.Copy(filedata_cpuid, 0, (IntPtr)((Int64)codeBuffer + filedata_rdtsc.Length), filedata_cpuid.Length);
            this.__cpuid = Marshal.GetDelegateForFunctionPointer(
               (IntPtr)((Int64)codeBuffer + filedata_rdtsc.Length),
               typeof(RingZeroBase.CpuidDelegate)
               ) as RingZeroBase.CpuidDelegate;


            this.m_bIsCpuid = this.IsCpuid();
            if (this.m_bIsCpuid) {
                this.m_bIsMsr = this.IsMsr();
                this.m_bIsTsc = this.IsTsc();

            }
            report.Length = 0;

            driver = new KernelDriver("Driver");
            driver.Open();
            if (!driver.IsOpen) {
                string directoryName = Directory.GetCurrentDirectory();
                fileName = OperatingSystem.Is64BitOperatingSystem() ? "driver-x64.sys" : "driver-x86.sys";


                if (!File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\" + "JALNOVEX" + @"\" + "Kernel" + @"\" + fileName)) {
                    string file = Path.Combine(directoryName, "Kernel", fileName);
                    if (File.Exists(file)) {
                        Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),@"JALNOVEX\Kernel"));
                        File.Copy(file, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"JALNOVEX\Kernel", fileName), false);
                    }
                }

                Environment.CurrentDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\" + "JALNOVEX" + @"\" + "Kernel";

                if (fileName != null) {
                    string msg1;
                    if (driver.Install(Environment.CurrentDirectory + "\\" + fileName, out msg1)) {
                        driver.Open();
                        if (!driver.IsOpen) {
                            driver.Delete();
                            report.AppendLine("Status: Opening driver failed after install");
                        }
                    } else  // If already running, try wait 2 second.
                      {
                        string msg2 = msg1;
                        driver.Delete();    // Almost there. Try again after 2 second.
                        Thread.Sleep(2000);

                        string msg3;
                        if (driver.Install(Environment.CurrentDirectory + "\\" + fileName, out msg3)) {
                            driver.Open();
                            if (!driver.IsOpen) {
                                driver.Delete();
                                report.AppendLine("Status: Opening driver failed after reinstall");
                            }

                        } else {
                            report.AppendLine("Status: Installing driver \"" + fileName + "\" failed" + (File.Exists(fileName) ? " and file exists" : ""));
                            report.AppendLine("First Exception: " + msg2);
                            report.AppendLine("Second Exception: " + msg3);
                        }
                    }
                } else {
                    report.AppendLine("Status: Extracting driver failed");
                }

                Environment.CurrentDirectory = directoryName;

                // Always delete all files.
                try {
                    if (File.Exists(fileName) == true) { File.Delete(fileName); }
                    fileName = null;
                } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }

            if (!driver.IsOpen)
                driver = null;
        }
        public override void Close() {
            if (_ocMailboxMutex != null) {
                _ocMailboxMutex.Close();
                _ocMailboxMutex = null;
            }

            this.__rdtsc = null;
            this.__cpuid = null;

            if (driver == null)
                return;

            uint result = 0;
            driver.DeviceIOControl(IOCTL_OLS_GET_REFCOUNT, null, ref result);
            driver.Close();

            if (result <= 1)
                driver.Delete();

            driver = null;

            if (fileName != null && File.Exists(fileName))
                try {
                    if (File.Exists(fileName)) { File.Delete(fileName); }
                    fileName = null;
                } catch (IOException) { } catch (UnauthorizedAccessException) { }

            NativeMethods.VirtualFree(codeBuffer, UIntPtr.Zero, FreeType.RELEASE);
        }

        public override bool Rdmsr(uint index, out uint eax, out uint edx) {
            
            lock (_lockMsr) {
                eax = edx = 0;

                ulong result = 0;
                bool returnCode = driver.DeviceIOControl(
                   IOCTL_OLS_READ_MSR,
                   index,
                   ref result);

                edx = (uint)((result >> 32) & 0xFFFFFFFF);
                eax = (uint)(result & 0xFFFFFFFF);

                return returnCode;
            }
        }

        public override bool Rdpmc(uint counter, ref UInt64 pullCounter) {
            return false;
        }

        public override bool Wrmsr(uint index, uint eax, uint edx) {
            
            if (driver != null) {
                lock (_lockMsr) {
                    WrmsrInput input;
                    input.Register = index;
                    input.Value = ((ulong)edx << 32) | eax;

                    bool returnCode = driver.DeviceIOControl(
                       IOCTL_OLS_WRITE_MSR,
                       input);

                    return returnCode;
                }
   
  
            }

            return false;
            
        }

        public override byte ReadIoPortByte(uint port) {
            if (driver == null)
                return 0;
            
            byte result = 0;
            ushort tmpPortNumber = (ushort)port;

            driver.DeviceIOControl(
               IOCTL_OLS_READ_IO_PORT,
               tmpPortNumber,
               ref result);

            return (byte)(result & 0xFF);
        }

        public override void WriteIoPortByte(uint port, byte value) {
            if (driver == null)
                return;


            WriteIoPortInput input = new WriteIoPortInput();
            input.PortNumber = (ushort)port;
            input.Value.u8 = value;
            int iInSize = Marshal.SizeOf(input) - Marshal.SizeOf(input.Value) + Marshal.SizeOf(value);    // Size of PortNumber and Value

            driver.DeviceIOControlReSize(
               IOCTL_OLS_WRITE_IO_PORT_BYTE,
               input,
               (uint)iInSize);
        }

        public override uint ReadIoPortDWORD(uint port) {
            if (driver == null)
                return 0;

            uint result = 0;
            ushort tmpPortNumber = (ushort)port;

            driver.DeviceIOControl(
               IOCTL_OLS_READ_IO_PORT,
               tmpPortNumber,
               ref result);

            return result;
        }

        public override void WriteIoPortDWORD(uint port, uint value) {
            if (driver == null)
                return;

            WriteIoPortInput input = new WriteIoPortInput();
            input.PortNumber = port;
            input.Value.u32 = value;
            int iInSize = Marshal.SizeOf(input) - Marshal.SizeOf(input.Value) + Marshal.SizeOf(value);    // Size of PortNumber and Value

            driver.DeviceIOControlReSize(
               IOCTL_OLS_WRITE_IO_PORT_DWORD,
               input,
               (uint)iInSize);
        }

        public override uint ReadPhysicalMemory<T>(UInt64 address, ref T buffer, uint count, uint unitSize) {
            if (driver == null || buffer == null)
                return 0;

            return driver.DeviceIOControl(IOCTL_OLS_READ_MEMORY, address, ref buffer) ? count * unitSize : 0;
        }

        public override uint ReadPhysicalMemoryByte(UInt64 address, ref Byte buffer, uint count, uint unitSize) {
            if (driver == null)
                return 0;

            Byte result = 0;
            if (driver.DeviceIOControl(IOCTL_OLS_READ_MEMORY, address, ref result)) {
                buffer = result;
                return result;
            }
            return 0;
        }

        public override uint WritePhysicalMemoryByte(UInt64 address, Byte buffer, uint count, uint unitSize) {
            if (driver == null)
                return 0;


            WriteMemoryInput input = new WriteMemoryInput();
            input.address = address;
            input.Value.u8 = buffer;
            int iInSize = Marshal.SizeOf(input) - Marshal.SizeOf(input.Value) + Marshal.SizeOf(buffer);

            driver.DeviceIOControlReSize(IOCTL_OLS_WRITE_MEMORY, input, (uint)iInSize);
            return 1;
        }

        public override uint WritePhysicalMemoryUInt(UInt64 address, UInt32 buffer, uint count, uint unitSize) {
            if (driver == null)
                return 0;

            WriteMemoryInput input = new WriteMemoryInput();
            input.address = address;
            input.Value.u64 = buffer;
            int iInSize = Marshal.SizeOf(input) - Marshal.SizeOf(input.Value) + Marshal.SizeOf(buffer);

            return driver.DeviceIOControlReSize(IOCTL_OLS_WRITE_MEMORY, input, (uint)iInSize) ? count * unitSize : 0;
        }

      
        public override uint WritePhysicalMemory<T>(UInt64 address, ref T buffer, uint count, uint unitSize) {
            if (driver == null)
                return 0;

            // Use size depending on Type
            Int32 iInSize = 0;


            Object bufferClassVersion = buffer;

            WriteMemoryInput input = new WriteMemoryInput();
            input.address = address;
            switch (unitSize) {

                case 1:
                  

                    input.Value.u8 = (byte)bufferClassVersion;

                  
                    iInSize = Marshal.SizeOf(input) - Marshal.SizeOf(input.Value) + Marshal.SizeOf(input.Value.u8);
                    break;

                case 2:
                    input.Value.u16 = (ushort)bufferClassVersion;
                    iInSize = Marshal.SizeOf(input) - Marshal.SizeOf(input.Value) + Marshal.SizeOf(input.Value.u16);
                    break;

                case 4:
                    input.Value.u32 = (uint)bufferClassVersion;
                    iInSize = Marshal.SizeOf(input) - Marshal.SizeOf(input.Value) + Marshal.SizeOf(input.Value.u32);
                    break;

                case 8:
                    input.Value.u64 = (ulong)bufferClassVersion;
                    iInSize = Marshal.SizeOf(input) - Marshal.SizeOf(input.Value) + Marshal.SizeOf(input.Value.u64);
                    break;

                case 3:
                    break;
            };

            return driver.DeviceIOControlReSize(IOCTL_OLS_WRITE_MEMORY, input, (uint)iInSize) ? count * unitSize : 0;
        }

        public override bool ReadPciConfigByte(uint pciAddress, uint regAddress, out Byte value) {

            value = 0xFF;
            if (driver == null)
                return false;

            ReadPciConfigInput input;

            input.fn = (Byte)(pciAddress & 0x07);
            input.dev = (Byte)((pciAddress & 0xF8) >> 3);
            input.bus = (Byte)((pciAddress & 0xFF00) >> 8);
            input.offset = regAddress;

            bool result = driver.DeviceIOControl(
               IOCTL_OLS_READ_PCI_CONFIG,
               input,
               ref value);

            if (!result)
                value = 0xFF;

            return result;
        }

        public override bool ReadPciConfigWord(uint pciAddress, uint regAddress, out UInt16 value) {

            value = 0xFF;
            if (driver == null)
                return false;

            ReadPciConfigInput input;

            input.fn = (Byte)(pciAddress & 0x07);
            input.dev = (Byte)((pciAddress & 0xF8) >> 3);
            input.bus = (Byte)((pciAddress & 0xFF00) >> 8);
            input.offset = regAddress;

            bool result = driver.DeviceIOControl(
               IOCTL_OLS_READ_PCI_CONFIG,
               input,
               ref value);

            if (!result)
                value = 0xFFFF;

            return result;
        }

        public override bool ReadPciConfigDword(uint pciAddress, uint regAddress, out UInt32 value) {

            value = 0xFF;
            if (driver == null)
                return false;

            ReadPciConfigInput input;

            input.fn = (Byte)(pciAddress & 0x07);
            input.dev = (Byte)((pciAddress & 0xF8) >> 3);
            input.bus = (Byte)((pciAddress & 0xFF00) >> 8);
            input.offset = regAddress;

            bool result = driver.DeviceIOControl(
               IOCTL_OLS_READ_PCI_CONFIG,
               input,
               ref value);

            if (!result)
                value = 0xFFFFFFFF;

            return result;
        }

        public override bool WritePciConfigByte(uint pciAddress, uint regAddress, Byte value) {
            if (driver == null)
                return false;

            WritePciConfigInput input = new WritePciConfigInput();

            input.fn = (Byte)(pciAddress & 0x07);
            input.dev = (Byte)((pciAddress & 0xF8) >> 3);
            input.bus = (Byte)((pciAddress & 0xFF00) >> 8);
            input.offset = regAddress;
            input.Value.u8 = value;
            int iInSize = Marshal.SizeOf(input) - Marshal.SizeOf(input.Value) + Marshal.SizeOf(value);
            return driver.DeviceIOControlReSize(
                    IOCTL_OLS_WRITE_PCI_CONFIG,
                    input,
                    (uint)iInSize);
        }

        public override bool WritePciConfigWord(uint pciAddress, uint regAddress, UInt16 value) {
            if (driver == null)
                return false;

            WritePciConfigInput input = new WritePciConfigInput();

            input.fn = (Byte)(pciAddress & 0x07);
            input.dev = (Byte)((pciAddress & 0xF8) >> 3);
            input.bus = (Byte)((pciAddress & 0xFF00) >> 8);
            input.offset = regAddress;
            input.Value.u16 = value;
            int iInSize = Marshal.SizeOf(input) - Marshal.SizeOf(input.Value) + Marshal.SizeOf(value);

            return driver.DeviceIOControlReSize(
                    IOCTL_OLS_WRITE_PCI_CONFIG,
                    input,
                    (uint)iInSize);
        }

        public override bool WritePciConfigDword(uint pciAddress, uint regAddress, UInt32 value) {
            if (driver == null)
                return false;

            WritePciConfigInput input = new WritePciConfigInput();

            input.fn = (Byte)(pciAddress & 0x07);
            input.dev = (Byte)((pciAddress & 0xF8) >> 3);
            input.bus = (Byte)((pciAddress & 0xFF00) >> 8);
            input.offset = regAddress;
            input.Value.u32 = value;
            int iInSize = Marshal.SizeOf(input) - Marshal.SizeOf(input.Value) + Marshal.SizeOf(value);

            return driver.DeviceIOControlReSize(
                    IOCTL_OLS_WRITE_PCI_CONFIG,
                    input,
                    (uint)iInSize);
        }



        public static string GetReport() {
            if (report.Length > 0) {
                StringBuilder result = new StringBuilder();
                result.AppendLine("Ring0");
                result.AppendLine();
                result.Append(report);
                result.AppendLine();

                return result.ToString();
            }
            return null;
        }

        #endregion
    
       
        #region NativeMethods

        [Flags]
        public enum AllocationType : uint {
            COMMIT = 0x1000,
            RESERVE = 0x2000,
            RESET = 0x80000,
            LARGE_PAGES = 0x20000000,
            PHYSICAL = 0x400000,
            TOP_DOWN = 0x100000,
            WRITE_WATCH = 0x200000,
        }

        [Flags]
        public enum FreeType {
            DECOMMIT = 0x4000,
            RELEASE = 0x8000,
        }

        [Flags]
        public enum MemoryProtection : uint {
            EXECUTE = 0x10,
            EXECUTE_READ = 0x20,
            EXECUTE_READWRITE = 0x40,
            EXECUTE_WRITECOPY = 0x80,
            NOACCESS = 0x01,
            READONLY = 0x02,
            READWRITE = 0x04,
            WRITECOPY = 0x08,
            GUARD = 0x100,
            NOCACHE = 0x200,
            WRITECOMBINE = 0x400,
        }

        private static class NativeMethods {
            private const string KERNEL = "kernel32.dll";

            [DllImport(KERNEL, SetLastError = false)]
            public static extern IntPtr VirtualAlloc(
                IntPtr lpAddress,
                UIntPtr dwSize,
                AllocationType flAllocationType,
                MemoryProtection flProtect);

            [DllImport(KERNEL, SetLastError = false)]
            public static extern bool VirtualFree(
                IntPtr lpAddress,
                UIntPtr dwSize,
                FreeType dwFreeType);
        }
        #endregion

        #region Structures

            [StructLayout(LayoutKind.Sequential, Pack=4)]
            private struct ReadPciConfigInput {
                public byte bus;
                public byte dev;
                public byte fn;
                public uint offset;
            }

            [StructLayout(LayoutKind.Explicit)]
            private struct IoUnion {
                [FieldOffset(0)]
                public byte u8;
                [FieldOffset(0)]
                public ushort u16;
                [FieldOffset(0)]
                public uint u32;
            };

            [StructLayout(LayoutKind.Sequential, Pack=4)]
            private struct WriteIoPortInput {
                public uint PortNumber;
                public IoUnion Value;
            }

            [StructLayout(LayoutKind.Sequential, Pack=8)]
            private struct WriteMemoryInput {
                public ulong address;
                public MemoryUnion Value;

            }
            [StructLayout(LayoutKind.Explicit)]
            private struct MemoryUnion {
                [FieldOffset(0)]
                public byte u8;
                [FieldOffset(0)]
                public ushort u16;
                [FieldOffset(0)]
                public uint u32;
                [FieldOffset(0)]
                public ulong u64;
            }

            [StructLayout(LayoutKind.Sequential, Pack=4)]
            private struct WritePciConfigInput {
                public byte bus;
                public byte dev;
                public byte fn;
                public uint offset;
                public IoUnion Value;
            }

            [StructLayout(LayoutKind.Sequential, Pack=4)]
            private struct WrmsrInput {
                public uint Register;
                public ulong Value;
            }
        #endregion

          #region IOCTL_CONTROL_CODE
            private static IOControlCode IOCTL_OLS_GET_REFCOUNT = new IOControlCode(0x8000, 0x900, IOControlCode.Access.Read);
           
            private static IOControlCode IOCTL_OLS_READ_MSR = new IOControlCode(0x8000, 0x903, IOControlCode.Access.Read);
            private static IOControlCode IOCTL_OLS_WRITE_MSR = new IOControlCode(0x8000, 0x904, IOControlCode.Access.Read);

            private static IOControlCode IOCTL_OLS_READ_IO_PORT = new IOControlCode(0x8000, 0x901, IOControlCode.Access.Read);
            private static IOControlCode IOCTL_OLS_WRITE_IO_PORT_BYTE = new IOControlCode(0x8000, 0x902, IOControlCode.Access.Read);
            private static IOControlCode IOCTL_OLS_WRITE_IO_PORT_DWORD = new IOControlCode(0x8000, 0x902, IOControlCode.Access.Read);

            private static IOControlCode IOCTL_OLS_READ_MEMORY = new IOControlCode(0x8000, 0x905, IOControlCode.Access.Read);
            private static IOControlCode IOCTL_OLS_WRITE_MEMORY = new IOControlCode(0x8000, 0x906, IOControlCode.Access.Read);

            private static IOControlCode IOCTL_OLS_READ_PCI_CONFIG = new IOControlCode(0x8000, 0x907, IOControlCode.Access.Read);
            private static IOControlCode IOCTL_OLS_WRITE_PCI_CONFIG = new IOControlCode(0x8000, 0x908, IOControlCode.Access.Read);
        #endregion
    }
    #endregion


}
