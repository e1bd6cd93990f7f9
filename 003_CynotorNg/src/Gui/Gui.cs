/*
 * Singleton that owns at most one NgGui window: Show creates the window on first use and shows it,
 * Exit closes it and drops the reference, and FormClosed forgets and disposes the form passed in.
 */
namespace Cynotor.Ng.Gui
{
    using System.Windows.Forms;



    public sealed class Gui
    {
        public WindowPosition windowPosition = WindowPosition.Instance;

        private static readonly Gui _instance = new Gui();
        internal static Gui Instance
        {
            get { return _instance; }
        }

        private NgGui Dialog { get; set; }


        private Gui()
        {
        }       

        public void Show()
        {
            if (Dialog == null)
            {
                Dialog = new NgGui();
            }

            Dialog.Show();
        }


        internal void Exit()
        {
            if (Dialog != null)
            {
                Dialog.Close(true);
                Dialog = null;
            }
        }

        internal void FormClosed(System.Windows.Forms.Form Form)
        {
            // Only the tracked dialog is forgotten, but any form passed here is disposed.
            if (Dialog == Form)
                Dialog = null;

            Form.Dispose();
        }

    }
}
