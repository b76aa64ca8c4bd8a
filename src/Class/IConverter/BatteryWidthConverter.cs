/*
 * Turns a nullable int percentage into a width on a 100-unit scale for a battery bar; only one-way
 * binding is supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BluetoothManager.Class.IConverter
{
    public class BatteryWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int? percent = (int?)value;
            double maxWidth = 100;
            // Lifted arithmetic: 75 gives 0.75 * 100 = 75.0, and null yields null; a value that is
            // neither int nor null makes the cast throw.
            return (percent / 100.0) * maxWidth;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
