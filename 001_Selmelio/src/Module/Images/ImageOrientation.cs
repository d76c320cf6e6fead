/*
 * Orientation codes whose values are not in order: Rotated90 is 8, Rotated270 is 6.
 */
namespace Selmelio.Module.Images;

public enum ImageOrientation
{
    None = 0,
    Rotated0 = 1,
    Rotated90 = 8,
    Rotated180 = 3,
    Rotated270 = 6
}
