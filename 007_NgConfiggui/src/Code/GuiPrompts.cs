using System;
using NgConfig.gui.Windows;

namespace NgConfig.gui.Code
{
    /// <summary>
    /// The questions and messages the tree logic (GuiNode, GuiNodeList) puts to the user. They go through these
    /// delegates, so that logic loads without WPF; by default they open the WPF boxes.
    /// </summary>
    public static class GuiPrompts
    {
        public static Action<string> ShowMessage = text => System.Windows.MessageBox.Show(text);

        public static Func<string, PasteOverwriteMessageWindowResult> AskOverwrite = text => PasteOverwriteMessageWindow.ShowBox(text);
    }
}
