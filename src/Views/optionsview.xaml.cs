/*
 * Code-behind for a window that the user drags by its header. It exposes two warning elements as
 * boolean properties instead of raw Visibility values.
 */
using System.Windows;

namespace ElroTro.Views
{
    public partial class OptionsView
    {
        public OptionsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The getter returns true only for Visible. Setting false collapses the warning, so it
        /// frees its layout space.
        /// </summary>
        public bool IsUpdateModsConfigWarningVisible { get => UpdateModsConfigWarning.Visibility == Visibility.Visible; set => UpdateModsConfigWarning.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        public bool IsCheckRimWorldVersionWarningVisible { get => CheckRimWorldVersionWarning.Visibility == Visibility.Visible; set => CheckRimWorldVersionWarning.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        /// <summary>
        /// Lets a left-button drag on the header move the window.
        /// </summary>
        private void Header_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                DragMove();
        }
    }
}
