using System.Windows;

namespace ElroTro.Views
{
    public partial class PostInstallSetupView
    {
        public PostInstallSetupView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The transparent top row catches the press, so dragging it moves the window.
        /// </summary>
        private void Header_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                DragMove();
        }
    }
}
