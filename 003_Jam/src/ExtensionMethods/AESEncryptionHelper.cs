using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Jam.ExtensionMethods
{
    /// <summary>
    /// Encrypts and decrypts with the same built-in IV, so data only round-trips through these
    /// methods. The string overloads carry cipher text as Base64.
    /// </summary>
    public static class AESEncryptionHelper
    {
        public static string DecryptAES(this string pCipherText, byte[] pKey)
        {
            // The text must be Base64; FromBase64String throws FormatException otherwise.
            return DecryptAES(System.Convert.FromBase64String(pCipherText), pKey);
        }

        public static string DecryptAES(this byte[] pCipherContent, byte[] pKey)
        {
            // An empty array is rejected the same way as null.
            if (pCipherContent == null || pCipherContent.Length <= 0) throw new ArgumentNullException("pCipherContent");

            if (pKey == null || pKey.Length <= 0) throw new ArgumentNullException("pKey");

            // Declare the AesManaged object
            // used to decrypt the data.
            // Declare the string used to hold
            // the decrypted text.
            string plainText;

            // Create an AesManaged object
            // with the specified key and IV.
            using (AesManaged aesAlg = new AesManaged())
            {
                // Unlike EncryptAES, any key length AES accepts is allowed here (16, 24 or 32
                // bytes); other lengths throw CryptographicException.
                aesAlg.Key = pKey;
                // Must equal the IV used by EncryptAES; with the default CBC mode a different IV
                // garbles the first 16 plain-text bytes.
                aesAlg.IV = IVAES;
                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(pCipherContent))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        // StreamReader decodes UTF-8 by default, matching what StreamWriter wrote
                        // in EncryptAES.
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plainText = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            return plainText;
        }

        /// <summary>
        /// Decrypt with the AES algorithm, key encoded with ASCII
        /// </summary>
        /// <param name="value"></param>
        /// <param name="pKey"></param>
        /// <returns></returns>
        public static string DecryptAES(this string value, string pKey)
        {
            // ASCII gives one byte per character, so a 32-character key yields a 32-byte key.
            return DecryptAES(value, Encoding.ASCII.GetBytes(pKey));
        }


        /// <summary>
        /// warning: do not change this value!
        /// </summary>
        private static readonly byte[] IVAES =
        {
            0x43, 0x62, 0x49, 0x04, 0x3a, 0x01, 0x07, 0x70, 0x06, 0x03, 0x07, 0x2b, 0x62, 0x2d, 0x4e, 0x09
        };

        public static byte[] EncryptAES(this string pContent, byte[] pKey)
        {

            if (pContent == null || pContent.Length <= 0) throw new ArgumentNullException("pContent");

            if (pKey == null || pKey.Length <= 0) throw new ArgumentNullException("pKey");

            // Declare the AesManaged object
            // used to crypt the data.
            byte[] encrypted;

            // Create a AesManaged object
            // with the specified key and IV.
            using (AesManaged aesAlg = new AesManaged())
            {
                // AesManaged defaults to a 256-bit key, so only 32-byte keys pass; a 16-byte key
                // gives 128 != 256 and throws.
                if (pKey.Length * 8 != aesAlg.KeySize)
                {
                    Console.WriteLine("The key must have a size of {0} byte ({1} bit)", (aesAlg.KeySize / 8).ToString(), aesAlg.KeySize);
                    throw new ArgumentException("Key".FormatString(), "The key must have a size of {0} byte ({1} bit)".FormatString((aesAlg.KeySize / 8).ToString(), aesAlg.KeySize));
                }

                aesAlg.Key = pKey;
                aesAlg.IV = IVAES;
                // Create a crytor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                // Create the streams used for crypting.
                using (MemoryStream msCrypt = new MemoryStream())
                {
                    using (CryptoStream csCrypt = new CryptoStream(msCrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swCrypt = new StreamWriter(csCrypt))
                        {
                            //Write all data to the stream.
                            swCrypt.Write(pContent);
                        }
                        // Read after the writer is disposed: disposing flushes it and closes the
                        // CryptoStream, which writes the final padded block. MemoryStream.ToArray
                        // still works once closed.
                        encrypted = msCrypt.ToArray();
                    }
                }
            }

            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }

        /// <summary>
        /// Encrypt with the AES algorithm, key encoded with ASCII
        /// </summary>
        /// <param name="plainText"></param>
        /// <param name="pKey"></param>
        /// <returns></returns>
        public static string EncryptAES(this string plainText, string pKey)
        {
            // Base64 output is what DecryptAES(string, string) expects.
            return System.Convert.ToBase64String(EncryptAES(plainText, Encoding.ASCII.GetBytes(pKey)));
        }
    }
}
