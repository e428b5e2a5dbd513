namespace RalnoRa.Entities
{
    using RalnoRa.Utils;


    // =======================
    /// <summary>
	/// Conjunto de constantes que descreve o interface como o limite de credito para uma identidade 
    /// tem que ser verificado 
	/// </summary>
    // =======================
    public enum CreditLimitTypes
    {
        /// <summary>
        /// Display attributes take numeric text ids resolved elsewhere; each value pairs with its
        /// own id.
        /// </summary>
        [EnumDisplayName(36682)]
        /// <summary>
        /// Nao tem limite de Credito
        /// </summary>
        none = 0,
        
        [EnumDisplayName(36683)]
        /// <summary>
        /// Tem limite de credito so referente ao montante 
        /// </summary>        
        Amount = 1,
        
        [EnumDisplayName(36684)]
        /// <summary>
        /// Tem limite de credito referente ao numero de dias de vencimento das facturas
        /// </summary>
        DueDays = 2,   
     
        /// <summary>
        /// AmountAndDueDays requires both limits to apply, while AmountOrDueDays applies when
        /// either one does.
        /// </summary>
        [EnumDisplayName(36685)]
        /// <summary>
        /// Tem limite de credito referente ao numero de dias de vencimento 
        /// e montante em divida 
        /// </summary>
        AmountAndDueDays =3, 
        
        [EnumDisplayName(36686)]
        /// <summary>
        /// Tem limite de credito referente ao numero de dias de vencimento 
        /// ou montante em divida 
        /// </summary>
        AmountOrDueDays =4,
       
    }
}
