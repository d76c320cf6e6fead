/*
 * Contract for caches that can be cleared whole, or checked and reloaded by integer id.
 */
namespace Selmelio.Core;

public interface iCacheable
{
    void ClearCache();

    bool Exists(int id);
    void Reload(int id);
}
