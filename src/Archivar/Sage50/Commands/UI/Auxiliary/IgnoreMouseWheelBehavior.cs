/*
 * Attached WPF behavior that swallows an element's wheel input and re-raises it from the element
 * as a MouseWheel event at one third of the delta.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Archivar.Sage50.Commands.UI.Auxiliary
{
    public sealed class IgnoreMouseWheelBehavior : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
        }

        protected override void OnDetaching()
        {
            // Removing the handler keeps it from firing after detaching.
            AssociatedObject.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;
            base.OnDetaching();
        }

        private void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            // Integer division, so a delta of 120 becomes 40 and 100 becomes 33.
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta / 3)
            {
                RoutedEvent = UIElement.MouseWheelEvent
            };
            AssociatedObject.RaiseEvent(eventArg);
        }
    }
}
