namespace Obritix.MAXState.Services
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Runtime.InteropServices;
	using System.Security;
	using System.Text.RegularExpressions;
	using log4net;

	/// <summary>
	/// Provide access info from service web page.
	/// </summary>
	class AccessWebService : IAccessService
	{
		#region Private Fields

		/// <summary> request timeout </summary>
		private const int cTimeout = 30000;
		private const string _cEnabled = "открыт";
		private const string _regexIP = @"Ваш IP-адрес:\s*<b>([^<]*)</b>";
		private const string _regexEnabled = @"Доступ в Интернет:\s*<b>([^<]*)</b>";
		private const string _regexError = @"<p class=""error"">([^<]*)</p>";

		private static readonly ILog Logger = LogManager.GetLogger(typeof(AccessWebService).Name);
		private static readonly Uri _uriAccess = new Uri(Properties.Settings.Default.AccessServiceUri);

		private IWebPage _servicePage;
		private SecureString _password;
		private IPAddress _ip;
		private bool _enabled;

		#endregion Private Fields

		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AccessWebService"/> class and logs in.
		/// </summary>
		public AccessWebService(IWebPage servicePage, SecureString password)
		{
			if (servicePage == null)
			{
				throw new ArgumentNullException("servicePage");
			}
			this._servicePage = servicePage;
			this._password = password;
			this._Post("login");
		}

		#endregion Public Constructors

		#region Public Properties

		/// <summary>
		/// Gets this computer IP
		/// </summary>
		public IPAddress IP { get { return _ip; } }

		/// <summary>
		/// Gets or sets whether access is enabled; setting posts the change and reads the result back.
		/// </summary>
		public bool Enabled
		{
			get { return _enabled; }
			set { this._Post(value ? "enable" : "disable"); }
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Refresh this computer IP and access state.
		/// </summary>
		public void Refresh()
		{
			this._Post("refresh");
		}

		/// <summary>
		/// logout
		/// </summary>
		public void Logout()
		{
			Logger.Debug(">Logout");
			try
			{
				// Logout only aborts the current request; no logout form is sent to the server.
				this._servicePage.Abort();
			}
			catch (WebException ex)
			{
				throw new MAXStateException("AccessService logout failed: " + ex.Message, ex);
			}
			Logger.Debug("<Logout");
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Post the password with an action and read the IP and access state from the answer.
		/// </summary>
		private void _Post(string action)
		{
			Logger.Debug(">Post - " + action);
			IntPtr tmpPassword = IntPtr.Zero;
			try
			{
				tmpPassword = Marshal.SecureStringToBSTR(this._password);
				Dictionary<string, string> formData = new Dictionary<string, string>()
				{
					{ "password", Marshal.PtrToStringUni(tmpPassword) },
					{ "action", action }
				};
				this.ParseContent(this._servicePage.Post(_uriAccess, formData, cTimeout));
			}
			catch (WebException ex)
			{
				throw new MAXStateException("AccessService " + action + " failed: " + ex.Message, ex);
			}
			finally
			{
				if (tmpPassword != IntPtr.Zero)
				{
					Marshal.ZeroFreeBSTR(tmpPassword);
				}
			}
			Logger.Debug("<Post");
		}

		private void ParseContent(string content)
		{
			Match match = Regex.Match(content, _regexError);
			if (match.Success)
			{
				throw new MAXStateException("AccessService login failed: " + match.Groups[1].Value);
			}
			match = Regex.Match(content, _regexIP);
			IPAddress ip;
			if (!match.Success || !IPAddress.TryParse(match.Groups[1].Value, out ip))
			{
				throw new MAXStateException("AccessService - IP not found.");
			}
			Match matchEnabled = Regex.Match(content, _regexEnabled);
			if (!matchEnabled.Success)
			{
				throw new MAXStateException("AccessService - access state not found.");
			}
			this._ip = ip;
			this._enabled = matchEnabled.Groups[1].Value == _cEnabled;
		}

		#endregion Private Methods
	}
}
