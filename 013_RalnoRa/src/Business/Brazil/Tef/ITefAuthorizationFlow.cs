namespace RalnoRa.Business.Brazil.Tef
{
    /// <summary>
    /// An authorized TEF transaction waiting to be confirmed (sale closed) or reversed (sale
    /// given up); each can be attempted once.
    /// </summary>
    public interface ITefAuthorizationFlow
    {
        TefFunctionResponse Confirm();
        TefFunctionResponse Reverse();
    }
}
