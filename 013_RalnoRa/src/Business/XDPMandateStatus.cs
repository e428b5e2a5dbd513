using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>Direct debit mandate states by the names the debit rules use (values of DirectDebitStatus).</summary>
    public static class XDPMandateStatus
    {
        public const DirectDebitStatus Active = DirectDebitStatus.Active;
        public const DirectDebitStatus Inactive = DirectDebitStatus.Inactive;
        public const DirectDebitStatus Canceled = DirectDebitStatus.Canceled;
    }
}
