// Stand-in for the Caliburn.Micro package's WPF part (Caliburn.Micro.Platform), which is not
// served here. Written from the launcher's callers; it holds only what the launcher uses.
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]

namespace Caliburn.Micro
{
    /// <summary>
    /// Attaches an element's event to a model method: "[Event Loaded] = [Action WindowLoaded]".
    /// </summary>
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        public static void SetAttach(DependencyObject element, string value) => element.SetValue(AttachProperty, value);

        public static string GetAttach(DependencyObject element) => (string)element.GetValue(AttachProperty);

        /// <summary>
        /// The element's event calls the method of its DataContext, read when the event is raised.
        /// </summary>
        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var match = Regex.Match((string)e.NewValue, @"^\s*\[Event\s+(\w+)\]\s*=\s*\[Action\s+(\w+)\]\s*$");
            if (!match.Success)
                throw new ArgumentException($"Message '{e.NewValue}' is not '[Event name] = [Action name]'.");

            var element = (FrameworkElement)d;
            var eventInfo = element.GetType().GetEvent(match.Groups[1].Value)
                            ?? throw new ArgumentException($"Event '{match.Groups[1].Value}' is not found.");
            var actionName = match.Groups[2].Value;

            Action<object, EventArgs> action = (sender, args) =>
            {
                var model = element.DataContext;
                model.GetType().GetMethod(actionName, Type.EmptyTypes).Invoke(model, null);
            };
            eventInfo.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType, action.Target, action.Method));
        }
    }
}
