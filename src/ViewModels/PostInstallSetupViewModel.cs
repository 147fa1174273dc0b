/*
 * Backs the post-install setup dialog, which the options screen opens modally. It edits lists of
 * mods to force include or exclude, plus an executable and its arguments. The constructor loads
 * the lists from the configuration as multi-line text. DoneButton splits the text back into lists,
 * stores everything in the in-memory configuration and closes with a true result. It never writes
 * the configuration itself; the values are persisted only when the options DoneButton later calls
 * WriteConfiguration.
 */
using Caliburn.Micro;
using ElroTro.Services;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ElroTro.ViewModels
{
  /// <summary>
  /// Screen is fully qualified because System.Windows.Forms, imported for OpenFileDialog, also
  /// defines a Screen type.
  /// </summary>
  internal class PostInstallSetupViewModel : Caliburn.Micro.Screen
  {
    private readonly IApplicationService m_applicationService;
    private readonly IConfigurationService m_configurationService;
    private readonly IRimWorldService m_rimWorldService;

    private string m_forceIncludeMods;
    private string m_forceExcludeMods;
    private string m_executablePath;
    private string m_executableArguments;

    public PostInstallSetupViewModel(IApplicationService applicationService,
      IConfigurationService configurationService,
      IRimWorldService rimWorldService)
    {
      m_applicationService = applicationService
        ?? throw new ArgumentNullException(nameof(applicationService));

      m_configurationService = configurationService
        ?? throw new ArgumentNullException(nameof(configurationService));

      m_rimWorldService = rimWorldService
        ?? throw new ArgumentNullException(nameof(rimWorldService));

      PopulateIncludeMods();

      PopulateExcludeMods();

      ExecutablePath = m_configurationService.Configuration.PostInstallExecutablePath;
      ExecutableArguments = m_configurationService.Configuration.PostInstallExecutableArguments;
    }

    public string ForceIncludeMods
    {
      get => m_forceIncludeMods;
      set
      {
        m_forceIncludeMods = value;
        NotifyOfPropertyChange(() => ForceIncludeMods);
      }
    }

    public string ForceExcludeMods
    {
      get => m_forceExcludeMods;
      set
      {
        m_forceExcludeMods = value;
        NotifyOfPropertyChange(() => ForceExcludeMods);
      }
    }

    public string ExecutablePath
    {
      get => m_executablePath;
      set
      {
        m_executablePath = value;
        NotifyOfPropertyChange(() => ExecutablePath);
      }
    }

    public string ExecutableArguments
    {
      get => m_executableArguments;
      set
      {
        m_executableArguments = value;
        NotifyOfPropertyChange(() => ExecutableArguments);
      }
    }

    public void OpenModsDirectory1()
    {
      var path = m_rimWorldService.RimWorldModsDirectoryPath;

      // If no mods directory path is known, nothing is opened.
      if (string.IsNullOrEmpty(path))
        return;

      try
      {
        m_applicationService.Run(path);
      }
      catch (Exception ex)
      {
        // A failure to open is shown to the user with the full exception text instead of being
        // thrown further.
        InfoBox.Show("Unable to open mods directory.\n\n" + ex);
      }
    }

    /// <summary>
    /// A second entry point for the same action as OpenModsDirectory1.
    /// </summary>
    public void OpenModsDirectory2() => OpenModsDirectory1();

    public void SelectExecutableLocation()
    {
      using (var ofd = new OpenFileDialog()
      {
        Filter = "Executable or Batch file|*.exe;*.bat",
        Title = "Select executable or batch file"
      })
      {

        // Cancelling the dialog keeps the current path.
        if (ofd.ShowDialog() != DialogResult.OK)
          return;

        ExecutablePath = ofd.FileName;
      }
    }

    public async void DoneButton()
    {
      // Each line of text, as split by SplitByLines, becomes one entry in the list.
      m_configurationService.Configuration.ForceIncludeMods = new List<string>(ForceIncludeMods.SplitByLines());
      m_configurationService.Configuration.ForceExcludeMods = new List<string>(ForceExcludeMods.SplitByLines());
      m_configurationService.Configuration.PostInstallExecutablePath = ExecutablePath;
      m_configurationService.Configuration.PostInstallExecutableArguments = ExecutableArguments;

      await TryCloseAsync(true);
    }

    private void PopulateIncludeMods()
      => ForceIncludeMods = m_configurationService.Configuration.ForceIncludeMods.JoinLines();

    private void PopulateExcludeMods()
      => ForceExcludeMods = m_configurationService.Configuration.ForceExcludeMods.JoinLines();
  }
}
