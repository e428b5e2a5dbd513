namespace RalnoRa.Entities.Brazil.Tef
{
    /// <summary>
    /// Whether a TEF receipt is printed: never, always, or after asking the operator.
    /// </summary>
    public enum PrintTefCouponOption
    {
        No = 0,
        Yes = 1,
        AskToPrint = 2
    }
}
