using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zip;
using Jam.Diagnostics.Logging;
using Jam.ErrorReporting;
using Jam.IO;
using Jam.Net;
using Xunit;

namespace Jam.Tests
{
    // ErrorReport keeps its settings in static fields and reads BrineFen.CoreObject, hence the collection.
    [Collection("BrineFen")]
    public class ErrorReportingTests : IDisposable
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private readonly BrineFenObject _oldCore = BrineFen.CoreObject;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ErrorReportingTests" + Guid.NewGuid().ToString("N"));

        // CreateReport also logs the report to the application event log, which Mono keeps in files under this
        // folder (its default one fails); the same folder as the logging tests use.
        static ErrorReportingTests()
        {
            TestEnvironment.UseFileBackedEventLog();
        }

        public ErrorReportingTests()
        {
            BrineFen.CoreObject = new BrineFenObject { Product = "Sample", ProductVarName = "Sample", Version = new Version(1, 2, 3, 4) };
            ErrorReport.InitErrorReporting(BrineFen.CoreObject);
            ErrorReport.ErrorReportFolder = _folder;
            ErrorReport.EmailAddressDestination = "support@example.com";
        }

        public void Dispose()
        {
            BrineFen.CoreObject = _oldCore;
            ErrorReport.Callback = null;
            ErrorReport.AdditionalInformationCallback = null;
            ErrorReport.Silent = false;
            ErrorReport.AutomaticSend = true;
            ErrorReport.ErrorReportFolder = null;
            StatusInfo.URL_API = null;
            StatusInfo.POSTBOX_URL = null;
            foreach (EventLogAppender lAppender in Log.Appenders.OfType<EventLogAppender>().ToList())
            {
                Log.Appenders.Remove(lAppender);
            }

            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        private static ErrorReport SaveNewReport(string pMessage)
        {
            ErrorReport lReport = ErrorReport.CreateReport(null, new InvalidOperationException(pMessage, new ArgumentException("inner of " + pMessage)));
            lReport.ExceptionDetail.SaveReport();
            return lReport;
        }

        // The report carries the application, the exception chain and the assemblies, and is saved as
        // ErrorReport_{id}.xml, from which it loads back.
        [Fact]
        public void CreateReportBuildsAReportThatSavesAndLoadsBack()
        {
            ErrorReport.AdditionalInformationCallback = () => new Dictionary<string, string> { { "Customer", "42" } };

            ErrorReport lReport = SaveNewReport("outer");

            Assert.StartsWith("System.InvalidOperationException: outer", lReport.ExceptionSummary);
            Assert.True(File.Exists(Path.Combine(_folder, "ErrorReport_" + lReport.ExceptionDetail.ReportId + ".xml")));
            ExceptionDetail lLoaded = Assert.Single(ErrorReport.SavedErrorReports);
            Assert.Equal(lReport.ExceptionDetail.ReportId, lLoaded.ReportId);
            Assert.Equal("Sample", lLoaded.AppInfo.ApplicationName);
            Assert.Equal("1.2.3.4", lLoaded.AppInfo.KernelVersion);
            Assert.Equal("42", lLoaded.AppInfo.AdditionalInformation.Single(e => e.Key == "Customer").Value);
            Assert.Equal("outer", lLoaded.ExceptionInfo.ExceptionData.Message);
            Assert.Equal("inner of outer", Assert.Single(lLoaded.ExceptionInfo.InnerExceptions).Message);
            Assert.Contains(lLoaded.LoadedAssemblies, e => Path.GetFileName(e.Location) == "Jam.dll");
            Assert.NotNull(lLoaded.OSInfo);
        }

        // A callback that marks the exception handled stops the report.
        [Fact]
        public void CreateReportGivesNoReportWhenTheCallbackHandledIt()
        {
            ErrorReport.Callback = e => e.Handled = true;

            Assert.Null(ErrorReport.CreateReport(null, new InvalidOperationException("handled")));
        }

        // HandleException in silent mode without automatic sending saves the report for later.
        [Fact]
        public void HandleExceptionSilentlySavesTheReportWhenNotSendingAutomatically()
        {
            ErrorReport.Silent = true;
            ErrorReport.AutomaticSend = false;

            ErrorReport.HandleException(this, new InvalidOperationException("caught"));

            Assert.Equal("caught", Assert.Single(ErrorReport.SavedErrorReports).ExceptionInfo.ExceptionData.Message);

            // Outside silent mode, with no report window given to InitErrorReporting, the report
            // is saved the same way.
            ErrorReport.Silent = false;
            ErrorReport.HandleException(this, new InvalidOperationException("no window"));

            Assert.Contains(ErrorReport.SavedErrorReports, e => e.ExceptionInfo.ExceptionData.Message == "no window");
        }

        // The saved reports go zipped to the web service at URL_API, and their files are deleted.
        [Fact]
        public void SendSavedReportsPostsTheArchiveToTheWebService()
        {
            SaveNewReport("first");
            ErrorReport lSecond = SaveNewReport("second");
            using (var lServer = new FormServer(HttpStatusCode.OK))
            {
                StatusInfo.URL_API = lServer.Url;

                ErrorReport.SendSavedReports("user@example.com");

                Dictionary<string, byte[]> lForm = lServer.Form;
                Assert.Equal("support@example.com", Latin1.GetString(lForm["ERROR_MAIL_CLIENT"]));
                Assert.Equal("Error report: Sample 1.2.3.4", Latin1.GetString(lForm["ERROR_MAIL_TITLE"]));
                Assert.Contains("user@example.com", Latin1.GetString(lForm["ERROR_MAIL_CONTENT"]));
                using (ZipFile lZip = ZipFile.Read(new MemoryStream(lForm[StatusInfo.HTTP_ATTACH_NAME])))
                {
                    Assert.Equal(2, lZip.Entries.Count);
                    ZipEntry lEntry = lZip.Entries.Single(e => e.FileName.Contains(lSecond.ExceptionDetail.ReportId));
                    Assert.Matches(@"^\d\d\.\d\d\.\d{4}_\d\d\.\d\d\.\d\d_" + lSecond.ExceptionDetail.ReportId + @"/ErrorReport( \(\d+\))?\.txt$", lEntry.FileName);
                    var lText = new MemoryStream();
                    lEntry.Extract(lText);
                    Assert.Contains("inner of second", Encoding.UTF8.GetString(lText.ToArray()));
                }
            }

            Assert.Empty(Directory.GetFiles(_folder));
        }

        // When the web service refuses, the report goes by SMTP to POSTBOX_URL:25.
        [Fact]
        public void SendReportMailFallsBackToSmtpWhenTheWebServiceRefuses()
        {
            SaveNewReport("mailed");
            using (var lServer = new FormServer(HttpStatusCode.InternalServerError))
            using (var lSmtp = new SmtpServer())
            {
                StatusInfo.URL_API = lServer.Url;
                StatusInfo.POSTBOX_URL = "127.0.0.1";

                Assert.True(ErrorReportSending.SendReportMail(ErrorReport.SavedErrorReports, "support@example.com", "user@example.com"));

                string lMail = lSmtp.Mail;
                Assert.Contains("RCPT TO:<support@example.com>", lMail);
                Assert.Contains("Subject: Error report: Sample 1.2.3.4", lMail);
                Assert.Contains("application/zip", lMail);
            }

            Assert.Empty(Directory.GetFiles(_folder));
        }

        // Without a web service or SMTP host set (no defaults), sending fails and the saved report stays.
        [Fact]
        public void SendReportMailWithoutServersFailsAndKeepsTheReport()
        {
            SaveNewReport("kept");

            Assert.False(ErrorReportSending.SendReportMail(ErrorReport.SavedErrorReports, "support@example.com", "user@example.com"));

            Assert.Single(ErrorReport.SavedErrorReports);
        }

        // Both parts arrive under CRLF headers, the file byte for byte, and the
        // body ends with the closing delimiter.
        [Fact]
        public void HttpFormPostsAValueAndAFileAsMultipartForm()
        {
            string lFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
            byte[] lContent = { 0, 1, 2, 13, 10, 255 };
            File.WriteAllBytes(lFile, lContent);
            try
            {
                using (var lServer = new FormServer(HttpStatusCode.OK))
                using (HttpWebResponse lResponse = new HttpForm(new Uri(lServer.Url)).SetValue("a", "1").AttachFile("file", lFile).Submit())
                {
                    Assert.Equal(HttpStatusCode.OK, lResponse.StatusCode);
                    Assert.Equal("1", Latin1.GetString(lServer.Form["a"]));
                    Assert.Equal(lContent, lServer.Form["file"]);
                }

                // A missing file fails the submit with its own error, not with that of another request.
                Assert.Throws<FileNotFoundException>(() => new HttpForm(new Uri("http://127.0.0.1:9/report/")).AttachFile("file", lFile + ".missing").Submit());
            }
            finally
            {
                File.Delete(lFile);
            }
        }

        // Each temp file is a unique name under the application temp folder, deleted on Dispose.
        [Fact]
        public void TempFileIsUniqueAndDeletedOnDispose()
        {
            string lPath;
            using (var lTemp = new TempFile(".zip"))
            using (var lOther = new TempFile(".zip"))
            {
                lPath = lTemp.FilePath;
                Assert.NotEqual(lPath, lOther.FilePath);
                Assert.Equal(Files.GetApplicationTempPath(), Path.GetDirectoryName(lPath));
                Assert.EndsWith(".zip", lPath);
                File.WriteAllText(lPath, "data");
            }

            Assert.False(File.Exists(lPath));
        }

        // TempFile slip: a temp file in a folder it created deletes its file and then the folder.
        [Fact]
        public void TempFileDeletesItsFileAndTheFolderItCreated()
        {
            string lPath;
            using (var lTemp = new TempFile("ErrorReportingTests" + Guid.NewGuid().ToString("N"), ".zip", false, true))
            {
                lPath = lTemp.FilePath;
                File.WriteAllText(lPath, "data");
            }

            Assert.False(File.Exists(lPath));
            Assert.False(Directory.Exists(Path.GetDirectoryName(lPath)));
        }

        // A 127.0.0.1 HttpListener that answers one request with the given status and parses its
        // multipart/form-data body strictly (RFC 2046): "--B" CRLF, then parts of CRLF header lines, an empty
        // line and the content, each part ended by CRLF "--B" CRLF, the last by CRLF "--B--" CRLF.
        private sealed class FormServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly Task<Dictionary<string, byte[]>> _form;

            public FormServer(HttpStatusCode pStatus)
            {
                var lPort = new TcpListener(IPAddress.Loopback, 0);
                lPort.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)lPort.LocalEndpoint).Port + "/report/";
                lPort.Stop();
                _listener.Prefixes.Add(Url);
                _listener.Start();
                _form = Task.Run(() =>
                {
                    HttpListenerContext lContext = _listener.GetContext();
                    try
                    {
                        var lBody = new MemoryStream();
                        lContext.Request.InputStream.CopyTo(lBody);
                        string lBoundary = lContext.Request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1];
                        return Parse(Latin1.GetString(lBody.ToArray()), lBoundary);
                    }
                    finally
                    {
                        lContext.Response.StatusCode = (int)pStatus;
                        lContext.Response.Close();
                    }
                });
            }

            public string Url { get; }

            public Dictionary<string, byte[]> Form => _form.Result;

            private static Dictionary<string, byte[]> Parse(string pBody, string pBoundary)
            {
                string lFirst = "--" + pBoundary + "\r\n";
                string lClose = "\r\n--" + pBoundary + "--\r\n";
                Assert.StartsWith(lFirst, pBody);
                Assert.EndsWith(lClose, pBody);
                var lForm = new Dictionary<string, byte[]>();
                string lParts = pBody.Substring(lFirst.Length, pBody.Length - lFirst.Length - lClose.Length);
                foreach (string lPart in lParts.Split(new[] { "\r\n--" + pBoundary + "\r\n" }, StringSplitOptions.None))
                {
                    int lHeaderEnd = lPart.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    string lName = lPart.Substring(0, lHeaderEnd).Split(new[] { "name=\"" }, StringSplitOptions.None)[1].Split('"')[0];
                    lForm[lName] = Latin1.GetBytes(lPart.Substring(lHeaderEnd + 4));
                }

                return lForm;
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }

        // A tiny SMTP receiver on 127.0.0.1:25 (SmtpClient's fixed port) that keeps the whole dialogue.
        private sealed class SmtpServer : IDisposable
        {
            private readonly TcpListener _listener;
            private readonly Task<string> _mail;

            public SmtpServer()
            {
                // Another test run on this machine may hold the port for a moment.
                for (int lTry = 0; ; lTry++)
                {
                    try
                    {
                        _listener = new TcpListener(IPAddress.Loopback, 25);
                        _listener.Start();
                        break;
                    }
                    catch (SocketException) when (lTry < 100)
                    {
                        Thread.Sleep(200);
                    }
                }

                _mail = Task.Run(() =>
                {
                    var lDialogue = new StringBuilder();
                    using (TcpClient lClient = _listener.AcceptTcpClient())
                    using (NetworkStream lStream = lClient.GetStream())
                    using (var lReader = new StreamReader(lStream, Latin1))
                    using (var lWriter = new StreamWriter(lStream, Latin1) { NewLine = "\r\n", AutoFlush = true })
                    {
                        lWriter.WriteLine("220 localhost");
                        string lLine;
                        while ((lLine = lReader.ReadLine()) != null)
                        {
                            lDialogue.AppendLine(lLine);
                            string lCommand = lLine.ToUpperInvariant();
                            if (lCommand.StartsWith("DATA"))
                            {
                                lWriter.WriteLine("354 go on");
                                while ((lLine = lReader.ReadLine()) != null && lLine != ".")
                                {
                                    lDialogue.AppendLine(lLine);
                                }

                                lWriter.WriteLine("250 queued");
                            }
                            else if (lCommand.StartsWith("QUIT"))
                            {
                                lWriter.WriteLine("221 bye");
                                break;
                            }
                            else
                            {
                                lWriter.WriteLine("250 ok");
                            }
                        }
                    }

                    return lDialogue.ToString();
                });
            }

            public string Mail => _mail.Result;

            public void Dispose()
            {
                _listener.Stop();
            }
        }
    }
}
