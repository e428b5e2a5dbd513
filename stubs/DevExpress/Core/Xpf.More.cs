// DevExpress WPF stand-in: further grid, editor and core types (grid menus and conditional formats, clipboard
// pasting, editor popups, layout tree walking) with the members the back office's code uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DevExpress.Xpf.Grid
{
    public enum GridMenuType { Column, RowCell, TotalSummary, FixedTotalSummary, GroupPanel, GroupFooter, RowIndicator, Band }

    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);

    /// <summary>A grid's context menu is about to show: which one, and the changes to make to it.</summary>
    public class GridMenuEventArgs : RoutedEventArgs
    {
        public GridMenuType? MenuType { get; set; }
        public DevExpress.Xpf.Bars.BarManagerActionCollection Customizations { get; } = new DevExpress.Xpf.Bars.BarManagerActionCollection();
    }

    public delegate void PastingFromClipboardEventHandler(object sender, PastingFromClipboardEventArgs e);

    /// <summary>Rows are being pasted into a grid; Handled stops the grid's own paste.</summary>
    public class PastingFromClipboardEventArgs : RoutedEventArgs
    {
    }

    /// <summary>A tree list cell's value changed (with its node).</summary>
    public class TreeListCellValueChangedEventArgs : CellValueChangedEventArgs
    {
        public TreeListNode Node { get; set; }
    }

    /// <summary>A conditional format: the rows (or the cells of FieldName) that meet Expression look as Format says.</summary>
    public class FormatCondition : DependencyObject
    {
        public string FieldName { get; set; }
        public string Expression { get; set; }
        public bool ApplyToRow { get; set; }
        public DevExpress.Xpf.Core.ConditionalFormatting.Format Format { get; set; }
    }

    public class FormatConditionCollection : ObservableCollection<FormatCondition>
    {
    }
}

namespace DevExpress.Xpf.Editors
{
    /// <summary>The calculator shown by a popup calculator editor.</summary>
    public class PopupCalcEditCalculator : Calculator
    {
    }

    public delegate void SpinEventHandler(object sender, SpinEventArgs e);

    /// <summary>An editor's value is being spun (mouse wheel or spin buttons).</summary>
    public class SpinEventArgs : RoutedEventArgs
    {
        public bool IsSpinUp { get; set; }
    }
}

namespace DevExpress.Xpf.Editors.Popups
{
    /// <summary>The popup of a popup editor.</summary>
    public class EditorPopupBase : Popup
    {
        public bool IsPopupOpen { get => IsOpen; set => IsOpen = value; }
    }

    /// <summary>The border of a popup editor's popup.</summary>
    public class PopupBorderControl : ContentControl
    {
    }

    /// <summary>What holds a popup editor's popup content.</summary>
    public class PopupContentContainer : ContentControl
    {
    }
}

namespace DevExpress.Xpf.Core
{
    /// <summary>An item of a combo box with content and a tag.</summary>
    public class ComboBoxEditItem : ContentControl
    {
    }
}

namespace DevExpress.Xpf.Core.Native
{
    /// <summary>Walking the visual tree.</summary>
    public static class LayoutTreeHelper
    {
        /// <summary>The visual descendants of an element, depth first.</summary>
        public static IEnumerable<DependencyObject> GetVisualChildren(DependencyObject element)
        {
            int count = element == null ? 0 : VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                yield return child;
                foreach (DependencyObject descendant in GetVisualChildren(child))
                    yield return descendant;
            }
        }
    }

    /// <summary>The z-order of an element in its panel (Panel.ZIndex).</summary>
    public static class ZIndexExtensions
    {
        public static void SetZIndex(this UIElement element, int value) => System.Windows.Controls.Panel.SetZIndex(element, value);
        public static int GetZIndex(this UIElement element) => System.Windows.Controls.Panel.GetZIndex(element);
    }

    /// <summary>Reading a whole stream.</summary>
    public static class StreamExtension
    {
        /// <summary>The bytes of the stream from its current position to its end.</summary>
        public static byte[] GetDataFromStream(System.IO.Stream stream)
        {
            using (var copy = new System.IO.MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}

namespace DevExpress.Xpf.Core.ConditionalFormatting
{
    /// <summary>How the rows or cells that meet a conditional format look.</summary>
    public class Format : DependencyObject
    {
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        public FontWeight FontWeight { get; set; }
        public ImageSource Icon { get; set; }
    }
}
