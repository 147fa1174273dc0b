using System;
using System.Threading.Tasks;
using ElroTro.Models;

namespace ElroTro.Services
{
    /// <summary>
    /// Application service. Gives the launcher's paths and runs files.
    /// </summary>
    internal interface IApplicationService
    {
        /// <summary>
        /// Version of the running launcher.
        /// </summary>
        Version ApplicationVersion { get; }

        /// <summary>
        /// Path of the log file.
        /// </summary>
        string LogFilePath { get; }

        /// <summary>
        /// Directory of the launcher executable.
        /// </summary>
        string WorkingDirectoryPath { get; }

        /// <summary>
        /// Directory of the language files.
        /// </summary>
        string LanguagesDirectoryPath { get; }

        /// <summary>
        /// Directory of the launcher data.
        /// </summary>
        string DataDirectoryPath { get; }

        /// <summary>
        /// Directory of the downloaded archives.
        /// </summary>
        string DownloadsDirectoryPath { get; }

        /// <summary>
        /// Path of the launcher configuration file.
        /// </summary>
        string ConfigurationFilePath { get; }

        /// <summary>
        /// Directory of the game configuration.
        /// </summary>
        string RimWorldModsConfigDirectoryPath { get; }

        /// <summary>
        /// Path of the game's ModsConfig.xml.
        /// </summary>
        string RimWorldModsConfigFilePath { get; }

        /// <summary>
        /// Gets a value indicating whether the configured game executable exists.
        /// </summary>
        bool IsGameConfigurationValid(ConfigurationModel configuration);

        /// <summary>
        /// Gets the path of a file in the downloads directory.
        /// </summary>
        string GetDownloadFilePath(string fileName);

        /// <summary>
        /// Gets the parent directory of a file.
        /// </summary>
        string GetParentDirectory(string filePath);

        /// <summary>
        /// Opens a file, a directory or an URI.
        /// </summary>
        void Run(string fileDirectoryUri);

        /// <summary>
        /// Runs an executable and returns its exit code.
        /// </summary>
        Task<int> Run(string executablePath, string arguments);

        /// <summary>
        /// Gets a value indicating whether the file exists.
        /// </summary>
        bool FileExists(string filePath);

        /// <summary>
        /// Creates the directory when it is missing.
        /// </summary>
        void EnsureDirectory(string path);
    }
}
