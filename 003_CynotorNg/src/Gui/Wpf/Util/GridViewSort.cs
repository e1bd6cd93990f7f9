/*
 * Provides attached properties that let a ListView with GridView columns respond to clicks on
 * column headers. Each column gets a PropertyName, and the list view gets either a Command or
 * AutoSort. Turning either one on registers the shared click handler, and the property-changed
 * callbacks check each other so that only one handler is registered. On a click, the handler reads
 * the column's PropertyName, walks up the visual tree to the ListView, and either runs the command
 * with that name or toggles the sort on the list's Items. If both properties are set, the command
 * wins. The file also declares native header-control message ids, an HDITEM struct and SendMessage
 * overloads.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Cynotor.Ng.Gui.Wpf.Util;

// Declares a attached property for a wpf gridview to support applycommand or applysort also to a e.g. a groupview
// e.g.
// xmlns:util="clr-namespace:Cynotor.Ng.Gui.Wpf.Util;assembly=Application.NG.GUI"
// <GridViewColumn  util:GridViewSort.PropertyName="FcrId" Header="{Binding FcrId,diag:PresentationTraceSources.TraceLevel=High}"></GridViewColumn>
// <ListView Name="lvFcr" VerticalAlignment="Stretch" HorizontalAlignment="Stretch" ItemsSource="{Binding}" util:GridViewSort.AutoSort="True">

namespace Cynotor.Ng.Gui.Wpf.Util
{
    public static class GridViewSort
    {
        #region Copied from MSDN

        /// <summary>
        /// Windows message ids, each formed as an offset from its control's base value; the
        /// SendMessage overloads below take them as msg.
        /// </summary>
        public const int LVM_FIRST = 0x1000;
        public const int LVM_GETHEADER = LVM_FIRST + 31;
        public const int HDM_FIRST = 0x1200;
        public const int HDM_GETITEM = HDM_FIRST + 11;
        public const int HDM_SETITEM = HDM_FIRST + 12;

        /// <summary>
        /// Native header-item layout passed by ref to the second SendMessage overload; the field
        /// order must stay as declared because marshalling depends on it.
        /// </summary>
        public struct HDITEM
        {
            public Mask mask;
            public int cxy;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pszText;
            public IntPtr hbm;
            public int cchTextMax;
            public Format fmt;
            public IntPtr lParam;
            public int iImage;
            public int iOrder;
            public uint type;
            public IntPtr pvFilter;
            public uint state;
            #region Nested type: Format
            [Flags]
            public enum Format
            {
                SortDown = 0x200,
                SortUp = 0x400,
            }
            #endregion
            #region Nested type: Mask
            [Flags]
            public enum Mask
            {
                Format = 0x4, // HDI_FORMAT
            }
            #endregion
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg,
            IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg,
           IntPtr wParam, ref HDITEM lParam);

        #endregion

        /// <summary>
        /// The callback accepts any ItemsControl and makes no handler change while AutoSort is on,
        /// because the handler is already registered in that case.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
            "Command", typeof(ICommand), typeof(GridViewSort),
            new UIPropertyMetadata(null, (o, e) =>
            {
                var listView = o as ItemsControl;
                if (listView != null)
                    if (!GetAutoSort(listView)) // Don't change click handler if AutoSort enabled
                    {
                        // The handler is added only on a change from null to a command and removed
                        // only on a change back to null, so replacing one command with another
                        // keeps exactly one handler.
                        if (e.OldValue != null && e.NewValue == null)
                            listView.RemoveHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
                        if (e.OldValue == null && e.NewValue != null)
                            listView.AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
                    }

            }));
        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandProperty, value);
        }

        public static readonly DependencyProperty AutoSortProperty = DependencyProperty.RegisterAttached(
           "AutoSort", typeof(bool), typeof(GridViewSort),
           new UIPropertyMetadata(false,
               (o, e) =>
               {
                   var listView = o as ListView;
                   if (listView != null)
                       if (GetCommand(listView) == null) // Don't change click handler if a command is set
                       {
                           bool oldValue = (bool)e.OldValue;
                           bool newValue = (bool)e.NewValue;
                           if (oldValue && !newValue)
                               listView.RemoveHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
                           if (!oldValue && newValue)
                               listView.AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
                       }
               }));
        public static bool GetAutoSort(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoSortProperty);
        }

        public static void SetAutoSort(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoSortProperty, value);
        }

        public static readonly DependencyProperty PropertyNameProperty = DependencyProperty.RegisterAttached(
           "PropertyName", typeof(string), typeof(GridViewSort),
           new UIPropertyMetadata(null));
        public static string GetPropertyName(DependencyObject obj)
        {
            return (string)obj.GetValue(PropertyNameProperty);
        }

        public static void SetPropertyName(DependencyObject obj, string value)
        {
            obj.SetValue(PropertyNameProperty, value);
        }

        private static void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Uses OriginalSource because the click reaches the list view from a header inside it.
            // Headers with no Column, such as the filler header past the last column, and columns
            // with no PropertyName are ignored.
            var headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null && headerClicked.Column != null)
            {
                string propertyName = GetPropertyName(headerClicked.Column);
                if (!string.IsNullOrEmpty(propertyName))
                {
                    var listView = GetAncestor<ListView>(headerClicked);
                    if (listView != null)
                    {
                        var command = GetCommand(listView);
                        if (command != null)
                        {
                            // When the command refuses the property name, the click does nothing;
                            // AutoSort is not used as a fallback.
                            if (command.CanExecute(propertyName))
                                command.Execute(propertyName);
                        }
                        else if (GetAutoSort(listView))
                        {
                            ListSortDirection direction;
                            // The direction chosen is not used here; other callers can read it
                            // through the out parameter.
                            ApplySort(listView.Items, propertyName, out direction);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Starts from the parent, so the reference itself is never returned, and returns null if
        /// the tree root is reached without finding a T.
        /// </summary>
        public static T GetAncestor<T>(DependencyObject reference) where T : DependencyObject
        {
            var parent = System.Windows.Media.VisualTreeHelper.GetParent(reference);
            while (parent != null && !(parent is T))
            {
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            }
            if (parent != null)
                return (T)parent;
            else
                return null;
        }
        /// <summary>
        /// Only the first sort description is checked. Clicking the property that is already sorted
        /// flips its direction, while a different property starts ascending. For example, FcrId
        /// ascending becomes FcrId descending, and then a click on Name gives Name ascending. All
        /// existing descriptions are cleared, so at most one remains; an empty name just clears the
        /// sorting and reports Ascending.
        /// </summary>
        public static void ApplySort(ICollectionView view, string propertyName, out ListSortDirection direction)
        {
            direction = ListSortDirection.Ascending;
            if (view.SortDescriptions.Count > 0)
            {
                SortDescription currentSort = view.SortDescriptions[0];
                if (currentSort.PropertyName == propertyName)
                {
                    if (currentSort.Direction == ListSortDirection.Ascending)
                        direction = ListSortDirection.Descending;
                    else
                        direction = ListSortDirection.Ascending;
                }
                view.SortDescriptions.Clear();
            } 
            if(!string.IsNullOrEmpty(propertyName))
                view.SortDescriptions.Add(new SortDescription(propertyName, direction));
        }
    }
}
