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
        [Fact]
        public void CryptProviderEncryptsToRijndaelFormatAndDecryptsBack()
        {
            var lProvider = new CryptProvider();
            string lCipher = lProvider.Encrypt("secret", "pw");
            // Three $-separated fields, the first naming the algorithm.
            Assert.Matches(@"^Rijndael\$[^$]+\$[^$]+$", lCipher);
            // Two encryptions of the same text differ, so a cipher can only be checked by
            // decrypting it.
            Assert.NotEqual(lCipher, lProvider.Encrypt("secret", "pw"));
            Assert.Equal("secret", lProvider.Decrypt(lCipher, "pw"));
            // The string extension gives the same result as the provider.
            Assert.Equal("secret", lCipher.Decrypt("pw"));
        }

        [Fact]
        public void DecryptWithAnotherPasswordDoesNotGiveThePlainText()
        {
            string lCipher = "secret".Encrypt("pw");
            string lResult = null;
            // A wrong password may throw or return other text; either passes as long as the plain
            // text does not come back.
            try { lResult = lCipher.Decrypt("other"); }
            catch (CryptographicException) { }
            Assert.NotEqual("secret", lResult);
        }

        // A HashPassword result must verify.
        [Fact]
        public void HashPasswordVerifiesOnlyTheSamePassword()
        {
            string lHash = "pw".HashPassword();
            Assert.Matches(@"^PBKDF2\$[^$]+\$[^$]+$", lHash);
            Assert.True(lHash.VerifyPasswordHash("pw"));
            // Verification is case-sensitive.
            Assert.False(lHash.VerifyPasswordHash("pW"));
        }

        [Fact]
        public void EnumConvertPassesEnumsAndRefusesOtherTypes()
        {
            Assert.Equal(DayOfWeek.Monday, COMConverter.EnumConvert<DayOfWeek>(DayOfWeek.Monday));
            // T must be an enum type.
            Assert.Throws<ArgumentException>(() => COMConverter.EnumConvert<int>(DayOfWeek.Monday));
            // The value must be an enum as well; the int 1 is refused.
            Assert.Throws<ArgumentException>(() => COMConverter.EnumConvert<DayOfWeek>(1));
        }

        // What ADGroupHelper hands out: Current past the end refuses, GetEnumerator starts afresh.
        [Fact]
        public void StringEnumeratorStopsAtTheEndAndRestartsFresh()
        {
            IStringEnumerator lEnum = new StringEnumerator(new List<string> { "Users", "Admins" });
            Assert.True(lEnum.MoveNext());
            Assert.Equal("Users", lEnum.Current);
            Assert.True(lEnum.MoveNext());
            Assert.False(lEnum.MoveNext());
            // Current past the end throws instead of returning the last item.
            var lError = Assert.Throws<InvalidOperationException>(() => lEnum.Current);
            Assert.Equal("Sequence contains no more elements.", lError.Message);

            // GetEnumerator hands out a new enumerator at the start, not the exhausted one.
            IStringEnumerator lFresh = lEnum.GetEnumerator();
            Assert.True(lFresh.MoveNext());
            Assert.Equal("Users", lFresh.Current);
        }

        // Layout: [enc][gz][n][key blob][index][AES(gzip(plain))]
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
                // XORed with the 4-byte index repeating, e.g. byte 5 with lIndex[1].
                for (int i = 0; i < lKeyBlob.Length; i++)
                    lKeyBlob[i] ^= lIndex[i % 4];

                var lBody = new MemoryStream();
                // GZip writes into the crypto stream, so the text is compressed first, then
                // encrypted; disposing both flushes the last block.
                using (var lCrypto = new CryptoStream(lBody, lAes.CreateEncryptor(), CryptoStreamMode.Write))
                using (var lGZip = new GZipStream(lCrypto, CompressionMode.Compress))
                    lGZip.Write(lPlain, 0, lPlain.Length);

                var lPayload = new MemoryStream();
                using (var lWriter = new BinaryWriter(lPayload, Encoding.UTF8, true))
                {
                    // The two flags: encrypted, then compressed.
                    lWriter.Write(true);
                    lWriter.Write(true);
                    // The length is a ushort, so the key blob must stay under 65536 bytes.
                    lWriter.Write((ushort)lKeyBlob.Length);
                    lWriter.Write(lKeyBlob);
                    lWriter.Write(lIndex);
                    lWriter.Write(lBody.ToArray());
                }
                lPayload.Position = 0;

                // PayloadDecryptor sits in the global namespace of the assembly that holds
                // COMConverter.
                MethodInfo lDecrypt = typeof(COMConverter).Assembly.GetType("PayloadDecryptor")
                    .GetMethod("Decrypt", BindingFlags.Public | BindingFlags.Static);
                var lResult = (MemoryStream)lDecrypt.Invoke(null, new object[] { lPayload });
                // The result comes back rewound, ready to read.
                Assert.Equal(0, lResult.Position);
                Assert.Equal(lPlain, lResult.ToArray());
            }
        }
    }
}
