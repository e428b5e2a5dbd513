/*
 * Holds one entry of a mobile pizza configuration, linked through PizzaConfigId, naming an item by
 * ItemKeyId with its description and an integer type.
 */
namespace RalnoRa.Entities
{
    public class MobilePizzaConfigItem
    {
        public MobilePizzaConfigItem()
        {
        }

        public int Id { get; set; }
        public int PizzaConfigId { get; set; }
        public string ItemKeyId { get; set; }
        public string Description { get; set; }
        public int Type { get; set; }        

    }
}
