using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The cancellation reasons screen (CancelReasonsView): one reason at a time, edited as a copy
    /// and saved through CancelReasonsPresenter. A reason needs a description; a reason that
    /// cancelled lines name is not deleted.
    /// </summary>
    public class CancelReasonsViewModel : EntityViewModel<ReasonsCancellationBE>
    {
        private readonly CancelReasonsPresenter _presenter = new CancelReasonsPresenter();
        private ReasonsCancellationBE _reason;
        private bool _isNew;

        public CancelReasonsViewModel()
        {
            AllowMultipleInstances = true;
            SupportsNavigation = true;
            NewEntity(null);
        }

        public ReasonsCancellationBE ReasonCancellation
        {
            get { return _reason; }
            set
            {
                _isNew = false;
                _reason = JsonConvert.DeserializeObject<ReasonsCancellationBE>(JsonConvert.SerializeObject(value));
                SetModel(_reason);
                RaiseProperties();
            }
        }

        public override void NewEntity(CommandParameter param)
        {
            if (param != null && !CanCloseRecord())
                return;
            _isNew = true;
            _reason = new ReasonsCancellationBE(string.Empty);
            SetModel(_reason);
            RaiseProperties();
        }

        public override void SaveEntity(CommandParameter param)
        {
            if (string.IsNullOrWhiteSpace(_reason.Description))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(37424));
                return;
            }
            if (_presenter.Save(_reason, _isNew))
            {
                _isNew = false;
                OnResponseSuccess();
                RaiseRefreshData();
                OnEntitySaved(_reason);
                RaiseProperties();
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (_isNew)
                return;
            if (!_presenter.CanDelete(_reason))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(12287));
                return;
            }
            if (_presenter.Delete(_reason))
            {
                RaiseRefreshData();
                CloseView(null);
            }
        }

        protected override void NavigateFirst()
        {
            Navigate(list => 0);
        }

        protected override void NavigateLast()
        {
            Navigate(list => list.Count - 1);
        }

        protected override void NavigateNext()
        {
            Navigate(list => list.FindIndex(x => x.Id == _reason.Id) + 1);
        }

        protected override void NavigatePrevious()
        {
            Navigate(list => _isNew ? list.Count - 1 : list.FindIndex(x => x.Id == _reason.Id) - 1);
        }

        private void Navigate(Func<List<ReasonsCancellationBE>, int> index)
        {
            List<ReasonsCancellationBE> list = _presenter.GetEntityList();
            int i = index(list);
            if (i >= 0 && i < list.Count)
                ReasonCancellation = list[i];
        }

        protected override void RaiseProperties()
        {
            RaisePropertyChanged("ReasonCancellation");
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
            get { return new string[] { _reason.Id.ToString() }; }
        }

        public override ReasonsCancellationBE Model
        {
            get { return _reason; }
        }

        public override PresenterBase<ReasonsCancellationBE> Presenter
        {
            get { return _presenter; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _reason; }
        }

        public override Type ModelType
        {
            get { return typeof(ReasonsCancellationBE); }
        }

        public override string Title
        {
            get { return Language.Translate(12297) + (_isNew ? string.Empty : ": " + _reason.Description); }
        }
    }
}
