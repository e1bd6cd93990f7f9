/*
 * Base Windows Forms form whose load and close overrides only pass the events on to the base
 * class.
 */
using System;
using System.Windows.Forms;

namespace Cynotor.Ng.Gui
{
    public class CynotorForm : Form
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }
    }
}
