/*
 * Placeholder server description for a context: the constructor keeps the context and sets the
 * first group of string settings to empty strings. Initializers give the remaining strings the
 * same empty value, and both flags stay false. The logging, command and SQL members throw an
 * exception whenever they are called.
 */
using System;

namespace Selmelio.Core.Context
{
    public class DefaultServer : iServerAPI, iLog
    {
        #region        "Members"
        /// <summary>
        /// Holds the context passed to the constructor; the constructor does not check it for null.
        /// </summary>
        public iContext CONTEXT { get; }

        /// <summary>
        /// These seven are assigned empty strings in the constructor, while the members below get
        /// theirs from initializers; none has a setter, so no value can change after construction.
        /// </summary>
        public string HOSTNAME { get; }
        public string IP { get; }
        public string SERVICEURL { get; }
        public string PATH_NPM { get; }
        public string PATH_NPM_MODULES { get; }
        public string PATH_COMPASS { get; }
        public string PATH_TYPESCRIPT { get; }

        public string DefaultDatabaseInstance { get; } = string.Empty;
        public string DefaultDatabaseUsername { get; } = string.Empty;
        public string DefaultDatabasePassword { get; } = string.Empty;
        public string IISIP { get; } = string.Empty;
        public string DnsServer { get; } = string.Empty;
        public string DnsCname { get; } = string.Empty;
        public string WebsitesFolder { get; } = string.Empty;
        public string CertificateThumbPrint { get; } = string.Empty;
        public string CertificateName { get; } = string.Empty;
        public string PrimaryDomain { get; } = string.Empty;
        /// <summary>
        /// Neither flag has an initializer or a constructor assignment, so both stay false.
        /// </summary>
        public bool AutomatedBackups { get; }
        public bool MonitorDevelopment { get; }
        public string NodeJsPath { get; } = string.Empty;
        public string CompassPath { get; } = string.Empty;
        #endregion

        #region        "Constructors"
        public DefaultServer(iContext context)
        {
            CONTEXT = context;
            HOSTNAME = string.Empty;
            IP = string.Empty;
            SERVICEURL = string.Empty;
            PATH_NPM = string.Empty;
            PATH_NPM_MODULES = string.Empty;
            PATH_COMPASS = string.Empty;
            PATH_TYPESCRIPT = string.Empty;
        }
        #endregion

        #region       "Logging"
        /// <summary>
        /// Callers that log through this iLog implementation get an exception instead of a log
        /// entry.
        /// </summary>
        public void Log(string fString)
        {
            throw new Exception("Not Implemented.");
        }
        public void Log(string fString, double pct)
        {
            throw new Exception("Not Implemented.");
        }

        public void LOGERROR(string fString)
        {
            throw new Exception("Not Implemented.");
        }
        #endregion

        #region        "Methods"        
        public void Execute(string label, string cmd, string args, string rootFolder)
        {
            throw new Exception("Not Implemented.");
        }

        public bool SqlCmd(string script)
        {
            throw new Exception("Not Implemented.");
        }
        #endregion
    } // DefaultServer
} // namespace Selmelio.Core.Context
