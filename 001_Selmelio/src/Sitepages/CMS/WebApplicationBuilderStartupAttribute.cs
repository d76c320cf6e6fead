/*
 * Marks public static methods that CallStartups invokes with the WebApplicationBuilder.
 */
namespace Selmelio.Sitepages.CMS;

[AttributeUsage(
    AttributeTargets.Method
)]
public class WebApplicationBuilderStartupAttribute : Attribute
{
}
