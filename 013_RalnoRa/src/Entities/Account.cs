/*
 * Holds an account's identity, contact email and balance plus its contact, address and bank
 * account lists, with attributes on each property setting how it shows in lists and quick
 * searches.
 */
using RalnoRa.Entities;
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class Account : ExtendableObject
    {
        [BrowsableFlags(BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(32085)]
        public virtual string KeyId { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(32086)]
        public virtual string Name { get; set; }

        /// <summary>
        /// These three lists are flagged IgnoreInList, unlike the scalar properties.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public virtual List<EntityContactsBE> ContactList { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public virtual List<EntityAddress> AddressList { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public virtual List<BankAccount> AccountList { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(32087)]
        public virtual string ContactEmail { get; set; }


        [BrowsableFlags(BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(32088)]
        public virtual decimal Balance { get; set; }

        /// <summary>
        /// The body is empty, so the three lists start as null until a caller assigns them.
        /// </summary>
        public Account()
        {

        }
    }
}
