using MyNetLibrary.WinRing0;
using Prism.Events;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using X570Lib.Hardware;
using X570Lib.Hardware.BCLK;
using X570Lib.Hardware.CPU;
using X570Lib.Hardware.Memory;
using X570Lib.Models.LEDs;
using Z590Lib.Hardware;
using Z590Lib.Hardware.Mainboard;
using Computer = X570Lib.Hardware.Computer;

namespace X570Lib.Models
{
    /// <summary>
    /// Singleton that owns the driver, the sensor tree and all hardware controllers. Properties
    /// stay null until initialization succeeds.
    /// </summary>
    public class ELeetXCtrl
    {
        private static readonly Lazy<ELeetXCtrl> _lazyInstance = new Lazy<ELeetXCtrl>(() => new ELeetXCtrl());
        public static ELeetXCtrl Instance => _lazyInstance.Value;
        private ELeetXCtrl()
        {
            IsSupported = true;
            IsInitialized = false;
        }
        private IEventAggregator _ea;
        public async Task<bool> InitializeAsync(IEventAggregator ea)
        {
            _ea = ea;

            // If the driver will not open, the helper executable is run and polled every 200 ms
            // until it exits, then the open is tried once more.
            Ring0.Open();
            if (!Ring0.IsOpen)
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "regWing0.exe");
                try
                {
                    using (var p = Process.Start(path))
                    {
                        while (!p.HasExited)
                        {
                            await Task.Delay(200);
                        }
                    }
                }
                catch (Exception)
                {
                }
                Ring0.Open();

                if (!Ring0.IsOpen)
                {
                    ELeetX.Core.AppProperties.IsRing0NotOpen = true;
                    // A null payload tells subscribers initialization failed.
                    _ea?.GetEvent<ELeetX.Core.Events.Initialized>()?.Publish(null);
                    return false;
                }
            }

            //create sensor
            _computer = new Computer();
            _computer.HardwareAdded += hardwareAdded;
            _computer.MainboardEnabled = true;
            _computer.CPUEnabled = true;
            _computer.Open();
            //Wait Initailized , Try 10 second
            for (int i = 0; i < 100; i++)
            {
                await Task.Delay(100);
                if (!IsSupported)
                {
                    _computer.Close();
                    _ea?.GetEvent<ELeetX.Core.Events.Initialized>()?.Publish(null);
                    return false;
                }

                if (IsInitialized)
                {
                    var info = new ELeetX.Core.Events.ProductInfo
                    {
                        ProductType = ELeetX.Core.Events.ProductType.Board,
                        Name = "MB",
                        ViewName = "X570Main",
                        HardwareId = _mainboard.MainboardModel,
                        IsChecked = true
                    };
                    _ea?.GetEvent<ELeetX.Core.Events.Initialized>()?.Publish(info);
                    return true;
                }
            }
            _computer.Close();
            _ea?.GetEvent<ELeetX.Core.Events.Initialized>()?.Publish(null);
            return false;
        }

        /// <summary>
        /// Dependent controllers are built only once both the mainboard and the CPU are known. An
        /// unsupported type for either marks the product unsupported.
        /// </summary>
        private void hardwareAdded(IHardware hardware)
        {
            if (hardware == null)
            {
                return;
            }


            switch (hardware.HardwareType)
            {
                case HardwareType.Mainboard:
                    _mainboard = hardware as IMainboard;
                    if (_mainboard == null)
                    {
                        IsSupported = false;
                    }
                    break;
                case HardwareType.CPU:
                    _cpu = hardware as ISupportCPU;
                    if (_cpu == null)
                    {
                        IsSupported = false;
                    }
                    break;
            }
            if (_mainboard != null && _cpu != null)
            {
                _mainboard.CreateSuperIO();
                _cpu.CreateVoltageCtrl();
                _memory = new RyzenMemory();
                _bclkCtrl = new X570Bclk();
                // Set before the LED setup, so a failed LED controller does not fail
                // initialization.
                IsInitialized = true;
                _ledCtrl = new X570LEDCtrl(_ea, _mainboard?.MainboardModel);
                if (!_ledCtrl.InitializeMcu)
                {
                    // A null LEDCtrl means the lighting MCU did not initialize, so callers must
                    // null-check it.
                    _ledCtrl = null;
                }
            }
        }
        public Computer Computer => _computer;
        public IMainboard Mainboard => _mainboard;
        public ISupportCPU CPU => _cpu;
        public IMemory Memory => _memory;
        public IBclkCtrl BclkCtrl => _bclkCtrl;
        public ILEDCtrl LEDCtrl => _ledCtrl;
        public bool IsInitialized { get; private set; }
        public bool IsSupported { get; private set; }
        private Computer _computer;
        private IMainboard _mainboard;
        private ISupportCPU _cpu;
        private IMemory _memory;
        private IBclkCtrl _bclkCtrl;
        private ILEDCtrl _ledCtrl;
    }
}
