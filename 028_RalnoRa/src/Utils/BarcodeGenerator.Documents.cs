namespace RalnoRa.Utils
{
    using System;
    using RalnoRa.Entities;

    /// <summary>
    /// Barcodes that name a document (a voucher slip, a receipt): 13 digits as an EAN-13 code.
    /// Layout: prefix (1 digit), document type id (2), series id (3), number (6), check digit (1).
    /// For example type 4, series 12, number 345 with prefix 1 gives "1040120003453" plus the check
    /// digit in place of the last digit. Prefix 1 marks sales documents; 3 marks service orders (the
    /// back office tells them apart by the first digit, and 21 starts a customer card).
    /// </summary>
    public static partial class BarcodeGenerator
    {
        public const char DocumentBarcodePrefix = '1';
        public const char ServiceOrderBarcodePrefix = '3';

        /// <summary>
        /// The 13-digit barcode of a document, or null when the type, series or number does not fit
        /// (negative, or over 99, 999 and 999999).
        /// </summary>
        public static string GenerateDocumentBarcode(int typeId, int seriesId, int number, char prefix = DocumentBarcodePrefix)
        {
            if (typeId < 0 || typeId > 99 || seriesId < 0 || seriesId > 999 || number < 0 || number > 999999 || !char.IsDigit(prefix))
            {
                return null;
            }

            string partial = prefix + typeId.ToString("00") + seriesId.ToString("000") + number.ToString("000000");
            return partial + CalculateCheckDigit(partial);
        }

        public static string GenerateDocumentBarcode(DocumentIdentifier document, char prefix = DocumentBarcodePrefix)
        {
            return document == null ? null : GenerateDocumentBarcode(document.Type, document.Series, document.Number, prefix);
        }

        /// <summary>
        /// Reads a barcode made by GenerateDocumentBarcode. False when it is not 13 digits, its check
        /// digit is wrong, or its type or series is not one of the configured ones (document is then
        /// null).
        /// </summary>
        public static bool ParseDocumentBarcode(string barcode, out DocumentIdentifier document)
        {
            document = null;

            if (string.IsNullOrEmpty(barcode) || barcode.Length != 13)
            {
                return false;
            }

            foreach (char c in barcode)
            {
                if (!char.IsDigit(c))
                {
                    return false;
                }
            }

            if (CalculateCheckDigit(barcode.Substring(0, 12)) != barcode.Substring(12, 1))
            {
                return false;
            }

            int typeId = int.Parse(barcode.Substring(1, 2));
            int seriesId = int.Parse(barcode.Substring(3, 3));
            int number = int.Parse(barcode.Substring(6, 6));

            DocumentIdentifier parsed = new DocumentIdentifier(typeId, seriesId, number);

            if (parsed.Type != typeId || parsed.Series != seriesId)
            {
                return false;
            }

            document = parsed;
            return true;
        }
    }
}
