/*
 * Checks a finished SAF-T export and a stock file by passing their paths to SaftBO, which returns
 * error text. Empty text means success and the methods return true; any other text is thrown as
 * the exception message. While a progress handler is attached, each check first reports a
 * "Validating" status with the unchanged current progress. GetCleanVAT separately normalises VAT
 * numbers by dropping spaces and a leading letter prefix.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;

namespace RalnoRa.Business.Exportation
{
    public partial class SaftExportationManager
    {
        /// <summary>
        /// Raised through _saftExportationTotalDocuments with the number of steps the export will report and a
        /// status text; both delegates share the (int, string) shape.
        /// </summary>
        public delegate void SaftExportationTotalDocumentsEventHandler(int totalDocuments, string progressStatus);

        public delegate void SaftExportationProgressEventHandler(int currentProgress, string progressStatus);

        public bool ValidateSAFT(string fullPath)
        {
            // The path must name an existing file; otherwise the check fails before any progress
            // is reported.
            if (!File.Exists(fullPath))
            {
                throw new Exception("Verifique o Directorio Final");
            }
            if (this._saftExportationProgress != null)
            {
                this.progressStatus = "Validating";
                this._saftExportationProgress(this.currentProgress, this.progressStatus);
            }
            string str = (new SaftBO()).ValidateSaft(fullPath);
            if (this._saftExportationProgress != null)
            {
                this.progressStatus = "Validating";
                this._saftExportationProgress(this.currentProgress, this.progressStatus);
            }
            if (str.Length == 0)
            {
                return true;
            }
            throw new Exception(str);
        }

        public bool ValidateStock()
        {
            // Checks the path stored in _fullPath.
            return this.ValidateStock(this._fullPath);
        }

        public bool ValidateStock(string fullPath)
        {
            if (this._saftExportationProgress != null)
            {
                this.progressStatus = "Validating";
                this._saftExportationProgress(this.currentProgress, this.progressStatus);
            }
            string str = (new SaftBO()).ValidateStock(fullPath);
            if (str.Length == 0)
            {
                return true;
            }
            throw new Exception(str);
        }

        /// <summary>
        /// vat must not be null, because Trim runs before the emptiness test; whitespace-only input
        /// comes back untouched.
        /// </summary>
        public static string GetCleanVAT(string vat)
        {
            if (!string.IsNullOrEmpty(vat.Trim()))
            {
                vat = vat.Trim();
                vat = vat.Replace(" ", "");
                // Single-character values skip prefix removal, so "A" stays "A".
                if (vat.Length >= 2)
                {
                    // Two leading letters go together, so " PT 123 456" becomes "PT123456" and
                    // then "123456"; "A12" loses one letter and becomes "12".
                    if (char.IsLetter(vat[0]) && char.IsLetter(vat[1]))
                    {
                        vat = vat.Remove(0, 2);
                    }
                    else if (char.IsLetter(vat[0]))
                    {
                        vat = vat.Remove(0, 1);
                    }
                }
            }
            return vat;
        }
    }
}
