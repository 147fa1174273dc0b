/*
 * Updates the launcher itself from its latest GitHub release. CheckUpdatesAsync compares the
 * release tag with the running version, and DownloadAsync saves the release zipball to the
 * downloads folder. Extract moves the current launcher files into a 'backup' folder and unpacks
 * the zipball into the launcher folder. Restart closes other running copies of the same
 * executable, starts the launcher again (elevated if asked) and shuts this one down. The values
 * each step returns are the inputs of the next: the version and URL from the check feed the
 * download, whose file path feeds Extract.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Cache;
using System.Reflection;
using System.Threading.Tasks;
using Application = System.Windows.Application;
namespace ElroTro.Services;

internal class AutoUpdaterService : IAutoUpdaterService
{
    private readonly IApplicationService m_applicationService;
    private readonly IGitHubService      m_gitHubService;
    /// <summary>
    /// One client serves every download. Caching is turned off, so a repeated request fetches fresh
    /// data.
    /// </summary>
    private readonly WebClient           webClient        = new WebClient { CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore) };
    private readonly Trace               m_trace          = new Trace(nameof(AutoUpdaterService));
    private const    string              UserAgent        = @"Mozilla/5.0 (Windows NT 10.0; Win64; x64; rv:93.0) Gecko/20100101 Firefox/93.0"; 
    
    public AutoUpdaterService(IApplicationService applicationService, IGitHubService gitHubService)
    {
        m_applicationService = applicationService;
        m_gitHubService      = gitHubService;
    }

    public async Task<(bool isAvailable, Version lastVersion, string url)> CheckUpdatesAsync()
    {
        m_trace.Info("Check launcher updates");

        // get meta information about last version on GitHub
        var release = await m_gitHubService.GetLastLauncherRelease();

        Version installedVersion = m_applicationService.ApplicationVersion;
        // The tag is parsed straight into Version, so it compares numerically: tag '1.4.2' against
        // installed 1.4.0 reports an update. A tag that is not dotted numbers, such as 'v1.4.2',
        // makes the constructor throw.
        Version lastVersion = new Version(release.TagName);

        m_trace.Info($"Current version {installedVersion}, last release on github {lastVersion}");
        return (lastVersion > installedVersion, lastVersion, release.ZipballUrl);
    }

    public async Task<string> DownloadAsync(Version lastVersion, string url, Action<int> onProgressChanged)
    {
        // Download in temp folder
        string path = m_applicationService.GetDownloadFilePath($"ElroTro.{lastVersion}.zip");

        if( !Directory.Exists(m_applicationService.DownloadsDirectoryPath) )
            Directory.CreateDirectory(m_applicationService.DownloadsDirectoryPath);
        // Any earlier file for the same version is removed first, so each download starts from an
        // empty target.
        if( File.Exists(path) )
            File.Delete(path);

        webClient.Headers[HttpRequestHeader.UserAgent] = UserAgent; 
        m_trace.Info($"Download launcher update {url} to file {path}");

        // The local handler forwards WebClient's percentage. It is removed in finally, so repeated
        // or failed downloads leave no handlers calling an older callback.
        void Handler(object sender, DownloadProgressChangedEventArgs e) => onProgressChanged(e.ProgressPercentage);

        webClient.DownloadProgressChanged += Handler;
        try
        {
            await webClient.DownloadFileTaskAsync(url, path);
        }
        finally
        {
            webClient.DownloadProgressChanged -= Handler;
        }

        return path;
    }

    /// <summary>
    /// Moves everything into 'backup' except the settings file, the uninstaller pair and the backup
    /// folder itself. Same-named items from an earlier backup are replaced, so the extraction that
    /// follows writes into an emptied folder.
    /// </summary>
    public void Extract(string zipPath)
    {
        var targetDir   = Path.GetFullPath(m_applicationService.WorkingDirectoryPath);
        // The trailing separator makes the later StartsWith test check a real folder boundary.
        if( !targetDir.EndsWith($"{Path.DirectorySeparatorChar}", StringComparison.Ordinal) )
            targetDir += $"{Path.DirectorySeparatorChar}";

        m_trace.Info("Move all files in launcher directory to 'backup'");

        var backupPath = Path.Combine(targetDir, "backup");
        if( !Directory.Exists(backupPath) )
            Directory.CreateDirectory(backupPath);

        // move all files and directorys in the targetDir to the 'backup' directory
        foreach( string file in Directory.GetFiles(targetDir, "*.*") )
        {
            var fileName = Path.GetFileName(file);
            if( fileName == ApplicationService.LauncherConfigFileName ||
                fileName == ApplicationService.LauncherUninstallerFileName ||
                fileName == ApplicationService.LauncherUninstallerDataFileName )
            {
                continue; // Skip launcher configuration and uninstaller
            }

            var backupDstFile = Path.Combine(backupPath, fileName);
            if( File.Exists(backupDstFile) )
                File.Delete(backupDstFile);
            File.Move(file, backupDstFile);
        }
        foreach( string directory in Directory.GetDirectories(targetDir, "*") )
        {
            var dirName = Path.GetFileName(directory);
            if( dirName =="backup" ) continue; // skip the backup directory itself
            var backupDstDir = Path.Combine(backupPath, dirName);
            if( Directory.Exists(backupDstDir) )
                Directory.Delete(backupDstDir, true);
            Directory.Move(directory, backupDstDir);
        }

        m_trace.Info($"Extract launcher update {zipPath} to launcher directory");

        using (var archive = System.IO.Compression.ZipFile.OpenRead(zipPath))
        {
            foreach (var entry in archive.Entries)
            {
                // The zipball from github has a root folder with the repo name,
                // so strip it out before extracting
                var path = entry.FullName.Split(new[] { '/' }, 2);
                // Splitting with a limit of 2 keeps the rest of the name intact.
                // 'owner-repo-abc123/bin/a.dll' gives 'bin/a.dll', while the root entry
                // 'owner-repo-abc123/' gives an empty string and is skipped below.
                var relativePath = path[1];

                // github includes a directory entry, which we can ignore
                if (relativePath == "")
                    continue;

                // Entries whose full path leaves the launcher folder, for example through '..',
                // are logged and skipped.
                var unzipPath = Path.GetFullPath(Path.Combine(targetDir, relativePath));
                if (!unzipPath.StartsWith(targetDir, StringComparison.OrdinalIgnoreCase))
                {
                    m_trace.Info($"Entry '{entry.FullName}' is outside of launcher directory and was skipped.");
                    continue;
                }

                // Names ending in '/' are folder entries. ExtractToFile without the overwrite flag
                // throws if the file exists, which is why the folder is emptied into 'backup'
                // first.
                if (relativePath.EndsWith("/"))
                    Directory.CreateDirectory(unzipPath);
                else
                    entry.ExtractToFile(unzipPath);
            }
        }
    }

    /// <summary>
    /// Other processes with the same name are closed only when their executable path matches this
    /// one, so copies run from another folder are left alone. Each gets a window close request and
    /// up to 10 seconds to exit before being killed.
    /// </summary>
    public void Restart(bool asAdmin)
    {
        if( asAdmin )
            m_trace.Info("Restarting as admin");
        else
            m_trace.Info("Restarting as user");

        // Get current process
        var currentProcess = Process.GetCurrentProcess();
        // Close all instances of current process (to replace files, correctly)
        var otherInstances = Process.GetProcessesByName(currentProcess.ProcessName);
        foreach( var process in otherInstances )
        {
            string processPath;
            try
            {
                // Reading MainModule of a process owned by another user or of another bitness can
                // throw Win32Exception.
                processPath = process.MainModule?.FileName ?? "";
            }
            catch (Win32Exception)
            {
                // Skip access denied because we only should be closing instances we have started
                continue;
            }

            if( process.Id != currentProcess.Id &&
                currentProcess.MainModule?.FileName == processPath )
            {
                // CloseMainWindow returns false when there is no main window to close. The process
                // is then killed at once if it is still running.
                if( process.CloseMainWindow() )
                {
                    process.WaitForExit((int)TimeSpan.FromSeconds(10).TotalMilliseconds);
                }

                if( !process.HasExited )
                {
                    process.Kill();
                }
            }
        }

        if( asAdmin )
        {
            // The 'runas' verb, which needs UseShellExecute, asks Windows to start the new copy
            // elevated. The 'run2' argument is passed as it stands.
            var processInfo = new ProcessStartInfo(Assembly.GetEntryAssembly().Location, "run2")
            {
                UseShellExecute = true,
                Verb = "runas",
            };
            Process.Start(processInfo);
        }
        else System.Windows.Forms.Application.Restart();
        // The current application shuts down in both branches, after the new copy has been
        // started.
        Application.Current.Shutdown();
    }
}
