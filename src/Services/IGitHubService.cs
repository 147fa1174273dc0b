using System.Threading.Tasks;
using ElroTro.Models;
using Octokit;

namespace ElroTro.Services
{
    /// <summary>
    /// GitHub service. Reads the modpack and launcher repositories.
    /// </summary>
    internal interface IGitHubService
    {
        /// <summary>
        /// Gets the latest launcher release.
        /// </summary>
        Task<Release> GetLastLauncherRelease();

        /// <summary>
        /// Gets the last commit of the branch.
        /// </summary>
        Task<LastCommitInfo> GetLastCommitInfo(BranchTypeModel branchType);

        /// <summary>
        /// Gets the modpack version of the branch, or null when it can't be read.
        /// </summary>
        Task<string> GetHardcoreSKVersion(BranchTypeModel branchType);

        /// <summary>
        /// Downloads the repository archive of the branch.
        /// </summary>
        Task GetRepositoryArchive(BranchTypeModel branchType, string downloadFilePath, ProgressObserver observer = null);
    }
}
