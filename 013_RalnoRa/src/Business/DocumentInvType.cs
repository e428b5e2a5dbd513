namespace RalnoRa.Business
{
    /// <summary>SAF-T invoice types (a document type's InvoiceType text is one of these names).</summary>
    public enum DocumentInvType
    {
        FT,
        FR,
        FS,
        NC,
        ND,
        VD,
        GT,
        GR,
        OR,
        NE
    }
}
