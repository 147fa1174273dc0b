// Stand-in for the Caliburn.Micro package's WPF part (Caliburn.Micro.Platform), which is not
// served here. Written from the launcher's callers; it holds only what the launcher uses.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// Starts the application: points IoC at the container and shows the root view.
    /// </summary>
    public class BootstrapperBase
    {
        #region Fields

        private readonly bool m_useApplication;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes new instance.
        /// </summary>
        /// <param name="useApplication">Whether OnStartup runs on the application's Startup event.</param>
        protected BootstrapperBase(bool useApplication = true)
        {
            m_useApplication = useApplication;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The running WPF application.
        /// </summary>
        protected Application Application { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Points IoC at the overridable container methods, configures, and hooks the start.
        /// </summary>
        public void Initialize()
        {
            PlatformProvider.Current = new WindowPlatformProvider();

            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;

            Configure();

            if (!m_useApplication)
                return;

            Application = Application.Current;
            Application.Startup += OnStartup;
        }

        protected virtual void Configure()
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected virtual object GetInstance(Type service, string key) => Activator.CreateInstance(service);

        protected virtual IEnumerable<object> GetAllInstances(Type service) => new[] { Activator.CreateInstance(service) };

        protected virtual void BuildUp(object instance)
        {
        }

        /// <summary>
        /// Shows the view of the view model as a window.
        /// </summary>
        protected async Task DisplayRootViewFor<TViewModel>()
        {
            (await WindowManager.CreateWindowAsync(IoC.Get<TViewModel>())).Show();
        }

        #endregion
    }
}
