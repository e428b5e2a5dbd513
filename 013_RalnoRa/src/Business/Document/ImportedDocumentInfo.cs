/*
 * Carries the data of one imported document as plain settable properties, with no logic,
 * validation or defaults of its own.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using static RalnoRa.Entities.CommonStructures;

namespace RalnoRa.Business.Document
{
    public class ImportedDocumentInfo
    {
        /// <summary>
        /// Has no initializer, so it stays null until a caller assigns a list.
        /// </summary>
        public List<ItemDetailImport> Details { get; set; }
        public Entity Entity { get; set; }
        public string Observations { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime DueDate { get; set; }
        public string DocumentNumber { get; set; }
        public DiscountPercentage HeaderDiscountPercentage { get; set; }
        public decimal HeaderDiscountAmount { get; set; }
    }
}
