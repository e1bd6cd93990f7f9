/*
 * Wraps a Windows Forms Screen so Connection.Start can place the RDP window from that monitor's
 * Bounds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZENNETRA.RDP
{
    public class OpenOnScreen
    {
        private Screen screen;

        private string ScreenName { get; set; }

        public OpenOnScreen(Screen screen)
        {
            this.screen = screen;
            // \\.\DISPLAY2 becomes "Monitor 2".
            ScreenName = screen.DeviceName.Replace(@"\\.\DISPLAY", "Monitor ");
        }

        public Rectangle Bounds
        {
            get { return screen.Bounds;  }
        }
    }
}
