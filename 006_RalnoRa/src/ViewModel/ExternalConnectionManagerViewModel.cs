using System;
using System.Collections.ObjectModel;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Presenter;
using RalnoRa.Utils;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The external connections screen: the stored connections (ExternalConnectionPresenter) in a
    /// list, and the one selected, or a new one, edited on the second page. Save stores it (the
    /// presenter keeps GlobalVars' connection dictionary, keyed by name, in step); Back drops the
    /// edit by reading the list again.
    /// </summary>
    public class ExternalConnectionManagerViewModel : BindableBase
    {
        private readonly ExternalConnectionPresenter _presenter = new ExternalConnectionPresenter();
        private ObservableCollection<ExternalConnectionConfig> _extConnList;
        private ExternalConnectionConfig _selectedExtConn;
        private bool _isNew;

        public ExternalConnectionManagerViewModel()
        {
            Reload();
        }

        public ObservableCollection<ExternalConnectionConfig> ExtConnList
        {
            get { return _extConnList; }
        }

        /// <summary>The kinds of database a connection can reach.</summary>
        public Array ExtConnTypes
        {
            get { return Enum.GetValues(typeof(ExtConnType)); }
        }

        public ExternalConnectionConfig SelectedExtConn
        {
            get { return _selectedExtConn; }
            set
            {
                _selectedExtConn = value;
                _isNew = false;
                RaisePropertyChanged("SelectedExtConn");
                RaisePropertyChanged("SelectedExtConnType");
                RaisePropertyChanged("SelectedExtConnDBName");
            }
        }

        public ExtConnType SelectedExtConnType
        {
            get { return _selectedExtConn != null ? _selectedExtConn.ConnType : default(ExtConnType); }
            set
            {
                if (_selectedExtConn == null)
                    return;
                _selectedExtConn.ConnType = value;
                RaisePropertyChanged("SelectedExtConnType");
            }
        }

        public string SelectedExtConnDBName
        {
            get { return _selectedExtConn?.DbName; }
            set
            {
                if (_selectedExtConn == null)
                    return;
                _selectedExtConn.DbName = value;
                RaisePropertyChanged("SelectedExtConnDBName");
            }
        }

        public void New()
        {
            SelectedExtConn = new ExternalConnectionConfig() { Guid = Guid.NewGuid().ToString() };
            _isNew = true;
        }

        /// <summary>A connection without a name is not stored: the name is its key.</summary>
        public bool Save()
        {
            if (_selectedExtConn == null || string.IsNullOrEmpty(_selectedExtConn.Name))
                return false;
            if (!_presenter.Save(_selectedExtConn, _isNew))
                return false;
            Reload();
            return true;
        }

        public void Delete()
        {
            if (_presenter.Delete(_selectedExtConn))
                Reload();
        }

        public void Back()
        {
            Reload();
        }

        private void Reload()
        {
            _extConnList = new ObservableCollection<ExternalConnectionConfig>(_presenter.GetEntityList());
            RaisePropertyChanged("ExtConnList");
            SelectedExtConn = null;
        }
    }
}
