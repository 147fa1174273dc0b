/*
 * Installs the mod repository into the folder that holds the RimWorld executable, either from a
 * freshly downloaded GitHub archive or from a local zip. Both paths run the same tail in the same
 * order. They unpack through the archive service, optionally overwrite RimWorld's ModsConfig.xml
 * with the archive's copy and apply the forced include and exclude lists, run an optional
 * post-install program, then record the installed version and SHA and write the configuration.
 * Because the configuration is written last, an exception in any earlier step leaves the previous
 * version recorded.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using ElroTro.Models;

namespace ElroTro.Services
{
    /// <summary>
    /// Installer service which is handling the process of hardcore sk repository archive unpacking.
    /// </summary>
    internal class InstallerService : IInstallerService
    {
        /// <summary>
        /// Initializes new instance.
        /// </summary>
        /// <param name="applicationService">Application service. Must be specified.</param>
        /// <param name="configurationService">Configuration service. Must be specified.</param>
        /// <param name="gitHubService">GitHub service. Must be specified.</param>
        /// <param name="archiveService">Archive service. Must be specified.</param>
        /// <param name="modsConfigService">ModsConfig service. Must be specified.</param>
        public InstallerService(
            IApplicationService applicationService,
            IConfigurationService configurationService,
            IGitHubService gitHubService,
            IArchiveService archiveService,
            IModsConfigService modsConfigService)
        {
            // Every dependency is checked here, so later methods use the fields without null
            // checks.
            m_applicationService = applicationService ?? throw new ArgumentNullException(nameof(applicationService));
            m_configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
            m_gitHubService = gitHubService ?? throw new ArgumentNullException(nameof(gitHubService));
            m_archiveService = archiveService ?? throw new ArgumentNullException(nameof(archiveService));
            m_modsConfigService = modsConfigService ?? throw new ArgumentNullException(nameof(modsConfigService));
        }

        /// <summary>
        /// Installs hardcore sk online.
        /// </summary>
        /// <param name="lastCommit">Last commit. Must be not null.</param>
        /// <param name="downloadObserver">Download progress. Can be null.</param>
        /// <param name="unzipObserver">Unzip progress. Can be null.</param>
        public async Task InstallOnline(LastCommitInfo lastCommit, ProgressObserver downloadObserver, ProgressObserver unzipObserver)
        {
            // Arguments check.
            if (lastCommit == null)
                throw new ArgumentNullException(nameof(lastCommit));

            // The same configuration object is read here and changed in step 5 just before it is
            // written.
            var cfg = m_configurationService.Configuration;
            
            // The file name is built from the commit's UTC timestamp down to the second, with dots
            // between the date parts and between the time parts. One commit therefore always maps
            // to the same file name, which is what lets a leftover download be detected below.
            var archiveName = string.Format("VALLELOR-{0:yyyy.MM.dd-HH.mm.ss}.zip", lastCommit.CommitUtcDateTime);
            var downloadFilePath = m_applicationService.GetDownloadFilePath(archiveName);
            
            // The install target is the directory containing the RimWorld executable itself, not a
            // Mods subfolder.
            var unpackDirectoryPath = m_applicationService.GetParentDirectory(cfg.RimWorldExecutablePath);

            m_trace.Info("Download Path=" + downloadFilePath);
            m_trace.Info("Install Path=" + unpackDirectoryPath);

            var redownload = true;

            // An existing archive for the same commit triggers a Yes/No prompt: Yes reuses it and
            // skips the download, while No downloads again and overwrites it.
            if (File.Exists(downloadFilePath))
                redownload = InfoBox.ShowQuestion(LocalizableStrings.DetectedAlreadyDownloadedVersionMessage) == MessageBoxResult.No;

            if (redownload)
            {
                // Step 1: Download.
                m_trace.Info("Step 1: Download.");
                // The branch comes from the configuration, not from lastCommit, which only
                // supplies the file name and the recorded version and SHA.
                await m_gitHubService.GetRepositoryArchive(m_configurationService.Configuration.SelectedBranch, downloadFilePath, downloadObserver);
            }

            // Step 2: Unpack.
            m_trace.Info("Step 2: Unpack.");
            await m_archiveService.Unpack(downloadFilePath, unpackDirectoryPath, unzipObserver);

            // Step 3: Delete downloaded archive.
            m_trace.Info("Step 3: Delete downloaded archive.");
            // The archive is deleted whether it was downloaded now or reused, so a later install
            // of the same commit downloads again. If unpacking throws, this line is not reached
            // and the archive stays for reuse.
            File.Delete(downloadFilePath);

            // Step 4: Update ModsConfig.xml
            if (cfg.UpdateModsConfig)
            {
                m_trace.Info("Step 4: Update ModsConfig.");
                // Runs only after unpacking, because it reads the ModsConfig.xml that the archive
                // just placed in the install folder.
                UpdateModsConfig(unpackDirectoryPath);
            }

            // Awaited after ModsConfig is updated and before the configuration is saved, so the
            // recorded version is written only once the returned task has finished.
            await PerformPostInstallAction();

            // Step 5: Update configuration.
            m_trace.Info("Step 5: Update configuration.");
            cfg.LastInstalledVersion = lastCommit.Version;
            cfg.LastInstalledVersionSha = lastCommit.Sha;
            m_configurationService.WriteConfiguration();
        }

        /// <summary>
        /// Installs hardcore sk offline.
        /// </summary>
        /// <param name="archivePath">Local archive path. Must be not null nor empty.</param>
        /// <param name="unzipObserver">Unzip progress.</param>
        public async Task<LastCommitInfo> InstallOffline(string archivePath, ProgressObserver unzipObserver)
        {
            // Arguments check.
            if (string.IsNullOrEmpty(archivePath))
                throw new ArgumentNullException(nameof(archivePath));

            var cfg = m_configurationService.Configuration;

            var unpackDirectoryPath = m_applicationService.GetParentDirectory(cfg.RimWorldExecutablePath);

            m_trace.Info("Install Path=" + unpackDirectoryPath);

            // Step 1: Unpack.
            m_trace.Info("Step 1: Unpack.");

            string zipComment ;
            using (var fs = File.Open(archivePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The archive's zip comment is taken as the commit SHA. Without one, the
                // previously installed SHA is kept, and if that is empty too the literal "Invalid"
                // is recorded.
                zipComment = m_archiveService.GetZipFileComment(fs) ?? cfg.LastInstalledVersionSha;

                if (string.IsNullOrEmpty(zipComment))
                    zipComment = "Invalid";

                // The same read-only, read-shared stream is first inspected for its comment and
                // then unpacked, so the comment is read before unpacking starts.
                await m_archiveService.Unpack(fs, unpackDirectoryPath, unzipObserver);
            }

            // Step 2: Update ModsConfig.xml
            if (cfg.UpdateModsConfig)
            {
                m_trace.Info("Step 2: Update ModsConfig.");
                UpdateModsConfig(unpackDirectoryPath);
            }

            await PerformPostInstallAction();

            // Step 3: Update configuration.
            m_trace.Info("Step 3: Update configuration.");

            // The current UTC time is used as the commit time, because the local archive supplies
            // only a SHA.
            var lastCommit = new LastCommitInfo(DateTime.UtcNow, zipComment);

            cfg.LastInstalledVersion = lastCommit.Version;
            cfg.LastInstalledVersionSha = lastCommit.Sha;
            
            m_configurationService.WriteConfiguration();

            // The same info that was written to the configuration is returned.
            return lastCommit;
        }

        /// <summary>
        /// Opens archive selection dialog and returns selected path.
        /// </summary>
        /// <returns>Returns selected archive path or null, if archive was not selected.</returns>
        public string SelectUpdateArchiveLocation()
        {
            using (var fileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "VALLELOR repository archive|*.zip",
                Title = "Select the location of VALLELOR Repository Archive"
            })
            {
                // Returns null when the dialog is cancelled or closed; the filter offers only .zip
                // files.
                return fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK ? null : fileDialog.FileName;
            }
        }

        
        /// <summary>
        /// Does nothing when the unpacked tree has no ModsConfig.xml at its root. Otherwise the
        /// archive's file replaces RimWorld's own copy, overwriting it, and the forced include and
        /// exclude lists are applied to that copy, not to the unpacked original.
        /// </summary>
        private void UpdateModsConfig(string unpackDirectoryPath)
        {
            var modsConfigFilePath = Path.Combine(unpackDirectoryPath, ApplicationService.ModsConfigFileName);
            if (!File.Exists(modsConfigFilePath))
                return;

            // Copy ModsConfig.xml from release archive to RimWorld home (replace existed file).
            var rimWorldModsConfigHome = Path.GetDirectoryName(m_applicationService.RimWorldModsConfigFilePath);
            // The RimWorld config directory is ensured before File.Copy writes into it.
            m_applicationService.EnsureDirectory(rimWorldModsConfigHome);
            File.Copy(modsConfigFilePath, m_applicationService.RimWorldModsConfigFilePath, true);

            // Modify copied file mods list.
            m_modsConfigService.Modify(
                m_applicationService.RimWorldModsConfigFilePath, 
                m_configurationService.Configuration.ForceIncludeMods, 
                m_configurationService.Configuration.ForceExcludeMods);
        }

        /// <summary>
        /// Returns an already completed task when no post-install program is set or its file does
        /// not exist, so callers can always await the result.
        /// </summary>
        private Task PerformPostInstallAction()
        {
            var cfg = m_configurationService.Configuration;

            if (string.IsNullOrEmpty(cfg.PostInstallExecutablePath))
                return Task.FromResult(0);

            if(!m_applicationService.FileExists(cfg.PostInstallExecutablePath))
                return Task.FromResult(0);

            return m_applicationService.Run(cfg.PostInstallExecutablePath, cfg.PostInstallExecutableArguments);
        }


        private readonly IApplicationService m_applicationService;
        private readonly IConfigurationService m_configurationService;
        private readonly IGitHubService m_gitHubService;
        private readonly IArchiveService m_archiveService;
        private readonly IModsConfigService m_modsConfigService;
        
        private readonly Trace m_trace = new Trace("InstallerService");
    }
}
