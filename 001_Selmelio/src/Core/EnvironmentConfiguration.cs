using Newtonsoft.Json;

namespace Selmelio.Core
{
    /// <summary>
    /// Settings of one installation: its database and domain. Kept as JSON in database.jsonx at
    /// the site's root.
    /// </summary>
    public class EnvironmentConfiguration
    {
        public const string Filename = "database.jsonx";

        public string DatabaseType { get; set; }
        public string DatabaseInstance { get; set; }
        public string Database { get; set; }
        public string DatabaseUsername { get; set; }
        public string DatabasePassword { get; set; }

        public string Domain { get; set; }

        /// <summary>
        /// The environment type by its upper-case name, e.g. "PRODUCTION".
        /// </summary>
        public string EnvironmentTypeName { get; set; }

        /// <summary>
        /// Read from EnvironmentTypeName; a name that matches no type gives Undefined.
        /// </summary>
        [JsonIgnore]
        public EnvironmentType Type => Enum.TryParse(EnvironmentTypeName, true, out EnvironmentType type) && Enum.IsDefined(type) ? type : EnvironmentType.Undefined;

        [JsonIgnore]
        public bool IsDevelopment => Type == EnvironmentType.Development;

        [JsonIgnore]
        public bool IsProduction => Type == EnvironmentType.Production;

        /// <summary>
        /// The live site, which visitors use: the production installation.
        /// </summary>
        [JsonIgnore]
        public bool IsLive => IsProduction;

        /// <summary>
        /// The site's address for links: "https://" and the SSL domain when SSL is enabled,
        /// otherwise "http://" and the domain; empty when no domain is set.
        /// </summary>
        public string ProtocolAndDomain()
        {
            if (Ssl != null && Ssl.IsEnabled && !string.IsNullOrEmpty(Ssl.Domain)) return "https://" + Ssl.Domain;
            if (string.IsNullOrEmpty(Domain)) return string.Empty;
            return "http://" + Domain;
        }

        public bool HasHourlyJobs { get; set; }
        public bool HasDailyJobs { get; set; }

        /// <summary>
        /// The folder the site is deployed into ("destinationFolder" in database.jsonx).
        /// </summary>
        public string DestinationFolder { get; set; }

        /// <summary>
        /// Null until SSL has been configured.
        /// </summary>
        public SslConfiguration Ssl { get; set; }

        /// <summary>
        /// Whether the site is served over SSL, and for which domain.
        /// </summary>
        public class SslConfiguration
        {
            public bool IsEnabled { get; set; }
            public string Domain { get; set; }
        } // SslConfiguration

        /// <summary>
        /// True when the site is reached through a reverse proxy, so a request's address is taken
        /// from its X-Forwarded-For header.
        /// </summary>
        public bool IsBehindProxy { get; set; }

        /// <summary>
        /// Folders outside the site root served under a public path.
        /// </summary>
        public List<VirtualDirectory> VirtualDirectories { get; set; } = new List<VirtualDirectory>();

        /// <summary>
        /// The namespaces of the plugins outside the engine, as last found at start-up.
        /// </summary>
        public string[] Modules { get; set; }

        /// <summary>
        /// The assemblies whose types could not be loaded, as last found at start-up.
        /// </summary>
        public string[] IncompatibleAssemblies { get; set; }

        /// <summary>
        /// Saves the configuration as database.jsonx at the root of the context.
        /// </summary>
        public void Write(iContext context)
        {
            var path = context.FileSystem.castLocalFile("/" + Filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>
        /// Reads a configuration from a JSON file such as database.jsonx.
        /// </summary>
        public static bool From(FileInfo file, out EnvironmentConfiguration configuration, out string errorMessage)
        {
            try
            {
                configuration = JsonConvert.DeserializeObject<EnvironmentConfiguration>(File.ReadAllText(file.FullName));
                if (configuration == null)
                {
                    errorMessage = "the file is empty";
                    return false;
                }
                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                configuration = null;
                errorMessage = ex.Message;
                return false;
            }
        } // From
    } // EnvironmentConfiguration
} // Selmelio.Core
