using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using HDITEM = Cynotor.Ng.Gui.Wpf.Util.GridViewSort.HDITEM;

namespace Cynotor.Ng.Gui
{
    /// <summary>
    /// Sort arrow in the header of a WinForms ListView. The arrow is drawn by the Windows common
    /// controls, so off Windows (Mono) nothing is done.
    /// </summary>
    public static class ListViewExtensions
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, ref HDITEM lParam);

        /// <summary>
        /// Shows the arrow for order on column and clears it on every other column.
        /// </summary>
        public static void SetSortIcon(this ListView listView, int column, SortOrder order)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            SetSortIconWin32(listView, column, order);
        }

        private static void SetSortIconWin32(ListView listView, int column, SortOrder order)
        {
            IntPtr header = SendMessage(listView.Handle, Wpf.Util.GridViewSort.LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);

            for (int i = 0; i < listView.Columns.Count; i++)
            {
                HDITEM item = new HDITEM();
                item.mask = HDITEM.Mask.Format;
                if (SendMessage(header, Wpf.Util.GridViewSort.HDM_GETITEM, new IntPtr(i), ref item) == IntPtr.Zero)
                    continue;

                item.fmt &= ~(HDITEM.Format.SortUp | HDITEM.Format.SortDown);
                if (i == column && order == SortOrder.Ascending)
                    item.fmt |= HDITEM.Format.SortUp;
                else if (i == column && order == SortOrder.Descending)
                    item.fmt |= HDITEM.Format.SortDown;

                SendMessage(header, Wpf.Util.GridViewSort.HDM_SETITEM, new IntPtr(i), ref item);
            }
        }
    }
}
