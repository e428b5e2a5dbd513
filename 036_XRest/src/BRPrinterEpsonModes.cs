namespace XRest
{
    /// <summary>
    /// The fiscal data files the Epson fiscal printer's library writes from its memory (the
    /// dwAtoCotepe argument of EPSON_Obter_Dados_MF_MFD): the SINTEGRA file of the Nota Fiscal
    /// Paulista and the Cupom Mania file.
    /// </summary>
    public enum EPSONMode
    {
        SINTEGRA = 1,
        CUPOM_MANIA = 2
    }

    /// <summary>Whether a reduction Z ends or starts summer time (EPSON_RelatorioFiscal_RZEX).</summary>
    public enum EPSONHourSummer
    {
        NOT_APPLY = 0
    }
}
