using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static partial class BarcodeGenerator
    {
        /// <summary>
        /// A new EAN-13 barcode for the item's barcode box (the item and price screens' generate
        /// button): the country prefix and a code no item uses yet, in ResponseData.
        /// </summary>
        public static FunctionResponse<string> Generate(ItemBE item)
        {
            var response = new FunctionResponse<string>();
            try
            {
                response.ResponseData = new RalnoRa.Data.Providers.ItemBarcodeProvider().GenerateEAN13Barcode(null);
                response.Success = !string.IsNullOrEmpty(response.ResponseData);
            }
            catch (System.Exception ex)
            {
                response.AppendError(ex);
            }
            return response;
        }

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
