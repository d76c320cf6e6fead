namespace Selmelio.Core
{
    /// <summary>
    /// Settings of the back office host, bound from the configuration section "ArgyleFox".
    /// </summary>
    public class ArgyleFoxSettings
    {
        public ArgyleFoxDatabaseSettings Database { get; set; } = new ArgyleFoxDatabaseSettings();

        public CorsSettings Cors { get; set; }

        /// <summary>
        /// True runs the hourly cron jobs in this process; null leaves them off.
        /// </summary>
        public bool? HourlyJobs { get; set; }

        public string LoggingServerUrl { get; set; }

        /// <summary>
        /// The folder the deploy action copies the site into.
        /// </summary>
        public string DestinationFolder { get; set; }

        /// <summary>
        /// The kind of installation by its upper-case name (e.g. PRODUCTION); unset reads as
        /// Undefined.
        /// </summary>
        public string EnvironmentTypeName { get; set; }

        public EnvironmentConfiguration ToEnvironmentConfiguration()
        {
            return new EnvironmentConfiguration()
            {
                DatabaseType = Database?.Type,
                DatabaseInstance = Database?.Server,
                Database = Database?.Database,
                DatabaseUsername = Database?.Username,
                DatabasePassword = Database?.Password,
                DestinationFolder = DestinationFolder,
                EnvironmentTypeName = EnvironmentTypeName,
            };
        }

        public class CorsSettings
        {
            public List<string> AllowedOrigins { get; set; }
        }
    } // ArgyleFoxSettings

    public class ArgyleFoxDatabaseSettings
    {
        /// <summary>
        /// Full name of the database class, e.g. Selmelio.Database.SqlDatabase.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// The server instance, or the file path for a file database.
        /// </summary>
        public string Server { get; set; }
        public string Database { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    } // ArgyleFoxDatabaseSettings
} // Selmelio.Core
