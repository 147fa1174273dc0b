/*
 * Backs the options dialog. When its view attaches, InitializeControls copies the shared
 * configuration into bindable properties. DoneButton later copies every property back, writes the
 * configuration and closes with a true result. Some edits take effect before that: the executable
 * location setter writes into the in-memory configuration, a language choice is applied at once,
 * and ClearLatestVersionInfo nulls the stored version fields, so these changes stay in memory even
 * when CloseWindow closes without saving.
 */
using Caliburn.Micro;
using ElroTro.Localization;
using ElroTro.Models;
using ElroTro.Services;
using ElroTro.Views;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElroTro.ViewModels
{
  internal class OptionsViewModel : Screen
  {
    private readonly IWindowManager m_windowManager;
    private readonly IConfigurationService m_configurationService;
    private readonly ILanguageService m_languageService;
    private readonly IRimWorldService m_rimWorldService;
    /// <summary>
    /// Assigned in InitializeControls. The UpdateModsConfig and CheckRimWorldVersion setters
    /// dereference it, so those properties can only be set once the view is attached.
    /// </summary>
    private OptionsView m_view = null;

    private string m_rimWorldExecutableLocation;
    private bool m_updateModsConfig;
    private bool m_checkRimWorldVersion;
    private bool m_launchGameViaSteam;
    private bool m_closeLauncherAfterGameStartup;
    private bool m_checkUpdatesOnStartup;
    private LanguageDictionary m_selectedLanguage;
    private bool m_checkLauncherUpdatesOnStartup;
    private BranchTypeModel m_selectedBranch;

    public OptionsViewModel(IWindowManager windowManager,
      IConfigurationService configurationService,
      ILanguageService languageService,
      IRimWorldService rimWorldService)
    {
      m_windowManager = windowManager;
      m_languageService = languageService;
      m_rimWorldService = rimWorldService;
      m_configurationService = configurationService;

      Languages = m_languageService.RegisteredDictionaries.Values;
      Branches = new BranchTypeModel[] { BranchTypeModel.Stable, BranchTypeModel.Development };

      // Loading waits for view attachment because some setters that InitializeControls calls need
      // the view.
      ViewAttached += (s, e) => InitializeControls();
    }

    public IEnumerable<LanguageDictionary> Languages { get; set; }
    public LanguageDictionary SelectedLanguage
    {
      get => m_selectedLanguage;
      set
      {
        m_selectedLanguage = value;
        NotifyOfPropertyChange(() => SelectedLanguage);

        // A null selection is stored but leaves the active language as it was. This happens, for
        // example, when no registered dictionary matches the configured culture.
        if (m_selectedLanguage == null)
          return;

        m_languageService.SetLanguage(m_selectedLanguage);
      }
    }

    public IEnumerable<BranchTypeModel> Branches { get; set; }
    public BranchTypeModel SelectedBranch
    {
      get => m_selectedBranch;
      set
      {
        m_selectedBranch = value;
        NotifyOfPropertyChange(() => SelectedBranch);
      }
    }

    public string RimWorldExecutableLocation
    {
      get => m_rimWorldExecutableLocation;
      set
      {
        // The chained assignment also stores the path in the in-memory configuration. A picked
        // path is therefore kept there even if the dialog is then closed with CloseWindow.
        m_rimWorldExecutableLocation = m_configurationService.Configuration.RimWorldExecutablePath = value;
        NotifyOfPropertyChange(() => RimWorldExecutableLocation);
      }
    }

    public bool UpdateModsConfig
    {
      get => m_updateModsConfig;
      set
      {
        m_updateModsConfig = value;
        NotifyOfPropertyChange(() => UpdateModsConfig);
        // The warning appears when the option is off: false makes IsUpdateModsConfigWarningVisible
        // true.
        m_view.IsUpdateModsConfigWarningVisible = !value;
      }
    }

    public bool CheckRimWorldVersion
    {
      get => m_checkRimWorldVersion;
      set
      {
        m_checkRimWorldVersion = value;
        NotifyOfPropertyChange(() => CheckRimWorldVersion);
        m_view.IsCheckRimWorldVersionWarningVisible = !value;
      }
    }

    public bool LaunchGameViaSteam
    {
      get => m_launchGameViaSteam;
      set
      {
        m_launchGameViaSteam = value;
        NotifyOfPropertyChange(() => LaunchGameViaSteam);
      }
    }

    public bool CloseLauncherAfterGameStartup
    {
      get => m_closeLauncherAfterGameStartup;
      set
      {
        m_closeLauncherAfterGameStartup = value;
        NotifyOfPropertyChange(() => CloseLauncherAfterGameStartup);
      }
    }

    public bool CheckUpdatesOnStartup
    {
      get => m_checkUpdatesOnStartup;
      set
      {
        m_checkUpdatesOnStartup = value;
        NotifyOfPropertyChange(() => CheckUpdatesOnStartup);
      }
    }

    public bool CheckLauncherUpdatesOnStartup
    {
      get => m_checkLauncherUpdatesOnStartup;
      set
      {
        m_checkLauncherUpdatesOnStartup = value;
        NotifyOfPropertyChange(() => CheckLauncherUpdatesOnStartup);
      }
    }

    public async void CloseWindow()
    {
      // Closes with a false result, so the main page's OptionsButton skips its refresh. Nothing is
      // written here.
      await TryCloseAsync(false);
    }

    public void SelectExecutableLocation()
    {
      var fileName = m_rimWorldService.SelectRimWorldLocation();

      // An empty result means the picker was cancelled, and the current path is kept.
      if (string.IsNullOrEmpty(fileName))
        return;

      RimWorldExecutableLocation = fileName;
    }

    public async void SetupModConfigUpdate()
    {
      var postInstallSetupViewModel = IoC.Get<PostInstallSetupViewModel>();

      // Dims the options window while the modal setup dialog is open. The finally restores full
      // opacity even if showing the dialog throws.
      m_view.Opacity = 0.6;

      try
      {
        await m_windowManager.ShowDialogAsync(postInstallSetupViewModel);
      }
      finally
      {
        m_view.Opacity = 1;
      }
    }

    public void ClearLatestVersionInfo()
    {
      // Only the in-memory values change here; they are written when DoneButton calls
      // WriteConfiguration. With the stored sha null, the main page's next update check treats any
      // non-null remote sha as new.
      m_configurationService.Configuration.LastInstalledVersion = null;
      m_configurationService.Configuration.LastInstalledVersionSha = null;
    }

    public void DeleteModsConfigs()
    {
      m_rimWorldService.DeleteModsConfigs();
      InfoBox.Show(LocalizableStrings.ModsConfigsDeletedMessage);
    }

    public async void DoneButton()
    {
      var configuration = m_configurationService.Configuration;

      configuration.RimWorldExecutablePath = RimWorldExecutableLocation;
      configuration.UpdateModsConfig = UpdateModsConfig;
      configuration.CheckRimWorldVersion = CheckRimWorldVersion;
      configuration.CheckUpdatesOnStartup = CheckUpdatesOnStartup;
      configuration.SelectedBranch = SelectedBranch;
      configuration.LaunchGameViaSteam = LaunchGameViaSteam;
      configuration.CloseLauncherAfterGameStartup = CloseLauncherAfterGameStartup;
      configuration.CheckLauncherUpdatesOnStartup = CheckLauncherUpdatesOnStartup;
      configuration.Language = SelectedLanguage?.Culture.Name;

      // Persists every field set above, as well as in-memory changes made earlier by
      // ClearLatestVersionInfo or the post-install setup dialog.
      m_configurationService.WriteConfiguration();

      await TryCloseAsync(true);
    }

    private void InitializeControls()
    {
      m_view = GetView() as OptionsView;
      if (m_view == null)
        throw new InvalidOperationException("Something went wrong");

      var cfg = m_configurationService.Configuration;

      // m_view must be assigned before these lines because two setters update it. Each value goes
      // through its setter, so change notifications fire, and the path is written back to the
      // configuration unchanged.
      RimWorldExecutableLocation = cfg.RimWorldExecutablePath;
      UpdateModsConfig = cfg.UpdateModsConfig;
      CheckRimWorldVersion = cfg.CheckRimWorldVersion;
      CheckUpdatesOnStartup = cfg.CheckUpdatesOnStartup;
      SelectedBranch = cfg.SelectedBranch;
      // Matches by culture name. With no match, SelectedLanguage becomes null and the current
      // language is left unchanged.
      SelectedLanguage = Languages.FirstOrDefault(x => x.Culture.Name == cfg.Language);
      LaunchGameViaSteam = cfg.LaunchGameViaSteam;
      CloseLauncherAfterGameStartup = cfg.CloseLauncherAfterGameStartup;
      CheckLauncherUpdatesOnStartup = cfg.CheckLauncherUpdatesOnStartup;
    }
  }
}
