/*
 * Keeps a login to the account and access services, works out whether Internet access is on,
 * refreshes both on a background thread and can append per-subnet traffic to a monthly log.
 * Connect logs in to the account provider and then the access provider under _syncObj, marks
 * itself Connected and starts RefreshProc, which calls Refresh once per period until the _shutdown
 * event is set. Refresh and ControlAccess recompute State through CheckState, which compares the
 * access service's Enabled flag with what ConnectionDetector observes and may wait for the two to
 * agree. A MAXStateException during Refresh schedules Reconnect, which runs Disconnect and then
 * Connect with the stored credentials. Each change is announced through PropertyChanged on the
 * thread that made it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Security;

using log4net;

using Obritix.MAXState.Services;
using Obritix.MAXState.Services.BussinessObjects;

namespace Obritix.MAXState
{
	public class StateManager
	{
		#region Public classes

		public enum ConnectionState
		{
			Undefined,
			Connected,
			Disconnected,
			Connecting,
			Disconnecting,
		}

		/// <summary>
		/// Состояния управляемого доступа.
		/// </summary>
		public enum AccessState
		{
			/// <summary>
			/// Не определено.
			/// </summary>
			Undefined,
			/// <summary>
			/// Доступ открыт.
			/// </summary>
			Enabled,
			/// <summary>
			/// Доступ закрыт.
			/// </summary>
			Disabled,
			/// <summary>
			/// Открывается доступ.
			/// </summary>
			Enabling,
			/// <summary>
			/// Закрывается доступ.
			/// </summary>
			Disabling,
		}

		#endregion


		#region Fields

		private static readonly ILog Logger = LogManager.GetLogger(typeof(StateManager).Name);

		/// <summary>
		/// Gives one file per account and calendar month, opened for appending: the directory, then
		/// the account id, then the year and month of the write time.
		/// </summary>
		private const string cFmtStateLogPath = @"{0}\#{1}-MAXState-{2:yyyy-MM}.stat";
		/// <summary>
		/// Writes one tab-separated row per subnet: timestamp, subnet name, then three traffic
		/// figures with two decimals, in the order of the header columns.
		/// </summary>
		private const string cFmtStateLine = "{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2:F2}\t{3:F2}\t{4:F2}";
		private const string cStateHeaderLine = "Дата\tПодсеть\tВнутренний, МБ\tВнешний, МБ\tИсходящий, МБ";
		/// <summary>
		/// Таймаут смены статуса.
		/// </summary>
		private const int cChangeStateTimeout = 5 * 60 * 1000;	// 5 мин.
		/// <summary>
		/// Таймаут проверки доступа.
		/// </summary>
		private const int cCheckAccessTimeout = 10 * 1000;		// 10 с.
		/// <summary>
		/// Delay before each retry after a failed reconnect; the first reconnect after a refresh
		/// failure starts with no delay.
		/// </summary>
		private const int cMillisecondsReconnect = 60 * 1000;	// 60 с.

		/// <summary>
		/// Провайдер учетной записи MAXnet.
		/// </summary>
		private AccountServiceProvider _prAccount;
		/// <summary>
		/// Провайдер сервиса управления доступом.
		/// </summary>
		private AccessServiceProvider _prAccess;

		/// <summary>
		/// Период авто-обновления в секундах.
		/// </summary>
		private uint _secondsRefreshPeriod;
		/// <summary>
		/// ID учетной записи MAXnet.
		/// </summary>
		private uint _accountId;
		/// <summary>
		/// Пароль учетной записи MAXnet.
		/// </summary>
		private SecureString _accountPassword;
		/// <summary>
		/// Пароль управления доступом в Интернет.
		/// </summary>
		private SecureString _accessPassword;
		/// <summary>
		/// Объект для ожидаения останова.
		/// </summary>
		private ManualResetEvent _shutdown = new ManualResetEvent(false);
		/// <summary>
		/// Поток обновления информации.
		/// </summary>
		private Thread _thRefresh;

		/// <summary>
		/// The last computed access state; it is written only through State, so every change is
		/// logged and announced.
		/// </summary>
		private AccessState _state;
		private ConnectionState _connection;

		/// <summary>
		/// Информация по учетной записи MAXnet.
		/// </summary>
		private IAccountService _accountInfo;

		/// <summary>
		/// Passed to the next login for reuse, and replaced from the account service after each
		/// login and refresh.
		/// </summary>
		private SessionObject _session;
		
		/// <summary>
		/// Информация по управлению доступом.
		/// </summary>
		private IAccessService _accessInfo;
		/// <summary>
		/// Детектор состояния подключения к Интернет.
		/// </summary>
		private ConnectionDetector _detector = new ConnectionDetector();

		/// <summary>
		/// Serialises login, refresh, access changes and teardown; Monitor is reentrant, so
		/// ControlAccess can call Refresh while it holds this lock.
		/// </summary>
		private object _syncObj = new object();
		/// <summary>
		/// Set by ControlSaveState; SaveState writes nothing until it is true.
		/// </summary>
		bool _enableSaveState;
		string _saveStateDir;
		#endregion


		#region Public members

		public AccessState State
		{
			get { return _state; }
			// Logs only real changes but raises PropertyChanged on every assignment, so listeners
			// also see repeated values.
			private set
			{
				AccessState oldState = _state;
				_state = value;
				if (oldState != _state)
				{
					Logger.InfoFormat("AccessState changed: {0} -> {1}", oldState, _state);
				}
				OnPropertyChanged("State");
			}
		}

		public ConnectionState Connection
		{
			get
			{
				return _connection;
			}
			// As with State, only real changes are logged, but every assignment is announced.
			private set
			{
				ConnectionState oldState = _connection;
				_connection = value;
				if (oldState != _connection)
				{
					Logger.InfoFormat("Connection changed: {0} -> {1}", oldState, _connection);
				}
				OnPropertyChanged("Connection");
			}
		}

		public IAccountService AccountInfo
		{
			get { return _accountInfo; }
			// Notifies even when set to null, which Connect and Disconnect use to clear what
			// listeners show.
			private set { _accountInfo = value;  OnPropertyChanged("AccountInfo"); }
		}

		public SessionObject Session
		{
			get { return _session; }
		}

		/// <summary>
		/// Null until the access service login has succeeded.
		/// </summary>
		public IPAddress AccessIP
		{
			get
			{
				if (_accessInfo == null)
					return null;
				return _accessInfo.IP;
			}
		}

		/// <summary>
		/// True only when the access IP lies inside one of the account's Direct subnets.
		/// </summary>
		public bool CanControlAccess
		{
			get { return AccessSubnet != null; }
		}

		public SubnetEntity AccessSubnet
		{
			get
			{
				if (_accessInfo == null)
					return null;
				return GetSubnetByIP(_accessInfo.IP);
			}
		}

		#endregion


		#region Events

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Handlers run synchronously on the calling thread, which may be the refresh thread or a
		/// thread-pool thread.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion


		#region Public methods

		/// <summary>
		/// Both providers are required; session may carry an earlier login for Login to reuse.
		/// </summary>
		public StateManager(AccountServiceProvider prAccount, AccessServiceProvider prAccess, SessionObject session)
		{
			if (prAccount == null) throw new ArgumentNullException("prAccount");
			if (prAccess == null) throw new ArgumentNullException("prAccess");

			_prAccount = prAccount;
			_prAccess = prAccess;
			_session = session;
		}

		public void ControlSaveState(bool enable, string directory)
		{
			Logger.InfoFormat("ControlSaveState - {0}, {1}", enable, directory);
			// The directory string is itself a format pattern filled with the current time, so a
			// {0:...} placeholder picks a dated folder; the folder is created even when enable is
			// false.
			_saveStateDir = String.Format(directory, DateTime.Now);
			if (!Directory.Exists(_saveStateDir))
			{
				Directory.CreateDirectory(_saveStateDir);
			}
			_enableSaveState = enable;
		}

		private void SaveState()
		{
			// Nothing is written before a successful account login or while logging is off.
			if (_accountInfo == null || !_enableSaveState)
				return;

			string saveLogPath = String.Format(cFmtStateLogPath, _saveStateDir, _accountInfo.Account.Id, DateTime.Now);
			Logger.Info(">SaveState - " + saveLogPath);

			// The header goes only into a newly created file; an existing file is appended to.
			bool newFile = !File.Exists(saveLogPath);
			using (TextWriter w = new StreamWriter(saveLogPath, true, Encoding.UTF8))
			{
				if (newFile)
				{
					w.WriteLine(cStateHeaderLine);
				}
				DateTime dt = DateTime.Now;
				foreach (SubnetEntity subnet in _accountInfo.Direct)
				{
					// double.MinValue marks a missing figure: total falls back to internal
					// traffic, and outgoing falls back to 0.
					w.WriteLine(String.Format(cFmtStateLine, dt, subnet.Name,
						subnet.TotalTraffic != double.MinValue ? subnet.TotalTraffic : subnet.InternalTraffic,
						subnet.ExternalTraffic,
						subnet.OutgoingTraffic != double.MinValue ? subnet.OutgoingTraffic : 0)
					);
				}
			}
			Logger.Info("<SaveState");
		}

		/// <summary>
		/// Управлять доступом.
		/// </summary>
		/// <param name="enable">true - включить доступ, false - отключить.</param>
		public void ControlAccess(bool enable)
		{
			// Throws unless the access IP maps to a known subnet.
			if (!CanControlAccess)
				throw new InvalidOperationException("Can not control access.");

			Logger.InfoFormat(">ControlAccess: {0}", enable ? "Enable" : "Disable");
			try
			{
				// The transitional state is set first so CheckState later waits for the detector
				// to confirm the change.
				State = enable ? AccessState.Enabling : AccessState.Disabling;
				
				// The refresh thread is stopped before the lock is taken, so it cannot refresh or
				// wait in the middle of the change.
				StopRefresh();

				Monitor.Enter(_syncObj);

				_accessInfo.Enabled = enable;
			}
			catch (MAXStateException)
			{
				// A service failure is rethrown only while connected; after a disconnect it is
				// swallowed and the state is recomputed.
				if (_connection == ConnectionState.Connected)
					throw;
			}
			finally
			{
				try
				{
					// CheckState may block for up to five minutes polling the detector; Refresh
					// then re-reads both services on this thread, and the periodic thread restarts
					// only if still connected.
					CheckState();
					Refresh();
					if (_connection == ConnectionState.Connected)
						StartRefresh();
				}
				finally
				{
					Monitor.Exit(_syncObj);
				}
			}
			Logger.Debug("<ControlAccess");
		}

		/// <summary>
		/// Очистить сессию.
		/// </summary>
		public void ClearSession()
		{
			Logger.Warn("Clear Session.");
			// An empty id with a DateTime.MinValue expiry, so the next Login has no old session to
			// reuse.
			_session = new SessionObject("", DateTime.MinValue);
		}

		/// <summary>
		/// Подключиться к сервисам.
		/// </summary>
		/// <param name="accountId">ID учетной записи MAXnet.</param>
		/// <param name="accountPassword">Пароль учетной записи MAXnet.</param>
		/// <param name="accessPassword">Пароль управления доступом в Интернет.</param>
		/// <param name="secondsRefreshPeriod">Период авто-обновления в секундах.</param>
		public void Connect(uint accountId, SecureString accountPassword, SecureString accessPassword, uint secondsRefreshPeriod)
		{
			_secondsRefreshPeriod = secondsRefreshPeriod;
			Logger.Debug(">Connect");
			// A repeat call while connected only updates the stored period; a running refresh
			// thread keeps the interval it read at start-up until StartRefresh runs again.
			if (Connection == ConnectionState.Connected)
			{
				Logger.Debug("<Connect - already connected.");
				return;
			}

			// The credentials are kept so Reconnect can log in again without the caller.
			_accountId = accountId;
			_accountPassword = accountPassword;
			_accessPassword = accessPassword;
			Connection = ConnectionState.Connecting;
			lock (_syncObj)
			{
				// Old results are cleared before login so listeners see no stale data while it
				// runs.
				AccountInfo = null;
				SetAccessInfo(null);

				// Получение и проверка учетной записи.
				AccountInfo = _prAccount.Login(accountId, accountPassword, _session);
				SaveState();
				// Disconnect on another thread sets Disconnecting and aborts the providers, so
				// each blocking login is followed by this check, and the partial result is left
				// for Disconnect to clear.
				if (_connection == ConnectionState.Disconnecting)
					return;

				_session = AccountInfo.Session;
				Logger.Info("Session " + _session);
				Logger.InfoFormat("Login: AccountService Id - {0}", accountId);
				// Получение и проверка доступа.
				SetAccessInfo(_prAccess.Login(accessPassword));
				if (_connection == ConnectionState.Disconnecting)
					return;

				// Connected must be set before CheckState and StartRefresh, because both stop
				// early otherwise.
				Connection = ConnectionState.Connected;
				CheckState();
				StartRefresh();
				Logger.Debug("<Connect");
			}
		}

		/// <summary>
		/// Отключиться от сервисов.
		/// </summary>
		public void Disconnect()
		{
			Logger.Debug(">Disconnect");

			// Set before anything else so a Connect or CheckState in progress bails out at its
			// next connection check.
			Connection = ConnectionState.Disconnecting;

			// Прерываем обращения к узлам.
			_prAccount.Abort();
			_prAccess.Abort();

			// Stopping the refresh thread before locking lets a Refresh or WaitChangeState that
			// holds the lock end or be interrupted.
			StopRefresh();

			// The providers were aborted above, so a Login running under this lock can return and
			// release it.
			lock (_syncObj)
			{
				AccountInfo = null;
				SetAccessInfo(null);
				State = AccessState.Undefined;
				Connection = ConnectionState.Disconnected;
			}
			Logger.Debug("<Disconnect");
		}

		private void StartRefresh()
		{
			// Runs only while connected; the shutdown event is reset so the new thread's first
			// wait times out normally.
			if (_connection != ConnectionState.Connected)
				return;
			Logger.Debug(">StartRefresh");
			_shutdown.Reset();
			_thRefresh = new Thread(RefreshProc);
			_thRefresh.Start();
			Thread.Sleep(0);	// Что бы _thRefresh успел получить управление.
			Logger.Debug("<StartRefresh");
		}

		private void StopRefresh()
		{
			Logger.Debug(">StopRefresh");
			// Прерываем детектор состояния подключения.
			_detector.Abort();

			// Останов потока Refresh.
			_shutdown.Set();
			// Interrupt breaks the thread out of sleeps, waits and lock waits; if it has still not
			// ended within 2 s, it is aborted.
			if (_thRefresh != null)
			{
				_thRefresh.Interrupt();
				if (!_thRefresh.Join(2000))
				{
					_thRefresh.Abort();
					Logger.Warn("Refresh aborted.");
				}
				_thRefresh = null;
			}
			// Reset so a later StartRefresh or WaitChangeState does not find the stop signal still
			// set.
			_shutdown.Reset();
			Logger.Debug("<StopRefresh");
		}

		/// <summary>
		/// Получить запись подсети по IP.
		/// </summary>
		/// <param name="ip">IP, принадлежащий подсети.</param>
		/// <returns>Запись подсети.</returns>
		private SubnetEntity GetSubnetByIP(IPAddress ip)
		{
			// Returns the first Direct subnet, in list order, that has an address range containing
			// ip; null when either service is missing.
			if (_accountInfo == null || _accessInfo == null)
				return null;
			foreach (SubnetEntity subnet in _accountInfo.Direct)
			{
				foreach (SubnetAddress subnetAddress in subnet.AddressList)
				{
					if (IsSubnetIP(ip, subnetAddress))
					{
						return subnet;
					}
				}
			}
			return null;
		}

		private void CheckState()
		{
			if (_accessInfo == null)
			{
				State = AccessState.Undefined;
				return;
			}

			SubnetEntity accessSubnet = AccessSubnet;
			bool canControlAccess = CanControlAccess;
			Logger.InfoFormat("AccessService IP - {0}, Enabled - {1}, Subnet - {2}, CanControl - {3}",
					_accessInfo.IP, _accessInfo.Enabled, accessSubnet != null ? accessSubnet.Name : "<undefined>", canControlAccess);
			if (canControlAccess)
			{
				// Подсеть определена - можно управлять доступом.
				bool detect = _detector.Detect();
				// StopRefresh or Disconnect can cut Detect short; if no longer connected, the
				// result is ignored and State is left as it is.
				if (_connection != ConnectionState.Connected)
					return;
				Logger.InfoFormat("WebEnabled - {0}.", detect);
				// When the service flag and the observed reachability disagree, a change is taken
				// to be in progress and is waited for, up to cChangeStateTimeout.
				if (_accessInfo.Enabled != detect)
				{
					State = _accessInfo.Enabled ? AccessState.Enabling : AccessState.Disabling;
					WaitChangeState(cChangeStateTimeout);
				}
				else
				{
					State = detect ? AccessState.Enabled : AccessState.Disabled;
				}
			}
			else
			{
				// Подсеть не определена - управление доступом недоступно.
				State = _accessInfo.Enabled ? AccessState.Enabled : AccessState.Disabled;
			}
		}

		private void RefreshProc()
		{
			// With the default of 600 s, this gives 600000 ms between refreshes.
			int millisecondsRefreshPeriod = (int)_secondsRefreshPeriod * 1000;
			try
			{
				// WaitOne returns true only when StopRefresh sets the shutdown event, which ends
				// the loop; a timeout means the period has passed.
				while (!_shutdown.WaitOne(millisecondsRefreshPeriod, false))
				{
					Refresh();
				}
			}
			catch (ThreadInterruptedException)
			{
				Logger.Debug("Refresh interrupted.");
			}
		}

		/// <summary>
		/// Public so that callers and ControlAccess can refresh at once; it runs under the lock and
		/// does nothing unless connected.
		/// </summary>
		public void Refresh()
		{
			Logger.Debug(">Refresh");
			bool lockTaken = false;
			try
			{
				// lockTaken tells the finally block whether an Exit is owed, even if Enter is
				// interrupted.
				Monitor.Enter(_syncObj, ref lockTaken);
				if (Connection != ConnectionState.Connected)
				{
					Logger.Debug("Not connected.");
					return;
				}

				if (_accountInfo != null)
				{
					_accountInfo.Refresh();
					_session = _accountInfo.Session;
					Logger.Info("AccountInfo refreshed.");
					Logger.Info("Session " + _session);
					SaveState();
					OnPropertyChanged("AccountInfo");
				}
				if (_accessInfo != null)
				{
					_accessInfo.Refresh();
					Logger.Info("AccessInfo refreshed.");
				}
				CheckState();
				OnPropertyChanged("Refresh");
			}
			catch (MAXStateException e)
			{
				Logger.Warn("Refresh failed: " + e.Message);
				// Reconnect runs on a pool thread with zero delay because it calls Disconnect,
				// which stops and joins the refresh thread, and this method usually runs on that
				// thread.
				ThreadPool.QueueUserWorkItem(Reconnect, 0);
			}
			finally
			{
				Logger.Debug("<Refresh");
				if (lockTaken)
					Monitor.Exit(_syncObj);
			}
		}

		private void Reconnect(object state)
		{
			try
			{
				// state is the delay in milliseconds: 0 on the first attempt and 60000 on retries.
				int milliseconds = (int)state;
				Logger.InfoFormat(">Reconnect in {0} sec.", milliseconds / 1000);
				Disconnect();
				Thread.Sleep(milliseconds);
				Connect(_accountId, _accountPassword, _accessPassword, _secondsRefreshPeriod);
			}
			catch (MAXStateException e)
			{
				Logger.Warn("Reconnect failed: " + e.Message);
				// Each failed attempt schedules another after 60 s, so retries repeat every minute
				// until a Connect succeeds.
				ThreadPool.QueueUserWorkItem(Reconnect, cMillisecondsReconnect);
			}
			Logger.Info("<Reconnect");
		}

		#endregion


		#region Private methods

		/// <summary>
		/// IP-адрес принадлежит подсети?
		/// </summary>
		/// <param name="ip">IP-адрес.</param>
		/// <param name="subnetAddress">Адреса подсети.</param>
		/// <returns>true - принадлежит.</returns>
		private static bool IsSubnetIP(IPAddress ip, SubnetAddress subnetAddress)
		{
			byte[] ipSubnet = subnetAddress.IP.GetAddressBytes();
			byte[] maskSubnet = subnetAddress.Mask.GetAddressBytes();
			byte[] ipBytes = ip.GetAddressBytes();

			for (int i = ipSubnet.Length - 1; i >= 0; --i)
			{
				if ((ipBytes[i] & maskSubnet[i]) != ipSubnet[i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// Задать информацию об управлении доступом.
		/// </summary>
		/// <param name="accessInfo">Информация об управлении доступом.</param>
		private void SetAccessInfo(IAccessService accessInfo)
		{
			// The three computed properties depend on the access info, so each gets its own change
			// notification.
			_accessInfo = accessInfo;
			OnPropertyChanged("AccessSubnet");
			OnPropertyChanged("AccessIP");
			OnPropertyChanged("CanControlAccess");
		}

		/// <summary>
		/// Ожидать изменения состояния подключения.
		/// </summary>
		/// <param name="millisecondsTimeout">Таймаут смены статуса.</param>
		/// <returns>true - если подключение установлено.</returns>
		private bool WaitChangeState(int millisecondsTimeout)
		{
			Logger.Info(">WaitChangeState");
			// Polls the detector every cCheckAccessTimeout (10 s) until it confirms the
			// transitional State, the shutdown event fires or the timeout passes; a five-minute
			// timeout allows about 30 polls.
			DateTime start = DateTime.Now;
			bool detect;
			while (true)
			{
				detect = _detector.Detect();

				if (detect && _state == AccessState.Enabling)
				{
					State = AccessState.Enabled;
					break;
				}
				if (!detect && _state == AccessState.Disabling)
				{
					State = AccessState.Disabled;
					break;
				}

				// Serves as both the poll interval and the stop signal, so StopRefresh ends the
				// wait within one call.
				if (_shutdown.WaitOne(cCheckAccessTimeout, false))
				{
					Logger.Warn("WaitChangeState - aborted.");
					break;
				}

				TimeSpan elapsed = DateTime.Now - start;
				// With Timeout.Infinite the loop never ends here; otherwise it stops once the elapsed
				// time reaches the timeout, checked only after a full poll wait.
				if (millisecondsTimeout != Timeout.Infinite && elapsed.TotalMilliseconds < millisecondsTimeout)
					continue;

				if (millisecondsTimeout != Timeout.Infinite)
					break;
			}

			// True when the final State agrees with the last detection; for example, if Enabling
			// timed out while detection stayed false, the result is false.
			bool retVal = detect ? State == AccessState.Enabled : State == AccessState.Disabled;
			Logger.InfoFormat("<WaitChangeState - {0}.", retVal);
			return retVal;
		}

		#endregion
	}
}
