using System;
using System.IO;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The Excel report screen (SpreadSheetView, ribbon button "ExcelReport"): a spreadsheet the user edits and keeps
    /// in the database (SpreadsheetFile). A grid a list exports (ViewHelper.ShowExcelView) is handed in as a stream
    /// and opens in the sheet once the view is loaded (CheckXLS raises ImportXLS). A stored sheet that another
    /// terminal is editing (CheckModelEdition) is read-only here.
    /// </summary>
    public class SpreadSheetViewModel : ViewModelBase<SpreadsheetFile>
    {
        private Stream _xlsStream;

        public SpreadSheetViewModel()
        {
        }

        public SpreadSheetViewModel(Stream xlsStream)
        {
            _xlsStream = xlsStream;
        }

        /// <summary>The view loads the stream into its sheet.</summary>
        public event Action<Stream> ImportXLS;

        /// <summary>The SecondaryId of the stored sheet open in the view; null for a new or local file.</summary>
        public string SpreadSheetIdInEdition { get; set; }

        public bool IsBeingEditedBase
        {
            get { return IsBeingEdited; }
            set { IsBeingEdited = value; }
        }

        /// <summary>A stream handed to the open view (ViewHelper reuses it) opens at once.</summary>
        public void SetXLSStream(Stream stream)
        {
            _xlsStream = stream;
            CheckXLS();
        }

        /// <summary>Opens the stream handed in, once.</summary>
        public void CheckXLS()
        {
            if (_xlsStream == null || ImportXLS == null)
                return;
            Stream stream = _xlsStream;
            _xlsStream = null;
            ImportXLS(stream);
        }

        public override SpreadsheetFile Model => null;

        public override PresenterBase<SpreadsheetFile> Presenter => null;

        public override Type ModelType => typeof(SpreadsheetFile);

        public override string Title => Language.Translate(32713);

        public override MenuGroups Menu => null;

        protected override bool CanExecute(CommandParameter param) => true;

        public override PresenterBase BasePresenter => null;

        public override object BaseModel => null;
    }
}
