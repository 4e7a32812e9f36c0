/*
 * Checks three things about ConfigLoader. It falls back to config.json when there is no .dat, and
 * a .dat package wins over config.json and is extracted to a temp folder that lasts until Cleanup.
 * A missing or unparsable config makes Load return false.
 */
using GameFriend.Core.Services;

namespace GameFriend.Tests;

public class ConfigLoaderTests
{
    [Fact]
    public async Task LoadsJsonConfigFromFolder()
    {
        using var dir = new TestFolder();
        // An unrelated JSON file beside config.json must be ignored, since Load only looks for
        // *.dat and config.json.
        dir.Write("GameFriend.deps.json", "{}");
        dir.Write("config.json", """
            { "settings": { "name": "Hra", "exeName": "game.exe", "steamAppId": 620 },
              "files": [ { "source": "a.txt", "target": "data/a.txt" } ] }
            """);
        var loader = new ConfigLoader();

        Assert.True(await loader.Load(dir.Path));
        Assert.False(loader.IsDatMode);
        Assert.Null(loader.SourceDirectory);
        Assert.Equal("Hra", loader.GameName);
        Assert.Equal("data/a.txt", loader.JsonConfig!.Files[0].Target);
        Assert.Equal("game.exe", loader.GetDetectionConfig().ExeName);
        // No image is set, so GetImageSource falls back to the Steam app id, giving "620" as a
        // string.
        Assert.Equal("620", loader.GetImageSource());
    }

    [Fact]
    public async Task LoadsDatPackageIntoTempFolderUntilCleanup()
    {
        using var dir = new TestFolder();
        // This config.json is present, but the .dat takes priority, so GameName must come out as
        // the package's "Hra" and not "JSON".
        dir.Write("config.json", """{ "settings": { "name": "JSON" } }""");
        dir.WriteDat(new()
        {
            ["config.json"] = """
                { "version": "1", "game": { "name": "Hra", "exeName": "game.exe", "image": "https://x/h.jpg" },
                  "install": { "format": "files", "files": [ { "source": "data/a.txt", "target": "a.txt" } ] } }
                """,
            ["header.png"] = "PNG",
            ["data/a.txt"] = "překlad"
        });
        var loader = new ConfigLoader();

        Assert.True(await loader.Load(dir.Path));
        Assert.True(loader.IsDatMode);
        Assert.Equal("Hra", loader.GameName);
        Assert.Equal("https://x/h.jpg", loader.GetImageSource());
        var source = loader.SourceDirectory!;
        Assert.Equal("překlad", File.ReadAllText(Path.Combine(source, "data", "a.txt")));
        // GetHeaderImage returns the raw bytes of header.png exactly as stored in the archive.
        Assert.Equal("PNG"u8.ToArray(), loader.DatReader!.GetHeaderImage());

        loader.Cleanup();
        Assert.False(Directory.Exists(source));
        Assert.Null(loader.SourceDirectory);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("{ broken")]
    public async Task MissingOrBrokenConfigIsNotLoaded(string? config)
    {
        using var dir = new TestFolder();
        // With null the folder stays empty, so Load finds nothing; the broken JSON makes
        // deserialization throw, which Load catches and turns into false.
        if (config != null) dir.Write("config.json", config);

        Assert.False(await new ConfigLoader().Load(dir.Path));
    }
}
