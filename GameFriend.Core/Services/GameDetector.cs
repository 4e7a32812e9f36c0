/*
 * Finds the game folder through the Steam libraries: the Steam root and every "path" listed in its
 * steamapps/libraryfolders.vdf. In each library the app manifest's installdir is used when the
 * config gives a Steam app id, else every folder under steamapps/common that holds the exe.
 */
using System.Text.RegularExpressions;
using Microsoft.Win32;
using GameFriend.Core.Models;

namespace GameFriend.Core.Services;

public class GameDetector
{
    /// <summary>
    /// Libraries are tried in the order GetSteamLibraries returns them, Steam root first, and the
    /// first folder FindInLibrary reports is returned with Source "Steam".
    /// </summary>
    public DetectionResult DetectGame(DetectionConfig config)
    {
        // An exception while listing libraries or reading a manifest ends the whole scan, so later
        // libraries are not tried and the result is not found.
        try
        {
            foreach (var library in GetSteamLibraries())
            {
                var path = FindInLibrary(library, config);
                if (path != null)
                    return new DetectionResult { Found = true, Path = path, Source = "Steam" };
            }
        }
        catch { /* no Steam or an unreadable library means not found */ }

        return new DetectionResult { Found = false };
    }

    public bool VerifyGamePath(string path, string exeName)
    {
        return File.Exists(Path.Combine(path, exeName));
    }

    private static string? FindInLibrary(string library, DetectionConfig config)
    {
        var steamapps = Path.Combine(library, "steamapps");
        // With an app id the exe name is not consulted: the manifest alone decides, and a library
        // without that manifest yields null.
        if (config.SteamAppId != null)
        {
            var manifest = Path.Combine(steamapps, $"appmanifest_{config.SteamAppId}.acf");
            if (!File.Exists(manifest)) return null;
            // For example, a manifest line "installdir" "My Game" gives steamapps/common/My Game,
            // which is returned only if that folder exists.
            var match = Regex.Match(File.ReadAllText(manifest), "\"installdir\"\\s+\"([^\"]+)\"");
            var dir = match.Success ? Path.Combine(steamapps, "common", match.Groups[1].Value) : null;
            return dir != null && Directory.Exists(dir) ? dir : null;
        }

        var common = Path.Combine(steamapps, "common");
        // With no exe name there is nothing to match, so the library is skipped; otherwise the
        // first subfolder of common that directly holds the exe is taken.
        if (!Directory.Exists(common) || string.IsNullOrEmpty(config.ExeName)) return null;
        return Directory.GetDirectories(common).FirstOrDefault(d => File.Exists(Path.Combine(d, config.ExeName)));
    }

    private static List<string> GetSteamLibraries()
    {
        var root = GetSteamRoot();
        var libraries = new List<string>();
        if (root == null || !Directory.Exists(root)) return libraries;

        libraries.Add(root);
        var vdf = Path.Combine(root, "steamapps", "libraryfolders.vdf");
        if (File.Exists(vdf))
        {
            foreach (Match match in Regex.Matches(File.ReadAllText(vdf), "\"path\"\\s+\"([^\"]+)\""))
            {
                // The vdf stores each backslash doubled, so each pair is collapsed to one. An
                // exact duplicate, such as the root listed again, is added only once, and folders
                // that do not exist are dropped.
                var path = match.Groups[1].Value.Replace("\\\\", "\\");
                if (!libraries.Contains(path) && Directory.Exists(path))
                    libraries.Add(path);
            }
        }
        return libraries;
    }

    private static string? GetSteamRoot()
    {
        // Off Windows the root is .steam/steam under the user profile. On Windows it is the
        // SteamPath registry value, or Steam under Program Files (x86) when that value is absent.
        if (!OperatingSystem.IsWindows())
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".steam", "steam");

        var path = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Valve\Steam", "SteamPath", null) as string;
        return path ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Steam");
    }
}
