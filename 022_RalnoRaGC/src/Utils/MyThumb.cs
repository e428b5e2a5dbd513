/*
 * Represents a draggable node on a Canvas that carries a title, an integer id and an image path,
 * and joins other nodes through shared LineGeometry objects. LinkTo records a line in this node's
 * StartLines and in the target's EndLines, then puts each end at the centre of its node. After a
 * node moves, UpdateLinks must be called on it so every line touching it follows. A DragDelta
 * handler can be attached at construction to do the moving, and Title is copied into the template
 * when the template is applied.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace RalnoRa.GC.Utils
{
    public class MyThumb : Thumb
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(MyThumb), new UIPropertyMetadata(""));
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(string), typeof(MyThumb), new UIPropertyMetadata(""));
        /// <summary>
        /// Registered without metadata, so Id defaults to 0 until set.
        /// </summary>
        public static readonly DependencyProperty IdProperty = DependencyProperty.Register("Id", typeof(int), typeof(MyThumb));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string ImageSource
        {
            get { return (string)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public int Id
        {
            get { return (int)GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        /// <summary>
        /// Lines that end at this node's centre; another node owns them as StartLines, so one
        /// LineGeometry is shared by both nodes.
        /// </summary>
        public List<LineGeometry> EndLines { get; private set; }
        public List<LineGeometry> StartLines { get; private set; }

        public MyThumb()
        {
            StartLines = new List<LineGeometry>();
            EndLines = new List<LineGeometry>();
        }
        public MyThumb(ControlTemplate template, string title, int id, string imageSource, Point position)
            : this()
        {
            Template = template;
            // Null title and image path are stored as empty strings, so OnApplyTemplate's empty
            // check also covers a null title.
            Title = title != null ? title : string.Empty;
            Id = id;
            ImageSource = imageSource != null ? imageSource : string.Empty;
            SetPosition(position);
        }

        public MyThumb(ControlTemplate template, string title, int id, string imageSource, Point position, DragDeltaEventHandler dragDelta)
            : this(template, title, id, imageSource, position)
        {
            DragDelta += dragDelta;
        }

        /// <summary>
        /// Canvas.GetLeft and GetTop return NaN when no position was set, so the link methods need
        /// this to have run first.
        /// </summary>
        public void SetPosition(Point value)
        {
            Canvas.SetLeft(this, value.X);
            Canvas.SetTop(this, value.Y);
        }

        public LineGeometry LinkTo(MyThumb target)
        {
            LineGeometry line = new LineGeometry();
            StartLines.Add(line);
            target.EndLines.Add(line);
            // Forcing layout on both nodes makes ActualWidth and ActualHeight valid even before
            // first render, so the centres are right. Example: a node at (100, 50) sized 40x20 has
            // its centre at (120, 60).
            this.UpdateLayout();
            target.UpdateLayout();
            line.StartPoint = new Point(Canvas.GetLeft(this) + this.ActualWidth / 2, Canvas.GetTop(this) + this.ActualHeight / 2);
            line.EndPoint = new Point(Canvas.GetLeft(target) + target.ActualWidth / 2, Canvas.GetTop(target) + target.ActualHeight / 2);
            return line;
        }
        /// <summary>
        /// Same as the other overload, but reuses a line the caller already owns, and always
        /// returns true.
        /// </summary>
        public bool LinkTo(MyThumb target, LineGeometry line)
        {
            StartLines.Add(line);
            target.EndLines.Add(line);
            this.UpdateLayout();
            target.UpdateLayout();
            line.StartPoint = new Point(Canvas.GetLeft(this) + this.ActualWidth / 2, Canvas.GetTop(this) + this.ActualHeight / 2);
            line.EndPoint = new Point(Canvas.GetLeft(target) + target.ActualWidth / 2, Canvas.GetTop(target) + target.ActualHeight / 2);
            return true;
        }

        /// <summary>
        /// Moves the start of every outgoing line and the end of every incoming line to this node's
        /// current centre; the node at the other end is not touched.
        /// </summary>
        public void UpdateLinks()
        {
            double left = Canvas.GetLeft(this);
            double top = Canvas.GetTop(this);
            for (int i = 0; i < StartLines.Count; i++)
            {
                StartLines[i].StartPoint = new Point(left + ((this.ActualWidth) / 2), top + (this.ActualHeight) / 2);
            }
            for (int i = 0; i < EndLines.Count; i++)
            {
                EndLines[i].EndPoint = new Point(left + (this.ActualWidth / 2), top + (this.ActualHeight / 2));
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Title is copied only here, when the template is applied; nothing in this class
            // copies later Title changes to the TextBlock.
            if (Title != string.Empty)
            {
                var text = this.Template.FindName("tplTextBlock", this) as TextBlock;
                if (text != null)
                {
                    text.Text = Title;
                }
            }
        }
    }
}
