/*
 * Bundles SMTP connection settings (server, port, credentials, SSL and TLS flags, certificate
 * callback and retry flag) with the message to send. Mail and Sender are not stored here but
 * forwarded to the MailInfo object, which is created on first use. Recipient is kept separately
 * from the message's address lists. The defaults are port 25, the local machine name as server,
 * the DNS host name as HostName and UseAttempts true.
 */
#pragma warning disable 1591
#nullable disable

using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using Jam.Utils;
using LumiSoft.Net.Mail;

namespace Jam.Net.Mail
{
    [Obsolete("Use code from Cysaren.Net.Mail project instead. (15.07.2019)")]
    public class SendMailInfo
    {
        private MailMessageInfo _MailInfo;
        private RemoteCertificateValidationCallback _CertificateValidationCallback;
        /// <summary>
        /// Field initialisers run for every constructor, so Dns.GetHostName is called even when
        /// HostName is set afterwards.
        /// </summary>
        private string _HostName = Dns.GetHostName();
        private string _Password;
        private int _Port = 25;
        private string _Recipient;
        private string _Server = Environment.MachineName;
        private bool _UseAttempts = true;
        private bool _UseSSL;
        private bool _UseTLS;
        private string _Username;

        public SendMailInfo()
        {
        }

        /// <summary>
        /// The same text is passed as both plain and HTML content. The recipient only goes into the
        /// message's To list, and the Recipient property stays null.
        /// </summary>
        public SendMailInfo(string pServer, string pSubject, string pSender, string pRecipient, string pContent)
        {
            MailInfo = new MailMessageInfo(pSubject, pSender, pRecipient, null, null, false, pContent, pContent);
            Server = pServer;
        }

        /// <summary>
        /// Assigning Mail goes through the MailInfo getter, which creates an empty MailMessageInfo
        /// to hold the message. Sender then writes into that object, and Recipient is stored here
        /// without being added to the message.
        /// </summary>
        public SendMailInfo(Mail_Message pMail, string pServer, string pSMTP_From, string pSMTP_RCPTTO)
        {
            Mail = pMail;
            Server = pServer;
            Sender = pSMTP_From;
            Recipient = pSMTP_RCPTTO;
        }

        public SendMailInfo(Mail_Message pMail, string pSMTPServer, int pSMTPPort, string pSMTP_From,
            string pSMTP_RCPTTO, string pSMTPUsername, string pSMTPUserPassword, bool pUseSSL, bool pUseTLS,
            RemoteCertificateValidationCallback pCertificateValidationCallback, bool pUseAttempts)
        {
            Mail = pMail;
            Server = pSMTPServer;
            Port = pSMTPPort;
            Sender = pSMTP_From;
            Recipient = pSMTP_RCPTTO;
            UseSSL = pUseSSL;
            UseTLS = pUseTLS;
            CertificateValidationCallback = pCertificateValidationCallback;
            Username = pSMTPUsername;
            UseAttempts = pUseAttempts;
            Password = pSMTPUserPassword;
        }

        public RemoteCertificateValidationCallback CertificateValidationCallback
        {
            get { return _CertificateValidationCallback; }
            set { _CertificateValidationCallback = value; }
        }

        public string HostName
        {
            get { return _HostName; }
            set { _HostName = value; }
        }

        /// <summary>
        /// Reading Mail on a fresh instance creates an empty MailMessageInfo and returns null.
        /// </summary>
        public Mail_Message Mail
        {
            get { return MailInfo.Mail; }
            set { MailInfo.Mail = value; }
        }

        /// <summary>
        /// Created on first read. Assigning null makes the next read create a new empty object, so
        /// Mail and Sender are lost.
        /// </summary>
        public MailMessageInfo MailInfo
        {
            get
            {
                if ((_MailInfo == null))
                {
                    _MailInfo = new MailMessageInfo();
                }

                return _MailInfo;
            }

            set { _MailInfo = value; }
        }

        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        public int Port
        {
            get { return _Port; }
            set { _Port = value; }
        }

        public string Recipient
        {
            get { return _Recipient; }
            set { _Recipient = value; }
        }

        /// <summary>
        /// Stored in MailInfo.Sender, so assigning another MailInfo also changes Sender.
        /// </summary>
        public string Sender
        {
            get { return MailInfo.Sender; }
            set { MailInfo.Sender = value; }
        }

        public string Server
        {
            get { return _Server; }
            set { _Server = value; }
        }

        public bool UseAttempts
        {
            get { return _UseAttempts; }
            set { _UseAttempts = value; }
        }

        public bool UseSSL
        {
            get { return _UseSSL; }
            set { _UseSSL = value; }
        }

        public bool UseTLS
        {
            get { return _UseTLS; }
            set { _UseTLS = value; }
        }

        public string Username
        {
            get { return _Username; }
            set { _Username = value; }
        }
    }
}
