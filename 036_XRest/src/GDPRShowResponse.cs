/*
 * Lists the consent responses stored for one entity in a grid. For the selected response, it shows
 * that response's batch questions as check boxes, with the answered ones ticked. The constructor
 * builds the widgets first, then loads the entity's responses into the grid. Each change of cursor
 * clears the right-hand panel and rebuilds it from the batch and from the summed answer value of
 * the selected response.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XRest
{
    public class GDPRShowResponse : CommonFormUI
    {
        private DataGridList<RalnoRa.Entities.GDPREntityConsentmentResponse> _grid;
        private Gtk.VBox _rightVBox;

        private List<RalnoRa.Entities.GDPREntityConsentmentResponse> _answers;
        public GDPRShowResponse(Gtk.Window parentForm, RalnoRa.Entities.IPersonalDataHolder entity) : base(parentForm, 800, 400, string.Empty, RalnoRa.Utils.Localization.Language.Translate(42727))
        {
            this.Initialize(CommonFormUI.FormType.OkCancelForm, false);
            this.Build();

            // Runs after Build, because Load fills the grid that Build creates.
            this.Load(entity.EntityId);
        }

        private void Build()
        {
            var hmbMain = new Gtk.HBox();            

            this._rightVBox = new Gtk.VBox();

            // Each column is given as "header,property,alignment". The two columns bind TypeHolder
            // and ResponseDate.
            this._grid = new DataGridList<RalnoRa.Entities.GDPREntityConsentmentResponse>(new List<RalnoRa.Entities.GDPREntityConsentmentResponse>(),
                new[]
                {
                    RalnoRa.Utils.Localization.Language.Translate(42728) + ",TypeHolder,left",
                    RalnoRa.Utils.Localization.Language.Translate(10151) + ",ResponseDate,left"
                });
            this._grid.TreeView.CursorChanged += this.TreeView_CursorChanged;
            this._grid.WidthRequest = RalnoRa.Utils.ViewUtils.scale(300);


            hmbMain.PackStart(this._grid, true, true, 5);
            hmbMain.PackStart(this._rightVBox, true, true, 5);

            this.Content.Add(hmbMain);

            this.ShowAll();
        }

        private void TreeView_CursorChanged(object sender, EventArgs e)
        {
            if (this._grid.GetSelectedDocument() != null)
            {
                this.ShowDetail(this._grid.GetSelectedDocument());
            }
        }

        private void Load(string entityId)
        {
            var provider = new RalnoRa.Data.Providers.GDPREntityConsentmentResponseProvider();
            this._answers = provider.GetByEntity(entityId);

            this._grid.ModifyList(this._answers);
            // Puts the cursor on the first response.
            this._grid.SelectedRow = 0;
        }

        private void ShowDetail(RalnoRa.Entities.GDPREntityConsentmentResponse response)
        {
            // Clears the previous response's check boxes so they do not pile up under the new
            // ones.
            foreach (Gtk.Widget widget in this._rightVBox.AllChildren)
            {
                this._rightVBox.Remove(widget);
            }

            var batchProv = new RalnoRa.Data.Providers.GDPREntityConsentmentBatchProvider();
            // Questions come from the response's own batch, so the boxes show the questions as
            // they were when the response was given.
            var batch = batchProv.Get(response.BatchId);

            // The answers are the selected response's. Bitwise.GetValues splits the summed value,
            // e.g. 5 gives keys 1 and 4.
            var valuesSelected = RalnoRa.Utils.Bitwise.GetValues(response.Answers);

            foreach (var question in batch.Questions)
            {
                var checkbox = this.GetNewCheckBox(question.Value, -1, true, false);
                checkbox.Name = question.Key.ToString();
                checkbox.WidthRequest = RalnoRa.Utils.ViewUtils.scale(300);

                (checkbox.Child as Gtk.Label).Wrap = true;

                if (valuesSelected != null && valuesSelected.Count > 0)
                {
                    foreach (var c_id in valuesSelected)
                    {
                        // Ticks the box when its key is one of the keys split out of the summed
                        // answers. For 5, the boxes for keys 1 and 4 are ticked.
                        if (c_id == question.Key)
                        {
                            checkbox.Active = true;
                        }
                    }
                }

                this._rightVBox.PackStart(checkbox, false, false, 5);
            }

            // Newly added children must be shown explicitly, because the form's earlier ShowAll
            // ran before they existed.
            this._rightVBox.ShowAll();
        }
    }
}
