namespace RalnoRa.PosDevices
{
    /// <summary>A card terminal driver whose terminal keeps accounting periods (opened and closed from the POS).</summary>
    public interface IAccountingPeriodSupport
    {
        void OpenAccountingPeriod();

        void CloseAccountingPeriod();
    }
}
