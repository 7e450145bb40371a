/*
 * Packs one or more error reports into a ZIP archive, delivers it, and then deletes the reports'
 * screenshots and exported exception files. SendReportMail writes each report's text to a
 * temporary file and adds it, with any existing screenshot, to the archive. The last report alone
 * supplies the subject, body and sender. If a DeliverEmail handler is subscribed, it gets the
 * archive path and the text of all reports. Otherwise a multipart HTTP POST is tried first, with
 * SMTP as the fallback when the POST throws, and any delivery failure returns false before
 * cleanup.
 */
namespace Jam.ErrorReporting
{
    using Ionic.Zip;
    using Jam.ExtensionMethods;
    using Jam.Forms;
    using Jam.IO;
    using Net;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Mail;
    using System.Net.Mime;
    using System.Web;

    /// <summary>
    /// Статический класс для работы с отправкой отчетов об ошибке.
    /// </summary>
    public static class ErrorReportSending
    {
        /// <summary>
        /// When at least one handler is subscribed, it replaces both built-in transports; it is
        /// raised with a null sender.
        /// </summary>
        public static event EventHandler<MailEventArgs> DeliverEmail;

        #region private static

        /// <summary>
        /// Сборка сообщения об ошибке из объекта Exception.
        /// </summary>
        /// <param name="e">Класс информации об исключении.</param>
        /// <returns>Строка, представляющая информацию об исключении.</returns>
        private static string getErrorString(ExceptionDetail e)
        {
            // The joined template is formatted with three arguments: the notification text, the
            // user's e-mail and the report's string form.
            var fmt = (StatusInfo.MAIL_FORMAT + Environment.NewLine + Environment.NewLine + StatusInfo.MAIL_FORMAT_DETAILS)
                .FormatString(ValT.Notification, e.UserEmail, $"{e}");
            return fmt;
        }

        /// <summary>
        /// Сборка сообщения об ошибках из объектов Exception.
        /// </summary>
        /// <param name="e">Коллекция объектов Exception.</param>
        /// <returns>Строка, представляющая информацию об исключениях.</returns>
        private static string getErrorString(IEnumerable<ExceptionDetail> e)
        {
            // Reports are appended in order, each followed by the MAIL_LINE separator and a
            // newline; an empty collection yields an empty string.
            var sb = string.Empty;

            e.ForEach(x =>
            {
                sb += getErrorString(x) + StatusInfo.MAIL_LINE + Environment.NewLine;
            });

            return sb;
        }

        /// <summary>
        /// Сборка заголовка сообщения об ошибке из объекта Exception.
        /// </summary>
        /// <param name="e">Класс информации об исключении.</param>
        /// <returns>Строка, представляющая заголовок сообщения об исключении.</returns>
        private static string getErrorMailHead(ExceptionDetail e)
        {
            // The subject is built from the application name and kernel version of the given
            // report only.
            var mailHead = StatusInfo.MAIL_ERROR_SUBJ.FormatString(e.AppInfo.ApplicationName, e.AppInfo.KernelVersion);

            return mailHead;
        }

        /// <summary>
        /// Сформировать и отправить HTTP-запрос.
        /// </summary>
        /// <param name="pUri">URI для отправки данных.</param>
        /// <param name="pfTexts">Коллекция HTTP-значений.</param>
        /// <param name="pAttachPath">Путь к файлу для вложения.</param>
        /// <returns>Объект ответа на HTTP-запрос.</returns>
        private static HttpWebResponse prepareAndSendPost(Uri pUri,
            Dictionary<string, string> pfTexts,
            string pAttachPath)
        {
            // The User-Agent header carries the product name and short version from the core
            // object.
            var urlFormPoster = new HttpForm(pUri)
            {
                UserAgent = $"{BrineFen.CoreObject.ProductVarName} {BrineFen.CoreObject.VersionShort}"
            };

            foreach (var ftItem in pfTexts)
                urlFormPoster.SetValue(ftItem.Key, ftItem.Value);

            // The file is attached under a fixed field name after all text fields have been set.
            urlFormPoster.AttachFile(StatusInfo.HTTP_ATTACH_NAME, pAttachPath);
            // The response is returned unchecked; the caller decides what a non-OK status means.
            return urlFormPoster.Submit();
        }

        #endregion

        /// <summary>
        /// Сформировать архив сообщения об ошибке и отправить его на почту для анализа.
        /// </summary>
        /// <param name="pErrorReports">Коллекция отчетов об ошибках.</param>
        /// <param name="pEmailDestination">E-mail получателя.</param>
        /// <param name="pEmailSource">E-mail для теста.</param>
        /// <returns>TRUE, если архив успешно отправлен по почте.</returns>
        public static bool SendReportMail(IEnumerable<ExceptionDetail> pErrorReports,
            string pEmailDestination,
            string pEmailSource = null)
        {
            ExceptionDetail[] eReports;

            // An array is used as is; any other sequence is materialised once, so it is not
            // enumerated several times below.
            if (!(pErrorReports is ExceptionDetail[]))
                eReports = pErrorReports.ToArray();
            else
                eReports = pErrorReports as ExceptionDetail[];

            // Last() throws InvalidOperationException on an empty collection, so at least one
            // report is required.
            var entReport = eReports.Last();

            var hasScreenShot = !string.IsNullOrEmpty(entReport.ScreenshotPath)
                && File.Exists(entReport.ScreenshotPath);

            var mailHead = getErrorMailHead(entReport);
            var mailBody = StatusInfo.MAIL_TEMPLATE + getErrorString(entReport) + StatusInfo.MAIL_TEMPLATE_END;
            // A non-null pEmailSource, even an empty string, overrides the report's user e-mail.
            var mailFrom = pEmailSource == null ? entReport.UserEmail : pEmailSource;
            // The same timestamp prefix is shared by every archive folder name built in the loop
            // below.
            var mailDateT = $"{DateTime.Now.ToString(ValT.DateMaskRu, CultureInfo.InvariantCulture)}_";

            if (hasScreenShot)
            {
                // If the body has no line break, IndexOf returns -1, and the screenshot notice is
                // inserted at the very start of the body.
                var idxBody = mailBody.IndexOf(Environment.NewLine, StringComparison.Ordinal);
                mailBody = mailBody.Insert(idxBody + 1, StatusInfo.MAIL_TEMPLATE_WITH_SCR + Environment.NewLine);
            }

            // Delivery runs inside this block, so the archive's TempFile is not yet disposed while
            // it is sent or passed to handlers.
            using (var exArchText = new TempFile(StatusInfo.EXCEPTION_ARCHIVE))
            {
                //безопасное создание ZIP-архива с сим-вложениями
                using (var exArchMtn = new ZipFile())
                {
                    // The per-report temporary files must outlive the loop, because DotNetZip
                    // reads added files only when Save is called.
                    var filesList = new List<TempFile>();
                    ExceptionDetail entRepTmp;

                    for (var iCnt = 0; iCnt < eReports.Length; iCnt++)
                    {
                        entRepTmp = eReports[iCnt];

                        var tempDir = new TempFile(StatusInfo.FILENAME_EXCEPTION);
                        Files.SaveToTxtFile(getErrorString(entRepTmp), tempDir.FilePath);

                        // AddFile's second argument is the folder inside the archive. Each
                        // report's text and screenshot therefore go into a folder named timestamp
                        // plus ReportId, for example a prefix followed by ReportId 7.
                        exArchMtn.AddFile(tempDir.FilePath, mailDateT + entRepTmp.ReportId);
                        filesList.Add(tempDir);

                        // A report without a screenshot path still has its text in the archive.
                        if (string.IsNullOrEmpty(entRepTmp.ScreenshotPath))
                            continue;

                        if (File.Exists(entRepTmp.ScreenshotPath))
                            exArchMtn.AddFile(entRepTmp.ScreenshotPath, mailDateT + entRepTmp.ReportId);
                    }

                    exArchMtn.Save(exArchText.FilePath);
                    // The temporary text files are disposed only after Save has read them into the
                    // archive.
                    filesList.ForEach(x => x.Dispose());

                    try
                    {
                        if (DeliverEmail == null)
                        {
                            try
                            {
                                // Any exception from the API path, including the HttpException
                                // thrown for a non-OK status, falls through to SMTP. If SMTP also
                                // throws, the outer catch returns false.
                                sendReportViaAPI(
                                    exArchText,
                                    mailHead, mailBody, mailFrom,
                                    pEmailDestination);
                            }
                            catch (Exception)
                            {
                                sendReportViaSMTP(
                                    exArchText,
                                    mailHead, mailBody, mailFrom,
                                    pEmailDestination);
                            }
                        }
                        else
                        {
                            // The handler gets the concatenated text of every report without the
                            // mail template, plus a one-item list holding the archive path.
                            DeliverEmail?.Invoke(null, 
                                new MailEventArgs(
                                    getErrorString(eReports),
                                    getErrorMailHead(eReports.Last()),
                                    new List<string> { exArchText.FilePath }));
                        }
                    }
                    catch (Exception)
                    {
                        // Returning here skips the deletion loop, so screenshots and exported
                        // files remain on disk after a failed delivery.
                        return false;
                    }
                }
            }

            //Удаление СИ и файлов исключений
            for (var iCnt = 0; iCnt < eReports.Length; iCnt++)
            {
                var eIt = eReports[iCnt];

                // Screenshots are deleted for every report, whether or not the file was found when
                // the archive was built.
                if (!string.IsNullOrEmpty(eIt.ScreenshotPath))
                    if (File.Exists(eIt.ScreenshotPath))
                        File.Delete(eIt.ScreenshotPath); //удаление СИ

                // The exported exception file's name comes from EXPORTED_EXCEPT_N formatted with
                // the ReportId, inside the error report folder.
                var exceptFilePath = Path.Combine(ErrorReport.ErrorReportFolder,
                    StatusInfo.EXPORTED_EXCEPT_N.FormatString(eIt.ReportId));

                if (!File.Exists(exceptFilePath))
                    continue;

                File.Delete(exceptFilePath); //удаление созданных и ранее. 
            }

            return true;
        }

        /// <summary>
        /// Отправка сообщения об ошибке на сервера компании.
        /// </summary>
        /// <param name="exArchTxt">Архив с отчетом. Путь</param>
        /// <param name="mailHead">Заголовок e-mail.</param>
        /// <param name="mailBody">Описание проблемы</param>
        /// <param name="mailFrom">e-mail отправителя.</param>
        /// <param name="pEmailDestination">Получатель.</param>
        private static void sendReportViaAPI(TempFile
                exArchTxt, 
            string mailHead, string mailBody, string mailFrom,
            string pEmailDestination)
        {
            // Form keys are the constant names produced by nameof, not their values. The sender
            // address goes, wrapped in minimal HTML, under the content key, and the mail body goes
            // under the destination key.
            var resp = prepareAndSendPost(new Uri(StatusInfo.URL_API),
                new Dictionary<string, string>
                {
                    {nameof(StatusInfo.ERROR_MAIL_CLIENT), pEmailDestination},
                    {nameof(StatusInfo.ERROR_MAIL_CONTENT), $"<html><body>{mailFrom} </body></html>" },
                    {nameof(StatusInfo.ERROR_MAIL_TITLE), mailHead },
                    {nameof(StatusInfo.ERROR_MAIL_DESTINATION), mailBody },
                    {nameof(StatusInfo.ERROR_MAIL_FROM), nameof(StatusInfo.ERROR_CLIENT)}
                }, exArchTxt.FilePath);

            // Any status other than 200 becomes an HttpException carrying the numeric code, which
            // the caller treats as a signal to use SMTP.
            if (resp.StatusCode != HttpStatusCode.OK)
            {
                throw new HttpException((int)resp.StatusCode,
                    StatusInfo.ERROR_HTTP_CODE.FormatString(resp.Method));
            }
        }

        /// <summary>
        /// Отправка сообщения об ошибке на почту компании через SMTP.
        /// </summary>
        /// <param name="exArchTxt">Архив с отчетом. Путь</param>
        /// <param name="mailHead">Заголовок e-mail.</param>
        /// <param name="mailBody">Описание проблемы</param>
        /// <param name="mailFrom">e-mail отправителя.</param>
        /// <param name="pEmailDestination">Получатель.</param>
        private static void sendReportViaSMTP(TempFile
                exArchTxt, string mailHead, string mailBody,
            string mailFrom, string pEmailDestination)
        {
            using (var mailSelf = new MailMessage())
            {
                // MailAddress throws on a null or malformed address. That exception reaches
                // SendReportMail's outer catch, which returns false.
                mailSelf.From = new MailAddress(mailFrom);
                mailSelf.To.Add(new MailAddress(pEmailDestination));

                mailSelf.Subject = mailHead;
                mailSelf.Body = mailBody;

                // The template-wrapped body is marked as HTML, and the archive is attached with
                // the content type from POSTBOX_ATTACH_TYPE.
                mailSelf.IsBodyHtml = true;
                mailSelf.Attachments.Add(new Attachment(exArchTxt.FilePath, new ContentType(StatusInfo.POSTBOX_ATTACH_TYPE)));

                using (var smtpClient = new SmtpClient())
                {
                    smtpClient.Host = StatusInfo.POSTBOX_URL;
                    // Port 25 is fixed, and this code sets no credentials or SSL on the client.
                    smtpClient.Port = 25;
                    smtpClient.Send(mailSelf);
                }
            }
        }
    }
}
