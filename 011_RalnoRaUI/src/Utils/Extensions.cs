using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using SysCtrl = System.Windows.Controls;
using DevExpress.Xpf.Grid;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Utils.ColumnCustomSort;


namespace RalnoRa.UI.Utils
{
    public static class Extensions
    {
        /// <summary>
        /// Counts the number of Panels of the DockManag
        /// (internal: 022's RalnoRa.GC.Utils.Extensions holds the same two for the program's views, which import both)
        /// </summary>
        /// <param name="layoutManager">the dock manager with panels</param>
        /// <returns>int with the ammount of panels</returns>
        internal static int GetPanelsCount(this DockLayoutManager layoutManager)
        {
            int result = 0;
            // Only LayoutPanel items are counted; other layout items are skipped.
            foreach(BaseLayoutItem item in layoutManager.GetItems())
            {
                if(item is LayoutPanel)
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the Panels names from the docking manager
        /// </summary>
        /// <returns>List of strings with the panels name</returns>
        internal static List<string> GetPanelsName(this DockLayoutManager layoutManager)
        {
            List<string> result = new List<string>();
            foreach(BaseLayoutItem item in layoutManager.GetItems())
            {
                if(item is LayoutPanel)
                {
                    result.Add(item.Name);
                }
            }
            return result;
        }

        /// <summary>
        /// Shows or Hides the buttons in the top bar of the windows(Minimize, Maximize, Close)
        /// </summary>
        /// <param name="minimize">Show or Hide Minimize button</param>
        /// <param name="maximize">Show or Hide Maximize Button</param>
        /// <param name="close">Show or Hide Close Button</param>

        public static void ShowHideButtonsFromBar(this DXWindow window, bool minimize, bool maximize, bool close)
        {
            // The cast throws if the window template has no button with this part name.
            SysCtrl.Button btnMin = (SysCtrl.Button)LayoutHelper.FindElementByName(window, DXWindow.ButtonParts.PART_Minimize.ToString());
            if(minimize)
            {
                btnMin.IsHitTestVisible = true;
                btnMin.Opacity = 100;
            }
            else
            {
                btnMin.IsHitTestVisible = false;
                btnMin.Opacity = 0;
            }

            SysCtrl.Button btnMax = (SysCtrl.Button)LayoutHelper.FindElementByName(window, DXWindow.ButtonParts.PART_Maximize.ToString());
            if(maximize)
            {
                btnMax.IsHitTestVisible = true;
                btnMax.Opacity = 100;
            }
            else
            {
                btnMax.IsHitTestVisible = false;
                btnMax.Opacity = 0;
            }

            SysCtrl.Button btnClose = (SysCtrl.Button)LayoutHelper.FindElementByName(window, DXWindow.ButtonParts.PART_CloseButton.ToString());
            if(close)
            {
                btnClose.IsHitTestVisible = true;
                btnClose.Opacity = 100;
            }
            else
            {
                btnClose.IsHitTestVisible = false;
                btnClose.Opacity = 0;
            }
        }

        /// <summary>
        /// Funciona para qualquer controlo de texto, quando algum controlo perde o focus, o texto é atualizado para o item permanente (ex: database)
        /// </summary>
        public static void ForceCommitEditing(this FrameworkElement element, object sender, EventArgs e)
        {
            if(element != null)
            {
                if(element is TextEdit)
                {
                    // For TextEdit, the EditValue binding is tried first and the Text binding is
                    // used only when EditValue has none.
                    var be = ((TextEdit)element).GetBindingExpression(BaseEdit.EditValueProperty);
                    if(be == null)
                    {
                        be = ((TextEdit)element).GetBindingExpression(TextEdit.TextProperty);
                    }
                    if(be != null)
                    {
                        be.UpdateSource();
                    }
                }
                else if(element is SysCtrl.TextBox)
                {

                    var be = ((SysCtrl.TextBox)element).GetBindingExpression(SysCtrl.TextBox.TextProperty);

                    if(be != null)
                    {
                        be.UpdateSource();
                    }
                }
            }
        }

        /// <summary>
        /// Custom evento para sort de colunas na grelha. Funciona para Colunas ou Cellss
        /// </summary>
        /// <param name="gc">DevExpress GridControl</param>
        /// <param name="sender"></param>
        /// <param name="e">CustomColumnSortEventArgs</param>
        public static void ColumnSort(this GridControl gc, object sender, CustomColumnSortEventArgs e)
        {
            if (e != null && e.Column != null)
            {
                if (e.Column.Tag != null && e.Column.Tag is CellTemplateAttribute)
                {
                    ColumnCustomSortMode csm = ((CellTemplateAttribute)e.Column.Tag).ColumnSortMode;
                    if(csm != ColumnCustomSortMode.Default)
                    {
                        try
                        {
                            // Values are compared as numbers held in strings; the comparer decides
                            // whether the event is handled.
                            StringAsIntegerComparer sac = new RalnoRa.Utils.StringAsIntegerComparer(e.Value1, e.Value2);
                            if(csm == ColumnCustomSortMode.StringToIntSort)
                            {
                                // The result is set only for AsIntegers; other non-Normal modes
                                // still take Handled from the comparer.
                                e.Result = sac.StringNumberCompare();
                            }
                            e.Handled = sac.Handled;
                        }
                        catch
                        {
                            // A comparison failure falls back to the grid's default sort rather
                            // than stopping the grid.
                            e.Handled = false;
                        }
                        return;
                    }
                }
            }
            e.Handled = false;
        }
    }
}
