/*
 * Holds the account and process settings for an impersonated run in plain get/set properties:
 * domain, user name and password, plus the application, command line, working directory and wait
 * options. No property checks or changes its value. The three-argument constructor fills only the
 * account fields, and every other field keeps its default: null for the strings, 0 for MaxWaitTime
 * and false for WaitForExit.
 */
using System.Security.Principal;
using System.Security.Policy;
using System.Security.AccessControl;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace Jam.Utils
{
    public class ImpersonationInfo
    {
        public ImpersonationInfo()
        { }

        /// <summary>
        /// The parameters come in domain, user name, password order. The assignment order below
        /// does not matter, because no setter depends on another field.
        /// </summary>
        public ImpersonationInfo(
            string pDomain, string pUsername, string pPassword)
        {
            this.Domain = pDomain;
            this.Password = pPassword;
            this.Username = pUsername;
        }

        private string fieldApplication;
        public string Application
        {
            get
            {
                return this.fieldApplication;
            }
            set
            {
                this.fieldApplication = value;
            }
        }

        private string fieldCommandline;
        public string Commandline
        {
            get
            {
                return this.fieldCommandline;
            }
            set
            {
                this.fieldCommandline = value;
            }
        }

        private string fieldDomain;
        public string Domain
        {
            get
            {
                return this.fieldDomain;
            }
            set
            {
                this.fieldDomain = value;
            }
        }

        /// <summary>
        /// Starts at 0 unless it is set. The code here gives it no unit and no range check.
        /// </summary>
        private int fieldMaxWaitTime;
        public int MaxWaitTime
        {
            get
            {
                return this.fieldMaxWaitTime;
            }
            set
            {
                this.fieldMaxWaitTime = value;
            }
        }

        private string fieldPassword;
        public string Password
        {
            get
            {
                return this.fieldPassword;
            }
            set
            {
                this.fieldPassword = value;
            }
        }

        private string fieldUsername;
        public string Username
        {
            get
            {
                return this.fieldUsername;
            }
            set
            {
                this.fieldUsername = value;
            }
        }

        /// <summary>
        /// Defaults to false when it is not set, including after either constructor.
        /// </summary>
        private bool fieldWaitForExit;
        public bool WaitForExit
        {
            get
            {
                return this.fieldWaitForExit;
            }
            set
            {
                this.fieldWaitForExit = value;
            }
        }

        private string fieldWorkingDirectory;
        public string WorkingDirectory
        {
            get
            {
                return this.fieldWorkingDirectory;
            }
            set
            {
                this.fieldWorkingDirectory = value;
            }
        }
    }
}
