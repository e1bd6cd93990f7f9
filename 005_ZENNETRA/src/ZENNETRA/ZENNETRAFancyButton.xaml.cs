/*
 * A user control with a main area and a settings button. Each click is reported both as a plain
 * CLR event and as a bubbling routed event, so handlers can attach on the control or on an
 * ancestor. It also defines an attached Image property and a passthrough for the label text.
 * HasBeenClicked latches on the first settings click. After that, OptionsClick no longer fires,
 * the settings button stays visible when the mouse leaves, and the ShowOptions storyboard no
 * longer plays on hover.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZENNETRA
{
    public partial class ZENNETRAFancyButton : UserControl
    {

        /// <summary>
        /// Registered as attached, so GetImage and SetImage work on any DependencyObject; the
        /// default is null.
        /// </summary>
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.RegisterAttached("Image", typeof(ImageSource), typeof(ZENNETRAFancyButton),
                new FrameworkPropertyMetadata((ImageSource)null));
        /// <summary>
        /// Public and writable, so outside code can reset it to restore the one-time OptionsClick
        /// and the hover animation.
        /// </summary>
        public bool HasBeenClicked = false;

        /// <summary>
        /// Reads and writes the label's text directly; as a plain CLR property it cannot be the
        /// target of a binding.
        /// </summary>
        public string SetFancyButtonLabel
        {
            set
            {
                FancyButtonLabel.Text = value;
            }
            get
            {
                return FancyButtonLabel.Text;
            }
        }

        public static ImageSource GetImage(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(ImageProperty);
        }

        public static void SetImage(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(ImageProperty, value);
        }

        public event EventHandler SettingsClicked;

        public event EventHandler MainClicked;

        public event RoutedEventHandler OptionsClick
        {
            add { AddHandler(OptionsClickEvent, value); }
            remove { RemoveHandler(OptionsClickEvent, value); }
        }

        private void RaiseOptionsClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ZENNETRAFancyButton.OptionsClickEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Bubble routing: raised on this control, it climbs through ancestors until a handler
        /// marks it handled.
        /// </summary>
        public static readonly RoutedEvent OptionsClickEvent = EventManager.RegisterRoutedEvent("OptionsClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ZENNETRAFancyButton));

        public event RoutedEventHandler MainClick
        {
            add { AddHandler(MainClickEvent, value); }
            remove { RemoveHandler(MainClickEvent, value); }
        }

        private void RaiseMainClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ZENNETRAFancyButton.MainClickEvent);
            RaiseEvent(newEventArgs);
        }

        public static readonly RoutedEvent MainClickEvent = EventManager.RegisterRoutedEvent("MainClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ZENNETRAFancyButton));

        public ZENNETRAFancyButton()
        {
            InitializeComponent();
        }


        /// <summary>
        /// The plain event fires first, then the routed one; both fire on every main click.
        /// </summary>
        private void Main_Click(object sender, RoutedEventArgs e)
        {
            if (MainClicked != null)
                MainClicked(this, new EventArgs());
            RaiseMainClickEvent();

        }

        /// <summary>
        /// The routed OptionsClick fires only on the first click, while SettingsClicked fires on
        /// every click.
        /// </summary>
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            if (!HasBeenClicked)
            {
                HasBeenClicked = true;
                RaiseOptionsClickEvent();
            }
            if (SettingsClicked != null)
                SettingsClicked(this, new EventArgs());
        }


        /// <summary>
        /// Until the first settings click, the settings button hides again when the pointer leaves.
        /// </summary>
        private void grid_MouseLeave(object sender, MouseEventArgs e)
        {
            Settings.Visibility = HasBeenClicked ? Visibility.Visible : Visibility.Hidden;
        }

        private void grid_MouseEnter(object sender, MouseEventArgs e)
        {
            Settings.Visibility = Visibility.Visible;
            // The animation plays only before the first settings click and only while
            // SettingsClicked has a subscriber. FindResource throws if "ShowOptions" is not among
            // the resources.
            if (!HasBeenClicked && SettingsClicked != null)
            {
                Storyboard sb = (Storyboard)this.FindResource("ShowOptions");
                BeginStoryboard(sb);
            }
        }



    }
}
