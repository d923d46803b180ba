/*
 * Checks a remote text file for a newer version of the running program and offers to download and
 * run the installer or open the product page. The constructor runs InitialUpdate, which checks
 * only when the UpdatePeriod setting says the interval since LastUpdate has passed; CheckNowAsync
 * serves both those scheduled checks and manual ones. getUpdateInfoAsync downloads the file,
 * stamps LastUpdate and hands the text to parseUpdateInfo, which fills _productVersion,
 * _productURL and _fileURL. isNewVersion then compares _productVersion with the entry assembly's
 * version. IsCheckNow is raised with true before a check and with false after it.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Z490Lib.Properties;
using Z490Lib.Utils;
using ELeetX.Core.Events;
using ELeetX.Core;
using Z490Lib.Views.Mains;

namespace Z490Lib.Models
{
    /// <summary>
    /// The UpdateOnLine class use to check is up to date of this software.
    /// </summary>
    public class UpdateOnLine
    {
        #region Singleton

        public static UpdateOnLine Instance { get { return _lazyInstance.Value; } }
        private static readonly Lazy<UpdateOnLine> _lazyInstance =
            new Lazy<UpdateOnLine>(() => { return new UpdateOnLine(); });

        #endregion

        string _updateName = "JALNOVEX ELEET X1";

        string _formatDownload = "{0} v{1} is available for download.";
        string _msgDownloadFile = "Do you want to download and setup now?";
        string _msgDownloadPage = "Do you want to open the download page now?";

        /// <summary>
        /// Read once when the instance is built, so a later change to the setting is not seen by
        /// this instance.
        /// </summary>
        string _updateURL = Settings.Default.UpdateURL;
        string _productVersion = "";
        string _productURL = "";
        string _fileURL = "";
  
        public enum UpdatePeriod
        {
            NEVER,
            STARTUP,
            DAILY,
            WEEKLY,
            MONTHLY
        }

        public UpdateOnLine()
        {
            InitialUpdate();
        }

        /// <summary>
        /// Declared async void, so the constructor does not wait for the check and no caller can
        /// observe when it finishes.
        /// </summary>
        public async void InitialUpdate()
        {
            if (isTimeToUpdate())
                await CheckNowAsync(true);
        }

        /// <summary>
        /// Index into UpdatePeriod kept in settings; an out-of-range assignment returns without
        /// saving.
        /// </summary>
        public uint UpdateIndex
        {
            get
            {
                uint idx = Settings.Default.UpdatePeriod;
                if (idx >= Enum.GetNames(typeof(UpdatePeriod)).Length)
                    return 0;   //NEVER

                return idx;
            }
            set
            {
                if (value >= Enum.GetNames(typeof(UpdatePeriod)).Length)
                    return;     //Out of index

                Settings.Default.UpdatePeriod = value;
                Settings.Default.Save();
            }
        }

        public string LastUpdate
        {
            get
            {
                return Settings.Default.LastUpdate;
            }
            set
            {
                Settings.Default.LastUpdate = value;
                Settings.Default.Save();
            }
        }
        /// <summary>
        /// Any index outside the listed periods returns false.
        /// </summary>
        private bool isTimeToUpdate()
        {
            switch (UpdateIndex)
            {
                case (uint)UpdatePeriod.NEVER:
                    return false;
                case (uint)UpdatePeriod.STARTUP:
                    return true;
                case (uint)UpdatePeriod.DAILY:
                    return isOnTime(1/*1 day*/);
                case (uint)UpdatePeriod.WEEKLY:
                    return isOnTime(7/*7 days*/);
                case (uint)UpdatePeriod.MONTHLY:
                    return isOnTime(30/*30 days*/);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true when LastUpdate is empty or unparseable, so the first scheduled check
        /// always runs. Example: with a last check three days ago and days 7, 3 &lt; 7 and it
        /// returns false.
        /// </summary>
        private bool isOnTime(uint days)
        {
            bool b = true;

            DateTime lastUpdate;
            if ((LastUpdate.Length > 0) && (DateTime.TryParse(LastUpdate, out lastUpdate)))
            {
                if (DateTime.Now.Subtract(lastUpdate).TotalDays < days)
                    b = false;
            }

            return b;
        }

        public event EventHandler<bool> IsCheckNow;

        /// <summary>
        /// isOnTimeCheck marks a scheduled check, which suppresses the error dialog when the fetch
        /// fails.
        /// </summary>
        public async Task CheckNowAsync(bool isOnTimeCheck = false)
        {
            IsCheckNow?.Invoke(this, true);

            // The dialog appears only when the fetch and parse succeeded and the remote version is
            // higher.
            if (await getUpdateInfoAsync(isOnTimeCheck) && isNewVersion())
            {
                MyMessageBox msgBox = new MyMessageBox();
                msgBox.Title = _updateName;
                msgBox.BtnOK.Content = "Yes";
                msgBox.BtnCancel.Content = "No";

                string msg = string.Format(_formatDownload, _updateName, _productVersion);
                // A file address longer than six characters selects the installer download;
                // otherwise the user is offered the product page.
                if (_fileURL.Length > 6)
                {
                    msg += " ";
                    msg += _msgDownloadFile;

                    msgBox.Message.Text = msg;
                    msgBox.ShowDialog();

                    if (msgBox.Result == MessageBoxResult.OK)
                    {
                        // The installer is saved as setup.exe in the temp folder, replacing any
                        // earlier file of that name.
                        string tmpFile = Path.GetTempPath() + "setup.exe";

                        try
                        {
                            using (Stream file = File.Create(tmpFile))
                            {
                                WebClient client = new WebClient();
                                Stream stream = await client.OpenReadTaskAsync(_fileURL);
                                await stream.CopyToAsync(file);

                                file.Close();
                                stream.Close();
                                client.Dispose();

                                // Closing is published and shutdown is requested only after the
                                // download has been copied in full, and the installer is started
                                // after that.
                                AppProperties.MainIEventAggregator?.GetEvent<WindowsClosing>()?.Publish();
                                System.Windows.Application.Current.Shutdown();

                                System.Diagnostics.Process.Start(tmpFile);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A download failure falls back to the product page when its address
                            // is longer than six characters; otherwise the exception text is shown
                            // in a single-button dialog.
                            if (_productURL.Length > 6)
                            {
                                System.Diagnostics.Process.Start(_productURL);
                            }
                            else
                            {
                                msgBox.BtnOK.Content = "Ok";
                                msgBox.BtnCancel.Visibility = Visibility.Collapsed;
                                msgBox.Message.Text = ex.Message;
                                msgBox.ShowDialog();
                            }
                        }

                    }
                }
                else /*Open Web Page*/
                {
                    msg += " ";
                    msg += _msgDownloadPage;

                    msgBox.Message.Text = msg;
                    msgBox.ShowDialog();

                    if (msgBox.Result == MessageBoxResult.OK)
                    {
                        System.Diagnostics.Process.Start(_productURL);
                    }
                }
            }

            // Raised on every path, including declined dialogs and failed fetches.
            IsCheckNow?.Invoke(this, false);
        }

        /// <summary>
        /// Check if on line version higher that current version.
        /// </summary>
        /// <returns></returns>
        private bool isNewVersion()
        {
            try
            {
                string[] verOwn = Assembly.GetEntryAssembly().GetName().Version.ToString().Split(new char[] { '.' });
                string[] verOnLine = _productVersion.Split(new char[] { '.' });

                for (int i = 0; i < verOwn.Length; i++)
                {
                    int own = int.Parse(verOwn[i]);
                    int onLine = int.Parse(verOnLine[i]);

                    if (onLine > own)
                        return true;
                    else if (onLine < own)
                        return false;
                    else
                        continue;
                }
            }
            catch (Exception) { }

            return false;
        }


        private async Task<bool> getUpdateInfoAsync(bool isOnTimeCheck)
        {
            bool bOK = false;

            // ServicePointManager settings are process-wide, so this sets TLS 1.2 for every later
            // connection in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            WebClient client = new WebClient();
            try
            {
                Stream stream = await client.OpenReadTaskAsync(_updateURL);
                string webData;
                using (StreamReader reader = new StreamReader(stream))
                {
                    webData = await reader.ReadToEndAsync();
                }
                stream.Close();

                // The time is stamped before parsing, so a parse that throws still counts as a
                // check for scheduling while the method returns false.
                LastUpdate = DateTime.Now.ToString(@"MM\/dd\/yyyy HH:mm");
                parseUpdateInfo(webData);
                bOK = true;
            }
            catch (Exception ex)
            {
                // Errors are shown only for manual checks; scheduled checks fail silently.
                if (!isOnTimeCheck)
                {
                    MyMessageBox msgBox = new MyMessageBox();
                    msgBox.Title = _updateName;
                    msgBox.BtnOK.Content = "Ok";
                    msgBox.BtnCancel.Visibility = Visibility.Collapsed;
                    msgBox.Message.Text = ex.Message;
                    msgBox.ShowDialog();
                }
            }

            // Reached on both paths, because the catch handles every exception.
            client.Dispose();
            return bOK;
        }

        /// <summary>
        /// Keys are matched anywhere in a line. _fileURL is cleared on each parse, but the version
        /// and product address keep their earlier values if the new text lacks them.
        /// </summary>
        private void parseUpdateInfo(string info)
        {
            _fileURL = "";

            using (StringReader reader = new StringReader(info))
            {
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    if (line.Length > 0)
                    {
                        if (line.Contains("ProductVersion"))
                        {
                            string[] lines = line.Split(new char[] { '=' });
                            // Only the text between the first and second '=' is kept, and a line
                            // without '=' throws IndexOutOfRangeException.
                            _productVersion = lines[1].Trim();
                        }
                        else if (line.Contains("ProductURL"))
                        {
                            string[] lines = line.Split(new char[] { '=' });
                            _productURL = lines[1].Trim();
                        }
                        else if (line.Contains("FileURL"))
                        {
                            // Rejoins everything after the first '=' so that an address containing
                            // '=' survives: "FileURL=x?a=1" splits into "FileURL", "x?a" and "1"
                            // and becomes "x?a=1".
                            string[] lines = line.Split(new char[] { '=' });
                            for (int i = 1; i < lines.Length; i++)
                            {
                                _fileURL += lines[i];
                                if (i + 1 < lines.Length)
                                    _fileURL += "=";
                            }
                            _fileURL = _fileURL.Trim();
                        }
                    }
                }
            }
        }
    }
}
