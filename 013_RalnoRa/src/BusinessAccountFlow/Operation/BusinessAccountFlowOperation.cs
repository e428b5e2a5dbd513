/*
 * Holds the common data of each cashier flow operation, which the mapping methods copy into ledger
 * rows. Subclasses add their own fields, and the opening overrides the virtual Amount.
 */
using System;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.BusinessAccountFlow.Operation {
    public abstract class BusinessAccountFlowOperation {

        public int? Id { get; set; }
        public virtual decimal Amount { get; set; }
        public BusinessAccount BusinessAccount { get; set; }
        public bool IsNew { get; set; } = true;

        private DateTime? _osDate;

        public virtual DateTime OsDate {
            get {
                // The first read captures the current time and keeps it, so later reads, such as
                // CreationDate and the PaymentDate fallback, return the same value.
                _osDate ??= DateTime.Now;
                return _osDate.Value;
            }
            set {
                _osDate = value;
            }
        }

        public DateTime? PaymentDate { get; set; }

        private DateTime _applicationSessionDate;

        public DateTime ApplicationSessionDate {
            get {
                return _applicationSessionDate;
            }
            set {
                // Only the date part is kept, so a value at 15:30 is stored as midnight of that
                // day.
                _applicationSessionDate = value.Date;
            }
        }

        public bool IsReconciled { get; set; }
        public bool IsPending { get; set; }
        public UserBE User { get; set; }
        public TerminalBE Terminal { get; set; }
        public int Shift { get; set; }
        public PaymentTypeBE PaymentType { get; set; }
        public string Comments { get; set; }
    }
}
