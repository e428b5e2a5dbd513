using System;
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// This class holds the person and relevant
    /// data necessary for printing out a consentment form
    /// </summary>
    [ClassTranslation(40877)]
    public class ConsentmentFormData
    {
        public IPersonalDataHolder Entity { get; set; }
        /// <summary>
        /// Entity alone does not give the settings the form needs, so they are carried here with
        /// it.
        /// </summary>
        public GDPRSettings GDPRSettings { get; set; }
        /// <summary>
        /// Each tuple is sent in the following format (int orderindex, string questiontext, bool isprinted)
        /// </summary>
        public List<Tuple<int, string, bool>> Questions { get; set; }
    }
}
