/*
 * Plain data holder that pairs a family Id with a complement Id.
 */
namespace RalnoRa.Entities
{
    public class MobileItemFamilyComplement
    {
        public MobileItemFamilyComplement()
        {
        }
        public int FamilyId { get; set; }
        public string ComplementId { get; set; }
    }
}
