/*
 * Reads the Windows Internet Settings registry values to report whether a proxy is switched on and
 * to build the HTTP proxy address as a Uri. The registry key is looked up once, in the machine
 * hive first and then the user hive. It is kept in a static field that both properties read
 * through. The server value is parsed either as a single host or as a list of protocol=host
 * entries.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Jam.Net
{
    public static class InternetSettingsProxy
    {
        /// <summary>
        /// Member names are used as text: each forms both the key searched for in a server list and
        /// the URI scheme.
        /// </summary>
        private enum ProxyProtocol
        {
            HTTP,
            HTTPS,
            FTP,
            SOCKS
        }

        #region Properties

        public static Uri HttpProxyURL
        {
            get { return GetURL( InternetProxyServer(), ProxyProtocol.HTTP ); }
        }

        public static bool IsEnabled
        {
            get { return InternetProxyEnabled(); }
        }

        #endregion Properties

        #region Private Members

        private const string mREG_KEY_INTERNET_SETTINGS = "Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings";

        private const string SETTING_PROXY_ENABLE = "ProxyEnable";

        private const string SETTING_PROXY_SERVER = "ProxyServer";

        /// <summary>
        /// Cached key. It stays null when neither hive has the key, so each later read tries to
        /// open it again.
        /// </summary>
        private static RegistryKey _regKey;

        #endregion Private Members

        #region Private Methods

        private static RegistryKey InternetSettingsRegKey()
        {
            if( _regKey == null )
            {
                _regKey = Registry.LocalMachine.OpenSubKey( mREG_KEY_INTERNET_SETTINGS );

                // Falls back to the user hive when the machine key exists but has no ProxyEnable
                // value.
                if( _regKey == null || _regKey.GetValue( SETTING_PROXY_ENABLE ) == null )
                {
                    _regKey = Registry.CurrentUser.OpenSubKey( mREG_KEY_INTERNET_SETTINGS );
                }
            }
            return _regKey;
        }

        private static bool InternetProxyEnabled()
        {
            var setting = InternetSettingsRegKey()?.GetValue( SETTING_PROXY_ENABLE );
            // ProxyEnable is a DWORD. A missing value or key counts as disabled.
            return setting != null && ( int ) setting != 0;
        }

        private static string InternetProxyServer()
        {
            var setting = InternetSettingsRegKey()?.GetValue( SETTING_PROXY_SERVER );
            // A missing ProxyServer value becomes an empty string, which GetURL turns into a null
            // Uri.
            return setting != null ? setting.ToString() : string.Empty;
        }

        private static Uri GetURL( string proxyServer, ProxyProtocol protocol )
        {
            if( string.IsNullOrEmpty( proxyServer ) ) return null;

            // A list such as "http=p:8080;ftp=f:21" yields "p:8080" for HTTP. If the list has no
            // entry for the protocol, there is no URL.
            if( proxyServer.Contains( "=" ) )
            {
                var subServers = Regex.Match( proxyServer, protocol + @"=([^;]+)", RegexOptions.IgnoreCase );
                if( subServers.Success )
                    proxyServer = subServers.Groups[ 1 ].Value;
                else
                    return null;
            }

            return proxyServer.StartsWith( protocol.ToString(), StringComparison.OrdinalIgnoreCase )
                ? new Uri( proxyServer )
                : new Uri( protocol + "://" + proxyServer );
        }

        #endregion Private Methods
    }
}
