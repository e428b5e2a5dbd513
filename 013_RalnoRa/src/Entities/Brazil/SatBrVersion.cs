namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// CF-e layout versions a SAT terminal sends, by SatConfigBE.Version (SatXmlGeneratorFactory).
    /// </summary>
    public enum SatBrVersion
    {
        V007 = 0,
        V008 = 1
    }
}
