using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Jam.ExtensionMethods {
    /// <summary>
    /// Contains extension methods for string encryption / decryption</summary>
    public
    static class DESEncryptionHelper {
        /// <summary>
        /// Decrypts the string</summary>
        /// <param name="value">String to decrypt</param>
        /// <param name="pPassword">Password to be used for the decryption. (8 symbols is the maximum length)</param>
        /// <returns>The decrypted string</returns>
        public static string DecryptDES(this string value, string pPassword) {
            // DES needs an 8-byte key. ASCII gives one byte per character, so the password must be
            // exactly 8 characters, or creating the transform throws.
            using (DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider()) {
                // value must be Base64 text, or FormatException is thrown before anything is
                // decrypted.
                byte[] encryptedBytes = Convert.FromBase64String(value);
                using (MemoryStream memStream = new MemoryStream(encryptedBytes))
                using (CryptoStream crStream = new CryptoStream(memStream, cryptoProvider.CreateDecryptor(Encoding.ASCII.GetBytes(pPassword), IVDES), CryptoStreamMode.Read))
                using (StreamReader srReader = new StreamReader(crStream)) {
                    // The reader detects UTF-8 by default, which matches what StreamWriter writes
                    // in the encrypt methods.
                    return srReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Encrypts the string</summary>
        /// <param name="value">String to be encrypted</param>
        /// <param name="pPassword">Password to be used for the encryption. (8 symbols is the maximum length)</param>
        /// <returns>The encrypted string</returns>
        public static string EncryptDES(this string value, string pPassword) {
            using (DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider()) {
                using (MemoryStream memStream = new MemoryStream())
                using (CryptoStream crStream = new CryptoStream(memStream, cryptoProvider.CreateEncryptor(Encoding.ASCII.GetBytes(pPassword), IVDES), CryptoStreamMode.Write))
                using (StreamWriter srWritter = new StreamWriter(crStream)) {
                    // The writer only buffers characters. Flush hands them to the crypto stream.
                    srWritter.Write(value);
                    srWritter.Flush();
                    // Writes the padded last block. Without it the last block would be missing
                    // from memStream.
                    crStream.FlushFinalBlock();
                    memStream.Flush();
                    // Read inside the using blocks, because disposing the writer also closes
                    // memStream.
                    return Convert.ToBase64String(memStream.ToArray(), 0, Convert.ToInt32(memStream.Length));
                }
            }
        }

        /// <summary>
        /// The same IV is used on every call, so the same text and password always give the same
        /// output.
        /// </summary>
        private static byte[] IVDES = Encoding.ASCII.GetBytes("IVPLACE8");
    }

    /// <summary>
    /// Contains extension methods for string encryption / decryption</summary>
    public
    static class TripleDESEncryptionHelper {
        /// <summary>
        /// Decrypts the string</summary>
        /// <param name="value">String to decrypt</param>
        /// <param name="pPassword">The key to use to encrypt. (24 symbols is the maximum length)</param>
        /// <returns>The decrypted string</returns>
        public static string DecryptTripleDES(this string value, byte[] pPassword) {
            // TripleDES takes a 16- or 24-byte key. Any other length makes the transform creation
            // throw.
            using (SymmetricAlgorithm cryptoProvider = new TripleDESCryptoServiceProvider()) {
                byte[] encryptedBytes = Convert.FromBase64String(value);
                using (MemoryStream memStream = new MemoryStream(encryptedBytes))
                using (CryptoStream crStream = new CryptoStream(memStream, cryptoProvider.CreateDecryptor(pPassword, IVTripleDES), CryptoStreamMode.Read))
                using (StreamReader srReader = new StreamReader(crStream)) {
                    return srReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Decrypts the string</summary>
        /// <param name="value">String to decrypt</param>
        /// <param name="pPassword">Password to be used for the decryption. (24 symbols is the maximum length)</param>
        /// <returns>The decrypted string</returns>
        public static string DecryptTripleDES(this string value, string pPassword) {
            // ASCII maps each character to one byte, so a 24-character password is a 24-byte key.
            return DecryptTripleDES(value, Encoding.ASCII.GetBytes(pPassword));
        }

        /// <summary>
        /// Decrypts the string</summary>
        /// <param name="value">String to decrypt</param>
        /// <returns>The decrypted string</returns>
        public static string DecryptTripleDES(this string value) {
            // Uses the same built-in key as the parameterless EncryptTripleDES, so the two reverse
            // each other.
            return DecryptTripleDES(value, PWTripleDES);
        }

        /// <summary>
        /// Encrypts the string</summary>
        /// <param name="value">String to be encrypted</param>
        /// <param name="pPassword">The key to use to encrypt. (24 symbols is the maximum length)</param>
        /// <returns>The encrypted string</returns>
        public static string EncryptTripleDES(this string value, byte[] pPassword) {
            using (SymmetricAlgorithm cryptoProvider = new TripleDESCryptoServiceProvider()) {
                using (MemoryStream memStream = new MemoryStream())
                using (CryptoStream crStream = new CryptoStream(memStream, cryptoProvider.CreateEncryptor(pPassword, IVTripleDES), CryptoStreamMode.Write))
                using (StreamWriter srWritter = new StreamWriter(crStream)) {
                    srWritter.Write(value);
                    srWritter.Flush();
                    crStream.FlushFinalBlock();
                    memStream.Flush();
                    // GetBuffer can be longer than the written data. The Length bound keeps the
                    // unused tail out of the result.
                    return Convert.ToBase64String(memStream.GetBuffer(), 0, Convert.ToInt32(memStream.Length));
                }
            }
        }

        /// <summary>
        /// Encrypts the string</summary>
        /// <param name="value">String to be encrypted</param>
        /// <param name="pPassword">Password to be used for the encryption. (24 symbols is the maximum length)</param>
        /// <returns>The encrypted string</returns>
        public static string EncryptTripleDES(this string value, string pPassword) {
            return EncryptTripleDES(value, Encoding.ASCII.GetBytes(pPassword));
        }

        /// <summary>
        /// Encrypts the string</summary>
        /// <param name="value">String to be encrypted</param>
        /// <returns>The encrypted string</returns>
        public static string EncryptTripleDES(this string value) {
            return EncryptTripleDES(value, PWTripleDES);
        }

        private static byte[] IVTripleDES = Encoding.ASCII.GetBytes("IV-PLACEHOLDER-24-BYTES!");
        private static byte[] PWTripleDES = Encoding.ASCII.GetBytes("KEY-PLACEHOLDER-24-BYTES");
    }
}
