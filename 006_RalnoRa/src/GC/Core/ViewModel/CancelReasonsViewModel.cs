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
    public class CancelReasonsViewModel : RecordViewModel<ReasonsCancellationBE>
    {
        private readonly CancelReasonsPresenter _presenter = new CancelReasonsPresenter();

        public ReasonsCancellationBE ReasonCancellation
        {
            get { return Record; }
            set { Record = value; }
        }

        protected override string RecordProperty
        {
            get { return "ReasonCancellation"; }
        }

        protected override ReasonsCancellationBE NewRecord()
        {
            return new ReasonsCancellationBE(string.Empty);
        }

        protected override bool CanSaveRecord(ReasonsCancellationBE record)
        {
            return !string.IsNullOrWhiteSpace(record.Description);
        }

        protected override string DeleteRefusal(ReasonsCancellationBE record)
        {
            return _presenter.CanDelete(record) ? null : Language.Translate(12287);
        }

        protected override object KeyOf(ReasonsCancellationBE record)
        {
            return record.Id;
        }

        public override PresenterBase<ReasonsCancellationBE> Presenter
        {
            get { return _presenter; }
        }

        public override string Title
        {
            get { return Language.Translate(12297) + (IsNew ? string.Empty : ": " + Record.Description); }
        }
    }
}
