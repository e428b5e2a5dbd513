using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// When a voucher issued by an advanced discount can be used: after ActiveAfterNumberOfDays,
    /// until ExpiresAfterNumberOfDays.
    /// </summary>
    public class VoucherSettings
    {
        public int ActiveAfterNumberOfDays { get; set; }
        public int ExpiresAfterNumberOfDays { get; set; }
    }
}
