namespace RalnoRa.PosDevices
{
    /// <summary>A card terminal driver that can ask the terminal for the outcome of the last transaction.</summary>
    public interface ITransactionVerificationSupport
    {
        void VerifyLastTransaction();
    }
}
