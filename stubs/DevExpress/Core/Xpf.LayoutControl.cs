// DevExpress WPF stand-in: DevExpress.Xpf.LayoutControl (layout control, groups, labelled items, group box), plain
// WPF panels and content controls with the members the back office's code and XAML use.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.LayoutControl
{
    public class LayoutGroup : StackPanel
    {
        public static readonly DependencyProperty HeaderProperty = Dp.Of<LayoutGroup, object>(nameof(Header));
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public LayoutGroupView View { get; set; }
        public Thickness Padding { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public LayoutItemLabelsAlignment ItemLabelsAlignment { get; set; }
    }

    public class LayoutControl : LayoutGroup
    {
    }

    public class LayoutItem : ContentControl
    {
        public static readonly DependencyProperty LabelProperty = Dp.Of<LayoutItem, object>(nameof(Label));
        public object Label { get => GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public LayoutItemLabelPosition LabelPosition { get; set; }
    }

    public class GroupBox : HeaderedContentControl
    {
    }

    public enum LayoutGroupView { Group, GroupBox, Tabs }
    public enum LayoutItemLabelsAlignment { Default, Local }
    public enum LayoutItemLabelPosition { Left, Top }
}
