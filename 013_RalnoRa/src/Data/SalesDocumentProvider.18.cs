using System;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        /// <summary>
        /// The header held by a row of a header select; with readClosed the row's Closed column
        /// is read too.
        /// </summary>
        private static DocumentHeaderBE DocumentHeaderBuild(DataRow dr, bool readClosed)
        {
            DocumentHeaderBE header = MySqlDA.GetFromDataRow(dr);
            if (readClosed && !dr.IsNull("Closed"))
            {
                header.Closed = Convert.ToBoolean(dr["Closed"]);
            }
            return header;
        }

        /// <summary>
        /// The document line held by a row of a line table select.
        /// </summary>
        private static DocumentBodyBE GetDocumentBodyFromDataRow(DataRow dr)
        {
            return DataRowMapper.Fill<DocumentBodyBE>(dr);
        }
    }
}
