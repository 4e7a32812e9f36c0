/*
 * Loads the translation config from a folder: the first .dat package there, extracted into a new
 * temp folder (SourceDirectory), else config.json. A missing, unreadable or invalid config makes
 * Load return false.
 */
using System.Text.Json;
using GameFriend.Core.Models;

namespace GameFriend.Core.Services;

public class ConfigLoader
{
    internal static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    public DatConfig? DatConfig { get; private set; }
    public GameConfig? JsonConfig { get; private set; }
    public DatReader? DatReader { get; private set; }
    /// <summary>
    /// Temp folder with the extracted package files in .dat mode; null in JSON mode.
    /// </summary>
    public string? SourceDirectory { get; private set; }

    public bool IsDatMode => DatConfig != null;
    public string GameName => DatConfig?.Game.Name ?? JsonConfig?.Settings.Name ?? "";

    public Task<bool> Load(string directory) => Task.Run(() =>
    {
        try
        {
            var datPath = Directory.GetFiles(directory, "*.dat").FirstOrDefault();
            if (datPath != null && LoadDat(datPath))
                return true;

            var jsonPath = Path.Combine(directory, "config.json");
            if (!File.Exists(jsonPath))
                return false;
            JsonConfig = JsonSerializer.Deserialize<GameConfig>(File.ReadAllText(jsonPath), JsonOptions);
            return JsonConfig != null;
        }
        catch
        {
            return false;
        }
    });

    private bool LoadDat(string datPath)
    {
        try
        {
            var reader = new DatReader(datPath);
            var config = reader.ReadConfig();
            if (config == null) return false;

            SourceDirectory = Directory.CreateTempSubdirectory("GameFriend_").FullName;
            reader.ExtractTo(SourceDirectory);
            DatReader = reader;
            DatConfig = config;
            return true;
        }
        catch
        {
            Cleanup();
            return false;
        }
    }

    public DetectionConfig GetDetectionConfig() => DatConfig != null
        ? new DetectionConfig { ExeName = DatConfig.Game.ExeName, SteamAppId = DatConfig.Game.SteamAppId }
        : new DetectionConfig { ExeName = JsonConfig?.Settings.ExeName ?? "", SteamAppId = JsonConfig?.Settings.SteamAppId };

    /// <summary>
    /// An http(s) image URL, or a Steam app id as a string, or null.
    /// </summary>
    public string? GetImageSource() => DatConfig != null
        ? DatConfig.Game.Image ?? DatConfig.Game.SteamAppId?.ToString()
        : JsonConfig?.Settings.Image ?? JsonConfig?.Settings.SteamAppId?.ToString();

    public void Cleanup()
    {
        if (SourceDirectory != null && Directory.Exists(SourceDirectory))
            Directory.Delete(SourceDirectory, recursive: true);
        SourceDirectory = null;
    }
}
