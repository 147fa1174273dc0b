/*
 * Shell window that holds two pages, welcome and main, and keeps one of them active at a time. The
 * constructor subscribes to the event aggregator, resolves both page view models from IoC,
 * registers them as conductor items and applies the configured language. On load it shows the main
 * page when the stored configuration passes IsGameConfigurationValid, and the welcome page
 * otherwise. Later ActivePage messages switch between the two.
 */
using Caliburn.Micro;
using ElroTro.Models;
using ElroTro.Services;
using ElroTro.ViewModels.Pages;
using System.Threading;
using System.Threading.Tasks;

namespace ElroTro.ViewModels
{
    internal sealed class MainViewModel : Conductor<object>.Collection.OneActive, IHandle<ActivePage>
    {
        private readonly IApplicationService m_applicationService;
        private readonly IConfigurationService m_configurationService;
        private readonly WelcomePageViewModel m_welcomePageViewModel;
        private readonly MainPageViewModel m_mainPageViewModel;
        #region Constructors
        public MainViewModel(IEventAggregator eventAggregator,
            IApplicationService applicationService,
            IConfigurationService configurationService,
            ILanguageService languageService)
        {
            // Subscribing here lets ActivePage messages published anywhere switch pages, with the
            // handler running on the publishing thread.
            eventAggregator.SubscribeOnPublishedThread(this);

            m_applicationService = applicationService;
            m_configurationService = configurationService;

            m_welcomePageViewModel = IoC.Get<WelcomePageViewModel>();
            m_mainPageViewModel = IoC.Get<MainPageViewModel>();

            // Both pages are added up front, so activating one later only changes which item is
            // active.
            Items.AddRange(new object[] { m_welcomePageViewModel, m_mainPageViewModel });

            languageService.SetLanguage(m_configurationService.Configuration.Language);
        }
        #endregion
        #region Methods

        public Task WindowLoaded()
        {
            return ActivateItemAsync(m_applicationService.IsGameConfigurationValid(m_configurationService.Configuration) ?
                m_mainPageViewModel : m_welcomePageViewModel);
        }

        /// <summary>
        /// Each of these three buttons passes a fixed web address to IApplicationService.Run.
        /// </summary>
        public void PortalButton() => m_applicationService.Run("http://portal.example");

        public void GitHubButton() => m_applicationService.Run("https://github.com/example-user/example-project");

        public void DonateButton() => m_applicationService.Run("https://www.patreon.com/example-user");
        public Task CloseWindow() => TryCloseAsync();

        public async Task HandleAsync(ActivePage message, CancellationToken token)
        {
            // ActivePage values other than Welcome and Main leave the active page unchanged.
            switch (message)
            {
                case ActivePage.Welcome:
                    await ActivateItemAsync(m_welcomePageViewModel);
                    break;
                case ActivePage.Main:
                    await ActivateItemAsync(m_mainPageViewModel);
                    break;
            }
        }

        #endregion
    }
}
