namespace Selmelio.Core
{
    public static class ContextExtensions
    {
        /// <summary>
        /// The configuration of the site of the context, read from database.jsonx at its root; a
        /// site without that file, or with one that cannot be read, gets an empty configuration.
        /// </summary>
        public static EnvironmentConfiguration Instantiate(this iContext context)
        {
            var file = new FileInfo(context.FileSystem.castLocalFile("/" + EnvironmentConfiguration.Filename));
            if (file.Exists && EnvironmentConfiguration.From(file, out var configuration, out _))
            {
                return configuration;
            }
            return new EnvironmentConfiguration();
        }
    } // ContextExtensions
} // Selmelio.Core
