using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Ribbon;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// Shows the ribbon of the active document's view in the main window's ribbon (merge true) and
    /// takes it out when another document becomes active (merge false). The element is the view or
    /// the document panel holding it; a view without a ribbon is left alone. The main ribbon is the
    /// main window's MainMenu.
    /// </summary>
    public static class RibbonMergeHelper
    {
        public static void SetMergeWithMainRibbon(FrameworkElement element, bool merge)
        {
            object content = element is RalnoRa.Framework.IView ? element : (element as ContentControl)?.Content;
            var ribbon = (content as RalnoRa.Framework.IView)?.Ribbon as RibbonControl;
            var mainRibbon = Application.Current?.MainWindow?.FindName("MainMenu") as RibbonControl;
            if (ribbon == null || mainRibbon == null)
                return;
            if (merge)
                mainRibbon.Merge(ribbon);
            else
                mainRibbon.UnMerge(ribbon);
        }
    }
}
