namespace RalnoRa.Entities
{
    public partial class SeriesDiscountBE
    {
        /// <summary>
        /// Cards may be reactivated at the discount terminal.
        /// </summary>
        public bool AllowCardReactivationOnDiscoP { get; set; }
    }
}
