/*
 * Maps a boolean binding value to Visible or Collapsed, with an option to invert it. It converts
 * only one way, and only to Visibility targets.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace CollageMaker.Helpers
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType == typeof(Visibility))
            {
                // Strings such as "True" are accepted as well as bools.
                bool val = System.Convert.ToBoolean(value, culture);

                if (InvertVisibility)
                    val = !val;

                // With InvertVisibility set, true gives Collapsed and false gives Visible.
                return (val) ? Visibility.Visible : Visibility.Collapsed;
            }
            
            throw new InvalidOperationException("Converter can only convert to value of type Visibility.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings using this converter must be one-way.
            throw new InvalidOperationException("Converter cannot convert back.");
        }

        private bool invertVisibility;

        public bool InvertVisibility
        {
            get { return invertVisibility; }
            set { invertVisibility = value; }
        }
    }
}
