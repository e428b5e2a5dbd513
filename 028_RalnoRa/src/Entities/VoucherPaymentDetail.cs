using System;

namespace RalnoRa.Entities
{
    public class VoucherPaymentDetail
    {
        private Guid _guid;
        private Guid _voucherGuid;
        private int _docTypeId;
        private int _docNumber;
        private int _docSerieId;
        private decimal _amount;

        private Voucher _voucher;
        
        public VoucherPaymentDetail()
        {
        }


        public Guid Guid
        {
            get { return this._guid; }
            set { this._guid = value; }
        }

        public Guid VoucherGuid
        {
            get { return this._voucherGuid; }
            set { this._voucherGuid = value; }
        }

        public int DocTypeId
        {
            get { return this._docTypeId; }
            set { this._docTypeId = value; }
        }

        public int DocNumber
        {
            get { return this._docNumber; }
            set { this._docNumber = value; }
        }

        public int DocSerieId
        {
            get { return this._docSerieId; }
            set { this._docSerieId = value; }
        }

        public decimal Amount
        {
            get { return this._amount; }
            set { this._amount = value; }
        }

        
        public Voucher Voucher
        {
            get { return this._voucher; }
            set { this._voucher = value; }
        }
    }
}
