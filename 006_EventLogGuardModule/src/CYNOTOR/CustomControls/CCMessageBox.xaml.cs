/*
 * Enumerations for message box button sets and answers; Unspecified is the default result.
 */
namespace CYNOTOR.CustomControls
{
    public enum MessageBoxButtons : int
    {
        YesNo,
        Ok,
        YesNoCancel
    }
    public enum MessageBoxResult : short
    {
        Unspecified,
        Yes,
        No,
        Cancel
    }
}
