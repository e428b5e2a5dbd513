/*
 * Holds a points discount document: the account it concerns, the points movement and balances, an
 * optional item and voucher, and the salesman. Account falls back to the linked Entity until one
 * is assigned explicitly. The EntityId and EntityName columns read through that resolved account.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class PointsDiscountDocument : Document
    {
        private Account _account;
        /// <summary>
        /// Starts true, so a newly constructed document counts as new until a caller clears the
        /// flag.
        /// </summary>
        private bool _isNew = true;

        public PointsDiscountDocument()
        {
        }

        [DisplayNameLocalized(32068)]
        [BrowsableFlags(BrowsableFlagTypes.InQuicksearchesNotDefault)]
        public override Account Account
        {
            get
            {
                // Uses Entity while no account has been assigned, so setting Account back to null
                // restores this fallback.
                if (_account == null) return Entity;

                return _account;
            }
            set { _account = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InQuicksearches)]
        [ColumnVisibleIndex(100)]
        [DisplayNameLocalized(32085)]
        public string EntityId
        {
            // Goes through the Account getter, so it shows Entity's key when no account is set; if
            // both are null, reading it throws a NullReferenceException.
            get { return Account.KeyId; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InQuicksearches)]
        [ColumnVisibleIndex(101)]
        [DisplayNameLocalized(32086)]
        public string EntityName
        {
            // Resolved the same way as EntityId.
            get { return Account.Name; }
        }

        [DisplayNameLocalized(32043)]
        public Address Address { get; set; }

        public string Observations { get; set; }

        public PointsDiscountType DiscountType { get; set; }

        public decimal PointsMovement { get; set; }

        public decimal PointsBalance { get; set; }

        public decimal LedgerPointsBalance { get; set; }

        public bool Deleted { get; set; }

        public string StatusReason { get; set; }

        public string ItemKeyId { get; set; }

        public decimal ItemQuantity { get; set; }

        public Voucher Voucher { get; set; }

        public Guid VoucherGuid { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(32044)]
        public int SalesManId { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public ItemBE Item { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public Entity Entity { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public UserBE Salesman { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int Id { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public Guid BodyGuid { get; set; }
    }
}
