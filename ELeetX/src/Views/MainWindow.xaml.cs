/*
 * Runs the main window and keeps it reachable from the system tray: minimizing hides the window
 * and shows a tray icon, and clicking the icon or signalling a named system-wide wait handle
 * brings the window back. The constructor subscribes to settings-deletion and restart events on
 * the Prism event aggregator. It also stores the aggregator in AppProperties so handlers can
 * publish through it, and starts an endless loop that waits on the handle. On configuration
 * errors, the bad settings file is located and deleted, and a message box offers a restart or a
 * shutdown. Closing saves settings, disposes the tray icon, publishes WindowsClosing and sets a
 * second named event.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using ELeetX.Core;
using ELeetX.Core.Events;
using ELeetX.ViewModels;

using MyNetLibrary.Extension;

using Prism.Events;

using forms = System.Windows.Forms;

namespace ELeetX.Views
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        #region global variables
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Named system-wide manual-reset event that starts unsignalled; any process that sets it
        /// wakes RestoreWindowAsync, which resets it after each wake so the next signal can be
        /// seen.
        /// </summary>
        private EventWaitHandle restoreWindowEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\ELeetX1");
        /// <summary>
        /// Tray icon that is hidden while the window shows and made visible whenever the window is
        /// minimized or started minimized.
        /// </summary>
        private forms.NotifyIcon _notifyIcon = new forms.NotifyIcon();
        private forms.ContextMenu _contextMenu = new forms.ContextMenu();
        private List<forms.MenuItem> _profileMenuItems = new List<forms.MenuItem>();
        #endregion

        #region constructor
        /// <summary>
        /// main window
        /// </summary>
        /// <param name="ea"></param>
        public MainWindow(IEventAggregator ea)
        {
            // Stored globally first because onDeleteSettingsFile and onRestartApplication publish
            // through AppProperties rather than the _eventAggregator field.
            AppProperties.MainIEventAggregator = ea;
            ea.GetEvent<Core.Events.DeleteSettingsFile>()?.Subscribe(onDeleteSettingsFile);
            ea.GetEvent<Core.Events.RestartApplication>()?.Subscribe(onRestartApplication);
            InitializeComponent();
            // Not awaited, so the loop lives for the life of the window; the code after each await
            // in it resumes on the UI thread that ran this constructor.
            RestoreWindowAsync(restoreWindowEvent);
            this._eventAggregator = ea;           
        }
        #endregion

        #region methods
        private async Task RestoreWindowAsync(EventWaitHandle eventWaitHandle)
        {
            while (true)
            {
                // The wait on the handle runs inside Task.Run, so the UI thread is not blocked
                // while nothing is signalled.
                await Task.Run(() => eventWaitHandle.ToTask());
                // A hidden window is restored through showWindow; a visible one is brought to the
                // front by switching Topmost on and back to its old value.
                if (!IsVisible)
                {
                    showWindow(null, null);
                }
                else
                {
                    var topmost = Topmost;
                    Topmost = true;
                    Topmost = topmost;
                }
                // A manual-reset handle stays signalled until reset, so without this the loop
                // would run again without waiting.
                eventWaitHandle.Reset();
            }
        }

        /// <summary>
        /// Receives either a ConfigurationErrorsException or another exception that may wrap one.
        /// For example, an Exception whose InnerException is a ConfigurationErrorsException naming
        /// an existing file keeps the outer message and deletes that file. With no configuration
        /// error found, settings are reset and saved, and the per-user config path becomes the file
        /// to delete; if that reset throws a configuration error, that error is used instead.
        /// </summary>
        private void onDeleteSettingsFile(object ex)
        {
            string strErrorMsg = "";
            string filePath = "";
            bool bFileExists = false;
            ConfigurationErrorsException confException = ex as ConfigurationErrorsException;
            if (confException == null)
            {
                Exception exc = ex as Exception;
                strErrorMsg = exc.Message;
                confException = exc.InnerException as ConfigurationErrorsException;
                if (confException == null)
                {
                    try
                    {
                        Properties.Settings.Default.Reset();
                        Properties.Settings.Default.Save();
                        filePath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
                        if (File.Exists(filePath))
                        {
                            bFileExists = true;
                        }
                    }
                    catch (ConfigurationErrorsException ex1)
                    {
                        confException = ex1;
                    }
                }
            }
            if (confException != null)
            {
                // The outer exception's message is kept when there was one; otherwise the
                // configuration error's own message is shown.
                if (strErrorMsg == "")
                {
                    strErrorMsg = confException.Message;
                }
                if (confException.Filename != null)
                {
                    if (File.Exists(confException.Filename))
                    {
                        filePath = confException.Filename;
                        bFileExists = true;
                    }
                }
                // Falls back to the file named by a nested configuration error when the outer
                // error names no file or a file that does not exist.
                if (!bFileExists)
                {
                    string filePath1 = (confException.InnerException as ConfigurationErrorsException)?.Filename;
                    if (filePath1 != null)
                    {
                        if (File.Exists(filePath1))
                        {
                            filePath = filePath1;
                            bFileExists = true;
                        }
                    }
                }
            }
            if (bFileExists)
            {
                File.Delete(filePath);
            }
            // AppProperties.ExceptionPath is appended to the shown message whether or not a file
            // was deleted.
            strErrorMsg += " " + AppProperties.ExceptionPath;
            var mainEventAggregator = AppProperties.MainIEventAggregator;

            // OK publishes RestartApplication, which reaches onRestartApplication; Cancel
            // publishes WindowsClosing and shuts down without starting a new process.
            if (MessageBoxResult.OK == MessageBox.Show($"My exception message: {strErrorMsg}", "ELEET X1", MessageBoxButton.OKCancel))
            {
                mainEventAggregator?.GetEvent<RestartApplication>()?.Publish();
            }
            else
            {
                mainEventAggregator?.GetEvent<WindowsClosing>()?.Publish();
                Application.Current.Shutdown();
            }
        }

        private void onRestartApplication()
        {
            // The application mutex is closed and disposed before the new process is started at
            // the end, so this process no longer holds it at that point.
            if (MainWindowViewModel.AppMutex != null)
            {
                MainWindowViewModel.AppMutex.Close();
                MainWindowViewModel.AppMutex.Dispose();
            }
            AppProperties.MainIEventAggregator?.GetEvent<WindowsClosing>()?.Publish();
            Application.Current.Shutdown();
            // Shutdown only requests that the application end, so this line still runs and
            // launches the entry executable again.
            Process.Start(Application.ResourceAssembly.Location);
        }
        #endregion

        #region events
        /// <summary>
        /// set Notification Center
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            initialNotifyIcon();
            // The saved start-minimized flag is copied to AppProperties; when it is set, the
            // window goes straight to the tray, hidden and off the taskbar.
            AppProperties.IsStartMinimized = Properties.Settings.Default.IsStartMinimized;
            if (Properties.Settings.Default.IsStartMinimized)
            {
                WindowState = WindowState.Minimized;
                _notifyIcon.Visible = true;
                this.ShowInTaskbar = false;
                this.Hide();
            }
        }

        /// <summary>
        /// show NotifyIcon when window minimized
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Every minimize, whether from the button or the system, moves the window to the tray;
            // showWindow undoes these three steps.
            if (WindowState == WindowState.Minimized)
            {
                _notifyIcon.Visible = true;
                ShowInTaskbar = false;
                Hide();
            }
        }

        /// <summary>
        /// drag window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the press is not routed further. DragMove blocks until the button
            // is released; WindowDragMove publishes true before the drag and false only when the
            // event arrives with the button released.
            e.Handled = true;
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                _eventAggregator?.GetEvent<WindowDragMove>()?.Publish(true);
                DragMove();
            }
            if (e.ButtonState == MouseButtonState.Released)
            {
                _eventAggregator?.GetEvent<WindowDragMove>()?.Publish(false);
            }
        }
        
        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Saves settings and disposes the tray icon before closing so no icon is left in the tray;
        /// the tray Exit item calls this handler with null arguments.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            //close
            Properties.Settings.Default.Save();
            _notifyIcon.Dispose();

            _eventAggregator?.GetEvent<WindowsClosing>()?.Publish();

            // Opens or creates a named auto-reset event and sets it once, releasing one waiter in
            // any process using that name, then closes the handle.
            using (var lumaEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "SDKEnableLedFunction"))
                lumaEvent.Set();

            Close();
        }
        #endregion

        #region initial NotifyIcon
        private void initialNotifyIcon()
        {
            // The icon is read from a WPF resource stream and converted into a Windows Forms icon;
            // it starts hidden until the window is minimized.
            _notifyIcon.Icon = new System.Drawing.Icon(
                Application.GetResourceStream(
                    new Uri("/Views/Resource/ELEET X1.ico", UriKind.Relative)).Stream);
            _notifyIcon.Text = "JALNOVEX ELEET X1";
            _notifyIcon.MouseClick += notifyIcon_MouseClick;
            _notifyIcon.Visible = false;

            // initialContextMenu returns true in every path, so the menu is always attached.
            if (initialContextMenu())
            {
                _notifyIcon.ContextMenu = _contextMenu;
            }
        }

        private void notifyIcon_MouseClick(object sender, forms.MouseEventArgs e)
        {
            // Right clicks are left to the context menu; any other button restores the window.
            if (e.Button == forms.MouseButtons.Right) return;
            showWindow(null, null);
        }

        private void showWindow(object sender, EventArgs e)
        {
            // Only a minimized window is shown again and put back on the taskbar; Activate runs in
            // every case to give the window focus.
            if (WindowState == WindowState.Minimized)
            {
                this.Show();
                _notifyIcon.Visible = false;
                this.ShowInTaskbar = true;
                WindowState = WindowState.Normal;
            }
            Activate();
        }
        
        /// <summary>
        /// Builds the tray menu in display order: first an item that opens an external website,
        /// then an Exit item.
        /// </summary>
        private bool initialContextMenu()
        {
            #region go to JALNOVEX website
            var myMenuItem = new forms.MenuItem("Go to JALNOVEX Website", toWebsite);
            _contextMenu.MenuItems.Add(myMenuItem);
            #endregion

            myMenuItem = new forms.MenuItem("Exit", onExit);
            _contextMenu.MenuItems.Add(myMenuItem);
            return true;
        }
        #endregion

        #region events of context menu
        #region to official website        
        private void toWebsite(object sender, EventArgs e)
        {
            // Passing a URL to Process.Start relies on the shell to open it with the default
            // browser.
            Process.Start(new ProcessStartInfo(@"https://www.hardware-vendor.example"));
        }
        #endregion

        private void onExit(object sender, EventArgs e)
        {
            // Exit from the tray goes through the same save, dispose, publish and close steps as
            // the close button.
            BtnClose_Click(null, null);
        }
        #endregion


    }
}
