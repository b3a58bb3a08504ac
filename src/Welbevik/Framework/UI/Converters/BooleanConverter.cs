using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Welbevik.Framework.UI.Converters
{
    /// <summary>
    /// Converts a bool to one of two values, and back.
    /// </summary>
    public abstract class BooleanConverter<T> : IValueConverter
    {
        protected BooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }

        public T True { get; set; }

        public T False { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool b && b ? True : False;

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is T t && EqualityComparer<T>.Default.Equals(t, True);
    }
}
