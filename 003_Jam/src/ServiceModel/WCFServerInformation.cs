using System;
using System.Globalization;
using System.Net;

namespace Jam.ServiceModel
{
    /// <summary>
    /// Plain holder for a server's connection and Windows logon details; no values are checked.
    /// </summary>
    public class WcfServerInformation
    {
        /// <summary>
        ///     Rufen Sie die ConnectionURI ab, welche dern WSF-Dienst im Moment verwendet
        /// </summary>
        public Uri ConnectionUri { get; set; }

        /// <summary>
        ///     Rufen Sie den HostNamen ab, in welchem sich der WCF-Dienst regestriert hat 
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        ///     Rufen Sie die IP Adresse des Dienstes ab 
        /// </summary>
        public IPAddress IpAddress { get; set; }

        /// <summary>
        ///     Rufen Sie das Interface ab, über welches der Dienst erreichbar ist 
        /// </summary>
        public Type InterfaceType { get; set; }

        /// <summary>
        ///     Rufen Sie den Usernamen ab, mit welchem bei einerm Server authentifiziert sein muss 
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        ///     Rufen Sie das Passwort für den Dienst ab 
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        ///     Rufen Sie die Domain ab, welche verwendet werden soll
        /// </summary>
        public string Domain { get; set; }

        public override string ToString()
        {
            // ToString leaves out Username, Password and Domain, so logging this object does not
            // write credentials.
            return string.Format(CultureInfo.CurrentCulture, "WCF Server for Interface: {0}; Host: {1}; IPAddress: {2}; URI: {3}", InterfaceType, HostName, IpAddress, ConnectionUri);
        }
    }
}
