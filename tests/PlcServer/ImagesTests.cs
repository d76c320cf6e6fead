/*
 * Tests the image actions on the signed-in back office: importing from a URL served by a local
 * TestWebServer, thumbnails, and resizing a field's image. It also tests ImageComparer directly on
 * generated PNGs. Gray writes 16 by 16 images in which the first pixels of the top row are
 * lighter, so the number of changed cells and the size of the change are set exactly.
 */
using Selmelio.Module.Images.ComparisonTool;
using SkiaSharp;

namespace Tests.PlcServer;

[Collection(PlcServerCollection.Name)]
public class ImagesTests(PlcServerProgram program)
{
    [Fact]
    public async Task An_image_is_imported_from_a_url_into_the_field()
    {
        var cms = await BackOfficeFiles.SignIn(program);
        var item = await cms.SettingsItem();
        var png = BackOfficeFiles.Png(64, 48);
        // Serves the PNG at that path; the using declaration disposes the server when the test
        // ends.
        using var server = new TestWebServer(new() { ["/pictures/press.png"] = png });

        // The image is stored in the item's folder under its own file name, with bytes identical
        // to those served.
        var imported = await cms.Json("image-import", $"{item}&field=imageurl1&url={server.Root}/pictures/press.png");
        var notFound = await cms.Json("image-import", $"{item}&field=imageurl1&url={server.Root.Substring("http://".Length)}/pictures/none.png");

        Assert.Equal("/files/public-files/cms-settings/press.png", (string)imported["value"]);
        Assert.Equal(png, File.ReadAllBytes(cms.Local("/files/public-files/cms-settings/press.png")));
        Assert.Equal("/files/public-files/cms-settings/press.png", await cms.Value(item, "imageurl1"));
        Assert.Equal("There was a problem downloading the image because the server answered 404 Not Found. Please try again.", (string)notFound["message"]);
    }

    [Fact]
    public async Task A_thumbnail_fits_a_large_image_in_200_pixels_and_sends_a_small_one_as_it_is()
    {
        var cms = await BackOfficeFiles.SignIn(program);
        var small = BackOfficeFiles.Png(30, 20);
        // A 400 by 300 image is fitted into 200 pixels keeping 4:3, so 400 becomes 200 and 300
        // becomes 150.
        await cms.Json("file-browser-upload", "url=/files/public-files/thumbs", BackOfficeFiles.File("file1", "large.png", BackOfficeFiles.Png(400, 300)));
        // At 30 by 20 it already fits, so the thumbnail is this exact byte array.
        await cms.Json("file-browser-upload", "url=/files/public-files/thumbs", BackOfficeFiles.File("file1", "small.png", small));

        var large = await cms.Send("image-thumbnail", "url=/files/public-files/thumbs/large.png");
        var same = await (await cms.Send("image-thumbnail", "url=/files/public-files/thumbs/small.png")).Content.ReadAsByteArrayAsync();

        Assert.Equal("thumbnail.png", large.Content.Headers.ContentDisposition.FileName);
        Assert.Equal((200, 150), BackOfficeFiles.Size(await large.Content.ReadAsByteArrayAsync()));
        Assert.Equal(small, same);
    }

    [Fact]
    public async Task An_image_of_a_field_is_resized_to_the_width_asked_for()
    {
        var cms = await BackOfficeFiles.SignIn(program);
        var item = await cms.SettingsItem();
        // The field gets its image first; the resize actions read it from the field.
        await cms.Json("field-upload", item + "&field=imageurl2", BackOfficeFiles.File("file1", "banner.png", BackOfficeFiles.Png(400, 300)));

        // The form proposes the current width, 400.
        var input = await cms.Json("image-resize-input", item + "&field=imageurl2");
        // A width of 0 is refused.
        var noWidth = await cms.Json("image-resize", item + "&field=imageurl2", BackOfficeFiles.Form(("width", "0")));
        // At width 100 the 400 by 300 image becomes 100 by 75, and it is rewritten in place at the
        // same URL.
        var resized = await cms.Json("image-resize", item + "&field=imageurl2", BackOfficeFiles.Form(("width", "100")));
        // No image is set on imageurl3 in these tests, so the answer is "Image not found."
        var noImage = await cms.Json("image-resize-input", item + "&field=imageurl3");

        Assert.Equal(("width", "400"), ((string)input["data"]["fields"][0]["variable"], (string)input["data"]["fields"][0]["value"]));
        Assert.Equal("No width received.", (string)noWidth["message"]);
        Assert.Equal("/files/public-files/cms-settings/banner.png", (string)resized["_responses"][0]["ImageUrl"]);
        Assert.Equal((100, 75), BackOfficeFiles.Size(File.ReadAllBytes(cms.Local("/files/public-files/cms-settings/banner.png"))));
        Assert.Equal("Image not found.", (string)noImage["message"]);
    }

    /// <summary>
    /// A gray 16 by 16 image (one cell of the comparison a pixel) with its first cells lighter
    /// by the amount given.
    /// </summary>
    private static FileInfo Gray(string folder, string name, int lighterCells, byte by)
    {
        // 16 by 16 gives 256 cells, so 2% is about 5.1 cells and the sixth changed cell crosses
        // it.
        using var bitmap = new SKBitmap(16, 16);
        bitmap.Erase(new SKColor(100, 100, 100));
        // Only pixels of row 0 are changed. With by at 50, the changed channels go from 100 to
        // 150.
        for (var i = 0; i < lighterCells; i++) bitmap.SetPixel(i, 0, new SKColor((byte)(100 + by), (byte)(100 + by), (byte)(100 + by)));
        var file = new FileInfo(Path.Combine(folder, name));
        // PNG is lossless, so the pixel values written are the values compared.
        File.WriteAllBytes(file.FullName, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        return file;
    }

    /// <summary>
    /// GDI+ through libgdiplus: an image differs when more than 2% of its 256 cells (6 cells)
    /// differ by more than the threshold of 3.
    /// </summary>
    [Fact]
    public void The_image_comparer_finds_an_image_different_when_more_than_2_percent_of_its_cells_changed_past_the_threshold()
    {
        // A fresh temporary folder, so that file names cannot clash between runs.
        var folder = Directory.CreateTempSubdirectory("images-").FullName;
        var comparer = new ImageComparer(Gray(folder, "source.png", 0, 0));
        // A false return from IsDifferent maps to null; otherwise the out value is returned.
        bool? Compare(FileInfo file) => comparer.IsDifferent(file, out var different) ? different : null;
        var notAnImage = new FileInfo(Path.Combine(folder, "notes.png"));
        File.WriteAllText(notAnImage.FullName, "not an image");

        Assert.False(Compare(Gray(folder, "copy.png", 0, 0)));
        // Five cells are 5/256, about 1.95%, which is under 2%, so the image is not different.
        Assert.False(Compare(Gray(folder, "five.png", 5, 50)));
        // Six cells are 6/256, about 2.34%, which is over 2%.
        Assert.True(Compare(Gray(folder, "six.png", 6, 50)));
        // A change of 3 does not exceed the threshold, and a change of 4 does.
        Assert.False(Compare(Gray(folder, "six-by-three.png", 6, 3)));
        Assert.True(Compare(Gray(folder, "six-by-four.png", 6, 4)));
        // For a file that is not an image, IsDifferent returns false and leaves its out value
        // null.
        Assert.False(comparer.IsDifferent(notAnImage, out var unknown));
        Assert.Null(unknown);
    }
}
