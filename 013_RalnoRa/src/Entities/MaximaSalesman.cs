using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A seller slot of a Maxima scale section, as sent to the scale (one protocol line each).
    /// </summary>
    public class MaximaSalesman
    {
        [StringPadding('0', 2, true)]
        public String Section { get; set; } = "00";

        [StringPadding('0', 2, true)]
        public String Number { get; set; } = "00";

        /// <summary>
        /// Padded with spaces to the 20 characters the scale shows.
        /// </summary>
        [StringPadding(' ', 20, false)]
        public String Name { get; set; } = string.Empty;

        /// <summary>
        /// The protocol line: "S", section, seller number and name, separated by spaces.
        /// </summary>
        public String GetMessage()
        {
            return String.Format("S {0} {1} {2}", this.GetStringWithPadding("Section"),
                                                  this.GetStringWithPadding("Number"),
                                                  this.GetStringWithPadding("Name"));
        }
    }
}
