using System;
using System.Security;

namespace Jam.ExtensionMethods
{
	public static partial class StringExtensions
	{
		/// <summary>
		/// Checks if a string is empty (has no characters).
		/// </summary>
		/// <param name="pString">The string to check.</param>
		/// <returns>True if the string has a length of 0.</returns>
		public static bool IsEmpty(this string pString)
		{
			// A null pString throws NullReferenceException.
			return pString.Length == 0;
		}

		/// <summary>
		/// Converts a string to a read-only secure string.
		/// </summary>
		/// <param name="pUnsecureString">The unsecure string that is supposed to become a secure string.</param>
		/// <returns>The secure string.</returns>
		/// <exception cref="ArgumentNullException">If pUnsecureString is null.</exception>
		public static SecureString ToSecureString(this string pUnsecureString)
		{
			if(pUnsecureString == null)
				throw new ArgumentNullException("pUnsecureString");
			// The caller owns the returned SecureString and should dispose it.
			var tSecureString = new SecureString();
			// An empty string gives an empty secure string.
			foreach(var tChar in pUnsecureString)
				tSecureString.AppendChar(tChar);
			// After this, AppendChar and other changes throw InvalidOperationException.
			tSecureString.MakeReadOnly();
			return tSecureString;
		}
	}
}
