namespace Selmelio.Module.Do;

/// <summary>
/// Version of the "do" script behaviour; later versions add features on top of earlier ones.
/// </summary>
public enum Versions
{
    v1,//	Initial implementation
    v2,//	Previous, Next, Continue, Submit buttons
    v3 //	Add local feedback support, ability to associate form input to a JSON field on current state, ability to play media file like speak
}
