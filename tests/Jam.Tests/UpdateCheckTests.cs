using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Jam.Configuration;
using Jam.Forms.CheckForUpdate;
using Jam.License;
using Jam.Net;
using Jam.Reflection;
using Microsoft.Win32;
using Xunit;

namespace Jam.Tests
{
    // The update check reads BrineFen.CoreObject, ReflectionUtils.Settings and the proxy settings, all shared by
    // the whole process: these tests run alone, after the parallel ones.
    [CollectionDefinition("UpdateCheck", DisableParallelization = true)]
    public class UpdateCheckCollection : ICollectionFixture<UpdateServer>
    {
    }

    /// <summary>
    /// The update server of the tests: an HttpListener on 127.0.0.1, which the update addresses of the code are set
    /// to. The Internet Settings proxy, read from the (Mono) registry, is set to a small proxy beside it that
    /// answers the requests sent through it the same way.
    /// </summary>
    public sealed class UpdateServer : IDisposable
    {
        public const string InternetSettingsKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

        public sealed class Request
        {
            public string Method;
            public string Url;
            public string UserAgent;
            public string Body;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly TcpListener _proxy = new TcpListener(IPAddress.Loopback, 0);
        private readonly object _oldProxyEnable, _oldProxyServer;
        private readonly ApplicationSettingsBase _oldSettings;
        private readonly BrineFenObject _oldCoreObject;
        private readonly string[] _oldBaseUrls;
        private readonly List<Request> _requests = new List<Request>();

        public UpdateServer()
        {
            _proxy.Start();
            // HttpListener prefixes need a concrete port, so a free one is taken from a
            // TcpListener on port 0 and released before the HttpListener binds it.
            var lFree = new TcpListener(IPAddress.Loopback, 0);
            lFree.Start();
            Port = ((IPEndPoint)lFree.LocalEndpoint).Port;
            lFree.Stop();
            // BaseUrl is built from Port, so Port must be set first.
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // Background threads; they end when Dispose closes the listeners and GetContext or
            // AcceptTcpClient throws.
            new Thread(Serve) { IsBackground = true }.Start();
            new Thread(ServeProxy) { IsBackground = true }.Start();

            // CreateSubKey opens the key or makes it. A null value means the value was absent;
            // Dispose then deletes it instead of writing it back.
            using (RegistryKey lKey = Registry.CurrentUser.CreateSubKey(InternetSettingsKey))
            {
                _oldProxyEnable = lKey.GetValue("ProxyEnable");
                _oldProxyServer = lKey.GetValue("ProxyServer");
            }
            SetProxy(1, ProxyServer);

            // Each shared value is saved before it is replaced, so Dispose can put it back.
            _oldSettings = ReflectionUtils.Settings;
            ReflectionUtils.Settings = new UpdateCheckSettings();
            _oldCoreObject = BrineFen.CoreObject;
            BrineFen.CoreObject = NewCoreObject();
            _oldBaseUrls = new[] { CheckForUpdate.UpdateBaseUrl, CheckForUpdate.CustomerBaseUrl };
            CheckForUpdate.UpdateBaseUrl = CheckForUpdate.CustomerBaseUrl = BaseUrl;
        }

        /// <summary>The product data of the program under test.</summary>
        public static BrineFenObject NewCoreObject()
        {
            return new BrineFenObject
            {
                Product        = "UpdateSample",
                ProductVarName = "UpdateSample",
                Version        = new Version(3, 1, 2, 0),
                ArticleNumber  = 4711,
                ProductType    = ProductType.Full,
                LicenseAdapter = new DebugLicense { LicenseKey = "KEY-1" }
            };
        }

        public int Port { get; }

        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        public string ProxyServer => "127.0.0.1:" + ((IPEndPoint)_proxy.LocalEndpoint).Port;

        /// <summary>Answers a request with a status code and a body.</summary>
        public Func<Request, Tuple<int, byte[]>> Respond { get; set; }

        public Request[] Requests
        {
            // A copy under the lock, as the server threads add requests at the same time.
            get { lock (_requests) return _requests.ToArray(); }
        }

        public void Reset(Func<Request, Tuple<int, byte[]>> pRespond)
        {
            lock (_requests)
                _requests.Clear();
            Respond = pRespond;
        }

        public static Tuple<int, byte[]> Reply(int pStatus, string pBody)
        {
            return Tuple.Create(pStatus, Encoding.UTF8.GetBytes(pBody));
        }

        public static void SetProxy(int pEnable, string pServer)
        {
            using (RegistryKey lKey = Registry.CurrentUser.CreateSubKey(InternetSettingsKey))
            {
                lKey.SetValue("ProxyEnable", pEnable, RegistryValueKind.DWord);
                lKey.SetValue("ProxyServer", pServer);
                // Flushed so other AppDomains and the code under test see the values.
                lKey.Flush();
            }
        }

        private Tuple<int, byte[]> Answer(Request pRequest)
        {
            lock (_requests)
                _requests.Add(pRequest);
            // With no Respond, or a null reply, the answer is 404.
            return Respond?.Invoke(pRequest) ?? Reply(404, "not found");
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext lContext;
                try
                {
                    lContext = _listener.GetContext();
                }
                catch (Exception lException) when (lException is HttpListenerException || lException is ObjectDisposedException)
                {
                    return;
                }
                using (var lReader = new StreamReader(lContext.Request.InputStream))
                {
                    Tuple<int, byte[]> lReply = Answer(new Request { Method = lContext.Request.HttpMethod, Url = lContext.Request.Url.AbsoluteUri, UserAgent = lContext.Request.UserAgent, Body = lReader.ReadToEnd() });
                    lContext.Response.StatusCode = lReply.Item1;
                    // Sends the whole reply body and ends the response.
                    lContext.Response.Close(lReply.Item2, false);
                }
            }
        }

        // The proxy: a GET with the full address, answered as the server does.
        private void ServeProxy()
        {
            while (true)
            {
                TcpClient lClient;
                try
                {
                    lClient = _proxy.AcceptTcpClient();
                }
                catch (Exception lException) when (lException is SocketException || lException is ObjectDisposedException)
                {
                    return;
                }
                using (lClient)
                {
                    var lReader = new StreamReader(lClient.GetStream(), Encoding.ASCII);
                    string[] lLine = lReader.ReadLine().Split(' ');
                    var lRequest = new Request { Method = lLine[0], Url = lLine[1] };
                    // Headers run up to the empty line.
                    for (string lHeader = lReader.ReadLine(); lHeader != string.Empty; lHeader = lReader.ReadLine())
                        if (lHeader.StartsWith("User-Agent:", StringComparison.OrdinalIgnoreCase))
                            lRequest.UserAgent = lHeader.Substring(11).Trim();
                    Tuple<int, byte[]> lReply = Answer(lRequest);
                    // Content-Length and Connection: close tell the client where the body ends and
                    // that the connection is not reused; each connection gets one answer.
                    byte[] lHead = Encoding.ASCII.GetBytes("HTTP/1.1 " + lReply.Item1 + " Answer\r\nContent-Length: " + lReply.Item2.Length + "\r\nConnection: close\r\n\r\n");
                    lClient.GetStream().Write(lHead.Concat(lReply.Item2).ToArray(), 0, lHead.Length + lReply.Item2.Length);
                }
            }
        }

        public void Dispose()
        {
            // Closing the listeners first ends the serve threads.
            _listener.Close();
            _proxy.Stop();
            CheckForUpdate.UpdateBaseUrl = _oldBaseUrls[0];
            CheckForUpdate.CustomerBaseUrl = _oldBaseUrls[1];
            BrineFen.CoreObject = _oldCoreObject;
            ReflectionUtils.Settings = _oldSettings;
            if (Directory.Exists(UpdateCheckSettings.Folder))
                Directory.Delete(UpdateCheckSettings.Folder, true);

            using (RegistryKey lKey = Registry.CurrentUser.CreateSubKey(InternetSettingsKey))
            {
                // DeleteValue with false does not throw when the value is already gone.
                if (_oldProxyEnable == null) lKey.DeleteValue("ProxyEnable", false); else lKey.SetValue("ProxyEnable", _oldProxyEnable);
                if (_oldProxyServer == null) lKey.DeleteValue("ProxyServer", false); else lKey.SetValue("ProxyServer", _oldProxyServer);
                lKey.Flush();
            }
        }
    }

    /// <summary>The program's settings object; the settings the update check adds keep their files in a temporary folder.</summary>
    public sealed class UpdateCheckSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// A new GUID per process, so runs never share settings files.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "JamUpdateCheckTests-" + Guid.NewGuid().ToString("N"));

        private sealed class UserProvider : XmlFileSettingsProviderEx
        {
            /// <summary>
            /// Created on every read, as Dispose and ShowDialogInDomain delete the folder.
            /// </summary>
            public override string SettingsPath { get { Directory.CreateDirectory(Folder); return Folder; } }
        }

        public UpdateCheckSettings()
        {
            Providers.Add(new UserProvider());
        }
    }

    [Collection("UpdateCheck")]
    public class UpdateCheckTests
    {
        /// <summary>
        /// article=4711 is the ArticleNumber of NewCoreObject.
        /// </summary>
        private const string VersionPath = "functions/getCurrentVersion.php?version=1&article=4711&full=1";

        private readonly UpdateServer _server;

        public UpdateCheckTests(UpdateServer pServer)
        {
            _server = pServer;
            // xUnit makes a new instance per test but shares the fixture: each test starts with an
            // empty log and 404 for everything.
            _server.Reset(null);
        }

        // The version reply of the server gives the new version (update available, or up to date), a failed
        // request throws; right after a check no automatic check is due, 16 days later it is.
        [Fact]
        public void CheckReadsTheNewVersionAndTheCheckFallsDueAfter15Days()
        {
            string lVersion = "3.14";
            // The lambda captures lVersion, so setting it below changes the next reply; null gives
            // 500.
            _server.Reset(pRequest => lVersion == null ? UpdateServer.Reply(500, "") : UpdateServer.Reply(200, "<update><version>" + lVersion + "</version><build>7601</build></update>"));

            CheckForUpdate lCheck = CheckForUpdate.Check();

            // "3.14" reads as 3.1.4, newer than 3.1.2; "3.12" gives 3.1.2, equal to it, so no
            // update.
            Assert.Equal(new Version(3, 1, 4), lCheck.NewVersion);
            Assert.Equal(7601, lCheck.MinSupportedOsBuildNumber);
            Assert.True(lCheck.IsUpdateAvailable);
            Assert.Null(lCheck.LastKeyUpdate);
            Assert.Equal(_server.BaseUrl + VersionPath, _server.Requests.Single().Url);
            lVersion = "3.12";
            Assert.False(CheckForUpdate.Check().IsUpdateAvailable);
            lVersion = null;
            Assert.Throws<WebException>(() => CheckForUpdate.Check());
            Assert.False(CheckForUpdate.IsAutomaticCheckDue());

            // 16 days back passes the 15-day interval.
            ReflectionUtils.UserSettings["Cysaren.CheckForUpdate.LastCheck"] = DateTime.Now.AddDays(-16);
            Assert.True(CheckForUpdate.IsAutomaticCheckDue());
            CheckForUpdate.AutomaticChecksEnabled = false;
            Assert.False(CheckForUpdate.IsAutomaticCheckDue());
            // Set back, because the settings object is shared by the whole collection.
            CheckForUpdate.AutomaticChecksEnabled = true;
        }

        // Slip: the HttpClient was made without the handler that carries the proxy, and setting UseProxy on each
        // call threw from the second request on. No proxy is asked for 127.0.0.1, so the update server is set to a
        // name that only the proxy can answer for.
        [Fact]
        public async Task CheckAsyncGoesThroughTheProxyOnEveryCall()
        {
            _server.Reset(pRequest => UpdateServer.Reply(200, "<update><version>3.12</version><build>1</build><lastkeyupdate>3.10</lastkeyupdate></update>"));
            CheckForUpdate lFirst, lSecond;
            CheckForUpdate.UpdateBaseUrl = "http://update-server.test/";
            try
            {
                lFirst  = await CheckForUpdate.CheckAsync(CancellationToken.None);
                // ForceNewMajorVersion turns 3.1.2 into 4.1.2.
                lSecond = await CheckForUpdate.CheckAsync(CancellationToken.None, CheckForUpdateQaOption.ForceNewMajorVersion);
            }
            finally
            {
                // Restored so the other tests reach the local server again.
                CheckForUpdate.UpdateBaseUrl = _server.BaseUrl;
            }

            Assert.False(lFirst.IsUpdateAvailable);
            // lastkeyupdate "3.10" reads as 3.1.0.
            Assert.Equal(new Version(3, 1, 0), lFirst.LastKeyUpdate);
            Assert.Equal(new Version(4, 1, 2), lSecond.NewVersion);
            Assert.Equal(2, _server.Requests.Length);
            // Only the proxy logs the full address with this host name, so both calls went through
            // it.
            Assert.All(_server.Requests, pRequest => Assert.Equal("http://update-server.test/" + VersionPath, pRequest.Url));
            // The User-Agent is Product/Version of the core object.
            Assert.All(_server.Requests, pRequest => Assert.Equal("UpdateSample/3.1.2.0", pRequest.UserAgent));
        }

        // The download lands in %TEMP%\{Product}_Update.exe; the new key is asked for with the customer's data
        // and "unauthorized" becomes UnauthorizedAccessException.
        [Fact]
        public async Task DownloadAndNewKeyComeFromTheServer()
        {
            // POST is the key request; the version address gets the XML; anything else gets the
            // installer.
            _server.Reset(pRequest => pRequest.Method == "POST" ? UpdateServer.Reply(200, pRequest.Body.Contains("password=secret") ? "NEW-KEY-2" : "unauthorized")
                : pRequest.Url.Contains("getCurrentVersion") ? UpdateServer.Reply(200, "<update><version>3.14</version><build>1</build></update>")
                : UpdateServer.Reply(200, "installer bytes"));
            string lFile = Path.Combine(Path.GetTempPath(), "UpdateSample_Update.exe");

            using (var lCheck = CheckForUpdate.Check())
            {
                var lDone = new TaskCompletionSource<Exception>();
                // Subscribed before the download starts, so the completion cannot be missed.
                lCheck.DownloadClient.DownloadFileCompleted += (pSender, pArgs) => lDone.TrySetResult(pArgs.Error);

                lCheck.DownloadNewVersionAsync(null);

                // Bounded to 20 s, so a lost completion fails the test instead of hanging it.
                Assert.Same(lDone.Task, await Task.WhenAny(lDone.Task, Task.Delay(20000)));
                Assert.Null(await lDone.Task);
                Assert.Equal("installer bytes", File.ReadAllText(lFile));
                // KEY-1 is the LicenseKey of the DebugLicense in NewCoreObject.
                Assert.Equal(_server.BaseUrl + "functions/getUpdateDownloadURL.php?directDownloadUsername=123456&directDownloadKey=KEY-1", _server.Requests.Last().Url);

                Assert.Equal("NEW-KEY-2", await lCheck.GetNewLicenseKeyAsync("secret"));
                Assert.Equal("customerID=123456&password=secret&currentKey=KEY-1", _server.Requests.Last().Body);
                Assert.Equal(_server.BaseUrl + "functions/getUpdateDownloadKey.php", _server.Requests.Last().Url);
                await Assert.ThrowsAsync<UnauthorizedAccessException>(() => lCheck.GetNewLicenseKeyAsync("wrong"));
            }
            File.Delete(lFile);
        }

        // The XP-fallback dialog reads "X.YZ" and offers the download page, says the version is current, or
        // says the check failed. Mono's WinForms stays bound to the first thread that used it, so the dialog runs
        // in an AppDomain of its own and leaves nothing behind for the other tests.
        [Fact]
        public void XPFallbackDialogTellsTheCheckResult()
        {
            string lReply = "3.14";
            // The dialog gets a bare "X.YZ" reply, not XML; anything but the version request gets
            // 500.
            _server.Reset(pRequest => pRequest.Url.Contains("getCurrentVersion") && lReply != null ? UpdateServer.Reply(200, lReply) : UpdateServer.Reply(500, ""));

            Assert.Equal(new object[] { "Version 3.1.4 of UpdateSample is available. Do you want to open the download page now?", true }, InNewDomain(ShowXPFallbackInDomain, "Text", "YesVisible"));
            // Unlike VersionPath, this request carries no version=1.
            Assert.Equal(_server.BaseUrl + "functions/getCurrentVersion.php?article=4711&full=1", _server.Requests.Last().Url);

            lReply = "3.12";
            Assert.Equal(new object[] { "You are using the latest version (3.1.2) of UpdateSample.", false }, InNewDomain(ShowXPFallbackInDomain, "Text", "YesVisible"));

            lReply = null;
            Assert.Equal(new object[] { "The check for updates could not be completed. Please try again later.", false }, InNewDomain(ShowXPFallbackInDomain, "Text", "YesVisible"));

            // A version without a minor part is a failed check too.
            lReply = "3";
            Assert.Equal(new object[] { "The check for updates could not be completed. Please try again later.", false }, InNewDomain(ShowXPFallbackInDomain, "Text", "YesVisible"));
        }

        // Before Vista, and so on Linux, ShowDialog shows the XP-fallback dialog with the check result (the
        // TaskDialog path is Windows-only).
        [Fact]
        public void ShowDialogFallsBackToTheXPDialogBeforeVista()
        {
            _server.Reset(pRequest => UpdateServer.Reply(200, "3.14"));

            Assert.Equal(new object[] { "Version 3.1.4 of UpdateSample is available. Do you want to open the download page now?" }, InNewDomain(ShowDialogInDomain, "Text"));
        }

        // The proxy comes from the Internet Settings key of the registry; without the key
        // there is no proxy. Each reading runs in a new AppDomain, as the reader keeps the key it found.
        [Fact]
        public void ProxySettingsComeFromTheRegistry()
        {
            try
            {
                UpdateServer.SetProxy(1, "p:8080");
                Assert.Equal(new object[] { true, new Uri("http://p:8080") }, InNewDomain(ReadProxyInDomain, "IsEnabled", "HttpProxyURL"));

                // A per-protocol list yields its http entry; ProxyEnable 0 still gives the URL,
                // with IsEnabled false.
                UpdateServer.SetProxy(0, "http=a:80;https=b:443");
                Assert.Equal(new object[] { false, new Uri("http://a:80") }, InNewDomain(ReadProxyInDomain, "IsEnabled", "HttpProxyURL"));

                Assert.Equal(new object[] { false, null }, InNewDomain(ReadProxyWithoutKeyInDomain, "IsEnabled", "HttpProxyURL"));
            }
            finally
            {
                // The fixture's proxy comes back, so later tests still go through it.
                UpdateServer.SetProxy(1, _server.ProxyServer);
            }
        }

        /// <summary>Runs pAction in a new AppDomain (given the server's address) and gives back the data it set under pKeys.</summary>
        private object[] InNewDomain(CrossAppDomainDelegate pAction, params string[] pKeys)
        {
            // The current SetupInformation lets the new domain load the same assemblies.
            AppDomain lDomain = AppDomain.CreateDomain("UpdateCheckTests", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Statics are per AppDomain, so the new domain knows nothing of the fixture; the
                // server address goes in as data.
                lDomain.SetData("Server", "127.0.0.1:" + _server.Port);
                lDomain.DoCallBack(pAction);
                return pKeys.Select(lDomain.GetData).ToArray();
            }
            finally
            {
                // Unloaded in finally, which drops the domain's WinForms state even when the
                // callback throws.
                AppDomain.Unload(lDomain);
            }
        }

        private static void ShowXPFallbackInDomain()
        {
            BrineFen.CoreObject = UpdateServer.NewCoreObject();
            CheckForUpdateXPFallback.Server = (string)AppDomain.CurrentDomain.GetData("Server");
            using (var lDialog = new CheckForUpdateXPFallback(true))
            {
                lDialog.Show();
                // Handles the messages queued by Show before the controls are read.
                Application.DoEvents();
                AppDomain.CurrentDomain.SetData("Text", lDialog.Controls.Find("textLabel", true).Single().Text);
                AppDomain.CurrentDomain.SetData("YesVisible", lDialog.Controls.Find("yesButton", true).Single().Visible);
                lDialog.Close();
            }
        }

        private static void ShowDialogInDomain()
        {
            BrineFen.CoreObject = UpdateServer.NewCoreObject();
            ReflectionUtils.Settings = new UpdateCheckSettings();
            CheckForUpdateXPFallback.Server = (string)AppDomain.CurrentDomain.GetData("Server");
            // ShowDialog blocks this thread in its own message loop. The timer ticks on that loop
            // and closes the dialog, which makes ShowDialog return.
            using (var lTimer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                lTimer.Tick += (pSender, pArgs) =>
                {
                    CheckForUpdateXPFallback lDialog = Application.OpenForms.OfType<CheckForUpdateXPFallback>().SingleOrDefault();
                    // Ticks before the dialog is visible do nothing.
                    if (lDialog == null || !lDialog.Visible)
                        return;
                    // Stopped first, so no later tick touches the closed dialog.
                    lTimer.Stop();
                    AppDomain.CurrentDomain.SetData("Text", lDialog.Controls.Find("textLabel", true).Single().Text);
                    lDialog.Close();
                };
                lTimer.Start();
                global::Jam.Forms.CheckForUpdate.CheckForUpdate.ShowDialog(IntPtr.Zero);
            }
            // Folder is static, so this domain has its own GUID folder, which the fixture's
            // Dispose does not remove.
            if (Directory.Exists(UpdateCheckSettings.Folder))
                Directory.Delete(UpdateCheckSettings.Folder, true);
        }

        private static void ReadProxyInDomain()
        {
            AppDomain.CurrentDomain.SetData("IsEnabled", InternetSettingsProxy.IsEnabled);
            AppDomain.CurrentDomain.SetData("HttpProxyURL", InternetSettingsProxy.HttpProxyURL);
        }

        // Deletes the key only in this AppDomain's view of the registry and puts it back before it ends, so that
        // the key the test domain holds stays valid.
        private static void ReadProxyWithoutKeyInDomain()
        {
            object lEnable, lServer;
            // The values are saved before the key tree is deleted, so finally can write them back.
            using (RegistryKey lKey = Registry.CurrentUser.OpenSubKey(UpdateServer.InternetSettingsKey))
            {
                lEnable = lKey.GetValue("ProxyEnable");
                lServer = lKey.GetValue("ProxyServer");
            }
            Registry.CurrentUser.DeleteSubKeyTree(UpdateServer.InternetSettingsKey);
            try
            {
                ReadProxyInDomain();
            }
            finally
            {
                UpdateServer.SetProxy((int)lEnable, (string)lServer);
            }
        }
    }
}
