using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Fornece metodos de acesso & manuseamento de documentos de venda
    /// </summary>
    public partial class SalesDocumentProvider
    {
        /// <summary>
        /// Método que permite corrigir o mapa statutory após a adição de novos códigos de iva.
        /// Exemplo: Para correr o mapa corretamente no novo codigo tem que alterar as linhas e cabeçalhos de documentos deixando os códigos de iva correctos.
        /// </summary>
        #region Certification Program
        /// <summary>
        /// Returns at most limit headers for one type and series. Active, cancelled, manual and
        /// DocumentsHeadersSub headers are all included, with the highest numbers first. Returns an
        /// empty list, never null, when nothing matches.
        /// </summary>
        #endregion Certification Program

        /// <summary>
        /// Retorna Data de criação da fatura anterior e da próxima
        /// </summary>
        /// <param name="document"></param>

        /// <summary>
        /// Remover o registo das contas corrente para a transação solicitada
        /// </summary>
        /// <param name="currentDocument"></param>
        public void DeleteLedger(Guid currentDocument)
        {
            try
            {
                BusinessAccountLedgerProvider _accountsLedgerProvider = new BusinessAccountLedgerProvider();
                _accountsLedgerProvider.DeleteByDocumentGuid(currentDocument);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// True when net sales in the current calendar quarter exceed StartupLimit. Credit notes
        /// (NC) are subtracted, so FT 1000 plus NC 200 counts as 800.
        /// </summary>

        /// <summary>
        /// The yearly limit is four times the quarterly StartupLimit. With no year filter, a single
        /// row means any year in the table is over, not only the current one.
        /// </summary>

        /// <summary>
        /// Net sales, with NC subtracted, for the calendar quarter that contains createDate.
        /// </summary>
    }
}
