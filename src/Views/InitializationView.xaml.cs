/*
 * Code-behind for the initialization window; it only loads the content defined in XAML.
 */
using System.Windows;

namespace ElroTro.Views
{
    public partial class InitializationView : Window
    {
        #region Constructor

        public InitializationView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
