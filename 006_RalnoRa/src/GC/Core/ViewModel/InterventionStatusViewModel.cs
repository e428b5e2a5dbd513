/*
 * Manages the editable list of intervention status records. The constructor copies the given list
 * into an observable collection. The bound InterventionStatus text holds the name being typed, and
 * SaveInterventionStatus either adds that name as a new record or replaces the record picked by
 * EditSelectedStatus. A save counts as an edit only after EditSelectedStatus has run, and New
 * returns to add mode. Saves and deletes go through a SimpleObjectProvider, are repeated on the
 * collection, and then the list change is announced.
 */
using System.Windows.Forms;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using System.Collections.ObjectModel;
using static RalnoRa.Framework.Services;
using RalnoRa.Utils;
using System.Linq;
using static RalnoRa.Utils.Extensions;
using Column = RalnoRa.Framework.Column;
using System;
using System.Collections.Generic;

namespace RalnoRa.GC.Core.ViewModel
{
    public class InterventionStatusViewModel : BindableBase
    {
        private String _interventionStatus;
        private InterventionStatus _selectedRowInterventionStatus;
        private InterventionStatus _selectedInterventionStatus;
        private ObservableCollection<InterventionStatus> _interventionStatusList;
        private int tmpIndex;
        private ObservableCollection<Column> _tableViewColumns;
        private  SimpleObjectProvider<InterventionStatus> _statusProvider;
        /// <summary>
        /// Starts true so a save adds rather than replaces; only EditSelectedStatus sets it false,
        /// and New sets it back.
        /// </summary>
        private Boolean _isnew = true;


        public InterventionStatusViewModel( List<InterventionStatus> interventionStatusList)
        {
            _interventionStatusList = new ObservableCollection<InterventionStatus>(interventionStatusList);
            _statusProvider = new SimpleObjectProvider<InterventionStatus>();
        }

        public String InterventionStatus
        {
            get
            {
                return _interventionStatus;
            }
            set
            {
                _interventionStatus = value;
            }
        }

        public ObservableCollection<InterventionStatus> InterventionStatusList
        {
            get
            {
                return _interventionStatusList;
            }
            set
            {
                _interventionStatusList = value;
            }
        }

        public InterventionStatus SelectedRowInterventionStatus
        {
            get
            {
                return _selectedRowInterventionStatus;
            }
            set
            {
                _selectedRowInterventionStatus = value;
            }
        }

        public  ObservableCollection<Column> TableViewColumns
            {
                 get
                {
                    if (_tableViewColumns == null)
                    {
                        _tableViewColumns = new ObservableCollection<Column>();
                        // Built on first read and reused afterwards; the table shows a single
                        // column bound to Status.
                        _tableViewColumns.Add( new Column("Status",Language.Translate(45072),false,null,0,true,true){VisibleIndex = 1});                        
                    }
                     return _tableViewColumns;
                }
            }

        public void New()
        {   
            // The property setter raises no notification, so the change is raised by hand here to
            // clear the bound editor.
            InterventionStatus = "";
            _isnew = true;
            RaisePropertyChanged("InterventionStatus");
        }

        public Boolean SaveInterventionStatus()
        {
            try
            {
                // The match uses Equals on the Status string, so it is exact and case-sensitive.
                InterventionStatus existglobalstatus = _interventionStatusList.FirstOrDefault(x => x.Status.Equals(_interventionStatus));
                // Rejects a duplicate name when adding, and when an edit changes the name to one
                // another record already holds; for example, editing "Open" to "Closed" while
                // "Closed" exists shows a warning and returns false.
                if (existglobalstatus != null && _isnew ||
                    (existglobalstatus != null && !_isnew && _selectedInterventionStatus.Status != _interventionStatus))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36981),
                        Language.Translate(37391));
                    return false;
                }
                else if (!_isnew && _selectedInterventionStatus.Status == _interventionStatus)
                {
                    // An edit that leaves the name unchanged stores nothing, but it still
                    // refreshes the list, resets to add mode and reports success.
                    base.RaisePropertyChanged("InterventionStatusList");
                    New();
                    return true;
                }

                else if (!String.IsNullOrEmpty(_interventionStatus) && !String.IsNullOrWhiteSpace(_interventionStatus))
                {
                    // A new object is always built, so an edit deletes the old record and saves a
                    // new one instead of updating it; the edited entry therefore moves to the end
                    // of the collection.
                    InterventionStatus existingglobalstatus = new InterventionStatus() { Status = _interventionStatus };

                    if (_isnew)
                    {
                        _statusProvider.Save(existingglobalstatus, true);
                        _interventionStatusList.Add(existingglobalstatus);
                    }
                    else
                    {
                        _statusProvider.Delete(_selectedInterventionStatus);
                        _interventionStatusList.Remove(_selectedInterventionStatus);
                        _statusProvider.Save(existingglobalstatus, true);
                        _interventionStatusList.Add(existingglobalstatus);
                    }

                    base.RaisePropertyChanged("InterventionStatusList");
                    New();
                    return true;
                }

                else
                {
                    // Only empty or whitespace-only text reaches this branch, and it is refused
                    // with a warning.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36981),
                        Language.Translate(37392));
                    return false;
                }
            }
            catch(Exception ex)
            {
                // Any exception from the lookup or the provider is shown as a warning and reported
                // as false.
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36981),
                    ex.Message);
                return false;
            }
        }

        public void Delete()
        {
            // Works on the grid's current row, not on the record being edited, and does nothing
            // when no row is selected or its Status is empty.
            if (_selectedRowInterventionStatus != null && !String.IsNullOrEmpty(_selectedRowInterventionStatus.Status))
            {
                _statusProvider.Delete(_selectedRowInterventionStatus);
                _interventionStatusList.Remove(_selectedRowInterventionStatus);
                base.RaisePropertyChanged("InterventionStatusList");
                New();
            }
        }

        public void EditSelectedStatus()
        {
            tmpIndex = _interventionStatusList.IndexOf(_selectedRowInterventionStatus);
            // Writes the backing field and raises the change by hand; the row is remembered so
            // that the next save replaces it.
            _interventionStatus = _selectedRowInterventionStatus.Status;
            _selectedInterventionStatus = _selectedRowInterventionStatus;
            _isnew = false;
            RaisePropertyChanged("InterventionStatus");
        }
    }
}
