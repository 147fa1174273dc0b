// Stand-in for the Caliburn.Micro package's WPF part (Caliburn.Micro.Platform), which is not
// served here. Written from the launcher's callers; it holds only what the launcher uses.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// Finds a model's view: the type named like the model with ViewModel put as View. As a
    /// converter it turns a model into its view, for a ContentControl.
    /// </summary>
    internal sealed class ViewLocator : IValueConverter
    {
        public static ViewLocator Instance { get; } = new ViewLocator();

        /// <summary>
        /// Gets the view the model has, or creates, binds and attaches a new one.
        /// </summary>
        public static object LocateForModel(object model)
        {
            if (model is IViewAware viewAware && viewAware.GetView(null) is FrameworkElement existing)
                return existing;

            var modelType = model.GetType();
            var viewTypeName = modelType.FullName.Replace("ViewModel", "View");
            var viewType = modelType.Assembly.GetType(viewTypeName)
                           ?? throw new InvalidOperationException($"View '{viewTypeName}' is not found.");

            var view = (FrameworkElement)Activator.CreateInstance(viewType);
            view.DataContext = model;
            ViewModelBinder.Bind(view, model);
            (model as IViewAware)?.AttachView(view, null);

            return view;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value == null ? null : LocateForModel(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
