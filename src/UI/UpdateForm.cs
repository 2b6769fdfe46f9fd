/*
 * Dialog that runs the update check and download on a BackgroundWorker and shows each stage in its
 * label and progress bar. DoWork asks AppUpdater for a newer version and, when there is one,
 * downloads and starts the setup; the updater's events come back to the UI through ReportProgress
 * or Invoke. Closing while the worker is busy is refused and turned into an abort. The completion
 * handler then closes the form, sets DialogResult to OK when a setup was started, or shows the
 * outcome and relabels the button.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.Security;
using log4net;

using Obritix.MAXState.Services;
using Obritix.MAXState.Services.BussinessObjects;
using Obritix.MAXState.Properties;

namespace Obritix.MAXState.UI
{
    /// <summary>
    /// Form for MAXState update user experience
    /// </summary>
    public partial class UpdateForm : Form
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UpdateForm).Name);
        private AppUpdater _updater;
        private bool _updatesAvailable;
        /// <summary>
        /// Set when the user closes the form during work, so the completion handler closes the form
        /// instead of showing a result.
        /// </summary>
        private volatile bool _aborted;

        /// <summary />
        public UpdateForm(AppUpdater updater)
        {
            InitializeComponent();

            _updater = updater;
            _updater.DownloadProgressChanged += DownloadProgressChanged;
            _updater.SetupStarted += SetupStarted;

            Text = Application.ProductName;
            bgwUpdate.ReportProgress(0, Resources.sUpdateChecking);
            pbProgress.Style = ProgressBarStyle.Blocks;
        }

        private void SetupStarted(object sender, EventArgs e)
        {
            // Raised from Update on the worker's thread, so the UI change is sent through Invoke.
            // Invoke waits until the label has changed, and only then is the setup launched.
            MethodInvoker invoker = delegate
            {
                pbProgress.Style = ProgressBarStyle.Marquee;
                lbComment.Text = Resources.sExecuteUpdateSetup;
            };

            if(InvokeRequired)
                Invoke(invoker);
            else
                invoker();
        }

        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Byte counts are shown in whole KB; for example, 153600 of 1048576 bytes shows as 150
            // of 1024.
            bgwUpdate.ReportProgress(e.ProgressPercentage,
                string.Format(Resources.sFmtUpdateDownloading, e.BytesReceived / 1024, e.TotalBytesToReceive / 1024));
        }

        private void bgwUpdate_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The bar keeps its default 0 to 100 range, which matches the reported percentages.
            pbProgress.Value = e.ProgressPercentage;
            lbComment.Text = e.UserState.ToString();
        }

        private void UpdateForm_Shown(object sender, EventArgs e)
        {
            // Started on Shown rather than in the constructor, so the Invoke calls in DoWork have
            // a window handle to marshal to.
            bgwUpdate.RunWorkerAsync();
        }

        private void bgwUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reset because DoWork can end while marquee mode is still on, for example when
            // IsAvailable throws.
            pbProgress.Style = ProgressBarStyle.Blocks;
            pbProgress.Value = 0;

            if (_aborted)
            {
                Logger.Warn("Update ABORTED");
                // Close succeeds now because IsBusy is already false when this handler runs.
                Close();
                return;
            }

            if (e.Error != null)
            {
                Logger.Error(e.Error);
                lbComment.Text = string.Format(Resources.sFmtUpdateFailed, e.Error.Message);
            }
            else if (!_updatesAvailable)
            {
                lbComment.Text = Resources.sUpdateUnnecessary;
            }
            else
            {
                // Setting DialogResult closes a modal form. The label is left as it is because the
                // setup is already running.
                DialogResult = DialogResult.OK;
                return;
            }
            // On failure, or when no update exists, the dialog stays open and only the button text
            // changes.
            btnCancel.Text = Resources.sClose;
        }

        private void bgwUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs on a pool thread, so style changes go through Invoke, which blocks until
            // the UI thread has applied them.
            Invoke((MethodInvoker)delegate { pbProgress.Style = ProgressBarStyle.Marquee; });
            bgwUpdate.ReportProgress(0, Resources.sUpdateChecking);

            Version newVersion;
            // Blocks on the network. An exception here ends DoWork and reaches RunWorkerCompleted
            // as e.Error.
            _updatesAvailable = _updater.IsAvailable(out newVersion);

            Invoke((MethodInvoker)delegate { pbProgress.Style = ProgressBarStyle.Blocks; });
            if (!_updatesAvailable)
                return;

            bgwUpdate.ReportProgress(0, Resources.sUpdateDownloading);
            // Blocks until the download has finished and the setup has been launched. Errors reach
            // the completion handler as e.Error.
            _updater.Update();
        }

        private void UpdateForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The close is cancelled while work is running. Once the abort ends the worker,
            // RunWorkerCompleted closes the form.
            e.Cancel = bgwUpdate.IsBusy;
            if (bgwUpdate.IsBusy)
            {
              _aborted = true;
              // DoWork never checks the cancellation flag. The blocking network calls end because
              // _updater.Abort cancels them.
              bgwUpdate.CancelAsync();
              _updater.Abort();
            }
            else
            {
                // The updater outlives this form, so its events must not reach the closed form.
                _updater.DownloadProgressChanged -= DownloadProgressChanged;
                _updater.SetupStarted -= SetupStarted;
            }
        }
    }
}
