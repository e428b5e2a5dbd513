/*
 * Builds a PDF report of fiscal document extracts for one document type, filtered by a date range
 * and a document status. Each concrete generator fixes DocumentType and implements Generate.
 * ExportToPDF reads matching extracts and their total through the provider and turns them into an
 * ordered table. It renders that table with the column set and title from the virtual hooks, then
 * adds the total and count lines below it. Subclasses can change the columns, the total format or
 * the title by overriding those hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using RalnoRa.Data;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;
using RalnoRa.Interfaces;
using RalnoRa.Framework;
using System.Data;

namespace XRest.Util
{
    public abstract class BaseBRExtractPDFGenerator : IBRExtractPDFGenerator
    {
        /// <summary>
        /// Drives both the provider query and the report title and file name.
        /// </summary>
        public abstract BRDocumentType DocumentType { get; }
        protected readonly BRExtractProvider _brExtractProvider;
        protected BaseBRExtractPDFGenerator()
        {
            // Each generator instance gets its own provider, built over the clone of the current
            // database.
            _brExtractProvider = new BRExtractProvider(Db.CurrentDatabase.Clone());
        }

        public abstract RalnoRa.Business.Brazil.BRExtractXMLPathFinderResponse Generate(BRExtractBE brExtract, string xmlPath, string destinationPath);

        /// <summary>
        /// Returns the path of the written PDF, or an empty string when no extract matches and
        /// nothing is written.
        /// </summary>
        public virtual string ExportToPDF(DateTime initialDate, DateTime finalDate, string destinationPath, BRExtractDocumentStatus bRExtractDocumentStatus)
        {
            // The grand total comes back through the out parameter from the provider, not summed
            // from the rows here.
            var extracts = _brExtractProvider.GetExtractByStatus(initialDate, finalDate, out decimal totalValue, DocumentType, bRExtractDocumentStatus);
            if (extracts == null || extracts.Count <= 0)
                return string.Empty;

            // A path with no extension is treated as a folder, and a file name is built inside it:
            // "<type>_<initial yyyyMMdd>_<final yyyyMMdd>_<status display name>_<now
            // yyyyMMdd_HHmmss>.pdf". The second-level timestamp keeps repeated exports from
            // reusing a name.
            if (!Path.HasExtension(destinationPath))
            {
                var timeStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                var statusName = bRExtractDocumentStatus.GetEnumDisplayName();
                destinationPath = Path.Combine(destinationPath, $"{DocumentType}_{initialDate:yyyyMMdd}_{finalDate:yyyyMMdd}_{statusName}_{timeStamp}.pdf");
            }

            // Rows are sorted by issue date before conversion, so the PDF lists documents
            // chronologically.
            var dataTable = extracts
                .OrderBy(b => b.DocumentOSDate)
                .ToList()
                .ToDataTable();

            var columns = CreateExtractColumns();

            var pdfGenerator = new PDFGenerate2(PDFGenerate2.PageOrientation.Vertical);

            var reportTitle = GetReportTitle(bRExtractDocumentStatus);
            pdfGenerator.AddDataTable(dataTable, reportTitle, columns);

            // The total is rounded to two decimals for display, so 1234.567 prints as 1234.57.
            pdfGenerator.AddString($"Total: R$ {Math.Round(totalValue, 2)}", ColumnHorizontalContentAlignment.Far);
            pdfGenerator.AddString($"Total de Notas: {extracts.Count}", ColumnHorizontalContentAlignment.Far);

            pdfGenerator.Save(destinationPath);

            return destinationPath;
        }

        /// <summary>
        /// Field names come from nameof, so renaming a BRExtractBE property keeps the binding in
        /// step. VisibleIndex sets the order from 0 to 5. The widths add up to 750.
        /// </summary>
        protected virtual List<BasicColumn> CreateExtractColumns()
        {
            return new List<BasicColumn>(6)
            {
                new BasicColumn
                {
                    FieldName = nameof(BRExtractBE.DocumentId),
                    FieldCaption = "Documento",
                    Visible = true,
                    VisibleIndex = 0,
                    HorizontalAlignment = ColumnHorizontalContentAlignment.Near,
                    Width = 100
                },
                new BasicColumn
                {
                    FieldName = nameof(BRExtractBE.DocumentOSDate),
                    FieldCaption = "Data de Emissão",
                    Visible = true,
                    VisibleIndex = 1,
                    HorizontalAlignment = ColumnHorizontalContentAlignment.Center,
                    Format = "dd/MM/yyyy",
                    Width = 75
                },
                new BasicColumn
                {
                    FieldName = nameof(BRExtractBE.AccessKey),
                    FieldCaption = "Chave",
                    Visible = true,
                    VisibleIndex = 2,
                    HorizontalAlignment = ColumnHorizontalContentAlignment.Near,
                    Width = 310
                },
                new BasicColumn
                {
                    FieldName = nameof(BRExtractBE.CpfCnpj),
                    FieldCaption = "CPF/CNPJ",
                    Visible = true,
                    VisibleIndex = 3,
                    HorizontalAlignment = ColumnHorizontalContentAlignment.Near,
                    Width = 110
                },
                new BasicColumn
                {
                    FieldName = nameof(BRExtractBE.StatusHolder),
                    FieldCaption = "Situação",
                    Visible = true,
                    VisibleIndex = 4,
                    HorizontalAlignment = ColumnHorizontalContentAlignment.Near,
                    Width = 75
                },
                new BasicColumn
                {
                    FieldName = nameof(BRExtractBE.Total),
                    FieldCaption = "Total",
                    Visible = true,
                    VisibleIndex = 5,
                    HorizontalAlignment = ColumnHorizontalContentAlignment.Far,
                    Format = GetTotalFormat(),
                    Width = 80
                }
            };
        }

        /// <summary>
        /// Format string applied to the Total column. Subclasses override it to change currency
        /// display.
        /// </summary>
        protected virtual string GetTotalFormat() => "R$ 0.00";

        /// <summary>
        /// The base title uses only the document type. Overrides get the status so they can vary
        /// the title by it.
        /// </summary>
        protected virtual string GetReportTitle(BRExtractDocumentStatus status) => $"Relatório Fiscal {DocumentType}";
    }
}
