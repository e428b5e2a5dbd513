namespace RalnoRa.PosDevices
{
    /// <summary>Which back office functions of the Cashlogy machine a user may see (per user, in the Cashlogy permissions setup).</summary>
    public class CashlogyPermissions
    {
        public bool ShowStatus { get; set; } = true;
        public bool ShowStatistics { get; set; } = true;
        public bool ShowLog { get; set; } = true;
        public bool ShowMaintenance { get; set; }
        public bool ShowAddChange { get; set; } = true;
        public bool ShowAddChange1Cent { get; set; } = true;
        public bool ShowGiveChange { get; set; } = true;
        public bool ShowWithdrawCash { get; set; }
        public bool ShowCollectStacker { get; set; }
        public bool ShowCompleteEmpty { get; set; }
        public bool ShowSetToZero { get; set; }
        public bool ShowCloseTill { get; set; } = true;
    }
}
