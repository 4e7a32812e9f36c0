/*
 * What GameDetector looks for (from either config) and what it found.
 */
namespace GameFriend.Core.Models;

public class DetectionConfig
{
    public string ExeName { get; set; } = "";
    public int? SteamAppId { get; set; }
}

public class DetectionResult
{
    public bool Found { get; set; }
    public string? Path { get; set; }
    public string Source { get; set; } = "";
}
