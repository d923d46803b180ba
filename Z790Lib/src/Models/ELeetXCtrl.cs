/*
 * Lazily created singleton that brings up the board's hardware controls once the low-level Ring0
 * driver is open, and reports the outcome through a Prism Initialized event. InitializeAsync
 * stores the aggregator and model name, opens Ring0 if needed, then builds the CPU and memory
 * controls through createCPU. Only when a CPU control exists does it go on to create the Super
 * I/O, mainboard, clock and LED objects. Each return path publishes Initialized: a ProductInfo on
 * success, null on failure.
 */
using ELeetX.Core;
using ELeetX.Core.Enums;
using ELeetX.Core.Events;
using ELeetX.Core.Interfaces;
using MyNetLibrary.WinRing0;
using Prism.Events;
using System;
using System.Threading.Tasks;
using Z790Lib.Hardware.BCLK;
using Z790Lib.Hardware.CPU;
using Z790Lib.Hardware.Memory;
using Z790Lib.Hardware.Mainboard;
using Z790Lib.Interfaces;
using Z790Lib.Models.LEDs;
using Z790Lib.Models.OverClock;

namespace Z790Lib.Models
{
    public class ELeetXCtrl : IDisposable
    {
        /// <summary>
        /// Lazy&lt;T&gt; built from a factory alone is thread-safe, so concurrent first reads of
        /// Instance construct exactly one controller.
        /// </summary>
        private readonly static Lazy<ELeetXCtrl> _lazyInstance = new Lazy<ELeetXCtrl>(() => new ELeetXCtrl());
        public static ELeetXCtrl Instance => _lazyInstance.Value;

        public bool IsInitialized { get; private set; }
        public string? ModelName { get; private set; }

        public ICpuHybridControl? CpuControl { get; private set; }
        public IMemory? MemoryControl {  get; private set; }
        public ISuperIO? SuperIO { get; private set; }
        public IMainboard? MainboardControl { get; private set; }

        public IControlProperty<int>? BCLK { get; private set; }
        public IControlProperty<int>? PegDmiCLK { get; private set; }

        public ILEDCtrl? LEDCtrl { get; private set; }

        private CpuEnum _cpuCodeName;
        private IEventAggregator? _ea;

        /// <summary>
        /// Private, so the only instance is the one handed out by Instance.
        /// </summary>
        private ELeetXCtrl()
        {
        }

        public async Task<bool> InitializeAsync(IEventAggregator ea, string modelName)
        {
            _ea = ea;

            ModelName = modelName;

            // Ring0.Open runs on a worker thread through Task.Run so the awaiting caller is not
            // blocked while the driver opens.
            if (!Ring0.IsOpen)
                await Task.Run(() => { Ring0.Open(); });
            // Checked again after the open attempt; on failure a global flag is set and null is
            // published instead of a ProductInfo.
            if (!Ring0.IsOpen)
            {
                AppProperties.IsRing0NotOpen = true;
                _ea?.GetEvent<Initialized>()?.Publish(null);
                return false;
            }

            createCPU();

            // CpuControl is assigned only by createCPU, when CpuHybridBase reports IsInitialized;
            // otherwise the remaining controls are skipped and the null publish below runs.
            if (CpuControl is not null)
            {
                SuperIO = new SuperIO(modelName, CpuControl.CodeName);

                MainboardControl = new MainboardControl(ModelName, _cpuCodeName);

                BCLK = new BusClock();
                PegDmiCLK = new PegDmiClock();

                // LEDControl is tried first and LEDControlZ690 second; if neither reports
                // IsInitialized, LEDCtrl keeps its previous value, which is null on a first run.
                ILEDCtrl? led = new LEDControl(ea, modelName);
                if (led.IsInitialized)
                    LEDCtrl = led;
                else
                {
                    led = new LEDControlZ690(ea, modelName);
                    if (led.IsInitialized)
                        LEDCtrl = led;
                }

                // Set before publishing, so Initialized handlers see a ready controller.
                IsInitialized = true;

                ProductInfo info = new ProductInfo
                {
                    ProductType = ProductType.HardwareMain,
                    Name = "MB",
                    ViewName = "Z790Main",
                    HardwareId = modelName,
                    IsChecked = true
                };
                _ea?.GetEvent<Initialized>()?.Publish(info);

                return true;
            }

            _ea?.GetEvent<Initialized>()?.Publish(null);
            return false;
        }

        /// <summary>
        /// Detects the CPU group and records its code name for the mainboard control. CpuControl
        /// and MemoryControl are assigned only if the hybrid CPU control initializes.
        /// </summary>
        private void createCPU()
        {
            CPUGroup cpuGroup = new CPUGroup();
            _cpuCodeName = cpuGroup.CodeName;

            CpuHybridBase cpu = new CpuHybridBase(_cpuCodeName, cpuGroup.CPUIDs);
            if (cpu.IsInitialized)
            {
                CpuControl = cpu;

                MemoryControl = new MemoryBase(_cpuCodeName);
            }
        }

        #region dispose
        /// <summary>
        /// Closes the Opcode resource.
        /// </summary>
        public void Dispose()
        {
            Opcode.Close();
        }
        #endregion
    }
}
