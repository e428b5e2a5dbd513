using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// The document series of the POS: the list, a new series (code and description, certified
    /// with this software's number), a description changed and a series made inactive or active again.
    /// </summary>
    public class XConfigDocumentsSeriesUI : CommonFormUI
    {
        private readonly DocumentSeriesProvider _provider = new DocumentSeriesProvider();
        private readonly XDctrGridView<XConfigDocumentsSeriesBE> _grid;

        public XConfigDocumentsSeriesUI(Window parent) : base(parent, 800, 600, "XRest.XConfigDocumentsSeriesUI", Language.Translate(300))
        {
            Initialize(FormType.ExitOnlyForm);
            var columns = new List<XDctrGridViewColumn.Settings>
            {
                new XDctrGridViewColumn.Settings("Id", null, null, true, false) { Caption = Language.Translate(31670) },
                new XDctrGridViewColumn.Settings("Description", null, null, true, false) { Caption = Language.Translate(31671) },
                new XDctrGridViewColumn.Settings("ManualDescriptionHolder", null, null, true, false) { Caption = Language.Translate(31672) },
                new XDctrGridViewColumn.Settings("InactiveDescriptionHolder", null, null, true, false) { Caption = Language.Translate(31673) }
            };
            _grid = new XDctrGridView<XConfigDocumentsSeriesBE>(_provider.GetAll(), null, columns, IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard, false);
            Content.PackStart(_grid, true, true, 6);

            var newButton = new XDctrButtonWT(ButtonType.New) { HeightRequest = 40 };
            newButton.Clicked += delegate { Edit(null); };
            var editButton = new XDctrButtonWT(ButtonType.Edit) { HeightRequest = 40 };
            editButton.Clicked += delegate { if (_grid.SelectedItem != null) Edit(_grid.SelectedItem); };
            var inactiveButton = new XDctrButtonWT(ButtonType.Delete) { HeightRequest = 40, Text = Language.Translate(31806) };
            inactiveButton.Clicked += delegate { ToggleInactive(_grid.SelectedItem); };
            ContentButtons.PackStart(newButton, false, false, 5);
            ContentButtons.PackStart(editButton, false, false, 5);
            ContentButtons.PackStart(inactiveButton, false, false, 5);
            ShowAll();
        }

        /// <summary>A new series (serie null) takes the next free code; a code in use is refused.</summary>
        private void Edit(XConfigDocumentsSeriesBE serie)
        {
            bool isNew = serie == null;
            var all = _provider.GetAll();
            var id = new RequestItem<int>(Language.Translate(31670), isNew ? (all.Count == 0 ? 1 : all.Max(s => s.Id) + 1) : serie.Id) { AllowEdit = isNew };
            var description = new RequestItem<string>(Language.Translate(31671), isNew ? string.Empty : serie.Description);
            if (!MessageDispatcher.RequestData(Language.Translate(300), id, description) || string.IsNullOrWhiteSpace(description.Value))
                return;
            if (isNew && (id.Value <= 0 || all.Exists(s => s.Id == id.Value)))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(31670) + ": " + id.Value);
                return;
            }
            if (isNew)
                serie = new XConfigDocumentsSeriesBE { Id = id.Value, CertificationNumber = int.Parse(Constant.SoftwareCertificateNumber), SourceBilling = 0 };
            serie.Description = description.Value.Trim();
            Save(serie, isNew);
        }

        private void ToggleInactive(XConfigDocumentsSeriesBE serie)
        {
            if (serie == null)
                return;
            serie.Inactive = !serie.Inactive;
            Save(serie, false);
        }

        private void Save(XConfigDocumentsSeriesBE serie, bool isNew)
        {
            DataOperationsManager.Save(_provider, serie, isNew);
            GlobalVars.GlobalListXConfigDocumentsSeries = _provider.GetAll();
            _grid.SetSource(_provider.GetAll());
        }
    }
}
