namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// Brazilian fiscal document kinds, valued by their fiscal model number (mod), which is what
    /// the sales records store.
    /// </summary>
    public enum BRDocumentType
    {
        NFSe = 10,
        NFe = 55,
        CTe = 57,
        SAT = 59,
        NFCe = 65,
        NFE = NFe,
        NFCE = NFCe,
        DANFE = NFe,
        CFe = SAT,
        CFE_SAT = SAT
    }
}
