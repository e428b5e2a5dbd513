using System;
using System.Windows;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using RalnoRa.Framework;

namespace RalnoRa.GC.Utils
{
    public static partial class RibbonBuilder
    {
        /// <summary>
        /// A search box in the ribbon: a text editor bound to the button's EditValue, with the
        /// button's hint as its null text.
        /// </summary>
        private static BarCustomItem CreateSearchButton(SearchMenuButton menu)
        {
            FrameworkElementFactory searchBox = new FrameworkElementFactory(typeof(TextEdit));
            searchBox.SetValue(FrameworkElement.WidthProperty, menu.EditWidth);
            searchBox.SetValue(TextEditBase.NullTextProperty, menu.Hint);
            if (menu.EditValue != null)
                searchBox.SetBinding(BaseEdit.EditValueProperty, GetBinding(menu.EditValue));
            return new BarCustomItem(menu, searchBox);
        }

        /// <summary>
        /// A drop-down button whose popup is a control of the type the button names (looked up in
        /// this program), its data context the button's EditValue; the button runs its command.
        /// </summary>
        private static BarSplitButtonItem CreateCustomPopupButton(CustomPopupMenuButton menu)
        {
            BarSplitButtonItem bi = new BarSplitButtonItem
            {
                Name = menu.CommandID,
                ActAsDropDown = true,
                Content = menu.Caption,
                CommandParameter = menu.CommandParameter,
                Command = _viewId == null ? new CommandWrapper(menu.CommandID) : new CommandWrapper(menu.CommandID, _viewId.Item1, _viewId.Item2)
            };
            if (menu.Icon != null)
                bi.LargeGlyph = GetImage(menu.Icon);
            Type contentType = string.IsNullOrEmpty(menu.ContentType) ? null : Type.GetType(menu.ContentType);
            if (contentType != null && Activator.CreateInstance(contentType) is FrameworkElement content)
            {
                if (menu.EditValue != null)
                    content.SetBinding(FrameworkElement.DataContextProperty, GetBinding(menu.EditValue));
                bi.PopupControl = content;
            }
            return bi;
        }
    }
}
