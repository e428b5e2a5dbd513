/*
 * Exports documents to a pipe-delimited text file, one header line for each document followed by
 * one body line for each of its items. GetObjectsFromDatabase reads joined header and body rows
 * into a flat list of SageObject, one entry per body row. WriteObjectsToFile walks that list in
 * order and starts a new header whenever number, series or document type differs from the current
 * document's. The list must therefore keep each document's rows adjacent. WriteLineToFile appends
 * one line per call, so the file is deleted at the start of each export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.Common;
using System.Data;
using System.Globalization;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace XRest
{
    public class SageExporterBO
    {
        public string Filename { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public SageExporterBO(string filename)
        {
            this.Filename = filename;
        }

        /// <summary>
        /// For example, objects keyed by number and series (5,1), (5,1), (6,1) produce DOCH 5, DOCL
        /// 5 item 1, DOCL 5 item 2, DOCH 6, DOCL 6 item 1. A null or empty list writes nothing and
        /// leaves any existing file as it is.
        /// </summary>
        public void WriteObjectsToFile(List<SageObject> objectList)
        {
            if ((objectList != null) && (objectList.Count > 0)) {

                // Deleting first matters because every line is appended, and without it a second
                // export would follow the first. A failed delete is only logged, so the new lines
                // are then appended after the old content.
                try
                {
                    if (File.Exists(Filename))
                        File.Delete(Filename);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }

                // obj holds the document whose header was written last, and itemNumber is the
                // 1-based position of the next body line within that document.
                SageObject obj = objectList[0];
                int itemNumber = 1;

                // The header fields are type, number, customer, close date as yyyy-MM-dd,
                // TotalIncome, Total, TotalTaxes and series, with a trailing pipe. Each decimal is
                // formatted in the current culture and its currency decimal separator is replaced
                // by a dot, so 12,50 under a comma culture becomes 12.50.
                string line1 = "A|DOCH|" + obj.DocumentType + "|" + obj.Number.ToString() + "|" + obj.CustomerId + "|" + obj.CloseDate.ToString("yyyy-MM-dd") + "|" + obj.TotalIncome.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + obj.Total.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + obj.TotalTaxes.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + obj.SerieId.ToString() + "|";
                WriteLineToFile(line1);

                // The body fields are type, number, line position, item key, description,
                // quantity, RetailPrice (the unit price without tax), line taxes, line total and
                // series.
                string line2 = "A|DOCL|" + obj.DocumentType + "|" + obj.Number.ToString() + "|" + itemNumber.ToString() + "|" + obj.ItemKeyId + "|" + obj.Description + "|" + obj.Quantity.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + obj.RetailPrice.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + obj.BodyTaxes.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + obj.BodyTotal.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + obj.SerieId.ToString() + "|";
                WriteLineToFile(line2);


                // The loop starts at 1 because the first object was written above. Each object is
                // compared only with the current header, so if another document splits a
                // document's rows, the document gets a second header and its numbering restarts at
                // 1.
                for (int i = 1; i < objectList.Count; i++) {
                    if ((objectList[i].Number == obj.Number) && (objectList[i].SerieId == obj.SerieId) && (objectList[i].DocumentType == obj.DocumentType)) {
                        // We have to update the body information
                        itemNumber++;
                        line2 = "A|DOCL|" + objectList[i].DocumentType + "|" + objectList[i].Number.ToString() + "|" + itemNumber.ToString() + "|" + objectList[i].ItemKeyId + "|" + objectList[i].Description + "|" + objectList[i].Quantity.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + objectList[i].RetailPrice.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + objectList[i].BodyTaxes.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + objectList[i].BodyTotal.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + objectList[i].SerieId.ToString() + "|";
                        WriteLineToFile(line2);
                    } else {
                        // A different key switches the current document and resets numbering
                        // before its header and first body line are written.
                        obj = objectList[i];
                        itemNumber = 1;
                        // We have to update the head information and the body information
                        line1 = "A|DOCH|" + obj.DocumentType + "|" + obj.Number.ToString() + "|" + obj.CustomerId + "|" + obj.CloseDate.ToString("yyyy-MM-dd") + "|" + obj.TotalIncome.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + obj.Total.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + obj.TotalTaxes.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + obj.SerieId.ToString() + "|";
                        WriteLineToFile(line1);

                        line2 = "A|DOCL|" + obj.DocumentType + "|" + obj.Number.ToString() + "|" + itemNumber.ToString() + "|" + obj.ItemKeyId + "|" + obj.Description + "|" + obj.Quantity.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + obj.RetailPrice.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + obj.BodyTaxes.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + obj.BodyTotal.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + "|" + obj.SerieId.ToString() + "|";
                        WriteLineToFile(line2);
                    }
                }
            }
        }

        /// <summary>
        /// Each call opens, writes and closes the file, so lines written earlier stay if a later
        /// one fails. Exceptions here are not caught and reach the caller of WriteObjectsToFile.
        /// </summary>
        private void WriteLineToFile(string line)
        {
            if (!File.Exists(Filename))
            {
                // Disposing closes the handle from File.Create before the StreamWriter opens the
                // same path, which is written here without append.
                File.Create(Filename).Dispose();
                using (TextWriter tw = new StreamWriter(Filename))
                {
                    tw.WriteLine(line);
                }
            }
            else if (File.Exists(Filename))
            {
                using (TextWriter tw = new StreamWriter(Filename, true))
                {
                    tw.WriteLine(line);
                }
            }
        }


        /// <summary>
        /// Get all documents in database
        /// </summary>
        public List<SageObject> GetObjectsFromDatabase()
        {
            // Headers and bodies are joined on Number alone, and series and document type are not
            // compared. Rows are ordered by document type, series and number, so the rows of one
            // document are adjacent. The unit price excluding tax is line TotalIncome divided by Quantity.
            // For example, 10.00 over 4 gives 2.50. A zero quantity gives a unit price of 0.
            string sqlString = @"select 
					    DT.KeyId as DocumentType,
					    DH.Number as Number,
					    DH.EntityKeyId as CustomerId,
					    DH.CloseDate as CloseDate,
					    DH.TotalIncome as TotalIncome,
					    DH.Total as Total,
					    DH.TotalTaxes as TotalTaxes,
					    DH.SerieId as SerieId,
					    DB.ItemKeyId as ItemKeyId,
					    DB.ItemDescription as Description,
					    DB.Quantity as Quantity,
					    (case when DB.Quantity = 0 then 0 else DB.TotalIncome / DB.Quantity end) as UnitPriceSIVA,
					    DB.TotalTaxes as BodyTaxes,
					    DB.Total as BodyTotal
					from
					    DocumentsHeaders as DH,
					    DocumentsBodys as DB,
					    XConfigDocumentsTypes as DT
					where
					    DH.Number = DB.Number
					        and DT.Id = DH.DocumentTypeId
					order by DH.DocumentTypeId, DH.SerieId, DH.Number
				";
            try
            {
                // Each result row becomes one SageObject, and every column is read through its
                // string form before it is converted.
                DataTable tableToExport = Db.CurrentDatabase.GetDataTable(sqlString);
                List<SageObject> objectList = new List<SageObject>();
                SageObject obj;
                for (int i = 0; i < tableToExport.Rows.Count; i++)
                {
                    obj = new SageObject();
                    obj.DocumentType = tableToExport.Rows[i]["DocumentType"].ToString();
                    // Convert.ToInt32 and Convert.ToDateTime parse with the current culture, and
                    // an empty or malformed value throws into the catch below.
                    obj.Number = Convert.ToInt32(tableToExport.Rows[i]["Number"].ToString());
                    obj.CustomerId = tableToExport.Rows[i]["CustomerId"].ToString();
                    obj.CloseDate = Convert.ToDateTime(tableToExport.Rows[i]["CloseDate"].ToString());
                    obj.TotalIncome = StringUtils.StringToDecimal(tableToExport.Rows[i]["TotalIncome"].ToString());
                    obj.Total = StringUtils.StringToDecimal(tableToExport.Rows[i]["Total"].ToString());
                    obj.TotalTaxes = StringUtils.StringToDecimal(tableToExport.Rows[i]["TotalTaxes"].ToString());
                    obj.SerieId = Convert.ToInt32(tableToExport.Rows[i]["SerieId"].ToString());
                    obj.ItemKeyId = tableToExport.Rows[i]["ItemKeyId"].ToString();
                    obj.Description = tableToExport.Rows[i]["Description"].ToString();
                    obj.Quantity = StringUtils.StringToDecimal(tableToExport.Rows[i]["Quantity"].ToString());
                    // RetailPrice takes the computed UnitPriceSIVA column, so it is a unit price
                    // without tax.
                    obj.RetailPrice = StringUtils.StringToDecimal(tableToExport.Rows[i]["UnitPriceSIVA"].ToString());
                    obj.BodyTaxes = StringUtils.StringToDecimal(tableToExport.Rows[i]["BodyTaxes"].ToString());
                    obj.BodyTotal = StringUtils.StringToDecimal(tableToExport.Rows[i]["BodyTotal"].ToString());

                    objectList.Add(obj);
                }

                return objectList;
            }
            catch (Exception ex)
            {
                // A failure on any row discards the rows already read and returns null instead of
                // a partial list. WriteObjectsToFile writes nothing when given null.
                Log.Write(ex);
                return null;
            }
        }
    }
}
