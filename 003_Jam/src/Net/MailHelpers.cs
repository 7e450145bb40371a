/*
 * Builds, reads and rewrites raw internet mail header text with regular expressions, and uses the
 * LumiSoft library to decode encoded words, re-serialize a header block, list attachment names and
 * validate mailboxes. Field-name methods append a lookup suffix to the name unless it is already
 * there, then match it at the start of a line. GetPriority and GetSensitivity read values through
 * GetHeaderFieldValues, strip them with CleanHeaderValue and map them onto enums. Any parse
 * failure in those two falls back to Normal. The class keeps no state except one shared compiled
 * regex.
 */
using Jam.ExtensionMethods;
using Jam.Properties;
using Jam.Utils;
using LumiSoft.Net;
using LumiSoft.Net.Mail;
using LumiSoft.Net.MIME;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Jam.Net
{
   [Obsolete("Use code from Jam.Net.Mail project instead. (15.07.2019)")]
   public static class MailHelpers
   {
      /// <summary>
      /// Long values are folded before the header bytes are built: the new header bytes are passed
      /// to ConcatArrays first and the message bytes second.
      /// </summary>
      public static byte[] AddHeader(byte[] pMsg, string pNewHeaderFieldName, string pNewHeaderValue)
      {
         if (!pNewHeaderFieldName.EndsWith(jz.dvr(916), StringComparison.CurrentCulture))
            pNewHeaderFieldName += jz.dvr(916);

         // Values of 72 characters or fewer are left as they are, and so is any value that already
         // contains the looked-up marker string.
         if (pNewHeaderValue.Length > 72 && !pNewHeaderValue.Contains(jz.dvr(918)))
         {
            string[] wrdList = pNewHeaderValue.Split(new[] {jz.dvr(912)}, StringSplitOptions.RemoveEmptyEntries);
            string newHdrValue = string.IsNullOrEmpty(wrdList[0]) ? pNewHeaderValue : wrdList[0];
            for (int i = 1; i < wrdList.Length; i++)
            {
               if (string.IsNullOrEmpty(wrdList[i]))
                  continue;

               // Each later word goes on a new line after a prefix, so an 80-character value of
               // ten words becomes the first word followed by nine continuation lines.
               newHdrValue = newHdrValue + Environment.NewLine + jz.dvr(914) + wrdList[i];
            }

            pNewHeaderValue = newHdrValue;
         }

         return Functions.ConcatArrays(GetNewHeaderBytes(pNewHeaderFieldName, pNewHeaderValue), pMsg);
      }

      public static bool ContainsHeaderValue(string p_header, string p_headerFieldName, string p_headerFieldValue)
      {
         // The match is a case-insensitive substring test using the current culture, so a field
         // value of "text/HTML; x" contains "html".
         if (!p_headerFieldName.EndsWith(jz.dvr(925), StringComparison.CurrentCulture))
            p_headerFieldName += jz.dvr(925);

         foreach (string mmvalue in GetHeaderFieldValues(p_header, p_headerFieldName))
            if (mmvalue.ToLower(CultureInfo.CurrentCulture).Contains(p_headerFieldValue.ToLower(CultureInfo.CurrentCulture)))
               return true;

         return false;
      }

      public static string DecodeHeaderValue(string pEncodedHeaderValue)
      {
         return DecodeHeaderValue(pEncodedHeaderValue, true);
      }

      /// <summary>
      /// Unfolding first joins continuation lines, so an encoded word split across folded lines is
      /// decoded as one value.
      /// </summary>
      public static string DecodeHeaderValue(string pEncodedHeaderValue, bool pUnfold)
      {
         string unfoldedVal;
         if (pUnfold)
            unfoldedVal = MIME_Utils.UnfoldHeader(pEncodedHeaderValue);
         else
            unfoldedVal = pEncodedHeaderValue;

         return MIME_Encoding_EncodedWord.DecodeTextS(unfoldedVal);
      }

      public static string ExtractFristEmailAddress(string pAddressText)
      {
         // The result is the first capture group of the first match, or an empty string when fewer
         // than two groups are reported.
         Match match = Regex.Match(pAddressText,
            jz.dvr(927));
         if (match.Groups.Count > 1)
            return match.Groups[1].Value;

         return string.Empty;
      }

      public static StringCollectionEx ExtractAllEmailAddresses(string pAddressText)
      {
         StringCollectionEx addressList = new StringCollectionEx { AllowDuplicates = false };
         // Capture group 1 of every match is added in match order.
         foreach (Match match in Regex.Matches(pAddressText, jz.dvr(250)))
            if (match.Groups.Count > 1)
               addressList.Add(match.Groups[1].Value);

         return addressList;
      }

      public static StringCollectionEx GetAttachmentNames(Mail_Message pMail)
      {
         StringCollectionEx attachments = new StringCollectionEx();
         MIME_Entity[] aList = pMail.Attachments;
         // Attachments without a file name are skipped, so the result can hold fewer entries than
         // pMail.Attachments.
         for (int i = 0; i < aList.Length; i++)
         {
            string fileName = aList[i].GetFileName();
            if (string.IsNullOrEmpty(fileName))
               continue;

            attachments.Add(fileName);
         }

         return attachments;
      }

      public static StringCollectionEx GetHeaderFieldValues(string p_header, string p_FieldName)
      {
         if (!p_FieldName.EndsWith(jz.dvr(325), StringComparison.CurrentCulture))
            p_FieldName += jz.dvr(325);

         StringCollectionEx returnValue = new StringCollectionEx();
         // Multiline lets ^ match at each line start, and Singleline lets the lazy value group run
         // across folded continuation lines. Group 2 holds the value for each occurrence of the
         // field.
         RegexOptions options = (RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
         Regex regex = new Regex(jz.dvr(327).FormatStringInv(p_FieldName), options);
         foreach (Match m in regex.Matches(p_header))
            returnValue.Add(m.Groups[2].Value);

         return returnValue;
      }

      public static string GetMailHeader(string pMail)
      {
         MIME_h_Collection headers = new MIME_h_Collection(new MIME_h_Provider());
         headers.Parse(pMail);
         // Re-serializes the parsed fields as UTF-8, using Q encoding for any words that need
         // encoding.
         return headers.ToString(new MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding.Q, Encoding.UTF8), Encoding.UTF8);
      }

      public static byte[] GetNewHeaderBytes(string pNewHeaderFieldName, string pNewHeaderValue)
      {
         if (!pNewHeaderFieldName.EndsWith(jz.dvr(292), StringComparison.CurrentCulture))
            pNewHeaderFieldName += jz.dvr(292);

         if (pNewHeaderValue.Length > 72 && !pNewHeaderValue.Contains(jz.dvr(294)))
         {
            string[] wrdList = pNewHeaderValue.Split(new[] {jz.dvr(288)}, StringSplitOptions.RemoveEmptyEntries);
            string newHdrValue = string.IsNullOrEmpty(wrdList[0]) ? pNewHeaderValue : wrdList[0];
            for (int i = 1; i < wrdList.Length; i++)
            {
               if (string.IsNullOrEmpty(wrdList[i]))
                  continue;
               
               newHdrValue = newHdrValue + Environment.NewLine + jz.dvr(290) + wrdList[i];
            }

            pNewHeaderValue = newHdrValue;
         }

         // The value is trimmed and the line always ends with Environment.NewLine, so the bytes
         // form one complete header line.
         return Encoding.UTF8.GetBytes(pNewHeaderFieldName + jz.dvr(301) + pNewHeaderValue.Trim() + Environment.NewLine);
      }

      public static PriorityFlag GetPriority(string pHeader)
      {
         try
         {
            string priorityString = GetHeaderFieldValues(pHeader, jz.dvr(303)).ToString();

            if (string.IsNullOrEmpty(priorityString))
               priorityString = GetHeaderFieldValues(pHeader, jz.dvr(275)).ToString();

            if (priorityString.IsNullOrEmpty())
               return PriorityFlag.Normal;

            priorityString = CleanHeaderValue(priorityString);
            // Enum.Parse also accepts numeric text, so "3" gives 3 and "9" gives 9, which the
            // range check then rejects; unknown names throw ArgumentException, which the catch
            // turns into Normal.
            PriorityFlag priority = (PriorityFlag)Enum.Parse(typeof(PriorityFlag), priorityString, true);
            int prio = (int)priority;
            if (prio < 1 || prio > 5)
               throw new ArgumentException(Resources.InvalidPriorityHeaderValueFound + priorityString);

            return priority;
         }
         catch (ArgumentException)
         {
            return PriorityFlag.Normal;
         }
      }

      public static SensitivityFlag GetSensitivity(string pHeader)
      {
         SensitivityFlag retval;
         try
         {
            string mailSensitivity = GetHeaderFieldValues(pHeader, jz.dvr(270)).ToString();
            if (mailSensitivity.IsNullOrEmpty())
            {
               retval = SensitivityFlag.Normal;
            }
            else
            {
               mailSensitivity = CleanHeaderValue(mailSensitivity);
               // Hyphens become underscores, so a value like "a-b" is parsed as the member name
               // "a_b".
               mailSensitivity = mailSensitivity.Replace('-', '_');
               retval = (SensitivityFlag)Enum.Parse(typeof(SensitivityFlag), mailSensitivity, true);
            }
         }
         catch (ArgumentException)
         {
            retval = SensitivityFlag.Normal;
         }

         return retval;
      }

      public static bool IsValidEmailAddress(string pEMailAddress)
      {
         if (string.IsNullOrEmpty(pEMailAddress))
            return false;

         return EmailAddressRegex.IsMatch(pEMailAddress);
      }

      public static bool IsValidEmailAddressLumi(string pAddress)
      {
         // Unlike IsValidEmailAddress, empty input throws instead of returning false.
         if (string.IsNullOrEmpty(pAddress))
            throw new ArgumentNullException(jz.dvr(499));

         try
         {
            Mail_t_Mailbox m = Mail_t_Mailbox.Parse(pAddress);
            // A mailbox counts as valid only if parsing succeeds and both the local part and the
            // domain are non-empty.
            return !string.IsNullOrEmpty(m.LocalPart) && !string.IsNullOrEmpty(m.Domain);
         }
         catch (ParseException)
         {
            return false;
         }
      }
      /// <summary>
      /// Matches a local part made of dot-separated atoms or quoted strings, then @, then a domain
      /// of at least two dot-separated labels of letters, digits and hyphens, so "user@localhost"
      /// does not match.
      /// </summary>
      private const string EmailAddressPattern = "(?:(?:[^\\(\\)\\<\\>\\@\\,\\;\\:\\\\\\\"\\.\\[\\]\\s]+|(?:\"[^\\\"\\\\]*\"))(?:\\.[^\\(\\)\\<\\>\\@\\,\\;\\:\\\\\\\"\\.\\[\\]\\s]+|(?:\"[^\\\"\\\\]*\"))*)@(?:[a-zA-Z0-9-]+(?:\\.[a-zA-Z0-9-]+)+)";

      private const string HeaderFieldPattern = "(^{0})(.*?)((^\\S*?:)|(\\s\\z))";

      public static string ReplaceHeaderField(string p_header, string p_FieldName, string p_newValue)
      {
         return ReplaceHeaderField(p_header, p_FieldName, p_newValue, false);
      }

      /// <remarks> This method replaces the existing value of a header field
      /// or inserts the header field on top of messageheader.</remarks>
      public static string ReplaceHeaderField(string p_header, string p_FieldName, string p_newValue, bool p_createIfNotExists)
      {
         if (!p_FieldName.EndsWith(jz.dvr(484), StringComparison.CurrentCulture))
            p_FieldName += jz.dvr(484);
         
         RegexOptions options = (RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
         Regex regex;
         // Dollar signs are doubled so that Regex.Replace treats them literally: a value of "$1"
         // is inserted as "$1", not as a group reference.
         string replacement = jz.dvr(486).FormatStringInv(p_newValue?.Replace("$", "$$"));
         string returnValue = null;

         regex = new Regex(jz.dvr(489).FormatStringInv(p_FieldName), options);
         returnValue = regex.Replace(p_header, replacement);
         // When the field is absent, the replacement leaves the header unchanged, and the field is
         // inserted as the first line using the raw, unescaped value.
         if (p_createIfNotExists && !regex.IsMatch(p_header))
            return p_FieldName + jz.dvr(462) + p_newValue + Environment.NewLine + p_header;

         return returnValue;
      }
      /// <summary>
      /// Built once and shared by every IsValidEmailAddress call.
      /// </summary>
      private static readonly Regex EmailAddressRegex = new Regex(jz.dvr(435), RegexOptions.Compiled);

      private static string CleanHeaderValue(string pValue)
      {
         RegexOptions options = (RegexOptions.IgnoreCase | RegexOptions.Multiline);
         // A new regex is built on each call, and every match is removed from the value.
         Regex regex = new Regex(jz.dvr(456), options);
         return regex.Replace(pValue, string.Empty);
      }
   }
}
