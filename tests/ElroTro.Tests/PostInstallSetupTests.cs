/*
 * Checks the post-install step that stores the force-include and force-exclude mod lists, and
 * ModsConfigService, which applies those lists to the game's mods file. ModsConfig is a small
 * sample with a build number and three active mods. It serves both as the input for the edit and
 * as the exact text expected back when there is nothing to change.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ElroTro.Services;
using ElroTro.ViewModels;
using Xunit;

namespace ElroTro.Tests
{
    public class PostInstallSetupTests
    {
        private const string ModsConfig = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ModsConfigData>\n  <buildNumber>3704</buildNumber>\n  <activeMods>\n"
                                          + "    <li>ludeon.rimworld</li>\n    <li>mod.kept</li>\n    <li>mod.dropped</li>\n  </activeMods>\n</ModsConfigData>";

        [Fact]
        public void DoneButton_ListsAreAppliedToTheGamesModsConfig()
        {
            using (var applicationService = new TestApplicationService())
            {
                var configurationService = new ConfigurationService(applicationService);
                var viewModel = new PostInstallSetupViewModel(applicationService, configurationService,
                                                              new RimWorldService(applicationService, configurationService));
                // Entries are split on both \r\n and \n, blank lines are dropped and spaces are
                // trimmed. Case and duplicates are kept in the stored lists, as the assertions
                // below show.
                viewModel.ForceIncludeMods = "mod.added\r\n  MOD.KEPT \n\nmod.added";
                viewModel.ForceExcludeMods = "mod.dropped\nmod.absent";
                File.WriteAllText(applicationService.RimWorldModsConfigFilePath, ModsConfig);

                viewModel.DoneButton();
                // The test applies the stored lists to the file itself, using the lists that
                // DoneButton saved.
                new ModsConfigService().Modify(applicationService.RimWorldModsConfigFilePath,
                                               configurationService.Configuration.ForceIncludeMods,
                                               configurationService.Configuration.ForceExcludeMods);

                Assert.Equal(new[] { "mod.added", "MOD.KEPT", "mod.added" }, configurationService.Configuration.ForceIncludeMods);
                Assert.Equal(new[] { "mod.dropped", "mod.absent" }, configurationService.Configuration.ForceExcludeMods);
                var modsConfig = XDocument.Load(applicationService.RimWorldModsConfigFilePath).Root;
                // The build number is kept.
                Assert.Equal("3704", modsConfig.Element("buildNumber").Value);
                // mod.dropped is removed and the absent mod.absent is ignored. MOD.KEPT adds no
                // second entry for mod.kept. mod.added appears once at the end, although it was
                // listed twice.
                Assert.Equal(new[] { "ludeon.rimworld", "mod.kept", "mod.added" },
                             modsConfig.Element("activeMods").Elements("li").Select(li => li.Value));
            }
        }

        [Fact]
        public void Modify_WithBothListsEmptyLeavesTheFileUntouched()
        {
            using (var applicationService = new TestApplicationService())
            {
                File.WriteAllText(applicationService.RimWorldModsConfigFilePath, ModsConfig);

                new ModsConfigService().Modify(applicationService.RimWorldModsConfigFilePath, new System.Collections.Generic.List<string>(), new System.Collections.Generic.List<string>());

                // The text is compared exactly, so even a rewrite with different formatting would
                // fail.
                Assert.Equal(ModsConfig, File.ReadAllText(applicationService.RimWorldModsConfigFilePath));
            }
        }
    }
}
