using System;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// The document line fields kept apart in DocumentsBodysExtraInfo (joined on Guid and
    /// DocumentGuid): today only ExtraCost, the extra cost charged to the line's stock value.
    /// </summary>
    public class DocumentsBodysExtraInfoHelper
    {
        private static readonly string[] Fields = { "ExtraCost" };

        /// <summary>Number of parameters <see cref="FillDbParameter"/> writes.</summary>
        public int NumFields => Fields.Length;

        /// <summary>The select list of the fields, e.g. "DBEX.ExtraCost".</summary>
        public string GetFields(string tableAlias)
        {
            return string.Join(", ", Array.ConvertAll(Fields, f => tableAlias + "." + f));
        }

        /// <summary>The statement that stores the fields of a new line.</summary>
        public string GetInsertStatement(string guidParameter, string documentGuidParameter)
        {
            return " INSERT INTO DocumentsBodysExtraInfo (Guid, DocumentGuid, " + string.Join(", ", Fields) + ") VALUES ("
                   + guidParameter + ", " + documentGuidParameter + ", " + string.Join(", ", Array.ConvertAll(Fields, f => "@p_extra" + f)) + ");";
        }

        /// <summary>Sets the fields' parameters from <paramref name="startIndex"/> on.</summary>
        public void FillDbParameter(DbUniversal database, DbParameter[] parameters, int startIndex, DocumentBodyBE body)
        {
            parameters[startIndex] = database.CreateParameter("@p_extraExtraCost", body.ExtraCost);
        }

        /// <summary>Reads the fields from a row of a query that selected them; a missing row reads as 0.</summary>
        public void Fill(DataRow row, DocumentBodyBE body)
        {
            if (row.Table.Columns.Contains("ExtraCost") && !row.IsNull("ExtraCost"))
                body.ExtraCost = Convert.ToDecimal(row["ExtraCost"]);
        }
    }
}
