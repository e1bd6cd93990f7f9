/*
 * Shows a waiting message with the Close item of the system menu greyed out. Once the window has
 * an HWND, OnSourceInitialized adds a Win32 message hook. On WM_SHOWWINDOW the hook greys SC_CLOSE
 * in the system menu. WM_CLOSE is left unhandled, so closing from code still works.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace ZENNETRA
{
    public partial class WaitingWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Win32 flags for EnableMenuItem: identify the item by command ID, and grey it.
        /// </summary>
        const uint MF_BYCOMMAND = 0x00000000;
        const uint MF_GRAYED = 0x00000001;
 
        const uint SC_CLOSE = 0xF060;

        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        public WaitingWindow()
        {
            InitializeComponent();
        }

        const int WM_SHOWWINDOW = 0x00000018;
        const int WM_CLOSE = 0x0010;

        public void SetMessageText(string text)
        {
            MessageBlock.Text = text;
        }

        private IntPtr hwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Greys the item each time the window is shown or hidden.
            if (msg == WM_SHOWWINDOW)
                {
                    IntPtr hMenu = GetSystemMenu(hwnd, false);
                    if (hMenu != IntPtr.Zero)
                    {
                        EnableMenuItem(hMenu, SC_CLOSE, MF_GRAYED);
                    }
                }
            else if(msg==WM_CLOSE)
                {
                    // With handled left false, WPF still processes the close.
                    handled = false;
                }

            return IntPtr.Zero;
        }

        /// <summary>
        /// The hook is added here because the HWND exists only from this point on.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                source.AddHook(hwndSourceHook);
            }
        }
    }
}
