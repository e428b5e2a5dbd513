using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;

namespace RalnoRa.Data {
    /// <summary>
    /// performs all database operation related to sales documents and suspended sales documents
    /// </summary>
    public partial class SalesDocumentProvider {
        /// <summary>
        /// OLD VERSION NonFiscalData (INTERNAL USE)
        /// </summary>
        /// <param name="transaction"></param>

        /// <summary>
        /// OLD VERSION SaveSuspended (INTERNAL USE)
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="isNew"></param>

        /// <summary>
        /// OLD VERSION DeleteSuspendedTransaction (INTERNAL USE)
        /// </summary>
        /// <param name="documentGuid"></param>

        /// <summary>
        /// OLD VERSION DeleteHeaderExtraData (INTERNAL USE)
        /// </summary>
        /// <param name="documentGuid"></param>
        private void DeleteHeaderExtraData(Guid documentGuid) {
            DbParameter[] parameters = new DbParameter[1];
            parameters[0] = _currentDb.CreateParameter("@p_guid", documentGuid);
            string sqlQuery = "Delete from DocumentsHeadersExtraData where guid=@p_guid;";
            _currentDb.ExecuteCommand(sqlQuery, parameters);
        }

        /// <summary>
        /// OLD VERSION InsertHeaderExtraData (INTERNAL USE)
        /// </summary>
        /// <param name="document"></param>
        private void InsertHeaderExtraData(ItemTransactionDocument document) {
            if (document == null) {
                return;
            }
            // Null references are stored as an empty string for the entity and item keys and as 0
            // for the tax id, so the insert never passes null for these columns.
            DbParameter[] parameters = new DbParameter[9];
            parameters[0] = _currentDb.CreateParameter("@p_Guid", document.Guid);
            parameters[1] = _currentDb.CreateParameter("@p_InvoiceEntity", document.ExtraInfo.InvoiceEntity != null ? document.ExtraInfo.InvoiceEntity.KeyId : "");
            parameters[2] = _currentDb.CreateParameter("@p_InsuranceDedutibleItem", document.ExtraInfo.InsuranceDedutibleItem != null ? document.ExtraInfo.InsuranceDedutibleItem.KeyId : "");
            parameters[3] = _currentDb.CreateParameter("@p_InsuranceDeductibleTax", document.ExtraInfo.InsuranceDeductibleTax != null ? document.ExtraInfo.InsuranceDeductibleTax.Id : 0);
            parameters[4] = _currentDb.CreateParameter("@p_InsuranceDeductibleAmount", document.ExtraInfo.InsuranceDeductibleAmount);
            parameters[5] = _currentDb.CreateParameter("@p_InsuranceDeductibleNetAmount", document.ExtraInfo.InsuranceDeductibleNetAmount);
            parameters[6] = _currentDb.CreateParameter("@p_BusinessAccountId", document.ExtraInfo.BusinessAccountId);
            parameters[7] = _currentDb.CreateParameter("@p_Status", document.ExtraInfo.Status);
            parameters[8] = _currentDb.CreateParameter("@p_ServiceOrderGuid", document.ExtraInfo.ServiceOrderGuid);
            string sqlQuery = "insert into DocumentsHeadersExtraData(Guid, InvoiceEntity, InsuranceDedutibleItem, InsuranceDeductibleTax, InsuranceDeductibleAmount, InsuranceDeductibleNetAmount, BusinessAccountId, Status, ServiceOrderGuid) " +
                                      "Values (@p_Guid, @p_InvoiceEntity, @p_InsuranceDedutibleItem, @p_InsuranceDeductibleTax, @p_InsuranceDeductibleAmount, @p_InsuranceDeductibleNetAmount, @p_BusinessAccountId, @p_Status, @p_ServiceOrderGuid);";
            _currentDb.ExecuteCommand(sqlQuery, parameters);
        }

        /// <summary>
        /// OLD VERSION FillHeaderExtraData (INTERNAL USE)
        /// </summary>
        /// <param name="document"></param>
    }
}
