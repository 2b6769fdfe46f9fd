/*
 * Holds a published update's version string and URL as an XML-serializable object whose root
 * element is MAXState; the parameterless constructor lets XmlSerializer create it before filling
 * the properties.
 */
using System;
using System.Xml.Serialization;

namespace Obritix.MAXState.Publish
{
	/// <summary>
	/// Информация об обновлении, размещенной на Web-сервисе.
	/// </summary>
	[Serializable, XmlRoot("MAXState")]
	public class PublishInfo
	{
		#region Fields

		private string _version;
		private string _url;

		#endregion


		#region Public members

		public string Version { get { return _version; } set { _version = value; } }
		public string Url { get { return _url; } set { _url = value; } }

		#endregion


		#region Public methods

		public PublishInfo()
		{
		}

		public PublishInfo(string version, string url)
		{
			_version = version;
			_url = url;
		}

		#endregion
	}
}
