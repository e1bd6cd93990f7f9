namespace NgConfig.gui.Windows
{
    /// <summary>
    /// The answers of PasteOverwriteMessageWindow. Declared beside the window rather than inside it, so the
    /// paste logic of GuiNode and GuiNodeList loads without WPF.
    /// </summary>
    public enum PasteOverwriteMessageWindowResult
    {
        Ignore = 00,
        Yes = 1,
        No = 2,
        YesToAll = 3,
        NoToAll = 4,
        Cancel = 5

    }
}
