namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// Codes of the tax situation table (FiscalTaxesBrazilBE.Code): ICMS CST, PIS/COFINS CST and
    /// Simples Nacional CSOSN, each valued by its code.
    /// </summary>
    public enum FiscalTaxesBrazil
    {
        CST00 = 0,
        CST01 = 1,
        CST02 = 2,
        CST03 = 3,
        CST04 = 4,
        CST05 = 5,
        CST06 = 6,
        CST07 = 7,
        CST08 = 8,
        CST09 = 9,
        CST20 = 20,
        CST40 = 40,
        CST41 = 41,
        CST49 = 49,
        CST60 = 60,
        CST90 = 90,
        CST99 = 99,
        CSN102 = 102,
        CSN300 = 300,
        CSN400 = 400,
        CSN500 = 500,
        CSN900 = 900
    }
}
