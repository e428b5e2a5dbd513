/*
 * Filter bag of Initial/Final pairs for time, user, serie, card and bar, plus a single Item value.
 */
using System;

namespace RalnoRa.Entities
{
    public class SearchCardParameters
    {
        /// <summary>
        /// Unset DateTime values read as DateTime.MinValue and unset strings as null.
        /// </summary>
        public DateTime InitialTime { get; set; }
        public DateTime FinalTime { get; set; }
        public string InitialUser { get; set; }
        public string FinalUser { get; set; }
        public string InitialSerie { get; set; }
        public string FinalSerie { get; set; }
        public string InitialCard { get; set; }
        public string FinalCard { get; set; }
        public string InitialBar { get; set; }
        public string FinalBar { get; set; }
        public string Item { get; set; }

        public SearchCardParameters() { }
    }
}
