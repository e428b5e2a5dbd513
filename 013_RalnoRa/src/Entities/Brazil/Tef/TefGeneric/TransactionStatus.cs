namespace RalnoRa.Entities.Brazil.TEF.TefGeneric
{
    /// <summary>
    /// Error and Cancelled both lead EndTransaction to send "0" instead of a confirmation. The
    /// values are persisted in the recovery file as numbers.
    /// </summary>
    public enum TransactionStatus
    {
        /// <summary>
        /// Status inicial
        /// </summary>
        Instantiated = 0,

        /// <summary>
        /// Concluída com sucesso
        /// </summary>
        Successful = 1,

        /// <summary>
        /// Erro retornado no S50, começar do começo
        /// </summary>
        Error = 2,

        /// <summary>
        /// Inicializada no gateway
        /// </summary>
        Initialized = 3,

        /// <summary>
        /// Concluído no gateway
        /// </summary>
        Ongoing = 4,

        /// <summary>
        /// Cancelada pelo usuário, necessário estornar no gateway
        /// </summary>
        Cancelled = 5,
    }
}
