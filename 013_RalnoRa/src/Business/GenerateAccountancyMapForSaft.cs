using System;
using System.Data;
using System.Globalization;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// The accountancy map that goes with a SAF-T file (a PDF): the sales documents of the period
    /// summed per document type and tax rate (taxable amount, tax, total), credit documents
    /// subtracted, cancelled ones left out.
    /// </summary>
    public class GenerateAccountancyMapForSaft
    {
        private readonly string _fullPath;
        private readonly DateTime _initialDate;
        private readonly DateTime _finalDate;

        public GenerateAccountancyMapForSaft(string fullPath, DateTime initialDate, DateTime finalDate)
        {
            _fullPath = fullPath;
            _initialDate = initialDate;
            _finalDate = finalDate;
        }

        /// <summary>The rows of the map: DocumentType, TaxValue, Base, Tax, Total.</summary>
        public DataTable GetMap()
        {
            var db = Db.CurrentDatabase;
            return db.GetDataTable(
                "SELECT t.KeyId AS DocumentType, b.TaxValue AS TaxValue, " +
                // "* 1.0": SQLite keeps whole sums as integers, and the column would then take the
                // first row's type and round the others.
                $"SUM({DayCloseScope.SignOfType} * b.TotalNetAmount * 1.0) AS Base, SUM({DayCloseScope.SignOfType} * b.TotalTaxAmount * 1.0) AS Tax, SUM({DayCloseScope.SignOfType} * b.TotalAmount * 1.0) AS Total " +
                "FROM DocumentsHeaders h INNER JOIN DocumentsBodys b ON b.DocumentTypeId = h.DocumentTypeId AND b.SerieId = h.SerieId AND b.Number = h.Number " +
                "INNER JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId " +
                "WHERE h.CloseDate >= @p_from AND h.CloseDate < @p_to AND t.CashierFlow IN (1, 2) " +
                "GROUP BY t.KeyId, b.TaxValue ORDER BY t.KeyId, b.TaxValue;",
                db.CreateParameter("@p_from", _initialDate.Date), db.CreateParameter("@p_to", _finalDate.Date.AddDays(1)));
        }

        public bool ExportAccountancyMap()
        {
            DataTable map = GetMap();
            var document = new iTextSharp.text.Document(PageSize.A4, 36, 36, 36, 36);
            using (var stream = new FileStream(_fullPath, FileMode.Create, FileAccess.Write))
            {
                PdfWriter.GetInstance(document, stream);
                document.Open();
                document.Add(new Paragraph("Mapa de Impostos", FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 14)));
                document.Add(new Paragraph(SolroMex.ClientFiscalName + " - " + SolroMex.ClientVat));
                document.Add(new Paragraph(_initialDate.ToString("yyyy-MM-dd") + " / " + _finalDate.ToString("yyyy-MM-dd")));
                document.Add(new Paragraph(" "));

                var table = new PdfPTable(5) { WidthPercentage = 100 };
                foreach (string caption in new[] { "Documento", "Taxa", "Incidência", "Imposto", "Total" })
                    table.AddCell(new PdfPCell(new Phrase(caption, FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 10))));
                decimal baseSum = 0m, taxSum = 0m, totalSum = 0m;
                foreach (DataRow row in map.Rows)
                {
                    decimal rowBase = Value(row["Base"]), rowTax = Value(row["Tax"]), rowTotal = Value(row["Total"]);
                    baseSum += rowBase;
                    taxSum += rowTax;
                    totalSum += rowTotal;
                    table.AddCell(row["DocumentType"].ToString());
                    table.AddCell(Value(row["TaxValue"]).ToString("0.00", CultureInfo.InvariantCulture) + "%");
                    table.AddCell(Amount(rowBase));
                    table.AddCell(Amount(rowTax));
                    table.AddCell(Amount(rowTotal));
                }
                table.AddCell(new PdfPCell(new Phrase("Total", FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 10))) { Colspan = 2 });
                table.AddCell(Amount(baseSum));
                table.AddCell(Amount(taxSum));
                table.AddCell(Amount(totalSum));
                document.Add(table);
                document.Close();
            }
            return true;
        }

        private static decimal Value(object value)
        {
            return value == null || value == DBNull.Value ? 0m : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        private static PdfPCell Amount(decimal value)
        {
            return new PdfPCell(new Phrase(Math.Round(value, 2, MidpointRounding.AwayFromZero).ToString("N2", CultureInfo.InvariantCulture))) { HorizontalAlignment = Element.ALIGN_RIGHT };
        }
    }
}
