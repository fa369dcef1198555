using System;
using System.Linq;
using System.Windows.Data;

namespace CollageMaker.Helpers
{
    /// <summary>
    /// Maps true to 0 and false to 1, flipped by InvertVisibility; only int targets are accepted.
    /// </summary>
    public class BooleanToIntConverter : IValueConverter
    {
        public bool InvertVisibility { get; set; }

        // Convert, from source to target (bool => int)
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType == typeof(int))
            {
                // Non-boolean values go through Convert.ToBoolean, so a null value becomes false.
                bool flag = System.Convert.ToBoolean(value, culture);

                if (InvertVisibility)
                    flag = !flag;

                return flag ? 0 : 1;
            }
            else
            {
                throw new InvalidOperationException("Converter can only convert to value of type int.");
            }
        }


        // ConvertBack, from target to source (int => bool)
        // Not supported, the value only flows to the UI
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new InvalidOperationException("Converter cannot convert back.");
        }


    }
}
