using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using System.Windows.Controls;

namespace S2Updater.UserInterface.Resources.Converters {
    /// <summary>
    /// Opposite of BooleanToVisibilityConverter: true hides the element (Collapsed) and false shows
    /// it.
    /// </summary>
    public class InverseBooleanToVisibilityConverter : IValueConverter  {
        public InverseBooleanToVisibilityConverter() {}

        /// <summary>
        /// Converts a boolean value to a Visibility enum value.
        /// </summary>
        /// <param name="value">The boolean value to convert.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>A Visibility enum value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Null and non-boolean input count as false, so the element is Visible.
            var collapse = false;
        
            if (value is bool) {
                collapse = (bool)value;
            }
            else if (value is bool?) {
                var nullable = (bool?)value;
                collapse = nullable.HasValue ? nullable.Value : false;
            }
            
            return collapse ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Converts a Visibility enum value to a boolean value.
        /// </summary>
        /// <param name="value">The Visibility enum value to convert to a boolean.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>A boolean value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Only Collapsed maps back to true; Hidden and Visible give false.
            return value is Visibility &&
                (Visibility)value == Visibility.Collapsed;
        }
    }
}
