// DevExpress WPF stand-in: DevExpress.Xpf.Bars (bar manager, bars, bar items and their links, popup menus,
// galleries), plain WPF types with the members the back office's code and XAML use.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Bars
{
    /// <summary>What a bar, a group or a menu holds: bar items and links to bar items.</summary>
    public interface IBarItem
    {
    }

    /// <summary>The links of a bar, menu or group (here: the items and links it holds).</summary>
    public class BarItemLinkCollection : ObservableCollection<IBarItem>
    {
    }

    public class BarItemCollection : BarItemLinkCollection
    {
    }

    /// <summary>A change made to a bar or menu before it shows (e.g. removing one of its items).</summary>
    public interface IBarManagerControllerAction
    {
    }

    public class BarManagerActionCollection : ObservableCollection<IBarManagerControllerAction>
    {
    }

    /// <summary>Removes the item or link named ElementName.</summary>
    public class RemoveAction : DependencyObject, IBarManagerControllerAction
    {
        public string ElementName { get; set; }
    }

    public delegate void DropDownGalleryEventHandler(object sender, DropDownGalleryEventArgs e);

    /// <summary>A drop-down gallery is being made (its gallery can be set up).</summary>
    public class DropDownGalleryEventArgs : RoutedEventArgs
    {
        public GalleryDropDownPopupMenu DropDownGallery { get; set; }
    }

    public class GalleryDropDownPopupMenu : PopupMenu
    {
        public Gallery Gallery { get; set; }
    }

    public class BarManager : ContentControl
    {
        public static bool CheckBarItemNames { get; set; }
        public object Child => Content;
        public static readonly DependencyProperty DXContextMenuProperty = Dp.Attached<BarManager, PopupMenu>("DXContextMenu");
        public static PopupMenu GetDXContextMenu(DependencyObject d) => (PopupMenu)d.GetValue(DXContextMenuProperty);
        public static void SetDXContextMenu(DependencyObject d, PopupMenu value) => d.SetValue(DXContextMenuProperty, value);

        public ObservableCollection<Bar> Bars { get; } = new ObservableCollection<Bar>();
        public BarItemCollection Items { get; } = new BarItemCollection();
        public bool CreateStandardLayout { get; set; }
        public GlyphSize ToolbarGlyphSize { get; set; }
    }

    [ContentProperty(nameof(Items))]
    public class Bar : FrameworkContentElement
    {
        public string Caption { get; set; }
        public bool IsMainMenu { get; set; }
        public bool Visible { get; set; } = true;
        public bool UseWholeRow { get; set; }
        public bool AllowCustomizationMenu { get; set; }
        public bool AllowQuickCustomization { get; set; }
        public BarDockInfo DockInfo { get; set; }
        public BarItemCollection Items { get; } = new BarItemCollection();
        public BarItemCollection ItemLinks => Items;
    }

    public class BarDockInfo : DependencyObject
    {
        public string ContainerName { get; set; }
        public BarContainerType ContainerType { get; set; }
    }

    public class BarContainerControl : ItemsControl
    {
        public BarContainerType ContainerType { get; set; }
    }

    [ContentProperty(nameof(Items))]
    public class ToolBarControl : Control
    {
        public BarItemCollection Items { get; } = new BarItemCollection();
        public bool AllowCustomizationMenu { get; set; }
        public bool AllowQuickCustomization { get; set; }
        public bool ShowDragWidget { get; set; }
    }

    [ContentProperty(nameof(Items))]
    public class PopupMenu : ContentControl
    {
        public BarItemCollection Items { get; } = new BarItemCollection();
        public BarItemCollection ItemLinks => Items;
    }

    public abstract class BarItem : FrameworkContentElement, IBarItem
    {
        public static readonly DependencyProperty ContentProperty = Dp.Of<BarItem, object>(nameof(Content));
        public static readonly DependencyProperty CommandProperty = Dp.Of<BarItem, ICommand>(nameof(Command));
        public static readonly DependencyProperty GlyphProperty = Dp.Of<BarItem, ImageSource>(nameof(Glyph));
        public static readonly DependencyProperty LargeGlyphProperty = Dp.Of<BarItem, ImageSource>(nameof(LargeGlyph));
        public static readonly DependencyProperty IsVisibleProperty = Dp.Of<BarItem, bool>(nameof(IsVisible));

        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public ImageSource Glyph { get => (ImageSource)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public ImageSource LargeGlyph { get => (ImageSource)GetValue(LargeGlyphProperty); set => SetValue(LargeGlyphProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public object CommandParameter { get; set; }
        public object Hint { get; set; }
        public string BarItemName { get => Name; set => Name = value; }
        public DataTemplate ContentTemplate { get; set; }
        public BarItemDisplayMode BarItemDisplayMode { get; set; }
        public RibbonItemStyles RibbonStyle { get; set; }
        public GlyphSize GlyphSize { get; set; }
        public Dock GlyphAlignment { get; set; }

        public event ItemClickEventHandler ItemClick;
    }

    public class BarButtonItem : BarItem
    {
    }

    public class BarCheckItem : BarButtonItem
    {
        public static readonly DependencyProperty IsCheckedProperty = Dp.Of<BarCheckItem, bool?>(nameof(IsChecked));
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public event ItemClickEventHandler CheckedChanged;
    }

    public class BarStaticItem : BarItem
    {
    }

    public class BarItemSeparator : BarItem
    {
    }

    [ContentProperty(nameof(Items))]
    public class BarSubItem : BarItem
    {
        public BarItemCollection Items { get; } = new BarItemCollection();
        public BarItemCollection ItemLinks => Items;
    }

    public class BarSplitButtonItem : BarButtonItem
    {
        public bool ActAsDropDown { get; set; }
        public Dock ArrowAlignment { get; set; }
        public object PopupControl { get; set; }
    }

    public class BarEditItem : BarItem
    {
        public static readonly DependencyProperty EditValueProperty = Dp.Of<BarEditItem, object>(nameof(EditValue));
        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }
        public double EditWidth { get; set; }
        public BaseEditSettings EditSettings { get; set; }
    }

    /// <summary>A link that places the bar item named <see cref="BarItemName"/> in a bar, group or menu.</summary>
    public abstract class BarItemLinkBase : FrameworkContentElement, IBarItem
    {
        public string BarItemName { get; set; }
        public RibbonItemStyles RibbonStyle { get; set; }
    }

    public class BarItemLink : BarItemLinkBase
    {
        public BarItem Item { get; set; }
    }

    public class BarButtonItemLink : BarItemLink
    {
    }

    public class BarCheckItemLink : BarButtonItemLink
    {
    }

    public class BarSubItemLink : BarButtonItemLink
    {
        public BarItemCollection ItemLinks => (Item as BarSubItem)?.Items ?? new BarItemCollection();
    }

    public class BarEditItemLink : BarItemLink
    {
    }

    public class BarSplitButtonItemLink : BarButtonItemLink
    {
    }

    public class BarSplitButtonEditItemLink : BarEditItemLink
    {
    }

    [ContentProperty(nameof(Groups))]
    public class Gallery : DependencyObject
    {
        public bool AllowHoverImages { get; set; }
        public DevExpress.Utils.DefaultBoolean IsGroupCaptionVisible { get; set; }
        public bool IsItemCaptionVisible { get; set; }
        public bool IsItemDescriptionVisible { get; set; }
        public Dock ItemGlyphLocation { get; set; }
        public Size ItemGlyphSize { get; set; }
        public HorizontalAlignment ItemCaptionHorizontalAlignment { get; set; }
        public HorizontalAlignment ItemContentHorizontalAlignment { get; set; }
        public int ColCount { get; set; }
        public bool ItemAutoHeight { get; set; }
        public bool ItemAutoWidth { get; set; }
        public GalleryItemCheckMode ItemCheckMode { get; set; }
        public ObservableCollection<GalleryItemGroup> Groups { get; } = new ObservableCollection<GalleryItemGroup>();
    }

    [ContentProperty(nameof(Items))]
    public class GalleryItemGroup : FrameworkContentElement
    {
        public string Caption { get; set; }
        public ObservableCollection<GalleryItem> Items { get; } = new ObservableCollection<GalleryItem>();
    }

    public class GalleryItem : FrameworkContentElement
    {
        public static readonly DependencyProperty CommandProperty = Dp.Of<GalleryItem, ICommand>(nameof(Command));
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get; set; }
        public object Caption { get; set; }
        public object Hint { get; set; }
        public ImageSource Glyph { get; set; }
        public bool IsChecked { get; set; }
        public event EventHandler Checked;
    }

    public enum GalleryItemCheckMode { None, Single, Multiple }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public enum BarItemDisplayMode { Default, Content, ContentAndGlyph }
    public enum BarContainerType { None, Top, Left, Right, Bottom, Floating }
    public enum GlyphSize { Default, Small, Large }

    [Flags]
    public enum RibbonItemStyles { Default = 0, Large = 1, SmallWithText = 2, SmallWithoutText = 4, All = Large | SmallWithText | SmallWithoutText }
}
