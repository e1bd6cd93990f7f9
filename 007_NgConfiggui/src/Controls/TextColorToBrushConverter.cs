using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace NgConfig.gui.Controls
{
    /// <summary>
    /// Turns a node's GuiNode.TextColors into the brush its text boxes are drawn with: edited nodes (not yet
    /// committed) stand out in red, the others are black. Exposed as a markup extension like the other converters.
    /// </summary>
    public class TextColorToBrushConverter : MarkupExtension, IValueConverter
    {
        private static TextColorToBrushConverter instance;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is GuiNode.TextColors && (GuiNode.TextColors)value == GuiNode.TextColors.Edit) ? Brushes.Red : Brushes.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return instance ?? (instance = new TextColorToBrushConverter());
        }
    }
}
