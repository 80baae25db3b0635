/*
 * Maps a bool to Visibility for one-way bindings, and ConverterParameter can replace the Collapsed
 * result used for false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace DraroRel.Util
{
    //! Converts true into Windows.Visibility.Visible and false into Windows.Visibility.Collapsed.
    public class BooleanToVisibilityCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var visibility = Visibility.Collapsed;
            if (parameter is Visibility)
            {
                visibility = (Visibility)parameter;
            }

            // Value must be a bool, because unboxing null or another type throws. With parameter
            // Visibility.Hidden, false gives Hidden.
            return (bool)value ? Visibility.Visible : visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
