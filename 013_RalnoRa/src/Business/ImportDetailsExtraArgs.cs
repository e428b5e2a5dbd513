/*
 * Holds the options for an import of details: an item search sequence and three flags, set through
 * the constructors or the settable properties.
 */
namespace RalnoRa.Business
{
    public class ImportDetailsExtraArgs
    {
        /// <summary>
        /// Leaves ItemSearchSequence at the enum's default value and both constructor flags false.
        /// </summary>
        public ImportDetailsExtraArgs()
        { }

        /// <summary>
        /// Chains to the three-argument constructor, so both flags start false.
        /// </summary>
        public ImportDetailsExtraArgs(EnumItemSearchSequence itemSearchSequence)
            : this(itemSearchSequence, false, false)
        { }

        public ImportDetailsExtraArgs(EnumItemSearchSequence itemSearchSequence, bool bypassOnRequestItemAttributes,
             bool applyIncomingTaxRate)
        {
            this.ItemSearchSequence = itemSearchSequence;
            this.BypassOnRequestItemAttributes = bypassOnRequestItemAttributes;
            this.ApplyIncomingTaxRate = applyIncomingTaxRate;
        }

        public EnumItemSearchSequence ItemSearchSequence
        {
            get;
            set;
        }

        public bool BypassOnRequestItemAttributes
        {
            get;
            set;
        }

        public bool ApplyIncomingTaxRate
        {
            get;
            set;
        }

        /// <summary>
        /// No constructor assigns this, so it stays true unless a caller sets it after
        /// construction.
        /// </summary>
        public bool UseIncomingDescription
        {
            get;
            set;
        } = true;
    }
}
