using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ElroTro.Models;

namespace ElroTro.Services
{
    /// <summary>
    /// RimWorld service.
    /// </summary>
    internal class RimWorldService : IRimWorldService
    {
        /// <summary>
        /// RimWorld run uri for steam.
        /// </summary>
        public string RimWorldSteamUri { get; } = "steam://rungameid/294100";

        /// <summary>
        /// Initializes new instance.
        /// </summary>
        /// <param name="applicationService">Application service. Must be specified.</param>
        /// <param name="configurationService">Configuration service. Must be specified.</param>
        public RimWorldService(IApplicationService applicationService, IConfigurationService configurationService)
        {
            m_applicationService = applicationService ?? throw new ArgumentNullException(nameof(applicationService));
            m_configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
        }


        /// <summary>
        /// RimWorld mods directory path.
        /// </summary>
        public string RimWorldModsDirectoryPath
        {
            // Empty while no executable path is configured. Otherwise this is the Mods folder next
            // to the executable.
            get => string.IsNullOrEmpty(m_configurationService.Configuration.RimWorldExecutablePath)
                    ? string.Empty
                    : Path.Combine(m_applicationService.GetParentDirectory(m_configurationService.Configuration.RimWorldExecutablePath), ModsDirectoryName);
        }


        /// <summary>
        /// Opens RimWorld executable selection dialog and returns selected path.
        /// </summary>
        /// <returns>Returns selected executable path or null, if executable was not selected.</returns>
        public string SelectRimWorldLocation()
        {
            using(var fileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = RimWorldExecutableFilter,
                Title = RimWorldExecutableDesc
            })
            {
                return fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK
                           ? fileDialog.FileName
                           : null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the game process is running or not, *based* on the configuration.
        /// </summary>
        /// <param name="configuration">The launcher configuration. Must be not null.</param>
        /// <returns>Returns a value indicating whether the game process is running or not.</returns>
        /// <exception cref="ArgumentNullException">The <paramref name="configuration"/> is <see langword="null"/>.</exception>
        public bool GetIsRimWorldRunning(ConfigurationModel configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            try
            {
                // Find all possible processes
                var procs = Process.GetProcesses().Where(x => x.ProcessName.IndexOf(RimWorldExecutableNameWithoutExt, StringComparison.OrdinalIgnoreCase) != -1).ToArray();

                // Check in each of the corresponding RimWorld processes
                return procs.Length > 0 && procs.Any(x =>
                {
                    // A process whose main module can't be read is not taken for the game; the others are still checked.
                    try
                    {
                        // Reading MainModule can throw for processes this one may not inspect.
                        return string.Equals(x.MainModule.FileName, configuration.RimWorldExecutablePath, StringComparison.OrdinalIgnoreCase);
                    }
                    catch (Exception e)
                    {
                        m_trace.Warn(e, "Get RimWorld running state failed.");
                        return false;
                    }
                });
            }
            catch (Exception e)
            {
                m_trace.Warn(e, "Get RimWorld running state failed.");
                return false;
            }
        }

        /// <summary>
        /// Gets RimWorld current version.
        /// </summary>
        /// <param name="configuration">Launcher configuration. Must not be null.</param>
        /// <returns>Returns RimWorld current version or null, if version can't be get.</returns>
        public string GetRimWorldVersion(ConfigurationModel configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            try
            {
                // For an executable named RimWorldWin.exe, this points at
                // RimWorldWin_Data\Managed\Assembly-CSharp.dll in the same folder.
                var appDataPath = Path.Combine(m_applicationService.GetParentDirectory(configuration.RimWorldExecutablePath), Path.GetFileNameWithoutExtension(configuration.RimWorldExecutablePath) + DataDirectorySuffix);
                var assemblyCSharpPath = Path.Combine(appDataPath, AssemblyCSharpRelativePath);

                if (!m_applicationService.FileExists(assemblyCSharpPath))
                    return null;

                var v = FileVersionInfo.GetVersionInfo(assemblyCSharpPath);

                // Only the product major and minor parts are kept. For example, major 1 and minor
                // 2 give "1.2".
                return $"{v.ProductMajorPart}.{v.ProductMinorPart}";
            }
            catch (Exception e)
            {
                m_trace.Warn(e, "Get local RimWorld version failed.");
                return null;
            }
        }


        /// <summary>
        /// Deletes RimWorld mod configs.
        /// </summary>
        public void DeleteModsConfigs()
        {
            // A failure to delete one file is logged, and the remaining files are still tried.
            // Directory.GetFiles itself is not guarded.
            foreach (var file in Directory.GetFiles(m_applicationService.RimWorldModsConfigDirectoryPath, ModConfigSearchPattern))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    m_trace.Error($"Unable to delete file '{file}'. {e}");
                }
            }
        }


        #region Constants

        private const string RimWorldExecutableNameWithoutExt = "RimWorldWin";

        private const string RimWorldExecutableFilter = "RimWorld executable|" + RimWorldExecutableNameWithoutExt + "*.exe";
        private const string RimWorldExecutableDesc = "Select the location of RimWorld";

        private const string ModsDirectoryName = "Mods";

        private const string ModConfigSearchPattern = "Mod_*.xml";

        private const string DataDirectorySuffix = "_Data";

        private const string AssemblyCSharpRelativePath = @"Managed\Assembly-CSharp.dll";

        #endregion


        private readonly IApplicationService m_applicationService;
        private readonly IConfigurationService m_configurationService;
        
        private readonly Trace m_trace = new Trace("RimWorldService");
    }
}
