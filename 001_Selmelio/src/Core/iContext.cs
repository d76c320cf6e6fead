/*
 * Contract for the runtime context: file system, root path, path mapping and virtual directories.
 */
using System.Collections.Concurrent;

namespace Selmelio.Core;

public interface iContext
{
    iFileSystem FileSystem { get; }
    string ROOT { get; }

    string MapPath(string path);

    // Virtual directories
    ConcurrentDictionary<string, VirtualDirectory> VirtualDirectories { get; }
}
