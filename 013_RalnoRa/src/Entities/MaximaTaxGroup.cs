using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Tax group of a Maxima scale: the rate of tax group <Number> of the section, in hundredths of a percent ("2150" is 21.5%).
    /// </summary>
    public class MaximaTaxGroup
    {
        [StringPadding('0', 2, true)]
        public string Section { get; set; }

        [StringPadding('0', 2, true)]
        public string Number { get; set; }

        [StringPadding('0', 4, true)]
        public string Value { get; set; }

        /// <summary>
        /// The record sent to the scale: "S", section, number and value, separated by spaces.
        /// </summary>
        public string GetMessage()
        {
            return "S " + this.GetStringWithPadding("Section") + " " + this.GetStringWithPadding("Number") + " " + this.GetStringWithPadding("Value");
        }
    }
}
