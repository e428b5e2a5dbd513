using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static partial class BarcodeGenerator
    {
        /// <summary>
        /// A barcode read in full: the item's own code, or a weight, price or total code with the
        /// quantity or value it carries (see ParseBarcode); null when it is not an item's.
        /// </summary>
        public static ItemBarcodeBE ParseFullBarcode(string barcode)
        {
            return string.IsNullOrWhiteSpace(barcode) ? null : ParseBarcode(barcode.Trim());
        }
    }

    public static partial class Extensions
    {
        /// <summary>
        /// A barcode as the item barcode list keys it: upper case, the apostrophe-like characters
        /// and the underscore read as "-" (the scanners' keyboard layouts send them for the dash).
        /// </summary>
        public static string GetNormalizedBarcode(this string barcode, int barcodeType = 0)
        {
            if (barcode == null)
                return null;
            return barcode.Trim().ToUpper().Replace("'", "-").Replace("´", "-").Replace("`", "-").Replace("_", "-");
        }
    }
}
