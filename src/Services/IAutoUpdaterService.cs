using System;
using System.Threading.Tasks;

namespace ElroTro.Services
{
    /// <summary>
    /// Launcher self-update service.
    /// </summary>
    internal interface IAutoUpdaterService
    {
        /// <summary>
        /// Checks whether a newer launcher release is available.
        /// </summary>
        Task<(bool isAvailable, Version lastVersion, string url)> CheckUpdatesAsync();

        /// <summary>
        /// Downloads the release archive and returns its path.
        /// </summary>
        Task<string> DownloadAsync(Version lastVersion, string url, Action<int> onProgressChanged);

        /// <summary>
        /// Moves the launcher files to the backup directory and unpacks the release archive.
        /// </summary>
        void Extract(string zipPath);

        /// <summary>
        /// Restarts the launcher.
        /// </summary>
        void Restart(bool asAdmin);
    }
}
