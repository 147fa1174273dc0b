using System.Windows;
using System.Windows.Controls;

namespace ElroTro.Services
{
    /// <summary>
    /// Shows user info dialog.
    /// </summary>
    internal static class InfoBox
    {
        /// <summary>
        /// Shows information dialog.
        /// </summary>
        public static void Show(string text, string title = "Information")
        { 
            // Always shows a single OK button, so no result is returned.
            MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Shows Yes/No question dialog.
        /// </summary>
        public static MessageBoxResult ShowQuestion(string text, string title = "Information")
        {
            // Only MessageBoxResult.Yes or MessageBoxResult.No can come back.
            return MessageBox.Show(text, title, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
        }
    }
}
