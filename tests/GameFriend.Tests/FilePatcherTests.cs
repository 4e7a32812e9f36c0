/*
 * Runs FilePatcher against temp exe and game folders. Install copies files and applies patches,
 * and a second install must leave patched text and existing backups as they are. Restore puts the
 * originals back and deletes the .backup copies. A missing source, an unmatched find and a missing
 * patch target each count as an error.
 */
using System.Text;
using GameFriend.Core.Services;
using GameFriend.Services;

namespace GameFriend.Tests;

public class FilePatcherTests
{
    [Fact]
    public async Task InstallsAndRestoresJsonConfig()
    {
        using var exe = new TestFolder();
        using var game = new TestFolder();
        // Three file entries and two patches make five actions. The ../outside.txt target points
        // outside the game folder and is expected to be the one error, giving (4, 1).
        exe.Write("config.json", """
            { "settings": { "name": "Hra", "backup": true },
              "files": [ { "source": "cz/text.txt", "target": "data/text.txt" },
                         { "source": "cz/menu.txt", "target": "menu.txt", "encoding": "windows-1250", "backup": false },
                         { "source": "cz/text.txt", "target": "../outside.txt" } ],
              "patches": [ { "file": "game.ini", "find": "lang=en", "replace": "lang=cz" },
                           { "file": "game.ini", "find": "fonts=", "replace": "fonts=cz," } ] }
            """);
        exe.Write("cz/text.txt", "česky");
        exe.Write("cz/menu.txt", "Začít");
        game.Write("data/text.txt", "english");
        game.Write("game.ini", "lang=en\nfonts=arial");
        var loader = new ConfigLoader();
        Assert.True(await loader.Load(exe.Path));
        var patcher = new FilePatcher();

        var (installed, errors) = patcher.InstallFiles(game.Path, exe.Path, loader.JsonConfig!);

        Assert.Equal((4, 1), (installed, errors));
        Assert.Equal("česky", game.Read("data/text.txt"));
        Assert.Equal("english", game.Read("data/text.txt.backup"));
        Assert.Equal("lang=cz\nfonts=cz,arial", game.Read("game.ini"));
        Assert.False(File.Exists(Path.Combine(game.Path, "..", "outside.txt")));
        var menu = File.ReadAllBytes(Path.Combine(game.Path, "menu.txt"));
        Assert.Equal("Začít", Encoding.GetEncoding(1250).GetString(menu));
        // In windows-1250 each letter of "Začít" is one byte, 5 in all, where UTF-8 would need 7.
        Assert.Equal(5, menu.Length);

        var log = new List<string>();
        patcher.OnLog += log.Add;
        // On the second run the counts stay (4, 1), but the text must not change: fonts=cz,arial
        // must not become fonts=cz,cz,arial. The backup must still hold the English original.
        Assert.Equal((4, 1), patcher.InstallFiles(game.Path, exe.Path, loader.JsonConfig!));
        Assert.Contains(log, line => line.Contains("již aplikován"));
        Assert.Equal("lang=cz\nfonts=cz,arial", game.Read("game.ini"));
        Assert.Equal("english", game.Read("data/text.txt.backup"));

        // Only data/text.txt and game.ini have backups, since menu.txt sets backup to false; a
        // second restore finds none and returns 0.
        Assert.Equal(2, patcher.RestoreBackups(game.Path, loader.JsonConfig!));
        Assert.Equal("english", game.Read("data/text.txt"));
        Assert.Equal("lang=en\nfonts=arial", game.Read("game.ini"));
        Assert.False(game.Exists("data/text.txt.backup") || game.Exists("game.ini.backup") || game.Exists("menu.txt.backup"));
        Assert.Equal(0, patcher.RestoreBackups(game.Path, loader.JsonConfig!));
    }

    [Fact]
    public void MissingSourceAndUnmatchedPatchAreErrors()
    {
        using var game = new TestFolder();
        game.Write("game.ini", "lang=de");
        var config = new GameFriend.Core.Models.GameConfig
        {
            Files = { new() { Source = "none.txt", Target = "none.txt" } },
            Patches = new() { new() { File = "game.ini", Find = "lang=en", Replace = "lang=cz" },
                              new() { File = "missing.ini", Find = "a", Replace = "b" } }
        };

        // Source and game folder are the same here. The three errors are the missing none.txt,
        // "lang=en" not found in "lang=de", and the missing missing.ini.
        Assert.Equal((0, 3), new FilePatcher().InstallFiles(game.Path, game.Path, config));
        Assert.Equal("lang=de", game.Read("game.ini"));
    }
}
