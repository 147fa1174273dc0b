using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ElroTro.Models;
using ElroTro.Services;
using Xunit;

namespace ElroTro.Tests
{
    /// <summary>
    /// The jobs that check for and download modpack updates, on the GitHub stand-in.
    /// </summary>
    [Collection(nameof(GitHubStandIn))]
    public class GitHubServiceTests
    {
        [Fact]
        public async Task GetHardcoreSKVersion_GivesMajorMinorOfAThreePartVersionLine()
        {
            using (var applicationService = new TestApplicationService())
            using (var gitHub = new GitHubStandIn(applicationService.RootDirectoryPath))
            {
                // Only a line of the form "Version a.b.c" counts, and it gives "1.4". The
                // development branch's two-part "Version 1.5" gives null.
                gitHub.Commit(GitHubStandIn.RepositoryName, "master", "version.txt", "Version 1.4.2\nsecond line");
                gitHub.Commit(GitHubStandIn.RepositoryName, "development", "version.txt", "Version 1.5");
                var gitHubService = new GitHubService(applicationService);

                Assert.Equal("1.4", await gitHubService.GetHardcoreSKVersion(BranchTypeModel.Stable));
                Assert.Null(await gitHubService.GetHardcoreSKVersion(BranchTypeModel.Development));

                // A new commit on master replaces the file with a bare "1.4.2" that lacks the
                // word. The branch head is read again, so the result turns to null.
                gitHub.Commit(GitHubStandIn.RepositoryName, "master", "version.txt", "1.4.2");
                Assert.Null(await gitHubService.GetHardcoreSKVersion(BranchTypeModel.Stable));
            }
        }

        [Fact]
        public async Task GetLastCommitInfo_GivesTheHeadOfEachBranch()
        {
            using (var applicationService = new TestApplicationService())
            using (var gitHub = new GitHubStandIn(applicationService.RootDirectoryPath))
            {
                var master = gitHub.Commit(GitHubStandIn.RepositoryName, "master", "version.txt", "Version 1.4.2");
                var development = gitHub.Commit(GitHubStandIn.RepositoryName, "development", "version.txt", "Version 1.5.0");
                var gitHubService = new GitHubService(applicationService);

                Assert.Equal(master, (await gitHubService.GetLastCommitInfo(BranchTypeModel.Stable)).Sha);
                Assert.Equal(development, (await gitHubService.GetLastCommitInfo(BranchTypeModel.Development)).Sha);
                // The service leaves the process no broken protocol to fall back to.
                Assert.Equal((SecurityProtocolType)0, ServicePointManager.SecurityProtocol & (SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11));
            }
        }

        [Fact]
        public async Task GetRepositoryArchive_WritesTheBranchZipballWithItsShaAsComment()
        {
            using (var applicationService = new TestApplicationService())
            using (var gitHub = new GitHubStandIn(applicationService.RootDirectoryPath))
            {
                // The branch committed last is the checked out one, the repository's default.
                var development = gitHub.Commit(GitHubStandIn.RepositoryName, "development", "version.txt", "Version 1.5.0");
                // master is created from development's head, so it holds version.txt too. Only
                // master gets the About.xml, so only the stable zipball contains it.
                var master = gitHub.Commit(GitHubStandIn.RepositoryName, "master", "Mods/A/About/About.xml", "<ModMetaData />");
                var gitHubService = new GitHubService(applicationService);
                var archiveService = new ArchiveService();
                // A concurrent queue is used because the observer may report from another thread.
                var reports = new ConcurrentQueue<double>();
                var observer = new ProgressObserver((o, value) => reports.Enqueue(value));
                var stablePath = applicationService.GetDownloadFilePath("stable.zip");
                var developmentPath = applicationService.GetDownloadFilePath("development.zip");

                await gitHubService.GetRepositoryArchive(BranchTypeModel.Stable, stablePath, observer);
                // No observer is passed here, so progress reporting is optional.
                await gitHubService.GetRepositoryArchive(BranchTypeModel.Development, developmentPath);

                using (var stream = File.OpenRead(stablePath))
                {
                    // The stable file's comment must equal master's head SHA, tying the archive to
                    // the commit it came from.
                    Assert.Equal(master, archiveService.GetZipFileComment(stream));
                    using (var archive = new ZipArchive(stream))
                        Assert.Contains(archive.Entries, entry => entry.FullName.EndsWith("/Mods/A/About/About.xml"));
                }
                using (var stream = File.OpenRead(developmentPath))
                    Assert.Equal(development, archiveService.GetZipFileComment(stream));
                // Waits up to five seconds for at least one progress report, since reports may
                // arrive after the download's task has finished.
                Assert.True(SpinWait.SpinUntil(() => reports.Any(), 5000));
            }
        }
    }
}
