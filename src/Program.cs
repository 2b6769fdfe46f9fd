/*
 * Starts the tray application. It sets up logging in the user's roaming application-data folder,
 * lets only one instance run, loads and protects the user settings, and asks for an account when
 * none is stored. It then builds the state manager and the tray control and runs a message loop
 * with no main form. Connecting and waiting for the exit event run on pool threads, and the tray
 * code reads the shared static fields Config, Manager, Updater and SubnetName. When the loop ends,
 * the finally block aborts the updater, removes the tray icon and disconnects, and it also stores
 * the session unless exit was requested through the named event.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Obritix.MAXState.Properties;
using Obritix.MAXState.Services;
using Obritix.MAXState.Services.BussinessObjects;
using Obritix.MAXState.UI;

namespace Obritix.MAXState
{
    internal static class Program
    {
        private static readonly ILog Logger = LogManager.GetLogger("MAXState");
        /// <summary>
        /// Name of a system-wide manual-reset event; when another process sets it, WaitExitEvent
        /// ends this instance without saving the session.
        /// </summary>
        internal static readonly String AppExitEventName = "Obritix.MAXState.Exit";
        private static Obritix.MAXState.UI.SystemTrayControl _control;
        internal static StateManager Manager;
        internal static AppUpdater Updater;
        internal static Settings Config;
        private static string _subnetName;
        /// <summary>
        /// Cleared only by WaitExitEvent, so a shutdown requested through the named event skips
        /// writing the session back to the settings.
        /// </summary>
        private static bool _saveConfigOnExit = true;
        public static string SubnetName
        {
            get
            {
                return _subnetName;
            }
            set
            {
                // The new name is always stored in the field, but it is logged, saved to the
                // settings and announced only when it differs and SubnetChanged has at least one
                // handler; with no handler the saved setting keeps its old value.
                var oldSubnetName = _subnetName;
                _subnetName = value;
                if (oldSubnetName != _subnetName)
                    if (SubnetChanged != null)
                    {
                        Logger.Warn("Current subnet: " + value);
                        Config.SubnetName = value;
                        Config.Save();
                        // Handlers receive a null sender and null args, so they cannot rely on
                        // either.
                        SubnetChanged(null, null);
                    }
            }
        }
    
        /// <summary>
        /// Raised from the SubnetName setter, which runs on whatever thread raised the manager's
        /// PropertyChanged.
        /// </summary>
        public static event EventHandler SubnetChanged;

        [STAThread]
        private static void Main()
        {
            // Both handlers are installed first so that failures anywhere later in startup are
            // still logged and shown.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.ThreadException += Application_ThreadException;

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // Resolves to the roaming application-data folder followed by company and product
                // name, and it is created if absent; ReadConfig later uses the same path as the
                // default state log directory.
                var appDir = string.Format("{0}\\{1}\\{2}", System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.CompanyName, Application.ProductName);
                if (!Directory.Exists(appDir))
                {
                    Directory.CreateDirectory(appDir);
                }
                // Set before Configure so that the property already exists when the XML
                // configuration is applied.
                log4net.ThreadContext.Properties["LogFileDir"] = appDir;
                log4net.Config.XmlConfigurator.Configure();

                Logger.InfoFormat("\"{0}\" v{1} - {2}", Application.ProductName, Assembly.GetExecutingAssembly().GetName().Version, Application.ExecutablePath);
                // The rest of startup runs only when no other instance holds the named mutex; a
                // second launch just logs and falls through to the finally block.
                if (!AppInstance.Exists(true, Application.ProductName + "_InstanceMutex"))
                {
                    // Blocks one pool thread on the exit event for the life of the process.
                    ThreadPool.QueueUserWorkItem(WaitExitEvent);

                    Updater = new AppUpdater(new UpdateServiceProvider(), new Version(Application.ProductVersion));
                    // May show the settings dialog; if the user cancels it, AccountId stays 0 and
                    // the else branch below ends the program.
                    ReadConfig();
                    // Assigned to the field, not the property, so loading the stored name neither
                    // saves it again nor raises SubnetChanged.
                    _subnetName = Config.SubnetName;
                    if (Config.AccountId > 0)
                    {
                        // Restores the session that the finally block wrote at the previous exit.
                        var session = new SessionObject(Config.SessionId, Config.SessionExpires);
                        Manager = new StateManager(new AccountServiceProvider(), new AccessServiceProvider(), session);
                        Manager.ControlSaveState(Config.SaveStateLog, Config.SaveStateLogDir);
                        // Subscribed before the tray control subscribes in Show, so on each
                        // notification this handler updates SubnetName before the tray rebuilds
                        // its tip text from it.
                        Manager.PropertyChanged += Manager_PropertyChanged;
                        
                        _control = new SystemTrayControl();
                        _control.Show();
                        // Connects on a pool thread so the message loop starts at once; a failure
                        // is reported by a message box shown from that thread.
                        ThreadPool.QueueUserWorkItem(Connect);

                        // Runs without a main form until Application.Exit is called from the menu,
                        // the exit event or an exception handler.
                        Application.Run();
                    }
                    else
                    {
                        Logger.Warn("Account configuration undefined.");
                    }
                }
                else
                {
                    Logger.Warn("Already started.");
                }
            }
            finally
            {
                // The finally block also runs after the single-instance and missing-account exits,
                // so each step checks its object for null.
                if (Updater != null)
                {
                    Updater.Abort();
                }
                if (_control != null)
                {
                    _control.Hide();
                    _control.Dispose();
                    _control = null;
                }
                if (Manager != null)
                {
                    Manager.Disconnect();
                    // Writes the session back so the next start can hand it to the manager;
                    // skipped after a shutdown through the exit event.
                    if (_saveConfigOnExit)
                    {
                        Config.SessionId = Manager.Session.Id;
                        Config.SessionExpires = Manager.Session.Expires;
                        Config.Save();
                    }
                    Manager = null;
                }
            }
        }

        private static void Manager_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Example: when the stored subnet name is not in the account and the account lists
            // exactly one direct subnet, that subnet's name is adopted; otherwise the subnet the
            // manager reports for access wins if there is one, even over a stored name that still
            // exists.
            if (Manager.AccountInfo != null && Manager.AccountInfo.GetSubnetByName(_subnetName) == null && Manager.AccountInfo.Direct.Length == 1)
            {
                SubnetName = Manager.AccountInfo.Direct[0].Name;
            }
            else
            {
                if (Manager.AccessSubnet != null)
                {
                    SubnetName = Manager.AccessSubnet.Name;
                }
            }
        }

        private static void ReadConfig()
        {
            Config = new Settings();
            // When the CallUpgrade setting is set, Upgrade copies the user settings left by a
            // previous application version, and storing false makes this happen only once.
            if (Config.CallUpgrade)
            {
                Logger.Warn("Upgrade settings.");
                Config.Upgrade();
                Config.CallUpgrade = false;
                Config.Save();
            }
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            // The first user-settings section is encrypted with DPAPI on first run, so stored
            // passwords are not kept as plain text. Mono has no DPAPI provider, cannot save a
            // protected ClientSettingsSection and keeps user settings in another file, so the
            // step is skipped there.
            var section = configuration.SectionGroups["userSettings"].Sections[0].SectionInformation;
            if (!section.IsProtected && Type.GetType("Mono.Runtime") == null)
            {
                Logger.Warn("Protect settings.");
                section.ProtectSection("DataProtectionConfigurationProvider");
                configuration.Save(ConfigurationSaveMode.Minimal, true);
            }
            // An empty directory setting means unset, so state logs default to the log folder
            // prepared in Main.
            if (Config.SaveStateLogDir == string.Empty)
            {
                Config.SaveStateLogDir = log4net.ThreadContext.Properties["LogFileDir"].ToString();
            }
            // Zero means no account is configured; the dialog result is not checked here, because
            // Main tests AccountId again.
            if (Config.AccountId == 0)
            {
                Logger.Warn("Request user for account configuration.");
                Program.ChangeSettings();
            }
        }

        /// <summary>
        /// Copies the settings into the dialog and, only on OK, copies them back into Config, saves
        /// them and reapplies state logging to a running manager; changed account and refresh
        /// values take effect at the next Connect.
        /// </summary>
        public static bool ChangeSettings()
        {
            var settingsChanged = false;
            using (SettingsForm dialog = new SettingsForm())
            {
                dialog.TopMost = true;
                dialog.AccountId = Config.AccountId;
                dialog.AccountPassword = Config.AccountPassword;
                dialog.AccessPassword = Config.AccessPassword;
                dialog.RefreshPeriod = Config.SecondsRefreshPeriod;
                dialog.ShowRefreshBalloon = Config.ShowRefreshBalloon;
                dialog.AutoUpdate = Config.AutoUpdate;
                dialog.SaveStateLog = Config.SaveStateLog;
                dialog.SaveStateLogDir = Config.SaveStateLogDir;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Logger.Warn("Settings changed.");
                    Config.AccountId = dialog.AccountId;
                    Config.AccountPassword = dialog.AccountPassword;
                    Config.AccessPassword = dialog.AccessPassword;
                    Config.SecondsRefreshPeriod = dialog.RefreshPeriod;
                    Config.ShowRefreshBalloon = dialog.ShowRefreshBalloon;
                    Config.AutoUpdate = dialog.AutoUpdate;
                    Config.SaveStateLog = dialog.SaveStateLog;
                    Config.SaveStateLogDir = dialog.SaveStateLogDir;
                    Config.Save();
                    settingsChanged = true;
                    
                    if (Manager != null)
                    {
                        Manager.ControlSaveState(Config.SaveStateLog, Config.SaveStateLogDir);
                    }
                }
            }
            return settingsChanged;
        }

        /// <summary>
        /// owner is the work-item state; both pool-thread callers pass none, so it arrives null and
        /// the error box has no owner window.
        /// </summary>
        public static void Connect(Object owner)
        {
            // Only MAXStateException is handled here; any other exception leaves the pool thread
            // and reaches CurrentDomain_UnhandledException.
            try
            {
                // Disconnecting first lets the menu's Connect item restart a live connection with
                // the current settings.
                Manager.Disconnect();
                Manager.Connect(Config.AccountId, Utils.ToSecureString(Config.AccountPassword), Utils.ToSecureString(Config.AccessPassword), Config.SecondsRefreshPeriod);            
            }
            catch (MAXStateException e)
            {
                Logger.Warn(e.Message);
                Manager.Disconnect();
                Manager.ClearSession();
                ShowError((Control)owner, string.Format(Properties.Resources.sFmtConnectFail, e.Message));
            }        
        }

        private static void WaitExitEvent(Object unused)
        {
            // Opens or creates the named event, so a signal set by another process reaches this
            // one.
            var exitEvent = new EventWaitHandle(false, EventResetMode.ManualReset, AppExitEventName);
            // Reset drops any signal already set, so only a signal given after this point ends the
            // wait.
            exitEvent.Reset();
            // Waits with no timeout; the thread stays blocked until the event is set.
            exitEvent.WaitOne();
            // Cleared before Exit so that the finally block in Main skips saving the session.
            _saveConfigOnExit = false;
            Logger.Warn("Exit event");
            Application.Exit();
        }

        /// <summary>
        /// Shows the box on the owner's thread when it is called from another thread; with a null
        /// owner the box appears on the calling thread without a parent window.
        /// </summary>
        public static void ShowError(Control owner, string errorMessage)
        {
            MethodInvoker monitorAction = () =>
                MessageBox.Show(owner, errorMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            if (owner != null && owner.InvokeRequired)
            {
                owner.Invoke(monitorAction);
            }
            else
            {
                monitorAction();
            }
        }

        /// <summary>
        /// Exceptions that escape UI-thread event handlers land here; after the message the
        /// application closes, which runs Main's finally block.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Logger.Error(e.Exception);
            ShowError(null, e.Exception.Message);
            Application.Exit();
        }

        /// <summary>
        /// Handles exceptions from any thread, including pool work items; the tray icon is removed
        /// first so that it does not stay in the notification area after the process ends.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (_control != null)
            {
                _control.Hide();
                _control.Dispose();
                _control = null;
            }

            var ex = e.ExceptionObject as Exception;
            // For an Exception object the runtime ends the process after this handler returns, so
            // no Exit call is made.
            if (ex != null)
            {
                Logger.Error(ex);
                ShowError(null, ex.Message);
            }
            else
            {
                // Objects not derived from Exception, which some non-C# languages can throw, are
                // logged with their type and text.
                Logger.ErrorFormat("CLS-incompliant: Type={0}, String={1}", e.ExceptionObject.GetType(), e.ExceptionObject);
                ShowError(null, e.ExceptionObject.ToString());
                Application.Exit();
            }
        }
    }
}
