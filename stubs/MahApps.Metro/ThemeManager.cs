// Stands in for MahApps.Metro's ThemeManager: switches the light/dark theme brushes ("Light.Blue", "Dark.Blue") of an application or a window.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro
{
    public class ThemeManager
    {
        public static ThemeManager Current { get; } = new ThemeManager();

        public string CurrentThemeName { get; private set; } = "Light.Blue";

        public void ChangeTheme(Application app, string themeName)
        {
            CurrentThemeName = themeName;
            Apply(app.Resources, themeName);
        }

        public void ChangeTheme(FrameworkElement element, string themeName)
        {
            Apply(element.Resources, themeName);
            if (element is Control control)
            {
                control.SetResourceReference(Control.BackgroundProperty, "MahApps.Brushes.ThemeBackground");
                control.SetResourceReference(Control.ForegroundProperty, "MahApps.Brushes.ThemeForeground");
            }
        }

        private static void Apply(ResourceDictionary resources, string themeName)
        {
            bool dark = themeName.StartsWith("Dark", StringComparison.OrdinalIgnoreCase);
            resources["MahApps.Brushes.ThemeBackground"] = new SolidColorBrush(dark ? Color.FromRgb(0x25, 0x25, 0x25) : Colors.White);
            resources["MahApps.Brushes.ThemeForeground"] = new SolidColorBrush(dark ? Colors.White : Colors.Black);
        }
    }
}
