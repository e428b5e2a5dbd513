using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A barcode mask: how a weight or price barcode is read; masks are tried by MaskOrder.
    /// </summary>
    public class BarcodeMaskBE
    {
        public int Id { get; set; }
        public int MaskOrder { get; set; }
    }
}
