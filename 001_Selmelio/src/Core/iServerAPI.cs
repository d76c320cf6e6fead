/*
 * Contract for server-level settings and actions: host identity, tool paths, database credentials,
 * DNS, certificate and website folder settings, and running external commands and SQL scripts. It
 * extends iLog, so it also accepts log text.
 */
namespace Selmelio.Core;

public interface iServerAPI : iLog
{
    String HOSTNAME { get; }
    String IP { get; }
    String SERVICEURL { get; }

    String PATH_NPM { get; }
    String PATH_NPM_MODULES { get; }
    String PATH_COMPASS { get; }
    String PATH_TYPESCRIPT { get; }

    void Execute(String label, String cmd, String args, String rootFolder);

    #region Database / SQLCMD

    String DefaultDatabaseInstance { get; }
    String DefaultDatabaseUsername { get; }
    String DefaultDatabasePassword { get; }
    /// <summary>
    /// Reports the script's outcome as a Boolean.
    /// </summary>
    Boolean SqlCmd(String script);

    #endregion

    String IISIP { get; }
    String DnsServer { get; }
    String DnsCname { get; }
    String WebsitesFolder { get; }
    String CertificateThumbPrint { get; }
    String CertificateName { get; }

    String PrimaryDomain { get; }

    Boolean AutomatedBackups { get; }
    Boolean MonitorDevelopment { get; }

    String NodeJsPath { get; }

    String CompassPath { get; }
}
