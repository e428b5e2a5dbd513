/*
 * Holds mobile pizza settings for one item by ItemKeyId: item counts and limits, a minimum price,
 * free item and ingredient counts, and GroupIdForObservations and PvpForObservations.
 */
namespace RalnoRa.Entities
{
    public class MobilePizzaConfig
    {
        public MobilePizzaConfig()
        {
        }

        public int Id { get; set; }
        public string ItemKeyId { get; set; }

        public int NumberItems { get; set; }
        public decimal MinimumPrice { get; set; } 
        
        public int MaximumItems { get; set; }
		public int NumberFreeItems { get; set; }
        
        public int NumberFreeIngredients { get; set; }
        
        public int GroupIdForObservations { get; set; }
        public int PvpForObservations { get; set; }

    }
}
