namespace Selmelio.Core;

/// <summary>
/// Marks a plain object that is sent to a client as JSON.
/// </summary>
public interface iSerializable
{
}
