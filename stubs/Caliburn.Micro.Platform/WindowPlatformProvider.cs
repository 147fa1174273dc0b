// Stand-in for the Caliburn.Micro package's WPF part (Caliburn.Micro.Platform), which is not
// served here. Written from the launcher's callers; it holds only what the launcher uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// Platform provider whose view close action closes the model's window.
    /// </summary>
    internal sealed class WindowPlatformProvider : DefaultPlatformProvider
    {
        /// <summary>
        /// Closes the windows of the model; a dialog closes with the given result.
        /// </summary>
        public override Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            return token =>
            {
                foreach (var window in views.OfType<Window>().ToList())
                {
                    if (dialogResult.HasValue && WindowManager.IsDialog(window))
                        window.DialogResult = dialogResult;
                    else
                        window.Close();
                }

                return Task.CompletedTask;
            };
        }
    }
}
