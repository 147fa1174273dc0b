// Stand-in for the Caliburn.Micro package's WPF part (Caliburn.Micro.Platform), which is not
// served here. Written from the launcher's callers; it holds only what the launcher uses.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// Shows view models in windows. A window's model is activated when the window opens and
    /// deactivated when it closes.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        #region Fields

        private static readonly HashSet<Window> s_dialogs = new HashSet<Window>();

        #endregion

        #region Methods

        public async Task<bool?> ShowDialogAsync(object rootModel)
        {
            var window = await CreateWindowAsync(rootModel);

            s_dialogs.Add(window);
            try
            {
                return window.ShowDialog();
            }
            finally
            {
                s_dialogs.Remove(window);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the window is shown as a dialog.
        /// </summary>
        internal static bool IsDialog(Window window) => s_dialogs.Contains(window);

        /// <summary>
        /// Creates the window of the model and activates the model.
        /// </summary>
        internal static async Task<Window> CreateWindowAsync(object rootModel)
        {
            var window = ViewLocator.LocateForModel(rootModel) as Window
                         ?? throw new InvalidOperationException($"The view of '{rootModel.GetType()}' is not a window.");

            await ScreenExtensions.TryActivateAsync(rootModel);
            window.Closed += async (s, e) => await ScreenExtensions.TryDeactivateAsync(rootModel, true);

            return window;
        }

        #endregion
    }
}
