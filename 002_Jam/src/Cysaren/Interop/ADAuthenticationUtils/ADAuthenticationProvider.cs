namespace Jam.Interop.ADAuthenticationUtils
{
  using System;
  using System.Runtime.InteropServices;
  using System.Windows;
  using Microsoft.IdentityModel.Clients.ActiveDirectory;
  using Jam.Interop.Properties;
  using Jam.Win32Wrapper;

  #region ADAuthenticationProvider

  [
    ComDefaultInterface(typeof (IADAuthenticationProvider)),
    ProgId("Cysaren.Interop.ADAuthenticationUtils.ADAuthenticationProvider"),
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
    /// Fetches an access token for the resource <paramref name="pHost"/>, by the user's password or,
    /// with <paramref name="pShowDialog"/>, by the sign-in dialog. ErrorMessage and ResultCode tell
    /// the outcome afterwards.
    /// </summary>
    /// <returns>The access token, or an empty string when the sign-in failed.</returns>
    public string Authenticate(string pHost, string pClientID, string pClientRedirectURI, string pUserName,
      string pPassword, bool pShowDialog)
    {
      authContext = new AuthenticationContext(authority, tokenCache ?? new TokenCache());
      AuthenticationResult result;
      try
      {
        if ((pShowDialog))
        {
          result = authContext.AcquireTokenAsync(pHost, pClientID, new Uri(pClientRedirectURI),
            new PlatformParameters(PromptBehavior.Auto),
            new UserIdentifier(pUserName, UserIdentifierType.OptionalDisplayableId)).GetAwaiter().GetResult();
        }
        else
        {
          result = authContext.AcquireTokenAsync(pHost, pClientID,
            new UserPasswordCredential(pUserName, pPassword)).GetAwaiter().GetResult();
        }
      }
      catch (AdalException e)
      {
        resultCode = (e.ErrorCode == AdalError.AuthenticationCanceled) ? SystemErrorCode.Cancelled : SystemErrorCode.LogonFailure;
        resultMessage = (e.ErrorCode == AdalError.UserRealmDiscoveryFailed) ? Resources.GetLocalizedText10() : e.Message;
        return string.Empty;
      }

      if ((string.IsNullOrEmpty(result.AccessToken)))
      {
        resultCode = SystemErrorCode.NotAuthenticated;
        resultMessage = Resources.GetLocalizedText09();
        return string.Empty;
      }

      resultCode = SystemErrorCode.Success;
      resultMessage = string.Empty;
      return result.AccessToken;
    }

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
