/*
 * Lists price-table headers taken from GlobalVars.GlobalListPriceTablesHeaders, showing only
 * entries whose Id is greater than 5. New opens ItemPriceTableConfigUI with null, and Edit opens
 * it with the selected table. Both refresh the grid when that form is destroyed. Delete asks for
 * confirmation and then calls PriceTableManager.Delete. Closing the form makes the manager reload
 * the price-table headers and the active price tables.
 */
namespace XRest
{
    using System.Linq;
    using Gtk;
    using RalnoRa.Business;
    using RalnoRa.Entities;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;

    public class ItemPriceTableUI : CommonFormUI
    {
        private PriceTableManager _priceTableManager;

        private DataGridList<PriceTable> grid;

        public ItemPriceTableUI(Window parent)
        : base(parent, 800, 600, "XRest.ItemPriceTableUI", Language.Translate(40109))
        {
            // The manager works on Db.CurrentDatabase.Clone() rather than on the shared
            // CurrentDatabase object.
            this._priceTableManager = new PriceTableManager(RalnoRa.Data.Db.CurrentDatabase.Clone());
            this.Initialize(FormType.ExitOnlyForm, false);
            this.Build();
        }

        public void Build()
        {
            // ToList makes a separate snapshot list, so the grid does not see later changes to the
            // global list until RefreshGrid builds a new one.
            this.grid = new DataGridList<PriceTable>(GlobalVars.GlobalListPriceTablesHeaders.Where(o => o.Id > 5).ToList(),
            new string[]
            {
                Language.Translate(12321) + ",Id,right,80",
                Language.Translate(70) + ",Description,left,200",
                Language.Translate(31842) + ",StartDateHolder,left,120",
                Language.Translate(31843) + ",EndDateHolder,left,120",
                Language.Translate(322) + ",PriceTableTypeHolder,left,80"
            });


            this.Content.PackStart(this.grid, true, true, 6);

            XDctrButtonWT buttonNew = new XDctrButtonWT(ButtonType.NewForm);
            buttonNew.Clicked += (button) =>
            {
                ItemPriceTableConfigUI priceTableUI = new ItemPriceTableConfigUI(this, null);
                // ShowAll does not block, so the refresh is tied to Destroyed. It runs however the
                // config form is closed.
                priceTableUI.Destroyed += (sender, e) =>
                {
                    this.RefreshGrid();
                };

                priceTableUI.ShowAll();
            };

            XDctrButtonWT buttonConfig = new XDctrButtonWT(ButtonType.EditForm);
            buttonConfig.Clicked += (button) =>
            {
                PriceTable priceTable = (PriceTable)this.grid.GetSelectedDocument();
                if (priceTable != null)
                {
                    ItemPriceTableConfigUI priceTableUI = new ItemPriceTableConfigUI(this, priceTable);
                    priceTableUI.Destroyed += (sender, e) =>
                    {
                        this.RefreshGrid();
                    };

                    priceTableUI.ShowAll();
                }
                else
                {
                    // Edit and Delete show the same message when no row is selected.
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(40110));
                }
            };

            XDctrButtonWT buttonDelete = new XDctrButtonWT(ButtonType.DeleteForm);
            buttonDelete.Clicked += (button) =>
            {
                PriceTable priceTable = (PriceTable)this.grid.GetSelectedDocument();
                if (priceTable != null)
                {
                    if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, string.Format(Language.Translate(40111) + " '{0}'", priceTable.Description)) == MessageDG.MessageResponse.Yes)
                    {
                        this._priceTableManager.Delete(priceTable);
                    }
                }
                else
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(40110));
                }
                // This runs on every path, including a No answer and having no selection.
                this.RefreshGrid();
            };

            this.ContentButtons.PackStart(buttonNew, false, false, 6);
            // The expanding spacer pushes Edit and Delete away from New.
            this.ContentButtons.PackStart(new Fixed(), true, true, 6);
            this.ContentButtons.PackStart(buttonConfig, false, false, 6);
            this.ContentButtons.PackStart(buttonDelete, false, false, 6);
        }

        private void RefreshGrid()
        {
            // The filter must stay the same as the one in Build. ModifyList swaps in the new
            // snapshot, and ReConnectData redraws from it.
            this.grid.ModifyList(GlobalVars.GlobalListPriceTablesHeaders.Where(o => o.Id > 5).ToList());
            this.grid.ReConnectData();
        }

        public override void Destroy()
        {
            // The reloads run on every close and finish before base.Destroy.
            this._priceTableManager.LoadPriceTablesHeaders();
            this._priceTableManager.LoadActivePriceTables();
            base.Destroy();
        }
    }
}
