/*
 * Backs the first-run page, where a language is chosen and the game executable is located.
 * Choosing a language applies it at once. Picking an executable saves the path and the language,
 * writes the configuration and publishes ActivePage.Main to switch pages.
 */
using Caliburn.Micro;
using ElroTro.Localization;
using ElroTro.Models;
using ElroTro.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElroTro.ViewModels.Pages
{
  internal class WelcomePageViewModel : Screen
  {
    private readonly IEventAggregator m_eventAggregator;
    private readonly IConfigurationService m_configurationService;
    private readonly ILanguageService m_languageService;
    private readonly IRimWorldService m_rimWorldService;

    private LanguageDictionary m_selectedLanguage;

    public WelcomePageViewModel(IEventAggregator eventAggregator,
      IConfigurationService configurationService,
      ILanguageService languageService,
      IRimWorldService rimWorldService)
    {
      m_eventAggregator = eventAggregator
        ?? throw new ArgumentNullException(nameof(eventAggregator));

      m_configurationService = configurationService
        ?? throw new ArgumentNullException(nameof(configurationService));

      m_languageService = languageService
        ?? throw new ArgumentNullException(nameof(languageService));

      m_rimWorldService = rimWorldService
        ?? throw new ArgumentNullException(nameof(rimWorldService));

      Languages = m_languageService.RegisteredDictionaries.Values;

      // Preselects the configured language, and the setter applies it. With no match, the
      // selection stays null and the language is unchanged.
      SelectedLanguage = Languages.FirstOrDefault(x => x.Culture.Name == m_configurationService.Configuration.Language);
    }

    public IEnumerable<LanguageDictionary> Languages { get; set; }
    public LanguageDictionary SelectedLanguage
    {
      get => m_selectedLanguage;
      set
      {
        m_selectedLanguage = value;
        NotifyOfPropertyChange(() => SelectedLanguage);

        if (m_selectedLanguage == null)
          return;

        m_languageService.SetLanguage(m_selectedLanguage);
      }
    }

    public async void SelectRimWorldLocationButton()
    {
      var fileName = m_rimWorldService.SelectRimWorldLocation();

      // A cancelled picker leaves both the configuration and the page unchanged.
      if (string.IsNullOrEmpty(fileName))
        return;

      m_configurationService.Configuration.RimWorldExecutablePath = fileName;
      m_configurationService.Configuration.Language = SelectedLanguage?.Culture.Name;

      // The configuration is persisted before the switch to the main page.
      m_configurationService.WriteConfiguration();

      await m_eventAggregator.PublishOnUIThreadAsync(ActivePage.Main);
    }
  }
}
