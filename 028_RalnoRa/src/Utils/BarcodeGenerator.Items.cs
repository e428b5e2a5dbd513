namespace RalnoRa.Utils
{
    using RalnoRa.Data.Providers;
    using RalnoRa.Entities;

    public static partial class BarcodeGenerator
    {
        /// <summary>
        /// A new EAN-13 barcode for the item (the item screens' generate button): it starts with
        /// the country prefix and no item uses it yet.
        /// </summary>
        public static FunctionResponse<string> Generate(ItemBE item)
        {
            if (item == null)
                return new FunctionResponse<string>(false);
            string code = new ItemBarcodeProvider().GenerateEAN13Barcode(null);
            return new FunctionResponse<string>(!string.IsNullOrEmpty(code)) { ResponseData = code };
        }
    }
}
