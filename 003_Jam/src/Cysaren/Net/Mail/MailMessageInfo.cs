/*
 * Keeps a mail's subject, sender, address lists and content next to a Mail_Message and builds
 * either side from the other. The addressing constructors turn address strings into mailboxes and
 * have CysarenSMTPClient build the message. The Mail_Message constructor copies the addresses back
 * into string collections. The properties are plain fields, so changing them after construction
 * leaves Mail unchanged, and changing Mail leaves them unchanged.
 */
#pragma warning disable 1591
#nullable disable

using System;
using System.Collections.Generic;
using System.Linq;
using Jam.Utils;
using LumiSoft.Net.Mail;

namespace Jam.Net.Mail
{
    [Obsolete("Use code from Cysaren.Net.Mail project instead. (15.07.2019)")]
    public class MailMessageInfo
    {
        private bool _AddXprocessNoHeader;
        private StringCollectionEx _BCCRecipients;
        private StringCollectionEx _CCRecipients;
        private string _Content;
        private string _HTMLContent;
        private Mail_Message _Mail;
        private StringCollectionEx _Recipients;
        private string _Sender;
        private string _Subject;

        public MailMessageInfo()
        {
        }

        /// <summary>
        /// Wraps the recipient string in a StringCollectionEx and chains to the collection
        /// constructor. How the string is split into addresses is left to StringCollectionEx.
        /// </summary>
        public MailMessageInfo(string pSubject, string pSender, string pRecipients, StringCollectionEx pCCRecipients,
            StringCollectionEx pBCCRecipients, bool pAddXprocessNoHeader, string pContent, string pHTMLContent) : this(
            pSubject, pSender, new StringCollectionEx(pRecipients), pCCRecipients, pBCCRecipients,
            pAddXprocessNoHeader, pContent, pHTMLContent)
        {
        }

        /// <summary>
        /// The properties are set first, and the mailbox lists are then built from them. Recipients
        /// must not be null, or the foreach below throws NullReferenceException. Null CC or BCC
        /// collections become empty lists instead. Each mailbox gets an empty display name.
        /// </summary>
        public MailMessageInfo(string pSubject, string pSender, StringCollectionEx pRecipients,
            StringCollectionEx pCCRecipients, StringCollectionEx pBCCRecipients, bool pAddXprocessNoHeader,
            string pContent, string pHTMLContent)
        {
            Subject = pSubject;
            Recipients = pRecipients;
            Sender = pSender;
            CCRecipients = pCCRecipients;
            BCCRecipients = pBCCRecipients;
            AddXprocessNoHeader = pAddXprocessNoHeader;
            List<Mail_t_Mailbox> lTO = new List<Mail_t_Mailbox>();
            foreach (string lAddress in Recipients)
            {
                lTO.Add(new Mail_t_Mailbox(string.Empty, lAddress));
            }

            IList<Mail_t_Mailbox> lCC;
            if (CCRecipients != null)
            {
                lCC = new List<Mail_t_Mailbox>();
                foreach (string lAddress in CCRecipients)
                {
                    lCC.Add(new Mail_t_Mailbox(string.Empty, lAddress));
                }
            }
            else
            {
                lCC = new List<Mail_t_Mailbox>();
            }

            IList<Mail_t_Mailbox> lBCC;
            if (BCCRecipients != null)
            {
                lBCC = new List<Mail_t_Mailbox>();
                foreach (string lAddress in BCCRecipients)
                {
                    lBCC.Add(new Mail_t_Mailbox(string.Empty, lAddress));
                }
            }
            else
            {
                lBCC = new List<Mail_t_Mailbox>();
            }

            // Built from pSender directly, which at this point equals Sender.
            Mail_t_Mailbox lFROM = new Mail_t_Mailbox(string.Empty, pSender);
            Content = pContent;
            HTMLContent = pHTMLContent;
            Mail = CysarenSMTPClient.CreateMail_Message(Subject, lFROM, lTO, lCC, lBCC, AddXprocessNoHeader);
            // Body content is added only when the plain text is non-empty. For example, Content ""
            // with non-empty HTML gives a message without any content added.
            if (!(string.IsNullOrEmpty(Content)))
            {
                CysarenSMTPClient.AddMailContent(Mail, Content, pHTMLContent);
            }
        }

        /// <summary>
        /// Reads the addresses back out of an existing message. The collection properties are
        /// created here as empty collections before the addresses are added.
        /// </summary>
        public MailMessageInfo(Mail_Message pMail)
        {
            // Keeps the given message reference. The collections below are filled from it, but
            // Content and HTMLContent stay null.
            Mail = pMail;
            Recipients = new StringCollectionEx();
            CCRecipients = new StringCollectionEx();
            BCCRecipients = new StringCollectionEx();
            foreach (Mail_t_Mailbox lTO in pMail.To)
            {
                Recipients.Add(lTO.Address);
            }

            foreach (Mail_t_Mailbox lCC in pMail.Cc)
            {
                CCRecipients.Add(lCC.Address);
            }

            foreach (Mail_t_Mailbox lBCC in pMail.Bcc)
            {
                BCCRecipients.Add(lBCC.Address);
            }

            Subject = pMail.Subject;
            // Sender is set only when there is exactly one From mailbox; with none or several it
            // stays null.
            if ((pMail.From.Count == 1))
            {
                Sender = pMail.From[0].Address;
            }
        }

        public bool AddXprocessNoHeader
        {
            get { return _AddXprocessNoHeader; }
            set { _AddXprocessNoHeader = value; }
        }

        public StringCollectionEx BCCRecipients
        {
            get { return _BCCRecipients; }
            set { _BCCRecipients = value; }
        }

        public StringCollectionEx CCRecipients
        {
            get { return _CCRecipients; }
            set { _CCRecipients = value; }
        }

        public string Content
        {
            get { return _Content; }
            set { _Content = value; }
        }

        public string HTMLContent
        {
            get { return _HTMLContent; }
            set { _HTMLContent = value; }
        }

        public Mail_Message Mail
        {
            get { return _Mail; }
            set { _Mail = value; }
        }

        public StringCollectionEx Recipients
        {
            get { return _Recipients; }
            set { _Recipients = value; }
        }

        public string Sender
        {
            get { return _Sender; }
            set { _Sender = value; }
        }

        public string Subject
        {
            get { return _Subject; }
            set { _Subject = value; }
        }
    }
}
