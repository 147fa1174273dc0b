// Stand-in for the Caliburn.Micro package's WPF part (Caliburn.Micro.Platform), which is not
// served here. Written from the launcher's callers; it holds only what the launcher uses.
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    /// <summary>
    /// Shows view models in windows.
    /// </summary>
    public interface IWindowManager
    {
        /// <summary>
        /// Shows the view of the model as a modal window and returns its dialog result.
        /// </summary>
        Task<bool?> ShowDialogAsync(object rootModel);
    }
}
