/*
 * Code-behind for a WPF page that switches its panels and buttons between a fixed set of modes.
 * SetViewState first resets the shared controls to a baseline, then a switch turns on what the
 * requested mode needs. A repeat call with the mode already applied returns at once. The
 * m_stateIsSet flag makes the first call always apply, even for Ready, which is the value m_state
 * starts with.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElroTro.Views.Pages
{
    public partial class MainPageView
    {
        /// <summary>
        /// Stays false until the first SetViewState call, so the default m_state value is not taken
        /// as a state already applied.
        /// </summary>
        private bool m_stateIsSet = false;
        /// <summary>
        /// Last applied state, meaningful only once m_stateIsSet is true.
        /// </summary>
        private MainViewStates m_state;

        public MainPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Callers may call this repeatedly; each call after the first only does work when the
        /// state changes.
        /// </summary>
        internal void SetViewState(MainViewStates state)
        {
            // For example, Ready followed by Ready skips the second call, while the very first
            // call never skips.
            if (m_stateIsSet && m_state == state) return;
            m_stateIsSet = true;
            m_state = state;

            // Reset all panels/buttons. Then set their visibility back as is needed.
            InformationPanel.Visibility = Visibility.Visible;
            // Both blocks start collapsed, and each case shows at most the one it needs.
            InformationBlock.Visibility = Visibility.Collapsed;
            InstallationBlock.Visibility = Visibility.Collapsed;
            // CheckUpdatesButton is not reset here, so CheckingUpdates keeps whatever visibility
            // the previous state gave it.
            InstallUpdatesButton.Visibility = Visibility.Collapsed;
            // Hidden rather than Collapsed, so the log button keeps its layout space while
            // invisible; only InstallationFailed shows it.
            OpenLog.Visibility = Visibility.Hidden;

            // The reset above leaves IsEnabled on OptionsButton, ManualInstallUpdateButton and
            // PlayButton untouched, so every case sets them itself. A value outside the enum
            // matches no case and leaves only the reset applied.
            switch (state)
            {
                case MainViewStates.Ready:
                    // Ready is the only state that hides the whole information panel.
                    InformationPanel.Visibility = Visibility.Collapsed;
                    OptionsButton.IsEnabled = true;
                    ManualInstallUpdateButton.IsEnabled = true;
                    PlayButton.IsEnabled = true;
                    CheckUpdatesButton.Visibility = Visibility.Visible;
                    CheckUpdatesButton.IsEnabled = true;
                    break;
                // Only IsEnabled changes here, so after Ready the check button stays visible but
                // greyed out.
                case MainViewStates.CheckingUpdates:
                    InformationBlock.Visibility = Visibility.Visible;
                    OptionsButton.IsEnabled = true;
                    ManualInstallUpdateButton.IsEnabled = true;
                    PlayButton.IsEnabled = true;
                    CheckUpdatesButton.IsEnabled = false;
                    break;
                case MainViewStates.NoUpdates:
                    InformationBlock.Visibility = Visibility.Visible;
                    OptionsButton.IsEnabled = true;
                    ManualInstallUpdateButton.IsEnabled = true;
                    PlayButton.IsEnabled = true;
                    CheckUpdatesButton.Visibility = Visibility.Visible;
                    CheckUpdatesButton.IsEnabled = true;
                    break;
                case MainViewStates.MayUpdate:
                    InformationBlock.Visibility = Visibility.Visible;
                    OptionsButton.IsEnabled = true;
                    ManualInstallUpdateButton.IsEnabled = true;
                    PlayButton.IsEnabled = true;
                    CheckUpdatesButton.Visibility = Visibility.Collapsed;
                    CheckUpdatesButton.IsEnabled = false;
                    // MayUpdate and InstallationFailed replace the check button with an enabled
                    // install button.
                    InstallUpdatesButton.Visibility = Visibility.Visible;
                    InstallUpdatesButton.IsEnabled = true;
                    break;
                case MainViewStates.InstallationFailed:
                    InformationBlock.Visibility = Visibility.Visible;
                    OptionsButton.IsEnabled = true;
                    ManualInstallUpdateButton.IsEnabled = true;
                    PlayButton.IsEnabled = true;
                    CheckUpdatesButton.Visibility = Visibility.Collapsed;
                    CheckUpdatesButton.IsEnabled = false;
                    InstallUpdatesButton.Visibility = Visibility.Visible;
                    InstallUpdatesButton.IsEnabled = true;
                    OpenLog.Visibility = Visibility.Visible;
                    break;
                // Installing and Running disable options, manual install and play, and show the
                // install button disabled; Running shows the information block instead of the
                // installation block.
                case MainViewStates.InstallingUpdates:
                    InstallationBlock.Visibility = Visibility.Visible;
                    OptionsButton.IsEnabled = false;
                    ManualInstallUpdateButton.IsEnabled = false;
                    PlayButton.IsEnabled = false;
                    CheckUpdatesButton.Visibility = Visibility.Collapsed;
                    CheckUpdatesButton.IsEnabled = false;
                    InstallUpdatesButton.Visibility = Visibility.Visible;
                    InstallUpdatesButton.IsEnabled = false;
                    break;
                case MainViewStates.Running:
                    InformationBlock.Visibility = Visibility.Visible;
                    OptionsButton.IsEnabled = false;
                    ManualInstallUpdateButton.IsEnabled = false;
                    PlayButton.IsEnabled = false;
                    CheckUpdatesButton.Visibility = Visibility.Collapsed;
                    CheckUpdatesButton.IsEnabled = false;
                    InstallUpdatesButton.Visibility = Visibility.Visible;
                    InstallUpdatesButton.IsEnabled = false;
                    break;
            }

        }

        /// <summary>
        /// Ready is the first member, so it is the default value m_state holds before any call.
        /// </summary>
        internal enum MainViewStates
        {
            Ready,
            CheckingUpdates,
            NoUpdates,
            MayUpdate,
            InstallationFailed,
            InstallingUpdates,
            Running
        }
    }
}
