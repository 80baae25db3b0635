/*
 * Inverts a bool in both directions, so a two-way binding round-trips; anything that is not a
 * bool, null included, becomes false.
 */
using System;
using System.Windows;
using System.Windows.Data;
 
namespace DraroRel.Util
{
    //! Converts true into false and vice-versa. And null into false. 
    public class BooleanReversalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is bool ? !(bool)value : false;
        }
 
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is bool ? !(bool)value : false;
        }
    }
}
