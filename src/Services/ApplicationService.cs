/*
 * Works out, once at construction, every path the launcher uses: its own folder, with the log and
 * language files beside the executable; a per-user data folder holding downloads and the launcher
 * settings; and the game's mods config under the user's LocalLow folder. The constructor also
 * creates the language and data folders, so later reads and writes find them in place. The
 * remaining methods check files, build paths and start processes. A process is started either
 * detached, or as a task that completes with its exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using ElroTro.Models;
namespace ElroTro.Services;

internal class ApplicationService : IApplicationService
{
    private readonly Trace m_trace = new Trace(nameof(ApplicationService));

    internal const string ModsConfigFileName = "ModsConfig.xml";
    internal const string LauncherConfigFileName = "config.xml";
    internal const string LauncherUninstallerFileName = "unins000.exe";
    internal const string LauncherUninstallerDataFileName = "unins000.dat";

    public ApplicationService()
    {
        string dataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        ApplicationExecutablePath = Assembly.GetEntryAssembly().Location;
        // GetDirectoryName gives null for a root path. The empty fallback keeps the Path.Combine
        // calls below from throwing on a null argument.
        WorkingDirectoryPath = Path.GetDirectoryName(ApplicationExecutablePath) ?? String.Empty;
        LogFilePath = Path.Combine(WorkingDirectoryPath, "log.txt");
        LanguagesDirectoryPath = Path.Combine(WorkingDirectoryPath, "Languages");

        DataDirectoryPath = Path.Combine(dataDir, "VALLELOR-Launcher");
        DownloadsDirectoryPath = Path.Combine(DataDirectoryPath, "Downloads");
        ConfigurationFilePath = Path.Combine(DataDirectoryPath, LauncherConfigFileName);

        // On Windows, ApplicationData is the roaming folder, so the '..' step reaches its sibling
        // LocalLow folder. The stored path is not normalized and keeps the '..' in it.
        RimWorldModsConfigDirectoryPath = Path.Combine(dataDir, @"..\LocalLow\Ludeon Studios\RimWorld by Ludeon Studios\Config");
        RimWorldModsConfigFilePath = Path.Combine(RimWorldModsConfigDirectoryPath, ModsConfigFileName);

        // Only these two folders are created here. The downloads folder and the game config folder
        // are not created by this constructor.
        EnsureDirectory(LanguagesDirectoryPath);
        EnsureDirectory(DataDirectoryPath);
    }

    public Version ApplicationVersion => Assembly.GetEntryAssembly().GetName().Version;

    public string ApplicationExecutablePath { get; }

    public string LogFilePath { get; }

    public string WorkingDirectoryPath { get; }

    public string LanguagesDirectoryPath { get; }

    public string DataDirectoryPath { get; }

    public string DownloadsDirectoryPath { get; }

    public string ConfigurationFilePath { get; }

    public string RimWorldModsConfigDirectoryPath { get; }

    public string RimWorldModsConfigFilePath { get; }

    /// <summary>
    /// The empty check comes first and short-circuits, so FileExists, which throws on empty input,
    /// is never reached with an empty path.
    /// </summary>
    public bool IsGameConfigurationValid(ConfigurationModel configuration) => !String.IsNullOrEmpty(configuration.RimWorldExecutablePath)
                                                                              && FileExists(configuration.RimWorldExecutablePath);

    public string GetDownloadFilePath(string fileName)
    {
        if( String.IsNullOrEmpty(fileName) )
            throw new ArgumentNullException(nameof(fileName));

        return Path.Combine(DownloadsDirectoryPath, fileName);
    }

    /// <summary>
    /// Path.GetDirectoryName gives null for a root such as 'C:\', so a caller can get null even
    /// though the argument passed the check.
    /// </summary>
    public string GetParentDirectory(string filePath)
    {
        if( String.IsNullOrEmpty(filePath) )
            throw new ArgumentNullException(nameof(filePath));

        return Path.GetDirectoryName(filePath);
    }

    /// <summary>
    /// Accepts an existing file, an existing folder or any string that is a well-formed relative or
    /// absolute URI, and starts it without waiting. The returned Process, null when no new process
    /// was started, is disposed at once because nothing tracks it.
    /// </summary>
    public void Run(string fileDirectoryUri)
    {
        if( String.IsNullOrEmpty(fileDirectoryUri) )
            throw new ArgumentNullException(nameof(fileDirectoryUri));

        if( !FileExists(fileDirectoryUri)
            &&!Directory.Exists(fileDirectoryUri)
            && !Uri.IsWellFormedUriString(fileDirectoryUri, UriKind.RelativeOrAbsolute) )
        {
            throw new InvalidOperationException($"File '{fileDirectoryUri}' is not found!");
        }

        Process.Start(fileDirectoryUri)?.Dispose();
    }

    /// <summary>
    /// Unlike the other overload, the returned task completes with the process exit code when the
    /// process exits, or with -1 when Start itself throws, so awaiting callers need not catch start
    /// errors. Argument checks still throw synchronously.
    /// </summary>
    public Task<int> Run(string executablePath, string arguments)
    {
        if( String.IsNullOrEmpty(executablePath) )
            throw new ArgumentNullException(nameof(executablePath));
        if( !FileExists(executablePath) && !Uri.IsWellFormedUriString(executablePath, UriKind.RelativeOrAbsolute) )
            throw new InvalidOperationException($"File '{executablePath}' is not found!");
        var tcs = new TaskCompletionSource<int>();
        var startInfo = new ProcessStartInfo(executablePath, arguments);
        // EnableRaisingEvents must be set before Start; without it Exited never fires and the
        // returned task never completes.
        var process = new Process {StartInfo = startInfo, EnableRaisingEvents = true};
        process.Exited += (s, e) =>
        {
            // ExitCode is read before Dispose, because the disposed process object can no longer
            // report it.
            int exitCode = process.ExitCode;
            process.Dispose();
            m_trace.Info($"Post-install action '{executablePath} {arguments}' exited with code: {exitCode}");
            tcs.SetResult(exitCode);
        };
        try
        {
            process.Start();
        }
        catch( Exception e )
        {
            m_trace.Warn(e);
            process.Dispose();
            tcs.SetResult(-1);
        }

        return tcs.Task;
    }

    public bool FileExists(string filePath)
    {
        if( String.IsNullOrEmpty(filePath) )
            throw new ArgumentNullException(nameof(filePath));

        return File.Exists(filePath);
    }

    /// <summary>
    /// Creating a folder that already exists does nothing, so the Exists check only skips a
    /// needless call.
    /// </summary>
    public void EnsureDirectory(string path)
    {
        if( String.IsNullOrEmpty(path) )
            throw new ArgumentNullException(nameof(path));
        if( Directory.Exists(path) )
            return;

        Directory.CreateDirectory(path);
    }
}
