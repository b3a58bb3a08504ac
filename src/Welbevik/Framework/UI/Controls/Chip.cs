using System.Windows;
using System.Windows.Controls;

namespace Welbevik.Framework.UI.Controls
{
    /// <summary>
    /// Shows its content with a delete button beside it; the button raises DeleteClick.
    /// </summary>
    public class Chip : ContentControl
    {
        public static readonly RoutedEvent DeleteClickEvent =
            EventManager.RegisterRoutedEvent(nameof(DeleteClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Chip));

        public Chip()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var delete = new FrameworkElementFactory(typeof(Button));
            delete.SetValue(ContentProperty, "×");
            delete.SetValue(MarginProperty, new Thickness(4, 0, 0, 0));
            // The handler runs on the template's Button, so the Chip is reached through
            // TemplatedParent and raises DeleteClick itself.
            delete.AddHandler(Button.ClickEvent, new RoutedEventHandler((s, e) =>
                ((s as FrameworkElement)?.TemplatedParent as Chip)?.RaiseEvent(new RoutedEventArgs(DeleteClickEvent))));
            panel.AppendChild(delete);
            // The template is a local value, so a Template setter in a Style does not override it.
            Template = new ControlTemplate(typeof(Chip)) { VisualTree = panel };
        }

        public event RoutedEventHandler DeleteClick
        {
            add => AddHandler(DeleteClickEvent, value);
            remove => RemoveHandler(DeleteClickEvent, value);
        }
    }
}
