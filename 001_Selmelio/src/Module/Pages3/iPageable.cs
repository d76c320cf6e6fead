/*
 * Contract for items that convert to a page and keep a clean URL.
 */
namespace Selmelio.Module.Pages3;

public interface IPageable
{
    IPage ToPage();

    String CleanUrl { get; set; }

}
