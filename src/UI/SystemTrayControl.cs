/*
 * Shows the account's state as a notification-area icon with a tooltip, balloons, a context menu
 * and a state window. After Show subscribes it to the state manager and to subnet changes, each
 * notification rebuilds the icon and tip text and refreshes the menu items. A notification may
 * also start a single update check and show a balloon when an access change finishes. Menu actions
 * that call the service run on pool threads, while icon and tooltip changes and balloons are
 * posted to the tray's own thread through _uiContext. The lookup tables are indexed by the numeric
 * values of the manager's state enums.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Obritix.MAXState.Services;

namespace Obritix.MAXState.UI
{
    internal class SystemTrayControl: IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SystemTrayControl).Name);
        /// <summary>
        /// Entries are indexed by the integer value of AccessState, so their order must match that
        /// enum; the next array follows ConnectionState the same way.
        /// </summary>
        private static readonly string[] _accessStateText = new[] { Properties.Resources.sAccessUndefined, Properties.Resources.sAccessEnabled, Properties.Resources.sAccessDisabled, Properties.Resources.sAccesssEnabling, Properties.Resources.sAccesssDisabling };
        private static readonly string[] _connectionStateText = new[] { Properties.Resources.sConnStateUndefined, Properties.Resources.sConStateConnected, Properties.Resources.sConnStateDisconnected, Properties.Resources.sConnStateConnecting, Properties.Resources.sConnStateDisconnecting };
        /// <summary>
        /// Both transitional states share one icon.
        /// </summary>
        private static readonly Icon[] _accessStateIcon = new[] { Properties.Resources.Icon_AccessUndefined, Properties.Resources.Icon_AccessEnabled, Properties.Resources.Icon_AccessDisabled, Properties.Resources.Icon_AccessChange, Properties.Resources.Icon_AccessChange };
        private static readonly Version version = Assembly.GetExecutingAssembly().GetName().Version;
        /// <summary>
        /// The access state seen at the previous notification; a balloon appears only when it moves
        /// from Enabling to Enabled or from Disabling to Disabled.
        /// </summary>
        private static StateManager.AccessState _oldState;
        private static ToolStripItem _tsiDisableAccess;
        private static ToolStripItem _tsiEnableAccess;
        private static ToolStripItem _tsiShowState;
        private static ToolStripItem _tsiExit;
        private static ToolStripItem _tsiConnect;
        private static StateForm _fState;

        private NotifyIcon _niMain;
        /// <summary>
        /// Set by the first notification that finds access enabled with auto-update on, so the
        /// update check runs once per run.
        /// </summary>
        private bool _autoUpdateExecuted;
        /// <summary>
        /// The tray icon's own thread: Mono paints a balloon only when it is shown from there, and
        /// each change of the icon's Icon or Text rebuilds the bitmap that this thread paints, so
        /// both are set only there; the notifications that make these changes come from worker threads.
        /// </summary>
        private SynchronizationContext _uiContext = new WindowsFormsSynchronizationContext();

        public SystemTrayControl()
        {
            // Requires Program.Manager and Program.Config to exist; Main creates both before this
            // control.
            _oldState = Program.Manager.State;

            _fState = new StateForm();
            _fState.Activated += StateForm_Activated;
            _fState.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}.{2}", Application.ProductName, version.Major, version.Minor);
            _fState.TopMost = Program.Config.StateFormTopMost;
            // A location of (0,0) is taken as never saved, so the window is centred; a window
            // really placed at the origin is centred too.
            if (Program.Config.StateFormLocation == new Point(0, 0))
            {
                _fState.StartPosition = FormStartPosition.CenterScreen;
            }
            else
            {
                _fState.StartPosition = FormStartPosition.Manual;
                _fState.Location = Program.Config.StateFormLocation;
            }

            _niMain = new NotifyIcon();
            // The state's integer value picks the icon, so a manager that is already Enabled
            // starts with the enabled icon before any notification.
            _niMain.Icon = _accessStateIcon[(int)Program.Manager.State];
            _niMain.DoubleClick += NotifyIcon_DoubleClick;

            _niMain.BalloonTipIcon = ToolTipIcon.Info;
            _niMain.BalloonTipTitle = Application.ProductName;

            _niMain.ContextMenuStrip = new ContextMenuStrip();
            _niMain.ContextMenuStrip.RenderMode = ToolStripRenderMode.System;

            _tsiShowState = _niMain.ContextMenuStrip.Items.Add(Obritix.MAXState.Properties.Resources.sShowState, null, NotifyIcon_DoubleClick);
            // The bold item is the one that a double-click also runs.
            _tsiShowState.Font = new Font(_tsiShowState.Font, FontStyle.Bold);

            _niMain.ContextMenuStrip.Items.Add("-");

            _tsiEnableAccess = _niMain.ContextMenuStrip.Items.Add(
                Obritix.MAXState.Properties.Resources.sEnableAccess,
                Obritix.MAXState.Properties.Resources.AccessEnabled,
                this.NotifyIconContextMenu_Click
            );
            // Both access items stay disabled until a manager notification enables the one that
            // matches the current state.
            _tsiEnableAccess.Enabled = false;

            _tsiDisableAccess = _niMain.ContextMenuStrip.Items.Add(
                Obritix.MAXState.Properties.Resources.sDisableAccess,
                Obritix.MAXState.Properties.Resources.AccessDisabled,
                this.NotifyIconContextMenu_Click
            );
            _tsiDisableAccess.Enabled = false;

            _niMain.ContextMenuStrip.Items.Add("-");
            
            _tsiConnect = _niMain.ContextMenuStrip.Items.Add(
                Obritix.MAXState.Properties.Resources.sConnect,
                null,
                this.NotifyIconContextMenu_Click
            );
            
            _tsiExit = _niMain.ContextMenuStrip.Items.Add(
                Obritix.MAXState.Properties.Resources.sExit,
                null,
                this.NotifyIconContextMenu_Click
            );
        }

        private void StateForm_Activated(object sender, EventArgs e)
        {
            HideBaloon();
        }

        private void SubnetChanged(object sender, EventArgs e)
        {
            SetTipText();
        }

        #region IDisposable implementation

        /// <summary>
        /// The finalizer passes false, which releases nothing; the NotifyIcon is disposed only
        /// through Dispose().
        /// </summary>
        ~SystemTrayControl()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Setting _niMain to null lets posted callbacks and HideBaloon skip a disposed icon.
            if (disposing && _niMain != null)
            {
                _niMain.Dispose();
                _niMain = null;
            }
        }

        #endregion

        public void Show()
        {
            if (_niMain != null)
            {
                _niMain.Visible = true;
            }
            
            // Manager notifications may arrive on any thread, so the handlers post or invoke their
            // UI work.
            Program.Manager.PropertyChanged += Manager_PropertyChanged;
            Program.SubnetChanged += SubnetChanged;
            // The state window opens at start only when the user chose to keep it on top.
            if (Program.Config.StateFormTopMost)
            {
                ShowStateForm();
            }
        }

        public void Hide()
        {
            // Unsubscribing first keeps late notifications from touching the icon, which Main
            // disposes right after this call.
            Program.Manager.PropertyChanged -= Manager_PropertyChanged;
            Program.SubnetChanged -= SubnetChanged;
            if (_niMain != null)
            {
                _niMain.Visible = false;
            }
        }

        private void ControlAccess(object state)
        {
            // state is the flag boxed by QueueUserWorkItem: true to enable access, false to
            // disable it.
            var enableFlag = (bool)state;
            try
            {
                Program.Manager.ControlAccess(enableFlag);
            }
            catch (MAXStateException e)
            {
                Logger.Warn(e.Message);
                var message = string.Format(enableFlag? Obritix.MAXState.Properties.Resources.sFmtEnableAccessFail: Obritix.MAXState.Properties.Resources.sFmtDisableAccessFail, e.Message);
                // Runs on the pool thread, so the box has no owner window.
                MessageBox.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);                
            }

        }

        private void NotifyIconContextMenu_Click(Object source, EventArgs e)
        {
            // Items are told apart by reference; the access and connect actions go to pool threads
            // so a slow service call does not freeze the menu.
            if (source == _tsiEnableAccess)
            {
                ThreadPool.QueueUserWorkItem(ControlAccess, true);
            }
            else if (source == _tsiDisableAccess)
            {
                ThreadPool.QueueUserWorkItem(ControlAccess, false);
            }
            else if (source == _tsiConnect)
            {
                ThreadPool.QueueUserWorkItem(Program.Connect);
            }
            else if (source == _tsiExit)
            {
                Application.Exit();
            }
        }

        private void HideBaloon()
        {
            if (_niMain != null)
            {
                // Hiding and re-showing the icon removes any balloon that is open, because
                // NotifyIcon has no call to close one.
                _niMain.Visible = false;
                _niMain.Visible = true;
            }
        }

        private void ShowStateForm()
        {
            MethodInvoker monitorAction = () => {
                _fState.Show();
                _fState.Activate();
                _fState.BringToFront();
            };
            // The form belongs to the thread that created it, while this method can run from a
            // notification on another thread.
            if (_fState.InvokeRequired)
            {
                _fState.Invoke(monitorAction);
            }
            else
            {
                monitorAction();
            }
        }

        private void ShowBalloonTip(int timeout)
        {
            // The null check covers an icon disposed between posting and running the callback.
            _uiContext.Post(state => { if (_niMain != null) _niMain.ShowBalloonTip(timeout); }, null);
        }

        private void NotifyIcon_DoubleClick(object sender, EventArgs e)
        {
            ShowStateForm();
        }

        /// <summary>
        /// The state text that the tray and the state window show.
        /// </summary>
        internal static string AccessText()
        {
            String accessText;
            // Example: Connected with access still Undefined reads as detecting; any other
            // connection state shows its connection text and ignores the access state.
            if (Program.Manager.Connection == StateManager.ConnectionState.Connected)
            {
                if (Program.Manager.State == StateManager.AccessState.Undefined)
                {
                    accessText = Obritix.MAXState.Properties.Resources.sAccessDetecting;
                }
                else
                {
                    accessText = _accessStateText[(int)Program.Manager.State];
                }
            }
            else
            {
                accessText = _connectionStateText[(int)Program.Manager.Connection];
            }
            return accessText;
        }

        private void SetTipText()
        {
            var info = Program.Manager.AccountInfo;
            // With no account info the balance line is empty; otherwise it is the formatted
            // balance followed by a newline.
            var balanceText = Program.Manager.AccountInfo == null? "": string.Format(Obritix.MAXState.Properties.Resources.sFmtBalance, info.Balance.Current) + "\n";
            var accessText = AccessText();

            var balloonTip = "";
            var tsiText = "";
            var subnet = info == null? null: info.GetSubnetByName(Program.SubnetName);
            if (subnet != null)
            {
                // double.MinValue marks a traffic figure the account does not report: a total,
                // when present, replaces the per-kind figures, and the fuller formats are used
                // only when an outgoing figure exists.
                if (subnet.TotalTraffic != double.MinValue)
                {
                    balloonTip = string.Format(Obritix.MAXState.Properties.Resources.sFmtDetailedSubnetTotalInfo, subnet.Name, subnet.TotalTraffic);
                    tsiText = string.Format(Obritix.MAXState.Properties.Resources.sFmtSubnetTotalInfo, subnet.TotalTraffic);
                }
                else
                {
                    balloonTip = string.Format(
                        subnet.OutgoingTraffic != double.MinValue? Obritix.MAXState.Properties.Resources.sFmtDetailedSubnetInfoFull: Obritix.MAXState.Properties.Resources.sFmtDetailedSubnetInfo,
                        subnet.Name,
                        subnet.ExternalTraffic,
                        subnet.InternalTraffic,
                        subnet.OutgoingTraffic
                    );
                    tsiText = string.Format(
                        subnet.OutgoingTraffic != double.MinValue? Obritix.MAXState.Properties.Resources.sFmtSubnetInfoFull: Obritix.MAXState.Properties.Resources.sFmtSubnetInfo,
                        subnet.ExternalTraffic,
                        subnet.InternalTraffic,
                        subnet.OutgoingTraffic
                    );
                }
            }

            // Values are computed here and captured, so the posted callback applies the state as
            // it was at this call.
            var icon = _accessStateIcon[(int)Program.Manager.State];
            _niMain.BalloonTipText = balanceText + balloonTip + accessText;
            var tipText = Application.ProductName + "\n" + balanceText + tsiText + accessText;
            // NotifyIcon.Text rejects strings longer than 63 characters, so a longer tip is cut;
            // for example, a 70-character tip keeps its first 63.
            _uiContext.Post(state => { if (_niMain != null) { _niMain.Icon = icon; _niMain.Text = tipText.Length > 63? tipText.Substring(0, 63): tipText; } }, null);
        }

        private void CheckUpdateProc(Object state)
        {
            Logger.Debug(">AutoUpdateCheck");

            try
            {
                Version availVersion;
                // A balloon shows for 30 seconds only when a newer version is reported; check
                // failures are logged, not shown.
                if (Program.Updater.IsAvailable(out availVersion))
                {
                    _niMain.BalloonTipText = string.Format(Obritix.MAXState.Properties.Resources.sFmtUpdateAvailable, availVersion, Program.Updater.CurrentVersion);
                    ShowBalloonTip(30 * 1000);
                }
            }
            catch (MAXStateException e)
            {
                Logger.Error("AutoUpdateCheck failed: " + e.Message, e);
            }
            Logger.Debug("<AutoUpdateCheck");
        }
 
        private void Manager_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Example: the first State notification with access Enabled and AutoUpdate on sets the
            // flag and queues the check; later notifications skip it even if the setting changes.
            if (!_autoUpdateExecuted && e.PropertyName == "State" && Program.Manager.State == StateManager.AccessState.Enabled && Program.Config.AutoUpdate)
            {
                _autoUpdateExecuted = true;
                ThreadPool.QueueUserWorkItem(CheckUpdateProc);
            }

            // Runs on every property change, so the icon and tip follow each refresh.
            SetTipText();
            
            if (e.PropertyName == "Refresh" && Program.Config.ShowRefreshBalloon)
            {
                // Refresh balloons appear only when the user turned them on.
                ShowBalloonTip(10);
            }
            MethodInvoker monitorAction = () =>
            {
                // Only the item that reverses the current settled state is enabled, and only when
                // the manager allows access control; Connect is visible only while disconnected or
                // undefined.
                _tsiDisableAccess.Enabled = Program.Manager.CanControlAccess && Program.Manager.State == StateManager.AccessState.Enabled;
                _tsiEnableAccess.Enabled = Program.Manager.CanControlAccess && Program.Manager.State == StateManager.AccessState.Disabled;
                _tsiConnect.Visible = Program.Manager.Connection == StateManager.ConnectionState.Disconnected || Program.Manager.Connection == StateManager.ConnectionState.Undefined;
            };

            // Menu items belong to the thread that created the strip, so changes coming from a
            // notification thread are invoked there.
            if (_niMain.ContextMenuStrip.InvokeRequired)
            {
                _niMain.ContextMenuStrip.Invoke(monitorAction);
            }
            else
            {
                monitorAction();
            }

            // Example: Enabling followed by Enabled shows the balloon; Undefined followed by
            // Enabled, as after connecting, does not.
            if (_oldState == StateManager.AccessState.Enabling && Program.Manager.State == StateManager.AccessState.Enabled ||
                _oldState == StateManager.AccessState.Disabling && Program.Manager.State == StateManager.AccessState.Disabled)
            {
                // Resources.Culture is null unless it has been set, so lower-casing falls back to
                // a fixed culture rather than the current one.
                var cultureUi = Obritix.MAXState.Properties.Resources.Culture ?? CultureInfo.GetCultureInfo("ru-RU");
                _niMain.BalloonTipText = string.Format(Obritix.MAXState.Properties.Resources.sFmtAccessChanged, _accessStateText[(int)Program.Manager.State].ToLower(cultureUi));
                ShowBalloonTip(10);
            }
            // Updated last, after the transition check, so the next notification compares against
            // this state.
            _oldState = Program.Manager.State;
        }
    }
}
