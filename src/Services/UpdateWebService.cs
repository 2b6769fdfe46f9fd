/*
 * Reads the publish info once, in the constructor: a GET to the configured update URI with a
 * 30-second timeout, then XML deserialization into PublishInfo, exposed through Info. Network
 * errors, malformed XML, and a result with an unparseable Version or an empty Url all become
 * MAXStateException, so a constructed instance always has usable Version and Url values.
 */
namespace Obritix.MAXState.Services
{
	using System;
	using System.IO;
	using System.Net;
	using System.Xml.Serialization;
	using log4net;
	using Obritix.MAXState.Publish;

	/// <summary>
	/// Provide publish info from the update web-service.
	/// </summary>
	class UpdateWebService : IUpdateService
	{
		/// <summary> request timeout </summary>
		private const int cTimeout = 30000;
		private static readonly ILog Logger = LogManager.GetLogger(typeof(UpdateWebService).Name);
		private static readonly Uri _uriPublish = new Uri(Properties.Settings.Default.UpdateServiceUri);

		private PublishInfo _info;

		/// <summary>
		/// Initializes a new instance of the <see cref="UpdateWebService"/> class and reads the publish info.
		/// </summary>
		public UpdateWebService(IWebPage servicePage)
		{
			if (servicePage == null)
			{
				throw new ArgumentNullException("servicePage");
			}
			Logger.Debug(">Read publish info");
			try
			{
				string content = servicePage.Get(_uriPublish, cTimeout);
				// XmlSerializer reports bad or mismatched XML as InvalidOperationException, which
				// the second catch reports as a format error.
				_info = (PublishInfo)new XmlSerializer(typeof(PublishInfo)).Deserialize(new StringReader(content));
			}
			catch (WebException ex)
			{
				throw new MAXStateException("UpdateService failed: " + ex.Message, ex);
			}
			catch (InvalidOperationException ex)
			{
				throw new MAXStateException("UpdateService - publish info format failed: " + ex.Message, ex);
			}
			Version version;
			// The parsed version is only a check and is discarded: "1.2.3" passes, "1.2-beta"
			// fails.
			if (!Version.TryParse(_info.Version, out version) || string.IsNullOrEmpty(_info.Url))
			{
				throw new MAXStateException("UpdateService - publish info incomplete.");
			}
			Logger.Debug("<Read publish info");
		}

		public PublishInfo Info { get { return _info; } }
	}
}
