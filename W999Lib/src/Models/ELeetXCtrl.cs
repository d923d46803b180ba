/*
 * Opens the Ring0 driver, then opens a hardware Computer with mainboard and CPU reading enabled
 * and builds mainboard, CPU and memory objects as its HardwareAdded callbacks arrive. One lazily
 * created instance holds this state, so InitializeAsync has to complete before Mainboard, CPU or
 * Memory are read. The callback and the async loop share two flags: hardwareAdded clears
 * IsSupported when a factory returns null and sets IsInitialized once both objects exist.
 * InitializeAsync polls those flags and publishes Initialized with a ProductInfo on success, or
 * with null on any failure.
 */
using Prism.Events;
using ELeetX.Core;
using ELeetX.Core.Events;
using MyNetLibrary.WinRing0;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using W999Lib.Hardware;
using W999Lib.Hardware.CPU;
using W999Lib.Hardware.Mainboard;
using W999Lib.Hardware.Memory;
using Z590Lib.Hardware;
using Computer = W999Lib.Hardware.Computer;

namespace W999Lib.Models
{
    internal class ELeetXCtrl
    {
        private IEventAggregator _ea;
        #region Singleton
        /// <summary>
        /// Lazy&lt;T&gt; built from a factory delegate defaults to thread-safe execution, so the
        /// private constructor runs at most once even if Instance is first read from several
        /// threads.
        /// </summary>
        private static readonly Lazy<ELeetXCtrl> _lazyInstance = new Lazy<ELeetXCtrl>(() => { return new ELeetXCtrl(); });
        public static ELeetXCtrl Instance { get { return _lazyInstance.Value; } }
        #endregion

        #region Construct
        private ELeetXCtrl()
        {
            // Starts true so that only a null result from a factory in hardwareAdded can clear it;
            // the polling loop treats false as a final failure.
            IsSupported = true;
            IsInitialized = false;
        }

        public async Task<bool> InitializeAsync(IEventAggregator ea)
        {
            // Stored before any publish so the failure paths below can report; a null aggregator
            // is tolerated everywhere through the ?. calls.
            _ea = ea;
            #region Load WinRing0 library
            //For high speed RAM detect.
            Ring0.Open();
            // If the driver is not open, regWing0.exe from the application directory is run
            // and awaited, then opening is retried once.
            if (!Ring0.IsOpen)
            {
                string currentPath = AppDomain.CurrentDomain.BaseDirectory;
                string filePath = Path.Combine(currentPath, "regWing0.exe");
                try
                {
                    // Blocks the calling thread, checking every 200 ms until the process ends; any
                    // exception from starting it (for example a missing file) is swallowed and the
                    // second Open below decides the outcome.
                    using (Process p = Process.Start(filePath))
                    {
                        while (!p.HasExited) Thread.Sleep(200);
                    }
                }
                catch (Exception) { } //// No Administrator rights, it's OK!
                Ring0.Open();
                if (!Ring0.IsOpen)
                {
                    // On this path no Computer is created, so Mainboard, CPU and Memory stay null.
                    AppProperties.IsRing0NotOpen = true;
                    _ea?.GetEvent<Initialized>()?.Publish(null);
                    return false;
                }
            }
            #endregion

            _computer = new Computer();
            // Subscribed before Open so any hardware reported while opening still reaches
            // hardwareAdded.
            _computer.HardwareAdded += hardwareAdded;
            _computer.MainboardEnabled = true;
            _computer.CPUEnabled = true;
            _computer.Open();

            // Polls up to 100 times at 100 ms, about 10 s, sleeping on a worker thread. On timeout
            // it closes the computer, publishes Initialized with null and returns false.
            for (int i = 0; i < 100; i++)
            {
                await Task.Run(() =>
                {
                    Thread.Sleep(100);
                });
                // Checked before IsInitialized so an unsupported board ends the wait at once
                // instead of running the full 100 iterations.
                if (!IsSupported)
                {
                    _computer.Close();
                    _ea?.GetEvent<Initialized>()?.Publish(null);
                    return false;
                }
                if (IsInitialized)
                {
                    // _mainboard is non-null here because IsInitialized is only set once both the
                    // mainboard and the CPU objects exist.
                    ProductInfo info = new ProductInfo()
                    {
                        ProductType = ProductType.Mainboard,
                        Name = "MB",
                        ViewName = "W999Main",
                        HardwareId = _mainboard.MainboardModel,
                        IsChecked = true,
                    };
                    _ea?.GetEvent<Initialized>()?.Publish(info);
                    return true;
                }
            }
            // Timeout path: neither flag changed within the 100 polls.
            _computer.Close();
            _ea?.GetEvent<Initialized>()?.Publish(null);
            return false;
        }
        #endregion

        /// <summary>
        /// Runs once per reported hardware item and ignores types other than Mainboard and CPU. A
        /// null factory result marks the board unsupported but later items are still processed; a
        /// later mainboard or CPU replaces the stored one and rebuilds memory.
        /// </summary>
        private void hardwareAdded(IHardware hardware)
        {
            switch (hardware.HardwareType)
            {
                case HardwareType.Mainboard:
                    _mainboard = MainboardCreate.CreateMainboard(hardware);
                    if (_mainboard == null)
                        IsSupported = false;
                    break;
                case HardwareType.CPU:
                    _cpu = CPUCreate.CreateCPU(hardware);
                    if (_cpu == null)
                        IsSupported = false;
                    break;
            }
            if ((_mainboard != null) && (_cpu != null))
            {
                createMemory();
                IsInitialized = true;
            };
        }

        private void createMemory()
        {
            // Exact, case-sensitive match, so any other model leaves Memory null even though
            // IsInitialized still becomes true.
            if (_mainboard.MainboardModel == "W999")
                _memory = new W999Memory();
        }

        #region Define
        Computer _computer = null;
        IMainboard _mainboard = null;
        ISupportCPU _cpu = null;
        IMemory _memory = null;
        /// <summary>
        /// These getters return null until the matching hardware has been added, and stay null
        /// after a failed initialization.
        /// </summary>
        public Computer Computer { get { return _computer; } }
        public IMainboard Mainboard { get { return _mainboard; } }
        public ISupportCPU CPU { get { return _cpu; } }
        public IMemory Memory { get { return _memory; } }
        public bool IsInitialized { get; private set; }
        public bool IsSupported { get; private set; }
        #endregion
    }
}
