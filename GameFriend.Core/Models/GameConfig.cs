/*
 * JSON-mode config (config.json beside the exe): the translation's settings, the files to copy
 * into the game folder and the text patches. FileEntry and PatchEntry are shared with DatConfig.
 */
namespace GameFriend.Core.Models;

public class GameConfig
{
    public GameSettings Settings { get; set; } = new();
    public List<FileEntry> Files { get; set; } = new();
    public List<PatchEntry>? Patches { get; set; }
}

public class GameSettings
{
    public string Name { get; set; } = "";
    public string? Version { get; set; }
    public string? Author { get; set; }
    public bool Backup { get; set; } = true;
    public string ExeName { get; set; } = "";
    public int? SteamAppId { get; set; }
    public string? Image { get; set; }
}

public class FileEntry
{
    public string Source { get; set; } = "";
    public string Target { get; set; } = "";
    public bool? Backup { get; set; }
    public string? Encoding { get; set; }
}

public class PatchEntry
{
    public string File { get; set; } = "";
    public string Find { get; set; } = "";
    public string Replace { get; set; } = "";
    public string? Encoding { get; set; }
    public bool? Backup { get; set; }
}
