/*
 * Multi-binding converter that decides a hint's visibility from two bools: the first is inverted
 * into hasText, and the second is focus.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace NgConfig.gui.Controls
{
    internal class TextBoxHintHelper : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((values[0] is bool) && (values[1] is bool))
            {
                bool hasText = !(bool)values[0];
                bool hasFocus = (bool)values[1];

                // The hint shows only when neither is true: values true and false give Visible,
                // and false and false give Collapsed. Non-bool inputs also give Visible.
                if (hasFocus || hasText)
                    return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
