using System;
using System.Windows.Forms;

namespace Obritix.MAXState.UI
{
    /// <summary>
    /// Dialog for the account, access and refresh settings
    /// </summary>
    public partial class SettingsForm : Form
    {
        /// <summary />
        public SettingsForm()
        {
            InitializeComponent();
            Text = Application.ProductName;
        }

        /// <summary>MAXnet account id</summary>
        public uint AccountId
        {
            get { return (uint)nudAccountId.Value; }
            set { nudAccountId.Value = value; }
        }

        /// <summary>MAXnet account password</summary>
        public string AccountPassword
        {
            get { return tbAccountPassword.Text; }
            set { tbAccountPassword.Text = value; }
        }

        /// <summary>Internet access control password</summary>
        public string AccessPassword
        {
            get { return tbAccessPassword.Text; }
            set { tbAccessPassword.Text = value; }
        }

        /// <summary>Refresh period in seconds</summary>
        public uint RefreshPeriod
        {
            get { return (uint)nudRefreshPeriod.Value; }
            set { nudRefreshPeriod.Value = Math.Max(nudRefreshPeriod.Minimum, Math.Min(nudRefreshPeriod.Maximum, value)); }
        }

        /// <summary>Show a balloon after each refresh</summary>
        public bool ShowRefreshBalloon
        {
            get { return cbShowRefreshBalloon.Checked; }
            set { cbShowRefreshBalloon.Checked = value; }
        }

        /// <summary>Check for updates automatically</summary>
        public bool AutoUpdate
        {
            get { return cbAutoUpdate.Checked; }
            set { cbAutoUpdate.Checked = value; }
        }

        /// <summary>Write the traffic log</summary>
        public bool SaveStateLog
        {
            get { return cbSaveStateLog.Checked; }
            set { cbSaveStateLog.Checked = value; }
        }

        /// <summary>Directory of the traffic log</summary>
        public string SaveStateLogDir
        {
            get { return tbSaveStateLogDir.Text; }
            set { tbSaveStateLogDir.Text = value; }
        }
    }
}
