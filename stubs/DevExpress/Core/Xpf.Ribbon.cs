// DevExpress WPF stand-in: DevExpress.Xpf.Ribbon (ribbon control, page categories, pages, page groups, ribbon
// window), plain WPF types with the members the back office's code and XAML use.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Xpf.Bars;

namespace DevExpress.Xpf.Ribbon
{
    public enum RibbonMinimizationButtonVisibility { Auto, Visible, Collapsed }

    [ContentProperty(nameof(Categories))]
    public class RibbonControl : Control
    {
        public ObservableCollection<RibbonPageCategoryBase> Categories { get; } = new ObservableCollection<RibbonPageCategoryBase>();
        public ObservableCollection<RibbonPageCategoryBase> ActualCategories => Categories;
        public RibbonPage SelectedPage { get; set; }
        public BarItemCollection ToolbarItemLinks { get; } = new BarItemCollection();
        public bool AllowCustomization { get; set; }
        public bool AllowKeyTips { get; set; }
        public RibbonStyle RibbonStyle { get; set; }
        public bool ShowApplicationButton { get; set; }
        public RibbonQuickAccessToolbarShowMode ToolbarShowMode { get; set; }
        public RibbonMinimizationButtonVisibility MinimizationButtonVisibility { get; set; }
        public bool AllowMinimizeRibbon { get; set; }

        /// <summary>The name of the selected page; setting it selects the page of that name.</summary>
        public string SelectedPageName
        {
            get => SelectedPage?.Name;
            set => SelectedPage = Categories.SelectMany(c => c.Pages).FirstOrDefault(p => p.Name == value) ?? SelectedPage;
        }

        /// <summary>A child ribbon's categories show in this one until UnMerge.</summary>
        public void Merge(RibbonControl child)
        {
            foreach (var category in child.Categories.Where(c => !Categories.Contains(c)).ToList())
                Categories.Add(category);
        }

        public void UnMerge(RibbonControl child)
        {
            foreach (var category in child.Categories)
                Categories.Remove(category);
        }

        public event RibbonPropertyChangedEventHandler SelectedPageChanged;
        public event RibbonPopupMenuShowingEventHandler RibbonPopupMenuShowing;
    }

    public delegate void RibbonPropertyChangedEventHandler(object sender, RibbonPropertyChangedEventArgs e);
    public delegate void RibbonPopupMenuShowingEventHandler(object sender, RibbonPopupMenuShowingEventArgs e);

    /// <summary>A ribbon property changed (e.g. the selected page): its old and new values.</summary>
    public class RibbonPropertyChangedEventArgs : RoutedEventArgs
    {
        public object OldValue { get; set; }
        public object NewValue { get; set; }
    }

    /// <summary>The ribbon's popup menu is about to show (over BarItem when an item was right-clicked).</summary>
    public class RibbonPopupMenuShowingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public DevExpress.Xpf.Bars.PopupMenu Menu { get; set; }
        public DevExpress.Xpf.Bars.BarItem BarItem { get; set; }
    }

    public class RibbonPageGroupCollection : ObservableCollection<RibbonPageGroup>
    {
    }

    /// <summary>The ribbon window's status bar, with items on its left and right.</summary>
    public class RibbonStatusBarControl : Control
    {
        public BarItemCollection LeftItems { get; } = new BarItemCollection();
        public BarItemCollection RightItems { get; } = new BarItemCollection();
    }

    /// <summary>What ribbon categories, pages and page groups share.</summary>
    public abstract class RibbonElement : FrameworkContentElement
    {
        public static readonly DependencyProperty CaptionProperty = Dp.Of<RibbonElement, object>(nameof(Caption));
        public static readonly DependencyProperty IsVisibleProperty = Dp.Of<RibbonElement, bool>(nameof(IsVisible));
        public object Caption { get => GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool AllowRemoveFromParentDuringCustomization { get; set; }
    }

    [ContentProperty(nameof(Pages))]
    public abstract class RibbonPageCategoryBase : RibbonElement
    {
        public ObservableCollection<RibbonPage> Pages { get; } = new ObservableCollection<RibbonPage>();
        public Color Color { get; set; }
    }

    public class RibbonDefaultPageCategory : RibbonPageCategoryBase
    {
    }

    public class RibbonPageCategory : RibbonPageCategoryBase
    {
    }

    [ContentProperty(nameof(Groups))]
    public class RibbonPage : RibbonElement
    {
        public static readonly DependencyProperty IsSelectedProperty = Dp.Of<RibbonPage, bool>(nameof(IsSelected));
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public RibbonPageGroupCollection Groups { get; } = new RibbonPageGroupCollection();
    }

    [ContentProperty(nameof(Items))]
    public class RibbonPageGroup : RibbonElement
    {
        public bool AllowCollapse { get; set; }
        public bool ShowCaptionButton { get; set; }
        public bool IsCaptionButtonEnabled { get; set; }
        public BarItemCollection Items { get; } = new BarItemCollection();
        public BarItemCollection ItemLinks => Items;
    }

    [ContentProperty(nameof(Items))]
    public class BarButtonGroup : BarItem
    {
        public BarItemCollection Items { get; } = new BarItemCollection();
        public BarItemCollection ItemLinks => Items;
    }

    public class BarButtonGroupLink : BarItemLink
    {
    }

    public class RibbonGalleryBarItem : BarItem
    {
        public Gallery Gallery { get; set; }
        public event DropDownGalleryEventHandler DropDownGalleryInit;
    }

    public class RibbonGalleryBarItemLink : BarItemLink
    {
    }

    public class GalleryDropDownPopupMenu : PopupMenu
    {
        public Gallery Gallery { get; set; }
    }

    public class DXRibbonWindow : Window
    {
    }

    public enum RibbonStyle { Office2007, Office2010, TabletOffice, OfficeSlim, Office2019 }
    public enum RibbonQuickAccessToolbarShowMode { Default, ShowAbove, ShowBelow, Hide }
}
