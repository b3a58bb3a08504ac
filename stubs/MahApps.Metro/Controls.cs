// Stands in for MahApps.Metro's controls (MahApps.Metro.Controls): plain WPF controls with the members the code and XAML use.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using MahApps.Metro.Controls.Dialogs;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls.Dialogs")]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

namespace MahApps.Metro.Controls
{
    /// <summary>A plain Window that hosts the dialogs of DialogManager.</summary>
    public class MetroWindow : Window
    {
        /// <summary>
        /// Not read anywhere in this stub. In MahApps it decides whether dialogs also cover the
        /// title bar.
        /// </summary>
        public bool ShowDialogsOverTitleBar { get; set; } = true;

        public MetroDialogSettings MetroDialogOptions { get; set; } = new MetroDialogSettings();
    }

    /// <summary>Shows a badge text beside its content.</summary>
    public class Badged : ContentControl
    {
        public static readonly DependencyProperty BadgeProperty =
            DependencyProperty.Register(nameof(Badge), typeof(object), typeof(Badged));

        public Badged()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var badge = new FrameworkElementFactory(typeof(TextBlock));
            badge.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 0, 0, 0));
            badge.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            badge.SetBinding(TextBlock.TextProperty, new Binding(nameof(Badge)) { RelativeSource = RelativeSource.TemplatedParent });
            panel.AppendChild(badge);
            Template = new ControlTemplate(typeof(Badged)) { VisualTree = panel };
        }

        public object Badge
        {
            get => GetValue(BadgeProperty);
            set => SetValue(BadgeProperty, value);
        }
    }

    /// <summary>An on/off switch: a CheckBox with IsOn mirrored to IsChecked.</summary>
    public class ToggleSwitch : CheckBox
    {
        public bool IsOn
        {
            get => IsChecked == true;
            set => IsChecked = value;
        }
    }

    /// <summary>Attached text box helpers: the watermark shows as tooltip, the clear button is a flag only.</summary>
    public static class TextBoxHelper
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.RegisterAttached("Watermark", typeof(string), typeof(TextBoxHelper), new PropertyMetadata(null, (d, e) =>
            {
                if (d is FrameworkElement element && element.ToolTip == null)
                    element.ToolTip = e.NewValue;
            }));

        public static readonly DependencyProperty ClearTextButtonProperty =
            DependencyProperty.RegisterAttached("ClearTextButton", typeof(bool), typeof(TextBoxHelper), new PropertyMetadata(false));

        public static string GetWatermark(DependencyObject obj) => (string)obj.GetValue(WatermarkProperty);

        public static void SetWatermark(DependencyObject obj, string value) => obj.SetValue(WatermarkProperty, value);

        public static bool GetClearTextButton(DependencyObject obj) => (bool)obj.GetValue(ClearTextButtonProperty);

        public static void SetClearTextButton(DependencyObject obj, bool value) => obj.SetValue(ClearTextButtonProperty, value);
    }

    public static class TreeHelper
    {
        /// <summary>Finds the first child of the given type (and name, if one is given) in the visual tree.</summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
                return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found && (string.IsNullOrEmpty(childName) || (child is FrameworkElement fe && fe.Name == childName)))
                    return found;
                var inner = FindChild<T>(child, childName);
                if (inner != null)
                    return inner;
            }
            return null;
        }
    }
}
