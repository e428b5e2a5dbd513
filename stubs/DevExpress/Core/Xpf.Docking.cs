// DevExpress WPF stand-in: DevExpress.Xpf.Docking (dock layout manager, layout groups and panels, document groups,
// their events), plain WPF types with the members the back office's code and XAML use.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.Xpf.Docking.Base;

namespace DevExpress.Xpf.Docking
{
    [ContentProperty(nameof(LayoutRoot))]
    public class DockLayoutManager : Control
    {
        public LayoutGroup LayoutRoot { get; set; }
        public BaseLayoutItem ActiveDockItem { get; set; }
        public ObservableCollection<AutoHideGroup> AutoHideGroups { get; } = new ObservableCollection<AutoHideGroup>();
        public FloatingMode FloatingMode { get; set; }
        public DockController DockController { get; }
        public DockController LayoutController => DockController;
        public System.Collections.ObjectModel.ObservableCollection<FloatGroup> FloatGroups { get; } = new System.Collections.ObjectModel.ObservableCollection<FloatGroup>();
        /// <summary>The panels the user closed (they can be docked again).</summary>
        public ObservableCollection<LayoutPanel> ClosedPanels { get; } = new ObservableCollection<LayoutPanel>();

        public DockLayoutManager() { DockController = new DockController(this); }

        public BaseLayoutItem GetItem(string name) => System.Linq.Enumerable.FirstOrDefault(GetItems(), i => i.Name == name);
        public void SaveLayoutToStream(System.IO.Stream stream) { }
        public void RestoreLayoutFromStream(System.IO.Stream stream) { }

        /// <summary>Every item of the layout, groups and their items, depth first.</summary>
        public BaseLayoutItem[] GetItems()
        {
            var items = new System.Collections.Generic.List<BaseLayoutItem>();
            void Walk(BaseLayoutItem item)
            {
                if (item == null) return;
                items.Add(item);
                if (item is LayoutGroup group)
                    foreach (var child in group.Items) Walk(child);
            }
            Walk(LayoutRoot);
            return items.ToArray();
        }

        public event DockItemActivatedEventHandler DockItemActivated;
        public event DockItemClosedEventHandler DockItemClosed;
        public event DockItemDockingEventHandler DockItemDocking;
        public event DockItemDockingEventHandler DockItemEndDocking;
        public event ShowingDockHintsEventHandler ShowingDockHints;
    }

    public class DockController
    {
        readonly DockLayoutManager _manager;
        public DockController(DockLayoutManager manager) { _manager = manager; }
        public BaseLayoutItem ActiveItem { get; private set; }
        public void Activate(BaseLayoutItem item) => ActiveItem = item;
        public void Dock(BaseLayoutItem item) => _manager.LayoutRoot?.Items.Add(item);
        /// <summary>Docks item beside target (into it when target is a group).</summary>
        public void Dock(BaseLayoutItem item, BaseLayoutItem target, DevExpress.Xpf.Layout.Core.DockType type)
        {
            if (target is LayoutGroup group)
                group.Items.Add(item);
            else if (target?.Parent is LayoutGroup parent)
                parent.Items.Insert(parent.Items.IndexOf(target) + 1, item);
            else
                Dock(item);
        }
        public void Insert(LayoutGroup group, BaseLayoutItem item, int index) => group.Items.Insert(index, item);
        public void RemovePanel(BaseLayoutItem item) => (item.Parent as LayoutGroup)?.Items.Remove(item);
    }

    public class FloatGroup : LayoutGroup
    {
        public bool IsOpen { get; set; }
    }

    public abstract class BaseLayoutItem : ContentControl
    {
        public static readonly DependencyProperty CaptionProperty = Dp.Of<BaseLayoutItem, object>(nameof(Caption));
        public object Caption { get => GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public string ActualCaption => Caption?.ToString();
        public GridLength ItemWidth { get; set; }
        public bool AllowClose { get; set; }
        public bool AllowMaximize { get; set; }
        public bool AllowMinimize { get; set; }
        public bool AllowMove { get; set; }
        public bool AllowDrag { get; set; }
        public bool AllowDock { get; set; }
        public bool AllowDockToCurrentItem { get; set; }
        public bool AllowFloat { get; set; }
        public bool AllowHide { get; set; }
        public bool AllowSizing { get; set; }
        public bool AllowContextMenu { get; set; }
        public bool AllowRename { get; set; }
        public bool AllowRestore { get; set; }
        public bool FloatOnDoubleClick { get; set; }
        public bool ShowCaption { get; set; }
        public bool ShowCloseButton { get; set; }
        public bool ShowPinButton { get; set; }
        public bool ShowMaximizeButton { get; set; }
        public bool Closed { get; set; }
        public bool IsClosed => Closed;
        public bool IsActive { get; set; }
        public bool IsSelectedItem { get; set; }
        public DataTemplate CaptionTemplate { get; set; }
        public System.Windows.Media.ImageSource CaptionImage { get; set; }
        public ImageLocation CaptionImageLocation { get; set; }
        public ClosingBehavior ClosingBehavior { get; set; }
        public System.Windows.Input.ICommand CloseCommand { get; set; }
        public System.Windows.Input.ICommand ActivateCommand { get; set; }
    }

    /// <summary>A layout item that holds content (a panel).</summary>
    public abstract class ContentItem : BaseLayoutItem
    {
    }

    public class LayoutPanel : ContentItem
    {
        public bool ShowBorder { get; set; }
        public object ControlBoxContent { get; set; }
    }

    public class DocumentPanel : LayoutPanel
    {
    }

    [ContentProperty(nameof(Items))]
    public class LayoutGroup : BaseLayoutItem
    {
        public ObservableCollection<BaseLayoutItem> Items { get; } = new ObservableCollection<BaseLayoutItem>();
        public void AddRange(params BaseLayoutItem[] items) { foreach (var item in items) Items.Add(item); }
        public Orientation Orientation { get; set; }
        public bool AllowSplitters { get; set; }
        public BaseLayoutItem SelectedItem { get; set; }
        public int SelectedTabIndex { get; set; }
        public void Add(BaseLayoutItem item) => Items.Add(item);
        public void Insert(int index, BaseLayoutItem item) => Items.Insert(index, item);
        public void Remove(BaseLayoutItem item) => Items.Remove(item);
        public void Clear() => Items.Clear();
        public int GetChildrenCount() => Items.Count;
        public BaseLayoutItem this[int index] => Items[index];

        public event SelectedItemChangedEventHandler SelectedItemChanged;
    }

    public class TabbedGroup : LayoutGroup
    {
    }

    public class DocumentGroup : TabbedGroup
    {
    }

    public class AutoHideGroup : LayoutGroup
    {
        public Dock DockType { get; set; }
    }

    /// <summary>Animates a GridLength (a column's or row's size) from From to To in pixels.</summary>
    public class GridLengthAnimation : System.Windows.Media.Animation.AnimationTimeline
    {
        public GridLength From { get; set; }
        public GridLength To { get; set; }
        public override System.Type TargetPropertyType => typeof(GridLength);
        protected override Freezable CreateInstanceCore() => new GridLengthAnimation();

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, System.Windows.Media.Animation.AnimationClock animationClock)
        {
            double progress = animationClock.CurrentProgress ?? 1;
            return new GridLength(From.Value + (To.Value - From.Value) * progress, GridUnitType.Pixel);
        }
    }

    public enum FloatingMode { Window, Desktop }
    public enum ImageLocation { Default, BeforeText, AfterText }
    public enum ClosingBehavior { Default, HideToClosedPanelsCollection, ImmediatelyRemove }
    public enum DockHint { AutoHideLeft, AutoHideTop, AutoHideRight, AutoHideBottom, TabBottom }
}

namespace DevExpress.Xpf.Docking
{
    /// <summary>Finding a dock layout's items.</summary>
    public static class DockLayoutManagerExtension
    {
        public static BaseLayoutItem GetItem(DockLayoutManager manager, string name) => manager.GetItem(name);
        public static BaseLayoutItem[] GetItems(DockLayoutManager manager) => manager.GetItems();
    }

    /// <summary>The items of a layout group.</summary>
    public static class LayoutItemsHelper
    {
        /// <summary>Every item of the group (not the group itself), groups and their items, depth first.</summary>
        public static BaseLayoutItem[] GetItems(LayoutGroup group)
        {
            var items = new System.Collections.Generic.List<BaseLayoutItem>();
            void Walk(LayoutGroup g)
            {
                foreach (var child in g.Items)
                {
                    items.Add(child);
                    if (child is LayoutGroup inner) Walk(inner);
                }
            }
            if (group != null) Walk(group);
            return items.ToArray();
        }
    }
}

namespace DevExpress.Xpf.Docking.Base
{
    public delegate void DockItemActivatedEventHandler(object sender, DockItemActivatedEventArgs e);
    public delegate void DockItemClosedEventHandler(object sender, DockItemClosedEventArgs e);
    public delegate void DockItemDockingEventHandler(object sender, DockItemDockingEventArgs e);
    public delegate void ShowingDockHintsEventHandler(object sender, ShowingDockHintsEventArgs e);
    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);

    public class DockItemActivatedEventArgs : RoutedEventArgs
    {
        public BaseLayoutItem Item { get; set; }
        public BaseLayoutItem OldItem { get; set; }
    }

    public class DockItemClosedEventArgs : RoutedEventArgs
    {
        public BaseLayoutItem Item { get; set; }
    }

    public class DockItemDockingEventArgs : RoutedEventArgs
    {
        public BaseLayoutItem Item { get; set; }
        public bool Cancel { get; set; }
        public DevExpress.Xpf.Layout.Core.DockType DockType { get; set; }
        public bool IsHiding { get; set; }
    }

    public class ShowingDockHintsEventArgs : RoutedEventArgs
    {
        public System.Collections.Generic.ISet<DockHint> DisabledHints { get; } = new System.Collections.Generic.HashSet<DockHint>();
        public void Disable(DockHint hint) => DisabledHints.Add(hint);
    }

    public class SelectedItemChangedEventArgs : RoutedEventArgs
    {
        public BaseLayoutItem Item { get; set; }
        public BaseLayoutItem OldItem { get; set; }
    }
}

namespace DevExpress.Xpf.Layout.Core
{
    /// <summary>Where an item docks beside another.</summary>
    public enum DockType { None, Left, Top, Right, Bottom, Fill }
}
