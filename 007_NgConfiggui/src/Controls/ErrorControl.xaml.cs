/*
 * User control that holds an error text and a retry button; pressing the button raises
 * ErrorRetryEvent so the owner can retry. Changes to the Text dependency property pass through one
 * static callback that dispatches on the property name.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NgConfig.gui.Controls
{
    /// <summary>
    /// Interaction logic for ErrorControl.xaml
    /// </summary>
    public partial class ErrorControl : UserControl
    {
        private const string TextDependencyPropertyName = "Text";

        // propagate errors into the upstream.
        public delegate void ErrorRetryEventHandler(object sender, EventArgs e);
        public event ErrorRetryEventHandler ErrorRetryEvent;

        /// <summary>
        /// Shared change callback registered in TextProperty's metadata; it picks the handler by
        /// registered name and throws for any property it has no case for.
        /// </summary>
        private static void OnDependencyPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            string propertyName = e.Property.Name;
            switch (propertyName)
            {
                case TextDependencyPropertyName:
                    ((ErrorControl)o).OnTextPropertyChanged(Convert.ToString(e.NewValue));
                    break;
                default:
                    throw new NotImplementedException(string.Format("OnDependencyPropertyChanged not implemented for property {0}", e.Property.Name));
            }
        }
        // Gets or sets the Text, a DependencyProperty
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(TextDependencyPropertyName, typeof(String), typeof(ErrorControl), new PropertyMetadata(null, new PropertyChangedCallback(OnDependencyPropertyChanged)));
        public String Text
        {
            get { return GetValue(TextProperty) as string; }
            set { SetValue(TextProperty, value); }
        }

        private void OnTextPropertyChanged(string text)
        {
        }

        public ErrorControl()
        {
            InitializeComponent();
        }

        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            // With no subscribers the event field is null, so the check keeps a click from
            // throwing; the control itself is passed as sender.
            if (ErrorRetryEvent != null)
            { ErrorRetryEvent.Invoke(this, new EventArgs()); }
        }
    }
}
