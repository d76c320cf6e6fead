/*
 * Holds a single settable error message string.
 */
namespace Selmelio.Sitepages.CMS;

public class WebsiteRequestResponse
{
    public string ErrorMessage { get; set; }
}
