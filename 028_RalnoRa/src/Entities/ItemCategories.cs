/*
 * Holds one item category, an integer Id and a Description, matching the two columns of the
 * ItemCategories table that MySqlInit201740 creates; its attributes supply localized names and
 * browsable flags.
 */
using System.ComponentModel;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
    [ClassTranslation(39348)]
    [GenericCrudProperty("Description")]
    public class ItemCategories
    {
        private int _id = 0;
        private string _description;

        public ItemCategories()
        {
        }

        /// <summary>
        /// Hidden from property grids by Browsable(false); it is 0 until set.
        /// </summary>
        [Browsable(false)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DisplayNameLocalized(39350)]
        [BrowsableFlags(BrowsableFlagTypes.GenericView | BrowsableFlagTypes.VisualizarTable | BrowsableFlagTypes.TableAdvanced)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
    }
}
