/*
 * Checks a remote text file for a newer version and offers to download and run a setup, or to open
 * a product page instead. InitialUpdateASync runs the check only when the saved UpdatePeriod says
 * it is due, measured from the LastUpdate setting. CheckNowAsync runs it unconditionally:
 * getUpdateInfoAsync fetches the file, stamps LastUpdate and fills the version and URL fields
 * through parseUpdateInfo, and isNewVersion compares that version with the entry assembly's.
 * IsCheckNow is raised with true at the start and with false when the method runs to its end; the
 * returns after a download attempt skip the false. After an accepted, successful download the app
 * publishes WindowsClosing, shuts down and starts the installer.
 */
using MyNetLibrary;
using ELeetX.Core;
using ELeetX.Core.Interfaces;
using ELeetX.Properties;
using ELeetX.Views;
using Prism.Events;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using ELeetX.Core.Events;
using System.IO.Compression;

namespace ELeetX.Models
{
    internal class UpdateOnLine : IUpdateOnLine
    {
        
        private UpdatePeriod _updatePeriod = UpdatePeriod.Daily;
        /// <summary>
        /// -1 means the period has not been read from settings yet; the UpdatePeriod getter loads
        /// it on first use.
        /// </summary>
        private int _updateIndex = -1;
        private string _updateName = "JALNOVEX ELEET X1";
        private string _formatDownload = "{0} v{1} is available for download.";
        private string _msgDownloadFile = "Do you want to download and setup now?";
        private string _msgDownloadPage = "Do you want to open the download page now?";
        /// <summary>
        /// A per-instance id that is appended to the update query and also names the temporary
        /// folder used for zip extraction.
        /// </summary>
        private Guid _guid = Guid.NewGuid();
        private string _updateURL = "https://www.jalnovex.example/eleetx1/eleetx1update.txt?v=";
        private string _productVersion = "";
        private string _productURL = "";
        private string _fileURL = "";

        public UpdateOnLine()
        {

        }
        /// <summary>
        /// Being async void, it returns to the caller at the first await, and the caller cannot
        /// await it or observe its exceptions.
        /// </summary>
        public async void InitialUpdateASync()
        {
            
            if (isTimeToUpdate())
            {
                await CheckNowAsync(true);
            }
        }
        public UpdatePeriod UpdatePeriod 
        { 
            get 
            {
                // Loaded lazily, and only once, from settings.
                if (_updateIndex < 0)
                {
                    _updateIndex = (int)Settings.Default.UpdatePeriod;
                    _updatePeriod = (UpdatePeriod)_updateIndex;
                }
                return _updatePeriod;
            }
            set
            {
                // The value is saved to settings only when it differs from the cached value.
                if (_updatePeriod != value)
                {
                    Settings.Default.UpdatePeriod = (uint)value;
                    Settings.Default.Save();
                    _updatePeriod = value;
                }
            }
        }

        public string LastUpdate
        {
            get { return Settings.Default.LastUpdate; }
            set
            {
                Settings.Default.LastUpdate = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Maps the period to the minimum number of days since the last check. Monthly counts as 30
        /// days, and any unlisted value is never due.
        /// </summary>
        private bool isTimeToUpdate()
        {
            switch (UpdatePeriod)
            {
                case UpdatePeriod.Never:
                    return false;
                case UpdatePeriod.EveryTime:
                    return true;
                case UpdatePeriod.Daily:
                    return isOnTime(1);
                case UpdatePeriod.Weekly:
                    return isOnTime(7);
                case UpdatePeriod.Monthly:
                    return isOnTime(30);
            }
            return false;
        }
        /// <summary>
        /// The check is due unless LastUpdate parses and is younger than the given number of days.
        /// For example, with days = 7 and 6.5 days elapsed, 6.5 &lt; 7, so it is not due. An empty
        /// or unparsable date counts as due.
        /// </summary>
        private bool isOnTime(uint days)
        {
            bool bOK = true;
            DateTime oldDate;

            // The format must match the one getUpdateInfoAsync writes into LastUpdate.
            if ((LastUpdate.Length > 0)&&(DateTime.TryParseExact(LastUpdate, "MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out oldDate)))
            {
                if (DateTime.Now.Subtract(oldDate).TotalDays < days)
                    bOK = false;
            }
            return bOK;

        }

        public event EventHandler<bool>? IsCheckNow;

        /// <summary>
        /// isOnTimeCheck = true suppresses the error dialog when fetching the update file fails.
        /// </summary>
        public async Task CheckNowAsync(bool isOnTimeCheck = false)
        {
            IsCheckNow?.Invoke(this, true);
            if (await getUpdateInfoAsync(isOnTimeCheck) && isNewVersion())
            {

                MyMessageBox msgBox = new MyMessageBox();
                msgBox.Title = _updateName;
                msgBox.BtnOK.Content = "Yes";
                msgBox.BtnCancel.Content = "No";
                string msg = string.Format(_formatDownload, _updateName, _productVersion);
                // A FileURL longer than six characters counts as present; otherwise only the
                // product page is offered.
                if (_fileURL.Length > 6)
                {
                    msg += " ";
                    msg += _msgDownloadFile;
                    msgBox.Message.Text = msg;
                    msgBox.ShowDialog();
                    if (msgBox.Result == MessageBoxResult.OK)
                    {
                        // The download goes to setup.exe in the temp folder, or to setup.zip when
                        // the URL contains ".zip".
                        string tmpFile = Path.GetTempPath() + "setup.exe";
                        if (_fileURL.Contains(".zip"))
                        {
                            tmpFile = tmpFile.Replace("exe", "zip");
                        }
                        try
                        {
                            using (Stream file = File.Create(tmpFile))
                            {
                                WebClient client = new WebClient();
                                client.Headers["Accept"] =
                                    "application/x-ms-application, image/jpeg, application/xaml+xml, image/gif, image/pjpeg, application/x-ms-xbap, application/x-shockwave-flash, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, */*";
                                client.Headers["User-Agent"] =
                                    "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; MDDC)";
                                Stream stream = await client.OpenReadTaskAsync(_fileURL);
                                await stream.CopyToAsync(file);
                                file.Close();
                                stream.Close();
                                client.Dispose();

                                // A zip is extracted into the guid-named temp folder, replacing
                                // any earlier copy. The first extracted file whose path contains
                                // ".exe" becomes the file to run; if there is none, tmpFile still
                                // points at the zip.
                                if (tmpFile.Contains(".zip"))
                                {
                                    string tmpFolder = Path.GetTempPath() + _guid;
                                    if (Directory.Exists(tmpFolder))
                                        Directory.Delete(tmpFolder, true);
                                    ZipFile.ExtractToDirectory(tmpFile, tmpFolder);
                                    string[] files = Directory.GetFiles(tmpFolder);
                                    foreach (string fileName in files)
                                    {
                                        if (fileName.Contains(".exe"))
                                        {
                                            tmpFile = fileName;
                                            break;
                                        }
                                    }

                                }


                                // Other windows are told to close and the shutdown is requested
                                // before the installer is started.
                                AppProperties.MainIEventAggregator?.GetEvent<WindowsClosing>()?.Publish();
                                Application.Current.Shutdown();
                                Process.Start(tmpFile);
                                return;
                            }

                        }
                        catch (Exception ex)
                        {
                            // Any download or extraction error opens the product page when one is
                            // known; otherwise the error text is shown in the same dialog.
                            if (_productURL.Length > 6)
                            {
                                Process.Start(_productURL);
                                return;
                            }
                            msgBox.BtnOK.Content = "Ok";
                            msgBox.BtnCancel.Visibility = Visibility.Hidden;
                            msgBox.Message.Text = ex.Message;
                            msgBox.ShowDialog();

                        }
                    }
                }
                else
                {
                    msg += " ";
                    msg += _msgDownloadPage;
                    msgBox.Message.Text = msg;
                    msgBox.ShowDialog();
                    if (msgBox.Result == MessageBoxResult.OK)
                    {
                        Process.Start(_productURL);
                    }
                }
            }
            IsCheckNow?.Invoke(this, false);
        }

        private bool isNewVersion()
        {
            try
            {
                var verInfo = Assembly.GetEntryAssembly()?.GetName()?.Version?.ToString()?.Split('.');
                if (verInfo == null)
                    return false;
                string[] currentVer = verInfo;
                string[] productVer = _productVersion.Split('.');
                for (int i = 0; i < currentVer.Length; i++)
                {
                    int cVer = int.Parse(currentVer[i]);
                    int pVer = int.Parse(productVer[i]);
                    if (pVer > cVer)
                        return true;
                    if (pVer < cVer)
                        return false;
                }
            }
            catch (Exception) { }
            return false;
        }
        /// <summary>
        /// Returns true once the response body has been read and parsed. Any exception returns
        /// false and, for a manual check, shows its message.
        /// </summary>
        private async Task<bool> getUpdateInfoAsync(bool isOnTimeCheck)
        {
            bool bOK = false;
            // Sets TLS 1.2 process-wide before the request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            using (var client = new HttpClient())
            {
                try
                {
                    // Appending the guid after "v=" makes the request URL unique to this instance.
                    string updateURL = _updateURL + _guid;
                    using (HttpResponseMessage response = await client.GetAsync(updateURL))
                    using (HttpContent content = response.Content)
                    {
                        string result = await content.ReadAsStringAsync();
                        // The stamp is written before parsing, in the format isOnTime reads, so a
                        // fetched file counts as a completed check even if parsing then throws.
                        LastUpdate = DateTime.Now.ToString("MM\\/dd\\/yyyy HH:mm");
                        parseUpdateInfo(result);
                        bOK = true;
                    }
                }
                catch (Exception ex)
                {
                    if (!isOnTimeCheck)
                    {
                        MyMessageBox msgBox = new MyMessageBox();
                        msgBox.Title = _updateName;
                        msgBox.BtnOK.Content = "Ok";
                        msgBox.BtnCancel.Visibility = Visibility.Hidden;
                        msgBox.Message.Text = ex.Message;
                        msgBox.ShowDialog();
                    }

                }
            }

            return bOK;
        }
        

        /// <summary>
        /// Reads "name=value" lines matched by substring, checked in order ProductVersion,
        /// ProductURL, FileURL. _fileURL is reset on each call, while the version and product URL
        /// keep earlier values when their lines are absent.
        /// </summary>
        private void parseUpdateInfo(string info)
        {
            _fileURL = "";
            using (var reader = new StringReader(info))
            {
                for (string? line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    if(line.Length > 0)
                    {
                        if (line.Contains("ProductVersion"))
                        {
                            string[] str = line.Split('=');
                            // Only the text between the first and second '=' is kept. A line
                            // without '=' throws here, and getUpdateInfoAsync then returns false.
                            _productVersion = str[1].Trim();
                        }
                        else if (line.Contains("ProductURL"))
                        {
                            string[] str = line.Split('=');
                            _productURL = str[1].Trim();
                        }
                        else if (line.Contains("FileURL"))
                        {
                            string[] str = line.Split('=');
                            // Rejoins every part after the first '=', so a value such as
                            // "a.zip?x=1" keeps its own '=' characters.
                            for (int i = 1; i < str.Length; i++)
                            {
                                _fileURL += str[i];
                                if (i + 1 < str.Length)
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
