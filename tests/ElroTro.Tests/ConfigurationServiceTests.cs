/*
 * Checks that ConfigurationService round-trips its settings through the configuration file. It
 * also checks that a file with missing or truncated elements falls back to default values. Each
 * test works in its own TestApplicationService, disposed at the end, so the file path is not
 * shared between tests.
 */
using System.IO;
using ElroTro.Models;
using ElroTro.Services;
using Xunit;

namespace ElroTro.Tests
{
    public class ConfigurationServiceTests
    {
        [Fact]
        public void WriteConfiguration_IsReadBackByANewService()
        {
            using (var applicationService = new TestApplicationService())
            {
                var configurationService = new ConfigurationService(applicationService);
                var configuration = configurationService.Configuration;
                configuration.RimWorldExecutablePath = @"C:\Games\RimWorld\RimWorldWin64.exe";
                configuration.UpdateModsConfig = false;
                configuration.LaunchGameViaSteam = false;
                configuration.CloseLauncherAfterGameStartup = true;
                configuration.CheckUpdatesOnStartup = true;
                configuration.Language = "ru-RU";
                configuration.SelectedBranch = BranchTypeModel.Development;
                configuration.LastInstalledVersionSha = "0123456789abcdef";
                configuration.ForceIncludeMods.Add("a.mod");

                configurationService.WriteConfiguration();
                // A second service reads the file afresh, so the assertions test what was written
                // rather than the object still in memory.
                var read = new ConfigurationService(applicationService).Configuration;

                Assert.Equal(configuration.RimWorldExecutablePath, read.RimWorldExecutablePath);
                Assert.False(read.UpdateModsConfig);
                Assert.False(read.LaunchGameViaSteam);
                Assert.True(read.CloseLauncherAfterGameStartup);
                Assert.True(read.CheckUpdatesOnStartup);
                // CheckRimWorldVersion was never set, so this asserts that its default comes back
                // as true.
                Assert.True(read.CheckRimWorldVersion);
                Assert.Equal("ru-RU", read.Language);
                Assert.Equal(BranchTypeModel.Development, read.SelectedBranch);
                Assert.Equal("0123456789abcdef", read.LastInstalledVersionSha);
                Assert.Equal(new[] { "a.mod" }, read.ForceIncludeMods);
                // Only the list that was filled comes back filled; the other is read as empty, not
                // null.
                Assert.Empty(read.ForceExcludeMods);
            }
        }

        /// <summary>
        /// The first case gives only the executable path. The second is cut off in the middle of an
        /// element, and every setting, the path included, must still come back with its default,
        /// the path as null.
        /// </summary>
        [Theory]
        [InlineData("<?xml version=\"1.0\"?>\n<Configuration>\n  <RimWorldExecutablePath>game.exe</RimWorldExecutablePath>\n</Configuration>", "game.exe")]
        [InlineData("<?xml version=\"1.0\"?>\n<Configuration>\n  <UpdateModsConfig>fa", null)]
        public void ReadConfiguration_GivesTheDefaultsForAbsentOrDamagedElements(string content, string expectedExecutablePath)
        {
            using (var applicationService = new TestApplicationService())
            {
                // The file is written before the service is created, so the service finds it when
                // it loads.
                File.WriteAllText(applicationService.ConfigurationFilePath, content);

                var configuration = new ConfigurationService(applicationService).Configuration;

                Assert.Equal(expectedExecutablePath, configuration.RimWorldExecutablePath);
                Assert.True(configuration.UpdateModsConfig);
                Assert.True(configuration.CheckRimWorldVersion);
                Assert.True(configuration.LaunchGameViaSteam);
                Assert.True(configuration.CheckLauncherUpdatesOnStartup);
                Assert.False(configuration.CloseLauncherAfterGameStartup);
                Assert.Equal("en-US", configuration.Language);
                Assert.Equal(BranchTypeModel.Stable, configuration.SelectedBranch);
                Assert.Empty(configuration.ForceIncludeMods);
                Assert.Empty(configuration.ForceExcludeMods);
            }
        }
    }
}
