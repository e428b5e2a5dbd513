using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// An adorner that shows a content over the whole of the element it adorns (AdornerManager's
    /// background).
    /// </summary>
    public class AdornerContentPresenter : Adorner
    {
        private readonly ContentPresenter _presenter = new ContentPresenter();

        public AdornerContentPresenter(UIElement adornedElement) : base(adornedElement)
        {
            AddVisualChild(_presenter);
        }

        public object Content
        {
            get { return _presenter.Content; }
            set { _presenter.Content = value; }
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _presenter;

        protected override Size MeasureOverride(Size constraint)
        {
            _presenter.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _presenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
