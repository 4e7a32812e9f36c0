/*
 * Builds a fake Steam layout under a temp HOME. It checks detection by exe name and by app id in a
 * second library, that an empty layout is not found, and the exe check on a picked folder.
 */
using GameFriend.Core.Models;
using GameFriend.Core.Services;

namespace GameFriend.Tests;

// Points HOME (~/.steam/steam off Windows) at a Steam layout built in a temp folder.
public class GameDetectorTests
{
    private static DetectionResult DetectWithHome(string home, DetectionConfig config)
    {
        // HOME is restored in finally, so later code sees the real value even if detection throws.
        var saved = Environment.GetEnvironmentVariable("HOME");
        Environment.SetEnvironmentVariable("HOME", home);
        try { return new GameDetector().DetectGame(config); }
        finally { Environment.SetEnvironmentVariable("HOME", saved); }
    }

    [Fact]
    public void FindsGameInSecondLibrary()
    {
        using var home = new TestFolder();
        var library = Path.Combine(home.Path, "library");
        home.Write(".steam/steam/steamapps/libraryfolders.vdf",
            $"\"libraryfolders\"\n{{\n\t\"0\"\n\t{{\n\t\t\"path\"\t\t\"{library}\"\n\t}}\n}}\n");
        // The root library holds only other.exe, so detection by exe name must go on to the
        // library listed in the vdf.
        home.Write(".steam/steam/steamapps/common/Other/other.exe", "");
        home.Write("library/steamapps/common/My Game/game.exe", "");
        home.Write("library/steamapps/appmanifest_620.acf", "\"AppState\"\n{\n\t\"installdir\"\t\t\"My Game\"\n}\n");
        var expected = Path.Combine(library, "steamapps", "common", "My Game");

        var byExe = DetectWithHome(home.Path, new DetectionConfig { ExeName = "game.exe" });
        // x.exe is not consulted when an app id is given. The root has no appmanifest_620.acf, and
        // the second library's manifest points at My Game.
        var byAppId = DetectWithHome(home.Path, new DetectionConfig { ExeName = "x.exe", SteamAppId = 620 });

        Assert.True(byExe.Found);
        Assert.Equal(expected, byExe.Path);
        Assert.Equal("Steam", byExe.Source);
        Assert.Equal(expected, byAppId.Path);
    }

    [Fact]
    public void EmptyLayoutIsNotFound()
    {
        using var home = new TestFolder();

        // No .steam/steam folder exists, so the library list is empty and nothing is scanned.
        Assert.False(DetectWithHome(home.Path, new DetectionConfig { ExeName = "game.exe" }).Found);
    }

    [Fact]
    public void VerifiesExeInPickedFolder()
    {
        using var dir = new TestFolder();
        dir.Write("game.exe", "");
        var detector = new GameDetector();

        Assert.True(detector.VerifyGamePath(dir.Path, "game.exe"));
        Assert.False(detector.VerifyGamePath(dir.Path, "other.exe"));
    }
}
