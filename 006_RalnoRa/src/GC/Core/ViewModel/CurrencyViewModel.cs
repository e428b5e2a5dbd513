using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The currency screen (ribbon "Currency", CurrencyView): one currency at a time, edited as a
    /// copy and saved through CurrencyPresenter. A currency needs a code and a description; the
    /// reference currency the rates are given in is not deleted, as in the POS's currency window.
    /// </summary>
    public class CurrencyViewModel : EntityViewModel<DocumentCurrencyBE>
    {
        private readonly CurrencyPresenter _presenter = new CurrencyPresenter();
        private DocumentCurrencyBE _currency;
        private bool _isNew;

        public CurrencyViewModel()
        {
            AllowMultipleInstances = true;
            SupportsNavigation = true;
            NewEntity(null);
        }

        public DocumentCurrencyBE Currency
        {
            get { return _currency; }
            set
            {
                _isNew = false;
                _currency = JsonConvert.DeserializeObject<DocumentCurrencyBE>(JsonConvert.SerializeObject(value));
                SetModel(_currency);
                RaiseProperties();
            }
        }

        public override void NewEntity(CommandParameter param)
        {
            if (param != null && !CanCloseRecord())
                return;
            _isNew = true;
            _currency = new DocumentCurrencyBE() { Id = _presenter.GetNextFreeId(), Date = DateTime.Today, DecimalPlaces = 2, DecimalItemPlaces = 2, EuroConvertionRate = 1 };
            SetModel(_currency);
            RaiseProperties();
        }

        public override void SaveEntity(CommandParameter param)
        {
            if (string.IsNullOrWhiteSpace(_currency.KeyId) || string.IsNullOrWhiteSpace(_currency.Description))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(37424));
                return;
            }
            if (_presenter.Save(_currency, _isNew))
            {
                _isNew = false;
                OnResponseSuccess();
                RaiseRefreshData();
                OnEntitySaved(_currency);
                RaiseProperties();
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (_isNew)
                return;
            if (GlobalVars.GlobalCurrency != null && GlobalVars.GlobalCurrency.Id == _currency.Id)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(44258));
                return;
            }
            if (_presenter.Delete(_currency))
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
            Navigate(list => list.FindIndex(x => x.Id == _currency.Id) + 1);
        }

        protected override void NavigatePrevious()
        {
            Navigate(list => _isNew ? list.Count - 1 : list.FindIndex(x => x.Id == _currency.Id) - 1);
        }

        private void Navigate(Func<List<DocumentCurrencyBE>, int> index)
        {
            List<DocumentCurrencyBE> list = _presenter.GetEntityList();
            int i = index(list);
            if (i >= 0 && i < list.Count)
                Currency = list[i];
        }

        protected override void RaiseProperties()
        {
            RaisePropertyChanged("Currency");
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
            get { return new string[] { _currency.Id.ToString() }; }
        }

        public override DocumentCurrencyBE Model
        {
            get { return _currency; }
        }

        public override PresenterBase<DocumentCurrencyBE> Presenter
        {
            get { return _presenter; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _currency; }
        }

        public override Type ModelType
        {
            get { return typeof(DocumentCurrencyBE); }
        }

        public override string Title
        {
            get { return Language.Translate(30013) + (_isNew ? string.Empty : ": " + _currency.Description); }
        }
    }
}
