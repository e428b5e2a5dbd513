namespace RalnoRa.Business
{
    /// <summary>
    /// How lines imported into a document (from another document or a file) are inserted:
    /// merged into existing lines, confirmed by the user, and which incoming values win.
    /// </summary>
    public class ItemInsertionSettings
    {
        /// <summary>What to do when an imported line names a discontinued item.</summary>
        public enum AllowDiscontinuedSetting
        {
            /// <summary>Ask the user (who may answer for all the remaining lines).</summary>
            Request = 0,
            /// <summary>Insert without asking.</summary>
            Always = 1,
            /// <summary>Skip without asking.</summary>
            Never = 2
        }

        /// <summary>Add the quantity to a line of the same item instead of adding a new line (counts and inventories).</summary>
        public bool CheckIfExists { get; set; }

        /// <summary>The user is present and may be asked questions while the lines are inserted.</summary>
        public bool UserAssistedMode { get; set; }

        /// <summary>Copy the incoming discounts even when they are zero.</summary>
        public bool AlwaysApplyIncomingDiscount { get; set; }

        /// <summary>Keep the incoming tax rate instead of the item's own.</summary>
        public bool ApplyIncomingTaxRate { get; set; }

        /// <summary>Keep the incoming line description instead of the item's own.</summary>
        public bool UseIncomingDescription { get; set; } = true;
    }
}
