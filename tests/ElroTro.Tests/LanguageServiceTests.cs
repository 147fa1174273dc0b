/*
 * Tests LanguageService with the language files shipped beside the test binaries, which the
 * constructor copies into the test's languages folder. Switching among those files must change
 * LocalizableStrings. Every shipped file must translate every key with the same {n} placeholders
 * as the default text. A malformed file must be skipped. xUnit creates a new instance for each
 * test, so every test gets fresh folders, and Dispose puts the shared LanguageContext back to the
 * null dictionary.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ElroTro.Localization;
using ElroTro.Models;
using ElroTro.Services;
using Xunit;

namespace ElroTro.Tests
{
    /// <summary>
    /// One class, so that no two tests switch the launcher's one language at a time.
    /// </summary>
    public sealed class LanguageServiceTests : IDisposable
    {
        private readonly TestApplicationService m_applicationService = new TestApplicationService();

        public LanguageServiceTests()
        {
            foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages"), "*.xml"))
                File.Copy(file, Path.Combine(m_applicationService.LanguagesDirectoryPath, Path.GetFileName(file)));
        }

        public void Dispose()
        {
            // LanguageContext.Instance is shared by the whole process. Without this reset, the
            // last language set here would carry over into later code.
            LanguageContext.Instance.Dictionary = LanguageDictionary.NullDictionary;
            m_applicationService.Dispose();
        }

        [Fact]
        public void SetLanguage_SwitchesLocalizableStringsBetweenTheShippedLanguages()
        {
            var languageService = new LanguageService(m_applicationService);

            // Exactly the two shipped cultures are expected. Sorting makes the check independent
            // of the order in which they were registered.
            Assert.Equal(new[] { "en-US", "ru-RU" }, languageService.RegisteredDictionaries.Keys.Select(culture => culture.Name).OrderBy(name => name));

            languageService.SetLanguage("ru-RU");
            Assert.Equal("Версия", LocalizableStrings.Version);
            Assert.Equal("Проверка обновлений...", LocalizableStrings.CheckingForUpdatesMessage);

            languageService.SetLanguage("en-US");
            Assert.Equal("Version", LocalizableStrings.Version);
            Assert.Equal("English", LanguageContext.Instance.Dictionary.Name);

            languageService.SetLanguage("ru-RU");
            // An unregistered culture sets the null dictionary, not the previous Russian one, so
            // strings show their default text again.
            languageService.SetLanguage("de-DE");
            Assert.Equal("Version", LocalizableStrings.Version);
            Assert.Same(LanguageDictionary.NullDictionary, LanguageContext.Instance.Dictionary);
        }

        [Fact]
        public void ShippedLanguages_HoldEveryKeyWithTheDefaultsPlaceholders()
        {
            var languageService = new LanguageService(m_applicationService);
            // Each public static property of LocalizableStrings is taken as a key. Its current
            // value is the default text whose placeholders every translation must match.
            var keys = typeof(LocalizableStrings).GetProperties(BindingFlags.Public | BindingFlags.Static);

            foreach (var key in keys)
            {
                var defaultPlaceholders = Placeholders((string)key.GetValue(null));
                foreach (var dictionary in languageService.RegisteredDictionaries.Values)
                {
                    // The null fallback makes a missing key come back as null instead of as some
                    // default.
                    var text = dictionary.Translate<string>(key.Name, null);
                    Assert.True(text != null, $"{dictionary.Culture.Name} lacks {key.Name}");
                    // The placeholder lists are compared after sorting. For example, a default of
                    // "{1} of {0}" gives ["{0}", "{1}"]. A translation may reorder the
                    // placeholders but may not add or drop one.
                    Assert.Equal(defaultPlaceholders, Placeholders(text));
                }
            }
        }

        [Fact]
        public void Initialize_SkipsAFileThatLacksAnObligatoryAttribute()
        {
            // This file sits next to the two shipped ones. The count stays two only if it is
            // rejected.
            File.WriteAllText(Path.Combine(m_applicationService.LanguagesDirectoryPath, "broken.xml"),
                              "<Localization Name=\"Broken\"><String Key=\"Version\" Value=\"x\" /></Localization>");

            var languageService = new LanguageService(m_applicationService);

            Assert.Equal(2, languageService.RegisteredDictionaries.Count);
            Assert.DoesNotContain(languageService.RegisteredDictionaries.Values, dictionary => dictionary.Name == "Broken");
        }

        /// <summary>
        /// \{\d\} matches single-digit placeholders such as {0} only.
        /// </summary>
        private static string[] Placeholders(string text) => Regex.Matches(text, @"\{\d\}").Cast<Match>().Select(match => match.Value).OrderBy(value => value).ToArray();
    }
}
