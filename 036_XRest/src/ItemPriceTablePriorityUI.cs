/*
 * Edits the ordered list of price-table priorities held by the PriceTablePrioritiesManager passed
 * in. The combo offers the manager's AvailablePrioritiesList, and the grid is bound to its
 * InUsePrioritiesList. Add appends the chosen available entry straight to the in-use list, while
 * Delete, Move Up and Move Down hand the selected row to the manager. After each change, Refresh
 * rebuilds the combo and reconnects the grid. Changes land on the manager's lists as they are
 * made, and Response only records whether the form closed through OK or a confirmed exit.
 */
namespace XRest
{
    using Gtk;
    using RalnoRa.Business;
    using RalnoRa.Entities;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;

    public class ItemPriceTablePriorityUI : CommonFormUI
    {
        /// <summary>
        /// The combo price lines.
        /// </summary>
        private ComboBox comboPriceLines;

        /// <summary>
        /// The button add.
        /// </summary>
        private XDctrButtonWT buttonAdd;

        /// <summary>
        /// The button delete.
        /// </summary>
        private XDctrButtonWT buttonDelete;

        /// <summary>
        /// The button move up.
        /// </summary>
        private XDctrButtonWT buttonMoveUp;

        /// <summary>
        /// The button move down.
        /// </summary>
        private XDctrButtonWT buttonMoveDown;

        /// <summary>
        /// The grid.
        /// </summary>
        private DataGridList<PriceTablePriorities> grid;

        /// <summary>
        /// The _manager.
        /// </summary>
        private PriceTablePrioritiesManager _manager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemPriceTablePriorityUI"/> class.
        /// </summary>
        /// <param name="parent"> The parent.</param>
        /// <param name="manager"> The manager.</param>
        public ItemPriceTablePriorityUI(Gtk.Window parent, PriceTablePrioritiesManager manager)
        : base(parent, 640, 480, "XRest.ItemPriceTablePriorityUI", Language.Translate(40336))
        {
            this.Initialize(FormType.OkCancelForm, false);
            // _manager must be set before Build, which binds the grid to
            // _manager.InUsePrioritiesList, and before Refresh, which reads
            // AvailablePrioritiesList.
            this._manager = manager;

            this.Build();
            // Build leaves the combo empty, so this first Refresh is what fills it.
            this.Refresh();
        }

        /// <summary>
        /// The build.
        /// </summary>
        public void Build()
        {
            VBox vBox = new VBox();
            HBox hBox = new HBox();

            this.comboPriceLines = this.GetNewCombo(-1, true);
            vBox.PackStart(this.comboPriceLines, false, false, 6);

            // Each column string reads as caption, property name, alignment and width, so the
            // first column shows PriceTableId right-aligned at width 80.
            this.grid = new DataGridList<PriceTablePriorities>(this._manager.InUsePrioritiesList,
            new string[]
            {
                Language.Translate(12321) + ",PriceTableId,right,80",
                Language.Translate(30545) + ",DescriptionHolder,left,200",
                Language.Translate(31842) + ",StartDateHolder,left,120",
                Language.Translate(31843) + ",EndDateHolder,left,120"
            });
            vBox.PackStart(this.grid, true, true, 6);

            VBox vButtonBox = new VBox();
            // The buttons have no text and are 45 by 45; their ButtonType sets how each one looks.
            int buttonH = 45;
            int buttonW = 45;
            this.buttonAdd = this.GetNewButton(string.Empty, buttonW, buttonH, ButtonType.Add);
            this.buttonAdd.Clicked += this.ButtonAdd_Clicked;

            this.buttonDelete = this.GetNewButton(string.Empty, buttonW, buttonH, ButtonType.DeleteForm);
            this.buttonDelete.Clicked += this.ButtonDelete_Clicked;

            this.buttonMoveUp = this.GetNewButton(string.Empty, buttonW, buttonH, ButtonType.PriceTableMoveUp);
            this.buttonMoveUp.Clicked += this.ButtonMoveUp_Clicked;

            this.buttonMoveDown = this.GetNewButton(string.Empty, buttonW, buttonH, ButtonType.PriceTableMoveDown);
            this.buttonMoveDown.Clicked += this.ButtonMoveDown_Clicked;

            vButtonBox.PackStart(this.buttonAdd, false, false, 6);
            // An expanding empty Fixed works as a spacer. With one here and one at the end, Add
            // sits at the top and Delete, Up and Down stay together in the middle of the remaining
            // height.
            vButtonBox.PackStart(new Fixed(), true, true, 0);
            vButtonBox.PackStart(this.buttonDelete, false, false, 6);
            vButtonBox.PackStart(this.buttonMoveUp, false, false, 6);
            vButtonBox.PackStart(this.buttonMoveDown, false, false, 6);
            vButtonBox.PackStart(new Fixed(), true, true, 0);

            // The list column takes any extra width, and the button column keeps its natural
            // width.
            hBox.PackStart(vBox, true, true, 6);
            hBox.PackStart(vButtonBox, false, false, 6);

            this.Content.PackStart(hBox, true, true, 6);
        }

        public void Refresh()
        {
            // Clear drops the cell renderers added by the last call, so each Refresh installs
            // exactly one new renderer instead of stacking them.
            this.comboPriceLines.Clear();
            CellRendererText ctext = new CellRendererText();
            this.comboPriceLines.PackStart(ctext, false);
            this.comboPriceLines.AddAttribute(ctext, "text", 0);
            ListStore combostore = new ListStore(typeof(string));
            // A fresh empty model discards the previous entries, so the AppendText calls below do
            // not add to old rows.
            this.comboPriceLines.Model = combostore;

            // Combo position i matches AvailablePrioritiesList[i], and ButtonAdd_Clicked relies on
            // this when it indexes the list with Active.
            for (int i = 0; i < this._manager.AvailablePrioritiesList.Count; i++)
            {
                this.comboPriceLines.AppendText(this._manager.AvailablePrioritiesList[i].DescriptionHolder);
            }
            // Re-reads the bound list so that adds, removals and moves show in the grid.
            this.grid.ReConnectData();
        }

        private void ButtonAdd_Clicked(XDctrButtonWT button)
        {
            // Active is -1 when nothing is chosen, and then the click does nothing.
            if (this.comboPriceLines.Active >= 0)
            {
                // The same object is added again if it is chosen twice, because nothing here
                // checks for duplicates.
                this._manager.InUsePrioritiesList.Add(this._manager.AvailablePrioritiesList[this.comboPriceLines.Active]);
                this.Refresh();
            }
        }

        private void ButtonDelete_Clicked(XDctrButtonWT button)
        {
            PriceTablePriorities item = (PriceTablePriorities)this.grid.GetSelectedDocument();
            if (item != null)
            {
                this._manager.Remove(item);
                this.Refresh();
            }
        }

        private void ButtonMoveUp_Clicked(XDctrButtonWT button)
        {
            PriceTablePriorities item = (PriceTablePriorities)this.grid.GetSelectedDocument();
            if (item != null)
            {
                // The row is taken before MoveUp and Refresh so the selection can be put back on
                // the moved item. For example, row 3 becomes row 2, and row 0 stays at 0.
                var currentRow = this.grid.SelectedRow;
                this._manager.MoveUp(item);
                this.Refresh();
                if (currentRow > 0)
                {
                    currentRow--;
                }
                this.grid.SelectedRow = currentRow;
            }
        }

        private void ButtonMoveDown_Clicked(XDctrButtonWT button)
        {
            PriceTablePriorities item = (PriceTablePriorities)this.grid.GetSelectedDocument();
            if (item != null)
            {
                var currentRow = this.grid.SelectedRow;
                this._manager.MoveDown(item);
                this.Refresh();
                // The limit is read after Refresh. With 4 rows, row 1 becomes 2 and row 3 stays at
                // 3.
                if (currentRow < this.grid.RowsCount - 1)
                {
                    currentRow++;
                }
                this.grid.SelectedRow = currentRow;
            }
        }

        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            // OK closes without asking and keeps every change already made to the manager's lists.
            this.Response = MessageDG.MessageResponse.Ok;
            this.Destroy();
        }

        public override void FormButtonExit_Clicked(XDctrButtonWT button)
        {
            // Answering No keeps the form open; any other answer closes it with a Cancel response.
            if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(40337)) == MessageDG.MessageResponse.No)
            {
                return; //// do nothing, won't exit
            }

            this.Response = MessageDG.MessageResponse.Cancel;
            this.Destroy();
        }
    }
}
