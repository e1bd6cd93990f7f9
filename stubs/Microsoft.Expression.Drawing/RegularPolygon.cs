// Stands in for the Blend SDK shape library Microsoft.Expression.Drawing (not served by a package registry
// here): only RegularPolygon with PointCount and InnerRadius, the one shape 005's XAML names. Own small
// replacement: a star/polygon inscribed in the element's box (InnerRadius 1 = plain regular polygon).
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Shapes")]

namespace Microsoft.Expression.Shapes
{
    public class RegularPolygon : Shape
    {
        public static readonly DependencyProperty PointCountProperty = DependencyProperty.Register("PointCount", typeof(double), typeof(RegularPolygon),
            new FrameworkPropertyMetadata(6d, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty InnerRadiusProperty = DependencyProperty.Register("InnerRadius", typeof(double), typeof(RegularPolygon),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsRender));

        public double PointCount { get { return (double)GetValue(PointCountProperty); } set { SetValue(PointCountProperty, value); } }
        public double InnerRadius { get { return (double)GetValue(InnerRadiusProperty); } set { SetValue(InnerRadiusProperty, value); } }

        protected override Geometry DefiningGeometry
            {
            get
                {
                int n = Math.Max(3, (int)PointCount);
                double w = double.IsNaN(Width) ? ActualWidth : Width, h = double.IsNaN(Height) ? ActualHeight : Height;
                Point c = new Point(w / 2, h / 2);
                StreamGeometry g = new StreamGeometry();
                using (StreamGeometryContext ctx = g.Open())
                    {
                    bool star = InnerRadius < 1;
                    int steps = star ? 2 * n : n;
                    for (int i = 0; i < steps; i++)
                        {
                        double r = (star && i % 2 == 1) ? InnerRadius : 1, a = Math.PI * 2 * i / steps - Math.PI / 2;
                        // Points touch the box edge with no inset for StrokeThickness; the Blend
                        // shape insets by half the stroke so it stays inside.
                        Point p = new Point(c.X + r * w / 2 * Math.Cos(a), c.Y + r * h / 2 * Math.Sin(a));
                        if (i == 0) ctx.BeginFigure(p, true, true); else ctx.LineTo(p, true, false);
                        }
                    }
                g.Freeze();
                return g;
                }
            }
    }
}
