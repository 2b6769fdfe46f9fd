using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Obritix.MAXState;
using Obritix.MAXState.Properties;
using Obritix.MAXState.UI;
using Xunit;

namespace MAXState.Tests
{
    /// <summary>Jobs 1, 6 and 7: the settings dialog and the state window as Program and SystemTrayControl use them.</summary>
    public class FormsTests : IDisposable
    {
        public FormsTests()
        {
            Stand.Reset();
            log4net.ThreadContext.Properties["LogFileDir"] = Path.GetTempPath();
        }

        public void Dispose()
        {
            if (Program.Manager != null)
                Program.Manager.Disconnect();
            Stand.Reset();
        }

        [Fact]
        public void FirstStart_AsksForTheAccount_AndSavesTheAnswer()
        {
            // An account of 0 is saved so that ReadConfig finds no account and asks for one.
            var blank = Stand.Config();
            blank.AccountId = 0;
            blank.Save();
            Stand.Answer<SettingsForm>(dialog =>
            {
                dialog.AccountId = 1001;
                dialog.AccountPassword = "secret1";
                dialog.AccessPassword = "access1";
                dialog.RefreshPeriod = 120;
                dialog.ShowRefreshBalloon = true;
                dialog.AutoUpdate = false;
                dialog.SaveStateLog = true;
                dialog.SaveStateLogDir = "/tmp/stat";
                Stand.Click(dialog, "btnOK");
            });
            // ReadConfig is private and static, so it is reached through reflection with no target
            // and no arguments.
            typeof(Program).GetMethod("ReadConfig", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

            // A new Settings reads the stored values, so these checks prove the answer was saved
            // and not only held in memory; RefreshPeriod 120 comes back as SecondsRefreshPeriod
            // 120.
            var saved = new Settings();
            Assert.Equal(1001u, saved.AccountId);
            Assert.Equal("secret1", saved.AccountPassword);
            Assert.Equal("access1", saved.AccessPassword);
            Assert.Equal(120u, saved.SecondsRefreshPeriod);
            Assert.True(saved.ShowRefreshBalloon);
            Assert.False(saved.AutoUpdate);
            Assert.True(saved.SaveStateLog);
            Assert.Equal("/tmp/stat", saved.SaveStateLogDir);
        }

        [Fact]
        public void StateWindow_ShowsBalanceAndTheChosenSubnet_AndFollowsAChange()
        {
            Program.Config = Stand.Config();
            Program.Config.StateFormTopMost = true;
            Program.Manager = Stand.NewManager();
            var tray = new SystemTrayControl();
            tray.Show();
            // Single throws if more than one visible StateForm is open, which is why the finally
            // block disposes both the tray and this window.
            var form = Application.OpenForms.OfType<StateForm>().Single(f => f.Visible);
            try
            {
                Program.Connect(null);
                Program.SubnetName = "NET-1001";
                // The label may not show the subnet's traffic yet when SubnetName is set, so only
                // the first value is awaited; 130.5 with {0:F2} gives 130.50 followed by МБ.
                Assert.True(Stand.Until(() => Stand.Text(form, "lbInternalTrafficValue") == string.Format("{0:F2} МБ", 130.5)));
                Assert.Equal(string.Format(Resources.sFmtBalance, 150.25), Stand.Text(form, "lbBalance"));
                Assert.Equal(string.Format("{0:F2} МБ", 306.0), Stand.Text(form, "lbExternalTrafficValue"));
                Assert.Equal(string.Format("{0:F2} МБ", 55.1), Stand.Text(form, "lbOutgoingTrafficValue"));
                Assert.Equal(Resources.sAccessEnabled, Stand.Text(form, "lbAccessState"));
                Assert.True(form.TopMost);

                // NET-1001-B reports only a total of 42, so the window shows the total label and
                // hides the internal one.
                Program.SubnetName = "NET-1001-B";
                Assert.True(Stand.Until(() => form.Controls.Find("lbTotalTrafficValue", true)[0].Visible));
                Assert.Equal(string.Format("{0:F2} МБ", 42.0), Stand.Text(form, "lbTotalTrafficValue"));
                Assert.False(form.Controls.Find("lbInternalTrafficValue", true)[0].Visible);

                // The user's choice in the window sets the program's subnet.
                ((ComboBox)form.Controls.Find("cbSubnet", true)[0]).SelectedIndex = 0;
                Assert.Equal("NET-1001", Program.SubnetName);
            }
            finally
            {
                tray.Hide();
                tray.Dispose();
                form.Dispose();
            }
        }

        [Fact]
        public void SettingsFromTheStateWindow_OkReconnectsWithTheNewValues_CancelChangesNothing()
        {
            Program.Config = Stand.Config();
            Program.Config.Save();
            Program.Manager = Stand.NewManager();
            Program.Connect(null);
            var dir = Path.Combine(Path.GetTempPath(), "MAXState-" + Guid.NewGuid().ToString("N"));
            using (var form = new StateForm())
            {
                form.Show();
                uint shownAccount = 0;
                // The account the dialog shows is captured before it is changed to 2002 and thrown
                // away with btnCancel.
                Stand.Answer<SettingsForm>(dialog =>
                {
                    shownAccount = dialog.AccountId;
                    dialog.AccountId = 2002;
                    Stand.Click(dialog, "btnCancel");
                });
                Stand.Click(form, "btnSettings");
                Assert.Equal(1001u, shownAccount);
                Assert.Equal(1001u, new Settings().AccountId);

                // A session id different from this one afterwards shows that OK made the manager
                // log in again.
                var first = Program.Manager.Session.Id;
                Stand.Answer<SettingsForm>(dialog =>
                {
                    dialog.SaveStateLog = true;
                    dialog.SaveStateLogDir = dir;
                    Stand.Click(dialog, "btnOK");
                });
                Stand.Click(form, "btnSettings");
                Assert.True(new Settings().SaveStateLog);
                Assert.True(Stand.Until(() => Program.Manager.Connection == StateManager.ConnectionState.Connected && Program.Manager.Session.Id != first));
                Assert.Single(Directory.GetFiles(dir, "*.stat"));
            }
        }
    }
}
