/*
 * Two helpers: one turns a prefix length into a dotted netmask, and one copies a string into a
 * read-only SecureString.
 */
using System.Net;
using System.Security;

namespace Obritix.MAXState.Services
{
	/// <summary>
	/// Вспомогательные функции.
	/// </summary>
	static class Utils
	{
		public static IPAddress MaskToIPAddress(byte mask)
		{
			// For 24, all ones shifted left 8 gives 0xFFFFFF00; on a little-endian machine,
			// reversing the bytes yields 255.255.255.0.
			uint m = uint.MaxValue << (32 - mask);
			byte[] bytes = System.BitConverter.GetBytes(m);
			System.Array.Reverse(bytes);
			return new IPAddress(bytes);
		}

		public static SecureString ToSecureString(string str)
		{
			SecureString password = new SecureString();
			foreach (char c in str)
				password.AppendChar(c);
			password.MakeReadOnly();
			return password;
		}
	}
}
