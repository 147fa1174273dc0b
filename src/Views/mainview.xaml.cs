using System.Windows;

namespace ElroTro.Views
{
    public partial class MainView
    {
        public MainView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The transparent header background catches the press, so dragging it moves the window.
        /// </summary>
        private void Header_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                DragMove();
        }
    }
}
