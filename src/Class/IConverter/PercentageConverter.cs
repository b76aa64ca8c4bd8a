/*
 * Formats an int as a percent label for one-way display, so 42 becomes "42%"; any other value,
 * including null or a boxed double, yields an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BluetoothManager.Class.IConverter
{
    public class PercentageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int percentage)
            {
                return $"{percentage}%";
            }           
                return ""; 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
