/*
 * Code-behind for a page that only loads its XAML content.
 */
namespace ElroTro.Views.Pages
{
    public partial class WelcomePageView
    {
        public WelcomePageView()
        {
            InitializeComponent();
        }
    }
}
