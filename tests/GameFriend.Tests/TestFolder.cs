/*
 * Temp folders and a .dat package built for a test; the folder is removed when disposed.
 */
using System.IO.Compression;

namespace GameFriend.Tests;

public sealed class TestFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("GameFriendTest_").FullName;

    public string Write(string relativePath, string content)
    {
        var full = System.IO.Path.Combine(Path, relativePath);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full)!);
        File.WriteAllText(full, content);
        return full;
    }

    public string Read(string relativePath) => File.ReadAllText(System.IO.Path.Combine(Path, relativePath));

    public bool Exists(string relativePath) => File.Exists(System.IO.Path.Combine(Path, relativePath));

    /// <summary>Zips the given entries into translation.dat inside this folder.</summary>
    public void WriteDat(Dictionary<string, string> entries)
    {
        using var archive = ZipFile.Open(System.IO.Path.Combine(Path, "translation.dat"), ZipArchiveMode.Create);
        foreach (var (name, content) in entries)
        {
            using var writer = new StreamWriter(archive.CreateEntry(name).Open());
            writer.Write(content);
        }
    }

    public void Dispose() => Directory.Delete(Path, recursive: true);
}
