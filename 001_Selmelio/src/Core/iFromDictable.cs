/*
 * Contract for objects that can fill themselves from a DICT.
 */
namespace Selmelio.Core;

public interface iFromDictable
{
    void FromDict(DICT dict);
}
