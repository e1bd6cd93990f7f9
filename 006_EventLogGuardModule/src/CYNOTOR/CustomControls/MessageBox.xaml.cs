using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Threading;
using MahApps.Metro.Controls;


namespace CYNOTOR.CustomControls
{
    /// <summary>
    /// Mensaje control personalizado. Sólo se puede invocar en la aplicación UI Thread
    /// </summary>
    public partial class MessageBox : MetroWindow
    {
        // Titulo del mensaje
        public string Caption { get; private set; }

        // Texto del mensaje
        public string Text { get; private set; }
        /// <summary>
        /// Stays Unspecified unless Yes, No or Cancel is chosen, so the Ok button, Enter, Esc on an
        /// Ok box and closing from the title bar all return Unspecified.
        /// </summary>
        private MessageBoxResult Result { get; set; }
        private MessageBoxButtons Buttons { get; set; }
        public Command Cmd { get; private set; }

        private MessageBox(MessageBoxButtons Buttons, Window Owner, string[] ButtonTexts)
        {
            // Cmd exists before DataContext is set further down; it raises no change notification,
            // so the key bindings must find it already in place.
            this.Cmd = new Command(this);
            this.InitializeComponent();
            this.Buttons = Buttons;

            // Tome en cuenta si no se ha especificado una ventana PARENT, intentamos cargarlo desde la aplicación
            if (Owner != null)
            {
                // Obtener el dueño de la ventana parent
                base.Owner = Owner;

                // Mostrar este cuadro en el centro de la ventana parent
                WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // No mostrar este en la barra de tareas del sistema.
                ShowInTaskbar = false;
            }

            else if (Application.Current.MainWindow != this && (Application.Current.MainWindow == null || new WindowInteropHelper(Application.Current.MainWindow).Handle != IntPtr.Zero)) // Nunca te pongas a ti mismo como el parent
            {
                // With no Owner given, the application main window is used unless this box is
                // itself the main window or the main window has not been shown yet, in which case
                // it is centred on screen and shown in the taskbar.
                base.Owner = Application.Current.MainWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ShowInTaskbar = false;
            }
            else // Si no hay ventana parent ni aplicación principal, así que centrarse en la pantalla y mostrar en la barra de tareas
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
                ShowInTaskbar = true;
            }

            // Si se ha configurado una parent window, buscar un icono a traves del parent
            if (base.Owner != null)
            {
                // The owner icon is reused for both the title bar and the image beside the text;
                // with no owner neither is set.
                Icon = base.Owner.Icon;
                imIcon.Source = base.Owner.Icon;
            }

            // Establecer el contexto... Esto se utiliza típicamente en el encuadernado xaml
            this.DataContext = this;
            tbText.DataContext = this;

            // Hacerlo visible
            switch (Buttons)
            {
                case MessageBoxButtons.YesNo:
                    // Exactly one panel is added for each of the three handled values; any other
                    // Buttons value leaves gButtons empty.
                    this.gButtons.Children.Add((Panel)this.FindResource("YesNo"));
                    break;
                case MessageBoxButtons.Ok:
                    this.gButtons.Children.Add((Panel)this.FindResource("Ok"));
                    break;
                case MessageBoxButtons.YesNoCancel:
                    this.gButtons.Children.Add((Panel)this.FindResource("YesNoCancel"));
                    break;
            }

            this.Result = MessageBoxResult.Unspecified;

            if (ButtonTexts != null)
            { 
              // Custom labels go on the panel added above, so ButtonTexts must come with one of
              // the three handled Buttons values.
              StackPanel _sp = (StackPanel)this.gButtons.Children[0];

              // Labels map by position, left to right: with YesNo, { null, "Later" } keeps "Sí"
              // and renames "No" to "Later". Entries past the last button are ignored, and null or
              // empty entries keep the default label.
              for (int i = 0; i< ButtonTexts.Length; ++i)
              {
                if (_sp.Children.Count <= i)
                  break;

                if (!string.IsNullOrEmpty(ButtonTexts[i]))
                  ((Button)_sp.Children[i]).Content = ButtonTexts[i];
              }
            }
        }

        // Un clic del mouse o RETURN en Yes
        private void btYes_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Yes;
            this.Close();
        }

        // Un clic del mouse o RETURN en No
        private void btNo_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.No;
            this.Close();
        }

        // Un clic del mouse o RETURN en Ok. El funcionamiento es el equivalente a btCancel_Click si no ha elegido "Ok"
        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // Un clic del mouse o ESC en No
        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Muestra un marco de mensaje modal (sin hacer nada es equivalent a un clic) siempre que este sea UI Thread
        /// </summary>
        /// <param name="Text">Texto mostrado en el cuadro de mensaje</param>
        /// <param name="Caption">Titulo del cuadro de mensaje</param>
        /// <param name="Buttons">Una de las posibles combinaciones de botones</param>
        /// <param name="Owner">La ventana Parent de este cuadro ( en caso optativo)</param>
        /// <param name="ButtonTexts">Texto optativo para los botones</param>
        /// <returns>El valor que ha sido seleccionado por elUsuario</returns>
        public static MessageBoxResult Show(string Text, string Caption, MessageBoxButtons Buttons, Window Owner=null, string[] ButtonTexts = null)
        {
            // Ejecutar el mensaje en GUI Thread
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                // Invoke is synchronous: the calling thread waits until the dialog closes on the
                // UI thread and then receives its result. Application.Current must not be null.
                return (MessageBoxResult)Application.Current.Dispatcher.Invoke(
                    new Func<string, string, MessageBoxButtons, Window, string[], MessageBoxResult>(
                        MessageBox.Show), Text, Caption, Buttons, Owner, ButtonTexts);                 
            }

            // Estamos en el hilo principal o SYNCHRONOUS invocación de la GUI Thread, por lo que podemos crear el cuadro de mensaje
            MessageBox m = new MessageBox(Buttons, Owner, ButtonTexts);
            m.Caption = Caption;
            m.Text = Text;

            // ShowDialog blocks until a click handler or the title bar closes the window, so
            // Result is final when read below.
            m.ShowDialog();

            // Muestra el mensaje modal
            return m.Result;
        }

        // Control COMMAND interno que maneja la interacción del teclado
        public class Command : System.Windows.Input.ICommand
        {
            private MessageBox Box;

            // El parámetro indica si hay posibilidades que el mensaje es visible o no
            // Basta con comparar el VALOR PASADO POR PARETER
            public bool CanExecute(object parameter)
            {
                // Every key binding passes a string; any other parameter type makes this cast
                // throw.
                string p = (string)parameter;

                // Y and N need YesNo or YesNoCancel, O and Enter need Ok, C needs YesNoCancel, and
                // Esc works with all three; Enter on a YesNo box therefore does nothing.
                if (((p == "Y" || p == "N") && (this.Box.Buttons == MessageBoxButtons.YesNo || this.Box.Buttons == MessageBoxButtons.YesNoCancel)) ||
                     (p=="O" && this.Box.Buttons == MessageBoxButtons.Ok) ||
                     (p == "C" && this.Box.Buttons == MessageBoxButtons.YesNoCancel) ||
                     (p == "Esc" && (this.Box.Buttons == MessageBoxButtons.Ok || this.Box.Buttons == MessageBoxButtons.YesNo || this.Box.Buttons == MessageBoxButtons.YesNoCancel)) ||
                     (p == "Enter" && this.Box.Buttons == MessageBoxButtons.Ok))
                    return true;

                return false;
            }

            /// <summary>
            /// Buttons does not change after construction, so the CanExecute answers stay the same
            /// for the life of the box.
            /// </summary>
            public event EventHandler CanExecuteChanged;

            // El método llamado cuando se pulsa el teclado.
            public void Execute(object parameter)
            {
                switch ((string)parameter)
                {
                    case "Y":
                        {
                            // Keys reuse the click handlers, so a key press and the matching click
                            // set the same Result.
                            this.Box.btYes_Click(this, new RoutedEventArgs());
                            break;
                        }

                    case "N":
                        {
                            this.Box.btNo_Click(this, new RoutedEventArgs());
                            break;
                        }

                    case "O":
                        {
                            this.Box.btOk_Click(this, new RoutedEventArgs());
                            break;
                        }

                    case "C":
                        {
                            this.Box.btCancel_Click(this, new RoutedEventArgs());
                            break;
                        }

                    case "Enter":
                        {
                            this.Box.btOk_Click(this, new RoutedEventArgs());
                            break;
                        }

                    case "Esc":
                        {
                            // Esc gives No for YesNo, Ok for Ok and Cancel for YesNoCancel.
                            switch (this.Box.Buttons)
                            {
                                case MessageBoxButtons.YesNo:
                                    {
                                        this.Box.btNo_Click(this, new RoutedEventArgs());
                                        break;
                                    }

                                case MessageBoxButtons.Ok:
                                    {
                                        this.Box.btOk_Click(this, new RoutedEventArgs());
                                        break;
                                    }

                                case MessageBoxButtons.YesNoCancel:
                                    {
                                        this.Box.btCancel_Click(this, new RoutedEventArgs());
                                        break;
                                    }
                            }
                            break;
                        }
                }
            }

            public Command(MessageBox Box)
            {
                this.Box = Box;

                if (this.CanExecuteChanged != null)
                {
                    this.CanExecuteChanged(this, EventArgs.Empty);
                }
            }
        }
     }
}
