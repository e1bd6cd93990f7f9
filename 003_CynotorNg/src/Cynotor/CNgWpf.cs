/*
 * Adds Show Log, Show Trace and Show NG GUI items to the context menu of the WPF main window and
 * wires their clicks to CNg handlers. IsWpfLoaded tells whether the WPF assembly is loaded.
 * AddContextMenu does the work on the dispatcher thread and creates the menu when the window has
 * none.
 */
using System;
using System.Linq;
using System.Threading;

namespace Cynotor.Ng
    {
    /// <summary>
    /// The WPF part of CNg.AddContextMenu. It is kept apart from CNg because a method that names a
    /// WPF type cannot run where PresentationFramework is missing (Mono); CNg calls it only when
    /// PresentationFramework is loaded.
    /// </summary>
    internal static class CNgWpf
        {
        /// <summary>
        /// Looks only at assemblies already loaded, by simple name, so a referenced but not yet
        /// loaded PresentationFramework counts as absent.
        /// </summary>
        internal static bool IsWpfLoaded()
            {
            return AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework");
            }

        /// <summary>
        /// True only when the items were added; false with no WPF application or no main window
        /// yet.
        /// </summary>
        internal static bool AddContextMenu(CNg ng)
            {
            if (System.Windows.Application.Current != null)
                {
                // WPF objects may only be touched on their dispatcher thread, so the call is
                // redone there through CNg.AddContextMenu and its result returned, with this
                // thread blocked until it finishes.
                if (System.Windows.Application.Current.Dispatcher.Thread != Thread.CurrentThread)
                    return System.Windows.Application.Current.Dispatcher.Invoke(() => ng.AddContextMenu());

                if (System.Windows.Application.Current.MainWindow != null)
                    {
                    var MainWindowContextMenu = System.Windows.Application.Current.MainWindow.ContextMenu;
                    // An existing menu is kept and the new items go after its own.
                    if (MainWindowContextMenu == null)
                        {
                        MainWindowContextMenu = new System.Windows.Controls.ContextMenu();
                        System.Windows.Application.Current.MainWindow.ContextMenu = MainWindowContextMenu;
                        }

                    var menuItem1 = new System.Windows.Controls.MenuItem() { Header = "Show Log" };
                    var menuItem2 = new System.Windows.Controls.MenuItem() { Header = "Show Trace" };
                    var menuItem3 = new System.Windows.Controls.MenuItem() { Header = "Show NG GUI" };

                    menuItem1.Click += new System.Windows.RoutedEventHandler(ng.ShowLogClicked);
                    menuItem2.Click += new System.Windows.RoutedEventHandler(ng.ShowTraceClicked);
                    menuItem3.Click += new System.Windows.RoutedEventHandler(ng.ShowNgGuiClicked);

                    // Each successful call appends another three items.
                    MainWindowContextMenu.Items.Add(menuItem1);
                    MainWindowContextMenu.Items.Add(menuItem2);
                    MainWindowContextMenu.Items.Add(menuItem3);

                    return true;
                    }
                }
            return false;
            }
        }
    }
