/*
 * Drives the main launcher page: it checks for updates, installs them online or from a chosen
 * archive, starts the game and opens the options dialog. When the view attaches, it either runs
 * CheckUpdatesButton or marks the view Ready, then shows the branch and version.
 * CheckUpdatesButton stores the remote commit info in m_lastCommitInfo, and InstallUpdatesButton
 * installs that commit. ManualInstallUpdateButton replaces it with what the offline install
 * returns. Installer progress arrives through two ProgressObserver instances whose handlers drive
 * the view's progress bar and message.
 */
using Caliburn.Micro;
using ElroTro.Localization;
using ElroTro.Models;
using ElroTro.Services;
using ElroTro.Views.Pages;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace ElroTro.ViewModels.Pages
{
  internal sealed class MainPageViewModel : Screen
  {
    private readonly IWindowManager m_windowManager;
    private readonly IEventAggregator m_eventAggregator;
    private readonly IApplicationService m_applicationService;
    private readonly IConfigurationService m_configurationService;
    private readonly IRimWorldService m_rimWorldService;
    private readonly IGitHubService m_gitHubService;
    private readonly IInstallerService m_installerService;
    /// <summary>
    /// Download progress carries a byte count when the observer is indeterminate and a percentage
    /// otherwise. Unzip progress is always treated as a percentage.
    /// </summary>
    private readonly ProgressObserver m_downloadObserver;
    private readonly ProgressObserver m_unzipObserver;
    /// <summary>
    /// Set by CheckUpdatesButton or ManualInstallUpdateButton, and passed to InstallOnline by
    /// InstallUpdatesButton.
    /// </summary>
    private LastCommitInfo m_lastCommitInfo;
    private string m_currentVersion;
    private string m_installationMessage;
    private string m_informationMessage;
    private int m_installationProgressBar;
    private MainPageView m_view;

    private string m_selectedBranch;

    public MainPageViewModel(IWindowManager windowManager,
      IEventAggregator eventAggregator,
      IApplicationService applicationService,
      IConfigurationService configurationService,
      IRimWorldService rimWorldService,
      IGitHubService gitHubService,
      IInstallerService installerService)
    {
      m_windowManager = windowManager
        ?? throw new ArgumentNullException(nameof(windowManager));

      m_eventAggregator = eventAggregator
        ?? throw new ArgumentNullException(nameof(eventAggregator));

      m_applicationService = applicationService
        ?? throw new ArgumentNullException(nameof(applicationService));

      m_configurationService = configurationService
        ?? throw new ArgumentNullException(nameof(configurationService));

      m_rimWorldService = rimWorldService
        ?? throw new ArgumentNullException(nameof(rimWorldService));

      m_gitHubService = gitHubService
        ?? throw new ArgumentNullException(nameof(gitHubService));

      m_installerService = installerService
        ?? throw new ArgumentNullException(nameof(installerService));

      m_downloadObserver = new ProgressObserver(DownloadProgressHandler);
      m_unzipObserver = new ProgressObserver(UnzipProgressHandler);

      AppNameWithVersion = $"VALLELOR Launcher v{m_applicationService.ApplicationVersion}";

      ViewAttached += async (s, e) =>
      {
        m_view = GetView() as MainPageView;
        if (m_view == null)
          throw new InvalidOperationException("Something went wrong");

        // CheckUpdatesButton sets the view state itself, so Ready is set only when the startup
        // check is skipped.
        if (m_configurationService.Configuration.CheckUpdatesOnStartup)
          await CheckUpdatesButton();
        else
          m_view.SetViewState(MainPageView.MainViewStates.Ready);

        // Runs after the awaited check has finished.
        SetCurrentBranchAndVersion();
      };

      // Rebuilds the text on any language change, because CurrentVersion is made from localized
      // strings.
      LanguageContext.Instance.PropertyChanged += (s, e) => SetCurrentBranchAndVersion();
    }

    public string AppNameWithVersion { get; set; }
    public string CurrentVersion
    {
      get => m_currentVersion;
      set
      {
        m_currentVersion = value;
        NotifyOfPropertyChange(() => CurrentVersion);
      }
    }
    public string SelectedBranch
    {
      get => m_selectedBranch;
      set
      {
        m_selectedBranch = value;
        NotifyOfPropertyChange(() => SelectedBranch);
      }
    }
    public string InformationMessage
    {
      get => m_informationMessage;
      set
      {
        m_informationMessage = value;
        NotifyOfPropertyChange(() => InformationMessage);
      }
    }
    public string InstallationMessage
    {
      get => m_installationMessage;
      set
      {
        m_installationMessage = value;
        NotifyOfPropertyChange(() => InstallationMessage);
      }
    }
    public int InstallationProgressBar
    {
      get => m_installationProgressBar;
      set
      {
        m_installationProgressBar = value;
        NotifyOfPropertyChange(() => InstallationProgressBar);
      }
    }

    public async void OptionsButton()
    {
      var optionsViewModel = IoC.Get<OptionsViewModel>();
      var x = await m_windowManager.ShowDialogAsync(optionsViewModel);

      // Only a true result, produced by the options DoneButton, refreshes the branch and version
      // text.
      if (!x.HasValue || !x.Value)
        return;

      SetCurrentBranchAndVersion();
    }

    public async void PlayButton()
    {
      var cfg = m_configurationService.Configuration;

      // An invalid game configuration sends the user back to the welcome page instead of starting
      // the game.
      if (!m_applicationService.IsGameConfigurationValid(cfg))
      {
        await m_eventAggregator.PublishOnUIThreadAsync(ActivePage.Welcome);
      }
      else if (cfg.CloseLauncherAfterGameStartup)
      {
        InformationMessage = LocalizableStrings.StartingRimWorldMessage;
        m_view.SetViewState(MainPageView.MainViewStates.Running);

        RunGame();
        // WaitForGame polls for about ten seconds. If the game is seen running, the whole launcher
        // shuts down; otherwise an error message is shown and the launcher stays open.
        if (await WaitForGame())
        {
          Application.Current.Shutdown();
        }
        else
        {
          InformationMessage = LocalizableStrings.CouldNotStartRimWorldMessage;
          m_view.SetViewState(MainPageView.MainViewStates.NoUpdates);
        }
      }
      else
      {
        // Without the close option, the game is started with no waiting and no change of view
        // state.
        RunGame();
      }
    }

    public async Task CheckUpdatesButton()
    {
      m_view.SetViewState(MainPageView.MainViewStates.CheckingUpdates);
      InformationMessage = LocalizableStrings.CheckingForUpdatesMessage;

      var cfg = m_configurationService.Configuration;

      try
      {
        // The version gate is optional. If either version is null, the gate passes and the update
        // lookup continues.
        if (cfg.CheckRimWorldVersion)
        {
          var localVersion = m_rimWorldService.GetRimWorldVersion(cfg);
          var remoteVersion = await m_gitHubService.GetHardcoreSKVersion(cfg.SelectedBranch);
          // The comparison ignores case, so two values that differ only in letter case count as
          // equal.
          if (localVersion != null && remoteVersion != null && !string.Equals(localVersion, remoteVersion, StringComparison.OrdinalIgnoreCase))
          {
            InformationMessage = string.Format(LocalizableStrings.RimWorldIsNotSuitableMessage, remoteVersion, localVersion);
            m_view.SetViewState(MainPageView.MainViewStates.NoUpdates);
            return;
          }
        }

        m_lastCommitInfo = await m_gitHubService.GetLastCommitInfo(cfg.SelectedBranch);
      }
      catch (Exception ex)
      {
        // Any exception from reading the local version or from either remote call ends the check.
        // It shows a failure message and the NoUpdates state; the exception is only traced.
        Trace.Instance.Info(ex, "Check for updates failed");
        InformationMessage = LocalizableStrings.CheckForUpdatesFailedMessage;
        m_view.SetViewState(MainPageView.MainViewStates.NoUpdates);
        return;
      }

      // Any difference in sha offers an update. This includes a stored sha that
      // ClearLatestVersionInfo set to null.
      if (m_lastCommitInfo.Sha != cfg.LastInstalledVersionSha)
      {
        m_view.SetViewState(MainPageView.MainViewStates.MayUpdate);
        InformationMessage = string.Format(LocalizableStrings.NewVersionAvailableMessage, m_lastCommitInfo.Version);
      }
      else
      {
        InformationMessage = LocalizableStrings.YouHaveLatestVersionMessage;
        m_view.SetViewState(MainPageView.MainViewStates.NoUpdates);
      }
    }

    public async Task InstallUpdatesButton()
    {
      // Installing is refused while the game is running.
      if (m_rimWorldService.GetIsRimWorldRunning(m_configurationService.Configuration))
      {
        InfoBox.Show(LocalizableStrings.RimWorldIsRunningMessage);
        return;
      }

      InstallationProgressBar = 0;
      InstallationMessage = LocalizableStrings.PreparingToDownloadMessage;
      // The bar stays indeterminate until the first progress callback switches it off.
      m_view.InstallationProgressBar.IsIndeterminate = true;
      m_view.SetViewState(MainPageView.MainViewStates.InstallingUpdates);

      try
      {
        // Installs the commit found by the most recent update check.
        await m_installerService.InstallOnline(m_lastCommitInfo, m_downloadObserver, m_unzipObserver);
        SetCurrentBranchAndVersion();
        m_view.SetViewState(MainPageView.MainViewStates.NoUpdates);
        InformationMessage = LocalizableStrings.UpdatesInstalledMessage;
      }
      catch (Exception ex)
      {
        Trace.Instance.Warn(ex, "Update failed.");
        m_view.SetViewState(MainPageView.MainViewStates.InstallationFailed);
        InformationMessage = LocalizableStrings.UpdateFailedMessage;
      }
    }

    public async Task ManualInstallUpdateButton()
    {
      if (m_rimWorldService.GetIsRimWorldRunning(m_configurationService.Configuration))
      {
        InfoBox.Show(LocalizableStrings.RimWorldIsRunningMessage);
        return;
      }

      var archivePath = m_installerService.SelectUpdateArchiveLocation();

      // An empty path means the file picker was cancelled.
      if (string.IsNullOrEmpty(archivePath))
        return;

      InstallationProgressBar = 0;
      m_view.InstallationProgressBar.IsIndeterminate = true;
      m_view.SetViewState(MainPageView.MainViewStates.InstallingUpdates);

      try
      {
        // The offline install returns the commit info it installed, which replaces the one from
        // the last online check.
        m_lastCommitInfo = await m_installerService.InstallOffline(archivePath, m_unzipObserver);
        SetCurrentBranchAndVersion();
        m_view.SetViewState(MainPageView.MainViewStates.NoUpdates);
        InformationMessage = LocalizableStrings.UpdatesInstalledMessage;
      }
      catch (Exception ex)
      {
        Trace.Instance.Warn(ex, "Update failed.");
        m_view.SetViewState(MainPageView.MainViewStates.InstallationFailed);
        InformationMessage = LocalizableStrings.UpdateFailedMessage;
      }
    }

    public void OpenLog()
    {
      // Does nothing when no log file exists yet.
      if (!m_applicationService.FileExists(m_applicationService.LogFilePath))
        return;

      m_applicationService.Run(m_applicationService.LogFilePath);
    }

    private void SetCurrentBranchAndVersion()
    {
      SelectedBranch = m_configurationService.Configuration.SelectedBranch.ToString();
      // If LastInstalledVersion is empty, this shows the localized Version word followed by the
      // NotAvailable text.
      CurrentVersion = LocalizableStrings.Version + " " + (string.IsNullOrEmpty(m_configurationService.Configuration.LastInstalledVersion) ? LocalizableStrings.NotAvailable : m_configurationService.Configuration.LastInstalledVersion);
    }

    private void RunGame()
    {
      var cfg = m_configurationService.Configuration;
      // With LaunchGameViaSteam set, the service's RimWorldSteamUri is run; otherwise the
      // configured executable path is run.
      m_applicationService.Run(cfg.LaunchGameViaSteam
        ? m_rimWorldService.RimWorldSteamUri
        : cfg.RimWorldExecutablePath);
    }

    private async Task<bool> WaitForGame()
    {
      // Polls every 250 ms. timeLeft runs 10000, 9750 and so on down to 0, giving 41 checks with a
      // delay after each, about 10.25 seconds before it returns false.
      for (int timeLeft = 10000; timeLeft >= 0; timeLeft -= 250)
      {
        if (m_rimWorldService.GetIsRimWorldRunning(m_configurationService.Configuration))
          return true;

        await Task.Delay(250);
      }

      return false;
    }

    private void UnzipProgressHandler(ProgressObserver observer, double value)
    {
      // Clamps the value to 0–100 and shows one decimal place; for example, 104.2 becomes 100.
      var progress = Math.Max(0, Math.Min(100, value));

      m_view.InstallationProgressBar.IsIndeterminate = false;
      m_view.InstallationProgressBar.Value = progress;
      InstallationMessage = string.Format(LocalizableStrings.InstallingHardCoreSKMessage, progress.ToString("F1"));
    }

    private void DownloadProgressHandler(ProgressObserver observer, double value)
    {
      // In indeterminate mode the value is a byte count, so it is shown as a readable size rather
      // than a percentage.
      if (observer.IsIndeterminate)
      {
        m_view.InstallationProgressBar.IsIndeterminate = true;
        InstallationMessage = string.Format(LocalizableStrings.DownloadingHardCoreSKBytesMessage, HumanizeSize(value));
      }
      else
      {
        var progress = Math.Max(0, Math.Min(100, value));

        m_view.InstallationProgressBar.IsIndeterminate = false;
        m_view.InstallationProgressBar.Value = progress;
        InstallationMessage = string.Format(LocalizableStrings.DownloadingHardCoreSKPercentsMessage, progress.ToString("F1"));
      }
    }

    /// <summary>
    /// The thresholds are strict: 1024 gives 1024.0B, 1536 gives 1.5Kb, and 3145728 gives 3.0Mb.
    /// </summary>
    static string HumanizeSize(double size)
    {
      var sizeInString = "B";

      double s;
      if (size > 1024 * 1024)
      {
        s = size / (1024d * 1024d);
        sizeInString = "Mb";
      }
      else if (size > 1024)
      {
        s = size / 1024d;
        sizeInString = "Kb";
      }
      else
        s = size;

      return $"{s:F1}{sizeInString}";
    }
  }
}
