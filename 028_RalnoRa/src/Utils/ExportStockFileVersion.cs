/*
 * File formats xml (0, the default) and csv (1).
 */
namespace RalnoRa.Utils
{
    public enum ExportStockFileVersion
    {
        xml,
        csv
    }
}
