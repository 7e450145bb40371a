using LumiSoft.Net;
using LumiSoft.Net.IO;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace Jam.ExtensionMethods
{
	/// <summary>
	/// Helper for some string methods.
	/// </summary>
	public static partial class StringExtensions
	{

		#region properties

		/// <summary>
		/// Three alternatives mark a split point between characters. The first splits an acronym
		/// from a following capitalised word, so "XMLParser" becomes "XML Parser". The second
		/// splits before any capital that follows a non-capital, so "fooBar" becomes "foo Bar". The
		/// third splits where a letter meets a non-letter, so "abc123" becomes "abc 123". Compiled
		/// once and shared, because the same pattern serves every call.
		/// </summary>
		private static readonly Regex FCSplitter = new Regex(@"(?<=[A-Z])(?=[A-Z][a-z])|(?<=[^A-Z])(?=[A-Z])|(?<=[A-Za-z])(?=[^A-Za-z])", RegexOptions.Compiled);

		#endregion

		#region functions
		
		/// <summary>
		/// Explicitly appends a formatted string to the end of the <see cref="StringBuilder"/>, using a specified format provider.
		/// </summary>
		/// <param name="pStringBuilder">The internal <see cref="StringBuilder"/> that the format string will be appended to.</param>
		/// <param name="pFormat">A <see cref="string"/> containing zero or more format items.</param>
		/// <param name="pParameters">An array of objects to format.</param>
		/// <returns>The <see cref="StringBuilder"/> object after the formatted string is appended to it.</returns>
		/// <exception cref="ArgumentNullException">pFormat or pParameters is <see langword="null"/>.</exception>
		/// <exception cref="FormatException">Format item in pFormat is invalid.</exception>
		public static StringBuilder AppendFormatCurrentCulture(this StringBuilder pStringBuilder, string pFormat, params object[] pParameters)
		{
			return pStringBuilder.AppendFormat(CultureInfo.CurrentCulture, pFormat, pParameters);
		}

		/// <summary>
		/// Explicitly appends a formatted string to the end of the <see cref="StringBuilder"/>, using a specified format provider.
		/// </summary>
		/// <param name="pStringBuilder">The internal <see cref="StringBuilder"/> that the format string will be appended to.</param>
		/// <param name="pFormat">A <see cref="string"/> containing zero or more format items.</param>
		/// <param name="pParameters">An array of objects to format.</param>
		/// <returns>The <see cref="StringBuilder"/> object after the formatted string is appended to it.</returns>
		/// <exception cref="ArgumentNullException">pFormat or pParameters is <see langword="null"/>.</exception>
		/// <exception cref="FormatException">Format item in pFormat is invalid.</exception>
		public static StringBuilder AppendFormatInvariantCulture(this StringBuilder pStringBuilder, string pFormat, params object[] pParameters)
		{
			return pStringBuilder.AppendFormat(CultureInfo.InvariantCulture, pFormat, pParameters);
		}

		/// <summary>
		/// Converts a StringCollection into a continous string containing all singles.
		/// </summary>
		/// <param name="pStrCol">The StringCollection to convert.</param>
		/// <returns>A converted string.</returns>
		public static string AsString(this StringCollection pStrCol)
		{
			var tStrBuilder = new StringBuilder();
			// Every item, including the last, is followed by Environment.NewLine. An empty
			// collection gives an empty string.
			pStrCol.ForEach<string>(tStr => tStrBuilder.AppendLine(tStr));
			return tStrBuilder.ToString();
		}

		/// <summary>
		/// Assigns the data from a second StringCollection to the existing collection.
		/// </summary>
		/// <param name="pStrCol">The existing StringCollection.</param>
		/// <param name="pSecondStrCol">The second StringCollection</param>
		public static void Assign(this StringCollection pStrCol, StringCollection pSecondStrCol)
		{
			// Cleared before copying. Passing the same collection as both arguments leaves it
			// empty.
			pStrCol.Clear();
			pSecondStrCol.ForEach<string>(tStr => pStrCol.Add(tStr));
		}

		/// <summary>
		/// Checks if the first string contains the second string using a certain <see cref="StringComparison"/> comparison type.
		/// </summary>
		/// <param name="pSource">The source string.</param>
		/// <param name="pSubString">The string that's supposed to be contained in the source string.</param>
		/// <param name="pComparisonType">The <see cref="StringComparison"/> comparison type which will be used to perform the check.</param>
		/// <returns>True if the string performs the check, false otherwise.</returns>
		public static bool Contains(this string pSource, string pSubString, StringComparison pComparisonType)
		{
			// Null arguments make IndexOf throw. An empty pSubString always matches.
			int tRes = pSource.IndexOf(pSubString, pComparisonType);
			return (tRes < 0) ? false : true;
		}

		/// <summary>
		///  Checks if the first string contains the second string using a faster and less reliable way (compared to using <see cref="StringComparison"/>).
		/// </summary>
		/// <param name="pSource">The source string.</param>
		/// <param name="pSubString">The string that's supposed to be contained in the source string.</param>
		/// <returns>True if the string performs the check, false otherwise.</returns>
		public static bool FastContains(this string pSource, string pSubString)
		{
			// Counts occurrences as the number of characters removed by the replace, divided by
			// the length of the substring. For example, "abab" with "ab" gives (4 - 0) / 2 = 2.
			int tCount = (pSource.Length - pSource.Replace(pSubString, string.Empty).Length) / pSubString.Length;
			return ((tCount > 0) ? true : false);
		}

		/// <summary>
		/// Converts all line endings to the line ending of the current environment (Windows = CR LF, Unix = LF, Mac = CR).
		/// </summary>
		/// <param name="pString">The string whose line endings are supposed to be converted.</param>
		/// <returns>The string with converted line endings.</returns>
		public static string ConvertToEnvironmentLineEndings(this string pString)
		{
			return ReplaceLineEndingsWith(pString, Environment.NewLine);
		}

		/// <summary>
		/// Converts a string to a secure string.
		/// </summary>
		/// <param name="pUnsecureString">The unsecure string that is supposed to become a secure string.</param>
		/// <returns>The secure string.</returns>
		[Obsolete("Use ToSecureString instead. (06.02.2019)")]
		public static SecureString ConvertToSecureString(this string pUnsecureString)
		{
			return ToSecureString(pUnsecureString);
		}

		/// <summary>
		/// Converts a secure string to an insecure string.
		/// </summary>
		/// <param name="pSecureString">The secure string that is supposed to become an unsecure string.</param>
		/// <returns>The unsecure string.</returns>
		/// <exception cref="ArgumentNullException">If pSecureString is null.</exception>
		[Obsolete("Use ToInsecureString instead. (06.02.2019)")]
		public static string	ConvertToUnsecureString(this SecureString pSecureString)
		{
			return ToInsecureString(pSecureString);
		}

		/// <summary>
		/// Decode string from quoted-printable format.
		/// </summary>
		/// <param name="pText">Quoted-printable string.</param>
		/// <returns>Returns decoded string.</returns>
		public static string DecodeFromQuotedPrintable(this string pText)
		{
			return pText.DecodeFromQuotedPrintable(Encoding.UTF8);
		}

		/// <summary>
		/// Decode string from Quoted-Printable format.
		/// </summary>
		/// <param name="pText">Quoted-Printable string.</param>
		/// <param name="pEncoding">Used Encoding.</param>
		/// <returns>Returns decoded string.</returns>
		public static string DecodeFromQuotedPrintable(this string pText, Encoding pEncoding)
		{
			string tStrM;
			// The text is turned into bytes with the given encoding, decoded from quoted-printable
			// while copying, and the decoded bytes are turned back into text with the same
			// encoding. The same encoding must therefore fit both the input and the decoded
			// content.
			using (var tLs = new MemoryStream(pEncoding.GetBytes(pText)))
			using (var tMsM = new MemoryStreamEx(32000))
			using (var tSmart = new SmartStream(tLs, false))
			using (var tQP = new QuotedPrintableStream(tSmart, FileAccess.Read))
			{
				Net_Utils.StreamCopy(tQP, tMsM, 32000);
				tQP.Flush();
				// The output stream is rewound so that ToStringBuilder reads from the beginning of
				// what was written.
				tMsM.Position = 0;
				tStrM = tMsM.ToStringBuilder(pEncoding).ToString();
			}
			return tStrM;
		}

		/// <summary>
		/// Encode string to Quoted-Printable format.
		/// </summary>
		/// <param name="pText">Normal string.</param>
		/// <returns>Returns encoded string.</returns>
		public static string EncodeToQuotedPrintable(this string pText)
		{
			return pText.EncodeToQuotedPrintable(Encoding.UTF8);
		}

		/// <summary>
		/// Encode string to QuotedPrintable format.
		/// </summary>
		/// <param name="pText">Normal string.</param>
		/// <param name="pEncoding">Used Encoding.</param>
		/// <returns>Returns encoded string.</returns>
		public static string EncodeToQuotedPrintable(this string pText, Encoding pEncoding)
		{
			string tStrM;
			// The false passed to SmartStream is kept together with the using blocks, which
			// dispose each stream themselves.
			using (var tLs = new MemoryStream(pEncoding.GetBytes(pText)))
			using (var tMsM = new MemoryStreamEx(32000))
			using (var tSmart = new SmartStream(tMsM, false))
			using (var tQP = new QuotedPrintableStream(tSmart, FileAccess.ReadWrite))
			{
				// The copy direction is the reverse of decoding. Raw bytes are written into the
				// quoted-printable stream, which encodes them into the memory stream below it.
				Net_Utils.StreamCopy(tLs, tQP, 32000);
				// Flush comes before the rewind, so that data still buffered by the encoder
				// reaches the memory stream before it is read.
				tQP.Flush();
				tMsM.Position = 0;
				tStrM = tMsM.ToStringBuilder(pEncoding).ToString();
			}
			return tStrM;
		}

		/// <summary>
		/// Converts the first character of a string to upper case and returns the complete string.
		/// </summary>
		/// <param name="pString">The string which first character is supposed to be converted to upper case.</param>
		/// <returns>The with upper case first character.</returns>
		public static string FirstCharToUpper(this string pString)
		{
			if(pString.IsNullOrEmpty()) throw new ArgumentException($"Input string cannot be null or empty. (|{nameof(pString)}_null_or_empty|)", "pString");
			// Only the first character is upper-cased, using the current culture. The rest of the
			// string is kept as is.
			return pString.First().ToString().ToUpper(CultureInfo.CurrentCulture) + pString.Substring(1);
		}

		/// <summary>
		/// Formats a sting using the CultureInfo.CurrentCuture for formatting.
		/// </summary>
		/// <param name="pString">The base string.</param>
		/// <param name="pArgs">The arguments for the placeholder.</param>
		/// <returns>The formatted string.</returns>
		public static string FormatString(this string pString, params object[] pArgs)
		{
			return string.Format(CultureInfo.CurrentCulture, pString, pArgs);
		}

		/// <summary>
		/// Formats a sting using the CultureInfo.InvariantCuture for formatting.
		/// </summary>
		/// <param name="pString">The base string.</param>
		/// <param name="pArgs">The arguments for the placeholder.</param>
		/// <returns>The formatted string.</returns>
		public static string FormatStringInv(this string pString, params object[] pArgs)
		{
			return string.Format(CultureInfo.InvariantCulture, pString, pArgs);
		}

		/// <summary>
		/// Removes the next line from the given StringBuilder and returns it.
		/// </summary>
		/// <param name="pStr">The original string.</param>
		/// <param name="pLineNo">The current line number.</param>
		/// <returns>The removed line.</returns>
		public static string GetNextLine(this StringBuilder pStr, ref int pLineNo)
		{
			int tSearchIndex;
			var tStrToRet = string.Empty;

			// The search is ordinal and character by character, because StringBuilder offers no
			// IndexOf of its own.
			tSearchIndex = IndexOf(pStr, Environment.NewLine);

			// With no separator left, the whole remainder is the last line and the builder is
			// emptied. Once empty, every further call returns an empty string and still increments
			// pLineNo.
			if(tSearchIndex == -1)
			{
				tStrToRet = pStr.ToString();
				pStr.Remove(0, pStr.Length);
			}
			else
			{
				tStrToRet = pStr.ToString(0, tSearchIndex);
				// The length of Environment.NewLine skips the separator that was searched for. The
				// separator is consumed but not returned, so repeated calls walk the builder line
				// by line.
				pStr.Remove(0, tSearchIndex + Environment.NewLine.Length);
			}

			pLineNo++;

			return tStrToRet;
		}

		/// <summary>
		///  Gets the next line of a TextReader, trimmed.
		/// </summary>
		/// <param name="pReader">The TextReader.</param>
		/// <param name="pLineNo">A reference to a int that contains the current line number.</param>
		/// <returns>The next line of the reader or an empty string if the end of the stream has been reached.</returns>
		public static string GetNextLine(this TextReader pReader, ref int pLineNo)
		{
			var tLine = string.Empty;

			// The loop body runs at most once. It returns the first line read, trimmed, and counts
			// only lines actually read. At the end of the stream an empty string is returned and
			// pLineNo is left unchanged, so callers cannot tell a blank line from the end by the
			// value alone.
			while((tLine = pReader.ReadLine()) != null)
			{
				pLineNo ++;
				return tLine.Trim();
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns the index of the first occurence of pSearchString inside the given StringBuilder object.
		/// </summary>
		/// <param name="pStringBuilder">The StringBuilder to search through.</param>
		/// <param name="pSearchString">The string to search in the StringBuilder.</param>
		/// <returns>Index of the first occurence of pSearchString, -1 if there's no match.</returns>
		public static int IndexOf(StringBuilder pStringBuilder, string pSearchString)
		{
			if(pStringBuilder == null)
				throw new ArgumentNullException("The StringBuilder object must not be null.");
			// An empty or null search string yields -1 rather than 0, unlike string.IndexOf.
			if(string.IsNullOrEmpty(pSearchString))
				return -1;

			int tStartPos, tPos;
			tStartPos = 0;

			// A naive scan that is O(n*m) in the worst case. A partial match at the end of the
			// builder fails the length check below and returns -1.
			while(tStartPos < pStringBuilder.Length)
			{
				tPos = 0;
				while((tPos < pSearchString.Length) && (tStartPos + tPos < pStringBuilder.Length))
				{
					if(pStringBuilder[tStartPos + tPos] != pSearchString[tPos])
						break;
					tPos++;
				}
				if(tPos == pSearchString.Length)
					return tStartPos;
				tStartPos++;
			}
			return -1;
		}

		/// <summary>
		/// Returns the index of the Xth matching value inside a string.
		/// </summary>
		/// <param name="pSourceString">The string that will be searched through.</param>
		/// <param name="pValue">The string to search for.</param>
		/// <param name="pXth">The number of the occurence.</param>
		/// <param name="pComparison">The StringComparison.</param>
		/// <returns>The index of the Xth matching value inside a string.</returns>
		public static int IndexOfNth(this string pSourceString, string pValue, int pXth, StringComparison pComparison)
		{
			// An empty or null source returns 0, not -1.
			if (string.IsNullOrEmpty(pSourceString))
				return 0;

			if (pXth < 1)
				throw new ArgumentException("Please specify a positive number.", "pXth");

			// The base case returns the plain IndexOf result, which is -1 when there is no match.
			if (pXth == 1)
				return pSourceString.IndexOf(pValue, pComparison);
			else
			{
				// The search for the next occurrence starts one character after the previous
				// match, so overlapping matches are counted. For example, "aaa" with "aa" and pXth
				// 2 gives 1.
				int tStartIndex = pSourceString.IndexOf(pValue, pComparison) + 1;
				return IndexOfNth(pSourceString, pValue, tStartIndex, --pXth, pComparison);
			}
		}

		/// <summary>
		/// Returns the index of the Xth matching value inside a string.
		/// </summary>
		/// <param name="pSourceString">The string that will be searched through.</param>
		/// <param name="pValue">The string to search for.</param>
		/// <param name="pStartIndex">The start index.</param>
		/// <param name="pXth">The number of the occurence.</param>
		/// <param name="pComparison">The StringComparison.</param>
		/// <returns>The index of the Xth matching value inside a string.</returns>
		public static int IndexOfNth(this string pSourceString, string pValue, int pStartIndex, int pXth, StringComparison pComparison)
		{
			if (string.IsNullOrEmpty(pSourceString))
				return 0;

			if (pXth < 1)
				throw new ArgumentException("Please specify a positive number.", "pXth");

			if (pXth == 1)
				return pSourceString.IndexOf(pValue, pStartIndex, pComparison);
			else
			{
				int tStartIndex = pSourceString.IndexOf(pValue, pStartIndex, pComparison) + 1;
				if (tStartIndex == 0)
					return -1;
				return IndexOfNth(pSourceString, pValue, tStartIndex, --pXth, pComparison);
			}
		}

		/// <summary>
		/// Indicates whether the given string matches a certain pattern.
		/// </summary>
		/// <param name="pSource">The string to check the pattern against.</param>
		/// <param name="pPattern">The pattern to check.</param>
		/// <returns>True if the given string matches the pattern.</returns>
		/// <exception cref="ArgumentNullException">If the input string or the pattern are null.</exception>
		public static bool IsMatch(this string pSource, string pPattern)
		{
			// The parameter name passed here is "pString", not the actual name pSource.
			if(pSource == null)
				throw new ArgumentNullException("pString");
			if(pPattern == null)
				throw new ArgumentNullException("pPattern");

			return Regex.IsMatch(pSource, pPattern);
		}

		/// <summary>
		/// Indicates whether the given string matches a certain pattern.
		/// </summary>
		/// <param name="pSource">The string to check the pattern against.</param>
		/// <param name="pPattern">The pattern to check.</param>
		/// <param name="pOptions">Pattern macthing options. See <see cref="RegexOptions"/>.</param>
		/// <returns>True if the given string matches the pattern.</returns>
		/// <exception cref="ArgumentNullException">If the input string or the pattern are null.</exception>
		public static bool IsMatch(this string pSource, string pPattern, RegexOptions pOptions)
		{
			if(pSource == null)
				throw new ArgumentNullException("pString");
			if(pPattern == null)
				throw new ArgumentNullException("pPattern");

			return Regex.IsMatch(pSource, pPattern, pOptions);
		}

		/// <summary>
		/// Determines whether the specified object Equals the second object.
		/// </summary>
		/// <param name="pObject">The source object.</param>
		/// <param name="pSecondObject">The object to check.</param>
		/// <returns>True if the given object equals the second object and the first object is not <see langword="null"/>, otherwise false.</returns>
		public static bool IsNotNullAndEquals(this object pObject, object pSecondObject)
		{
			// Returns false when pObject is null, even if pSecondObject is also null.
			return ((pObject != null) && (pObject.Equals(pSecondObject)));
		}

		/// <summary>
		/// Specifies if a string is neither null nor empty.
		/// </summary>
		/// <param name="pString">The string to check.</param>
		/// <returns>True, if the string is not null or empty.</returns>
		public static bool IsNotNullOrEmpty(this string pString)
		{
			return !string.IsNullOrEmpty(pString);
		}

		/// <summary>
		/// Checks if a string is null or empty.
		/// </summary>
		/// <param name="pString">The string to check.</param>
		/// <returns>True if the string is null or empty.</returns>
		public static bool IsNullOrEmpty(this string pString)
		{
			return string.IsNullOrEmpty(pString);
		}

		/// <summary>
		/// Compares all strings of the first StringCollection to the given StringCollection.
		/// </summary>
		/// <param name="pStrCol">The first StringCollection to check.</param>
		/// <param name="pSecondStrCol">The second StringCollection to compare with.</param>
		/// <returns>True if the collections are equal, false if not.</returns>
		public static bool IsSame(this StringCollection pStrCol, StringCollection pSecondStrCol)
		{
			// Equal only if both collections hold the same strings in the same order. The
			// comparison is made on their joined text, so differences in line breaks inside items
			// can also make two collections compare as equal.
			return pStrCol.AsString().Equals(pSecondStrCol.AsString(), StringComparison.Ordinal);
		}

		/// <summary>
		/// Checks if two Strings are not equal.
		/// </summary>
		/// <param name="pSource">The source string.</param>
		/// <param name="pValue">The value to check.</param>
		/// <param name="pComparisonType">The comparison type.</param>
		/// <returns>True if the strings are not equal, false otherwise.</returns>
		public static bool NotEquals(this string pSource, string pValue, StringComparison pComparisonType )
		{
			return !pSource.Equals(pValue, pComparisonType);
		}

		/// <summary>
		/// Reads a number of characters from the current TextReader and writes the data to a string.
		/// </summary>
		/// <param name="pReader">The current TextReader.</param>
		/// <param name="pLength">The length of the characters that should be read out of the reader.</param>
		/// <returns>The string containing the characters read from the reader.</returns>
		public static string Read(this TextReader pReader, int pLength)
		{
			var tBufferLength = 4096;
			char[] tReadBuffer;
			int  tIntReadChars, tTotalReadChars;
			StringBuilder tStrB;

			tTotalReadChars = 0;
			// Preallocates the capacity to the expected length. A negative pLength throws here.
			tStrB = new StringBuilder(pLength);

			do
			{
				// The buffer shrinks for the last chunk so that no more than pLength characters
				// are read. For example, with pLength 5000 the reads are 4096 and then 904.
				if(pLength - tTotalReadChars < tBufferLength)
					tBufferLength = pLength - tTotalReadChars;

				tReadBuffer = new char[tBufferLength];
				tIntReadChars = pReader.Read(tReadBuffer, 0, tBufferLength);
				tTotalReadChars += tIntReadChars;
				tStrB.Append(tReadBuffer, 0, tIntReadChars);
			}
			while(tIntReadChars > 0 && tTotalReadChars < pLength);

			return tStrB.ToString();
		}

		/// <summary>
		/// Removes the UTF-8 BOM from a string.
		/// </summary>
		/// <param name="pUtf8Content">The UTF-8 BOM.</param>
		/// <returns>The encoded string without the BOM.</returns>
		public static string RemoveUtf8Bom(this string pUtf8Content)
		{
			// The BOM is obtained by decoding the UTF-8 preamble. This gives the single character
			// U+FEFF, which is then compared ordinally.
			var tBom = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());

			if(pUtf8Content.StartsWith(tBom, StringComparison.Ordinal))
				return pUtf8Content.Remove(0, tBom.Length);

			return pUtf8Content;
		}

		/// <summary>
		/// Replaces a text inside a string with a different text. You can set if the replacement should be case sensitive or case insesitive.
		/// </summary>
		/// <param name="pSourceString">The source string.</param>
		/// <param name="pOldValue">The old value that will be replaced.</param>
		/// <param name="pNewValue">The text that replaces the old value.</param>
		/// <param name="pComparison">The configuration of the string's comparison.</param>
		/// <returns>A string with the replaced values.</returns>
		public static string Replace(this string pSourceString, string pOldValue, string pNewValue, StringComparison pComparison)
		{
			var tCurPos = 0;
			// The comparison type applies to both the first search and every later search, and
			// each search resumes after the replaced text. The replacement text is therefore never
			// searched again.
			var tNextPos = pSourceString.IndexOf(pOldValue, tCurPos, pComparison);
			var tStrBuilder = new StringBuilder();

			while(tNextPos != -1)
			{
				tStrBuilder.Append(pSourceString.Substring(tCurPos, tNextPos - tCurPos));
				tStrBuilder.Append(pNewValue);
				tCurPos = tNextPos + pOldValue.Length;
				tNextPos = pSourceString.IndexOf(pOldValue, tCurPos, pComparison);
			}

			// Appends the tail after the last match. When nothing matched, this is the whole
			// source unchanged.
			tStrBuilder.Append(pSourceString.Substring(tCurPos));

			return tStrBuilder.ToString();
		}

		/// <summary>
		/// Adds the specified start position to the String and replaces the String followed from StartPos.
		/// </summary>
		/// <param name="pString">Original String</param>
		/// <param name="pOldValue">Old String</param>
		/// <param name="pNewValue">New String</param>
		/// <param name="pStartPos">The start position</param>
		/// <param name="pComp">StringComparison</param>
		/// <returns>New String with the replaced values.</returns>
		public static string Replace(this string pString, string pOldValue, string pNewValue, int pStartPos, StringComparison pComp)
		{
			// The prefix before pStartPos is kept untouched. Only the rest is passed to the
			// comparison-aware Replace. pStartPos must lie between 0 and the length of the string,
			// or Substring throws.
			var tResult = pString.Substring(0, pStartPos);

			var tReplStr = pString.Substring(pStartPos);
			tReplStr = tReplStr.Replace(pOldValue, pNewValue, pComp);

			tResult += tReplStr;

			return tResult;
		}

		/// <summary>
		/// Replaces all line endings with a specified string.
		/// </summary>
		/// <param name="pString">The string whose line endings are supposed to be replaced.</param>
		/// <param name="pReplacementString">The string that line endings are supposed to be replaced with.</param>
		/// <returns>The string with replaced line endings.</returns>
		public static string ReplaceLineEndingsWith(this string pString, string pReplacementString)
		{
			// CR LF is listed first, so a Windows ending becomes one replacement rather than two.
			// Lone CR and lone LF are each replaced as well.
			return Regex.Replace(pString, @"\r\n|\r|\n", pReplacementString, RegexOptions.CultureInvariant);
		}

		/// <summary>
		/// Splits a string that is written in camel case.
		/// </summary>
		/// <param name="pSource">The string to split.</param>
		/// <returns>The camel case string.</returns>
		public static string SplitCamelCase(this string pSource)
		{
			// Replaces the zero-width split points with a single space, so no characters of the
			// source are lost. For example, "ParseHTTPResponse2" becomes "Parse HTTP Response 2".
			return FCSplitter.Replace(pSource, " ");
		}

		/// <summary>
		/// Gets the number of occurence of a substring inside a string.
		/// </summary>
		/// <param name="pString">The string containing the substrings.</param>
		/// <param name="pSubString">The string that is searched.</param>
		/// <returns>The number of occurence of a substring inside a string.</returns>
		public static int SubstringCount(this string pString, string pSubString)
		{
			int tPos;
			var tCount = 0;
			tPos = 0;

			// Ordinal search. The position advances past the whole match, so overlapping
			// occurrences are not counted: "aaa" with "aa" gives 1.
			while((tPos = pString.IndexOf(pSubString, tPos, StringComparison.Ordinal)) != -1)
			{
				tPos += pSubString.Length;
				tCount++;
			}
			return tCount;
		}

		/// <summary>
		/// Converts Unicode string to ASCII string.
		/// </summary>
		/// <param name="pText">Unicode string.</param>
		/// <returns>Returns ASCII string.</returns>
		public static string ToASCII(this string pText)
		{
			return ToASCII(pText, Encoding.UTF8);
		}

		/// <summary>
		/// Converts Unicode string to ASCII string.
		/// </summary>
		/// <param name="pText">Unicode string.</param>
		/// <param name="pEncoding">Source text encoding.</param>
		/// <returns>Returns ASCII string.</returns>
		public static string ToASCII(this string pText, Encoding pEncoding)
		{
			var tData = pEncoding.GetBytes(pText);
			// The bytes come from pEncoding but are decoded as ASCII, so every byte above 127
			// becomes '?'. Non-ASCII characters therefore turn into one or more '?' characters.
			return Encoding.ASCII.GetString(tData);
		}

		private static string ToInsecureString(SecureString pSecureString)
		{
			if(pSecureString == null)
				throw new ArgumentNullException("pSecureString");
			var tStrPointer = IntPtr.Zero;
			try
			{
				// The secure contents are copied to unmanaged memory only long enough to build a
				// managed string.
				tStrPointer = Marshal.SecureStringToGlobalAllocUnicode(pSecureString);
				return Marshal.PtrToStringUni(tStrPointer);
			}
			finally
			{
				// The unmanaged copy is zeroed and freed even if the conversion throws. The
				// managed string that is returned cannot be wiped.
				Marshal.ZeroFreeGlobalAllocUnicode(tStrPointer);
			}
		}

		/// <summary>
		/// Converts string into a valid literal by escaping unprintable and double quotes(").
		/// </summary>
		/// <param name="pInput">Input string.</param>
		/// <returns>Returns As string literal.</returns>
		public static string ToLiteral(this string pInput)
		{
			using(var tWrite = new StringWriter(CultureInfo.CurrentCulture))
			using(var tProvider = CodeDomProvider.CreateProvider("CSharp"))
			{
				// The C# code generator produces a quoted literal with escapes. A null input
				// yields the literal null.
				tProvider.GenerateCodeFromExpression(new CodePrimitiveExpression(pInput), tWrite, null);
				return tWrite.ToString();
			}
		}

		/// <summary>
		/// Converts any string that consists out of multiple lines into a one line string using a given seperator.
		/// </summary>
		/// <param name="pMultiLineString">A given string that has multiple lines.</param>
		/// <returns>A singled lined string.</returns>
		public static string ToOneLine(this string pMultiLineString)
		{
			if(pMultiLineString == null)
				return null;
			return pMultiLineString.ToOneLine("<br/>");
		}

		/// <summary>
		/// Converts any string that consists out of multiple lines into a one line string using a given seperator.
		/// </summary>
		/// <param name="pMultiLineString">A given string that has multiple lines.</param>
		/// <param name="pSeperator">A custom seperator.</param>
		/// <returns>A singled lined string.</returns>
		public static string ToOneLine(this string pMultiLineString, string pSeperator)
		{
			if(pMultiLineString == null)
				return null;
			// Environment.NewLine is replaced first, so that a CR LF pair yields one separator.
			// The second replace then catches lone LF. A lone CR is left as is on Windows.
			return pMultiLineString.Replace(Environment.NewLine, pSeperator).Replace("\n", pSeperator);
		}

		/// <summary>
		/// Crops a certain string from the outer edges of the source.
		/// </summary>
		/// <param name="pSource">The string whose outer edges are to be cropped.</param>
		/// <param name="pStringtoCrop">The string to crop off the outer edges of the source.</param>
		/// <returns>A new string without the outer edges cropped.</returns>
		public static string Trim(this string pSource, string pStringtoCrop)
		{
			if(pSource == null)
				return null;

			var tRetVal = pSource;

			// Strips repeated occurrences from the start, then from the end. For example, "--a--"
			// with "-" gives "a". An empty pStringtoCrop would match forever, so a non-empty value
			// is a precondition.
			while(tRetVal.StartsWith(pStringtoCrop, StringComparison.Ordinal))
			{
				var tTemp = tRetVal.Remove(0, pStringtoCrop.Length);
				tRetVal = tTemp;
			}

			while(tRetVal.EndsWith(pStringtoCrop, StringComparison.Ordinal))
				tRetVal = tRetVal.Remove(tRetVal.Length - pStringtoCrop.Length, pStringtoCrop.Length);

			return tRetVal;
		}

		/// <summary>
		/// Only trims the preceding zeros and then proceeds with the Trim().
		/// </summary>
		/// <param name="pString">The string to trim.</param>
		/// <param name="pTrimPrecedingZero">True if you want to use this method, otherwise false.</param>
		/// <returns>The trimed string.</returns>
		public static string TrimEx(this string pString, bool pTrimPrecedingZero)
		{
			if(pTrimPrecedingZero)
				pString = pString.TrimStart('0');
			return pString.Trim();
		}

		/// <summary>
		/// Truncates a string to a given length.
		/// </summary>
		/// <param name="pValue">The string to truncate.</param>
		/// <param name="pMaxlength">The maximum length of the string.</param>
		/// <returns>The truncated string.</returns>
		public static string Truncate(this string pValue, int pMaxlength)
		{
			if(pValue == null) return pValue;
			// A negative pMaxlength makes Substring throw when the value is non-empty.
			if(pValue.Length > pMaxlength)
				return pValue.Substring(0, pMaxlength);
			return pValue;
		}

		#endregion
	}
}
