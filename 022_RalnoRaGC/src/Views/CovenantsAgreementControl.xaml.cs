/*
 * Code-behind for a WPF user control that edits a covenant agreement. It turns UI events into
 * calls on its DataContext, which may be either a CovenantsAgreementGenericViewModel or a
 * CovenantsAgreementViewModel. The periodicity radio handlers switch which option panel is visible
 * and then tell the view model to recompute the periodicity. The DevExpress grid gcItems gets a
 * Delete button on its Discount column, Return-key navigation and total recalculation. The
 * UnitPrice column is made read-only or editable from the view model's PriceType. Most handlers do
 * nothing beyond UI changes when DataContext is null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Core.Model;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Validation;
using RalnoRa.GC.Utils;
using System.ComponentModel;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.LayoutControl;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Logica di interazione per CovenantsAgreementControl.xaml
    /// </summary>
    public partial class CovenantsAgreementControl : UserControl
    {

        /// <summary>
        /// Exposes the items grid gcItems to outside code.
        /// </summary>
        public GridControl ItemsGridControl
        {
            get
            {
                return gcItems;
            }
        }
        #region fields
        /// <summary>
        /// Variabile di stato che indica se sono gia state applicate le impostazioni della colonna Discount
        /// </summary>
        private bool _flag;
        #endregion
        /// <summary>
        /// InitializeComponent creates the named XAML elements that every handler below relies on.
        /// </summary>
        public CovenantsAgreementControl()
        {
            InitializeComponent();
        }

        #region Interazione con il controllo Edit

        /// <summary>
        /// Daily periodicity hides all three option panels and shows only UsersCheck. Visibility
        /// changes happen even without a DataContext, but the view model is notified only when one
        /// is set. Hidden keeps the panels' layout space, unlike Collapsed.
        /// </summary>
        private void periodicityTypeDaily_Checked(object sender, RoutedEventArgs e)
        {
            OptionsTypeWeekly.Visibility = Visibility.Hidden;
            OptionsTypeMonthly.Visibility = Visibility.Hidden;
            OptionsTypeYearly.Visibility = Visibility.Hidden;
            UsersCheck.Visibility = Visibility.Visible;

            if (this.DataContext == null) return;

            // The checks compare exact runtime types, so at most one branch runs, and a view model
            // of any other type is not notified.
            if (this.DataContext.GetType() == typeof(CovenantsAgreementGenericViewModel))
                (this.DataContext as CovenantsAgreementGenericViewModel).SetPeriodicityType();
            if (this.DataContext.GetType() == typeof(CovenantsAgreementViewModel))
                (this.DataContext as CovenantsAgreementViewModel).SetPeriodicityType();
        }

        /// <summary>
        /// Weekly periodicity shows only the weekly options and hides UsersCheck, then has the view
        /// model recompute the periodicity.
        /// </summary>
        private void periodicityTypeWeekly_Checked(object sender, RoutedEventArgs e)
        {
            OptionsTypeWeekly.Visibility = Visibility.Visible;
            OptionsTypeMonthly.Visibility = Visibility.Hidden;
            OptionsTypeYearly.Visibility = Visibility.Hidden;
            UsersCheck.Visibility = Visibility.Hidden;

            if (this.DataContext == null) return;

            if (this.DataContext.GetType() == typeof(CovenantsAgreementGenericViewModel))
                (this.DataContext as CovenantsAgreementGenericViewModel).SetPeriodicityType();
            if (this.DataContext.GetType() == typeof(CovenantsAgreementViewModel))
                (this.DataContext as CovenantsAgreementViewModel).SetPeriodicityType();
        }

        /// <summary>
        /// Monthly periodicity shows only the monthly options and hides UsersCheck.
        /// </summary>
        private void periodicityTypeMonthly_Checked(object sender, RoutedEventArgs e)
        {
            OptionsTypeWeekly.Visibility = Visibility.Hidden;
            OptionsTypeMonthly.Visibility = Visibility.Visible;
            OptionsTypeYearly.Visibility = Visibility.Hidden;
            UsersCheck.Visibility = Visibility.Hidden;

            if (this.DataContext == null) return;
            if (this.DataContext.GetType() == typeof(CovenantsAgreementGenericViewModel))
                (this.DataContext as CovenantsAgreementGenericViewModel).SetPeriodicityType();
            if (this.DataContext.GetType() == typeof(CovenantsAgreementViewModel))
                (this.DataContext as CovenantsAgreementViewModel).SetPeriodicityType();
        }

        /// <summary>
        /// Yearly periodicity shows only the yearly options and hides UsersCheck.
        /// </summary>
        private void periodicityTypeAnnual_Checked(object sender, RoutedEventArgs e)
        {
            OptionsTypeWeekly.Visibility = Visibility.Hidden;
            OptionsTypeMonthly.Visibility = Visibility.Hidden;
            OptionsTypeYearly.Visibility = Visibility.Visible;
            UsersCheck.Visibility = Visibility.Hidden;

            if (this.DataContext == null) return;
            if (this.DataContext.GetType() == typeof(CovenantsAgreementGenericViewModel))
                (this.DataContext as CovenantsAgreementGenericViewModel).SetPeriodicityType();
            if (this.DataContext.GetType() == typeof(CovenantsAgreementViewModel))
                (this.DataContext as CovenantsAgreementViewModel).SetPeriodicityType();

        }

        /// <summary>
        /// Each weekday check box carries its day value in Tag. Unchecking removes that value from
        /// the view model's selection. The (int) unboxing needs Tag to hold a boxed int, not a
        /// string.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext == null) return;

            CheckBox c = (CheckBox)sender;

            if (this.DataContext.GetType() == typeof(CovenantsAgreementGenericViewModel))
                (this.DataContext as CovenantsAgreementGenericViewModel).RemoveWeekdaysSelected((int)c.Tag);
            if (this.DataContext.GetType() == typeof(CovenantsAgreementViewModel))
                (this.DataContext as CovenantsAgreementViewModel).RemoveWeekdaysSelected((int)c.Tag);
        }

        /// <summary>
        /// Checking a weekday box adds its Tag value to the view model's selected weekdays. This
        /// mirrors CheckBox_Unchecked and has the same Tag requirement.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext == null) return;

            CheckBox c = (CheckBox)sender;
            if (this.DataContext.GetType() == typeof(CovenantsAgreementGenericViewModel))
                (this.DataContext as CovenantsAgreementGenericViewModel).AddWeekdaysSelected((int)c.Tag);
            if (this.DataContext.GetType() == typeof(CovenantsAgreementViewModel))
                (this.DataContext as CovenantsAgreementViewModel).AddWeekdaysSelected((int)c.Tag);
        }
        
        /// <summary>
        /// The Discount editor is replaced only on the first selection change in the grid. _flag is
        /// set even when an exception was logged, so a failure is not retried.
        /// </summary>
        private void GridControl_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if(!_flag)
            {
                try
                {

                    // prepare a Delete ButtonInfo
                    ButtonInfo btInfo = new ButtonInfo()
                    {
                        GlyphKind = GlyphKind.Cancel,
                        Content = "Delete",
                    };
                    // The Delete button's click goes to btInfo_Click, which deletes through the
                    // view model.
                    btInfo.Click += new RoutedEventHandler(btInfo_Click);
                    // edit te Discount column with the new edit setting
                    ButtonEditSettings butEditSettings = new ButtonEditSettings()
                    {
                        AllowDefaultButton = false,
                        IsTextEditable = true,
                    };
                    butEditSettings.Buttons.Add(btInfo);
                    // The mask is numeric with a literal percent sign, and it is also used for
                    // display. For example, a value of 12.5 shows as "12.50%".
                    butEditSettings.Mask = "##0.00\\%";
                    butEditSettings.MaskType = MaskType.Numeric;
                    butEditSettings.MaskUseAsDisplayFormat = true;
                    
                    GridColumn column = gcItems.Columns.GetColumnByFieldName("Discount");
                    // Without a Discount column nothing is changed, yet _flag still becomes true
                    // below.
                    if (column != null) column.EditSettings = butEditSettings;

                }
                catch (Exception ex)
                {
                    RalnoRa.Utils.Log.Write(ex);
                }
                _flag = true;
            }
        }

        /// <summary>
        /// Deletes whatever row the view model holds as selected; this is not taken from the
        /// clicked cell.
        /// </summary>
        private void btInfo_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext == null) return;

            if (this.DataContext.GetType() == typeof(CovenantsAgreementGenericViewModel))
                (this.DataContext as CovenantsAgreementGenericViewModel).DeleteSelectedRowCovenantAgreementItem();
            if (this.DataContext.GetType() == typeof(CovenantsAgreementViewModel))
                (this.DataContext as CovenantsAgreementViewModel).DeleteSelectedRowCovenantAgreementItem();
        }

        /// <summary>
        /// Any radio button wired to this handler makes the view model refresh its with-tax values.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext == null) return;

            if (this.DataContext.GetType() == typeof(CovenantsAgreementGenericViewModel))
                (this.DataContext as CovenantsAgreementGenericViewModel).RefreshWithTax();
            if (this.DataContext.GetType() == typeof(CovenantsAgreementViewModel))
                (this.DataContext as CovenantsAgreementViewModel).RefreshWithTax();

        }

        /// <summary>
        /// Moves keyboard focus to the uiItemsValues editor so the user can type an item.
        /// </summary>
        private void uiAddItemCovenant_Click(object sender, RoutedEventArgs e)
        {
            this.uiItemsValues.Focus();
        }

        /// <summary>
        /// Only Return is handled. It moves editing to the next editable column of the current row,
        /// or to the first editable column of the next row. e.Handled is not set, so the grid still
        /// sees the key.
        /// </summary>
        private void TableView_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            if (this.DataContext == null) return;

            if (e.Key == Key.Return)
            {
                // With no current column set, Return is left to the grid and nothing else happens.
                GridColumn col = (GridColumn)gcItems.CurrentColumn;
                if (col == null) return;
                string colFieldName = col.FieldName;
                Column column = null;
                // Any DataContext that is not the generic view model is treated as
                // CovenantsAgreementViewModel here.
                if (this.DataContext.GetType() == typeof(CovenantsAgreementGenericViewModel))
                    column = (this.DataContext as CovenantsAgreementGenericViewModel).GetNextEditableColumn(colFieldName);
                else
                    column = (this.DataContext as CovenantsAgreementViewModel).GetNextEditableColumn(colFieldName);
                TableView table = (TableView)gcItems.View;

                // A non-null column means the current row still has an editable column after
                // colFieldName, so focus moves there and its editor opens.
                if (column != null)
                {
                    gcItems.CurrentColumn = gcItems.Columns[column.FieldName];
                    table.ShowEditor();
                }
                else
                {
                    // passo alla riga successiva
                    if (this.DataContext.GetType() == typeof(CovenantsAgreementGenericViewModel))
                        column = (this.DataContext as CovenantsAgreementGenericViewModel).GetNextEditableColumn("");
                    else
                        column = (this.DataContext as CovenantsAgreementViewModel).GetNextEditableColumn("");
                    // If even the first editable column is null, the key press changes nothing.
                    if (column != null)
                    {
                        // The row is moved before the column is set, so the editor opens in the
                        // new row.
                        table.MoveNextRow();
                        gcItems.CurrentColumn = gcItems.Columns[column.FieldName];
                        // attivo il control
                        table.ShowEditor();
                    }
                }
            }
        }

        /// <summary>
        /// Every committed cell change recalculates the agreement total in the view model.
        /// </summary>
        private void TableView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (this.DataContext == null) return;

            if (this.DataContext.GetType() == typeof(CovenantsAgreementGenericViewModel))
                (this.DataContext as CovenantsAgreementGenericViewModel).CalculateTotalCovenantAgreement();
            if (this.DataContext.GetType() == typeof(CovenantsAgreementViewModel))
                (this.DataContext as CovenantsAgreementViewModel).CalculateTotalCovenantAgreement();
        }

        /// <summary>
        /// handleSelection is false only while CBUseValue_SelectionChanged writes
        /// CBUseValue.EditValue itself. This keeps the nested change event from running the logic
        /// again.
        /// </summary>
        private bool handleSelection = true;
        /// <summary>
        /// When the view model's ChangePriceType is true, PriceType decides whether UnitPrice can
        /// be edited. When it is false, the flag is reset to true and the new value is re-applied
        /// to the combo without changing the column.
        /// </summary>
        private void CBUseValue_SelectionChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (this.DataContext == null) return;

            if (handleSelection)
            {
                bool changePriceType = true;
                if (this.DataContext.GetType() == typeof(CovenantsAgreementGenericViewModel))
                    changePriceType = (this.DataContext as CovenantsAgreementGenericViewModel).ChangePriceType;
                else
                    changePriceType = (this.DataContext as CovenantsAgreementViewModel).ChangePriceType;
                // se non sei gia nella routine di abilitazione
                if (changePriceType)
                {
                    // -2 leaves the UnitPrice column's ReadOnly setting as it is.
                    int priceType = -2;   // tutti
                    if (this.DataContext.GetType() == typeof(CovenantsAgreementGenericViewModel))
                        priceType = (this.DataContext as CovenantsAgreementGenericViewModel).PriceType;
                    else
                        priceType = (this.DataContext as CovenantsAgreementViewModel).PriceType;
                    // di default e' abilitata
                    if (priceType != -2)
                    {
                        GridColumn col = gcItems.Columns.GetColumnByFieldName("UnitPrice");

                        if (col != null)
                        {
                            // For example, PriceType -1 makes UnitPrice editable, while 0 or 1
                            // makes it read-only.
                            if (priceType == -1)      // -1 = manuale
                                col.ReadOnly = false;
                            else                      // 0 = servizi 1 = prodotto
                                col.ReadOnly = true;
                        }
                        else
                        {
                            // If the column does not exist yet, the same decision is deferred to
                            // the grid's Loaded event through c_Loaded.
                            gcItems.Loaded += new RoutedEventHandler(c_Loaded);
                        }
                    }

                }
                else
                {
                    // Setting ChangePriceType back to true lets the next selection change apply
                    // the price type normally.
                    if (this.DataContext.GetType() == typeof(CovenantsAgreementGenericViewModel))
                        (this.DataContext as CovenantsAgreementGenericViewModel).ChangePriceType = true;
                    else
                        (this.DataContext as CovenantsAgreementViewModel).ChangePriceType = true;
                    handleSelection = false;
                    // The write is wrapped in handleSelection false/true, so the nested event
                    // returns early.
                    CBUseValue.EditValue = e.NewValue;
                    handleSelection = true;
                    return;
                }
            }

            // Puts the guard back to its default on the normal paths.
            handleSelection = true;
        }

        /// <summary>
        /// Runs when the grid has loaded and applies the same PriceType rule as the selection
        /// handler. -2 changes nothing, -1 makes UnitPrice editable, and any other value makes it
        /// read-only.
        /// </summary>
        private void c_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext == null) return;

            int priceType = -2;   // tutti
            if (this.DataContext.GetType() == typeof(CovenantsAgreementGenericViewModel))
                priceType = (this.DataContext as CovenantsAgreementGenericViewModel).PriceType;
            else
                priceType = (this.DataContext as CovenantsAgreementViewModel).PriceType;
            // di default e' abilitata
            if (priceType != -2)
            {
                GridColumn col = gcItems.Columns.GetColumnByFieldName("UnitPrice");

                if (col != null)
                {
                    if (priceType == -1)      // -1 = manuale
                        col.ReadOnly = false;
                    else                      // 0 = servizi 1 = prodotto
                        col.ReadOnly = true;
                }
            }
        }

        /// <summary>
        /// While a UnitPrice cell is being edited, each non-null pending value is sent to
        /// SetPriceManual. The column is read from gcItems.CurrentColumn. The (decimal) unboxing
        /// needs e.Value to be a boxed decimal.
        /// </summary>
        private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if (this.DataContext == null) return;

            if ((((GridColumn)gcItems.CurrentColumn).FieldName == "UnitPrice") && (e.Value != null))
            {

                if (this.DataContext.GetType() == typeof(CovenantsAgreementGenericViewModel))
                    (this.DataContext as CovenantsAgreementGenericViewModel).SetPriceManual((decimal)e.Value);
                if (this.DataContext.GetType() == typeof(CovenantsAgreementViewModel))
                    (this.DataContext as CovenantsAgreementViewModel).SetPriceManual((decimal)e.Value);
            }
        }

        /// <summary>
        /// A null value clears the text and counts as valid. An empty string matches neither
        /// branch, so e.IsValid keeps its incoming value. Any other text is checked by the view
        /// model's ValidateItem, which also supplies the error message.
        /// </summary>
        private void uiItemsValues_Validate(object sender, ValidationEventArgs e)
        {
            if (this.DataContext == null) return;

            if (e.Value == null)
            {
                this.uiItemsValues.Text = "";
                e.IsValid = true;
                return ;
            }
            else
            {
                if (e.Value != null && (string)e.Value != "")
                {
                    string error;
                    string item = (string)e.Value;
                    if (this.DataContext.GetType() == typeof(CovenantsAgreementGenericViewModel))
                    {
                        // On success the text is left as typed.
                        if ((this.DataContext as CovenantsAgreementGenericViewModel).ValidateItem(item, out error))
                        {
                            e.IsValid = true;
                            return ;
                        }
                        else
                        {
                            // On failure the editor keeps the rejected text and the view model's
                            // error message is shown as ErrorContent.
                            this.uiItemsValues.Text = ((string)e.Value).ToString();
                            e.ErrorContent = error;
                            e.IsValid = false;
                            return ;
                        }
                    }
                    if (this.DataContext.GetType() == typeof(CovenantsAgreementViewModel))
                    {
                        // Same validation path for CovenantsAgreementViewModel, so the two view
                        // models behave alike.
                        if ((this.DataContext as CovenantsAgreementViewModel).ValidateItem(item, out error))
                        {
                            e.IsValid = true;
                            return;
                        }
                        else
                        {
                            this.uiItemsValues.Text = ((string)e.Value).ToString();
                            e.ErrorContent = error;
                            e.IsValid = false;
                            return;
                        }
                    }
                }
            }
        }
    }
    #endregion
}
