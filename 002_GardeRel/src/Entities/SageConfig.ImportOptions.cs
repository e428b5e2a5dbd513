/*
 * Holds the database parameters and the import switches that the provider reads;
 * ImportDataJustIfNotExist defaults to true, so existing records are skipped unless the caller
 * passes false.
 */
using RalnoRa.Utils;

namespace GardeRel.Entities
{
    public partial class SageConfig
    {
        public DatabaseParams DatabaseParams
        {
            get;
            set;
        }

        public bool ImportDataJustIfNotExist
        {
            get;
            set;
        }

        public bool AvoidPriceQuantityAdvantages
        {
            get;
            set;
        }

        public SageConfig(DatabaseParams databaseParams, bool importDataJustIfNotExist = true, bool avoidPriceQuantityAdvantages = false)
        {
            DatabaseParams = databaseParams;
            ImportDataJustIfNotExist = importDataJustIfNotExist;
            AvoidPriceQuantityAdvantages = avoidPriceQuantityAdvantages;
        }
    }
}
