/*
 * Shows the account balance, last refresh time, the chosen subnet's traffic and the access state,
 * rebuilding all of it from Program.Manager.AccountInfo in UpdateState. Two static events, the
 * manager's PropertyChanged and Program.SubnetChanged, lead to that one redraw, and Load does the
 * first fill. Choosing a subnet in the drop-down writes Program.SubnetName. The buttons queue
 * refresh and reconnect work on the thread pool so the window never waits on it. The window
 * position and the top-most choice are stored in Program.Config.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using log4net;

using Obritix.MAXState.Properties;

namespace Obritix.MAXState.UI
{
    /// <summary>
    /// Window with the account balance, the chosen subnet's traffic and the access state
    /// </summary>
    public partial class StateForm : Form
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(StateForm).Name);
        /// <summary>
        /// Indexed by the AccessState value, like the tray icons.
        /// </summary>
        private static readonly Image[] _accessStateImage = new[] { Resources.AccessUndefined, Resources.AccessEnabled, Resources.AccessDisabled, Resources.AccessChange, Resources.AccessChange };

        /// <summary />
        public StateForm()
        {
            // Must come first, because the lines below set properties on controls that this call
            // creates.
            InitializeComponent();

            pbLogo.Image = Resources.MAXStateLogo;
            btnRefresh.Image = Resources.Refresh;
            btnOpenStatistics.Image = Resources.MAXnetLogo;
            btnOpenStatistics.Text = Resources.sOpenStatistics;
            btnSettings.Text = Resources.sSettings;
            btnCheckUpdate.Text = Resources.sCheckUpdate;
            cbTopMost.Text = Resources.sStateFormTopMost;
            lbTotalTraffic.Text = Resources.sTotalTraffic;
            lbInternalTraffic.Text = Resources.sInternalTraffic;
            lbExternalTraffic.Text = Resources.sExternalTraffic;
            lbOutgoingTraffic.Text = Resources.sOutgoingTraffic;

            // Program.Manager must already exist when the form is built; both subscriptions lead
            // to the same full redraw.
            Program.Manager.PropertyChanged += StateChanged;
            Program.SubnetChanged += StateChanged;
        }

        private void StateChanged(object sender, EventArgs e)
        {
            // Notifications come from worker threads; the window is updated on its own thread
            // once it has a handle, and on Load before that.
            if (IsHandleCreated)
            {
                // BeginInvoke queues the redraw without blocking the notifying thread. A
                // notification that arrives before the handle exists is dropped, and
                // StateForm_Load makes up for it.
                BeginInvoke((MethodInvoker)UpdateState);
            }
        }

        private void UpdateState()
        {
            var manager = Program.Manager;
            if (manager == null)
                return;
            var info = manager.AccountInfo;
            // When there is no AccountInfo yet, the balance and time are cleared, the subnet list
            // is emptied and every traffic row is hidden.
            lbBalance.Text = info == null ? "" : string.Format(Resources.sFmtBalance, info.Balance.Current);
            lbRefreshTime.Text = info == null ? "" : string.Format(Resources.sFmtRefreshTime, info.LastRefresh);

            var names = info == null ? new string[0] : info.Direct.Select(s => s.Name).ToArray();
            // The items are replaced only when the names differ in content or order, so a periodic
            // refresh leaves an unchanged list alone.
            if (!names.SequenceEqual(cbSubnet.Items.Cast<string>()))
            {
                cbSubnet.Items.Clear();
                cbSubnet.Items.AddRange(names);
            }
            // IndexOf gives -1 when Program.SubnetName is not among the names, which leaves
            // nothing selected. A changed index raises SelectedIndexChanged, which writes the name
            // back to Program.SubnetName.
            cbSubnet.SelectedIndex = Array.IndexOf(names, Program.SubnetName);

            // double.MinValue marks a traffic figure the page does not give.
            var subnet = info == null ? null : info.GetSubnetByName(Program.SubnetName);
            var total = subnet != null && subnet.TotalTraffic != double.MinValue;
            // Example: TotalTraffic = MinValue and OutgoingTraffic = 12.5 show the internal,
            // external and outgoing rows and hide the total row. The total and internal rows share
            // the same place at y = 97, so only one of them is ever visible.
            var outgoing = subnet != null && subnet.TotalTraffic == double.MinValue && subnet.OutgoingTraffic != double.MinValue;
            lbTotalTraffic.Visible = lbTotalTrafficValue.Visible = total;
            lbInternalTraffic.Visible = lbInternalTrafficValue.Visible = subnet != null && !total;
            lbExternalTraffic.Visible = lbExternalTrafficValue.Visible = subnet != null && !total;
            lbOutgoingTraffic.Visible = lbOutgoingTrafficValue.Visible = outgoing;
            if (subnet != null)
            {
                lbTotalTrafficValue.Text = FormatTraffic(subnet.TotalTraffic);
                lbInternalTrafficValue.Text = FormatTraffic(subnet.InternalTraffic);
                lbExternalTrafficValue.Text = FormatTraffic(subnet.ExternalTraffic);
                lbOutgoingTrafficValue.Text = FormatTraffic(subnet.OutgoingTraffic);
            }

            // The text comes from SystemTrayControl, so the window and the tray show the same
            // wording.
            lbAccessState.Text = SystemTrayControl.AccessText();
            // The int value of the state picks the image; 3 and 4 both map to AccessChange.
            pbAccessState.Image = _accessStateImage[(int)manager.State];
        }

        private static string FormatTraffic(double traffic)
        {
            // F2 rounds to two decimals in the current culture, so 1234.567 gives 1234.57 with
            // that culture's decimal separator.
            return string.Format("{0:F2} МБ", traffic);
        }

        private void StateForm_Load(object sender, EventArgs e)
        {
            // When TopMost is already true, this raises CheckedChanged, which stores the value and
            // saves the config again.
            cbTopMost.Checked = TopMost;
            UpdateState();
        }

        private void StateForm_LocationChanged(object sender, EventArgs e)
        {
            // Moves made while the window is hidden, including its placement before the first
            // show, are not stored.
            if (Visible)
                Program.Config.StateFormLocation = Location;
        }

        private void StateForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The config is saved on every close reason, not only when the user closes the window.
            Program.Config.Save();
            // Closing by the user only hides the window; the tray's Exit ends the program.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Cancelling keeps the form and its event subscriptions alive for the next show.
                e.Cancel = true;
                Hide();
            }
        }

        private void cbSubnet_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is null after UpdateState sets the index to -1, and this check keeps
            // that from clearing Program.SubnetName.
            if (cbSubnet.SelectedItem != null)
                Program.SubnetName = (string)cbSubnet.SelectedItem;
        }

        private void cbTopMost_CheckedChanged(object sender, EventArgs e)
        {
            TopMost = cbTopMost.Checked;
            Program.Config.StateFormTopMost = cbTopMost.Checked;
            Program.Config.Save();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // The window is redrawn only when the manager later raises PropertyChanged, not when
            // this call returns.
            ThreadPool.QueueUserWorkItem(state => Program.Manager.Refresh());
        }

        private void btnSettings_Click(object sender, EventArgs e)
        {
            if (Program.ChangeSettings())
            {
                // A reconnect happens only when ChangeSettings returns true. The form is passed as
                // the work item's state.
                ThreadPool.QueueUserWorkItem(Program.Connect, this);
            }
        }

        private void btnCheckUpdate_Click(object sender, EventArgs e)
        {
            // ShowDialog(this) makes this window the owner, and using disposes the dialog once it
            // closes.
            using (var dialog = new UpdateForm(Program.Updater))
            {
                dialog.ShowDialog(this);
            }
        }

        private void btnOpenStatistics_Click(object sender, EventArgs e)
        {
            try
            {
                // Opening the address can throw Win32Exception, which is logged and shown to the
                // user. Other exception types are not caught here.
                Process.Start(Settings.Default.AccountServiceUri);
            }
            catch (Win32Exception err)
            {
                Logger.Warn(err.Message);
                Program.ShowError(this, err.Message);
            }
        }
    }
}
