/*
 * Adorners that lay a templated chrome control over a designer item. Each adorner builds one
 * chrome and sets its DataContext to the adorned item, so the chrome's template can bind to it.
 * The chrome sits in a VisualCollection, which VisualChildrenCount and GetVisualChild expose to
 * WPF layout and rendering. ArrangeOverride then stretches the chrome over the adorner's full
 * bounds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SOLRENIA
{
  public class ResizeRotateAdorner : Adorner
  {
    private VisualCollection visuals;
    private ResizeRotateChrome chrome;

    protected override int VisualChildrenCount
    {
      get { return visuals.Count; }
    }

    public ResizeRotateAdorner(ContentControl designerItem)
      : base(designerItem)
    {

      SnapsToDevicePixels = true;
      chrome = new ResizeRotateChrome();
      chrome.DataContext = designerItem;

      // The collection makes the chrome a visual child of this adorner. Without it the chrome
      // would not be in the visual tree and would not render.
      visuals = new VisualCollection(this);
      visuals.Add(chrome);
    }

    // Arrange the Adorners
    protected override Size ArrangeOverride(Size arrangeBounds)
    {
      chrome.Arrange(new Rect(arrangeBounds));

      return arrangeBounds;
    }
    protected override Visual GetVisualChild(int index)
    {
      return visuals[index];
    }
  }

  public class ResizeRotateChrome : Control
  {
    static ResizeRotateChrome()
    {
      // Overriding the default style key makes WPF take this control's look from a theme style
      // keyed on its own type.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeRotateChrome), new FrameworkPropertyMetadata(typeof(ResizeRotateChrome)));
    }
  }

  public class SizeAdorner : Adorner
  {

    private SizeChrome chrome;
    private VisualCollection visuals;
    private ContentControl designerItem;

    protected override int VisualChildrenCount
    {
      get { return visuals.Count; }
    }

    public SizeAdorner(ContentControl designerItem)
      : base(designerItem)
    {
      this.SnapsToDevicePixels = true;
      this.designerItem = designerItem;
      chrome = new SizeChrome();
      chrome.DataContext = designerItem;
      visuals = new VisualCollection(this);
      visuals.Add(chrome);
    }

    protected override Visual GetVisualChild(int index)
    {
      return visuals[index];
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
      chrome.Arrange(new Rect(new Point(0, 0), arrangeBounds));
      return arrangeBounds;
    }
  }
  
  public class SizeChrome : Control
  {

    static SizeChrome()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(SizeChrome), new FrameworkPropertyMetadata(typeof(SizeChrome)));
    }
  }
}
