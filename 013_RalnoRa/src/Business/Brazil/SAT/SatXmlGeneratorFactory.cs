using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.SAT.XMLModels;

namespace RalnoRa.Business.Brazil.SAT
{
    /// <summary>
    /// Picks the CF-e layout configured for the terminal (SatConfigBE.Version: 1 is 0.08, any
    /// other value 0.07).
    /// </summary>
    public static class SatXmlGeneratorFactory
    {
        public static ISatXmlGenerator Create(SatConfigBE satConfig)
        {
            if (satConfig.Version == 1)
            {
                return new SatXmlGeneratorV008(satConfig);
            }
            return new SatXmlGeneratorV007(satConfig);
        }
    }
}
