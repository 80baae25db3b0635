/*
 * Maps a bool to Visibility, using Hidden for false so the element keeps its layout space, unless
 * ConverterParameter supplies another Visibility.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace DraroRel.Util
{
    //! Converts true into Windows.Visibility.Visible and false into Windows.Visibility.Hidden.
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var visibility = Visibility.Hidden;
            if (parameter is Visibility)
            {
                visibility = (Visibility)parameter;
            }

            return (bool)value ? Visibility.Visible : visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Convert is supported, so bindings that use this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}
