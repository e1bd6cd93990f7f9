/*
 * Markup-extension converter that collapses an element when the bound collection holds exactly one
 * item and shows it for any other count, zero included.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace NgConfig.gui.Controls
{
    public class ListCountToVisibilityConverter : MarkupExtension, IValueConverter
    {
        private static ListCountToVisibilityConverter instance;

        /// <summary>
        /// value must be a non-null ICollection; anything else makes the cast yield null and Count
        /// throw.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as System.Collections.ICollection).Count == 1 ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Every XAML use gets the same lazily made instance.
            return instance ?? (instance = new ListCountToVisibilityConverter());
        }
    }
}
