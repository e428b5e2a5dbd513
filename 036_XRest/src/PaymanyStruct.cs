/*
 * Bundles numbers, a document list, decimal amounts and two flags into one mutable value type with
 * no logic.
 */
using System.Collections.Generic;
using RalnoRa.Entities;

namespace XRest
{
    /// <summary>
    /// Copying an instance copies the fields, but both copies share the same ListDocuments list.
    /// </summary>
    public struct PaymanyStruct
    {
        public int BoardNumber { get; set; }
        public int EmployeeNumber { get; set; }
        public int Position { get; set; }
        public int NumberPersons { get; set; }
        /// <summary>
        /// Null in a default instance until a list is assigned.
        /// </summary>
        public List<DocumentBodyBE> ListDocuments { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Total { get; set; }
        public decimal Service { get; set; }
        public decimal Tax { get; set; }
        public XDctrBoardDetail BoardDetailWT { get; set; }
        public bool FlagService { get; set; }
        public bool FlagPrice { get; set; }
        public decimal MinConsumption { get; set; }
    }
}
