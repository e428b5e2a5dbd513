/*
 * Lets the user change the tax code of a batch of items in a modal window. The grid is filled with
 * clones of items picked one by one or by group, then a tax code is chosen from the global list
 * along with whether prices include tax. The change is then either applied at once through
 * ItemTempTaxCodesManager or scheduled as a task through AppTaskUI. VerifyCanExecute runs after
 * changes to the list, the grid selection or the combo to decide which of Apply and Delete are
 * enabled. Both paths hook the manager's progress events, which update labelProgress on the GTK
 * main loop, and the window destroys itself after a success.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Business;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Utils.Extensions;
using NLog;

namespace XRest
{
    /// <summary>
    /// The grid's DocumentList is the working set that apply, schedule, delete and exit all read.
    /// It holds Clone() results rather than the entries of GlobalListItemBE.
    /// </summary>
    public class ItemVatChangeUI : Gtk.Window
    {
        #region Componentes UI

        private Gtk.Window _parentWindow;

        private Gtk.Fixed fix;
        private Gtk.VBox mainVBox;
        private Gtk.Label labelTitle;
        private Gtk.Label labelProgress;
        private DataGridList<ItemBE> dataGridList;
        private Gtk.ComboBox comboList;
        private Gtk.CheckButton checkBoxIsTaxIncluded;
        private XDctrButtonWT buttonAddItems;
        private XDctrButtonWT buttonAddItemGroup;
        private XDctrButtonWT buttonDelete;
        private XDctrButtonWT buttonApply;
        private XDctrButtonWT buttonSchedule;
        private XDctrButtonWT buttonExit;

        #endregion

        /// <summary>
        /// Set by the MaxProgress event and read by each CurrentProgress update to show progress
        /// against a total. It stays zero until the first MaxProgress.
        /// </summary>
        private long _maxProgress;
        private int formWidth = ViewUtils.scale(800);
        private int formHeight = ViewUtils.scaleHeight(550);

        /// <summary>
        /// Passed items are cloned into the grid and ReConnectData refreshes the view.
        /// VerifyCanExecute must come after MyBuild, because it reads buttons and the combo created
        /// there, and it sets the initial button state.
        /// </summary>
        public ItemVatChangeUI(Gtk.Window parent, List<ItemBE> listItems = null) : base(Gtk.WindowType.Toplevel)
        {
            _parentWindow = parent;
            MyBuild();
            if (listItems != null)
            {
                foreach (ItemBE document in listItems)
                {
                    dataGridList.DocumentList.Add(document.Clone());
                }
                dataGridList.ReConnectData();
            }
            VerifyCanExecute();
        }

        /// <summary>
        /// Lays out a single VBox inside a background-coloured Fixed at 0,0, both sized to the
        /// scaled form. The fields it creates are used by every handler, so it must run before
        /// anything touches them.
        /// </summary>
        public void MyBuild()
        {
            Name = "XRest.ItemVatChangeUI";
            Title = Language.Translate(44035);
            TypeHint = Gdk.WindowTypeHint.Utility;
            WindowPosition = WindowPosition.CenterAlways;
            Modal = true;
            Decorated = false;
            BorderWidth = 3;
            Resizable = false;
            AllowGrow = false;
            TransientFor = _parentWindow;
            WidthRequest = formWidth;
            HeightRequest = formHeight;
            fix = new Gtk.Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, formWidth, formHeight);
            Add(fix);

            #region MainBoxV

            mainVBox = new VBox();
            mainVBox.Spacing = 6;
            mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
            mainVBox.HeightRequest = (int)formHeight;
            mainVBox.WidthRequest = (int)formWidth;

            labelTitle = new Label(Language.Translate(44037));
            SkinUtilsUI.Font.SetLabelFont(labelTitle, false, SkinUtilsUI.Font.FontSize.H1);
            mainVBox.PackStart(labelTitle, false, true, 6);

            #region PopulateButtons
            HBox hBoxTop = new HBox();
            // The expanding empty Fixed takes the free width, pushing the add buttons to the right
            // edge; the same trick is used for the progress label and the button row.
            hBoxTop.PackStart(new Fixed(), true, false, 6);
            
            //Populate items
            buttonAddItems = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Free);
            buttonAddItems.Text = Language.Translate(44038);
            buttonAddItems.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonAddItemsClicked);

            hBoxTop.PackStart(buttonAddItems, false, false, 6);

            //Populate item group
            buttonAddItemGroup = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Free);
            buttonAddItemGroup.Text = Language.Translate(44039);
            buttonAddItemGroup.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonAddGroupClicked);

            hBoxTop.PackStart(buttonAddItemGroup, false, false, 6);
            #endregion

            mainVBox.PackStart(hBoxTop, false, false, 6);

            dataGridList = new DataGridList<ItemBE>(new List<ItemBE>(), new string[]{
                Language.Translate(44040) + ",KeyId,right,70",
                Language.Translate(70) + ",Description,left,400",
                Language.Translate(44041) + ",TaxCodeDescriptionHolder,left,120"});
            // Multi-select lets one Delete remove several rows. Every selection change re-runs
            // VerifyCanExecute so Delete follows the selection.
            dataGridList.MultiSelect = true;
            dataGridList.RowActivated += new RowActivatedHandler(OnDataGridListRowActivated);
            dataGridList.TreeView.Selection.Changed += delegate { VerifyCanExecute(); };

            #region Controls
            mainVBox.PackStart(dataGridList, true, true, 6);
            #endregion

            #region ListCombo
            HBox hBoxMiddle = new HBox();
            hBoxMiddle.PackStart(new Fixed(), true, false, 6);

            //Populate item list
            Label labelTax = new Label(Language.Translate(44042) + ": ");
            SkinUtilsUI.Font.SetLabelFont(labelTax, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            hBoxMiddle.PackStart(labelTax, false, false, 6);
            comboList = ComboBox.NewText();
            comboList.Changed += new EventHandler(OnComboListChanged);
            // Entries are appended in the order of GlobalListTaxesCodes, so comboList.Active is
            // later used directly as an index into that list when applying or scheduling.
            for (int i = 0; i < RalnoRa.Utils.GlobalVars.GlobalListTaxesCodes.Count; i++)
            {
                comboList.AppendText(RalnoRa.Utils.GlobalVars.GlobalListTaxesCodes[i].Id + " - " + RalnoRa.Utils.GlobalVars.GlobalListTaxesCodes[i].Description);
            }
            hBoxMiddle.PackStart(comboList, false, false, 6);

            //Is item tax included checkbox
            checkBoxIsTaxIncluded = new CheckButton();
            checkBoxIsTaxIncluded.CanFocus = true;
            checkBoxIsTaxIncluded.Name = "chkIsTaxIncluded";
            checkBoxIsTaxIncluded.Label = Language.Translate(44043);
            checkBoxIsTaxIncluded.DrawIndicator = true;
            checkBoxIsTaxIncluded.UseUnderline = true;
            hBoxMiddle.PackStart(checkBoxIsTaxIncluded, false, false, 6);

            mainVBox.PackStart(hBoxMiddle, false, false, 6);
            #endregion

            #region Progress
            HBox hBoxProgress = new HBox();
            labelProgress = new Label();
            // Right-aligned so the progress text sits against the spacer on its left.
            labelProgress.Xalign = 1.0f;
            SkinUtilsUI.Font.SetLabelFont(labelProgress, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            hBoxProgress.PackStart(new Fixed(), true, false, 6);
            hBoxProgress.PackStart(labelProgress, false, false, 6);
            mainVBox.PackStart(hBoxProgress, false, false, 6);
            #endregion

            #region Buttons
            HBox hBoxButtons = new HBox();
            //Task
            buttonSchedule = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Back);
            buttonSchedule.Text = Language.Translate(44044);
            buttonSchedule.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonScheduleClicked);
            hBoxButtons.PackStart(buttonSchedule, false, false, 6);
            hBoxButtons.PackStart(new Fixed(), true, false, 6);

            //Delete
            buttonDelete = new XDctrButtonWT(RalnoRa.Utils.ButtonType.XDDelete);
            buttonDelete.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonDeleteClicked);
            hBoxButtons.PackStart(buttonDelete, false, false, 6);

            //Exit
            buttonExit = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);
            buttonExit.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonExitClicked);
            hBoxButtons.PackStart(buttonExit, false, false, 6);


            //Apply
            buttonApply = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Ok);
            buttonApply.Text = Language.Translate(44045);
            buttonApply.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonApplyClicked);
            hBoxButtons.PackStart(buttonApply, false, false, 6);

            mainVBox.PackStart(hBoxButtons, false, false, 6);
            #endregion

            #endregion

            fix.Put(mainVBox, 0, 0);
        }

        /// <summary>
        /// Only opens the task editor. The actual scheduling happens in OnAppTaskDestroyed once
        /// that window is closed.
        /// </summary>
        private void OnButtonScheduleClicked(XDctrButtonWT button)
        {
            AppTaskUI ui = new AppTaskUI(this);
            ui.Destroyed += new EventHandler(OnAppTaskDestroyed);
            ui.ShowAll();
        }

        void OnAppTaskDestroyed(object sender, EventArgs e)
        {
            // With no items or no tax code there is nothing to schedule, so closing the task
            // window does nothing.
            if (dataGridList.DocumentList.Count <= 0 || comboList.Active < 0)
            {
                return;
            }

            AppTaskUI appTaskUI = sender as AppTaskUI;
            if (appTaskUI == null)
            {
                return;
            }

            // A null LastTask means no task was created in the task window.
            UpdateItemsTaxesTask task = appTaskUI.LastTask;
            if (task == null)
            {
                return;
            }

            // The confirmation shows the task description and its execution time, formatted as
            // year-month-day hours:minutes.
            if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(44046, new string[] { 
                task.Description, task.ExecutionDate.ToString("yyyy-MM-dd HH:mm") })) == 
                MessageDG.MessageResponse.No)
            {
                return;
            }

            ItemTempTaxCodesManager manager = new ItemTempTaxCodesManager();
            manager.MaxProgress += Manager_MaxProgress;
            manager.CurrentProgress += Manager_CurrentProgress;
            manager.CompleteProcess += Manager_CompleteProcess;
            // Relies on combo entries being in the same order as GlobalListTaxesCodes.
            XConfigTaxCodeBE taxCode = GlobalVars.GlobalListTaxesCodes[comboList.Active];

            try
            {
                // On success the window closes. On failure the exception is logged, an error is
                // shown and the window stays open with its list.
                manager.ScheduleUpdateItemsTaxCodes(task, dataGridList.DocumentList, taxCode, checkBoxIsTaxIncluded.Active);
                MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(44052));
                Destroy();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(44053));
            }
        }

        /// <summary>
        /// Apply needs at least one item and a chosen tax code (Active is -1 until one is picked).
        /// Delete needs a selected row, where -1 means none.
        /// </summary>
        public void VerifyCanExecute()
        {
            if (dataGridList.DocumentList.Count > 0 && comboList.Active >= 0)
            {
                buttonApply.Sensitive = true;
            }
            else
            {
                buttonApply.Sensitive = false;
            }

            if (dataGridList.SelectedRow > -1)
            {
                buttonDelete.Sensitive = true;
            }
            else
            {
                buttonDelete.Sensitive = false;
            }
        }

        /// <summary>
        /// The confirmation shows the chosen combo text. If the user answers No, nothing changes.
        /// </summary>
        private void OnButtonApplyClicked(XDctrButtonWT button)
        {
            if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(44054, new string[] { comboList.ActiveText })) == MessageDG.MessageResponse.No)
            {
                return; 
            }

            // Every button is disabled before the update because Manager_CurrentProgress drains
            // pending GTK events, so clicks could otherwise be handled in the middle of the
            // update.
            buttonAddItemGroup.Sensitive = false;
            buttonAddItems.Sensitive = false;
            buttonSchedule.Sensitive = false;
            buttonDelete.Sensitive = false;
            buttonApply.Sensitive = false;
            buttonExit.Sensitive = false;

            ItemTempTaxCodesManager manager = new ItemTempTaxCodesManager();
            manager.MaxProgress += Manager_MaxProgress;
            manager.CurrentProgress += Manager_CurrentProgress;
            manager.CompleteProcess += Manager_CompleteProcess;
            
            try
            {
                // The tax-code lookup sits inside the try, so a failing lookup takes the same
                // logged error path as a failing update.
                XConfigTaxCodeBE taxCode = GlobalVars.GlobalListTaxesCodes[comboList.Active];
                manager.UpdateItemsTaxCodes(dataGridList.DocumentList, taxCode, checkBoxIsTaxIncluded.Active);
                MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(44057));
                Destroy();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(44058));
            }

            // Reached after a failure, or after Destroy on success. Exit is re-enabled and
            // VerifyCanExecute restores Apply and Delete, while the add and schedule buttons stay
            // insensitive.
            buttonExit.Sensitive = true; 
            VerifyCanExecute();
        }

        /// <summary>
        /// The label change is queued with Gtk.Application.Invoke so it runs on the GTK main loop
        /// whatever thread raises the event.
        /// </summary>
        private void Manager_CompleteProcess(object sender, ItemTempTaxCodesManager.CompleteProcessArgs e)
        {
            Gtk.Application.Invoke(delegate
            {
                labelProgress.Text = Language.Translate(44059);
            });

        }

        /// <summary>
        /// Only stores the total. The label is updated by the next CurrentProgress event.
        /// </summary>
        private void Manager_MaxProgress(object sender, ItemTempTaxCodesManager.SetMaxProgressArgs e)
        {
            _maxProgress = e.Count;
        }

        /// <summary>
        /// Queues text built from the current progress and _maxProgress, for example 3 and 10. Then
        /// it runs pending GTK events so the label and the window redraw during the update, even
        /// when the update runs inside the click handler.
        /// </summary>
        private void Manager_CurrentProgress(object sender, ItemTempTaxCodesManager.IncrementProgressArgs e)
        {
            Gtk.Application.Invoke(delegate
            {
                labelProgress.Text = Language.Translate(44060, new string[] { e.Progress.ToString(), _maxProgress.ToString() });
            });

            while (Gtk.Application.EventsPending())
            {
                Gtk.Application.RunIteration();
            }
        }

        /// <summary>
        /// Builds a TaxCodeId-to-description map from the tax groups of the configured region,
        /// keeping the first description per code. With no groups for the region, a warning is
        /// shown and no item picker opens.
        /// </summary>
        private void OnButtonAddItemsClicked(XDctrButtonWT button)
        {
            int i;

            Dictionary<object, String> dicTaxCode = new Dictionary<object, String>();

            foreach (XConfigTaxGroupBE taxGroupe in GlobalVars.GlobalListTaxesGroups.Where(tg => tg.RegionId == GlobalVars.GlobalXConfigBE.RegionId))
            {
                if (!dicTaxCode.ContainsKey(taxGroupe.TaxCodeId))
                {
                    dicTaxCode.Add(taxGroupe.TaxCodeId, taxGroupe.TaxCodeDescriptionHolder);
                }
            }

            if (dicTaxCode.Count == 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(45851));
                return;
            }

            // The Tax1 column gets the map as Values, so the picker can show descriptions for the
            // item's tax code.
            List<XDctrGridViewColumn.Settings> columnSettings = new List<XDctrGridViewColumn.Settings>()
            {
                new XDctrGridViewColumn.Settings("KeyId"){ Caption = Language.Translate(4294) },
                new XDctrGridViewColumn.Settings("Description"){ Caption = Language.Translate(4252) },
                new XDctrGridViewColumn.Settings("Tax1"){ Caption = Language.Translate(4252), Values = dicTaxCode },
            };

            // Items of the complement, complement-screen, eco-tax and pizza-subtitle types, and
            // discontinued items, are not offered.
            List<ItemBE> list = GlobalVars.GlobalListItemBE.Where(o => o.ItemType != (int)ItemType.Complement && o.ItemType != (int)ItemType.ComplementScreen && o.ItemType != (int)ItemType.EcoTax && o.ItemType != (int)ItemType.PizzaSubtitle && o.Discontinued == false).ToList();
            QuickListSearchUI<ItemBE> ui = new QuickListSearchUI<ItemBE>(this, list, QuickSearchTypes.MultiSelection, 800, 600, columnSettings);
            
            ui.Run();

            if (ui.Canceled)
            {
                return;
            }

            // Counts only items actually added. Example: 5 picked, 2 already in the grid by KeyId,
            // so 3 clones are added and the message reports 3.
            int count = 0;
            List<ItemBE> selectionList = ui.GetSelectedList();
            if (selectionList != null && selectionList.Count > 0)
            {
                for (i = 0; i < selectionList.Count; i++)
                {
                    ItemBE document = dataGridList.DocumentList.Find(o => o.KeyId == selectionList[i].KeyId);
                    if (document == null)
                    {
                        count++;
                        dataGridList.DocumentList.Add(selectionList[i].Clone());
                    }
                }

                MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(44061, new string[] { count.ToString() }));
            }

            // Runs even when nothing was picked, then refreshes button state.
            dataGridList.ReConnectData();
            VerifyCanExecute();
        }

        /// <summary>
        /// Adds every offered item (same type and Discontinued filter as the single-item picker)
        /// whose GroupId matches a picked group. KeyId matching keeps an item from being added
        /// twice, also across groups.
        /// </summary>
        private void OnButtonAddGroupClicked(XDctrButtonWT button)
        {
            QuickListSearchUI<ItemGroupBE> ui = new QuickListSearchUI<ItemGroupBE>(this, GlobalVars.GlobalListItemGroups, QuickSearchTypes.ItemGroupsMultiSelect);
            ui.Run();

            if (ui.Canceled)
            {
                return;
            }

            int count = 0;
            List<ItemGroupBE> selectionList = ui.GetSelectedList();
            if (selectionList != null && selectionList.Count > 0)
            {
                List<ItemBE> itemList = null;
                for (int i = 0; i < selectionList.Count; i++)
                {
                    itemList = GlobalVars.GlobalListItemBE.Where(o => o.ItemType != (int)ItemType.Complement && o.ItemType != (int)ItemType.ComplementScreen && o.ItemType != (int)ItemType.EcoTax && o.ItemType != (int)ItemType.PizzaSubtitle && o.Discontinued == false && o.GroupId == selectionList[i].Id).ToList();

                    if (itemList != null)
                    {
                        for (int j = 0; j < itemList.Count; j++)
                        {
                            ItemBE document = dataGridList.DocumentList.Find(o => o.KeyId == itemList[j].KeyId);
                            if (document == null)
                            {
                                dataGridList.DocumentList.Add(itemList[j].Clone());
                                count++;
                            }
                        }
                    }
                }

                // Refreshes the grid once after all groups, and only when at least one group was
                // picked.
                dataGridList.ReConnectData();

                MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(44061, new string[] { count.ToString() }));
            }

            VerifyCanExecute();
        }

        private void OnDataGridListRowActivated(object o, Gtk.RowActivatedArgs args)
        {
            VerifyCanExecute();
        }

        private void OnButtonExitClicked(XDctrButtonWT button)
        {
            // Asks for confirmation only when the list has items; an empty window closes at once.
            if (dataGridList.DocumentList.Count > 0 && MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(44062)) == MessageDG.MessageResponse.No)
            {
                return;
            }

            Destroy();
        }

        private void OnButtonDeleteClicked(XDctrButtonWT button)
        {
            // SelectedSourceRows gives indexes into DocumentList.
            int[] iRow = dataGridList.SelectedSourceRows;

            if (iRow == null || iRow.Length < 1)
            {
                VerifyCanExecute();
                return;
            }

            // Rows are removed from the last index to the first so each removal leaves the earlier
            // indexes valid. For rows [1, 4], index 4 goes first; removing 1 first would move the
            // old row 5 into position 4. This assumes the indexes are in ascending order.
            for (int i = iRow.Length; i > 0; i--)
            {
                dataGridList.DocumentList.RemoveAt(iRow[i - 1]);
            }

            dataGridList.ReConnectData();
            VerifyCanExecute();
        }

        /// <summary>
        /// Picking a tax code can enable Apply once the list has items.
        /// </summary>
        private void OnComboListChanged(object sender, EventArgs e)
        {
            VerifyCanExecute();
        }
    }
}
