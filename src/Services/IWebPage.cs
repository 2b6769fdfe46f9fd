namespace Obritix.MAXState.Services
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using log4net;

	/// <summary>
	/// Provide simple web-page methods - Get/Post/Cookies
	/// </summary>
	public interface IWebPage
	{
		#region Public Properties

		/// <summary>
		/// Gets or sets request cookies.
		/// </summary>
		CookieCollection Cookies { get; set; }

		/// <summary>
		/// Gets web-page last request time.
		/// </summary>
		DateTime LastRequested { get; }

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Abort current request.
		/// </summary>
		void Abort();

		/// <summary>
		/// Get value from web page.
		/// </summary>
		/// <param name="page">web page address.</param>
		/// <param name="millisecondsTimeout">timeout in millisec</param>
		/// <returns>requested value as string</returns>
		string Get(Uri page, int millisecondsTimeout);

		/// <summary>
		/// Send form parameters to web page and get response value.
		/// </summary>
		/// <param name="page">web page address.</param>
		/// <param name="data">form data</param>
		/// <param name="millisecondsTimeout">timeout in millisec</param>
		/// <returns>response as string</returns>
		string Post(Uri page, IDictionary<string, string> data, int millisecondsTimeout);

		#endregion Public Methods
	}
}
