/*
 * Drives the startup screen that checks for an update and then either closes or downloads,
 * extracts and restarts. WindowLoaded asks IAutoUpdaterService for an update, and with none, or on
 * any exception, the screen closes with result true. With an update, it first calls Restart(true)
 * and closes with false when the entry assembly sits under a "Program Files" path and the process
 * lacks the Administrator role. Otherwise it downloads while showing progress in Text, extracts,
 * closes with false and calls Restart(false).
 */
using System;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElroTro.Services;

namespace ElroTro.ViewModels
{
    internal sealed class InitializationViewModel : Screen
    {
        private readonly IAutoUpdaterService m_autoUpdaterService;
        private readonly Trace m_trace = new Trace("InitializationViewModel");
        private string m_text = "";
        #region Properties

        /// <summary>
        /// Bound status message; the setter raises change notification so each progress step
        /// reaches the view.
        /// </summary>
        public string Text
        {
            get => m_text;
            set
            {
                m_text = value;
                NotifyOfPropertyChange(() => Text);
            }
        }

        #endregion
        #region Constructors

        public InitializationViewModel(IAutoUpdaterService autoUpdaterService)
        {
            m_autoUpdaterService = autoUpdaterService;

            Text = "Initializing...";
        }

        #endregion
        #region Methods
        public async void WindowLoaded()
        {
            try
            {
                var (needUpdate, version, downloadUrl) = await m_autoUpdaterService.CheckUpdatesAsync();

                if (needUpdate)
                {
                    m_trace.Info("Found new version: {0}", version);

                    string appPath = Assembly.GetEntryAssembly().Location;
                    // Only installs under a Program Files path are checked for elevation; other
                    // locations go straight to downloading.
                    if (appPath.Contains("Program Files"))
                    {
                        bool isElevated;
                        using (var identity = WindowsIdentity.GetCurrent())
                        {
                            var principal = new WindowsPrincipal(identity);
                            isElevated = principal.IsInRole(WindowsBuiltInRole.Administrator);
                        }

                        if (!isElevated)
                        {
                            m_autoUpdaterService.Restart(true);

                            await TryCloseAsync(false);
                            return;
                        }
                    }

                    m_trace.Info("Updating launcher to version: {0}", version);

                    Text = "Downloading\nupdate 0%...";

                    // The callback rewrites Text for every reported percent, so 42 shows
                    // "Downloading", a line break, then "update 42%...".
                    string filePath = await m_autoUpdaterService.DownloadAsync(version, downloadUrl, percent =>
                    {
                        Text = $"Downloading\nupdate {percent}%...";
                    });

                    Text = "Extracting...";

                    // Extract runs as a separate task, so the awaiting caller is not blocked while
                    // it works.
                    await Task.Factory.StartNew(() =>
                    {
                        m_autoUpdaterService.Extract(filePath);
                    });

                    Text = "Restarting...";

                    // The window is closed before Restart(false) is called.
                    await TryCloseAsync(false);

                    m_autoUpdaterService.Restart(false);
                }
                else
                    await TryCloseAsync(true);
            }
            catch (Exception ex)
            {
                m_trace.ErrorException("Error at checking updates", ex);

                await TryCloseAsync(true);
            }
        }


        #endregion
    }
}
