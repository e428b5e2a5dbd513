using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>Presenter of the payment types screen, kept in GlobalVars.GlobalListPaymentType.</summary>
    public class PaymentTypePresenter : GlobalListPresenter<PaymentTypeBE>
    {
        private readonly PaymentTypeProvider _provider = new PaymentTypeProvider();

        protected override List<PaymentTypeBE> List => GlobalVars.GlobalListPaymentType;

        protected override bool Same(PaymentTypeBE a, PaymentTypeBE b) => a.Id == b.Id;

        protected override bool SaveToDatabase(PaymentTypeBE value, bool isNew) => _provider.Save(value, isNew);

        protected override bool DeleteFromDatabase(PaymentTypeBE value) => _provider.Delete(value);

        /// <summary>Null when no payment type has the id.</summary>
        public PaymentTypeBE GetPaymentType(int id) => List.Find(x => x.Id == id);

        public int LastPaymentTypeIndex => LastIndex;

        public PaymentTypeBE GetPaymentTypeFromGlobalVars(int index) => At(index);

        public int GetPaymentTypeIndex(PaymentTypeBE paymentType) => IndexOf(paymentType);

        public int GetNextFreePaymentTypeId() => List.Count == 0 ? 1 : List.Max(x => x.Id) + 1;

        public bool HasDocumentsAssociated(int id) => _provider.HasDocumentsAssociated(id);
    }
}
