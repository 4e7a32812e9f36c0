/*
 * Installs a mod described by a GameConfig in two passes: it copies each configured file from the
 * mod's source folder into the game folder, optionally re-encoding it from UTF-8, and then applies
 * find-and-replace patches to files inside the game folder. Each target is resolved with
 * TryResolveInside, and a target that lands outside the game folder is rejected. Before the first
 * overwrite, the original is copied to a sibling ".backup" file, which RestoreBackups later copies
 * back and deletes. Per-item failures are logged and counted instead of thrown, and progress goes
 * out through the two events.
 */
using GameFriend.Core.Models;
using System.IO;
using System.Text;

namespace GameFriend.Services;

/// <summary>
/// Kopíruje soubory modu do herní složky a aplikuje textové patche.
/// </summary>
public class FilePatcher
{
    /// <summary>
    /// Receives each Czech log line, usually indented by two spaces, from both install and restore.
    /// </summary>
    public event Action<string>? OnLog;
    /// <summary>
    /// Receives a percentage from 0 to 100 during InstallFiles only, computed over copied files and
    /// patches together.
    /// </summary>
    public event Action<double>? OnProgress;

    /// <summary>
    /// Nainstaluje všechny soubory podle konfigurace.
    /// </summary>
    /// <param name="gamePath">Cesta k herní složce</param>
    /// <param name="exeDirectory">Cesta ke složce se zdrojovými soubory modu</param>
    /// <param name="config">Konfigurace hry</param>
    /// <returns>(nainstalováno, chyby)</returns>
    public (int installed, int errors) InstallFiles(string gamePath, string exeDirectory, GameConfig config)
    {
        int installed = 0;
        int errors = 0;
        // Both passes share one denominator, so the last patch reaches 100. Example: 3 files and 2
        // patches give 20, 40, 60, 80, 100. If both lists are empty, no loop runs and the division
        // never happens.
        int totalFiles = config.Files.Count + (config.Patches?.Count ?? 0);
        int current = 0;

        // 1. Kopírování souborů
        foreach (var file in config.Files)
        {
            current++;
            // Progress is raised before the item is processed, so a skipped or failing item still
            // advances the bar.
            OnProgress?.Invoke((double)current / totalFiles * 100);

            try
            {
                string sourcePath = Path.Combine(exeDirectory, file.Source);

                // The target is checked before the source, so a target such as "..\x" is counted
                // as an error without touching the disk.
                if (!TryResolveInside(gamePath, file.Target, out string targetPath))
                {
                    OnLog?.Invoke($"  CHYBA: Cílová cesta mimo herní složku: {file.Target}");
                    errors++;
                    continue;
                }

                if (!File.Exists(sourcePath))
                {
                    OnLog?.Invoke($"  CHYBA: Zdrojový soubor nenalezen: {file.Source}");
                    errors++;
                    continue;
                }

                // Vytvoř cílovou složku pokud neexistuje
                string? targetDir = Path.GetDirectoryName(targetPath);
                // Missing parent folders are created only after the target passed the containment
                // check.
                if (!string.IsNullOrEmpty(targetDir) && !Directory.Exists(targetDir))
                {
                    Directory.CreateDirectory(targetDir);
                    OnLog?.Invoke($"  Vytvořena složka: {targetDir}");
                }

                // Záloha originálu (pokud existuje)
                if ((file.Backup ?? config.Settings.Backup) && File.Exists(targetPath))
                {
                    // A per-file Backup value overrides the global setting. If no original exists
                    // yet, no backup is made.
                    string backupPath = targetPath + ".backup";
                    // An existing backup is kept, so reinstalling never replaces the real original
                    // with an already modded copy.
                    if (!File.Exists(backupPath))
                    {
                        File.Copy(targetPath, backupPath);
                        OnLog?.Invoke($"  Záloha: {Path.GetFileName(targetPath)}");
                    }
                }

                // Kopíruj soubor
                if (!string.IsNullOrEmpty(file.Encoding))
                {
                    // Překóduj soubor s daným encodingem
                    string content = File.ReadAllText(sourcePath, Encoding.UTF8);
                    // The source is always read as UTF-8. An unknown encoding name falls back to
                    // UTF-8 in GetEncoding.
                    Encoding enc = GetEncoding(file.Encoding);
                    File.WriteAllText(targetPath, content, enc);
                    OnLog?.Invoke($"  {file.Target} ({file.Encoding})");
                }
                else
                {
                    // Without an encoding, the bytes are copied unchanged and any existing target
                    // is overwritten.
                    File.Copy(sourcePath, targetPath, overwrite: true);
                    OnLog?.Invoke($"  {file.Target}");
                }

                installed++;
            }
            catch (Exception ex)
            {
                // Any I/O or encoding exception ends only this item, and the loop moves on.
                OnLog?.Invoke($"  CHYBA [{file.Target}]: {ex.Message}");
                errors++;
            }
        }

        // 2. Aplikace textových patchů
        if (config.Patches != null)
        {
            foreach (var patch in config.Patches)
            {
                current++;
                OnProgress?.Invoke((double)current / totalFiles * 100);

                try
                {
                    if (!TryResolveInside(gamePath, patch.File, out string filePath))
                    {
                        OnLog?.Invoke($"  CHYBA: Soubor pro patch mimo herní složku: {patch.File}");
                        errors++;
                        continue;
                    }

                    if (!File.Exists(filePath))
                    {
                        OnLog?.Invoke($"  CHYBA: Soubor pro patch nenalezen: {patch.File}");
                        errors++;
                        continue;
                    }

                    // Záloha
                    if (patch.Backup ?? config.Settings.Backup)
                    {
                        // This is the same ".backup" name used for copied files. If a file is both
                        // copied and patched, the earlier backup stays.
                        string backupPath = filePath + ".backup";
                        if (!File.Exists(backupPath))
                        {
                            File.Copy(filePath, backupPath);
                            OnLog?.Invoke($"  Záloha: {Path.GetFileName(filePath)}");
                        }
                    }

                    // Encoding a čtení
                    Encoding enc = GetEncoding(patch.Encoding ?? "utf-8");
                    // The file is read and written back in the patch encoding, UTF-8 by default,
                    // so its byte format is kept.
                    string content = File.ReadAllText(filePath, enc);

                    // Aplikace replace. When Replace holds Find and is already present, the patch
                    // counts as applied, so a reinstall does not replace Find inside it again.
                    if (content.Contains(patch.Find) && !(patch.Replace.Contains(patch.Find) && content.Contains(patch.Replace)))
                    {
                        // Replace changes every occurrence of Find, not just the first one.
                        content = content.Replace(patch.Find, patch.Replace);
                        File.WriteAllText(filePath, content, enc);
                        OnLog?.Invoke($"  Patch: {patch.File} (\"{patch.Find}\" -> \"{patch.Replace}\")");
                        installed++;
                    }
                    else if (content.Contains(patch.Replace))
                    {
                        // Find is missing, or held by a Replace already present, so the patch
                        // counts as already applied. Example: Find "A", Replace "B", content "xBy".
                        // Rerunning the install therefore succeeds.
                        OnLog?.Invoke($"  Patch: {patch.File} (již aplikován)");
                        installed++;
                    }
                    else
                    {
                        // Neither string was found, which counts as an error.
                        OnLog?.Invoke($"  VAROVÁNÍ: \"{patch.Find}\" nenalezeno v {patch.File}");
                        errors++;
                    }
                }
                catch (Exception ex)
                {
                    OnLog?.Invoke($"  CHYBA [patch {patch.File}]: {ex.Message}");
                    errors++;
                }
            }
        }

        return (installed, errors);
    }

    /// <summary>
    /// Vyčistí modifikace (obnoví zálohy).
    /// </summary>
    public int RestoreBackups(string gamePath, GameConfig config)
    {
        int restored = 0;

        // Paths are resolved the same way as during install. A path that escapes the game folder
        // is logged and skipped.
        foreach (var file in config.Files)
        {
            if (!TryResolveInside(gamePath, file.Target, out string targetPath))
            {
                OnLog?.Invoke($"  CHYBA: Cílová cesta mimo herní složku: {file.Target}");
                continue;
            }
            string backupPath = targetPath + ".backup";

            if (File.Exists(backupPath))
            {
                // The backup is consumed after restoring, so a second call restores nothing. A
                // path listed under both files and patches is restored only by its first entry.
                File.Copy(backupPath, targetPath, overwrite: true);
                File.Delete(backupPath);
                OnLog?.Invoke($"  Obnoveno: {file.Target}");
                restored++;
            }
        }

        // Patch soubory - obnov ze zálohy
        if (config.Patches != null)
        {
            foreach (var patch in config.Patches)
            {
                if (!TryResolveInside(gamePath, patch.File, out string filePath))
                {
                    OnLog?.Invoke($"  CHYBA: Soubor pro patch mimo herní složku: {patch.File}");
                    continue;
                }
                string backupPath = filePath + ".backup";

                if (File.Exists(backupPath))
                {
                    File.Copy(backupPath, filePath, overwrite: true);
                    File.Delete(backupPath);
                    OnLog?.Invoke($"  Obnoveno: {patch.File}");
                    restored++;
                }
            }
        }

        return restored;
    }

    /// <summary>
    /// Normalizes both paths and reports whether the result lies strictly inside the base folder.
    /// An empty base means the current directory.
    /// </summary>
    private static bool TryResolveInside(string basePath, string relativePath, out string fullPath)
    {
        string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
        fullPath = Path.GetFullPath(Path.Combine(baseFull, relativePath));
        // The trailing separator stops a sibling such as "C:\Game2" from matching the base
        // "C:\Game". It also rejects the base folder itself.
        string prefix = Path.EndsInDirectorySeparator(baseFull) ? baseFull : baseFull + Path.DirectorySeparatorChar;
        // The comparison ignores case, matching how Windows treats paths.
        return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }

    private Encoding GetEncoding(string encodingName)
    {
        // Registruj code page encoding pro CP1250, Shift_JIS apod.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        // Names are matched in lowercase. "utf-8" writes no byte-order mark, while the fallback
        // Encoding.UTF8 writes one when used with WriteAllText.
        return encodingName.ToLowerInvariant() switch
        {
            "utf-8" or "utf8" => new UTF8Encoding(false),
            "utf-8-bom" => new UTF8Encoding(true),
            "utf16" or "utf-16" or "unicode" => Encoding.Unicode,
            "ascii" => Encoding.ASCII,
            "cp1250" or "windows-1250" => Encoding.GetEncoding(1250),
            "cp1252" or "windows-1252" => Encoding.GetEncoding(1252),
            "shift_jis" or "shift-jis" => Encoding.GetEncoding(932),
            _ => Encoding.UTF8
        };
    }
}
