/*
 * Singleton that makes this board's hardware available to the rest of the library. InitializeAsync
 * opens Ring0, running a helper program and retrying once if the first open fails. It then opens a
 * Computer with mainboard and CPU enabled. The hardwareAdded callback builds the mainboard and CPU
 * objects, then memory, BCLK and LED controllers, and sets the flags that InitializeAsync polls.
 * Each way out of InitializeAsync publishes Initialized: a ProductInfo on success, null otherwise.
 * The properties stay null until their objects have been created.
 */
using ELeetX.Core;
using ELeetX.Core.Events;
using MyNetLibrary.WinRing0;
using Prism.Events;
using System;
using System.Threading;
using System.Threading.Tasks;
using Z490Lib.Hardware;
using Z490Lib.Hardware.BCLK;
using Z490Lib.Hardware.CPU;
using Z490Lib.Hardware.Mainboard;
using Z490Lib.Hardware.Memory;
using Z490Lib.Models.LEDs;
using Z590Lib.Hardware;
using Z590Lib.Hardware.BCLK;
using Computer = Z490Lib.Hardware.Computer;

namespace Z490Lib.Models
{
    public class ELeetXCtrl
    {
        /// <summary>
        /// Lazy builds the single instance on the first read of Instance; the default Lazy mode
        /// runs the factory only once even if several threads race.
        /// </summary>
        private static readonly Lazy<ELeetXCtrl> _lazyInstance = new Lazy<ELeetXCtrl>(() => { return new ELeetXCtrl(); });
        private IEventAggregator _ea;
        private Computer _computer;
        private IMainboard _mainboard;
        private ISupportCPU _cpu;
        private IMemory _memory;
        private IMemoryCtrl _memoryCtrl;
        private IBclkCtrl _bclkCtrl;
        private ILEDCtrl _ledCtrl;

        public static ELeetXCtrl Instance
        {
            get { return _lazyInstance.Value; }
        }

        /// <summary>
        /// IsSupported starts true so that only a null result from a factory turns it off;
        /// IsInitialized stays false until hardwareAdded has both a mainboard and a CPU.
        /// </summary>
        private ELeetXCtrl()
        {
            IsSupported = true;
            IsInitialized = false;
        }

        /// <summary>
        /// Returns true only once hardwareAdded reports both mainboard and CPU within about ten
        /// seconds; otherwise returns false after closing the Computer if it was opened.
        /// </summary>
        public async Task<bool> InitializeAsync(IEventAggregator ea)
        {
            _ea = ea;

            Ring0.Open();
            if (!Ring0.IsOpen)
            {
                // The helper is started from the application directory and polled every 200 ms
                // until it exits. Any failure to start it is ignored, and the second Open below
                // decides the outcome.
                string driverPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "regWing0.exe");
                try
                {
                    using (System.Diagnostics.Process driverExe = System.Diagnostics.Process.Start(driverPath))
                    {
                        // This wait blocks the calling thread for as long as the helper runs.
                        while (!driverExe.HasExited)
                        {
                            Thread.Sleep(200);
                        }
                    }
                }
                catch (Exception)
                { }

                // A second attempt after the helper has run; if it still fails, the flag below
                // records why and initialization stops before any hardware is touched.
                Ring0.Open();
                if (!Ring0.IsOpen)
                {
                    AppProperties.IsRing0NotOpen = true;
                    _ea?.GetEvent<Initialized>()?.Publish(null);
                    return false;
                }
            }

            _computer = new Computer();
            // The handler is attached before Open, so hardware reported from Open onward reaches
            // hardwareAdded.
            _computer.HardwareAdded += new HardwareEventHandler(this.hardwareAdded);
            _computer.MainboardEnabled = true;
            _computer.CPUEnabled = true;
            _computer.Open();

            // Up to 100 checks, 100 ms apart, so roughly 10 seconds in total; Task.Run keeps each
            // sleep off the caller's thread, and a failure flag is checked before success on each
            // pass.
            for (int i = 0; i < 100; i++)
            {
                await Task.Run(() => { Thread.Sleep(100); });
                if (!IsSupported)
                {
                    _computer.Close();

                    _ea?.GetEvent<Initialized>()?.Publish(null);
                    return false;
                }

                if (IsInitialized)
                {
                    // ViewName matches the "Z490Main" navigation name registered by Z490LibModule,
                    // and HardwareId carries the mainboard model string.
                    ProductInfo pi = new ProductInfo()
                    {
                        ProductType = ProductType.Mainboard,
                        Name = "MB",
                        ViewName = "Z490Main",
                        HardwareId = _mainboard.MainboardModel,
                        IsChecked = true
                    };
                    _ea?.GetEvent<Initialized>()?.Publish(pi);
                    return true;
                }
            };
            // Timeout path: neither flag changed within the 100 polls.
            _computer.Close();
            _ea?.GetEvent<Initialized>()?.Publish(null);
            return false;
        }

        /// <summary>
        /// Handles only mainboard and CPU hardware; any other type just re-runs the combined check
        /// below, which rebuilds the memory, BCLK and LED objects whenever both parts are already
        /// present.
        /// </summary>
        private void hardwareAdded(IHardware hardware)
        {
            switch (hardware.HardwareType)
            {
                case HardwareType.Mainboard:
                    _mainboard = MainboardCreate.CreateMainboard(hardware);
                    if (_mainboard == null) IsSupported = false;
                    break;
                case HardwareType.CPU:
                    _cpu = CPUCreate.CreateCPU(hardware);
                    if (_cpu == null) IsSupported = false;
                    break;
            }

            if (_mainboard != null && _cpu != null)
            {
                // Comet Lake gets the Comet memory classes; every other micro-architecture falls
                // back to the Rocket ones.
                if (_cpu.GenericCPU.SupportMicroArchitecture == GenericCPU.MicroArchitecture.CometLake)
                {
                    _memory = new CometMemory();
                    CometMemoryCtrl memCtrl = new CometMemoryCtrl();
                    // _memoryCtrl stays null when overclocking isn't supported, and ELeetXProfile
                    // checks for that null before using it.
                    if (memCtrl.IsSupportOC) _memoryCtrl = memCtrl;
                }
                else
                {
                    _memory = new RocketMemory();
                    RocketMemoryCtrl memCtrl = new RocketMemoryCtrl();
                    if (memCtrl.IsSupportOC) _memoryCtrl = memCtrl;
                }

                BclkCreate.CreateBclk(_mainboard.MainboardModel, out _bclkCtrl);

                IsInitialized = true;

                LEDCreate.CreateLED(_mainboard.MainboardModel, out _ledCtrl);
            }
        }

        public Computer Computer
        {
            get { return _computer; }
        }

        public IMainboard Mainboard
        {
            get { return _mainboard; }
        }

        public ISupportCPU CPU
        {
            get { return _cpu; }
        }

        public IMemory Memory
        {
            get { return _memory; }
        }

        public IMemoryCtrl MemoryCtrl
        {
            get { return _memoryCtrl; }
        }

        public IBclkCtrl BclkCtrl
        {
            get { return _bclkCtrl; }
        }

        public ILEDCtrl LEDCtrl
        {
            get { return _ledCtrl; }
        }

        /// <summary>
        /// Both flags are written only inside this class; InitializeAsync reads them on each poll.
        /// </summary>
        public bool IsInitialized { get; private set; }
        public bool IsSupported { get; private set; }
    }
}
