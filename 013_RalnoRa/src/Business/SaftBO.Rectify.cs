using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Corrections of the documents issued for the problems CheckAllDataBaseDocumentErrors finds
    /// (the POS runs them after a backup, see ErrorReportWindowUI). Each returns one line per
    /// document and correction made, or per problem it cannot correct (listed for support).
    /// </summary>
    public partial class SaftBO
    {
        private const string BodyOfHeader = "b.DocumentTypeId = h.DocumentTypeId AND b.SerieId = h.SerieId AND b.Number = h.Number";

        /// <summary>Lines closed on another date than their document take the document's date.</summary>
        public static List<string> RectifyCloseDateDifferents()
        {
            return Rectify(db =>
            {
                var done = new List<string>();
                foreach (DataRow row in Rows(db, $"SELECT DISTINCT h.DocumentTypeId, h.SerieId, h.Number FROM DocumentsHeaders h INNER JOIN DocumentsBodys b ON {BodyOfHeader} WHERE b.CloseDate <> h.CloseDate"))
                    done.Add(Identify(row) + ": a data de fecho das linhas passou a ser a do documento");
                db.ExecuteCommand("UPDATE DocumentsBodys SET CloseDate = (SELECT h.CloseDate FROM DocumentsHeaders h WHERE h.DocumentTypeId = DocumentsBodys.DocumentTypeId AND h.SerieId = DocumentsBodys.SerieId AND h.Number = DocumentsBodys.Number) " +
                                  "WHERE EXISTS (SELECT 1 FROM DocumentsHeaders h WHERE h.DocumentTypeId = DocumentsBodys.DocumentTypeId AND h.SerieId = DocumentsBodys.SerieId AND h.Number = DocumentsBodys.Number AND h.CloseDate <> DocumentsBodys.CloseDate);");
                return done;
            });
        }

        /// <summary>Negative lines of menus (item type Menu) outside credit notes, see RectifyNegativeLines.</summary>
        public static List<string> RectifyNegativeMeal()
        {
            return RectifyNegative("b.ItemType = " + (int)ItemType.Menu);
        }

        /// <summary>
        /// Negative lines (not of menus) outside credit notes: a line whose quantity and price are
        /// both negative is turned to a positive quantity and price, its total unchanged; any other
        /// negative line is listed, not corrected.
        /// </summary>
        public static List<string> RectifyNegativeLines()
        {
            return RectifyNegative("IFNULL(b.ItemType, 0) <> " + (int)ItemType.Menu);
        }

        /// <summary>A document of a customer that does not exist gets that customer back, from the document's name and VAT number.</summary>
        public static List<string> RectifyCustomers()
        {
            return Rectify(db =>
            {
                var done = new List<string>();
                var provider = new EntityProvider(db);
                foreach (DataRow row in Rows(db, "SELECT h.DocumentTypeId, h.SerieId, h.Number, h.EntityKeyId, h.EntityDescription, h.EntityVat FROM DocumentsHeaders h WHERE IFNULL(h.EntityKeyId, '') NOT IN ('', '0') AND NOT EXISTS (SELECT 1 FROM Entities e WHERE e.KeyId = h.EntityKeyId)"))
                {
                    string keyId = Convert.ToString(row["EntityKeyId"]);
                    if (!provider.CheckIfExists(keyId))
                        provider.Save(new Entity { KeyId = keyId, Name = Convert.ToString(row["EntityDescription"]), Vat = Convert.ToString(row["EntityVat"]) }, true);
                    done.Add(Identify(row) + ": o cliente " + keyId + " foi criado com os dados do documento");
                }
                return done;
            });
        }

        /// <summary>Documents without lines cannot be rebuilt: they are listed for support.</summary>
        public static List<string> RectifyHeaderWithoutBodys()
        {
            return Rectify(db => Rows(db, $"SELECT h.DocumentTypeId, h.SerieId, h.Number FROM DocumentsHeaders h WHERE NOT EXISTS (SELECT 1 FROM DocumentsBodys b WHERE {BodyOfHeader})")
                .Select(row => Identify(row) + ": documento sem linhas, não corrigido").ToList());
        }

        /// <summary>Line descriptions lose the characters an XML file cannot hold.</summary>
        public static List<string> RectifyInvalidCharaters()
        {
            return Rectify(db =>
            {
                var done = new List<string>();
                foreach (DataRow row in Rows(db, $"SELECT b.Id, h.DocumentTypeId, h.SerieId, h.Number, b.ItemDescription FROM DocumentsHeaders h INNER JOIN DocumentsBodys b ON {BodyOfHeader}"))
                {
                    string description = Convert.ToString(row["ItemDescription"]);
                    if (!HasInvalidXmlCharacters(description))
                        continue;
                    string valid = new string(description.Where(c => !HasInvalidXmlCharacters(c.ToString())).ToArray());
                    db.ExecuteCommand("UPDATE DocumentsBodys SET ItemDescription = @p_description WHERE Id = @p_id;",
                        db.CreateParameter("@p_description", valid), db.CreateParameter("@p_id", row["Id"]));
                    done.Add(Identify(row) + ": a descrição \"" + valid + "\" ficou sem os caracteres inválidos");
                }
                return done;
            });
        }

        private static List<string> RectifyNegative(string lineFilter)
        {
            return Rectify(db =>
            {
                var done = new List<string>();
                foreach (DataRow row in Rows(db, $"SELECT b.Id, h.DocumentTypeId, h.SerieId, h.Number, b.Quantity, b.RetailPrice FROM DocumentsHeaders h INNER JOIN DocumentsBodys b ON {BodyOfHeader} WHERE (b.Quantity < 0 OR b.RetailPrice < 0) AND b.Deleted = 0 AND {lineFilter}"))
                {
                    XConfigDocumentsTypesBE type = GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(t => t.Id == Convert.ToInt32(row["DocumentTypeId"]));
                    if (type != null && type.IsRectifyingFiscalDocument())
                        continue;
                    if (Convert.ToDecimal(row["Quantity"]) < 0 && Convert.ToDecimal(row["RetailPrice"]) < 0)
                    {
                        db.ExecuteCommand("UPDATE DocumentsBodys SET Quantity = -Quantity, RetailPrice = -RetailPrice, NetPrice = -NetPrice WHERE Id = @p_id;", db.CreateParameter("@p_id", row["Id"]));
                        done.Add(Identify(row) + ": linha com quantidade e preço negativos passou a positivos");
                    }
                    else
                        done.Add(Identify(row) + ": linha negativa, não corrigida");
                }
                return done;
            });
        }

        /// <summary>Runs a correction on the current database; a failure is logged and listed.</summary>
        private static List<string> Rectify(Func<DbUniversal, List<string>> correction)
        {
            try
            {
                return correction(Db.CurrentDatabase);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<string> { ex.Message };
            }
        }
    }
}
