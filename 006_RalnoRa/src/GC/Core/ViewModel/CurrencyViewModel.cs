using System;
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
    public class CurrencyViewModel : RecordViewModel<DocumentCurrencyBE>
    {
        private readonly CurrencyPresenter _presenter = new CurrencyPresenter();

        public DocumentCurrencyBE Currency
        {
            get { return Record; }
            set { Record = value; }
        }

        protected override string RecordProperty
        {
            get { return "Currency"; }
        }

        protected override DocumentCurrencyBE NewRecord()
        {
            return new DocumentCurrencyBE() { Id = _presenter.GetNextFreeId(), Date = DateTime.Today, DecimalPlaces = 2, DecimalItemPlaces = 2, EuroConvertionRate = 1 };
        }

        protected override bool CanSaveRecord(DocumentCurrencyBE record)
        {
            return !string.IsNullOrWhiteSpace(record.KeyId) && !string.IsNullOrWhiteSpace(record.Description);
        }

        protected override string DeleteRefusal(DocumentCurrencyBE record)
        {
            return GlobalVars.GlobalCurrency != null && GlobalVars.GlobalCurrency.Id == record.Id ? Language.Translate(44258) : null;
        }

        protected override object KeyOf(DocumentCurrencyBE record)
        {
            return record.Id;
        }

        public override PresenterBase<DocumentCurrencyBE> Presenter
        {
            get { return _presenter; }
        }

        public override string Title
        {
            get { return Language.Translate(30013) + (IsNew ? string.Empty : ": " + Record.Description); }
        }
    }
}
