namespace RalnoRa.Business.Brazil.NFe.Base.Enum;

public static class FiscalEventTypeExtensions
{
    /// <summary>
    /// The event code as written in the XML (tpEvento), e.g. "110111".
    /// </summary>
    public static string ToNumericString(this FiscalEventType eventType) => ((int)eventType).ToString();
}
