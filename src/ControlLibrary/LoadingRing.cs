using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace LoadingRing
{
    /// <summary>
    /// Base of the busy rings: its ring, drawn in a 100 x 100 box and scaled to the control,
    /// turns endlessly. RingFill is the ring's brush.
    /// </summary>
    public abstract class LoadingRingBase : UserControl
    {
        public static readonly DependencyProperty RingFillProperty = DependencyProperty.Register(
            nameof(RingFill), typeof(Brush), typeof(LoadingRingBase), new PropertyMetadata(Brushes.SteelBlue));

        public Brush RingFill
        {
            get { return (Brush)GetValue(RingFillProperty); }
            set { SetValue(RingFillProperty, value); }
        }

        protected LoadingRingBase()
        {
            FrameworkElement ring = CreateRing();
            var turn = new RotateTransform();
            ring.RenderTransformOrigin = new Point(0.5, 0.5);
            ring.RenderTransform = turn;
            Content = new Viewbox { Child = ring };
            turn.BeginAnimation(RotateTransform.AngleProperty,
                new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1.2)) { RepeatBehavior = RepeatBehavior.Forever });
        }

        protected abstract FrameworkElement CreateRing();

        /// <summary>
        /// Paints property of shape with RingFill.
        /// </summary>
        protected Shape Fill(Shape shape, DependencyProperty property)
        {
            shape.SetBinding(property, new Binding(nameof(RingFill)) { Source = this });
            return shape;
        }
    } // LoadingRingBase

    /// <summary>
    /// Eight dots that fade along the circle.
    /// </summary>
    public class LoadingDottedRing : LoadingRingBase
    {
        protected override FrameworkElement CreateRing()
        {
            var canvas = new Canvas { Width = 100, Height = 100 };
            for (int i = 0; i < 8; i++)
            {
                double angle = i * Math.PI / 4;
                var dot = Fill(new Ellipse { Width = 14, Height = 14, Opacity = (i + 1) / 8.0 }, Shape.FillProperty);
                Canvas.SetLeft(dot, 50 + 40 * Math.Cos(angle) - 7);
                Canvas.SetTop(dot, 50 + 40 * Math.Sin(angle) - 7);
                canvas.Children.Add(dot);
            }
            return canvas;
        }
    } // LoadingDottedRing

    /// <summary>
    /// Three quarters of a circle.
    /// </summary>
    public class LoadingArc : LoadingRingBase
    {
        protected override FrameworkElement CreateRing()
        {
            return Fill(new Path
            {
                Width = 100,
                Height = 100,
                StrokeThickness = 10,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                Data = Geometry.Parse("M 50,5 A 45,45 0 1 1 5,50")
            }, Shape.StrokeProperty);
        }
    } // LoadingArc

    /// <summary>
    /// A pale full ring with a quarter of it solid.
    /// </summary>
    public class LoadingSolidRing : LoadingRingBase
    {
        protected override FrameworkElement CreateRing()
        {
            var grid = new Grid { Width = 100, Height = 100 };
            grid.Children.Add(Fill(new Ellipse { StrokeThickness = 10, Opacity = 0.3 }, Shape.StrokeProperty));
            grid.Children.Add(Fill(new Path { StrokeThickness = 10, Data = Geometry.Parse("M 50,5 A 45,45 0 0 1 95,50") }, Shape.StrokeProperty));
            return grid;
        }
    } // LoadingSolidRing
}
