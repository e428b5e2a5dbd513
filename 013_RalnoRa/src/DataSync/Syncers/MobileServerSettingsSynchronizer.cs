/*
 * Publishes server settings to mobile clients as a flat list of name and string-value pairs.
 * Barcode layout values come from IniFile, currency symbol and position from the active global
 * currency, quantity decimal places from the global config's other configurations, and
 * cancellation reasons are sent as one JSON string. Each GetList call rebuilds the list from the
 * current global values, so changes show up on the next call. Save, Update, Delete and ReloadList
 * throw NotSupportedException.
 */
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    public class MobileServerSettingsSynchronizer : InMemoryOperationProvider
    {
        public void Save(object entity)
        {
            throw new System.NotSupportedException();
        }

        public void Update(object entity)
        {
            throw new System.NotSupportedException();
        }

        public void Delete(object entity)
        {
            throw new System.NotSupportedException();
        }

        public IEnumerable GetList()
        {
            // Dereferenced below for the decimal-place entries. If OtherConfigurations is null,
            // building the list throws NullReferenceException and nothing is returned.
            XConfigMisc misc = GlobalVars.GlobalXConfigBE.OtherConfigurations;
            // Keys are sent exactly as written, mixing PascalCase with the lowercase
            // currencysymbol, currencyposition and cancellationreasons. Any change in spelling or
            // case changes the name the receiver gets. Numeric values are formatted with ToString
            // using the current culture. The cancellation reasons are serialized with Json.NET
            // into a single string value that the receiver has to parse.
            List<MobileServerSettings> settings = new List<MobileServerSettings>()
            {
                new MobileServerSettings("WeightBarcodeChars", IniFile.WBarcodeChars.ToString()),
                new MobileServerSettings("WeightChars", IniFile.WeightChars.ToString()),
                new MobileServerSettings("WeightDecimalPosition", IniFile.WDecimalPosition.ToString()),
                new MobileServerSettings("ValueBarcodeChars", IniFile.VBarcodeChars.ToString()),
                new MobileServerSettings("ValueChars", IniFile.ValueChars.ToString()),
                new MobileServerSettings("ValueDecimalPosition", IniFile.VDecimalPosition.ToString()),
                new MobileServerSettings("TotalValueBarcodeChars", IniFile.TVBarcodeChars.ToString()),
                new MobileServerSettings("TotalValueChars", IniFile.TValueChars.ToString()),
                new MobileServerSettings("TotalValueDecimalPosition", IniFile.TVDecimalPosition.ToString()),
                new MobileServerSettings("currencysymbol", GlobalVars.GlobalActualCurrency.Symbol),
                new MobileServerSettings("currencyposition", GlobalVars.GlobalActualCurrency.SymbolPosition.ToString()),
                new MobileServerSettings("SalesQuantityDecimalsPlaces", misc.SalesQuantityDecimalsPlaces.ToString()),
                new MobileServerSettings("StockQuantityDecimalsPlaces", misc.StockQuantityDecimalsPlaces.ToString()),
                new MobileServerSettings("PurchaseQuantityDecimalsPlaces", misc.PurchaseQuantityDecimalsPlaces.ToString()),
                new MobileServerSettings("cancellationreasons", Newtonsoft.Json.JsonConvert.SerializeObject(GlobalVars.GlobalListReasonsCancellation))
            };

            return settings;
        }

        public void ReloadList()
        {
            throw new System.NotSupportedException();
        }
    }
}
