using System.IO;
using System.Reflection;

namespace Selmelio.Core
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Loads the assembly in file. False, with the reason, when the file is missing or is not
        /// a loadable .NET assembly.
        /// </summary>
        public static bool GetAssembly(this FileInfo file, out Assembly assembly, out string errorMessage)
        {
            assembly = null;
            if (file == null || !file.Exists)
            {
                errorMessage = "file not found: " + file?.FullName;
                return false;
            }
            try
            {
                assembly = Assembly.LoadFrom(file.FullName);
                errorMessage = null;
                return true;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// The public key token of the assembly's name in lower-case hexadecimal, as written in a
        /// binding redirect; empty for an assembly that is not strong-named.
        /// </summary>
        public static string GetPublicKeyToken(this Assembly assembly)
        {
            var token = assembly.GetName().GetPublicKeyToken();
            return token == null || token.Length == 0 ? string.Empty : Convert.ToHexString(token).ToLowerInvariant();
        }

        /// <summary>
        /// The assemblies loaded in the process now; dynamic assemblies are left out.
        /// </summary>
        public static IEnumerable<Assembly> Assemblies => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic);

        /// <summary>
        /// The simple name of the assembly in lower case, as a file name without ".dll" is
        /// compared: "Selmelio.Website" gives "selmelio.website".
        /// </summary>
        public static string ToName(this Assembly assembly)
        {
            return (assembly.GetName().Name ?? string.Empty).ToLowerInvariant();
        }

        /// <summary>
        /// The types of the assembly; when some cannot be loaded, the ones that could.
        /// </summary>
        public static Type[] GetAllTypes(this Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null).ToArray();
            }
        }

        public static Type[] GetAllTypes(this IEnumerable<Assembly> assemblies)
        {
            return assemblies.SelectMany(a => a.GetAllTypes()).ToArray();
        }

        /// <summary>
        /// The text of the embedded resource of that manifest name, or null when the assembly
        /// holds no such resource.
        /// </summary>
        public static string TextResource(this Assembly assembly, string resourceName)
        {
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return null;
                }
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    } // AssemblyExtensions
} // Selmelio.Core
