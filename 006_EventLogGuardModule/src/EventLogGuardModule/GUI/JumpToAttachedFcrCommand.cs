/*
 * Defines a routed UI command for jumping to an attached FCR, bound to Ctrl+J.
 */
using System.Windows.Input;

namespace EventLogGuardModule.GUI
{
    internal class JumpToAttachedFcrCommand : RoutedUICommand
    {
        public JumpToAttachedFcrCommand()
        {
            Text = "Jump to attached FCR";
            InputGestures.Add(new KeyGesture(Key.J, ModifierKeys.Control));
        }
    }
}
