/*
 * Chooses whether an access list blocks its entries or only allows them.
 */
namespace Selmelio.Module.APIServer;

public enum AccessModes
{
    Blacklist,
    Whitelist
}
