namespace NgConfig.gui.Windows
{
    /// <summary>
    /// The answers of PasteOverwriteMessageWindow.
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
