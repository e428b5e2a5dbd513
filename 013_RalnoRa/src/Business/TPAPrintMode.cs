using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>The card terminal print modes by the names the payment flow uses (values of <see cref="TPAPrintOption"/>).</summary>
    public static class TPAPrintMode
    {
        public const TPAPrintOption Terminal = TPAPrintOption.TPA;
        public const TPAPrintOption Application = TPAPrintOption.XD;
        public const TPAPrintOption Disabled = TPAPrintOption.Disabled;
    }
}
