using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using System.Xml.Schema;
using Jam.ExtensionMethods;
using Jam.IO;
using Jam.Utils;
using Ionic.Zip;
using Xunit;

namespace Jam.Tests
{
    public class ExtensionMethodsTests
    {
        private class Person { public string Name { get; set; } }

        [Serializable]
        public class Settings { public string Name { get; set; } public int Port { get; set; } }

        private class Row { public string Name { get; set; } public int? Age { get; set; } [Browsable(false)] public string Secret { get; set; } }

        // A self-signed test certificate (CN=test), DER in Base64.
        private const string TestCertificate = "MIIBczCCARmgAwIBAgIUFeDwZkJphXarGJ+8TiWWciOFeG4wCgYIKoZIzj0EAwIwDzENMAsGA1UEAwwEdGVzdDAeFw0yNjEyMTMyMjEwMTRaFw0zNjEyMTAyMjEwMTRaMA8xDTALBgNVBAMMBHRlc3QwWTATBgcqhkjOPQIBBggqhkjOPQMBBwNCAAQZ292OBLYfReoOLvON7JvQ95CQ5NEU30P+kKx6hugu+ZPGMEcKb+F/VVBk1+ORaFoHgwY0fjdGtp9JiEhI5J6Fo1MwUTAdBgNVHQ4EFgQUSC413q0pf4rY2swbBGlSZWxiVcEwHwYDVR0jBBgwFoAUSC413q0pf4rY2swbBGlSZWxiVcEwDwYDVR0TAQH/BAUwAwEB/zAKBggqhkjOPQQDAgNIADBFAiBiVgJ7t/c+CudlH02Nj0d99DyxGSap3f3XmpajQJDAFwIhAO68Nnttvdl2/JVyanB/MlhGW8UV2xvnuYkzCOyOFBkz";

        [Fact]
        public void StringHelpersSplitFormatTruncateAndSecure()
        {
            // An upper-case run stays together: "XMLParser" gives "XML Parser".
            Assert.Equal("XML Parser", "XMLParser".SplitCamelCase());
            Assert.Equal("a-1", "{0}-{1}".FormatString("a", 1));
            Assert.Equal("ab", "abc".Truncate(2));
            // The result is quoted and the inner quote escaped.
            Assert.Equal("\"a\\\"b\"", "a\"b".ToLiteral());
            Assert.Equal("geheim", "geheim".ToSecureString().ConvertToUnsecureString());
            // The line break is this system's, whatever its length.
            var lLines = new System.Text.StringBuilder("ab" + Environment.NewLine + "cd");
            int lLineNo = 0;
            // GetNextLine advances lLineNo through ref, so the second call reads the next line.
            Assert.Equal("ab", lLines.GetNextLine(ref lLineNo));
            Assert.Equal("cd", lLines.GetNextLine(ref lLineNo));
        }

        [Fact]
        public void QuotedPrintableEncodesAndDecodes()
        {
            // ü is UTF-8 C3 BC and ß is C3 9F, each byte written as =XX.
            Assert.Equal("Gr=C3=BC=C3=9Fe", "Grüße".EncodeToQuotedPrintable());
            Assert.Equal("Grüße", "Gr=C3=BC=C3=9Fe".DecodeFromQuotedPrintable());
        }

        [Fact]
        public void QuotedPrintableBreaksLongLinesSoftlyAndKeepsHardBreaks()
        {
            // Each "äbc=" encodes to 11 chars (=C3=A4, b, c, =3D), 440 in all, far beyond the
            // 76-char line limit, so soft breaks are needed.
            var lText = string.Concat(Enumerable.Repeat("äbc=", 40)) + "\r\nEnde";
            var lEncoded = lText.EncodeToQuotedPrintable();
            Assert.All(lEncoded.Split(new[] { "\r\n" }, StringSplitOptions.None), pLine => Assert.True(pLine.Length <= 76));
            Assert.Contains("=\r\n", lEncoded);
            // The hard CRLF stays a line break and is not encoded.
            Assert.EndsWith("\r\nEnde", lEncoded);
            Assert.Equal(lText, lEncoded.DecodeFromQuotedPrintable());
        }

        [Fact]
        public void StringEncryptionRoundTrips()
        {
            // The ciphertext is fixed, so the same input always gives the same output.
            Assert.Equal("ND1j/nXDkh0=", "hello".EncryptTripleDES());
            Assert.Equal("hello", "ND1j/nXDkh0=".DecryptTripleDES());
            // "12345678" is 8 chars, DES's key size; the 4-char key is rejected.
            Assert.Equal("hello", "hello".EncryptDES("12345678").DecryptDES("12345678"));
            Assert.Throws<CryptographicException>(() => "hello".EncryptDES("1234"));
            // A 32-char key works; the 5-char one gives ArgumentException.
            const string lKey = "0123456789abcdef0123456789abcdef";
            Assert.Equal("hello", "hello".EncryptAES(lKey).DecryptAES(lKey));
            Assert.Throws<ArgumentException>(() => "hello".EncryptAES("short"));
        }

        [Fact]
        public void XmlAttributesAndElementsAreReadTyped()
        {
            var lSrv = XElement.Parse("<srv port=\"80\" bad=\"x\"><name>host</name><key>AQID</key><n>zz</n></srv>");
            Assert.Equal(80, lSrv.GetValueFromMandatoryAttribute<int>("port"));
            Assert.Equal("host", lSrv.GetValueFromMandatoryChildElement<string>("name"));
            // "AQID" is the Base64 of bytes 1, 2, 3.
            Assert.Equal(new byte[] { 1, 2, 3 }, lSrv.GetBase64ByteArrayValueFromMandatoryChildElement("key"));
            // The message names the missing attribute.
            var lMissing = Assert.Throws<XmlSchemaException>(() => lSrv.GetValueFromMandatoryAttribute<int>("missing"));
            Assert.Contains("missing", lMissing.Message);
            // An enum whose values are bytes is read as well.
            var lAce = XElement.Parse("<a f=\"1\"><g>1</g></a>");
            Assert.Equal(System.Security.AccessControl.AceFlags.ObjectInherit, lAce.GetEnumValueFromMandatoryAttribute<System.Security.AccessControl.AceFlags>("f"));
            Assert.Equal(System.Security.AccessControl.AceFlags.ObjectInherit, lAce.GetEnumValueFromMandatoryChildElement<System.Security.AccessControl.AceFlags>("g"));
        }

        [Fact]
        public void UnreadableXmlValuesGiveSchemaErrors()
        {
            var lSrv = XElement.Parse("<srv bad=\"x\"><n>zz</n></srv>");
            // The message quotes the value that could not be read.
            var lBad = Assert.Throws<XmlSchemaException>(() => lSrv.GetValueFromMandatoryAttribute<int>("bad"));
            Assert.Contains("'x'", lBad.Message);
            Assert.Throws<XmlSchemaException>(() => lSrv.GetValueFromMandatoryChildElement<int>("n"));
            Assert.Throws<XmlSchemaException>(() => lSrv.GetBase64ByteArrayValueFromMandatoryChildElement("n"));
            // The Try form returns false where the mandatory readers throw.
            Assert.False(lSrv.Element("n").TryGetValueFromElement(out int _));
            Assert.Equal(7, lSrv.GetValueFromAttributeOrDefault("absent", 7));
        }

        [Fact]
        public void CollectionHelpersGetOrAddMoveAndFlags()
        {
            var lDict = new Dictionary<string, int>();
            Assert.Equal(3, lDict.GetOrAdd("abc", pKey => pKey.Length));
            // The stored 3 is returned; the second factory is not used.
            Assert.Equal(3, lDict.GetOrAdd("abc", pKey => 99));
            var lList = new List<string> { "a", "b", "c", "d" };
            // "a" is taken from index 0 and inserted at index 2.
            lList.Move(0, 2);
            Assert.Equal(new[] { "b", "c", "a", "d" }, lList);
            // Flags come out in ascending value order: Class (4) before Method (64).
            Assert.Equal(new[] { AttributeTargets.Class, AttributeTargets.Method },
                         (AttributeTargets.Class | AttributeTargets.Method).GetFlags<AttributeTargets>().ToArray());
        }

        [Fact]
        public void ObjectToXmlFileAndBack()
        {
            // GetTempFileName creates the file, so it is overwritten here.
            string lPath = Path.GetTempFileName();
            try
            {
                new Settings { Name = "srv", Port = 80 }.SerializeToXML(lPath);
                var lRead = new Settings { Name = "old" };
                // The existing instance is filled in place, replacing "old".
                lRead.DeserializeFromXML(lPath);
                Assert.Equal("srv", lRead.Name);
                Assert.Equal(80, lRead.Port);
            }
            finally
            {
                File.Delete(lPath);
            }
        }

        [Fact]
        public void IPv4PrivateAddresses()
        {
            Assert.True(IPAddress.Parse("10.1.2.3").IsIPv4PrivateAddress());
            Assert.False(IPAddress.Parse("8.8.8.8").IsIPv4PrivateAddress());
            Assert.False(IPAddress.IPv6Loopback.IsIPv4PrivateAddress());
        }

        // One typed column per property (nullable as its underlying type), null as DBNull;
        // Browsable(false) cells stay empty when asked.
        [Fact]
        public void BindingListToDataTable()
        {
            var lList = new BindingList<Row> { new Row { Name = "a", Age = 3, Secret = "s" }, new Row { Name = "b" } };
            var lTable = lList.GetDataTable(true);
            Assert.Equal(new[] { "Name", "Age", "Secret" }, lTable.Columns.Cast<System.Data.DataColumn>().Select(pColumn => pColumn.ColumnName));
            Assert.Equal(typeof(int), lTable.Columns["Age"].DataType);
            Assert.Equal(3, lTable.Rows[0]["Age"]);
            Assert.Equal(DBNull.Value, lTable.Rows[1]["Age"]);
            Assert.Equal(DBNull.Value, lTable.Rows[0]["Secret"]);
            Assert.Equal("s", lList.GetDataTable().Rows[0]["Secret"]);
        }

        [Fact]
        public void TimeSpanAsWords()
        {
            // 400 days is one year plus 35 days, shown as a year and a month.
            Assert.Equal("1 Year, And, 1 Month", TimeSpan.FromDays(400).ToString(4));
            Assert.Equal("2 Days", TimeSpan.FromDays(2).ToString(3));
            Assert.Equal("1 d, 0 h, And, 5 min", new TimeSpan(1, 0, 5, 0).ToString(3, true, true));
        }

        [Fact]
        public void ReflectionAndObjectHelpers()
        {
            System.Linq.Expressions.Expression<Func<Person, string>> lExpr = p => p.Name;
            Assert.Equal("Name", lExpr.GetPropertyName());
            // Trailing zero parts are dropped.
            Assert.Equal("1.2", new Version(1, 2, 0, 0).ToDisplayString());
            var lSettings = new Settings { Name = "srv", Port = 80 };
            Assert.Equal("srv", lSettings.Clone().Name);
            Assert.NotSame(lSettings, lSettings.Clone());
            Assert.Contains("Name=\"srv\"  Port=80", lSettings.Dump());
            Assert.True(lSettings.GetSizeXML() > 0);
            // The string becomes a long, the underlying type of long?.
            Assert.Equal(12L, "12".CastTo(typeof(long?)));
            var lCache = new MemoryCache("b11");
            Assert.Equal("v", lCache.AddOrGetExisting("k", pKey => "v", DateTimeOffset.Now.AddMinutes(1)));
            // The second call keeps the first value; its factory is not used.
            Assert.Equal("v", lCache.AddOrGetExisting("k", pKey => "other", DateTimeOffset.Now.AddMinutes(1)));
            var lCert = new X509Certificate2(Convert.FromBase64String(TestCertificate));
            // The separator to remove is a hidden string (""), so String.Replace throws.
            Assert.Throws<ArgumentException>(() => lCert.GetCertHashSha256String());
        }

        // Parameters are added to the query, existing ones kept; the other two helpers
        // return the Uri unchanged because their scheme and slash texts are hidden strings ("").
        [Fact]
        public void UriHelpers()
        {
            var lParameters = new Dictionary<string, string> { { "a", "1" } };
            Assert.Equal("http://h/x?a=1", new Uri("http://h/x").AddParameters(lParameters).ToString());
            // New parameters follow the existing ones.
            Assert.Equal("http://h/x?b=2&a=1", new Uri("http://h/x?b=2").AddParameters(lParameters).ToString());
            var lUri = new Uri("http://h/x");
            Assert.Same(lUri, lUri.AppendSubPath("y"));
            Assert.Same(lUri, lUri.EnsureTrailingSlash());
        }

        // Directories are skipped.
        [Fact]
        public void ZipEntryNames()
        {
            string lPath = Path.GetTempFileName();
            try
            {
                using (var lZip = new ZipFile())
                {
                    // The directory entry is the one GetFileNames leaves out.
                    lZip.AddDirectoryByName("dir1");
                    lZip.AddEntry("dir1/a.txt", "A");
                    lZip.Save(lPath);
                }
                using (var lZip = ZipFile.Read(lPath))
                    Assert.Equal(new[] { "dir1/a.txt" }, lZip.GetFileNames());
            }
            finally
            {
                File.Delete(lPath);
            }
        }

        [Fact]
        public void EventDataHolders()
        {
            Assert.Equal(3, new IntEventArgs(3).Value);
            Assert.Equal("x", new EventArgs<string>("x").ReferencedObject);
        }

        [Fact]
        public void TypeTests()
        {
            // An open generic interface matches any of its constructed forms.
            Assert.True(typeof(List<int>).ImplementsInterface(typeof(IList<>)));
            Assert.False(typeof(string).ImplementsInterface(typeof(IList<>)));
            Assert.True(typeof(int).IsNumeric());
            Assert.False(typeof(double).IsInteger());
        }

        [Fact]
        public void ExtendedStringList()
        {
            // Lines are split on CRLF and trimmed, and the empty last line is dropped.
            var lList = new StringCollectionEx("a\r\n b \r\n");
            Assert.Equal("a,b", lList.ToString(","));
            var lNames = new StringCollectionEx(new[] { "alpha", "beta", "gamma" });
            Assert.Equal("alpha", lNames.FindAll("ph", StringCollectionExPatternType.Contains).ToString(","));
            lNames.Remove("al", StringCollectionExPatternType.StartsWith);
            Assert.Equal("beta,gamma", lNames.ToString(","));
        }

        [Fact]
        public void FileDialogFilterText()
        {
            // With more than one filter, a combined "Supported files" entry comes first, each
            // pattern followed by ";".
            Assert.Equal("Supported files|*.txt;*.csv;|Text files|*.txt|CSV files|*.csv",
                         FileFilter.GetFilterString(FileFilters.Text | FileFilters.Csv));
            Assert.Equal("Text files|*.txt|All files|*.*", FileFilter.GetFilterString(FileFilters.Text | FileFilters.All));
        }
    }
}
