/*
 * Logs in to an account web page, scrapes account, balance and subnet data from the returned HTML,
 * and serves it through IAccountService. The constructor first tries to reuse a stored session by
 * setting a cookie and refreshing, and then calls _Login. Both _Login and Refresh post a form
 * through the injected IWebPage, store the HTML in _servicePageContent and call ParseContent.
 * ParseContent rebuilds every cached entity and reads the session id back from the page cookies.
 * Failures surface as MAXStateException.
 */
namespace Obritix.MAXState.Services
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Net;
	using System.Runtime.InteropServices;
	using System.Security;
	using System.Text.RegularExpressions;
	using System.Xml;
	using System.Xml.XPath;
	using log4net;
	using Sgml;
	using BussinessObjects;

	/// <summary>
	/// Provide info from service web page.
	/// </summary>
	class AccountWebService : IAccountService
	{
		#region Private Fields

		/// <summary> Session cookie name </summary>
		private const string cSessionCookieName = "data";

		/// <summary> request timeout </summary>
		private const int cTimeout = 30000;

		/// <summary>
		/// Substring looked for in a MAXStateException message; when present, the constructor
		/// treats a failed refresh as an expired session and logs in again instead of rethrowing.
		/// </summary>
		private const string _cErrSessionExpired = "Вы слишком долго не работали с системой";

		/// <summary>
		/// Captures the signed decimal before the currency word, e.g. "-12.50 Рублей" gives group 1
		/// "-12.50".
		/// </summary>
		private const string _regexBalance = @"(-?\d+\.\d+)\sРублей";

		/// <summary>
		/// Same shape as the balance pattern, accepting either spelling of the megabyte unit, e.g.
		/// "1024.75 Mb" gives "1024.75".
		/// </summary>
		private const string _regexTraffic = @"(-?\d+\.\d+)\s(Мб|Mb)";

		/// <summary>
		/// Pulls the session id from a cookie value built as
		/// "sid&amp;{id}&amp;login&amp;{account}", e.g. "sid&amp;ABC&amp;login&amp;7" gives "ABC".
		/// </summary>
		private const string _regexSessionId = @"sid&([^&]*)&";

		/// <summary> Can not find element means login error happens </summary>
		private const string _xpLoginFail = @"//table/tr/td[@bgcolor='#efefef'][.=""Для просмотра статистики введите:""]";

		/// <summary> Login fail reason </summary>
		private const string _xpLoginFailTitle = @"(//table/tr/td[@bgcolor='#efefef'])[3]";

		/// <summary> Login fail reason </summary>
		private const string _xpLoginFailMsg = @"(./tr/td)[2]";

		/// <summary>
		/// Bold text in the login form whose value must parse to the configured account id.
		/// </summary>
		private const string _xpLoginAccountId = @"//form[@action='index.cgi']/table/tr/td/b";

		private const string _xpBalance = @"//tr/td[.=""Баланс Вашего счета:""]/following-sibling::*[1]";

		/// <summary>
		/// Walks four ancestors up from the dedicated-channel heading to reach the container that
		/// holds every subnet block.
		/// </summary>
		private const string _xpDirect = @"//table/tr/td/center/b[.=""Выделенный канал.""]/ancestor::*[4]";

		private const string _xpSubnetName = @"//table/tr/td[.=""Подсеть:""]/following-sibling::*[1]/b";

		/// <summary>
		/// Relative to a subnet row, so it only works after the navigator has been moved onto that
		/// row.
		/// </summary>
		private const string _xpSubnetState = @"./td/following-sibling::*[1]";

		private const string _xpSubnetAddress = @"./td/following-sibling::*[1]";

		/// <summary>
		/// Takes the fourth cell after the label cell; every row that matches is summed.
		/// </summary>
		private const string _xpSubnetExternalTraffic = @"./td/table/tr/td[.=""внешний""]/following-sibling::*[3]";

		private const string _xpSubnetInternalTraffic = @"./td/table/tr/td[.=""внутренний""]/following-sibling::*[3]";

		private const string _xpSubnetTotalTraffic = @"./td/table/tr/td[.=""общий""]/following-sibling::*[3]";

		private const string _xpSubnetOutgoingTraffic = @"./td/following-sibling::*[1]";

		/// <summary>
		/// Shared by all instances and named after the class.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(AccountWebService).Name);

		/// <summary>
		/// Read once from settings when the type is first used; every Post goes to this address.
		/// </summary>
		private static readonly Uri _uriIndex = new Uri(Properties.Settings.Default.AccountServiceUri);

		private uint _accountId;

		private SecureString _password;

		/// <summary>
		/// Performs the HTTP requests and holds the cookies the session depends on.
		/// </summary>
		private IWebPage _servicePage;

		/// <summary> contain last request answer </summary>
		private string _servicePageContent = string.Empty;

		/// <summary> Account info </summary>
		private AccountEntity _account;

		/// <summary> Account balance </summary>
		private BalanceEntity _balance;

		/// <summary> Session info </summary>
		private SessionObject _session;

		/// <summary> Account direct subnets' information </summary>
		private List<SubnetEntity> _direct = new List<SubnetEntity>();

		/// <summary>
		/// Filled together with _direct and rebuilt on each parse, so lookups never see subnets
		/// from an earlier page.
		/// </summary>
		private Dictionary<string, SubnetEntity> _mapName2Subnet = new Dictionary<string, SubnetEntity>();

		#endregion Private Fields

		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AccountWebService"/> class.
		/// </summary>
		/// <param name="servicePage"></param>
		/// <param name="accountId"></param>
		/// <param name="password"></param>
		/// <param name="session"></param>
		public AccountWebService(IWebPage servicePage, uint accountId, SecureString password, SessionObject session)
		{
			// The page is used unconditionally below, so a null page fails before any request is
			// made.
			if (servicePage == null)
			{
				throw new ArgumentNullException("servicePage");
			}

			this._servicePage = servicePage;
			// A missing session is replaced by an empty one with DateTime.MinValue, which makes
			// the reuse check below fail.
			this._session = session == null ? new SessionObject(string.Empty, DateTime.MinValue) : session;
			this._accountId = accountId;
			this._password = password;
			string cookieValue;
			if (_session.Expires > DateTime.Now && _session.Id != string.Empty)
			{
				Logger.Info("Session not expired, refresh info.");
				// Rebuilds the cookie value in the form _regexSessionId later reads back.
				cookieValue = "sid&" + _session.Id + "&login&" + accountId;
				Cookie cookie = new Cookie(cSessionCookieName, cookieValue, "/cgi-bin/", _uriIndex.Host);
				this._servicePage.Cookies.Add(cookie);
				try
				{
					this.Refresh();
				}
				catch (MAXStateException ex)
				{
					// Only a session-expired message is swallowed; any other parse or login
					// failure propagates to the caller.
					if (ex.Message.IndexOf(_cErrSessionExpired) == -1)
					{
						throw;
					}
					this._session = new SessionObject(String.Empty, DateTime.MinValue);
					Logger.Warn("Session expired - relogin.");
				}
			}
			// Runs in every case, including after the refresh above succeeded.
			this._Login();
		}

		#endregion Public Constructors

		#region Public Properties

		/// <summary>
		/// Gets session info
		/// </summary>
		public SessionObject Session { get { return _session; } }

		/// <summary>
		/// Gets information about account flag and balance
		/// </summary>
		public AccountEntity Account { get { return _account; } }

		/// <summary>
		/// Gets account balance
		/// </summary>
		public BalanceEntity Balance { get { return _balance; } }

		/// <summary>
		/// Gets account direct subnets' information
		/// </summary>
		public SubnetEntity[] Direct { get { return _direct.ToArray(); } }

		/// <summary>
		/// Gets date and time, when refresh happens.
		/// </summary>
		public DateTime LastRefresh { get { return _servicePage.LastRequested; } }

		/// <summary>
		/// Get subnet by name if it exists, null otherwise.
		/// </summary>
		/// <param name="name">Subnet name</param>
		/// <returns>SubnetEntity</returns>
		public SubnetEntity GetSubnetByName(string name)
		{
			// Dictionary lookups throw on a null key, so null is answered directly.
			if (name == null)
			{
				return null;
			}
			SubnetEntity subnet;
			if (this._mapName2Subnet.TryGetValue(name, out subnet))
			{
				return subnet;
			}
			return null;
		}

		#endregion Public Properties

		#region Private Methods

		/// <summary>
		/// Get some information form _servicePageContent
		/// </summary>
		private void ParseContent()
		{
			Regex regexSessionId;
			Match matchSessionId;

			// SgmlReader turns loose HTML into well-formed XML so that XPath can be run on it.
			SgmlReader sgmlReader = new SgmlReader();
			sgmlReader.DocType = "HTML";
			sgmlReader.InputStream = new StringReader(this._servicePageContent);

			XmlDocument doc = new XmlDocument();
			doc.Load(sgmlReader);

			XPathNavigator docNav = doc.CreateNavigator();
			// The login prompt cell appears only when the page asks for credentials, so finding it
			// means the login or session failed.
			XPathNavigator node = docNav.SelectSingleNode(_xpLoginFail);
			if (node != null)
			{
				XPathNodeIterator nodeIterator = docNav.Select(_xpLoginFailTitle);
				string loginFailValue = "?";
				if (nodeIterator.Count > 0 && nodeIterator.MoveNext())
				{
					// The shared navigator is moved from the title cell up two levels to its
					// table, and the message is read from the second cell there; "?" remains when
					// nothing matches.
					docNav.MoveTo(nodeIterator.Current);
					docNav.MoveToParent();
					docNav.MoveToParent();
					node = docNav.SelectSingleNode(_xpLoginFailMsg);
					if (node != null && node.ValueType == typeof(string))
					{
						loginFailValue = node.TypedValue.ToString();
					}
				}
				throw new MAXStateException("AccountService login failed: " + loginFailValue);
			}

			node = docNav.SelectSingleNode(_xpLoginAccountId);
			if (node == null)
			{
				throw new MAXStateException("AccountService - account info not found.");
			}

			int gotAccountId;
			if (!Int32.TryParse(node.TypedValue.ToString(), out gotAccountId))
			{
				throw new MAXStateException("AccountService - parse accountId string failed.");
			}
			// A page for another account is rejected even if it parsed correctly.
			if (gotAccountId != this._accountId)
			{
				throw new MAXStateException("AccountService - accountId does not match.");
			}
			this._account = new AccountEntity(this._accountId);

			XPathNodeIterator iterator = docNav.Select(_xpBalance);
			if (iterator.Count == 0)
			{
				throw new MAXStateException("AccountService - balance info not found.");
			}
			// Only the first matching balance cell is used.
			iterator.MoveNext();
			double balanceRubles = ParseDouble(iterator.Current.TypedValue.ToString(), _regexBalance, "balance");
			this._balance = new BalanceEntity(balanceRubles);

			// New collections replace the old ones, so a page without a subnet block leaves both
			// empty.
			this._direct = new List<SubnetEntity>();
			this._mapName2Subnet = new Dictionary<string, SubnetEntity>();
			node = docNav.SelectSingleNode(_xpDirect);
			if (node != null)
			{
				iterator = node.Select(_xpSubnetName);
				while (iterator.MoveNext())
				{
					bool enabled = false;
					double internalTraffic = 0.0;
					double externalTraffic = 0.0;
					// MinValue marks total and outgoing traffic as absent when their rows are
					// missing; internal and external start at zero and are sums.
					double totalTraffic = double.MinValue;
					double outgoingTraffic = double.MinValue;
					// Stays null unless an address row is found.
					List<SubnetAddress> addressSpace = null;

					string name = iterator.Current.TypedValue.ToString();

					// Moves from the bold name up to its row, then scans sibling rows until the
					// row containing the settings and detail links, which ends this subnet's
					// block.
					node.MoveTo(iterator.Current);
					node.MoveToParent();
					node.MoveToParent();
					while (node.MoveToNext())
					{
						string nodeValue = node.TypedValue.ToString();
						if (nodeValue.Contains("Настройки | Детализация"))
						{
							break;
						}

						if (nodeValue.Contains("Статус:"))
						{
							XPathNavigator stateNode = node.SelectSingleNode(_xpSubnetState);
							enabled = (stateNode.TypedValue.ToString() == "Активен");
						}
						else if (nodeValue.Contains("Адресное пространство:"))
						{
							string addresses = node.SelectSingleNode(_xpSubnetAddress).InnerXml;
							addressSpace = new List<SubnetAddress>();
							string[] addressLines = addresses.Split(new string[] { "<br />" }, StringSplitOptions.RemoveEmptyEntries);
							foreach (var addressLine in addressLines)
							{
								string[] adr = addressLine.Split('/', ' ');
								if (adr.Length >= 2)
								{
									addressSpace.Add(new SubnetAddress(IPAddress.Parse(adr[0]), Utils.MaskToIPAddress(byte.Parse(adr[1]))));
								}
							}
						}
						else if (nodeValue.Contains("Класс"))
						{
							XPathNodeIterator iteratorTraffic = node.Select(_xpSubnetInternalTraffic);
							while (iteratorTraffic.MoveNext())
							{
								internalTraffic += ParseDouble(iteratorTraffic.Current.TypedValue.ToString(), _regexTraffic, "internal traffic");
							}

							iteratorTraffic = node.Select(_xpSubnetExternalTraffic);
							while (iteratorTraffic.MoveNext())
							{
								externalTraffic += ParseDouble(iteratorTraffic.Current.TypedValue.ToString(), _regexTraffic, "external traffic");
							}

							iteratorTraffic = node.Select(_xpSubnetTotalTraffic);
							// Only the first matching total cell is parsed, unlike internal and
							// external traffic, which are summed.
							if (iteratorTraffic.Count > 0)
							{
								totalTraffic = ParseDouble(node.SelectSingleNode(_xpSubnetTotalTraffic).TypedValue.ToString(), _regexTraffic, "total traffic");
							}
						}
						else if (nodeValue.Contains("Исходящий трафик:"))
						{
							outgoingTraffic = ParseDouble(node.SelectSingleNode(_xpSubnetOutgoingTraffic).TypedValue.ToString(), _regexTraffic, "outgoing traffic");
						}
					}
					{
						SubnetEntity subnet = new SubnetEntity(name, enabled, addressSpace, internalTraffic, externalTraffic, outgoingTraffic, totalTraffic);
						this._direct.Add(subnet);
						// A repeated name overwrites the map entry, but both subnets stay in
						// _direct.
						this._mapName2Subnet[subnet.Name] = subnet;
					}
				}
			}
			// Only the first cookie with the session name is examined; without a regex match the
			// previous session is kept.
			foreach (Cookie current in this._servicePage.Cookies)
			{
				if (current.Name == AccountWebService.cSessionCookieName)
				{
					regexSessionId = new Regex(_regexSessionId);
					matchSessionId = regexSessionId.Match(current.Value);
					if (!matchSessionId.Success)
					{
						break;
					}
					// The cookie's expiry becomes the session expiry, which the constructor
					// compares with DateTime.Now on the next start.
					this._session = new SessionObject(matchSessionId.Groups[1].Value, current.Expires);
					break;
				}
			}
		}

		/// <summary>
		/// convert string to double
		/// </summary>
		/// <param name="value"></param>
		/// <param name="regex"></param>
		/// <param name="comment"></param>
		/// <returns></returns>
		private double ParseDouble(string value, string regex, string comment)
		{
			// en-US makes "." the decimal separator whatever the machine culture.
			CultureInfo enCulture = new CultureInfo("en-US");
			double parsedValue;

			Regex regexValue = new Regex(regex);
			Match matchValue = regexValue.Match(value);

			// A missing pattern and an unparsable number give different messages, both naming the
			// value through the comment argument.
			if (!matchValue.Success)
			{
				throw new MAXStateException("AccountService - get " + comment + " string failed.");
			}
			if (!double.TryParse(matchValue.Groups[1].Value, NumberStyles.Float, enCulture, out parsedValue))
			{
				throw new MAXStateException("AccountService - parse " + comment + " string failed.");
			}

			return parsedValue;
		}

		/// <summary>
		/// Login to service web page and get available information.
		/// </summary>
		private void _Login()
		{
			Logger.Debug(">Login - AccountId: " + this._accountId);
			IntPtr tmpPassword = IntPtr.Zero;
			try
			{
				// The password is copied to an unmanaged BSTR only for as long as the form is
				// built, and that copy is zeroed and freed in finally.
				tmpPassword = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(this._password);
				Dictionary<string, string> formData = new Dictionary<string, string>()
				{
					{ "username", this._accountId.ToString() },
					{ "password", System.Runtime.InteropServices.Marshal.PtrToStringUni(tmpPassword) },
					{ "action", "login" }
				};

				this._servicePageContent = this._servicePage.Post(_uriIndex, formData, cTimeout);
				this.ParseContent();
				// When the page after login has no subnet block, a reload request is posted to
				// fetch it.
				if (this._direct.Count == 0)
				{
					this.Refresh();
				}
			}
			catch (WebException ex)
			{
				throw new MAXStateException("AccountService login failed: " + ex.Message, ex);
			}
			finally
			{
				if (tmpPassword != IntPtr.Zero)
				{
					Marshal.ZeroFreeBSTR(tmpPassword);
				}
			}
			Logger.Debug("<Login");
		}

		#endregion Private Methods

		#region Public Methods

		/// <summary>
		/// Refresh information about account flags, balance and subnets' traffics
		/// </summary>
		public void Refresh()
		{
			Logger.Debug(">Refresh");
			try
			{
				// Fixed form values posted to reload the statistics page with the existing
				// cookies.
				Dictionary<string, string> formData = new Dictionary<string, string>()
				{
					{ "action", "reload" },
					{ "menu2", "1" },
					{ "menu2_2", "1" }
				};

				this._servicePageContent = this._servicePage.Post(_uriIndex, formData, cTimeout);
				this.ParseContent();
			}
			catch (WebException ex)
			{
				throw new MAXStateException("AccountService refresh failed: " + ex.Message, ex);
			}
			Logger.Debug("<Refresh");
		}

		/// <summary>
		/// logout
		/// </summary>
		public void Logout()
		{
			Logger.Debug(">Logout");
			try
			{
				// Only aborts the pending request on the page object; no logout form is posted.
				this._servicePage.Abort();
			}
			catch (WebException ex)
			{
				throw new MAXStateException("AccountService logout failed: " + ex.Message, ex);
			}
			Logger.Debug("<Logout");
		}

		#endregion Public Methods
	}

	/// <summary>
	/// Provide account information.
	/// </summary>
	public interface IAccountService
	{
		#region Public Properties

		/// <summary>
		/// Gets session info
		/// </summary>
		SessionObject Session { get; }

		/// <summary>
		/// Gets information about account flag and balance
		/// </summary>
		AccountEntity Account { get; }

		/// <summary>
		/// Gets account balance
		/// </summary>
		BalanceEntity Balance { get; }

		/// <summary>
		/// Gets account direct subnets' information
		/// </summary>
		SubnetEntity[] Direct { get; }

		/// <summary>
		/// Gets date and time, when refresh happens.
		/// </summary>
		DateTime LastRefresh { get; }

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Get subnet by name if it exists, null otherwise.
		/// </summary>
		/// <param name="name">Subnet name</param>
		/// <returns>SubnetEntity</returns>
		SubnetEntity GetSubnetByName(string name);

		/// <summary>
		/// Refresh information about account flags, balance and subnets' traffics
		/// </summary>
		void Refresh();

		/// <summary>
		/// logout
		/// </summary>
		void Logout();

		#endregion Public Methods
	}
}
