/*
 * Starts the Caliburn.Micro application. Configure registers the services as singletons and the
 * view models per request in one SimpleContainer. The GetInstance, GetAllInstances and BuildUp
 * overrides send all Caliburn resolution, IoC.Get included, through that container. OnStartup
 * reads the configuration first, then either shows the initialization dialog before the main
 * window or opens the main window directly.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Caliburn.Micro;
using ElroTro.Localization;
using ElroTro.Services;
using ElroTro.ViewModels;

namespace ElroTro
{
    public class Bootstrapper : BootstrapperBase
    {
        private SimpleContainer m_container;

        /// <summary>
        /// Passing true makes the base class attach to the WPF Application, so OnStartup runs. The
        /// exception handler is hooked before Initialize, so failures during container setup are
        /// reported too.
        /// </summary>
        public Bootstrapper() : base(true)
        {
            AppDomain.CurrentDomain.UnhandledException += Services.Trace.Instance.CurrentDomain_UnhandledExceptionHandler;

            Initialize();
        }

        protected override void Configure()
        {
            m_container = new SimpleContainer();

            m_container.Singleton<IWindowManager, WindowManager>();
            m_container.Singleton<IEventAggregator, EventAggregator>();

            m_container.Singleton<IApplicationService, ApplicationService>();
            m_container.Singleton<ILanguageService, LanguageService>();
            m_container.Singleton<IConfigurationService, ConfigurationService>();
            m_container.Singleton<IRimWorldService, RimWorldService>();
            m_container.Singleton<IModsConfigService, ModsConfigService>();
            m_container.Singleton<IGitHubService, GitHubService>();
            m_container.Singleton<IArchiveService, ArchiveService>();
            m_container.Singleton<IInstallerService, InstallerService>();
            m_container.Singleton<IAutoUpdaterService, AutoUpdaterService>();

            m_container.PerRequest<InitializationViewModel>();
            m_container.PerRequest<MainViewModel>();
            m_container.PerRequest<ViewModels.Pages.WelcomePageViewModel>();
            m_container.PerRequest<ViewModels.Pages.MainPageViewModel>();
            m_container.PerRequest<OptionsViewModel>();
            m_container.PerRequest<PostInstallSetupViewModel>();
        }

        protected override async void OnStartup(object sender, StartupEventArgs e)
        {
            IConfigurationService configurationService = IoC.Get<IConfigurationService>();
            // The configuration must be read before the update-check flag below is consulted.
            configurationService.ReadConfiguration();

            if (configurationService.Configuration.CheckLauncherUpdatesOnStartup)
            {
                // OnExplicitShutdown keeps the application alive when the dialog closes, since no
                // other window exists yet. The normal mode comes back only after the main window
                // is shown.
                Application.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                // Only a dialog result of true goes on to the main window; false or null shuts the
                // application down.
                if (await IoC.Get<IWindowManager>().ShowDialogAsync(IoC.Get<InitializationViewModel>()) == true)
                {
                    await DisplayRootViewFor<MainViewModel>();
                    Application.ShutdownMode = ShutdownMode.OnLastWindowClose;
                }
                else
                {
                    Application.Shutdown();
                }
            }
            else
            {
                await DisplayRootViewFor<MainViewModel>();
            }
        }

        protected override object GetInstance(Type service, string key)
        {
            return m_container.GetInstance(service, key);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return m_container.GetAllInstances(service);
        }

        protected override void BuildUp(object instance)
        {
            m_container.BuildUp(instance);
        }
    }
}
