/*
 * Text box that shows a gray italic placeholder (EmptyText) while it is unfocused and empty, and
 * hides that placeholder from readers of Text. The DisplayingEmptyText flag records whether
 * base.Text currently holds the placeholder. The focus handlers and OnTextChanged switch the flag
 * through DisplayEmptyText, which also applies the matching style.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace CYNOTOR.CustomControls
{
    public partial class EnhancedTextBox : TextBox
    {
        /// <summary>
        /// True while base.Text holds the placeholder rather than user text; every change goes
        /// through DisplayEmptyText except the forced reset in OnTextChanged.
        /// </summary>
        bool DisplayingEmptyText;

        private string _EmptyText;
        public string EmptyText
        {
            get
            {
                return this._EmptyText;
            }
            set
            {
                this._EmptyText = value;
                // The placeholder is written into the box at once, even when user text is showing
                // or the box has focus.
                base.Text = EmptyText;
            }
        }

        /// <summary>
        /// Hides TextBox.Text, so only callers holding an EnhancedTextBox reference use this
        /// version; code using a TextBox reference reads base.Text, placeholder included.
        /// </summary>
        public new string Text
        {

            get
            {
                // While the placeholder is shown, readers get an empty string instead of the
                // placeholder.
                if (DisplayingEmptyText)
                { return string.Empty; }
                else { return base.Text; }
            }
            set
            {
                if (!(IsFocused) && ( string.IsNullOrEmpty(value)))
                {
                    DisplayEmptyText(true);
                }
                DisplayEmptyText(false);
                base.Text = value;
            }
        }

        public EnhancedTextBox()
        {
            this.InitializeComponent();
            this.GotFocus += EnhancedTextBox_GotFocus;
            this.LostFocus += EnhancedTextBox_LostFocus;
            // Starts in placeholder mode; EmptyText may still be null at this point.
            this.DisplayEmptyText(true);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // When the text of an unfocused box becomes empty, the placeholder is put back and
            // base TextChanged handling is skipped for that change.
            if (!(this.IsFocused) && (base.Text == string.Empty))
            {
               // Clearing the flag first forces DisplayEmptyText past its early return, so the
               // placeholder is rewritten even if the flag was already set.
               DisplayingEmptyText = false;
               DisplayEmptyText(true);
               
                return;
            }            
            base.OnTextChanged(e);
        }
        private void EnhancedTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!DisplayingEmptyText)
            { return; }
            this.DisplayEmptyText(false);
            base.Text = string.Empty;
        }

        private void EnhancedTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (base.Text == string.Empty)
            {
                this.DisplayEmptyText(true);
            }
        }

        private void DisplayEmptyText(bool Display)
        {
            // A request for the current state does nothing, so style and text are not rewritten.
            if (DisplayingEmptyText == Display)
            {
                return;
            }

            DisplayingEmptyText = Display;
            if (DisplayingEmptyText)
            {
                this.FontStyle = FontStyles.Italic;
                this.Foreground = (Brush)Brushes.Gray;
                base.Text = this.EmptyText;
            }
            else
            {
                this.FontStyle = FontStyles.Normal;
                this.Foreground = (Brush)Brushes.Black;
            }
        }
    }
}
