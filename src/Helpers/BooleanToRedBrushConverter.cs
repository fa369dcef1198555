/*
 * Turns a boolean binding value into a brush: orange for true and white for false, with an option
 * to swap the two. It converts only one way.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace CollageMaker.Helpers
{
    public class BooleanToRedBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType == typeof(Brush))
            {
                // System.Convert.ToBoolean accepts bools and convertible values such as the
                // strings "True" or "False".
                bool val = System.Convert.ToBoolean(value, culture);

                // With InvertVisibility set, true gives white and false gives orange.
                if (InvertVisibility)
                    val = !val;
                if (val)
                {
                    return new SolidColorBrush(Colors.Orange);
                }
                return new SolidColorBrush(Colors.White);
            }

            // Any target type other than Brush throws, so the binding target must be a Brush
            // property.
            throw new InvalidOperationException("Converter can only convert to value of type Brush.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new InvalidOperationException("Converter cannot convert back.");
        }

        private bool invertVisibility;

        /// <summary>
        /// Set from XAML to swap the two colours.
        /// </summary>
        public bool InvertVisibility
        {
            get { return invertVisibility; }
            set { invertVisibility = value; }
        }
    }
}
