namespace RalnoRa.Entities.Brazil.Tef
{
    /// <summary>
    /// The TEF client software a terminal's TEF settings are for.
    /// </summary>
    public enum TefClientType
    {
        SiTef = 1
    }
}
