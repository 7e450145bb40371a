using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Jam.ExtensionMethods;
using Jam.Interop;
using Jam.Interop.EncryptionUtils;
using Xunit;

namespace Jam.Tests
{
    public class InteropTests
    {
        // I4
        [Fact]
        public void CryptProviderEncryptsToRijndaelFormatAndDecryptsBack()
        {
            var lProvider = new CryptProvider();
            string lCipher = lProvider.Encrypt("secret", "pw");
            Assert.Matches(@"^Rijndael\$[^$]+\$[^$]+$", lCipher);
            Assert.NotEqual(lCipher, lProvider.Encrypt("secret", "pw"));
            Assert.Equal("secret", lProvider.Decrypt(lCipher, "pw"));
            Assert.Equal("secret", lCipher.Decrypt("pw"));
        }

        [Fact]
        public void DecryptWithAnotherPasswordDoesNotGiveThePlainText()
        {
            string lCipher = "secret".Encrypt("pw");
            string lResult = null;
            try { lResult = lCipher.Decrypt("other"); }
            catch (CryptographicException) { }
            Assert.NotEqual("secret", lResult);
        }

        // I5, and the separator slip: a HashPassword result must verify.
        [Fact]
        public void HashPasswordVerifiesOnlyTheSamePassword()
        {
            string lHash = "pw".HashPassword();
            Assert.Matches(@"^PBKDF2\$[^$]+\$[^$]+$", lHash);
            Assert.True(lHash.VerifyPasswordHash("pw"));
            Assert.False(lHash.VerifyPasswordHash("pW"));
        }

        // I6
        [Fact]
        public void EnumConvertPassesEnumsAndRefusesOtherTypes()
        {
            Assert.Equal(DayOfWeek.Monday, COMConverter.EnumConvert<DayOfWeek>(DayOfWeek.Monday));
            Assert.Throws<ArgumentException>(() => COMConverter.EnumConvert<int>(DayOfWeek.Monday));
            Assert.Throws<ArgumentException>(() => COMConverter.EnumConvert<DayOfWeek>(1));
        }

        // What ADGroupHelper (I7) hands out: Current past the end refuses, GetEnumerator starts afresh.
        [Fact]
        public void StringEnumeratorStopsAtTheEndAndRestartsFresh()
        {
            IStringEnumerator lEnum = new StringEnumerator(new List<string> { "Users", "Admins" });
            Assert.True(lEnum.MoveNext());
            Assert.Equal("Users", lEnum.Current);
            Assert.True(lEnum.MoveNext());
            Assert.False(lEnum.MoveNext());
            var lError = Assert.Throws<InvalidOperationException>(() => lEnum.Current);
            Assert.Equal("Sequence contains no more elements.", lError.Message);

            IStringEnumerator lFresh = lEnum.GetEnumerator();
            Assert.True(lFresh.MoveNext());
            Assert.Equal("Users", lFresh.Current);
        }

        // I10: [enc][gz][n][key blob][index][AES(gzip(plain))]
        [Fact]
        public void PayloadDecryptorUnpacksAnEncryptedCompressedPayload()
        {
            byte[] lPlain = Encoding.UTF8.GetBytes("payload text, payload text, payload text");
            byte[] lIndex = { 0x5A, 0x13, 0xC4, 0x7E };
            using (var lAes = Aes.Create())
            {
                var lBlob = new MemoryStream();
                using (var lBlobWriter = new BinaryWriter(lBlob, Encoding.UTF8, true))
                {
                    lBlobWriter.Write("id-1");
                    lBlobWriter.Write(false);
                    lBlobWriter.Write((byte)lAes.IV.Length);
                    lBlobWriter.Write(lAes.IV);
                    lBlobWriter.Write((byte)lAes.Key.Length);
                    lBlobWriter.Write(lAes.Key);
                }
                byte[] lKeyBlob = lBlob.ToArray();
                for (int i = 0; i < lKeyBlob.Length; i++)
                    lKeyBlob[i] ^= lIndex[i % 4];

                var lBody = new MemoryStream();
                using (var lCrypto = new CryptoStream(lBody, lAes.CreateEncryptor(), CryptoStreamMode.Write))
                using (var lGZip = new GZipStream(lCrypto, CompressionMode.Compress))
                    lGZip.Write(lPlain, 0, lPlain.Length);

                var lPayload = new MemoryStream();
                using (var lWriter = new BinaryWriter(lPayload, Encoding.UTF8, true))
                {
                    lWriter.Write(true);
                    lWriter.Write(true);
                    lWriter.Write((ushort)lKeyBlob.Length);
                    lWriter.Write(lKeyBlob);
                    lWriter.Write(lIndex);
                    lWriter.Write(lBody.ToArray());
                }
                lPayload.Position = 0;

                MethodInfo lDecrypt = typeof(COMConverter).Assembly.GetType("PayloadDecryptor")
                    .GetMethod("Decrypt", BindingFlags.Public | BindingFlags.Static);
                var lResult = (MemoryStream)lDecrypt.Invoke(null, new object[] { lPayload });
                Assert.Equal(0, lResult.Position);
                Assert.Equal(lPlain, lResult.ToArray());
            }
        }
    }
}

namespace Jam.Tests
{
    using System;
    using System.Globalization;
    using System.Threading;
    using System.Windows.Threading;
    using Jam.Interop;
    using Xunit;

    [Collection("BrineFen")]
    public class BrineFenCOMObjectTests
    {
        private class Sink : IInteropEvents
        {
            public IDotNetCOMExceptionWrapper Received;
            public int ThreadId;

            public void DotNetException(IDotNetCOMExceptionWrapper pException)
            {
                Received = pException;
                ThreadId = Thread.CurrentThread.ManagedThreadId;
            }
        }

        // I1: the sink is called on the thread that set Events.
        [Fact]
        public void HandleExceptionReachesTheSinkOnTheThreadThatSetEvents()
        {
            var lSink = new Sink();
            var lComObject = new BrineFenCOMObject();
            Dispatcher lDispatcher = null;
            var lFrame = new DispatcherFrame();
            int lHostThreadId = 0;
            var lReady = new ManualResetEventSlim();
            var lHost = new Thread(() =>
            {
                lComObject.Events = lSink;
                lDispatcher = Dispatcher.CurrentDispatcher;
                lHostThreadId = Thread.CurrentThread.ManagedThreadId;
                lReady.Set();
                Dispatcher.PushFrame(lFrame);
            });
            lHost.Start();
            lReady.Wait();

            var lException = new InvalidOperationException("from the host");
            lComObject.HandleException(lException);
            lDispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() => lFrame.Continue = false));
            lHost.Join();

            Assert.Same(lException, lSink.Received.OriginalException);
            Assert.False(lSink.Received.IsTerminating);
            Assert.Equal("from the host", lSink.Received.Message);
            Assert.Equal(lHostThreadId, lSink.ThreadId);
        }

        // I1 without a sink: the exception goes to the event log and is thrown again.
        [Fact]
        public void HandleExceptionWithoutSinkRethrows()
        {
            var lComObject = new BrineFenCOMObject { Product = "JamInteropTest" };
            var lException = new InvalidOperationException("no sink");
            Assert.Same(lException, Assert.Throws<InvalidOperationException>(() => lComObject.HandleException(lException)));
        }

        // I2, and the slip: the handlers report through the object the host initialized.
        [Fact]
        public void InitializeRoutesUnhandledWinFormsExceptionsToTheSink()
        {
            var lSink = new Sink();
            BrineFenCOMObject lEarlier = BrineFenCOMObject.Instance;
            var lComObject = new BrineFenCOMObject { Events = lSink };
            lComObject.Initialize();
            Assert.Same(lComObject, BrineFenCOMObject.Instance);

            var lException = new ApplicationException("unhandled");
            System.Windows.Forms.Application.OnThreadException(lException);
            Assert.Same(lException, lSink.Received.OriginalException);
            Assert.True(lSink.Received.IsTerminating);
        }

        // I3, and the slip: product data set on the COM object is what BrineFen.CoreObject reads.
        [Fact]
        public void ProductDataReachesTheCoreObjectAndLanguageIsSet()
        {
            CultureInfo lOldCulture = Thread.CurrentThread.CurrentUICulture;
            var lComObject = new BrineFenCOMObject
            {
                Product = "Jam Host", ProductVarName = "JamHost", Edition = "Pro", ArticleNumber = 12,
                ArticleGroupId = 3, ExtendedVersionInfo = "beta", VersionStr = "1..2.3.4.9",
            };
            try
            {
                Assert.Equal(new Version(1, 2, 3, 4), lComObject.Version);
                lComObject.VersionStr = "5.6.7";
                Assert.Equal("1.2.3.4", lComObject.VersionStr);
                BrineFenObject lCore = BrineFen.CoreObject;
                Assert.Equal(new object[] { "Jam Host", "JamHost", "Pro", 12, 3, "beta", new Version(1, 2, 3, 4) },
                    new object[] { lCore.Product, lCore.ProductVarName, lCore.Edition, lCore.ArticleNumber,
                        lCore.ArticleGroupId, lCore.ExtendedVersionInfo, lCore.Version });

                lComObject.SetPreferredLanguage("de-DE");
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);
                Assert.Equal("de-DE", CultureInfo.DefaultThreadCurrentUICulture.Name);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = lOldCulture;
                CultureInfo.DefaultThreadCurrentUICulture = null;
            }
        }
    }
}
