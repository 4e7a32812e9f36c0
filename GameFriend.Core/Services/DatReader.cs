/*
 * Reads a .dat translation package: a ZIP archive holding config.json (a DatConfig), an optional
 * header.jpg or header.png, and the translation files under the paths Install.Files names.
 */
using System.IO.Compression;
using System.Text.Json;
using GameFriend.Core.Models;

namespace GameFriend.Core.Services;

public class DatReader
{
    private readonly string _path;

    public DatReader(string path)
    {
        _path = path;
    }

    public DatConfig? ReadConfig()
    {
        using var archive = ZipFile.OpenRead(_path);
        var entry = archive.GetEntry("config.json");
        if (entry == null) return null;
        using var stream = entry.Open();
        return JsonSerializer.Deserialize<DatConfig>(stream, ConfigLoader.JsonOptions);
    }

    public void ExtractTo(string directory)
    {
        ZipFile.ExtractToDirectory(_path, directory, overwriteFiles: true);
    }

    public byte[]? GetHeaderImage()
    {
        using var archive = ZipFile.OpenRead(_path);
        var entry = archive.GetEntry("header.jpg") ?? archive.GetEntry("header.png");
        if (entry == null) return null;
        using var stream = entry.Open();
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return memory.ToArray();
    }
}
