using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.SAFT;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    public partial class SalesDocumentManager : DocumentManager, IDisposable
    {

        #region Events



        /// <summary>
        /// Atualizar os ids para o armazem principal a todas as linhas do documento
        /// </summary>

        /// <summary>
        /// Atualizar o vendedor para todas as linhas do documento
        /// </summary>

        /// <summary>
        /// Atualizar a data de referência de todas as linhas do documento
        /// </summary>


        /// <summary>
        /// Atualizar a data de referência da linha nova
        /// </summary>

        /// <summary>
        /// Atualizar daddos de stock histórico para todas as linhas do documento
        /// </summary>

        /// <summary>
        /// Atualizar os ids para o armazem destino a todas as linhas do documento
        /// </summary>

        /// <summary>
        /// Validar a data de referencia com as infos de stock
        /// </summary>
        private bool ValidateTaxPointDate()
        {
            // This starts at MaxValue, so a document with no normal ingoing lines checks against
            // the largest possible date.
            DateTime minTaxPointDate = DateTime.MaxValue;
            for (int i = 0; i < _document.Details.Count; i++)
            {
                // Only ingoing lines with normal stock behaviour count. The earliest such date
                // must not fall before an existing inventory.
                if (_document.Details[i].StockFlow == StockFlow.ingoing && _document.Details[i].StockBehavior == StockBehavior.Normal)
                {
                    if (_document.Details[i].TaxPointDate < minTaxPointDate)
                        minTaxPointDate = _document.Details[i].TaxPointDate;
                }
            }
            return ValidateTaxPointDate(minTaxPointDate);
        }

        /// <summary>
        /// Returns false when any inventory exists after the given date.
        /// </summary>
        public bool ValidateTaxPointDate(DateTime date)
        {
            ItemStockProvider provider = new ItemStockProvider(_context);
            return !provider.HasPosteriorInventories(date);
        }

        #endregion


        #region Properties


        #endregion

        /// <summary>
        /// Dispatch notify item stock
        /// </summary>
        /// <param name="e"></param>

        //devolver true sempre que exista um artigo igual com a flag taxOverProfit = true


        #region IDisposable Members

        /// <summary>
        /// References and event handlers are cleared so subscribers are released. The manager must
        /// not be used after this call.
        /// </summary>

        #endregion

        /// <summary>
        /// Ignored stock flow and passive stock behaviour never ask for batch or serial data,
        /// whatever the item's movement type.
        /// </summary>
        private bool CheckItemMovementType(ItemMovementType movType)
        {
            if (_document.TypeEntity.StockFlow == (int)StockFlowType.Ignore) // se movimento de stock é ignore não valida nada
                return false;

            if (_document.TypeEntity.StockBehaviour == (int)StockBehaviorType.Passive)
                return false;

            // EntryAndExit matches any active flow. Entry matches only ingoing documents and Exit
            // only outgoing ones.
            if (movType == ItemMovementType.EntryAndExit)
                return true;

            if (_document.TypeEntity.StockFlow == (int)StockFlowType.Ingoing && movType == ItemMovementType.Entry)
                return true;

            if (_document.TypeEntity.StockFlow == (int)StockFlowType.Outgoing && movType == ItemMovementType.Exit)
                return true;

            return false;
        }

        /// <summary>
        /// valida artigos que sao tratados por nº série e por defeito pede a informação ficando na variavel cancel do evento RequestItemSerialNumberInfo
        /// </summary>
        /// <param name="details">lista de detalhes</param>
        /// <param name="forceShow">força o pedido de informação com base no tipo de tratamento</param>
        /// <param name="validateAll">valida todos, para importações</param>
        /// <returns>resposta </returns>


        /// <summary>
        /// Validar se faltam nºs série por confirmar 
        /// </summary>
        /// <returns>resposta sucesso falso ou true</returns>


    }




    #region DocumentFieldSettings
    /*
        Estrutura serializável com as definições de configuração da grelha
        Tipo de documento
    */
    #endregion

    public class SimplifiedInvoiceLimitExceededException : Exception
    {
        public SimplifiedInvoiceLimitExceededException(string message)
            : base(message)
        {
            ;
        }
    }

    public class InvalidApplicationCertification : Exception
    {
        public InvalidApplicationCertification(string message)
            : base(message)
        {
            ;
        }
    }

}
