/*
 * Text field that shows its value in a read-only text layer and switches to an editable box on
 * double-click or when a caller selects it. Entering edit mode collapses tbText and focuses
 * tbEdit; Enter moves focus to the enclosing TreeViewItem, and losing focus shows tbText again, so
 * the display layer returns either way. Clicks on the display layer mark the enclosing
 * TreeViewItem selected, and the numeric keypad plus and minus keys insert a sign at the caret.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NgConfig.gui.Code;

namespace NgConfig.gui.Controls
{
    /// <summary>
    /// Interaction logic for DoubleClickTextBox.xaml
    /// </summary>
    public partial class DoubleClickTextBox : UserControl
    {
        /// <summary>
        /// These strings are the names the dependency properties are registered under, and each
        /// matches its CLR wrapper so XAML can resolve them.
        /// </summary>
        private const string TextColorDependencyPropertyName = "TextColor";
        private const string TextIsBoldDependencyPropertyName = "TextIsBold";
        private const string TextDependencyPropertyName = "TextValue";

        public DoubleClickTextBox()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty TextColorProperty =
            DependencyProperty.Register(TextColorDependencyPropertyName, typeof(System.Windows.Media.SolidColorBrush), typeof(DoubleClickTextBox), new PropertyMetadata(null));

        public System.Windows.Media.SolidColorBrush TextColor
        {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public static readonly DependencyProperty TextIsBoldProperty =
            DependencyProperty.Register(TextIsBoldDependencyPropertyName, typeof(bool), typeof(DoubleClickTextBox), new PropertyMetadata(false));

        public bool TextIsBold
        {
            get { return (bool)GetValue(TextIsBoldProperty); }
            set
            {
                SetValue(TextIsBoldProperty, value);
                // The font weight is set here in the wrapper, so only assignments through this
                // property change it; values given through a binding or style go straight to the
                // dependency property and do not run this line.
                tbEdit.FontWeight = TextIsBold ? FontWeights.Bold : FontWeights.Normal;
            }
        }


        public static readonly DependencyProperty TextValueProperty =
            DependencyProperty.Register(TextDependencyPropertyName, typeof(String), typeof(DoubleClickTextBox), new PropertyMetadata(null));

        public String TextValue
        {
            get { return GetValue(TextValueProperty) as string; }
            set { SetValue(TextValueProperty, value); }
        }

        private void tbText_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectTextBox();
        }

        public void SelectTextBox()
        {
            tbText.Visibility = Visibility.Collapsed;
            tbEdit.Focus();
            tbEdit.SelectionStart = tbEdit.Text.Length + 1;
        }

        /// <summary>
        /// Same switch to edit mode as SelectTextBox, but the whole text is selected so that typing
        /// replaces it.
        /// </summary>
        public void SelectAllTextBox()
        {
            tbText.Visibility = Visibility.Collapsed;
            tbEdit.Focus();
            tbEdit.SelectionStart = 0;
            tbEdit.SelectionLength = tbEdit.Text.Length;
        }

        public void DeselectTextBox()
        {
            Keyboard.ClearFocus();
        }

        /// <summary>
        /// Handles the Focus switch, in the DoubleClick textbox Text Display view.
        /// </summary>
        /// <param name="sender">object sending this request</param>
        /// <param name="e">the mouse event args</param>
        private void tbText_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //get the treeViewItem and "Select" it, this is so we get correct highlight selection....
            //since it is not the original "clicked" object, that caused this event
            UIHelpers.TryFindParent<TreeViewItem>((System.Windows.DependencyObject)e.OriginalSource).IsSelected = true;
        }

        /// <summary>
        /// Handles the Focus switch, in the DoubleClick textbox edit mode.
        /// </summary>
        /// <param name="sender">object sending this request</param>
        /// <param name="e">the key event args</param>
        private void tbEdit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Moving focus to the enclosing TreeViewItem takes it from tbEdit and ends the edit;
            // the display layer is shown here as well as in tbEdit_LostFocus.
            if (e.Key == Key.Enter)
            {
                UIHelpers.TryFindParent<TreeViewItem>((System.Windows.DependencyObject)e.OriginalSource).Focus();
                tbText.Visibility = Visibility.Visible;
            }
            // Keypad plus and minus insert a sign at the caret, and the key is marked handled so
            // the text box does not act on it again; for example, text 12 with the caret at 1 and
            // minus pressed becomes 1-2 with the caret at 2.
            if (e.Key == Key.Add || e.Key == Key.Subtract)
            {
                TextBox textBox = (TextBox)sender;
                if (e.Key == Key.Add || e.Key == Key.Subtract)
                {
                    string sign = (e.Key == Key.Add) ? "+" : "-";
                    int index = textBox.CaretIndex;
                    textBox.Text = textBox.Text.Insert(index, sign);
                    textBox.CaretIndex = index + 1;
                    e.Handled = true;
                }
            }
        }
        
        private void tbEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            tbText.Visibility = Visibility.Visible;
        }
    }
}
