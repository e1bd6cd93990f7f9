using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace NgConfig.gui.Controls
{
    /// <summary>
    /// Only a null value is collapsed. Any non-null value is visible, including an empty string.
    /// Exposed as a markup extension so XAML can use it inline without a resource entry.
    /// </summary>
    public class StringNullOrEmptyToVisibilityConverter : MarkupExtension, IValueConverter
    {
        private static StringNullOrEmptyToVisibilityConverter instance;

        /// <summary>
        /// Converts from value to a visibility state. A null value is collapsed, any other value is visible.
        /// </summary>
        /// <param name="value">the value to check</param>
        /// <param name="targetType">visibility</param>
        /// <param name="parameter">not used</param>
        /// <param name="culture">not used</param>
        /// <returns>visibility.Visible or visibility.Collapsed</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// ConvertBack is not supported.
        /// </summary>
        /// <param name="value">not used</param>
        /// <param name="targetType">not used</param>
        /// <param name="parameter">not used</param>
        /// <param name="culture">not used</param>
        /// <returns>null</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Provides a value based on singleton.
        /// </summary>
        /// <param name="serviceProvider">the service provider</param>
        /// <returns>a singleton</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Every XAML use shares one instance, which is created lazily on first use.
            return instance ?? (instance = new StringNullOrEmptyToVisibilityConverter());
        }
    }

    /// <summary>
    /// Wraps a bound list in a view sorted ascending by the property named in the converter
    /// parameter.
    /// </summary>
    public class MyConverter : MarkupExtension, IValueConverter
    {
        private static MyConverter instance;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that does not implement IList gives null, which leaves the target without
            // a source.
            System.Collections.IList list = value as System.Collections.IList;
            if (list == null)
            {
                return null;
            }
            // A new view is built on every conversion, so sorting never changes the order of the
            // underlying list.
            ListCollectionView view = new ListCollectionView(list);
            // The parameter must name a property of the list items; a value such as "Name" sorts
            // by each item's Name.
            SortDescription description = new System.ComponentModel.SortDescription(parameter.ToString(), System.ComponentModel.ListSortDirection.Ascending);
            view.SortDescriptions.Add(description);
            return view;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return instance ?? (instance = new MyConverter());
        }
    }

}
