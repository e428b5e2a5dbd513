/*
 * Event data that asks a subscriber to pick a business account relative to a source account,
 * either for an amount transfer or for a list of ledger movements. The constructor sets only the
 * source, the transfer flag and the movement list. The target account, amount, creation date and
 * observation keep their defaults (0, 0, DateTime.MinValue, null) until a setter is called, and
 * Handled starts false.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;

namespace RalnoRa.GC.Core.ViewModel
{
    public class RequestBusinessAccountSelectionEventArgs : EventArgs
    {
        int _businessAccountSource;
        int _businessAccountTo;
        decimal _amount;
        /// <summary>
        /// Comes only from the constructor argument or the IsAmountTransfer setter, and defaults to
        /// false.
        /// </summary>
        bool _isAmountTransfer;
        DateTime _creationDate;
        string _observation;
        private List<BusinessAccountLedgerBE> _movementsToTransfer;

        /// <summary>
        /// movementsToTransfer defaults to null, so MovementsToTransfer stays null unless a list is
        /// passed.
        /// </summary>
        public RequestBusinessAccountSelectionEventArgs(
            int source,
            bool isAmountTransfer = false,
            List<BusinessAccountLedgerBE> movementsToTransfer = default(List<BusinessAccountLedgerBE>)
        )
        {
            _businessAccountSource = source;
            _isAmountTransfer = isAmountTransfer;
            _movementsToTransfer = movementsToTransfer;
        }

        public bool Handled { get; set; }

        public int BusinessAccountSource
        {
            get { return _businessAccountSource; }
            set { _businessAccountSource = value; }
        }

        public int BusinessAccountTo
        {
            get { return _businessAccountTo; }
            set { _businessAccountTo = value; }
        }

        public decimal Amount
        {
            get { return _amount; }
            set { _amount = value; }
        }

        public bool IsAmountTransfer
        {
            get { return _isAmountTransfer; }
            set { _isAmountTransfer = value; }
        }

        public DateTime CreationDate
        {
            get { return _creationDate; }
            set { _creationDate = value; }
        }

        public string Observation
        {
            get { return _observation; }
            set { _observation = value; }
        }

        public List<BusinessAccountLedgerBE> MovementsToTransfer
        {
            get { return _movementsToTransfer; }
            set { _movementsToTransfer = value; }
        }
    }
}
