/*
 * Engine plug-in for .dat packages whose Install.Format is "files": the package's plain files are
 * copied into the game folder and its patches applied by the shared FilePatcher, which also keeps
 * and restores the .backup copies.
 */
using GameFriend.Core.Models;
using GameFriend.Core.Plugins;
using GameFriend.Services;

namespace GameFriend.Simple;

public class SimplePatcher : IEnginePatcher
{
    public string EngineName => "Simple";

    public bool CanHandle(DatConfig config)
    {
        return string.Equals(config.Install.Format, "files", StringComparison.OrdinalIgnoreCase);
    }

    public Task<InstallResult> Install(DatConfig config, string sourceDir, string gamePath,
        Action<string> log, Action<double> progress)
    {
        var patcher = new FilePatcher();
        patcher.OnLog += log;
        patcher.OnProgress += progress;
        var (installed, errors) = patcher.InstallFiles(gamePath, sourceDir, ToGameConfig(config));
        return Task.FromResult(new InstallResult { FilesInstalled = installed, FilesFailed = errors });
    }

    public Task<UninstallResult> Uninstall(DatConfig config, string gamePath, Action<string> log)
    {
        var patcher = new FilePatcher();
        patcher.OnLog += log;
        var restored = patcher.RestoreBackups(gamePath, ToGameConfig(config));
        return Task.FromResult(new UninstallResult { Success = restored > 0, ActionsPerformed = restored });
    }

    private static GameConfig ToGameConfig(DatConfig config) => new()
    {
        Settings = new GameSettings { Name = config.Game.Name, Backup = true },
        Files = config.Install.Files,
        Patches = config.Patches
    };
}
