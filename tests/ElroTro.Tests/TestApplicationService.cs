/*
 * Gives tests an IApplicationService whose paths all sit under a fresh temporary root, so each
 * test gets its own launcher, data and game-config folders. The constructor derives every path
 * from that root and creates the folders tests write into, and Dispose removes the whole tree, so
 * callers wrap an instance in using.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ElroTro.Models;
using ElroTro.Services;

namespace ElroTro.Tests
{
    /// <summary>
    /// The launcher's folders in a temp directory, deleted on dispose: the test host has no entry
    /// assembly for ApplicationService to start from.
    /// </summary>
    internal sealed class TestApplicationService : IApplicationService, IDisposable
    {
        public TestApplicationService()
        {
            WorkingDirectoryPath = Path.Combine(RootDirectoryPath, "Launcher");
            LanguagesDirectoryPath = Path.Combine(WorkingDirectoryPath, "Languages");
            LogFilePath = Path.Combine(WorkingDirectoryPath, "log.txt");
            DataDirectoryPath = Path.Combine(RootDirectoryPath, "Data");
            DownloadsDirectoryPath = Path.Combine(DataDirectoryPath, "Downloads");
            // Uses the real service's file name constants, so code under test finds the same names
            // it would in the installed launcher.
            ConfigurationFilePath = Path.Combine(DataDirectoryPath, ApplicationService.LauncherConfigFileName);
            RimWorldModsConfigDirectoryPath = Path.Combine(RootDirectoryPath, "RimWorldConfig");
            RimWorldModsConfigFilePath = Path.Combine(RimWorldModsConfigDirectoryPath, ApplicationService.ModsConfigFileName);

            // Creating Languages also creates Launcher above it; Downloads is not created here.
            EnsureDirectory(LanguagesDirectoryPath);
            EnsureDirectory(DataDirectoryPath);
            EnsureDirectory(RimWorldModsConfigDirectoryPath);
        }

        /// <summary>
        /// The initializer runs before the constructor body, so the root is ready when paths are
        /// built; a per-instance GUID keeps concurrent tests apart.
        /// </summary>
        public string RootDirectoryPath { get; } = Path.Combine(Path.GetTempPath(), "ElroTro.Tests", Guid.NewGuid().ToString("N"));

        public Version ApplicationVersion { get; set; } = new Version(1, 0, 0, 0);

        public string LogFilePath { get; }

        public string WorkingDirectoryPath { get; }

        public string LanguagesDirectoryPath { get; }

        public string DataDirectoryPath { get; }

        public string DownloadsDirectoryPath { get; }

        public string ConfigurationFilePath { get; }

        public string RimWorldModsConfigDirectoryPath { get; }

        public string RimWorldModsConfigFilePath { get; }

        public bool IsGameConfigurationValid(ConfigurationModel configuration) => FileExists(configuration.RimWorldExecutablePath);

        public string GetDownloadFilePath(string fileName) => Path.Combine(DownloadsDirectoryPath, fileName);

        public string GetParentDirectory(string filePath) => Path.GetDirectoryName(filePath);

        /// <summary>
        /// Both Run overloads throw, so a test that reaches a launch fails instead of starting a
        /// program.
        /// </summary>
        public void Run(string fileDirectoryUri) => throw new NotSupportedException();

        public Task<int> Run(string executablePath, string arguments) => throw new NotSupportedException();

        public bool FileExists(string filePath) => File.Exists(filePath);

        public void EnsureDirectory(string path) => Directory.CreateDirectory(path);

        /// <summary>
        /// The recursive delete also removes executables the tests copied in.
        /// </summary>
        public void Dispose() => Directory.Delete(RootDirectoryPath, true);
    }
}
