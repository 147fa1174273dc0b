/*
 * Exercises RimWorldService against a throwaway folder tree from TestApplicationService, with each
 * test building its own ConfigurationService and service pair and disposing the tree at the end.
 * The tests pin down three behaviours: the running check matches the configured executable's whole
 * path, the version is read from a game assembly beside the executable, and the cleanup removes
 * only per-mod settings files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ElroTro.Services;
using Xunit;

namespace ElroTro.Tests
{
    public class RimWorldServiceTests
    {
        [Fact]
        public void GetIsRimWorldRunning_IsTrueOnlyWhileTheConfiguredExecutableRuns()
        {
            using (var applicationService = new TestApplicationService())
            {
                var configurationService = new ConfigurationService(applicationService);
                var rimWorldService = new RimWorldService(applicationService, configurationService);
                var configuration = configurationService.Configuration;
                var runningPath = Path.Combine(applicationService.RootDirectoryPath, "RimWorldWin64.exe");
                var otherPath = Path.Combine(applicationService.RootDirectoryPath, "Other", "RimWorldWin64.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(otherPath));
                // Copies of the sleep binary give a real process whose executable path is the
                // configured one; this needs a host with /bin/sleep.
                File.Copy("/bin/sleep", runningPath);
                File.Copy("/bin/sleep", otherPath);

                // The 30-second argument keeps the process alive well past the assertions, and
                // UseShellExecute false starts the copied file directly.
                using (var game = Process.Start(new ProcessStartInfo(runningPath, "30") { UseShellExecute = false }))
                {
                    configuration.RimWorldExecutablePath = runningPath;
                    // As the launcher waits for the game, the process is given time to show.
                    Assert.True(SpinWait.SpinUntil(() => rimWorldService.GetIsRimWorldRunning(configuration), 5000));

                    // Same file name in another folder, so a false here shows the check compares
                    // the whole path, not just the process name.
                    configuration.RimWorldExecutablePath = otherPath;
                    Assert.False(rimWorldService.GetIsRimWorldRunning(configuration));

                    game.Kill();
                    // Waiting for exit makes sure the process is gone before the final check,
                    // which would otherwise race the kill.
                    game.WaitForExit();
                }

                configuration.RimWorldExecutablePath = runningPath;
                Assert.False(rimWorldService.GetIsRimWorldRunning(configuration));
            }
        }

        [Fact]
        public void GetRimWorldVersion_GivesMajorMinorOfTheGameAssemblyOrNullWithoutIt()
        {
            using (var applicationService = new TestApplicationService())
            {
                var configurationService = new ConfigurationService(applicationService);
                var rimWorldService = new RimWorldService(applicationService, configurationService);
                // Only the path is set and the executable is never created, so the version lookup
                // depends on the folders beside it.
                configurationService.Configuration.RimWorldExecutablePath = Path.Combine(applicationService.RootDirectoryPath, "RimWorldWin64.exe");

                // Nothing exists under the data folder yet, so null is expected rather than an
                // exception.
                Assert.Null(rimWorldService.GetRimWorldVersion(configurationService.Configuration));

                // The test assembly's own product version, 1.5.3, is set in the project file.
                var managedDirectoryPath = Path.Combine(applicationService.RootDirectoryPath, "RimWorldWin64_Data", "Managed");
                Directory.CreateDirectory(managedDirectoryPath);
                // The data folder is the executable's name plus _Data, and the third version part
                // is dropped, so 1.5.3 gives "1.5".
                File.Copy(typeof(RimWorldServiceTests).Assembly.Location, Path.Combine(managedDirectoryPath, "Assembly-CSharp.dll"));

                Assert.Equal("1.5", rimWorldService.GetRimWorldVersion(configurationService.Configuration));
            }
        }

        [Fact]
        public void DeleteModsConfigs_DeletesOnlyTheModSettingsFiles()
        {
            using (var applicationService = new TestApplicationService())
            {
                var configurationService = new ConfigurationService(applicationService);
                // Two per-mod settings files sit beside ModsConfig.xml and Prefs.xml, which must
                // survive the cleanup.
                foreach (var name in new[] { "Mod_a_Settings.xml", "Mod_b_Settings.xml", "ModsConfig.xml", "Prefs.xml" })
                    File.WriteAllText(Path.Combine(applicationService.RimWorldModsConfigDirectoryPath, name), "<x />");

                new RimWorldService(applicationService, configurationService).DeleteModsConfigs();

                // Sorting by name makes the comparison independent of the order Directory.GetFiles
                // returns.
                Assert.Equal(new[] { "ModsConfig.xml", "Prefs.xml" },
                             Array.ConvertAll(Directory.GetFiles(applicationService.RimWorldModsConfigDirectoryPath), Path.GetFileName).OrderBy(name => name));
            }
        }
    }
}
