using System.Net;

namespace Obritix.MAXState.Services
{
	/// <summary>
	/// Provide subnet access information.
	/// </summary>
	public interface IAccessService
	{
		/// <summary>
		/// Gets this computer IP
		/// </summary>
		IPAddress IP { get; }

		/// <summary>
		/// Gets or sets whether this system enabled or not.
		/// </summary>
		bool Enabled { get; set; }

		/// <summary>
		/// Refresh information about available subnet (not only direct).
		/// </summary>
		void Refresh();

		/// <summary>
		/// Logout (not work for now).
		/// </summary>
		void Logout();
	}
}
