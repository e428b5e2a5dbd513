namespace XRest
{
    /// <summary>
    /// Where a table stands with the card payment service: nothing asked, its subtotal read, or the
    /// card blocked with the subtotal confirmed for payment.
    /// </summary>
    internal enum TorleDorTableState
    {
        None,
        Subtotal,
        BlockCardAndCheckSubtotal
    }
}
