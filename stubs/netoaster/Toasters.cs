// Stands in for the netoaster toast-notification library (not served by a package registry here): only
// ErrorToaster.Toast, SuccessToaster.Toast and the two enums 005 names. Own small replacement: a borderless
// topmost window in the bottom right corner of the work area that closes itself after a few seconds.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace netoaster
{
    public enum ToasterPosition { ApplicationBottomRight }

    public enum ToasterAnimation { SlideInFromRight }

    public static class ErrorToaster
    {
        public static void Toast(string message = "Error", ToasterPosition position = ToasterPosition.ApplicationBottomRight, ToasterAnimation animation = ToasterAnimation.SlideInFromRight, double margin = 10d)
            {
            Toaster.Show(message, Brushes.DarkRed, margin);
            }
    }

    public static class SuccessToaster
    {
        public static void Toast(string message = "Success", ToasterPosition position = ToasterPosition.ApplicationBottomRight, ToasterAnimation animation = ToasterAnimation.SlideInFromRight, double margin = 10d)
            {
            Toaster.Show(message, Brushes.DarkGreen, margin);
            }
    }

    internal static class Toaster
    {
        internal static void Show(string message, Brush background, double margin)
            {
            Window w = new Window
                {
                WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false, Topmost = true,
                SizeToContent = SizeToContent.WidthAndHeight, Background = background, ShowActivated = false,
                Content = new TextBlock { Text = message, Foreground = Brushes.White, Margin = new Thickness(12), MaxWidth = 360, TextWrapping = TextWrapping.Wrap }
                };
            w.Loaded += (s, e) =>
                {
                w.Left = SystemParameters.WorkArea.Right - w.ActualWidth - margin;
                w.Top = SystemParameters.WorkArea.Bottom - w.ActualHeight - margin;
                };
            DispatcherTimer t = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
            t.Tick += (s, e) => { t.Stop(); w.Close(); };
            w.Show();
            t.Start();
            }
    }
}
