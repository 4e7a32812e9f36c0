/*
 * An engine plug-in installs and uninstalls a .dat package whose config it accepts. MainWindow
 * loads the plug-in assemblies by name and uses the first one whose CanHandle is true.
 */
using GameFriend.Core.Models;

namespace GameFriend.Core.Plugins;

public interface IEnginePatcher
{
    string EngineName { get; }

    bool CanHandle(DatConfig config);

    Task<InstallResult> Install(DatConfig config, string sourceDir, string gamePath,
        Action<string> log, Action<double> progress);

    Task<UninstallResult> Uninstall(DatConfig config, string gamePath, Action<string> log);
}

public class InstallResult
{
    public int FilesInstalled { get; set; }
    public int FilesFailed { get; set; }
}

public class UninstallResult
{
    public bool Success { get; set; }
    public int ActionsPerformed { get; set; }
}
