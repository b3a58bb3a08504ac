using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Welbevik.Archivar.UI.Auxiliary
{
    /// <summary>
    /// Keeps state per instance, so every binding that shares one instance also shares the
    /// first-call flag and the stored threshold.
    /// </summary>
    public class WidthToVisibilityConverter : IMultiValueConverter
    {
        private bool isInitial = true;

        /// <summary>
        /// Zero means no show has been recorded yet, so the visible branch cannot collapse the view
        /// until the collapsed branch has stored a width.
        /// </summary>
        private double? sizeToCollapse = 0; 

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // Handling the initial load: hide corresponding views.
            if (isInitial)
            {
                // Only the very first call returns Collapsed regardless of the values, even if
                // they are malformed.
                isInitial = false;
                return Visibility.Collapsed;
            }

            // Casts throw InvalidCastException unless the first two values are doubles and the
            // third is a Visibility.
            if (value.Length == 3)
            {
                // First value is "ActualWidth"
                double? parameterWidth = (double?) value[0];
                // Last value is the current view's visibility (visible or collapsed)
                Visibility currentComponentVisibility = (Visibility) value[2];

                // Check if the give view has collapsed already, then:
                if (currentComponentVisibility == Visibility.Collapsed)
                {
                    // take to 2nd position
                    double? currentWidth = (double?) value[1];

                    // If the window is large enough, then we show the given view.
                    if (parameterWidth <= currentWidth && parameterWidth!=null && currentWidth!=null)
                    {
                        // we update the current size to collapse the given view.
                        sizeToCollapse = currentWidth;

                        return Visibility.Visible;
                    }
                }
                else
                {
                    // If the window is too small, we collapse the given view.
                    if (sizeToCollapse > 0 && parameterWidth >= sizeToCollapse && parameterWidth != null && sizeToCollapse!=null)
                    {
                        // Example: the view was shown with values 800 and 900, so 900 was stored;
                        // a later first value of 950 collapses it.
                        return Visibility.Collapsed;
                    }
                }

                // Return the given visibility by default.
                return currentComponentVisibility;
            }

            // Hide the given view if there are unexpected parameters.
            return Visibility.Collapsed;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
