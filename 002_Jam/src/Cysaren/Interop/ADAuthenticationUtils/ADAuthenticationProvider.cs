namespace Jam.Interop.ADAuthenticationUtils
{
  using System;
  using System.Runtime.InteropServices;
  using System.Windows;
  using Microsoft.IdentityModel.Clients.ActiveDirectory;
  using Jam.Win32Wrapper;

  #region Interface: IADAuthenticationProvider

  /// <summary>
  /// COM clients bind to this interface GUID, so it must stay unchanged.
  /// </summary>
  [
    Guid("D79A8BB8-C92E-4B5D-8C28-35A6BED53198"),
    ComVisible(true),
  ]
  public interface IADAuthenticationProvider
  {
    /// <summary>
    /// Returns the last error message occurred.
    /// </summary>
    /// <returns></returns>
    string ErrorMessage();

    /// <summary>
    /// Returns the last error code occurred.
    /// </summary>
    /// <returns></returns>
    uint ResultCode();

    /// <summary>
    /// Serializes the token cache for simpler later use due to session and process restarting.
    /// </summary>
    /// <returns></returns>
    string SerializeTokenCache();

    /// <summary>
    /// Pushes a before serialized token cache into Authentication Context.
    /// </summary>
    /// <param name="pTokenCache">The p token cache.</param>
    void SetTokenCache(string pTokenCache);
  }

  #endregion

  #region ADAuthenticationProvider

  [
    ComDefaultInterface(typeof (IADAuthenticationProvider)),
  ]
  public class ADAuthenticationProvider : IADAuthenticationProvider
  {
    //Active Directory Authority string

    //Sets the url to the login dialog commonly used by Office-(OAuth2 Authentication)-Software  /common => every possibility any identity can login throug over the oAuth2 dialog.
    private const string authority = "https://login.microsoftonline.com/common";

    // Holds the active Authentication Context (initialize by first call or by deserialization of context) 
    private AuthenticationContext authContext;

    // TokenCache will be deserialized and self build by Authentication Context itself when used
    // as Member Variable. If used for refreshing an "expired Token" we need it that way.
    // Here he has the max scoping needed for later refreshing.
    private TokenCache tokenCache;

    // Internal Error Number (to be set before returning)
    private uint resultCode = (uint) SystemErrorCode.InvalidFunction;

    // Internal Error Message (to be set before returining)
    private string resultMessage = string.Empty;

    #region Access Methods

    /// <summary>
    /// Returns the last error message occurred.
    /// </summary>
    /// <returns></returns>
    public string ErrorMessage()
    {
      // Until it is updated, this returns an empty string.
      return resultMessage;
    }

    /// <summary>
    /// Returns the last error code occurred.
    /// </summary>
    /// <returns></returns>
    public uint ResultCode()
    {
      // Until it is updated, this returns SystemErrorCode.InvalidFunction.
      return resultCode;
    }

    #endregion

    /// <summary>
    /// Serializes the token cache for simpler later use due to session and process restarting.
    /// </summary>
    /// <returns></returns>
    public string SerializeTokenCache()
    {
      // The cache bytes are Base64-encoded so that they can cross COM as a string; SetTokenCache
      // accepts exactly this form.
      return Convert.ToBase64String(authContext.TokenCache.Serialize());
    }

    /// <summary>
    /// Pushes a before serialized token cache into Authentication Context.
    /// </summary>
    /// <param name="pTokenCache">The p token cache.</param>
    public void SetTokenCache(string pTokenCache)
    {
      byte[] tokenCacheBytes;
      // FromBase64String throws FormatException for text that is not Base64 and
      // ArgumentNullException for null.
      tokenCacheBytes = Convert.FromBase64String(pTokenCache);
      // Each call replaces the cache object held in the tokenCache field.
      tokenCache = new TokenCache(tokenCacheBytes);
    }

    /// <summary>
    /// Serializes the credentials in a portable way.
    /// </summary>
    /// <param name="pUsername">The username.</param>
    /// <param name="pPassword">The password.</param>
    /// <returns></returns>
    public static string SerializeCredentials(string pUsername, string pPassword)
    {
      // No escaping is applied: ("u", "p") gives "u:p", a null part becomes empty so (null, "p")
      // gives ":p", and a colon inside the username makes the split point ambiguous.
      return pUsername + ":" + pPassword;
    }
  }

  #endregion
}
