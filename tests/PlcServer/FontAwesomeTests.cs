using Newtonsoft.Json.Linq;
using Selmelio.Module.FontAwesome;

namespace Tests.PlcServer;

/// <summary>
/// The Font Awesome 4.7 files the module ships (those of the package, in its Resources) and its
/// icon catalogue.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class FontAwesomeTests(PlcServerProgram program)
{
    private static string Package(string name) => Path.Combine(PlcServerProgram.Root, "001_Selmelio", "src", "Module", "FontAwesome", "Resources", name);

    /// <summary>
    /// The first run in the site folder is create-user's; the started program's is a later one.
    /// </summary>
    [Fact]
    public void The_first_run_installs_the_web_fonts_and_a_later_start_finds_them_and_loads_without_errors()
    {
        var folder = Path.Combine(program.Folder, "wwwroot", "net", "js", "jquery", "fonts", "font-awesome", "4.7");

        foreach (var extension in new[] { "svg", "ttf", "woff", "woff2" })
            Assert.Equal(File.ReadAllBytes(Package("fontawesome-webfont." + extension)), File.ReadAllBytes(Path.Combine(folder, "fontawesome-webfont." + extension)));
        Assert.Contains("Installed FontAwesome 4 binaries.", program.CreateUserOutput);
        Assert.DoesNotContain(program.Output, l => l.Contains("Installed FontAwesome") || l.Contains("Error firing Startup method") || l.Contains("Could not load file or assembly"));
    }

    [Fact]
    public async Task The_stylesheet_is_served_at_its_resource_path_and_styles_a_random_icon_of_the_catalogue()
    {
        var css = await program.Http.GetAsync("remote/?action=resource-css&url=" + RESOURCES.Css_font_awesome_css);

        var icon = Icons.Random();

        Assert.Equal("text/css", css.Content.Headers.ContentType.MediaType);
        var text = await css.Content.ReadAsStringAsync();
        Assert.Equal(File.ReadAllText(Package("font-awesome.css")), text);
        Assert.Contains(icon, Icons.List);
        Assert.Contains($".fa-{icon}:before", text);
    }
}
