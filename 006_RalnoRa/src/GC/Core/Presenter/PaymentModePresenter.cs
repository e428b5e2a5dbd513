using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>Presenter of the payment modes (the payment terms screen), kept in GlobalVars.GlobalListPaymentMode.</summary>
    public class PaymentModePresenter : GlobalListPresenter<PaymentModeBE>
    {
        private readonly PaymentModeProvider _provider = new PaymentModeProvider();

        protected override List<PaymentModeBE> List => GlobalVars.GlobalListPaymentMode;

        protected override bool Same(PaymentModeBE a, PaymentModeBE b) => a.Id == b.Id;

        protected override bool SaveToDatabase(PaymentModeBE value, bool isNew) => _provider.Save(value, isNew);

        protected override bool DeleteFromDatabase(PaymentModeBE value) => _provider.Delete(value);

        public PaymentModeBE GetPaymentMode(int id) => List.Find(x => x.Id == id);

        public int LastPaymentModeIndex => LastIndex;

        public PaymentModeBE GetPaymentModeFromGlobalVars(int index) => At(index);

        public int GetPaymentModeIndex(PaymentModeBE paymentMode) => IndexOf(paymentMode);

        public int GetNextFreePaymentModeId() => List.Count == 0 ? 1 : List.Max(x => x.Id) + 1;

        public bool HasDocumentsAssociated(int id) => _provider.HasDocumentsAssociated(id);

        /// <summary>More than one payment mode has no days to pay (one of them must stay).</summary>
        public bool MoreThanOneZeroIncrementDays() => List.Count(x => x.IncrementDays == 0) > 1;
    }
}
