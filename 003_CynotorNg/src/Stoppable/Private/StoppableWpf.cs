using System;

namespace Cynotor.Ng.Stoppable.Private
{
    /// <summary>
    /// The WPF part of StoppableInstances, kept apart so that class loads where WPF is missing (Mono).
    /// </summary>
    internal static class StoppableWpf
    {
        /// <summary>
        /// Queues the close of a System.Windows.Window to its own dispatcher thread.
        /// </summary>
        internal static void CloseWindow(object window)
        {
            var windowToClose = (System.Windows.Window)window;
            windowToClose.Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    windowToClose.Close();
                }));
        }
    }
}
