/*
 * Maps a boolean to visibility the inverse way: true becomes Collapsed and false becomes Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BrataNo.UserInterface.Views.Resources.Converters
{
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        public InverseBooleanToVisibilityConverter()
        {
        }



        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Defaults to false, so a null value, a nullable without a value or any non-boolean
            // value all give Visible.
            bool collapse = false;
            if (value is bool)
            {
                collapse = (bool)value;
            }
            else if (value is bool?)
            {
                bool? nullable = (bool?)value;
                collapse = nullable.HasValue ? nullable.Value : false;
            }
            return collapse ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reverses the mapping: Collapsed gives true, Visible or Hidden give false, and any
            // value that is not a Visibility gives false.
            if (value is Visibility)
            {
                return (Visibility)value == Visibility.Collapsed;
            }
            return false;
        }
    }
}
