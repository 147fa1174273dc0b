using System.Threading.Tasks;
using ElroTro.Models;

namespace ElroTro.Services
{
    /// <summary>
    /// Installer service. Installs the modpack into the game directory.
    /// </summary>
    internal interface IInstallerService
    {
        /// <summary>
        /// Downloads and installs the commit.
        /// </summary>
        Task InstallOnline(LastCommitInfo lastCommit, ProgressObserver downloadObserver, ProgressObserver unzipObserver);

        /// <summary>
        /// Installs a local repository archive.
        /// </summary>
        Task<LastCommitInfo> InstallOffline(string archivePath, ProgressObserver unzipObserver);

        /// <summary>
        /// Opens the archive selection dialog.
        /// </summary>
        string SelectUpdateArchiveLocation();
    }
}
