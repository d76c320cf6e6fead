/*
 * Contract for results that validate themselves, passing failure text out through errorMessage.
 */
namespace Selmelio.Core.APIs;

public interface IResult
{
    bool IsValid(out string errorMessage);
}
