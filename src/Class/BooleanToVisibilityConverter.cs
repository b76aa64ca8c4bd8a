/*
 * Two WPF value converters turn a boolean binding into Visibility for one-way use: true shows the
 * element and false collapses it. They differ only for non-boolean input such as null, where the
 * first collapses the element and the second hides it while keeping its space.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BluetoothManager.Class
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool booleanValue)
            {
                return booleanValue ? Visibility.Visible : Visibility.Collapsed;
            }
            // A null or non-bool value, e.g. an unset binding, collapses the element so it takes
            // no layout space.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings work, because a two-way binding would call this and throw.
            throw new NotImplementedException();
        }

    }


    public class BooleanToVisProgBarConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool booleanValue)
            {
                return booleanValue ? Visibility.Visible : Visibility.Collapsed;
            }
            // Hidden keeps the element's layout slot, unlike the Collapsed used for false, so
            // surrounding content does not shift.
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }
}
