using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Angola's VAT migration (the AO_MIGRACAO_IVA wizard, which moves the series and sets the VAT regime).
    /// </summary>
    public class UpdateAODataProvider
    {
        /// <summary>
        /// True while no VAT regime is configured: the stored regime is still the default, not subject to VAT.
        /// </summary>
        public bool MigrationNeeded()
        {
            var settings = new XConfigMisc();
            new ConfigProvider(Db.CurrentDatabase).Get(settings);
            return settings.AOTaxRegime == AOTaxRegime.RegimeNaoSujeito;
        }
    }
}
