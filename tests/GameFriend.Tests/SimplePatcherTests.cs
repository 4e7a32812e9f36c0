/*
 * Drives SimplePatcher end to end on a .dat loaded by ConfigLoader. Install copies one file and
 * applies one patch, and uninstall restores both from their backups. A package in another format
 * is refused.
 */
using GameFriend.Core.Models;
using GameFriend.Core.Services;
using GameFriend.Simple;

namespace GameFriend.Tests;

public class SimplePatcherTests
{
    [Fact]
    public async Task InstallsAndUninstallsDatPackage()
    {
        using var exe = new TestFolder();
        using var game = new TestFolder();
        // "Files" is capitalised to show that CanHandle compares the format ignoring case.
        exe.WriteDat(new()
        {
            ["config.json"] = """
                { "version": "1", "game": { "name": "Hra", "exeName": "game.exe" },
                  "install": { "format": "Files", "files": [ { "source": "cz/text.txt", "target": "data/text.txt" } ] },
                  "patches": [ { "file": "menu.ini", "find": "Start", "replace": "Začít" } ] }
                """,
            ["cz/text.txt"] = "česky"
        });
        game.Write("data/text.txt", "english");
        game.Write("menu.ini", "Start=1");
        var loader = new ConfigLoader();
        Assert.True(await loader.Load(exe.Path));
        var plugin = new SimplePatcher();
        var log = new List<string>();
        double progress = 0;

        Assert.True(plugin.CanHandle(loader.DatConfig!));
        var installed = await plugin.Install(loader.DatConfig!, loader.SourceDirectory!, game.Path, log.Add, p => progress = p);

        // There are two actions, the copied text.txt and the menu.ini patch. The progress callback
        // keeps the last value reported, which must be 100.
        Assert.Equal(2, installed.FilesInstalled);
        Assert.Equal(0, installed.FilesFailed);
        Assert.Equal(100, progress);
        Assert.NotEmpty(log);
        Assert.Equal("česky", game.Read("data/text.txt"));
        Assert.Equal("english", game.Read("data/text.txt.backup"));
        Assert.Equal("Začít=1", game.Read("menu.ini"));

        var uninstalled = await plugin.Uninstall(loader.DatConfig!, game.Path, log.Add);

        Assert.True(uninstalled.Success);
        // Both backups are restored, and Success is true because at least one was.
        Assert.Equal(2, uninstalled.ActionsPerformed);
        Assert.Equal("english", game.Read("data/text.txt"));
        Assert.Equal("Start=1", game.Read("menu.ini"));
        Assert.False(game.Exists("menu.ini.backup"));
        // Deletes the temp folder the .dat was extracted into.
        loader.Cleanup();
    }

    [Fact]
    public async Task OtherFormatIsNotHandledAndNothingToUninstallFails()
    {
        // Install.Files keeps its default empty list and Patches stays null; both are handed to
        // FilePatcher as they are.
        var config = new DatConfig { Install = new InstallInfo { Format = "unity" } };
        using var game = new TestFolder();
        var plugin = new SimplePatcher();

        Assert.False(plugin.CanHandle(config));
        // The empty game folder has no backups, so 0 are restored and Success is false.
        Assert.False((await plugin.Uninstall(config, game.Path, _ => { })).Success);
    }
}
