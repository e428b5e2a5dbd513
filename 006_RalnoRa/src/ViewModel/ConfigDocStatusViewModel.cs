using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;

namespace RalnoRa.ViewModel
{
    /// <summary>A status of the document status list, as the status screen's grid shows it.</summary>
    public class DocStatusRow
    {
        public string Status { get; set; }
    }

    /// <summary>
    /// The document status screen (from the document types): the statuses a document can be
    /// given (DocStatus), in their order. A status is typed (EditedStatus) and added, or, after
    /// EditSelectedStatus, replaces the status selected; statuses are removed and moved up or
    /// down; SaveAll stores the list.
    /// </summary>
    public class ConfigDocStatusViewModel : BindableBase
    {
        private readonly DocStatus _docStatus = new DocStatus();
        private DocStatusRow _selectedRowDocStatus;
        private DocStatusRow _editedRow;
        private string _editedStatus;

        public ConfigDocStatusViewModel()
        {
            DocStatusRows = new ObservableCollection<DocStatusRow>(_docStatus.DocStatusList.Select(x => new DocStatusRow { Status = x }));
        }

        public ObservableCollection<DocStatusRow> DocStatusRows { get; }

        public DocStatusRow SelectedRowDocStatus
        {
            get { return _selectedRowDocStatus; }
            set { SetProperty(ref _selectedRowDocStatus, value, "SelectedRowDocStatus"); }
        }

        /// <summary>The status being typed.</summary>
        public string EditedStatus
        {
            get { return _editedStatus; }
            set { SetProperty(ref _editedStatus, value, "EditedStatus"); }
        }

        /// <summary>The selected status is put in the edit box; saving it then replaces it.</summary>
        public void EditSelectedStatus()
        {
            _editedRow = _selectedRowDocStatus;
            EditedStatus = _selectedRowDocStatus?.Status;
        }

        /// <summary>
        /// Adds the status typed (or replaces the one being edited); false, and nothing changes,
        /// when it is blank or another status has that text.
        /// </summary>
        public bool SaveDocStatus()
        {
            string status = _editedStatus?.Trim();
            if (string.IsNullOrEmpty(status) || DocStatusRows.Any(x => x != _editedRow && x.Status == status))
                return false;
            if (_editedRow != null && DocStatusRows.Contains(_editedRow))
            {
                _editedRow.Status = status;
                DocStatusRows[DocStatusRows.IndexOf(_editedRow)] = _editedRow;
            }
            else
                DocStatusRows.Add(new DocStatusRow { Status = status });
            _editedRow = null;
            EditedStatus = string.Empty;
            return true;
        }

        public void Delete()
        {
            if (_selectedRowDocStatus != null)
                DocStatusRows.Remove(_selectedRowDocStatus);
        }

        public void MoveToUp()
        {
            int index = DocStatusRows.IndexOf(_selectedRowDocStatus);
            if (index > 0)
                DocStatusRows.Move(index, index - 1);
        }

        public void MoveToDown()
        {
            int index = DocStatusRows.IndexOf(_selectedRowDocStatus);
            if (index >= 0 && index < DocStatusRows.Count - 1)
                DocStatusRows.Move(index, index + 1);
        }

        /// <summary>Stores the statuses in the order shown.</summary>
        public void SaveAll()
        {
            _docStatus.DocStatusList.Clear();
            foreach (DocStatusRow row in DocStatusRows)
                _docStatus.DocStatusList.Add(row.Status);
            _docStatus.Save();
        }
    }
}
