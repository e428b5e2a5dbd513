using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// The start-up screen's busy indicator (StartupView's "pbar"): a ring in the Background brush with a quarter arc in
    /// the Foreground brush that turns while the control is visible.
    /// </summary>
    public class CircularProgressBar : Control
    {
        private readonly RotateTransform _rotation = new RotateTransform();
        private readonly DoubleAnimation _spin = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1))) { RepeatBehavior = RepeatBehavior.Forever };

        public CircularProgressBar()
        {
            RenderTransform = _rotation;
            RenderTransformOrigin = new Point(0.5, 0.5);
            IsVisibleChanged += (sender, e) =>
            {
                // Turning only while visible: a collapsed indicator costs nothing.
                _rotation.BeginAnimation(RotateTransform.AngleProperty, (bool)e.NewValue ? _spin : null);
            };
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double thickness = Math.Max(2, Math.Min(ActualWidth, ActualHeight) / 8);
            double radius = (Math.Min(ActualWidth, ActualHeight) - thickness) / 2;
            if (radius <= 0)
                return;

            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            if (Background != null)
            {
                Brush ring = Background.CloneCurrentValue();
                ring.Opacity = 0.3;
                drawingContext.DrawEllipse(null, new Pen(ring, thickness), center, radius, radius);
            }

            // A quarter of the ring, from twelve to three o'clock.
            var arc = new StreamGeometry();
            using (StreamGeometryContext context = arc.Open())
            {
                context.BeginFigure(new Point(center.X, center.Y - radius), false, false);
                context.ArcTo(new Point(center.X + radius, center.Y), new Size(radius, radius), 0, false, SweepDirection.Clockwise, true, false);
            }
            drawingContext.DrawGeometry(null, new Pen(Foreground ?? Brushes.White, thickness) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, arc);
        }
    }
}
