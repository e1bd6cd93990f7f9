/*
 * A single shared RoutedCommand carrying no logic; bindings supply its handlers.
 */
using System.Windows.Input;

namespace ZENNETRA
{
    static class CustomCommands
    {
        public static RoutedCommand AddRemoveBookmark = new RoutedCommand();

    }
}
