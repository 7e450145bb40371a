using Jam.ExtensionMethods;
using Jam.Logging;
using LumiSoft.Net;
using LumiSoft.Net.DNS;
using LumiSoft.Net.DNS.Client;
using LumiSoft.Net.Mail;
using LumiSoft.Net.MIME;
using LumiSoft.Net.SMTP;
using LumiSoft.Net.SMTP.Client;
using LumiSoft.Net.TCP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Jam.Net.Mail
{
    /// <summary>
    /// Flagge bei einem ansprechbaren Mailserver, damit er auch eine Mail versendet.
    /// </summary>
    [Obsolete("Use Jam.Net.Mail.Smtp.MailSendService instead. (15.07.2019)")]
    public class JamSMTPClient : SMTP_Client
    {
        #region Private Fields

        /// <summary>
        /// Total send attempts when retrying: the loop in SendMailWithAttempts makes up to
        /// MaxAttempts - 1 tries and one more follows after it, so the default of 5 gives at most 5
        /// sends.
        /// </summary>
        private int _MaxAttempts = 5;
        private static readonly ILog _log = LogManager.GetLogger<JamSMTPClient>();

        #endregion

        #region Constructors

        /// <summary>
        /// Erstellt eine neue Verbindung zum SMTP-Server.
        /// </summary>
        /// <remarks>
        /// Für Details siehe <see cref="SMTP_Client.Timeout"/>.
        /// </remarks>
        public JamSMTPClient() : base()
        {
            // Timeout is given in milliseconds.
            this.Timeout = 30000; // 30 Sekunden
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Ruft die maximale Anzahl der Versuche, eine Nachricht zu Senden, ab oder legt diese fest.
        /// </summary>
        /// <value>Die Anzahl der Versuche (Standard: 5).</value>
        public int MaxAttempts
        {
            get { return _MaxAttempts; }
            set { _MaxAttempts = value; }
        }

        #endregion

        /// <summary>
        /// Adds a file as a new part of a multipart body. A body of null is first replaced with
        /// multipart/mixed; an existing body is left in place.
        /// </summary>
        public static void AddAttachment(MIME_Entity pMimeEntity, string pAttachmentPath)
        {
            // Add attachment entity only if required
            if (pMimeEntity.Body == null)
            {
                // Replace message body
                pMimeEntity.Body = new MIME_b_MultipartMixed(
                    new MIME_h_ContentType(MIME_MediaTypes.Multipart.mixed) { Param_Boundary = Guid.NewGuid().ToString().Replace('-', '.') });
            }

            // A null path is reported as FileNotFoundException, the same as a file that does not
            // exist.
            if (pAttachmentPath == null)
            {
                throw new FileNotFoundException("File doesn't exist.", pAttachmentPath);
            }

            if (!File.Exists(pAttachmentPath))
            {
                throw new FileNotFoundException("File doesn't exist.", pAttachmentPath);
            }

            // Add attachment
            (pMimeEntity.Body as MIME_b_Multipart).BodyParts.Add(MIME_Entity.CreateEntity_Attachment(pAttachmentPath));
        }

        /// <summary>
        ///     To create a mail, we construct a MIME entity, that contains mail body, and
        ///     attachment.
        ///     Note: We need encoding (Text.Encoding) for text bodies, so that we know what charset
        ///     to set.
        ///     This is required by MIME standard.
        /// </summary>
        /// <remarks>
        /// Hier wird der Header Content-Transfer-Encoding gesetzt. Die Transferenkodierung legt fest,
        /// wie die Nachricht kodiert wird / werden muss. Dies ist z.B. wichtig bei der Übertragung von Attachments, sonst
        /// bekommt der Empfänger bei einem Anhang in einem Unicodeformat, nur die Endung und Lösungsversuche ist kläglich.
        /// </remarks>
        public static void AddMailContent(MIME_Entity pMailEntity, string pPlainText, string pHtmlText)
        {
            // Replaces any existing body, so attachments added earlier are discarded. Call this
            // before AddAttachment.
            MIME_h_ContentType cth = new MIME_h_ContentType(MIME_MediaTypes.Multipart.alternative);
            // The boundary is a GUID with dots instead of hyphens, which keeps it unique per
            // message.
            cth.Param_Boundary = Guid.NewGuid().ToString().Replace('-', '.');
            var multipartAlternative = new MIME_b_MultipartAlternative(cth); // Contains plain-text and html

            // Replace message body with multipart/alternative.
            pMailEntity.Body = multipartAlternative;

            // Empty or null texts add no part. If both are empty, the multipart/alternative body
            // has no parts.
            if (!string.IsNullOrEmpty(pPlainText))
            {
                MIME_b_Text plainTextBody = new MIME_b_Text(MIME_MediaTypes.Text.plain);
                MIME_Entity plainTextEntity = new MIME_Entity() { Body = plainTextBody };
                // If we want, we can limit chars to US-ASCII or other charset. Base64 needed here,
                // because unicode requires encoding.
                plainTextBody.SetText(MIME_TransferEncodings.Base64, Encoding.UTF8, pPlainText);
                multipartAlternative.BodyParts.Add(plainTextEntity);
            }

            if (!string.IsNullOrEmpty(pHtmlText))
            {
                MIME_b_Text htmlBody = new MIME_b_Text(MIME_MediaTypes.Text.html);
                MIME_Entity htmlEntity = new MIME_Entity() { Body = htmlBody };
                htmlBody.SetText(MIME_TransferEncodings.Base64, Encoding.UTF8, pHtmlText);
                multipartAlternative.BodyParts.Add(htmlEntity);
            }
        }

        /// <summary>
        /// Erstellt eine neue Nachricht.
        /// </summary>
        /// <param name="pSubject">Der Betreff der Nachricht.</param>
        /// <param name="pSenderAddress">Die Adresse des Absenders.</param>
        /// <param name="pRecipientAddress">Die Adresse(n) der Empfänger.</param>
        /// <param name="pAddXProcessNoHeader"><see cref="Mail_Message"/> für Details.</param>
        /// <returns>Die erstellte Nachricht.</returns>
        public static Mail_Message CreateMail_Message(string pSubject, string pSenderAddress, string pRecipientAddress, bool pAddXProcessNoHeader)
        {
            return CreateMail_Message(pSubject, pSenderAddress, pRecipientAddress, null, null, pAddXProcessNoHeader);
        }

        /// <summary>
        /// Only one address is parsed from each string. Cc and Bcc lists are always passed, empty
        /// when no address is given.
        /// </summary>
        public static Mail_Message CreateMail_Message(string pSubject, string pSenderAddress, string pRecipientAddress, string pCCRecipientAddress, string pBCCRecipientAddress, bool pAddXProcessNoHeader)
        {
            var senderMailbox = Mail_t_Mailbox.Parse(pSenderAddress);

            var recipientMailboxes = new List<Mail_t_Mailbox>() { Mail_t_Mailbox.Parse(pRecipientAddress) };
            List<Mail_t_Mailbox> ccRecipientMailboxes = new List<Mail_t_Mailbox>();
            List<Mail_t_Mailbox> bccRecipientMailboxes = new List<Mail_t_Mailbox>();

            if (!string.IsNullOrEmpty(pCCRecipientAddress))
            {
                ccRecipientMailboxes.Add(Mail_t_Mailbox.Parse(pCCRecipientAddress));
            }

            if (!string.IsNullOrEmpty(pBCCRecipientAddress))
            {
                bccRecipientMailboxes.Add(Mail_t_Mailbox.Parse(pBCCRecipientAddress));
            }

            return CreateMail_Message(pSubject, senderMailbox, recipientMailboxes, ccRecipientMailboxes, bccRecipientMailboxes, pAddXProcessNoHeader);
        }

        /// <summary>
        /// Erstellt eine neue Nachricht.
        /// </summary>
        /// <param name="pSubject">Der Betreff der Nachricht.</param>
        /// <param name="pSenderMailbox">Die Adresse des Absenders.</param>
        /// <param name="pRecipientMailboxes">Die Adressen der Empfänger.</param>
        /// <param name="pCCRecipientMailboxes">Adresse der Empfänger als Kopie.</param>
        /// <param name="pBCCRecipientMailboxes">Adresse der Empfänger als (BC)Kopie.</param>
        /// <param name="pAddXProcessNoHeader">Falls <c>true</c>, wird ein Header X-ProccessNot hinzugefügt.</param>
        /// <returns>Die erstellte Nachricht.</returns>
        /// <exception cref="ArgumentNullException">Ausnahme wird geworfen, falls ein Parameter die Referenz null hält.</exception>
        public static Mail_Message CreateMail_Message(string pSubject, Mail_t_Mailbox pSenderMailbox, IEnumerable<Mail_t_Mailbox> pRecipientMailboxes, IEnumerable<Mail_t_Mailbox> pCCRecipientMailboxes, IEnumerable<Mail_t_Mailbox> pBCCRecipientMailboxes, bool pAddXProcessNoHeader)
        {
            // Builds the headers only. The body is set afterwards with AddMailContent and
            // AddAttachment.
            Mail_Message message = new Mail_Message
            {
                Date = DateTime.Now,
                From = new Mail_t_MailboxList {
                                                          pSenderMailbox
                                                      },
                MessageID = MIME_Utils.CreateMessageID(),
                MimeVersion = "1.0",
                Subject = pSubject
            };

            if (pAddXProcessNoHeader)
            {
                // The header name is written exactly as it stands, so receivers must match this
                // spelling.
                message.Header.Add("X-ProccessNot: 1");
            }

            message.To = new Mail_t_AddressList();
            pRecipientMailboxes.ForEach(message.To.Add);

            // A null list leaves the Cc header unset, while an empty list sets an empty Cc address
            // list.
            if (pCCRecipientMailboxes != null)
            {
                message.Cc = new Mail_t_AddressList();
                pCCRecipientMailboxes.ForEach(message.Cc.Add);
            }

            if (pBCCRecipientMailboxes != null)
            {
                message.Bcc = new Mail_t_AddressList();
                pBCCRecipientMailboxes.ForEach(message.Bcc.Add);
            }

            return message;
        }

        /// <summary>
        /// Sendet Nachricht via einem Session und Attempts.
        /// </summary>
        /// <param name="pMailInfo">Eigenschaften für den Versand.</param>
        /// <param name="pClient">Die Verbindung.</param>
        /// <seealso cref="CreateMail_Message(System.String,LumiSoft.Net.Mail.Mail_t_Mailbox,System.Collections.Generic.IEnumerable{LumiSoft.Net.Mail.Mail_t_Mailbox},System.Collections.Generic.IEnumerable{LumiSoft.Net.Mail.Mail_t_Mailbox},System.Collections.Generic.IEnumerable{LumiSoft.Net.Mail.Mail_t_Mailbox},System.Boolean)"/>
        /// <exception cref="ArgumentNullException">Ausnahme wird geworfen, falls ein Parameter die Referenz null hält.</exception>
        private static void SendMailWithAttempts(SendMailInfo pMailInfo, JamSMTPClient pClient)
        {
            DateTime timeoutDateTime;
            int attempts;
            bool useAttempts = pMailInfo.UseAttempts;

            // Without retries, a single send is made and any failure propagates unchanged.
            if (!useAttempts)
            {
                pClient.ProofMailMessage(pMailInfo.Mail);
                return;
            }

            DateTime status;
            status = DateTime.Now;
            // All retries share a 50 s budget counted from here, separate from the 30 s socket
            // Timeout.
            timeoutDateTime = status.AddSeconds(50d);
            attempts = 0;

            // With the default of 5 the loop allows up to 4 caught attempts. If MaxAttempts is 1
            // or less, the loop is skipped and only the final uncaught send below runs.
            while (attempts < pClient.MaxAttempts - 1)
            {
                try
                {
                    pClient.ProofMailMessage(pMailInfo.Mail);
                    return;
                }
                catch (Exception)
                {
                    // Reset the SMTP transaction after a failed send and wait 9 s before trying
                    // again on the same session. The reset also drops the sender and recipients,
                    // so they are registered again.
                    pClient.Rset();
                    System.Threading.Thread.Sleep(9000);
                    pClient.MailFrom(pMailInfo.Sender, -1);
                    ProofRecipients(pMailInfo, pClient);
                }

                status = DateTime.Now;
                // Stop retrying once one more 9 s pause would pass the 50 s deadline. For example,
                // with the deadline at t=50 s, a check at t=43 s gives 52 > 50, so the loop stops.
                if (status.AddMilliseconds(9000d) > timeoutDateTime)
                {
                    break;
                }

                attempts++;
            }

            // The last attempt is not caught, so its exception reaches the caller. This send also
            // runs after the loop ends because of the deadline.
            pClient.ProofMailMessage(pMailInfo.Mail);
        }

        /// <summary>
        /// Ermittelt einen möglichen Hostnamen.
        /// </summary>
        /// <param name="pSendMailInfo">Eigenschaften für den Versand.</param>
        /// <exception cref="SendMailFailedException">Ausnahme wird geworfen, falls der Server unbekannt ist.</exception>
        /// <exception cref="ArgumentNullException">Ausnahme wird geworfen, falls der Parameter die Referenz null hält.</exception>
        private static void InitializeHost(SendMailInfo pSendMailInfo)
        {
            try
            {
                // Any failure here, including the empty-result exception thrown just below,
                // becomes a SendMailFailedException with the UnknownHost message. The caller sees
                // one exception type for every failure.
                IPAddress[] hostAddresses = Dns.GetHostAddresses(pSendMailInfo.Server);
                if (hostAddresses == null || hostAddresses.Length == 0)
                {
                    throw new SendMailFailedException(Jam.Properties.Resources.UnknownHost);
                }
            }
            catch (Exception e)
            {
                throw new SendMailFailedException(Jam.Properties.Resources.UnknownHost, e);
            }
        }

        /// <summary>
        /// Prueft, ob die Adressen der Empfänger der Nachricht valide sind.
        /// </summary>
        /// <param name="pSendMailInfo">Eigenschaften für den Versand.</param>
        /// <param name="pClient">Die Verbindung.</param>
        /// <exception cref="ArgumentNullException">Ausnahme wird geworfen, falls ein Parameter die Referenz null hält.</exception>
        /// <exception cref="ArgumentException">Ausnahme wird geworfen, falls das Format eines Parameters falsch ist.</exception>
        private static void ProofRecipients(SendMailInfo pSendMailInfo, JamSMTPClient pClient)
        {
            // When no explicit Recipient string is given, the To addresses of the message are
            // registered instead.
            var flag = string.IsNullOrEmpty(pSendMailInfo.Recipient);
            if (flag)
            {
                foreach (Mail_t_Mailbox mailbox in pSendMailInfo.Mail.To)
                {
                    pClient.RcptTo(mailbox.Address);
                }
            }
            else if (pSendMailInfo.Recipient.IndexOfAny(new[] { ';', ',' }) != -1)
            {
                // Parsing the whole list throws on a malformed address before any RCPT command is
                // sent. The result is discarded.
                LumiSoft.Net.Mail.Mail_t_AddressList.Parse(pSendMailInfo.Recipient);

                string[] source = Array.Empty<string>();
                // Commas and semicolons split the string into individual recipients.
                if (pSendMailInfo.Recipient.IndexOfAny(new[] { ';', ',' }) != -1)
                {
                    source = (pSendMailInfo.Recipient.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries));
                }

                foreach (var recipient in source)
                {
                    pClient.RcptTo(Mail_t_Mailbox.Parse(recipient).Address);
                }
            }
            else
            {
                pClient.RcptTo(pSendMailInfo.Recipient);
            }

            // Cc and Bcc addresses are always registered as envelope recipients, whichever branch
            // handled the main recipients.
            if (pSendMailInfo.Mail.Cc != null && pSendMailInfo.Mail.Cc.Count > 0)
            {
                foreach (var item in pSendMailInfo.Mail.Cc.Mailboxes)
                {
                    pClient.RcptTo(item.Address);
                }
            }

            if (pSendMailInfo.Mail.Bcc == null || pSendMailInfo.Mail.Bcc.Count <= 0)
            {
                return;
            }

            foreach (var mailbox in pSendMailInfo.Mail.Bcc.Mailboxes)
            {
                pClient.RcptTo(mailbox.Address);
            }
        }

        /// <summary>
        /// Bereitet den Client auf die Kommunikation mit dem Mailserver vor.
        /// </summary>
        /// <param name="pSendMailInfo">Eigenschaften für den Versand.</param>
        /// <exception cref="ArgumentNullException">Ausnahme wird geworfen, falls der Parameter die Referenz null hält.</exception>
        private static void PrepareClientInfo(SendMailInfo pSendMailInfo)
        {
            // The host lookup needs the sender's domain, so a message without a From address is
            // rejected before any DNS query.
            if (pSendMailInfo.Mail.From.Count == 0)
            {
                throw new SendMailFailedException(Jam.Properties.Resources.NoSenderSpecified);
            }

            var domain = pSendMailInfo.Mail.From[0].Domain;
            var queryClient = new Dns_Client();

            try
            {
                // Only the first MX record returned is used. Every count above zero gives the same
                // result.
                var records = queryClient.QueryMXRecords(domain);
                if (records != null)
                {
                    switch (records.Count)
                    {
                        case 0:
                            break;
                        default:
                            pSendMailInfo.HostName = records[0].Host;
                            return;
                        case 1:
                            pSendMailInfo.HostName = records[0].Host;
                            return;
                        case 2:
                            pSendMailInfo.HostName = records[0].Host;
                            return;
                    }
                }

                // When the sender domain has no MX records, the local machine name is used as the
                // host name.
                pSendMailInfo.HostName = Dns.GetHostName();
            }
            finally
            {
                // The DNS client is disposed even when the MX query throws.
                if (queryClient != null)
                {
                    queryClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Sendet eine Nachricht durch den aktuellen aktuellen smtp-Client.
        /// </summary>
        /// <param name="pMessage">Nachricht welche versendet werden soll.</param>
        /// <exception cref="ArgumentNullException">Ausnahme wird geworfen, falls der Parameter die Referenz null hält.</exception>
        private void ProofMailMessage(Mail_Message pMessage)
        {
            var memoryStream = new MemoryStream();
            try
            {
                // Headers are written as Q-encoded words in UTF-8, so non-ASCII subjects and names
                // stay readable.
                pMessage.ToStream(memoryStream, new MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding.Q, Encoding.UTF8), Encoding.UTF8);
                // Rewind the stream so SendMessage reads the serialized message from the start.
                memoryStream.Position = 0L;

                this.SendMessage(memoryStream);
            }
            finally
            {
                if (memoryStream != null)
                {
                    memoryStream.Dispose();
                }
            }
        }
    }
}
