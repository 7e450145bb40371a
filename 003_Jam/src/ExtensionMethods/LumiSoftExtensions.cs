/*
 * Obsolete helpers for LumiSoft mail, MIME, DNS and TCP types. Attachment and body building are
 * handed to JamSMTPClient. Attachment names come from MIME headers, and GetAttachmentNames and
 * IsZipFile both rely on GetFileName to pick them. TCP client log events are forwarded to an ILog.
 * MX records are queried and sorted by preference.
 */
namespace Jam.ExtensionMethods
{
    using LumiSoft.Net.DNS;
    using LumiSoft.Net.DNS.Client;
    using LumiSoft.Net.Log;
    using LumiSoft.Net.Mail;
    using LumiSoft.Net.MIME;
    using LumiSoft.Net.TCP;
    using System.Collections.Generic;
    using System.Linq;
    using Jam.Logging;
    using Jam.Net.Mail;
    using Jam.Utils;

#pragma warning disable 612,618

    [System.Obsolete("Use MailKit based code from Jam.Net.Mail project instead. (15.07.2019)")]
    public static class LumiSoftExtensions
    {
        public static void AddAttachment(this MIME_Entity pMessage, string pAttachmentPath)
        {
            JamSMTPClient.AddAttachment(pMessage, pAttachmentPath);
        }

        public static void AddLogger(this TCP_Client pClient, ILog pLogger)
        {
            // A new Logger replaces whatever the client had, so calling this again drops the
            // earlier forwarding handler.
            pClient.Logger = new Logger();
            pClient.Logger.WriteLog += (sender, args) =>
            {
                pLogger.DebugFormat("{0} Msg:'{1}'", args.LogEntry.Exception, args.LogEntry.EntryType, args.LogEntry.Text);
            };
        }

        public static void AddMailContent(this Mail_Message pMessage, string pPlainText, string pHtmlText)
        {
            JamSMTPClient.AddMailContent(pMessage, pPlainText, pHtmlText);
        }

        public static StringCollectionEx GetAttachmentNames(this Mail_Message pMail)
        {
            var attachments = pMail.Attachments;
            StringCollectionEx AttachNames = new StringCollectionEx();

            string FileName;
            // Attachments whose name resolves to null or empty are skipped, so the result can hold
            // fewer names than there are attachments.
            for (int i = 0; i < attachments.Length; i++)
            {
                FileName = GetFileName(attachments[i]);

                if (!string.IsNullOrEmpty(FileName))
                    AttachNames.Add(FileName);
            }

            return AttachNames;
        }

        public static string GetFileName(this MIME_Entity pAttachment)
        {
            // The Content-Disposition filename wins over the Content-Type name, which is only the
            // fallback and may itself be null or empty.
            if (pAttachment.ContentDisposition != null 
                && !string.IsNullOrEmpty(pAttachment.ContentDisposition.Param_FileName))
                return pAttachment.ContentDisposition.Param_FileName;

            if (pAttachment.ContentType != null)
                return pAttachment.ContentType.Param_Name;

            // Null is returned only when neither header is present.
            return null;
        }

        public static bool IsZipFile(this MIME_Entity pAttachment)
        {
            // A null name gives a null extension, which fails the comparison below, so unnamed
            // attachments never count as zip files.
            string ext = System.IO.Path.GetExtension(pAttachment.GetFileName());

            // The ordinal, case-insensitive compare means "A.ZIP" matches as well as "a.zip".
            return Constants.ZipExtension.Equals(ext, System.StringComparison.OrdinalIgnoreCase);
        }

        public static IList<DNS_rr_MX> QueryMXRecords(this Dns_Client pDnsClient, string pDomain)
        {
            if (string.IsNullOrEmpty(pDomain))
            {
                throw new System.ArgumentNullException("Invalid domain");
            }

            var response = pDnsClient.Query(pDomain, DNS_QType.MX);

            //--- Check for errors

            if (response == null || !response.ConnectionOk || response.ResponseCode != DNS_RCode.NO_ERROR)
            {
                // Null rather than an empty list means the query failed or the server reported an
                // error, which callers must tell apart from a domain with no MX records.
                return null;
            }

            // Other record types in the answer are dropped, and the rest are ordered lowest
            // preference first, so preferences 20, 10 come back as 10, 20.
            return response.Answers.OfType<DNS_rr_MX>().OrderBy(e => e.Preference).ToList();
        }
    }
#pragma warning restore 612,618
}
