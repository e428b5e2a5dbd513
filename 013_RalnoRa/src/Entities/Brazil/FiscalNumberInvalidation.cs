/*
 * Records an authorized invalidation of the fiscal document numbers StartNumber through EndNumber,
 * for one document type, series and environment, with its protocol, justification, terminal and
 * user.
 */
using RalnoRa.Entities.Brazil.NFe;
using RalnoRa.Utils;
using System;

namespace RalnoRa.Entities.Brazil
{
    public class FiscalNumberInvalidation
    {
        public int Id { get; set; }
        public DateTime AuthorizationDate { get; set; }
        public string ProtocolNumber { get; set; }
        public int StartNumber { get; set; }
        public int EndNumber { get; set; }
        public BRDocumentType DocType { get; set; }
        public int SerieId { get; set; }
        public NfeEnvironment Environment { get; set; }
        /// <summary>
        /// Read-only text taken from the enum's display name and not stored separately.
        /// </summary>
        public string EnvironmentDisplayName => Environment.GetEnumDisplayName();
        public string Justification { get; set; }

        public int Terminal { get; set; }
        public int UserId { get; set; }
    }
}
