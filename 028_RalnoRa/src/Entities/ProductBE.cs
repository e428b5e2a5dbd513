/*
 * Holds a product's name, description, quantity and price, with the price kept as a string.
 */
namespace RalnoRa.Entities
{
	#region Using directives
	using RalnoRa.Utils;
    using System.ComponentModel;
    #endregion

    /// <summary>
    /// Class of Product container
    /// </summary>
    public class ProductBE
    {
        #region Constructors
        /// <summary>
        /// Starts the text properties as empty strings, so unset values read as "" and not null.
        /// </summary>
        public ProductBE()
        {
            Name = string.Empty;
            Description = string.Empty;
            Quantity = 0;
            Price = string.Empty;
        }
        #endregion

        #region Properties

        public string Name { get; set; }
        public string Description { get; set; }
        public int Quantity { get; set; }
        public string Price { get; set; }
        #endregion
    }
}
