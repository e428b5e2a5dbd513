/*
 * Carries property values only, with no code that reads, checks or combines them here. The empty
 * constructor leaves strings null, numbers zero and every flag false, including IsGroupable, so
 * lines are not grouped unless a caller sets it.
 */
namespace RalnoRa.Entities
{
    public class MobileMenuComposition
    {
        public MobileMenuComposition()
        {
        }

        public string MenuId { get; set; }
        public string MenuImage { get; set; }
        public string LineHeader { get; set; }
        public int LineLevel { get; set; }
        public int LinePosition { get; set; }
        public string ItemId { get; set; }
        public string ItemDescription { get; set; }
        public decimal ItemPrice { get; set; }
        public bool ItemRequired { get; set; }
        public string ItemImage { get; set; }
        public int ItemOrder { get; set; }
        public int LineItems { get; set; }
        public bool IsFamiN { get; set; }
        public bool IsFamiNZeroPrice { get; set; }

        /// <summary>Equal lines of the menu item are grouped on the order.</summary>
        public bool IsGroupable { get; set; }
    }
}
