using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Barcode format of a Maxima scale: record <Number> of the section holds the layout of the barcodes the scale prints.
    /// </summary>
    public class MaximaBarcode
    {
        [StringPadding('0', 2, true)]
        public string Section { get; set; }

        [StringPadding('0', 2, true)]
        public string Number { get; set; }

        public string Barcode { get; set; }

        /// <summary>
        /// The record sent to the scale: "S", section, number and barcode, separated by spaces.
        /// </summary>
        public string GetMessage()
        {
            return "S " + this.GetStringWithPadding("Section") + " " + this.GetStringWithPadding("Number") + " " + this.GetStringWithPadding("Barcode");
        }
    }
}
