/*
 * Runs a translation installer in two phases: a disclaimer panel the user must scroll to the end
 * and accept, then an installer panel. After Continue, the config is loaded from the executable's
 * folder, game details are shown, and game detection runs on a worker thread. A detected path or a
 * folder picked by the user goes through VerifyInstallation, which enables Install and Uninstall.
 * Install and uninstall run inside Task.Run and branch on the config mode: in .dat mode they go to
 * the first discovered engine plugin whose CanHandle accepts the config, and in JSON mode to the
 * built-in FilePatcher. Worker code reaches the UI only through Dispatcher.Invoke calls to Log,
 * SetStatus and the progress bar.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using GameFriend.Core.Services;
using GameFriend.Core.Models;
using GameFriend.Core.Plugins;
using GameFriend.Services;

namespace GameFriend;

public partial class MainWindow : Window
{
    private readonly ConfigLoader _configLoader;
    private readonly GameDetector _gameDetector;
    private readonly FilePatcher _filePatcher;
    /// <summary>
    /// Filled once in the constructor with one instance per concrete plugin type found; its order
    /// decides which plugin FirstOrDefault picks when several accept a config.
    /// </summary>
    private readonly List<IEnginePatcher> _plugins;

    /// <summary>
    /// Stays null until detection succeeds or the user picks a folder; both install and uninstall
    /// handlers return at once while it is null.
    /// </summary>
    private string? _gamePath;
    /// <summary>
    /// Starts as the process folder and is replaced by the config's source directory after loading;
    /// in JSON mode it is the root for source files and for the local header image lookup.
    /// </summary>
    private string _exeDirectory;
    /// <summary>
    /// Chosen only in .dat mode; while it is null there, install logs a missing-plugin error and
    /// the uninstall task only writes its header lines.
    /// </summary>
    private IEnginePatcher? _activePlugin;
    /// <summary>
    /// One-way latch so the checkbox and hint are updated only the first time the bottom is
    /// reached.
    /// </summary>
    private bool _disclaimerScrolledToBottom;

    public MainWindow()
    {
        InitializeComponent();

        // ProcessPath can be null, in which case the AppDomain base directory is used instead.
        _exeDirectory = Path.GetDirectoryName(Environment.ProcessPath)
                       ?? AppDomain.CurrentDomain.BaseDirectory;

        _configLoader = new ConfigLoader();
        _gameDetector = new GameDetector();
        _filePatcher = new FilePatcher();

        // InstallFiles runs inside Task.Run, so these events can fire on a worker thread; Invoke
        // marshals to the UI thread and blocks the worker until the line or value is applied.
        _filePatcher.OnLog += msg => Dispatcher.Invoke(() => Log(msg));
        _filePatcher.OnProgress += (progress) => Dispatcher.Invoke(() => ProgressBar.Value = progress);

        // Discover plugins from loaded assemblies
        _plugins = DiscoverPlugins();
    }

    // === Plugin Discovery ===

    private List<IEnginePatcher> DiscoverPlugins()
    {
        // Explicitly load plugin assemblies so their types can be discovered
        var pluginAssemblies = new[] {
            "GameFriend.Unity",
            "GameFriend.Unreal",
            "GameFriend.Simple",
            "GameFriend.Godot"
        };

        // Loading by name places the assembly in the AppDomain so the scan below can see its
        // types; a missing or broken plugin is ignored and simply never appears in the list.
        foreach (var name in pluginAssemblies)
        {
            try { Assembly.Load(name); }
            catch { /* Plugin not present — that's OK */ }
        }

        // Scans every loaded assembly, including the app's own and framework assemblies, for
        // concrete types implementing IEnginePatcher.
        return AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => {
                // An assembly whose types cannot all be loaded is skipped entirely rather than
                // stopping discovery.
                try { return a.GetTypes(); }
                catch { return Array.Empty<Type>(); }
            })
            .Where(t => typeof(IEnginePatcher).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract)
            .Select(t => {
                // Activator needs a public parameterless constructor; a type that cannot be built
                // yields null and is removed by the next filter.
                try { return (IEnginePatcher)Activator.CreateInstance(t)!; }
                catch { return null; }
            })
            .Where(p => p != null)
            .Cast<IEnginePatcher>()
            .ToList();
    }

    // === Disclaimer ===

    private void DisclaimerScroll_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
    {
        if (sender is not System.Windows.Controls.ScrollViewer sv) return;

        // A 10-pixel tolerance counts near-bottom as bottom; when the text fits without scrolling,
        // ScrollableHeight is 0 and offset 0 is at least -10, so the first ScrollChanged event
        // already unlocks the checkbox.
        bool atBottom = sv.VerticalOffset >= sv.ScrollableHeight - 10;
        if (atBottom && !_disclaimerScrolledToBottom)
        {
            // Never reset, so scrolling back up later does not lock the checkbox again.
            _disclaimerScrolledToBottom = true;
            AgreeCheckbox.IsEnabled = true;
            ScrollHintText.Text = "Můžeš pokračovat";
            ScrollHintText.Foreground = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50));
        }
    }

    private void AgreeCheckbox_Changed(object sender, RoutedEventArgs e)
    {
        // IsChecked is a nullable bool, so only an explicit true enables Continue.
        ContinueButton.IsEnabled = AgreeCheckbox.IsChecked == true;
    }

    private async void ContinueButton_Click(object sender, RoutedEventArgs e)
    {
        // The disclaimer panel is never shown again after this switch.
        DisclaimerSection.Visibility = Visibility.Collapsed;
        InstallerSection.Visibility = Visibility.Visible;

        await LoadConfigAndDetectGame();
    }

    private async Task LoadConfigAndDetectGame()
    {
        // Load config — .dat first, then JSON fallback
        var loaded = await _configLoader.Load(_exeDirectory);

        // On failure the installer panel stays with Install and Uninstall disabled, because
        // VerifyInstallation is never reached.
        if (!loaded)
        {
            SetStatus("Chyba: Žádný platný config nenalezen!", false);
            Log("Očekávám .dat soubor (šifrovaný) nebo .json config.");
            return;
        }

        // Update _exeDirectory if config redirected us
        if (_configLoader.SourceDirectory != null)
            _exeDirectory = _configLoader.SourceDirectory;

        // Display game info
        if (_configLoader.IsDatMode)
        {
            // In .dat mode DatConfig is assumed non-null; the JSON branch makes the same
            // assumption about JsonConfig.
            var config = _configLoader.DatConfig!;
            GameNameText.Text = config.Game.Name;

            // Find engine plugin
            _activePlugin = _plugins.FirstOrDefault(p => p.CanHandle(config));

            // The bracketed engine name is appended to the translation line, or the word generic
            // when no plugin accepted the config.
            var pluginInfo = _activePlugin != null
                ? $" [{_activePlugin.EngineName}]"
                : " [generic]";

            var fileCount = config.Install.Files.Count;
            // A config without a patch list counts as zero patches.
            var patchCount = config.Patches?.Count ?? 0;

            // Show detailed translation info
            var verStr = !string.IsNullOrEmpty(config.Meta?.Version) ? $" v{config.Meta.Version}" : "";
            var translatorStr = !string.IsNullOrEmpty(config.Meta?.Translator) ? $" od {config.Meta.Translator}" : "";
            TranslationInfoText.Text = $"Český překlad{verStr}{translatorStr} ({fileCount} souborů){pluginInfo}";

            var detailsText = $"Engine: {_activePlugin?.EngineName ?? "Auto"} | Formát: {config.Install.Format} | Souborů: {fileCount}";
            if (patchCount > 0) detailsText += $" | Patchů: {patchCount}";
            // The lifted comparison is false when Strings is null; N0 adds group separators by the
            // current culture, for example 12345 becomes 12,345 in an English culture.
            if (config.Meta?.Strings > 0) detailsText += $" | Řetězců: {config.Meta.Strings:N0}";
            FormatInfoText.Text = detailsText;
            FormatInfoText.Visibility = Visibility.Visible;

            // Show in log
            Log($"=== {config.Game.Name} ===");
            Log($"Režim: .dat v{config.Version} ({_activePlugin?.EngineName ?? "generic"})");
            Log($"Souborů: {fileCount}, Patchů: {patchCount}");

            // Loading still continues without a plugin; the missing plugin only surfaces again
            // when Install is clicked.
            if (_activePlugin == null)
            {
                Log("WARNING: Žádný plugin nepodporuje tento config");
                Log("Dostupné pluginy: " + string.Join(", ", _plugins.Select(p => p.EngineName)));
            }
        }
        else
        {
            // JSON mode shows no engine name because installs there always use FilePatcher.
            var config = _configLoader.JsonConfig!;
            GameNameText.Text = config.Settings.Name;

            var fileCount = config.Files.Count;
            var patchCount = config.Patches?.Count ?? 0;

            var verStr = !string.IsNullOrEmpty(config.Settings.Version) ? $" v{config.Settings.Version}" : "";
            var authorStr = !string.IsNullOrEmpty(config.Settings.Author) ? $" od {config.Settings.Author}" : "";
            TranslationInfoText.Text = $"Český překlad{verStr}{authorStr} ({fileCount} souborů)";
            FormatInfoText.Text = $"Režim: JSON config | Souborů: {fileCount}" + (patchCount > 0 ? $" | Patchů: {patchCount}" : "");
            FormatInfoText.Visibility = Visibility.Visible;

            Log($"=== {config.Settings.Name} ===");
            Log("Režim: JSON config (built-in FilePatcher)");
            Log($"Souborů: {fileCount}, Patchů: {patchCount}");
        }

        // Blank line separates the config summary from detection messages.
        Log("");

        // Load header image from config
        LoadHeaderImage();

        // Detect game
        await Task.Run(() => DetectGame());
    }

    /// <summary>
    /// Runs on a thread-pool thread, so the detector's work stays off the UI thread while every
    /// control access goes through Dispatcher.Invoke.
    /// </summary>
    private void DetectGame()
    {
        Dispatcher.Invoke(() =>
        {
            SetStatus("Hledám hru...", null);
            GamePathTextBox.Text = "Hledám...";
        });

        var detectionConfig = _configLoader.GetDetectionConfig();
        var result = _gameDetector.DetectGame(detectionConfig);

        Dispatcher.Invoke(() =>
        {
            // Requires both the Found flag and a non-null path before the path is accepted.
            if (result.Found && result.Path != null)
            {
                _gamePath = result.Path;
                GamePathTextBox.Text = result.Path;
                SetStatus($"Hra nalezena ({result.Source})", true);
                Log($"Hra nalezena: {result.Path}");
                // Called inside the Invoke because it logs and enables buttons.
                VerifyInstallation();
            }
            else
            {
                // Buttons stay disabled here until the user picks a folder with Browse.
                GamePathTextBox.Text = "";
                SetStatus("Hra nenalezena - vyberte ručně", false);
                Log("Automatická detekce selhala");
                Log("Klikni na 'Procházet' a vyber složku hry");
            }
        });
    }

    private void VerifyInstallation()
    {
        // In .dat mode no files are checked on disk and the buttons are enabled whether or not a
        // plugin was found.
        if (_configLoader.IsDatMode)
        {
            // .dat mode — source files are embedded in the .dat container
            // The plugin reads them from the .dat at install time
            var fileCount = _configLoader.DatConfig!.Install.Files.Count;
            Log($"Připraveno {fileCount} souborů k instalaci");
            InstallButton.IsEnabled = true;
            UninstallButton.IsEnabled = true;
            return;
        }

        // JSON mode — check files exist on disk (compiled setup mode)
        var config = _configLoader.JsonConfig!;
        var available = 0;
        var missing = 0;

        // Each Source is resolved against _exeDirectory; Path.Combine returns Source unchanged
        // when it is already rooted.
        foreach (var file in config.Files)
        {
            var sourcePath = Path.Combine(_exeDirectory, file.Source);
            if (File.Exists(sourcePath))
                available++;
            else
                missing++;
        }

        // A second pass runs only when something is missing, to list each missing name before the
        // total.
        if (missing > 0)
        {
            foreach (var file in config.Files)
            {
                var sourcePath = Path.Combine(_exeDirectory, file.Source);
                if (!File.Exists(sourcePath))
                    Log($"  CHYBÍ: {file.Source}");
            }
            Log($"VAROVÁNÍ: {missing} zdrojových souborů chybí!");
        }

        // For example, five configured files with two missing log 3/5.
        Log($"Připraveno {available}/{config.Files.Count} souborů k instalaci");

        // A single available file is enough to enable both buttons; zero leaves them disabled and
        // shows a red status.
        if (available > 0)
        {
            InstallButton.IsEnabled = true;
            UninstallButton.IsEnabled = true;
        }
        else
        {
            SetStatus("Žádné zdrojové soubory nenalezeny!", false);
        }
    }

    private void BrowseButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFolderDialog
        {
            Title = $"Vyber složku hry ({_configLoader.GameName})"
        };

        if (dialog.ShowDialog() == true)
        {
            var path = dialog.FolderName;
            GamePathTextBox.Text = path;
            Log($"Vybráno: {path}");

            var detectionConfig = _configLoader.GetDetectionConfig();
            // Both outcomes keep the chosen path and run VerifyInstallation; a missing exe changes
            // only the status colour and the warning.
            if (_gameDetector.VerifyGamePath(path, detectionConfig.ExeName))
            {
                _gamePath = path;
                SetStatus("Hra ověřena", true);
                VerifyInstallation();
            }
            else
            {
                _gamePath = path;
                SetStatus($"{detectionConfig.ExeName} nenalezen, ale cestu použiji", false);
                Log($"VAROVÁNÍ: exe neexistuje, cestu použiji");
                VerifyInstallation();
            }
        }
    }

    private async void InstallButton_Click(object sender, RoutedEventArgs e)
    {
        if (_gamePath == null) return;

        // Both buttons are disabled so a second install or uninstall cannot start while this one
        // runs.
        InstallButton.IsEnabled = false;
        UninstallButton.IsEnabled = false;
        ProgressBar.Visibility = Visibility.Visible;
        ProgressBar.Value = 0;

        try
        {
            // Task.Run unwraps the async lambda, so the await ends only when InstallTranslation
            // has finished, and its exceptions resume here on the UI thread, where SetStatus and
            // Log can be called directly.
            await Task.Run(async () => await InstallTranslation());
        }
        catch (Exception ex)
        {
            SetStatus("Instalace selhala!", false);
            Log($"ERROR: {ex.Message}");
        }
        finally
        {
            // Only Uninstall is re-enabled here; Install comes back only through ShowInstallResult
            // when nothing was installed.
            Dispatcher.Invoke(() =>
            {
                ProgressBar.Visibility = Visibility.Collapsed;
                UninstallButton.IsEnabled = true;
            });
        }
    }

    private async void UninstallButton_Click(object sender, RoutedEventArgs e)
    {
        if (_gamePath == null) return;

        var result = MessageBox.Show(
            $"Opravdu chceš odinstalovat překlad a obnovit původní soubory?",
            "Odinstalace překladu",
            MessageBoxButton.YesNo, MessageBoxImage.Question);

        // Any answer other than Yes, including closing the box, cancels before buttons are
        // touched.
        if (result != MessageBoxResult.Yes) return;

        InstallButton.IsEnabled = false;
        UninstallButton.IsEnabled = false;

        try
        {
            await Task.Run(async () =>
            {
                Dispatcher.Invoke(() =>
                {
                    Log("");
                    Log("=== ODINSTALACE ===");
                    SetStatus("Obnovuji původní soubory...", null);
                });

                // Of the two branches, the plugin one needs .dat mode and an active plugin, and
                // the built-in one needs JSON mode.
                if (_configLoader.IsDatMode && _activePlugin != null)
                {
                    // Use plugin for .dat uninstall
                    var uninstallResult = await _activePlugin.Uninstall(
                        _configLoader.DatConfig!,
                        _gamePath!,
                        log: msg => Dispatcher.Invoke(() => Log(msg)));

                    Dispatcher.Invoke(() =>
                    {
                        // An unsuccessful plugin result is shown as no backups found, whatever the
                        // plugin's reason.
                        if (uninstallResult.Success)
                        {
                            SetStatus($"Obnoveno {uninstallResult.ActionsPerformed} souborů", true);
                            MessageBox.Show($"Překlad odinstalován.\nAkcí: {uninstallResult.ActionsPerformed}",
                                "Hotovo", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            SetStatus("Žádné zálohy nenalezeny", false);
                            Log("Žádné zálohy (.backup) nebyly nalezeny");
                        }
                    });
                }
                else if (!_configLoader.IsDatMode)
                {
                    // JSON mode — built-in restore
                    var restored = _filePatcher.RestoreBackups(_gamePath!, _configLoader.JsonConfig!);

                    // The built-in restore returns a count, and zero restored files is treated as
                    // having no backups.
                    Dispatcher.Invoke(() =>
                    {
                        if (restored > 0)
                        {
                            SetStatus($"Obnoveno {restored} souborů", true);
                            MessageBox.Show($"Překlad odinstalován.\nObnoveno {restored} souborů.",
                                "Hotovo", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            SetStatus("Žádné zálohy nenalezeny", false);
                        }
                    });
                }
            });
        }
        catch (Exception ex)
        {
            // After the awaited task throws, the handler is back on the UI thread, so controls are
            // updated directly.
            SetStatus("Odinstalace selhala!", false);
            Log($"ERROR: {ex.Message}");
        }
        finally
        {
            Dispatcher.Invoke(() =>
            {
                // Unlike after install, both buttons return whatever the outcome.
                InstallButton.IsEnabled = true;
                UninstallButton.IsEnabled = true;
            });
        }
    }

    private void CopyLog_Click(object sender, RoutedEventArgs e)
    {
        // An empty log is not copied, so the clipboard keeps its previous content.
        if (!string.IsNullOrEmpty(LogText.Text))
        {
            Clipboard.SetText(LogText.Text);
            SetStatus("Log zkopírovaný do schránky", true);
        }
    }

    // === Installation ===

    private async Task InstallTranslation()
    {
        Dispatcher.Invoke(() =>
        {
            SetStatus("Instaluji překlad...", null);
            Log("");
            Log("=== INSTALACE ===");
        });

        // The third branch catches .dat mode with no plugin.
        if (_configLoader.IsDatMode && _activePlugin != null)
        {
            // === .DAT MODE — delegate to engine plugin ===
            var config = _configLoader.DatConfig!;
            var sourceDir = _configLoader.SourceDirectory!; // temp dir with extracted files

            // Log and progress callbacks come from the worker, so each marshals to the UI thread
            // before touching controls.
            var result = await _activePlugin.Install(
                config, sourceDir, _gamePath!,
                log: msg => Dispatcher.Invoke(() => Log(msg)),
                progress: p => Dispatcher.Invoke(() => ProgressBar.Value = p));

            Dispatcher.Invoke(() => ShowInstallResult(result.FilesInstalled, result.FilesFailed));
        }
        else if (!_configLoader.IsDatMode)
        {
            // === JSON MODE — built-in FilePatcher ===
            var (success, fail) = _filePatcher.InstallFiles(_gamePath!, _exeDirectory, _configLoader.JsonConfig!);
            Dispatcher.Invoke(() => ShowInstallResult(success, fail));
        }
        else
        {
            Dispatcher.Invoke(() =>
            {
                SetStatus("Žádný plugin pro tento config!", false);
                Log("ERROR: Nemám plugin který zvládne tento typ konfigurace");
            });
        }
    }

    /// <summary>
    /// Sorts results into full success, partial and failure; for example 8 installed and 2 failed
    /// shows 8/10 as partial, and 0 installed, including the case of zero files, counts as failure
    /// and re-enables Install.
    /// </summary>
    private void ShowInstallResult(int success, int fail)
    {
        Log("");
        Log($"Výsledek: {success} úspěšně, {fail} selhání");

        if (success > 0 && fail == 0)
        {
            SetStatus("Překlad nainstalovaný!", true);
            Log("");
            Log("================================");
            Log("   HOTOVO! Můžeš spustit hru.");
            Log("================================");
            MessageBox.Show("Překlad byl úspěšně nainstalovaný!\n\nMůžeš spustit hru.",
                "Hotovo", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        else if (success > 0)
        {
            SetStatus($"Částečně nainstalováno ({success}/{success + fail})", true);
            MessageBox.Show($"Překlad částečně nainstalovaný ({success}/{success + fail}).\n\nZkontroluj log.",
                "Varování", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        else
        {
            SetStatus("Instalace selhala!", false);
            InstallButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Tries sources in a fixed order: the image in the .dat container, then a URL or numeric Steam
    /// app id from the config, then header.jpg or header.png next to the executable.
    /// </summary>
    private void LoadHeaderImage()
    {
        // Try loading header image from .dat first
        if (_configLoader.DatReader != null)
        {
            var imageData = _configLoader.DatReader.GetHeaderImage();
            if (imageData != null)
            {
                try
                {
                    var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                    bitmap.BeginInit();
                    // With OnLoad the image is decoded during EndInit, so the memory stream is not
                    // needed afterwards; data that fails to decode falls through to the other
                    // sources.
                    bitmap.StreamSource = new System.IO.MemoryStream(imageData);
                    bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    GameHeaderImage.Source = bitmap;
                    return;
                }
                catch { /* fall through to other sources */ }
            }
        }

        // Fallback: try Steam header image URL from config or appid
        string? imageUrl = null;
        var imageSource = _configLoader.GetImageSource();

        if (!string.IsNullOrEmpty(imageSource))
        {
            // The http prefix covers both http and https; a purely numeric value is read as a
            // Steam app id, so 620 becomes the header.jpg URL for app 620, and any other value
            // leaves the URL null.
            if (imageSource.StartsWith("http"))
                imageUrl = imageSource;
            else if (int.TryParse(imageSource, out var appId))
                imageUrl = $"https://cdn.akamai.steamstatic.com/steam/apps/{appId}/header.jpg";
        }

        // The local file is tried only when no URL was built; its load errors are ignored silently
        // and the method returns so the URL path below does not run.
        if (imageUrl == null)
        {
            // Try local header.jpg or header.png in game folder
            var localHeader = Path.Combine(_exeDirectory, "header.jpg");
            if (!File.Exists(localHeader))
                localHeader = Path.Combine(_exeDirectory, "header.png");

            if (File.Exists(localHeader))
            {
                try
                {
                    var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(localHeader, UriKind.Absolute);
                    bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    GameHeaderImage.Source = bitmap;
                }
                catch { }
            }
            return;
        }

        // Load from URL or local path
        try
        {
            // A value starting with http that is not a valid absolute URI throws here and is only
            // logged, leaving the header empty.
            var bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(imageUrl, UriKind.Absolute);
            bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            GameHeaderImage.Source = bitmap;
        }
        catch (Exception ex)
        {
            Log($"Nepodařilo se načíst obrázek hry: {ex.Message}");
        }
    }

    // === UI Helpers ===

    private void SetStatus(string text, bool? success)
    {
        StatusText.Text = text;
        // Null means work in progress and shows amber, true shows green and false shows red.
        StatusIndicator.Fill = success switch
        {
            true => new SolidColorBrush(Color.FromRgb(0x00, 0xC8, 0x53)),
            false => new SolidColorBrush(Color.FromRgb(0xFF, 0x52, 0x52)),
            null => new SolidColorBrush(Color.FromRgb(0xFF, 0xC1, 0x07))
        };
    }

    private void Log(string message)
    {
        // Must run on the UI thread; worker-side callers in this class reach it only through
        // Dispatcher.Invoke, and ScrollToEnd keeps the newest line visible.
        LogText.AppendText($"{message}\n");
        LogText.ScrollToEnd();
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        // Runs after the base close handling, so the loader's cleanup happens once the window is
        // already closed.
        _configLoader.Cleanup();
    }
}
