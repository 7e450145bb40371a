namespace Jam.ErrorReporting
{
    /// <summary>
    /// Values put into the error report mail by <see cref="ErrorReportSending"/>.
    /// </summary>
    public static class ValT
    {
        /// <summary>First line of every report's text in the mail.</summary>
        public const string Notification = "An error occurred in the application and was reported automatically.";

        /// <summary>Date format (day.month.year_hour.minute.second) of the archive folder of a send.</summary>
        public const string DateMaskRu = "dd.MM.yyyy_HH.mm.ss";
    }
}
