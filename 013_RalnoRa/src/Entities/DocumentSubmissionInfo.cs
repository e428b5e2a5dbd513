/*
 * Identifies a document for submission: Guid, number, series id, a new flag and a referenced
 * document.
 */
using System;

namespace RalnoRa.Entities
{
    public class DocumentSubmissionInfo
    {
       public Guid Guid { get; set; }
       public int Number { get; set; }
       public int SerieId { get; set; }
       public bool IsNew { get; set; }
       public ReferenceInfo RefDoc { get; set; }
    }
}
