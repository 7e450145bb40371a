/*
 * Declares an IUnknown-only COM interface for authenticating against a host with client and user
 * credentials, reading back an error message and result code, and saving or restoring a token
 * cache string.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Jam.Interop.ADAuthenticationUtils
{
    /// <summary>
    /// Callers bind to an IUnknown interface through its vtable, so member order fixes slot
    /// positions; reordering members breaks existing native clients.
    /// </summary>
    [ComVisible(true), Guid("E1A2742B-7659-48D4-8C46-A8ED337EEAA1"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IADAuthenticationProvider
    {
        string Authenticate(string pHost, string pClientID, string pClientRedirectURI, string pUserName,
            string pPassword, bool pShowDialog);

        string ErrorMessage();
        uint ResultCode();
        string SerializeTokenCache();
        void SetTokenCache(string pTokenCache);
    }
}
