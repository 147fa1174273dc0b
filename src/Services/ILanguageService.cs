using System.Collections.Generic;
using System.Globalization;
using ElroTro.Localization;

namespace ElroTro.Services
{
    /// <summary>
    /// Language service. Used to manage localization.
    /// </summary>
    internal interface ILanguageService
    {
        /// <summary>
        /// Registered language dictionaries.
        /// </summary>
        Dictionary<CultureInfo, LanguageDictionary> RegisteredDictionaries { get; }

        /// <summary>
        /// Sets current language by culture name.
        /// </summary>
        void SetLanguage(string cultureName);

        /// <summary>
        /// Sets current language by dictionary.
        /// </summary>
        void SetLanguage(LanguageDictionary dictionary);
    }
}
