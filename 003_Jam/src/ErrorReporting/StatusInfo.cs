namespace Jam.ErrorReporting
{
    using System;
    using System.Configuration;

    /// <summary>
    /// Texts, names and addresses used by <see cref="ErrorReportSending"/> to pack and deliver error
    /// reports.
    /// </summary>
    public static class StatusInfo
    {
        /// <summary>
        /// Null until a setter runs. Assigning null again restores reading from the application
        /// settings.
        /// </summary>
        private static string urlApi;
        private static string postboxUrl;

        /// <summary>
        /// Gets or sets the address of the web service the report archive is posted to. Unless set
        /// here, it is read from the application setting of the same name; there is no default.
        /// </summary>
        public static string URL_API
        {
            // Read from the configuration on every access, not cached. AppSettings gives null for
            // a missing key, so this can return null.
            get => urlApi ?? ConfigurationManager.AppSettings[nameof(URL_API)];
            // An empty string counts as set and hides the application setting. Only null falls
            // back.
            set => urlApi = value;
        }

        /// <summary>
        /// Gets or sets the SMTP host that takes the report mail when the web service fails. Unless
        /// set here, it is read from the application setting of the same name; there is no default.
        /// </summary>
        public static string POSTBOX_URL
        {
            // Same rule as URL_API: read on every access, and null when neither is set.
            get => postboxUrl ?? ConfigurationManager.AppSettings[nameof(POSTBOX_URL)];
            // As with URL_API, an empty string hides the application setting, and null restores
            // it.
            set => postboxUrl = value;
        }

        /// <summary>Head of one report's text: {0} the notification, {1} the user's e-mail address.</summary>
        public static readonly string MAIL_FORMAT = "{0}" + Environment.NewLine + "E-mail of the user: {1}";

        /// <summary>Details of one report's text: {2} the report.</summary>
        public static readonly string MAIL_FORMAT_DETAILS = "Report:" + Environment.NewLine + "{2}";

        /// <summary>Line that follows every report in a text of several reports.</summary>
        public const string MAIL_LINE = "----------------------------------------------------------------------";

        /// <summary>Subject of the report mail: {0} the application, {1} its kernel version.</summary>
        public const string MAIL_ERROR_SUBJ = "Error report: {0} {1}";

        /// <summary>Start of the HTML mail body; it ends with a line break.</summary>
        public static readonly string MAIL_TEMPLATE = "<html><body><pre>" + Environment.NewLine;

        /// <summary>End of the HTML mail body.</summary>
        public const string MAIL_TEMPLATE_END = "</pre></body></html>";

        /// <summary>Note put after the first line of the mail body when a screenshot is attached.</summary>
        public const string MAIL_TEMPLATE_WITH_SCR = "A screenshot of the screen at the time of the error is in the attached archive.";

        /// <summary>Extension of the temporary report archive.</summary>
        public const string EXCEPTION_ARCHIVE = ".zip";

        /// <summary>Name of one report's text in the archive.</summary>
        public const string FILENAME_EXCEPTION = "ErrorReport.txt";

        /// <summary>Name of a saved report in the report folder: {0} the report id, as <see cref="ExceptionDetail.SaveReport"/> names it.</summary>
        public const string EXPORTED_EXCEPT_N = "ErrorReport_{0}.xml";

        /// <summary>Form field that carries the archive in the web service request.</summary>
        public const string HTTP_ATTACH_NAME = "attachment";

        /// <summary>Message of a failed web service request: {0} the request method.</summary>
        public const string ERROR_HTTP_CODE = "The error report {0} request was not accepted.";

        /// <summary>Content type of the archive attached to the report mail.</summary>
        public const string POSTBOX_ATTACH_TYPE = "application/zip";

        // Form fields of the web service request: the request sends their names as keys.

        /// <summary>Form field of the recipient.</summary>
        public const string ERROR_MAIL_CLIENT = nameof(ERROR_MAIL_CLIENT);

        /// <summary>Form field of the sender's content.</summary>
        public const string ERROR_MAIL_CONTENT = nameof(ERROR_MAIL_CONTENT);

        /// <summary>Form field of the subject.</summary>
        public const string ERROR_MAIL_TITLE = nameof(ERROR_MAIL_TITLE);

        /// <summary>Form field of the report text.</summary>
        public const string ERROR_MAIL_DESTINATION = nameof(ERROR_MAIL_DESTINATION);

        /// <summary>Form field of the sending client.</summary>
        public const string ERROR_MAIL_FROM = nameof(ERROR_MAIL_FROM);

        /// <summary>Name of the sending client, sent as the value of <see cref="ERROR_MAIL_FROM"/>.</summary>
        public const string ERROR_CLIENT = nameof(ERROR_CLIENT);
    }
}
