using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Obritix.MAXState;
using Obritix.MAXState.Properties;
using Obritix.MAXState.Services;
using Obritix.MAXState.UI;
using Xunit;

namespace MAXState.Tests
{
    /// <summary>Job 8: AppUpdater with UpdateServiceProvider, as Main creates it, and UpdateForm.</summary>
    public class UpdateTests : IDisposable
    {
        public UpdateTests()
        {
            // Reset runs here and in Dispose, so each test starts from the sample values and
            // leaves them behind; touching Stand also redirects the service settings before any
            // provider is built.
            Stand.Reset();
        }

        public void Dispose()
        {
            Stand.Reset();
        }

        [Fact]
        public void NewerVersion_IsDownloadedToTemp_AndDeletedOnTheNextStart()
        {
            var updater = new AppUpdater(new UpdateServiceProvider(), new Version(1, 0, 0, 0));
            Version available;
            Assert.True(updater.IsAvailable(out available));
            Assert.Equal(new Version(1, 1, 0, 0), available);

            var started = false;
            var progress = 0;
            AsyncCompletedEventArgs completed = null;
            updater.SetupStarted += (s, e) => started = true;
            // Keeps the highest percentage seen, so the later check only needs 100 to have been
            // reached once.
            updater.DownloadProgressChanged += (s, e) => progress = Math.Max(progress, e.ProgressPercentage);
            updater.DownloadCompleted += (s, e) => completed = e;
            try
            {
                updater.Update();
            }
            catch (MAXStateException)
            {
                // This machine may have nothing that runs the setup: the failure is reported.
            }
            var setup = Path.Combine(Path.GetTempPath(), "MAXStateSetup.msi");
            Assert.True(started);
            Assert.True(completed != null && completed.Error == null && !completed.Cancelled);
            // Pumps messages until progress reaches 100, in case progress events are handled on
            // this thread after Update returns.
            Assert.True(Stand.Until(() => progress == 100));
            // The downloaded file must match, byte for byte, the copy of MAXStateSetup.msi beside
            // the test binaries.
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MAXStateSetup.msi")), File.ReadAllBytes(setup));
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\MelriLin Systems\MAXState"))
                Assert.Equal(setup, key.GetValue("UpdateFilePath"));

            // Only constructing a new updater happens between these asserts, so the deletion is
            // shown to happen at construction.
            new AppUpdater(new UpdateServiceProvider(), new Version(1, 0, 0, 0));
            Assert.False(File.Exists(setup));
        }

        [Fact]
        public void CurrentVersion_NeedsNoUpdate_AndBadPublishInfoFails()
        {
            var updater = new AppUpdater(new UpdateServiceProvider(), new Version(1, 1, 0, 0));
            Version available;
            // The installed version equals the published one, so no update is reported.
            Assert.False(updater.IsAvailable(out available));

            // "next" cannot be parsed as a Version, and IsAvailable reports that as
            // MAXStateException; Dispose restores 1.1.0.0.
            Stand.Stub.Data.Element("Publish").SetAttributeValue("version", "next");
            Assert.Throws<MAXStateException>(() => updater.IsAvailable(out available));
        }

        [Fact]
        public void UpdateForm_ChecksAgainWithTheSameUpdater()
        {
            var updater = new AppUpdater(new UpdateServiceProvider(), new Version(1, 0, 0, 0));
            // Two forms share one updater, and equal comments show that the first run does not
            // change what the second check reports.
            var comments = new string[2];
            for (var i = 0; i < comments.Length; i++)
            {
                using (var form = new UpdateForm(updater))
                {
                    form.Show();
                    // Done when the setup has started, or when starting it failed and the form says why.
                    Assert.True(Stand.Until(() => form.DialogResult == DialogResult.OK || Stand.Text(form, "btnCancel") == Resources.sClose));
                    comments[i] = Stand.Text(form, "lbComment");
                    form.Close();
                }
            }
            Assert.Equal(comments[0], comments[1]);
        }

        [Fact]
        public void UpdateForm_ReportsNoUpdateNeeded()
        {
            using (var form = new UpdateForm(new AppUpdater(new UpdateServiceProvider(), new Version(1, 1, 0, 0))))
            {
                form.Show();
                Assert.True(Stand.Until(() => Stand.Text(form, "lbComment") == Resources.sUpdateUnnecessary));
                Assert.Equal(Resources.sClose, Stand.Text(form, "btnCancel"));
            }
        }
    }
}
