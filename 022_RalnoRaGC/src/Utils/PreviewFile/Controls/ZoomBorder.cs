using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Utils.PreviewFile.Controls
{
    /// <summary>
    /// The frame of the picture preview: the wheel zooms its content around the mouse, dragging
    /// with the left button moves it, and the right button puts it back as it was.
    /// </summary>
    public class ZoomBorder : Border
    {
        private readonly ScaleTransform _scale = new ScaleTransform();
        private readonly TranslateTransform _move = new TranslateTransform();
        private Point _start;
        private Point _origin;

        public override UIElement Child
        {
            get { return base.Child; }
            set
            {
                if (value != null)
                {
                    value.RenderTransform = new TransformGroup { Children = { _scale, _move } };
                    value.RenderTransformOrigin = new Point(0, 0);
                }
                base.Child = value;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (Child == null)
                return;
            double zoom = e.Delta > 0 ? 0.2 : -0.2;
            if (zoom < 0 && _scale.ScaleX < 0.4)
                return;
            Point position = e.GetPosition(Child);
            double x = position.X * _scale.ScaleX + _move.X;
            double y = position.Y * _scale.ScaleY + _move.Y;
            _scale.ScaleX += zoom;
            _scale.ScaleY += zoom;
            _move.X = x - position.X * _scale.ScaleX;
            _move.Y = y - position.Y * _scale.ScaleY;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (Child == null)
                return;
            _start = e.GetPosition(this);
            _origin = new Point(_move.X, _move.Y);
            Cursor = Cursors.Hand;
            CaptureMouse();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
            Cursor = Cursors.Arrow;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!IsMouseCaptured)
                return;
            Vector moved = _start - e.GetPosition(this);
            _move.X = _origin.X - moved.X;
            _move.Y = _origin.Y - moved.Y;
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            _scale.ScaleX = _scale.ScaleY = 1;
            _move.X = _move.Y = 0;
        }
    }
}
