/*
 * .dat-mode config: the config.json stored inside a .dat package. Install.Format tells which
 * engine plug-in handles the package.
 */
namespace GameFriend.Core.Models;

public class DatConfig
{
    public string Version { get; set; } = "";
    public GameInfo Game { get; set; } = new();
    public InstallInfo Install { get; set; } = new();
    public List<PatchEntry>? Patches { get; set; }
    public MetaInfo? Meta { get; set; }
}

public class GameInfo
{
    public string Name { get; set; } = "";
    public string ExeName { get; set; } = "";
    public int? SteamAppId { get; set; }
    public string? Image { get; set; }
}

public class InstallInfo
{
    public List<FileEntry> Files { get; set; } = new();
    public string Format { get; set; } = "";
}

public class MetaInfo
{
    public string? Version { get; set; }
    public string? Translator { get; set; }
    public int? Strings { get; set; }
}
