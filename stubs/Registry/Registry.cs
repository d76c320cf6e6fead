// Stand-in for the Windows registry: the members of Microsoft.Win32.RegistryKey that PlcServer
// calls. It holds one value, MachineGuid under SOFTWARE\Microsoft\Cryptography of the local
// machine, which is this machine's id (/etc/machine-id) written as a GUID. Every other key and
// value is missing, as on a machine that lacks them.
namespace Microsoft.Win32
{
    public enum RegistryHive
    {
        LocalMachine
    }

    public enum RegistryView
    {
        Registry64
    }

    public sealed class RegistryKey : IDisposable
    {
        private const string CryptographyKey = @"SOFTWARE\Microsoft\Cryptography";
        private const string MachineIdFile = "/etc/machine-id";

        private readonly string Name;

        private RegistryKey(string name)
        {
            Name = name;
        }

        public static RegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view) => new(string.Empty);

        /// <summary>
        /// The key under this one, or null when it does not exist.
        /// </summary>
        public RegistryKey OpenSubKey(string name)
        {
            var path = Name.Length == 0 ? name.Trim('\\') : Name + @"\" + name.Trim('\\');
            return path.Length > 0 && (CryptographyKey + @"\").StartsWith(path + @"\", StringComparison.OrdinalIgnoreCase) ? new RegistryKey(path) : null;
        }

        /// <summary>
        /// The value of that name, or null when it does not exist.
        /// </summary>
        public object GetValue(string name)
        {
            if (!Name.Equals(CryptographyKey, StringComparison.OrdinalIgnoreCase) || !string.Equals(name, "MachineGuid", StringComparison.OrdinalIgnoreCase)) return null;
            var id = File.Exists(MachineIdFile) ? File.ReadAllText(MachineIdFile).Trim() : string.Empty;
            return Guid.TryParseExact(id, "N", out var guid) ? guid.ToString() : null;
        }

        public void Dispose()
        {
        }
    }
}
