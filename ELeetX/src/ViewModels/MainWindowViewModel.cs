/*
 * Shell view model that gates startup and lists detected products for navigation. Its constructor
 * enforces a single instance through a named mutex, stops when memory integrity is on, can route
 * Debug output to a log file, wires commands and event subscriptions, and then shuts the app down
 * when no supported library is enabled or ring0 is not open. When the Initialized event delivers a
 * product, it is added, navigated to, optionally followed by a Wifi entry, and the online update
 * check starts. LED control is coordinated with other processes through named auto-reset events
 * that background tasks watch and republish as LEDControlOn.
 */
using ELeetX.Core;
using ELeetX.Core.Events;
using ELeetX.Core.Interfaces;
using ELeetX.Core.Models;
using ELeetX.Models;
using ELeetX.Properties;
using ELeetX.Views;
using MyNetLibrary;
using MyNetLibrary.WinRing0;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ELeetX.ViewModels
{
    public class MainWindowViewModel : BindableBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly IUpdateOnLine _updateOnLine;

        /// <summary>
        /// Static, so the mutex stays referenced for the app's lifetime; owning it marks this
        /// process as the running instance.
        /// </summary>
        public static Mutex? AppMutex = null;

        private string _navigationPath = "Main";
        private string _lastNavigation = "Main";

        private IApplicationCommands _applicationCommands;
        public IApplicationCommands ApplicationCommands
        {
            get { return _applicationCommands; }
            set { SetProperty(ref _applicationCommands, value); }
        }

        private ObservableCollection<ProductInfo> _productInfos = new ObservableCollection<ProductInfo>();
        public ObservableCollection<ProductInfo> ProductInfos
        {
            get { return _productInfos; }
            set { SetProperty(ref _productInfos, value); }
        }

        public string ProductVersion
        {
            get
            {
                string? strVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString();
                if(strVersion == null)
                    return "v0.0.0";
                string[] strArray = strVersion.Split('.');
                if (strArray.Length == 4)
                {
                    if(strArray[0]=="0")
                        return $"v{strArray[0]}.{strArray[1]}.{strArray[2]}";
                    if (strArray[3] == "0")
                        return $"v{strArray[0]}.{strArray[1]}.{strArray[2]}";
                    return $"v{strArray[0]}.{strArray[1]}.{strArray[2]}.{strArray[3]}";
                }
                return "v0.0.0";
            }
        }

        public DelegateCommand JalnovexLogoCommand { get; private set; }
        private void JalnovexLogo()
        {
            Process.Start("https://www.jalnovex.example/");
        }

        public DelegateCommand<object>? NavigateCommand { get; private set; }
        private void Navigate(object? param)
        {
            // Only a ProductInfo argument navigates. It passes the ExitView callback and the
            // hardware id to the view named by the product inside ContentRegion.
            ProductInfo? productInfo = param as ProductInfo;
            if (productInfo != null)
            {
                NavigationParameters parameters = new NavigationParameters();
                Action action = OnExitView;
                parameters.Add("ExitView", action);
                parameters.Add("Hardware ID", productInfo.HardwareId);
                _regionManager.RequestNavigate("ContentRegion", productInfo.ViewName, parameters);
            }
        }

        public MainWindowViewModel(IApplicationCommands applicationCommands, IEventAggregator ea, IRegionManager regionManager,IUpdateOnLine updateOnLine)
        {
            // The messages are assigned first because checkCoreIsolation and initialLibs show them
            // while the constructor is still running.
            CoreIsolationMsg = "Turn off the 'Memory integrity' toggle to disable VBS on your Windows PC";
            DevicesNotSupport = "Devices not support.";
            Ring0NotOpen = "Ring0 is not open.";

            bool createdNew;
            // The mutex is requested as initially owned; createdNew is false when another process
            // already holds this name.
            AppMutex = new Mutex(true, "ELeetX1", out createdNew);
            if (!createdNew)
            {
                AppProperties.IsAppRunAlready = true;
                // Signals the already running instance through a global named event, then requests
                // shutdown and skips the rest of the setup.
                EventWaitHandle actEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\ELeetX1");
                actEvent.Set();
                Application.Current.Shutdown();
                return;
            }
            if (checkCoreIsolation()) 
            {

                Application.Current.Shutdown();
                return;
            }
            
            AppProperties.IsStartWithOS = Utility.IsStartWithOS;
            if (Settings.Default.LogEnable)
            {
                string logPath = Settings.Default.DataPath;
                // Environment variables in DataPath are expanded and the folder is created when
                // missing. LogFile is appended without a separator, so DataPath needs its own
                // trailing one.
                logPath = Environment.ExpandEnvironmentVariables(logPath);
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }
                logPath += Settings.Default.LogFile;
                TextWriterTraceListener tWriter = new TextWriterTraceListener(File.CreateText(logPath));
                Debug.Listeners.Add(tWriter);
                // AutoFlush writes each Debug line to the file immediately.
                Debug.AutoFlush = true;
            }
            ApplicationCommands = applicationCommands;
            _regionManager = regionManager;
            _updateOnLine = updateOnLine;
            JalnovexLogoCommand = new DelegateCommand(JalnovexLogo);
            NavigateCommand = new DelegateCommand<object>(Navigate);
            ELEDCommand = new DelegateCommand(onELED);
            
            _eventAggregator = ea;
            _eventAggregator?.GetEvent<Initialized>()?.Subscribe(onELeetXInitialized);
            _eventAggregator?.GetEvent<StartMinimized_Changed>()?.Subscribe(onStartMinimizedChanged);
            _eventAggregator?.GetEvent<StartWithOS_Changed>()?.Subscribe(onStartWithOSChanged);
            
            // Called last; it requests shutdown unless a supported library is enabled and ring0 is
            // open.
            initialLibs();
        }

        private readonly string CoreIsolationMsg;
        private readonly string DevicesNotSupport;
        private readonly string Ring0NotOpen;

        /// <summary>
        /// Reads HVCIEnabled from the registry, where 1 means memory integrity is on. In that case
        /// it shows the message, opens the Windows Security app through its package id, which
        /// differs on Windows 11, and returns true so the constructor shuts down. A missing value
        /// counts as 0.
        /// </summary>
        private bool checkCoreIsolation()
        {
            const string path = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\CI\State";
            const string name = "HVCIEnabled";
            int value = 0;
            object? tmp = Microsoft.Win32.Registry.GetValue(path, name, null);
            if (tmp != null) 
            {
                value = (int)tmp;
            }
            if (value == 1)
            {
                showMsgBox(CoreIsolationMsg);
                if(WinBrand.BrandingFormatString("%WINDOWS_LONG%").ToLower().Contains("windows 11"))
                    Process.Start("explorer.exe", @"shell:appsFolder\Microsoft.SecHealthUI_8wekyb3d8bbwe!SecHealthUI");
                else
                    Process.Start("explorer.exe", @"shell:appsFolder\Microsoft.Windows.SecHealthUI_cw5n1h2txyewy!SecHealthUI");
                return true;
            }
            return false;
        }
        /// <summary>
        /// For example, when every SupportLibs entry is false, the devices-not-supported message is
        /// shown and the app shuts down. When one entry is true but ring0 is not open, the ring0
        /// message is shown instead.
        /// </summary>
        private void initialLibs()
        {
            bool bCheckLibs = false;
            Dictionary<string, bool> libs = AppProperties.SupportLibs;
            foreach (string libName in libs.Keys)
            {

                if (libs[libName])
                {
                    bCheckLibs = true;
                    break;
                }
            }
            if (bCheckLibs)
            {
                if (AppProperties.IsRing0NotOpen)
                {
                    showMsgBox(Ring0NotOpen);
                    //Ring0 is not open
                }
                else
                {
                    return;
                }
            }
            else
            {
                showMsgBox(DevicesNotSupport);
                //no devices support
            }
            Application.Current.Shutdown();
        }

        private void onELeetXInitialized(ProductInfo? productInfo)
        {
            if (productInfo == null)
            {
                // A null product means initialization failed. The message depends on whether ring0
                // opened.
                string strMsg = Ring0.IsOpen ? DevicesNotSupport : Ring0NotOpen;
                showMsgBox(strMsg);
                Application.Current.Shutdown();
                return;
            }
            // The product with hardware id W999 disables the LED button instead of starting the
            // LED event sync.
            if (productInfo.HardwareId == "W999")
                IsELEDEnable = false;
            else
                initialELEDSync();

            ProductInfos.Add(productInfo);
            Navigate(productInfo);
            if (AppProperties.IsWifiLibSupport)
            {
                initialWifi();
            }
            
            // Started last, after the product view is shown, and not awaited.
            _updateOnLine.InitialUpdateASync();
        }

        private void showMsgBox(string msg)
        {
            MyMessageBox msgBox = new MyMessageBox();
            msgBox.Title = "JALNOVEX ELEET X1";
            msgBox.BtnOK.Content = "OK";
            msgBox.BtnCancel.Visibility = Visibility.Hidden;
            msgBox.Message.Text = msg;
            msgBox.ShowDialog();
        }
        private void initialWifi()
        {
            ProductInfo productInfo = new ProductInfo();
            productInfo.ProductType = ProductType.Wifi;
            productInfo.Name = "Wifi";
            productInfo.ViewName = "WifiMain";
            productInfo.HardwareId = "Wifi";
            productInfo.IsChecked = false;
            ProductInfos.Add(productInfo);
        }
        private bool _isELEDEnable = true;
        public bool IsELEDEnable
        {
            get { return _isELEDEnable; }
            set { SetProperty(ref _isELEDEnable, value); }
        }
        public DelegateCommand ELEDCommand { get; private set; }
        private bool _isELEDOn;
        /// <summary>
        /// Toggles the flag and publishes its inverse, so the first click publishes false.
        /// </summary>
        private void onELED()
        {
            _isELEDOn = !_isELEDOn;
            _eventAggregator?.GetEvent<LEDControlOn>()?.Publish(!_isELEDOn);
        }

        private EventWaitHandle? _enableLedFunction = null;
        private EventWaitHandle? _disableLedFunction = null;
        /// <summary>
        /// Signals SDKDisableLedFunction once, then creates or opens the two EleetX events. If the
        /// enable event already existed, another process created it first, so LED control starts
        /// off here.
        /// </summary>
        private void initialELEDSync()
        {
            EventWaitHandle sendEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "SDKDisableLedFunction");
            sendEvent.Set();
            _enableLedFunction = new EventWaitHandle(false, EventResetMode.AutoReset, "EleetXEnableLedFunction", out bool isNewEnableLedFunction);
            _disableLedFunction = new EventWaitHandle(false, EventResetMode.AutoReset, "EleetXDisableLedFunction", out bool isNewDisableLedFunction);
            if (!isNewEnableLedFunction)
            {
                AppProperties.IsLEDControlOn = false;
                _eventAggregator?.GetEvent<LEDControlOn>()?.Publish(false);
            }

            // Each task loops forever on its own event, so each occupies a thread-pool thread for
            // the app's lifetime.
            Task.Run(() => { watchEnableLedFunction(isNewEnableLedFunction); });
            Task.Run(() => { watchDisableLedFunction(isNewDisableLedFunction); });
        }

        /// <summary>
        /// Each Set on the auto-reset event wakes one wait. The loop then turns LED control on and
        /// publishes true from this background thread.
        /// </summary>
        void watchEnableLedFunction(bool isNewEnableLedFunction)
        {
            while(true)
            {
                _enableLedFunction.WaitOne();
                AppProperties.IsLEDControlOn = true;
                _eventAggregator?.GetEvent<LEDControlOn>()?.Publish(true);
            }
        }
        /// <summary>
        /// Mirrors watchEnableLedFunction, turning LED control off and publishing false on each
        /// signal.
        /// </summary>
        void watchDisableLedFunction(bool isNewDisableLedFunction)
        {
            while (true)
            {
                _disableLedFunction.WaitOne();
                AppProperties.IsLEDControlOn = false;
                _eventAggregator?.GetEvent<LEDControlOn>()?.Publish(false);
            }
        }


        /// <summary>
        /// Saves the choice to settings and mirrors it in AppProperties.
        /// </summary>
        private void onStartMinimizedChanged(bool isStartMinimize)
        {
            Settings.Default.IsStartMinimized = isStartMinimize;
            Settings.Default.Save();
            AppProperties.IsStartMinimized = isStartMinimize;
        }

        private void onStartWithOSChanged(bool isStartWithOS)
        {
            // Assigning Utility.IsStartWithOS creates or deletes the logon task.
            Utility.IsStartWithOS = isStartWithOS;
            AppProperties.IsStartWithOS = isStartWithOS;
        }

        /// <summary>
        /// Given to each navigated view as its ExitView callback; it restores _navigationPath to
        /// _lastNavigation.
        /// </summary>
        private void OnExitView()
        {
            _navigationPath = _lastNavigation;
        }
    }
}
