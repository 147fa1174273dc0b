// Stand-in for the Caliburn.Micro package's WPF part (Caliburn.Micro.Platform), which is not
// served here. Written from the launcher's callers; it holds only what the launcher uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// Binds a view's named elements to the model members of the same name.
    /// </summary>
    internal static class ViewModelBinder
    {
        /// <summary>
        /// A button named like a model method calls it; an element named like a model property
        /// shows it, and what the user edits goes back to the model.
        /// </summary>
        public static void Bind(FrameworkElement view, object model)
        {
            var modelType = model.GetType();

            // Collected first: a bound ContentControl adds another model's view to the tree.
            foreach (var element in GetNamedElements(view).ToList())
            {
                var name = element.Name;
                var method = modelType.GetMethod(name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
                if (element is ButtonBase button && method != null)
                {
                    button.Click += (s, e) => method.Invoke(model, null);
                    continue;
                }

                if (modelType.GetProperty(name) == null)
                    continue;

                switch (element)
                {
                    case Selector selector:
                        selector.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(name));
                        var selectedName = new[] { "s", "es" }.Where(name.EndsWith)
                                                              .Select(suffix => "Selected" + name.Substring(0, name.Length - suffix.Length))
                                                              .FirstOrDefault(candidate => modelType.GetProperty(candidate) != null);
                        if (selectedName != null)
                            selector.SetBinding(Selector.SelectedItemProperty, new Binding(selectedName) { Mode = BindingMode.TwoWay });
                        break;
                    case TextBox textBox:
                        textBox.SetBinding(TextBox.TextProperty, new Binding(name) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                        break;
                    case TextBlock textBlock:
                        textBlock.SetBinding(TextBlock.TextProperty, new Binding(name) { Mode = BindingMode.OneWay });
                        break;
                    case ToggleButton toggleButton:
                        toggleButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding(name) { Mode = BindingMode.TwoWay });
                        break;
                    case RangeBase rangeBase:
                        rangeBase.SetBinding(RangeBase.ValueProperty, new Binding(name) { Mode = BindingMode.TwoWay });
                        break;
                    case ContentControl contentControl:
                        contentControl.SetBinding(ContentControl.ContentProperty, new Binding(name) { Mode = BindingMode.OneWay, Converter = ViewLocator.Instance });
                        break;
                }
            }
        }

        private static IEnumerable<FrameworkElement> GetNamedElements(DependencyObject parent)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                if (child is FrameworkElement element && !string.IsNullOrEmpty(element.Name))
                    yield return element;

                foreach (var descendant in GetNamedElements(child))
                    yield return descendant;
            }
        }
    }
}
