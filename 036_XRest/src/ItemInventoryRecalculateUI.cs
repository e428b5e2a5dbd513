/*
 * Shows a modal dialog that recalculates item stock on a BackgroundWorker, through either
 * RebuildItemStockOrders or UpdateItemStockFromStockOrders, and reports progress in a label. Combo
 * index 0 runs FullRecalc, and any other index runs PartialRecalc. The dialog can be built with a
 * mode number of 1 or 2, or with an item that has a KeyId. In those cases MyBuild starts the work
 * itself, and HandleRunWorkerCompleted closes the window after a successful run. Worker callbacks
 * reach the widgets only through Application.Invoke.
 */
using System;
using Gtk;
using System.ComponentModel;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;

namespace XRest
{
    public class ItemInventoryRecalculateUI : Window
    {
        //______________________________________________________________________

        public Window _parent;

        private int _formWidth = 650;
        private int _formHeight = 270;

        /// <summary>
        /// -1 means the user picks a mode and starts the run; 1 or 2 means MyBuild starts the run
        /// at once and the window closes after success.
        /// </summary>
        private int _currentSelection = -1;
        /// <summary>
        /// Set only by the item constructor; when present, the full recalculation is limited to
        /// this item's KeyId.
        /// </summary>
        private ItemBE _currentItem;

        private VBox mainVbox;
        private ComboBox comboRecalcType;
        private Label labelDescription;
        private Label labelProgress;
        private XDctrButtonWT buttonOk;
        private XDctrButtonWT buttonCancel;

        //______________________________________________________________________

        public ItemInventoryRecalculateUI(Window parentWindow, int buttonParam) : base(WindowType.Toplevel)
        {
            _parent = parentWindow;

            // Any other value leaves _currentSelection at -1, which gives a normal interactive
            // dialog.
            if (buttonParam >= 1 && buttonParam <= 2)
            {
                _currentSelection = buttonParam;
            }

            MyBuild();
        }

        public ItemInventoryRecalculateUI(Window parentWindow, ItemBE item) : base(WindowType.Toplevel)
        {
            _parent = parentWindow;

            // An item with no KeyId is ignored, and the dialog opens interactively just as with an
            // out-of-range buttonParam.
            if (item != null && !string.IsNullOrEmpty(item.KeyId))
            {
                _currentItem = item;
                _currentSelection = 1;
            }

            MyBuild();
        }

        //______________________________________________________________________

        public void MyBuild()
        {
            this.TransientFor = _parent;
            this.Modal = true;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;

            Name = "ItemInventoryRecalculateUI";
            Title = Language.Translate(20178);
            TypeHint = Gdk.WindowTypeHint.Dialog;
            WindowPosition = WindowPosition.CenterAlways;
            BorderWidth = 3;
            Decorated = false;

            WidthRequest = ViewUtils.scale(_formWidth);
            HeightRequest = ViewUtils.scaleHeight(_formHeight);
            AllowGrow = false;

            Fixed fixedMainContainer = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedMainContainer, ViewUtils.scale(_formWidth), ViewUtils.scaleHeight(_formHeight));
            Add(fixedMainContainer);

            //___

            mainVbox = new VBox();
            mainVbox.WidthRequest = ViewUtils.scale(_formWidth) - ViewUtils.scale(20);
            mainVbox.HeightRequest = ViewUtils.scaleHeight(_formHeight) - ViewUtils.scaleHeight(20);
            fixedMainContainer.Put(mainVbox, ViewUtils.scale(10), ViewUtils.scaleHeight(10));

            HBox hboxTitle = new HBox();
            Label lblXDTitle = new Label();
            lblXDTitle.LabelProp = Language.Translate(14323);
            lblXDTitle.Xalign = 0f;
            lblXDTitle.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + ViewUtils.scale(14)));
            SkinUtilsUI.Font.SetLabelFontColor (lblXDTitle);
            hboxTitle.PackStart(lblXDTitle, false, false, 6);
            mainVbox.PackStart(hboxTitle, false, true, 6);

            //___

            HBox hboxType = new HBox();

            Label lblType = new Label();
            lblType.LabelProp = Language.Translate(20358);
            lblType.Xalign = 0.0f;
            SkinUtilsUI.Font.SetLabelFont (lblType);
            SkinUtilsUI.Font.SetLabelFontColor (lblType);
            hboxType.PackStart(lblType, false, false, 6);

            comboRecalcType = ComboBox.NewText();
            comboRecalcType.AppendText(Language.Translate(20359)); //Full Recalculate
            comboRecalcType.AppendText(Language.Translate(20360)); //Partial Recalculate
            hboxType.PackStart(comboRecalcType, false, true, 6);

            mainVbox.PackStart(hboxType, false, true, 6);

            //___

            HBox hboxDescription = new HBox();

            labelDescription = new Label();
            labelDescription.Xalign = 0.0f;
            labelDescription.Wrap = true;
            SkinUtilsUI.Font.SetLabelFont (labelDescription);
            SkinUtilsUI.Font.SetLabelFontColor (labelDescription);
            hboxDescription.PackStart(labelDescription, false, true, 6);

            mainVbox.PackStart(hboxDescription, false, true, 6);

            //___

            HBox hboxProgress = new HBox();

            labelProgress = new Label("");
            labelProgress.Xalign = 0.0f;
            SkinUtilsUI.Font.SetLabelFont (labelProgress);
            SkinUtilsUI.Font.SetLabelFontColor (labelProgress);
            hboxProgress.PackStart(labelProgress, false, true, 6);

            mainVbox.PackStart(hboxProgress, false, false, 6);

            //___

            HBox hboxFill = new HBox();
            hboxFill.PackStart(new Fixed(), true, true, 6);
            mainVbox.PackStart(hboxFill, true, true, 6);

            //___

            HBox hboxButtonSet = new HBox();
            hboxButtonSet.PackStart(new Fixed(), true, true, 6);

            buttonCancel = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);
            buttonCancel.HeightRequest = ViewUtils.scaleHeight(50);
            hboxButtonSet.PackStart(buttonCancel, false, false, 6);

            buttonOk = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Accept);
            buttonOk.HeightRequest = ViewUtils.scaleHeight(50);
            hboxButtonSet.PackStart(buttonOk, false, false, 6);

            mainVbox.PackStart(hboxButtonSet, false, false, 6);

            //___

            comboRecalcType.Changed += OnComboBoxRecalcTypeChanged;
            buttonCancel.ButtonClicked += OnButtonCancelClicked;
            buttonOk.ButtonClicked += OnButtonOkClicked;

            //___

            comboRecalcType.Active = -1;

            // Active is set after Changed is wired, so labelDescription is filled from the start.
            // Selection 1 maps to index 0, the full run; 2 and -1 both map to index 1, the partial
            // run.
            if (_currentSelection == 1)
            {
                comboRecalcType.Active = 0;
            }
            else
            {
                comboRecalcType.Active = 1;
            }

            // An automatic run calls the OK handler directly, before the constructor returns; the
            // handler uses neither its sender nor its args.
            if (_currentSelection != -1)
            {
                OnButtonOkClicked(buttonOk, null);
            }
        }

        //______________________________________________________________________

        private void OnButtonOkClicked(object sender, EventArgs args)
        {
            // Any index other than 0 runs the partial recalculation.
            if (comboRecalcType.Active == 0)
            {
                FullRecalc();
            }
            else
            {
                PartialRecalc();
            }
        }

        private void OnButtonCancelClicked(object sender, EventArgs args)
        {
            Destroy ();
        }

        private void OnComboBoxRecalcTypeChanged(object sender, EventArgs e)
        {
            if (comboRecalcType.Active == 0)
            {
                labelDescription.LabelProp = Language.Translate(34086);
            }
            else
            {
                labelDescription.LabelProp = Language.Translate(34087);
            }
        }

        private void FullRecalc()
        {
            // Disables every control for the run; later only Cancel is enabled again, so one
            // window never starts a second run.
            buttonOk.Sensitive = false;
            buttonCancel.Sensitive = false;
            comboRecalcType.Sensitive = false;

            // This provider is given a clone of Db.CurrentDatabase, while PartialRecalc uses the
            // parameterless constructor.
            ItemStockProvider itemStockProvider = new ItemStockProvider(Db.CurrentDatabase.Clone());
            itemStockProvider.ItemStockProgress += HandleItemStockProgress;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object sender, DoWorkEventArgs e) {
                // With an item, the rebuild runs from DateTime.MinValue for that KeyId only;
                // otherwise it rebuilds every item from DateTime.MinValue.
                if (_currentItem != null && !string.IsNullOrEmpty(_currentItem.KeyId))
                {
                    itemStockProvider.RebuildItemStockOrders(DateTime.MinValue, _currentItem.KeyId, false, null, false);
                }
                else
                {
                    itemStockProvider.RebuildItemStockOrders(DateTime.MinValue);
                }
            };

            // An exception thrown in DoWork is not rethrown here; it reaches
            // HandleRunWorkerCompleted through RunWorkerCompletedEventArgs.Error.
            worker.RunWorkerCompleted += HandleRunWorkerCompleted;
            worker.RunWorkerAsync();
        }

        private void HandleRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Widget changes are posted to the GTK main loop with Application.Invoke instead of
            // running on the calling thread.
            Application.Invoke(delegate(object sender2, EventArgs e2) {
                if (e.Error != null)
                {
                    // On failure the exception message replaces the progress text, and only Cancel
                    // becomes usable again.
                    labelProgress.Text = e.Error.Message;
                    buttonCancel.Sensitive = true;
                    return;
                }

                labelProgress.Text = Language.Translate(14390);

                // An automatic run pumps pending events so the final label text is processed, then
                // closes the window.
                if (_currentSelection >= 1 && _currentSelection <= 2)
                {
                    while (Application.EventsPending())
                    {
                        Application.RunIteration();
                    }

                    Destroy();
                    return;
                }

                // Only reached when the window stays open.
                buttonCancel.Sensitive = true;
            });
        }

        private void PartialRecalc()
        {
            // Disables the same controls as FullRecalc, and they come back on the same terms in
            // HandleRunWorkerCompleted.
            buttonOk.Sensitive = false;
            buttonCancel.Sensitive = false;
            comboRecalcType.Sensitive = false;

            ItemStockProvider itemStockProvider = new ItemStockProvider();
            itemStockProvider.ItemStockProgress += HandleItemStockProgress;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object sender, DoWorkEventArgs e) {
                itemStockProvider.UpdateItemStockFromStockOrders();
            };

            worker.RunWorkerCompleted += HandleRunWorkerCompleted;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// For value 35 of 200, the label shows the translated prefix followed by (35/200). The
        /// event comes from the provider during the worker's run, so the label change is posted to
        /// the main loop.
        /// </summary>
        private void HandleItemStockProgress(object sender, ItemStockProvider.ProgressInfoEvent e)
        {
            Application.Invoke(delegate(object sender2, EventArgs e2) {
                labelProgress.Text = Language.Translate(20361) + "(" + e.CurrentValue.ToString() + "/" + e.MaxValue.ToString() + ")";
            });
        }
    }
}
