namespace Jam.ExtensionMethods {
    #region using

    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    #endregion

    /// <summary>
    /// Provides extension methods for String type to provide the encryption and decryption feature
    /// for later using and still very verasitile. 
    /// </summary>
    public static class EncryptionExtensions {
        /// <summary>
        /// Eight bytes, passed as the IV to the DES decryptor. Changing any byte makes content
        /// already encrypted this way unreadable.
        /// </summary>
        private static readonly Byte[] s_SaltBytes = {
                                                         8, 1, 7, 2, 6, 3, 5, 4,
                                                     };

        /// <summary>
        /// Sixteen bytes, the AES block size. It is the fixed IV for the raw 32-character-key AES
        /// path.
        /// </summary>
        private static readonly Byte[] s_InitialVector = {
                                                             67, 98, 73, 4,
                                                             58, 1, 7, 112,
                                                             6, 3, 7, 43, 98,
                                                             45, 78, 9
                                                         };

        /// <summary>
        /// Twenty-four bytes, passed as the IV to the TripleDES decryptor rather than as a key.
        /// </summary>
        private static readonly Byte[] s_KeyBytes = {
                                                        67, 98, 47, 56, 89,
                                                        47, 59, 86, 73, 4, 58,
                                                        1, 7, 112, 6, 3,
                                                        23, 98, 7, 43, 98, 45,
                                                        78, 9
                                                    };

        /// <summary>
        /// Twenty-four bytes, a valid TripleDES key length. It is used as the key when Decrypt gets
        /// an empty key.
        /// </summary>
        private static readonly Byte[] s_Salt = {
                                                    1, 2, 3, 4, 5, 6, 7, 8, 9,
                                                    10, 11, 12, 13, 14, 15, 16, 17, 18,
                                                    19, 20, 21, 22, 23, 24,
                                                };

        #region Decryption

        /// <summary>
        /// Decrypts content encrypted <see cref="byte"/> arrays by <see cref="Aes"/> with the key.
        /// </summary>
        /// <param name="pEncryptContent">the <see cref="byte"/> array to be decypted by the decrytion algorithm.</param>
        /// <param name="pKey">the <see cref="byte"/> array to be used as the symmetric key in decryption algorithm.</param>
        private static String Decrypt(this Byte[] pEncryptContent, Byte[] pKey) {
            // An empty array is reported as ArgumentNullException too, not as ArgumentException.
            if(pEncryptContent == null || pEncryptContent.Length == 0) {
                throw new ArgumentNullException("pEncryptContent");
            }

            if(pKey == null || pKey.Length == 0) {
                throw new ArgumentNullException("pKey");
            }

            using(var aes = new AesManaged()) {
                aes.Key = pKey;
                aes.IV = s_InitialVector;

                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using(var memStream = new MemoryStream(pEncryptContent))
                using(var cryptoStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read))
                using(var streamReader = new StreamReader(cryptoStream)) {
                    // StreamReader decodes as UTF-8 by default, matching the default encoding of
                    // the StreamWriter in Encrypt.
                    return streamReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Decypt contents encrypted by DES algorithm with the key.
        /// </summary>
        /// <param name="pContent">the encrypted content to be decrypted.</param>
        /// <param name="pKey">the key to be used as the symmetric key in DES algorithm.</param>
        /// <returns>the decrypted original content.</returns>
        private static String DecryptByDES(this String pContent, String pKey) {
            using(var provider = new DESCryptoServiceProvider())
            using(var memStream = new MemoryStream(Convert.FromBase64String(pContent)))
            using(var cryptoStream = new CryptoStream(memStream, provider.
                                                                 CreateDecryptor(Encoding.ASCII.GetBytes(pKey), s_SaltBytes), CryptoStreamMode.Read))
            using(var streamReader = new StreamReader(cryptoStream)) {
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Decrypts content encrypted by TripleDES algorithm with the key.
        /// </summary>
        /// <param name="pContent">the encrypted content to be decrypted.</param>
        /// <param name="pKey">the key to be used as the symmetric key in TripleDES algorithm.</param>
        /// <returns>the decrypted original content.</returns>
        private static String DecryptByTripleDES(this String pContent, Byte[] pKey) {
            using(var provider = new TripleDESCryptoServiceProvider())
            using(var memStream = new MemoryStream(Convert.FromBase64String(pContent)))
            using(var cryptoStream = new CryptoStream(memStream, provider.CreateDecryptor(pKey, s_KeyBytes), CryptoStreamMode.Read))
            using(var streamReader = new StreamReader(cryptoStream)) {
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Decrypts content encrypted by an encryption algorithm (current now only Rijndael, DES and TripleDES) with the key.
        /// </summary>
        /// <param name="pEncryptedContent">the encrypted content to be decrypted.</param>
        /// <param name="pKey">the key to be used in <paramref name="pEncryptedContent"/>'s decryption algorithm.</param>
        /// <returns>the decrypted original content.</returns>
        public static String Decrypt(this String pEncryptedContent, String pKey) {
            if(pEncryptedContent == null) throw new ArgumentNullException(nameof(pEncryptedContent));
            if(string.IsNullOrEmpty(pEncryptedContent)) throw new ArgumentException(EncryptionExtensionsResources.GetResourceText02(), nameof(pEncryptedContent));
            if(pKey == null) throw new ArgumentNullException(nameof(pKey));

            // Base64 never contains '$', so the separators are unambiguous. Three parts means
            // "Rijndael$iv$cipher" as written by Encrypt. One part means bare Base64 whose
            // algorithm is chosen by key length below.
            var contentSum = pEncryptedContent.Split(new[] { '$' }, StringSplitOptions.RemoveEmptyEntries);

            // Modified Rijndael encryption pEncryptedContent, which save the IV and Salt in cipher.
            if(contentSum.Length == 3) {
                // Other three-part strings, such as a "PBKDF2$salt$hash" from HashPassword, are
                // rejected instead of being decrypted.
                if(contentSum[0] == "Rijndael") {
                    // Combine to Rijndael encrytion pEncryptedContent.
                    return Decyrpt(pEncryptedContent, pKey);
                }
                throw new InvalidOperationException(EncryptionExtensionsResources.GetResourceText03());
            }

            if(contentSum.Length == 1) {
                if(pKey.Length == 0) {
                    // Provide a default key for lazy man. ;D
                    return pEncryptedContent.DecryptByTripleDES(s_Salt);
                }

                // ASCII encoding yields one byte per char, so 8 chars always give the 8-byte DES
                // key.
                if(pKey.Length == 8) {
                    return pEncryptedContent.DecryptByDES(pKey);
                }

                if(pKey.Length == 16 || pKey.Length == 24) {
                    return pEncryptedContent.DecryptByTripleDES(Encoding.ASCII.GetBytes(pKey));
                }

                // The key is used as raw bytes, without derivation, with the fixed
                // s_InitialVector.
                if(pKey.Length == 32) return Convert.FromBase64String(pEncryptedContent).Decrypt(Encoding.ASCII.GetBytes(pKey));
            }

            // Reached for two parts, more than three parts, or a one-part input whose key length
            // is not 0, 8, 16, 24 or 32.
            throw new ArgumentException(EncryptionExtensionsResources.GetResourceText01(), nameof(pEncryptedContent));
        }

        /// <summary>
        /// Reverses Encrypt. The IV stored in part 1 doubles as the PBKDF2 salt. The 10000
        /// iterations and 32-byte length must stay identical to Encrypt, or existing ciphers can no
        /// longer be decrypted.
        /// </summary>
        private static String Decyrpt(String pEncryptedContent, String pKey) {
            var contentSplits = pEncryptedContent.Split(new[] { '$' }, StringSplitOptions.RemoveEmptyEntries);

            using(var aes = new AesManaged()) {
                aes.KeySize = 256;
                aes.IV = Convert.FromBase64String(contentSplits[1]);
                using(var rfc = new Rfc2898DeriveBytes(pKey, aes.IV, 10000)) {
                    aes.Key = rfc.GetBytes(32);
                }
                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                using(var memStream = new MemoryStream(Convert.FromBase64String(contentSplits[2])))
                using(var cryptoStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read))
                using(var streamReader = new StreamReader(cryptoStream)) {
                    return streamReader.ReadToEnd();
                }
            }
        }
        #endregion

        #region Encryption

        /// <summary>
        /// Encrypts password to hashed string.
        /// Format: "PBKDF2$saltBase-64$HashedPassword"
        /// </summary>
        /// <returns>hashed content of <paramref name="pPassword"/> with the length of salt.</returns>
        public static String HashPassword(this String pPassword, Int32 pSaltSize = 16) {
            // A random salt of pSaltSize bytes is generated per call. The 10000 iterations and
            // 20-byte output must match VerifyHashedPassword. With the default 16-byte salt the
            // result is "PBKDF2$" + 24 Base64 chars + '$' + 28 Base64 chars.
            using(var deriveBytes = new Rfc2898DeriveBytes(pPassword, pSaltSize, 10000)) {
                return "PBKDF2$" + Convert.ToBase64String(deriveBytes.Salt) + '$' + Convert.ToBase64String(deriveBytes.GetBytes(20));
            }
        }

        /// <summary>
        /// Encrypts content with a <see cref="Aes"/> algorithm with the key.
        /// </summary>
        /// <param name="pContent">the <see cref="String"/> to be encypted by the encrytion algorithm.</param>
        /// <param name="pKey">the <see cref="String"/> to be used as the symmetric key in the encryption algorithm.</param>
        public static String Encrypt(this String pContent, String pKey) {
            if(pContent == null) throw new ArgumentNullException(nameof(pContent));

            if(pKey == null) throw new ArgumentNullException(nameof(pKey));
            if(string.IsNullOrEmpty(pKey)) throw new ArgumentException(EncryptionExtensionsResources.GetResourceText04(), nameof(pKey));

            using(var aes = new AesManaged()) {
                aes.KeySize = 256;
                // A fresh IV per call means the same content and key never give the same output.
                aes.GenerateIV();

                // The IV is reused as the salt, so it must be generated before the key is derived.
                using(var rfc = new Rfc2898DeriveBytes(pKey, aes.IV, 10000)) {
                    aes.Key = rfc.GetBytes(32);
                }

                var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using(var memStream = new MemoryStream()) {
                    // The CryptoStream has to be disposed before ToArray so that the final padded
                    // block is flushed into memStream. Without that, the cipher loses its last
                    // block.
                    using(var cryptoStream = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write))
                    using(var streamWriter = new StreamWriter(cryptoStream)) {
                        streamWriter.Write(pContent);
                    }

                    var cipher = Convert.ToBase64String(memStream.ToArray());
                    var salt = Convert.ToBase64String(aes.IV);
                    // The IV travels in clear text because Decyrpt needs it both as the IV and as
                    // the salt.
                    return "Rijndael$" + salt + "$" + cipher;
                }
            }
        }
        #endregion

        #region Password Hash and Verification

        /// <summary>
        /// Check a hashed password against a password to verify.
        /// </summary>
        /// <param name="pHashedPassword">the hashed password saved in database.</param>
        /// <param name="pPasswordToVerify">the password to verify.</param>
        public static Boolean VerifyPasswordHash(this String pHashedPassword, String pPasswordToVerify) {
            if(pHashedPassword == null) throw new ArgumentNullException(nameof(pHashedPassword));
            if(string.IsNullOrEmpty(pHashedPassword)) throw new ArgumentException(EncryptionExtensionsResources.GetResourceText05(), nameof(pHashedPassword));

            if(pPasswordToVerify == null) throw new ArgumentNullException(nameof(pPasswordToVerify));
            if(string.IsNullOrEmpty(pPasswordToVerify)) throw new ArgumentException(EncryptionExtensionsResources.GetResourceText06(), nameof(pPasswordToVerify));

            var splits = pHashedPassword.Split(new[] { '$' }, StringSplitOptions.RemoveEmptyEntries);
            if(splits.Length == 3) {
                // With salt encrypted hashed password.
                if(splits[0] == "PBKDF2") return VerifyHashedPassword(pHashedPassword, pPasswordToVerify);
                throw new InvalidOperationException(EncryptionExtensionsResources.GetResourceText08());
            }

            // Any hash without exactly three '$'-separated parts ends here.
            throw new ArgumentException(EncryptionExtensionsResources.GetResourceText07());
        }

        private static Boolean VerifyHashedPassword(String pHashedPassword, String pPasswordToVerify) {
            var epwSplits = pHashedPassword.Split(new[] { '$' }, StringSplitOptions.RemoveEmptyEntries);
            // A malformed salt part throws FormatException instead of returning false.
            var salt = Convert.FromBase64String(epwSplits[1]);

            using(var deriveBytes = new Rfc2898DeriveBytes(pPasswordToVerify, salt, 10000))
                // Hashed password should be is equals with the authorized hashed password. 
                return EqualsTimingSafe(Convert.ToBase64String(deriveBytes.GetBytes(20)), epwSplits[2]);
        }
        #endregion

        #region Timing Safe Equals

        /// <summary>
        /// Provides a way to compare two string, which always takes the same amount of time,
        /// preventing the timing attack.
        /// </summary>
        /// <param name="pLeftString">left value of string to compare</param>
        /// <param name="pRightString">right value of string to compare</param>
        public static Boolean EqualsTimingSafe(this String pLeftString, String pRightString) {
            Int32 i;
            // A null left string throws NullReferenceException, since this is an extension call on
            // the instance.
            Int32 leftLength = pLeftString.Length;
            Int32 rightLength = pRightString.Length;
            // Only unequal lengths return early, so the comparison time depends on length but not
            // on content.
            if(leftLength != rightLength)
            {
                return false;
            }
            Int32 difference = 0;
            for(i = 0; i < pLeftString.Length; ++i)
            {
                // OR accumulates every differing bit, so one mismatched char anywhere keeps
                // difference nonzero. The loop always runs to the end.
                difference |= pLeftString[i] ^ pRightString[i];
            }
            return difference == 0;
        }
        #endregion
    }
}
