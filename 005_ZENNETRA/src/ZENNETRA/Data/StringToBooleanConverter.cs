/*
 * WPF value converter that turns the text "true" or "false" into a bool and passes a bool back
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ZENNETRA.Data
{
    internal class StringToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            

            // A value that is not a string throws InvalidCastException here; null gets through the
            // cast and ends as false.
            var boolValue = (string)value;
            // Only the exact lowercase texts are recognised, so "True" or any other text yields
            // false.
            if (boolValue == "false")
                return false;
            if (boolValue == "true")
                return true;

            return false;        
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the bool itself, not its text.
            return (bool)value;
        }
    }
}
