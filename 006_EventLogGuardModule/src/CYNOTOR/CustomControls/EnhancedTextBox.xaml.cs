using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CYNOTOR.CustomControls
{
    /// <summary>
    /// Este control Textbox permite mostrar un texto inicial de ejemplo dentro del propio textbox, que desaparecerá al ser seleccionado.
    /// </summary>
    public partial class EnhancedTextBox : System.Windows.Controls.TextBox
    {

        // Determina si el TextBox está mostrando su texto vacío actualmente
        private bool DisplayingEmptyText = false;

        // Almacena el texto vacío del TextBox
        private string _EmptyText;
        public string EmptyText
        {
            get
            {
                // Este valor se especifica antes que el valor Text, por lo que se puede actualizar en este punto
                return _EmptyText;
            }
            set
            {
                _EmptyText = value;
                // Writes the hint straight into base.Text; DisplayingEmptyText and the grey italic
                // style are left as they are.
                base.Text = EmptyText;
            }
        }

        /// <summary>
        /// Gets o Sets el texto del textbox.
        /// </summary>
        public new string Text
        {
            get
            {
                // Si actualmente se muestra el texto vacio, retornar una cadena vacia
                if (DisplayingEmptyText)
                {
                    // While the hint is on screen base.Text holds the hint, so readers of Text get
                    // an empty string instead.
                    return string.Empty;
                }

                // De lo contrario, retornar el texto
                return base.Text;
            }
            set
            {
                // El texto se revisa antes de que sea mostrado, por lo que no necesitamos
                // que se revise por el cambio de color en este punto
                if (!IsFocused && string.IsNullOrEmpty(value))
                {
                    DisplayEmptyText(true);
                }

                DisplayEmptyText(false);
                // Text hides base.Text with new, so data bindings and code holding the control as
                // a plain TextBox reach base.Text and skip this setter.
                base.Text = value;
            }
        }

        public EnhancedTextBox()

            : base()
        {
            InitializeComponent();

            // Agregar controladores de eventos para el manejo del GotFocus / LostFocus events
            this.GotFocus += new RoutedEventHandler(EnhancedTextBox_GotFocus);
            this.LostFocus += new RoutedEventHandler(EnhancedTextBox_LostFocus);

            // Starts in the hint state with grey italic style; the hint text itself appears once
            // EmptyText is assigned.
            DisplayEmptyText(true);
        }

        // Se llama cuando el texto de cambios de TextBox
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Si el control perdió el foco y el texto en la base es una cadena vacía, mostramos el emptytext del textbox de nuevo
            // Esto se hace para que cuando el usuario selecciona texto y presiona la tecla suprimir, pueda mostrar el textbox vacío
            // de nuevo
            if (!IsFocused && base.Text == String.Empty)
            {
                // The flag is cleared first because DisplayEmptyText acts only when the state
                // changes; without this the hint would not be written back. This branch skips
                // base.OnTextChanged, so no TextChanged event is raised for it.
                DisplayingEmptyText = false;
                DisplayEmptyText(true);
            }
            else
            {
                // Seguir el rastro de cambios de texto normalmente
                base.OnTextChanged(e);
            }
        }

        /// <summary>
        /// Se llama cuando EnchancedTextBox ha recibido el foco
        /// </summary>
        void EnhancedTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Cuando el control se centra y muestra el texto vacío, es importante eliminar el mismo
            // y regresarlo al estado TextBox normal, ya que cualquier texto que se introduzca
            // de otro modo se integrará con el texto vacío
            if (DisplayingEmptyText)
            {
                // MostrarEmptyText de un valor false en este caso, porque el TextBox
                // ya podrá contener datos en el texto
                DisplayEmptyText(false);
                // Leaving the hint state does not clear base.Text, so the hint is removed here.
                base.Text = string.Empty;
            }
        }

        /// <summary>
        /// Se llama cuando EnhancedTextBox ha perdido el foco
        /// </summary>
        void EnhancedTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Cuando el cuadro de texto esta vacio por debajo de él, necesitamos
            // mostrar el texto vacio para completar el ciclo
            if (base.Text == string.Empty)
            {
                DisplayEmptyText(true);
            }
        }

        /// <summary>
        /// Muestra el estado del texto vacío
        /// </summary>
        /// <param name="Display">True para volver a mostrar el estado del texto vacío o False para volver al estado normal TextBox</param>
        private void DisplayEmptyText(bool Display)
        {
            // Repeated calls with the same value do nothing, not even rewriting the hint.
            if (DisplayingEmptyText != Display)
            {
                DisplayingEmptyText = Display;

                // NOTE: La tipografía y el color predeterminado se especifica en el control explícitamente porque nosotros queremos que se comporte
                // lo más parecido posible a un verdadero control común y corriente de TextBox de manera predeterminada.
                // Si, el control es un ejemplo del tipo de producto que se mostrará en su lugar se podría salir del muestreo y establecer el texto
                // predeterminado y el color de los controles externos en lugar de  la propiedad por defecto establecida en su interior

                if (DisplayingEmptyText)
                {
                    FontStyle = FontStyles.Italic;
                    Foreground = Brushes.Gray;
                    // Writing the hint re-enters OnTextChanged and, when the hint is not empty,
                    // raises TextChanged with the hint in base.Text.
                    base.Text = EmptyText;
                }
                else
                {
                    FontStyle = FontStyles.Normal;
                    // Black is fixed here, so a Foreground set from outside is replaced each time
                    // the hint state ends.
                    Foreground = Brushes.Black;
                }
            }
        }
    }
}
