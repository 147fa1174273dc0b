using System;
using System.IO;
using System.Threading.Tasks;
using ElroTro.Services;
using Xunit;

namespace ElroTro.Tests
{
    /// <summary>
    /// The launcher's own update, on the GitHub stand-in.
    /// </summary>
    [Collection(nameof(GitHubStandIn))]
    public class AutoUpdaterServiceTests
    {
        [Fact]
        public async Task Update_DownloadsTheNewerReleaseAndExtractsItOverTheLauncher()
        {
            using (var applicationService = new TestApplicationService())
            using (var gitHub = new GitHubStandIn(applicationService.RootDirectoryPath))
            {
                gitHub.Commit(GitHubStandIn.LauncherRepositoryName, "master", "ElroTro.exe", "new launcher");
                gitHub.Commit(GitHubStandIn.LauncherRepositoryName, "master", "Languages/en-US.xml", "new language");
                gitHub.Tag(GitHubStandIn.LauncherRepositoryName, "1.0.1");
                gitHub.Tag(GitHubStandIn.LauncherRepositoryName, "1.0.0.5");
                var working = applicationService.WorkingDirectoryPath;
                // Five files exist before the update. Two of them are replaced by the release; the
                // other three are not in the repository and must stay as they were.
                foreach (var name in new[] { "ElroTro.exe", "Languages/en-US.xml", "config.xml", "unins000.exe", "unins000.dat" })
                    File.WriteAllText(Path.Combine(working, name), "old " + name);
                var autoUpdaterService = new AutoUpdaterService(applicationService, new GitHubService(applicationService));
                // Starts at -1 so the final check proves the callback was called and ended at 100.
                int progress = -1;

                var (isAvailable, lastVersion, url) = await autoUpdaterService.CheckUpdatesAsync();
                var zipPath = await autoUpdaterService.DownloadAsync(lastVersion, url, percent => progress = percent);
                autoUpdaterService.Extract(zipPath);

                Assert.True(isAvailable);
                Assert.Equal(new Version(1, 0, 1), lastVersion);
                Assert.Equal(gitHub.Prefix + $"repos/{GitHubStandIn.RepositoryOwner}/{GitHubStandIn.LauncherRepositoryName}/zipball/1.0.1", url);
                Assert.Equal(applicationService.DownloadsDirectoryPath, Path.GetDirectoryName(zipPath));
                Assert.Equal(100, progress);
                Assert.Equal("new launcher", File.ReadAllText(Path.Combine(working, "ElroTro.exe")));
                Assert.Equal("new language", File.ReadAllText(Path.Combine(working, "Languages", "en-US.xml")));
                // Replaced files are first copied into a "backup" folder under the working folder,
                // keeping their relative paths.
                Assert.Equal("old ElroTro.exe", File.ReadAllText(Path.Combine(working, "backup", "ElroTro.exe")));
                Assert.Equal("old Languages/en-US.xml", File.ReadAllText(Path.Combine(working, "backup", "Languages", "en-US.xml")));
                // config.xml and the uninstaller files are not in the release, so they keep their
                // old content.
                foreach (var name in new[] { "config.xml", "unins000.exe", "unins000.dat" })
                    Assert.Equal("old " + name, File.ReadAllText(Path.Combine(working, name)));
            }
        }

        [Fact]
        public async Task CheckUpdatesAsync_SaysNoneWhenTheNewestTagIsOlder()
        {
            using (var applicationService = new TestApplicationService { ApplicationVersion = new Version(1, 2, 0, 0) })
            using (var gitHub = new GitHubStandIn(applicationService.RootDirectoryPath))
            {
                gitHub.Commit(GitHubStandIn.LauncherRepositoryName, "master", "ElroTro.exe", "launcher");
                gitHub.Tag(GitHubStandIn.LauncherRepositoryName, "1.1.9");

                var (isAvailable, lastVersion, _) = await new AutoUpdaterService(applicationService, new GitHubService(applicationService)).CheckUpdatesAsync();

                Assert.False(isAvailable);
                Assert.Equal(new Version(1, 1, 9), lastVersion);
            }
        }
    }
}
