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
