namespace Jam.Interop.EncryptionUtils
{
  using System.Runtime.InteropServices;
  using Jam.ExtensionMethods;

  #region Interface: ICryptProvider

  /// <summary>
  /// COM clients call encryption through this interface, so its GUID and member order must stay
  /// stable.
  /// </summary>
  [
    Guid("01BBF72C-8F52-4AB0-9C14-D322D2FC4A8F"),
    ComVisible(true)
  ]
  public interface ICryptProvider
  {
    string Encrypt(string pPlainText, string pKey);

    string Decrypt(string pEncryptedText, string pKey);
  }

  #endregion

  #region CryptProvider

  [
    ComDefaultInterface(typeof(ICryptProvider)),
    ProgId("Cysaren.Interop.EncryptionUtils.CryptProvider"),
  ]
  public class CryptProvider : ICryptProvider
  {
    /// <summary>
    /// Encrypts the specified pt.
    /// </summary>
    /// <param name="pPlainText">The pt.</param>
    /// <param name="pKey">The key.</param>
    /// <returns></returns>
    /// <exception cref="Cysaren.Win32Wrapper.Win32Exception"></exception>
    /// <exception cref="System.ArgumentNullException"></exception>
    /// <exception cref="System.ArgumentException"></exception>
    public string Encrypt(string pPlainText, string pKey)
    {
      // The work is done by a string extension method. Because extension calls do not check their
      // receiver, a null pPlainText reaches that method rather than failing here.
      return pPlainText.Encrypt(pKey);
    }

    /// <summary>
    /// Decrypts the specified value.
    /// </summary>
    /// <param name="pEncryptedText">The value.</param>
    /// <param name="pKey">The key.</param>
    /// <returns></returns>
    /// <exception cref="Cysaren.Win32Wrapper.Win32Exception"></exception>
    /// <exception cref="System.ArgumentNullException"></exception>
    /// <exception cref="System.ArgumentException"></exception>
    public string Decrypt(string pEncryptedText, string pKey)
    {
      // Decrypt mirrors Encrypt and passes pEncryptedText and pKey through unchanged to the
      // extension method.
      return pEncryptedText.Decrypt(pKey);
    }
  }

  #endregion
}
