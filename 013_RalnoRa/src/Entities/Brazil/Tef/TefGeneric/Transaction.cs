using System;
using System.Text;

namespace RalnoRa.Entities.Brazil.TEF.TefGeneric
{
    /// <summary>
    /// One card or Pix operation with a TEF client (SiTef, Auttar), carried from its start to its
    /// confirmation: what is asked, the answers of the TEF server and the receipts to print.
    /// SessionDate and the counters must stay the same between the start and the end.
    /// </summary>
    public class Transaction
    {
        public Operation Operation { get; set; }

        public decimal Amount { get; set; }

        /// <summary>
        /// Número do documento, fatura, nota, etc
        /// </summary>
        public string InvoiceIdentification { get; set; }

        /// <summary>
        /// GUID do documento para gravar no banco de dados
        /// </summary>
        public string DocumentGuid { get; set; }

        /// <summary>
        /// Data da sessão TEF do Cliente
        /// </summary>
        public DateTime SessionDate { get; set; }

        /// <summary>
        /// Número de tentativas TEF da instalação
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// Fiscal coupon number sent to the TEF client (the installation's TEF counter).
        /// </summary>
        public int TefCounter { get; set; }

        /// <summary>
        /// Operator who started the transaction.
        /// </summary>
        public int UserId { get; set; }

        public string TefHouseName { get; set; }

        public TransactionStatus Status { get; set; }

        /// <summary>
        /// Resultado da operação
        /// </summary>
        public StringBuilder Result { get; set; }

        /// <summary>
        /// Código de autorização da operação
        /// </summary>
        public string TransactionApprovedCode { get; set; }

        /// <summary>
        /// Código NSU CTF
        /// </summary>
        public string NSUCTF { get; set; }

        public string TefNSU { get; set; }

        public string HostNSU { get; set; }

        /// <summary>
        /// Merchant (store) receipt.
        /// </summary>
        public string StoreCoupon { get; set; }

        /// <summary>
        /// Customer receipt.
        /// </summary>
        public string ClientCoupon { get; set; }

        /// <summary>
        /// Text of the first receipt block received during ResumeTransaction.
        /// </summary>
        public string Cupom { get; set; }

        /// <summary>
        /// Entregar a 2ª via ao cliente via impressora não-fiscal
        /// </summary>
        public string Cupom2Via { get; set; }

        /// <summary>
        /// Objeto com informações da próxima instrução
        /// </summary>
        public PendingTransactionData PendingData { get; set; }
    }
}
