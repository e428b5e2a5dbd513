using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Family (item group) of a Maxima scale: its number and name in the section.
    /// </summary>
    public class MaximaFamily
    {
        [StringPadding('0', 2, true)]
        public string Section { get; set; }

        [StringPadding('0', 2, true)]
        public string Number { get; set; }

        [StringPadding(' ', 30, false)]
        public string Name { get; set; }

        /// <summary>
        /// The record sent to the scale: "S", section, number and name, separated by spaces.
        /// </summary>
        public string GetMessage()
        {
            return "S " + this.GetStringWithPadding("Section") + " " + this.GetStringWithPadding("Number") + " " + this.GetStringWithPadding("Name");
        }
    }
}
