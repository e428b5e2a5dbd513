using System;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The CRM history entry screen (ribbon "CrmG": the list of every customer's entries opens it):
    /// one entry edited and saved through CrmEditPresenter, under this screen's own new/edit/delete
    /// rights (the CRM tab of a customer checks the same ones). An entry needs its customer, a note
    /// and a state.
    /// </summary>
    public class CrmEditViewModel : EntityViewModel<CRM_HistoryBE>
    {
        private readonly CrmEditPresenter _presenter = new CrmEditPresenter();
        private CRM_HistoryBE _record;
        private bool _isNew;

        public CrmEditViewModel()
        {
            NewEntity();
        }

        public CRM_HistoryBE Record
        {
            get { return _record; }
            set
            {
                _record = value;
                SetModel(value);
                RaiseProperties();
            }
        }

        public void SetIsNew(bool isNew)
        {
            _isNew = isNew;
            RaisePropertyChanged("Title");
        }

        public void NewEntity()
        {
            NewEntity(null);
        }

        /// <summary>A new entry is the current employee's, from now.</summary>
        public override void NewEntity(CommandParameter param)
        {
            _isNew = true;
            Record = new CRM_HistoryBE
            {
                User = GlobalVars.GlobalEmployeeNumber,
                InChargeUserId = GlobalVars.GlobalEmployeeNumber,
                Date = DateTime.Today,
                Time = DateTime.Now,
                EndDate = DateTime.Today,
                EndTime = DateTime.Now
            };
        }

        public override void SaveEntity(CommandParameter param)
        {
            if (!(_isNew ? Permission.New : Permission.Edit))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34593), Language.Translate(34594));
                return;
            }
            string message = string.Empty;
            if (string.IsNullOrEmpty(_record.CustomerKeyId))
                message += Language.Translate(34583);
            if (string.IsNullOrEmpty(_record.CustomerName))
                message += Language.Translate(34584);
            if (string.IsNullOrEmpty(_record.Obs))
                message += Language.Translate(34585);
            if (_record.StateId == 0)
                message += Language.Translate(34586);
            if (message.Length > 0)
            {
                MessageDispatcher.ViewMessage(Language.Translate(34588), Language.Translate(34589), Language.Translate(34590), MessageValidation.Message(message), ViewMessageImage.Warning);
                return;
            }
            if (_presenter.Save(_record, _isNew))
            {
                _isNew = false;
                OnResponseSuccess();
                RaiseRefreshData();
                OnEntitySaved(_record);
                RaiseProperties();
            }
            else
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34588), Language.Translate(34597));
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (_isNew || !_presenter.Delete(_record))
                return;
            RaiseRefreshData();
            SetModel(null);
            CloseView(null);
        }

        public override void UpdateModel(object model, bool isEntityModel)
        {
            if (model is CRM_HistoryBE)
            {
                _isNew = false;
                Record = (CRM_HistoryBE)model;
            }
        }

        protected override void RaiseProperties()
        {
            RaisePropertyChanged("Record");
            RaisePropertyChanged("Title");
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return param == null || param.Action != "delete" || !_isNew;
        }

        public override bool IsNew
        {
            get { return _isNew; }
            protected set { _isNew = value; }
        }

        public override string[] BindingEntityKeysValues
        {
            get { return null; }
        }

        public override CRM_HistoryBE Model
        {
            get { return _record; }
        }

        public override PresenterBase<CRM_HistoryBE> Presenter
        {
            get { return _presenter; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _record; }
        }

        public override Type ModelType
        {
            get { return typeof(CRM_HistoryBE); }
        }

        public override string Title
        {
            get { return Language.Translate(31081) + (_isNew || _record == null ? string.Empty : ": " + _record.CustomerName); }
        }
    }
}
