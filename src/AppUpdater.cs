/*
 * Checks a remote update service for a newer version, downloads its setup file to the temp folder
 * and starts it. Download progress and the setup start are relayed to listeners through this
 * class's own events. Before downloading, Update records the setup path in a per-user registry
 * value. The next AppUpdater constructor reads that value, deletes it and removes the leftover
 * file, so each run cleans up after the previous update. IsAvailable and Update each log in
 * through the provider anew, and Abort cancels both the service request and the download from
 * another thread.
 */
using System;
using System.IO;
using System.Security;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using log4net;

using Obritix.MAXState.Services;
using Obritix.MAXState.Services.BussinessObjects;

namespace Obritix.MAXState
{
    /// <summary>
    /// Encapsulates MAXState update process
    /// </summary>
    public class AppUpdater
    {
        /// <summary>
        /// The registry key and value under which the downloaded setup's path is kept from one run
        /// to the next.
        /// </summary>
        private const string cRegSubkeyName = @"Software\MelriLin Systems\MAXState";
        private const string cRegValueName = "UpdateFilePath";
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AppUpdater).Name);
        /// <summary>
        /// One WebClient serves every download by this instance, so the CancelAsync in Abort
        /// reaches whichever download is running.
        /// </summary>
        private WebClient _client = new WebClient();
        private UpdateServiceProvider _provider;
        private Version _currentVersion;

        /// <summary>
        /// Gets current application version
        /// </summary>
        public Version CurrentVersion
        {
            get { return _currentVersion; }
        }

        /// <summary>
        /// Occurs when the asynchronous file download was finished, canceled or failed
        /// </summary>
        /// <remarks>
        /// This event handler is for notification only.
        /// </remarks>
        public event AsyncCompletedEventHandler DownloadCompleted;

        /// <summary>
        /// Occurs when the asynchronous file download is changed
        /// </summary>
        public event DownloadProgressChangedEventHandler DownloadProgressChanged;

        /// <summary>
        /// Occurs when the setup has been launched
        /// </summary>
        public event EventHandler SetupStarted;

        /// <summary>
        /// Create an instance of update handler class
        /// </summary>
        /// <param name="provider">Update service provider</param>
        /// <param name="currentVersion">Current application version</param>
        public AppUpdater(UpdateServiceProvider provider, Version currentVersion)
        {
            _provider = provider;
            _currentVersion = currentVersion;

            // CreateSubKey opens the key or creates it when it is missing, so the read cannot fail
            // for lack of the key. A missing value reads as an empty string.
            var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(cRegSubkeyName);
            var fileName = key.GetValue(cRegValueName, "").ToString();
            // The value is removed before the file is deleted, so cleanup is tried only once even
            // if the delete fails. Passing false suppresses the error when the value is absent.
            key.DeleteValue(cRegValueName, false);
            key.Close();

            try
            {
                // Only I/O and permission errors are logged and ignored, for example when the
                // previous setup file is still in use.
                if (fileName != String.Empty && File.Exists(fileName))
                    File.Delete(fileName);
            }
            catch (IOException err)
            {
                Logger.Warn(err.Message);
            }
            catch (UnauthorizedAccessException err)
            {
                Logger.Warn(err.Message);
            }
        }

        /// <summary>
        /// Check for available updates
        /// </summary>
        /// <param name="newVersion">Get actual version number</param>
        /// <returns>True if new update is available</returns>
        public bool IsAvailable(out Version newVersion)
        {
            Logger.Info(">IsAvailable");

            var service = _provider.Login();
            // The service reports its version as a string. Version compares component by
            // component, so "2.1.0" against a current 2.0.5 makes available true.
            newVersion = new Version(service.Info.Version);
            var available = newVersion > _currentVersion;

            Logger.InfoFormat("<IsAvailable - {0}, v{1}", available, newVersion);
            return available;
        }

        /// <summary>
        /// Instantly close and clean up the connection associated with the current instance
        /// </summary>
        public void Abort()
        {
            _provider.Abort();
            _client.CancelAsync();
        }

        /// <summary>
        /// Downloads a resource to a local file and starts the setup application
        /// </summary>
        public void Update()
        {
            var service = _provider.Login();
            var tempDir = System.IO.Path.GetTempPath();
            // The local file takes its name from the end of the URL. For example, a URL ending in
            // /setup.exe is saved as setup.exe in the temp folder, after any older copy is
            // deleted.
            var setupFile = System.IO.Path.GetFileName(service.Info.Url);
            var setupPath = System.IO.Path.Combine(tempDir, setupFile);

            if (File.Exists(setupPath))
                File.Delete(setupPath);

            var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(cRegSubkeyName);
            // The path is recorded before downloading, so the next constructor removes the file
            // even if the download or the setup fails.
            key.SetValue(cRegValueName, setupPath);
            key.Close();

            // WebClient progress and completion are re-raised through this updater's events, with
            // the updater as sender.
            _client.DownloadProgressChanged += OnDownloadProgressChanged;
            _client.DownloadFileCompleted += OnDownloadFileCompleted;
            // Blocks the caller until the download ends. A cancelled or failed download surfaces
            // here as an exception, so the setup is never started from a partial file.
            _client.DownloadFileTaskAsync(service.Info.Url, setupPath).GetAwaiter().GetResult();

            try
            {
                Logger.Info("Execute update setup: " + setupPath);
                // SetupStarted is raised before Process.Start, so listeners see it even if the
                // launch then fails.
                OnSetupStarted();
                System.Diagnostics.Process.Start(setupPath);
            }
            catch (FileNotFoundException err)
            {
                // A missing file or a launch refused by Windows is wrapped in MAXStateException.
                // Other exceptions pass through unchanged.
                throw new MAXStateException(err.Message, err);
            }
            catch (Win32Exception err)
            {
                throw new MAXStateException(err.Message, err);
            }
        }

        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (DownloadCompleted != null)
                DownloadCompleted(this, e);
        }

        private void OnSetupStarted()
        {
            if (SetupStarted != null)
                SetupStarted(this, null);
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (DownloadProgressChanged != null)
                DownloadProgressChanged(this, e);
        }
    }
}
