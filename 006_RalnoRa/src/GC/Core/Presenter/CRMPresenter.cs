/*
 * Exposes customer CRM history, payments and receipt payment details to the view layer by
 * forwarding each call to a CrmProvider or ReceiptDocumentProvider created with the presenter. The
 * customer queries and Save log any exception and fall back to an empty list or false, so callers
 * never see provider failures from them. Delete first checks the current user's delete permission
 * for the CRM edit view and shows a warning instead of deleting when it is missing. The
 * object-typed overrides cast and delegate to the typed ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.Presenter
{
    public class CrmPresenter : PresenterBase<CRM_HistoryBE>
    {
        private CrmProvider _provider = new CrmProvider();
        private ReceiptDocumentProvider _providerReceiptDoc = new ReceiptDocumentProvider();

        /// <summary>
        /// Returns every history entry for the customer; if the provider throws, the error is
        /// logged and the initial empty list is returned.
        /// </summary>
        public List<CRM_HistoryBE> GetAllForCustomer(string customerKeyId)
        {
            List<CRM_HistoryBE> tasks = new List<CRM_HistoryBE>();

            try
            {
                tasks = _provider.GetAllCustomerHistoryTasks(customerKeyId);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return tasks;
        }

        /// <summary>
        /// Same as GetAllForCustomer but passes sqlFilter through to the provider unchanged; an
        /// exception also yields an empty list.
        /// </summary>
        public List<CRM_HistoryBE> GetFilteredForCustomer(string customerKeyId, string sqlFilter)
        {
            List<CRM_HistoryBE> tasks = new List<CRM_HistoryBE>();

            try
            {
                tasks = _provider.GetAllCustomerHistoryTasks(customerKeyId, sqlFilter);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return tasks;
        }

        public List<ReceiptDocument> GetPaymentsForCustomer(string customerKeyId)
        {
            List<ReceiptDocument> docs = new List<ReceiptDocument>();
            try
            {
                docs = _provider.GetAllPaymentsByCustomer(customerKeyId);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return docs;
        }

        /// <summary>
        /// Returns true whenever the provider call completes without throwing, and false when
        /// permission is denied or the delete throws.
        /// </summary>
        public override bool Delete(CRM_HistoryBE value)
        {
            if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(CrmEditViewModel).Name + ".delete"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41640), Language.Translate(41641));

                return false;
            }
            try
            {
                _provider.Delete(value);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public override bool Save(CRM_HistoryBE value, bool isNew)
        {
            try
            {
                _provider.Save(value, isNew);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// LoadFullData is ignored; the full list comes straight from the provider with no
        /// exception handling.
        /// </summary>
        public override List<CRM_HistoryBE> GetEntityList(bool LoadFullData = false)
        {
            return _provider.GetAll();
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((CRM_HistoryBE)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((CRM_HistoryBE)value);
        }

        /// <summary>
        /// Direct pass-through keyed by document type, series and number; exceptions are not caught
        /// here.
        /// </summary>
        public List<InvoicePaymentDetailsBE> GetReceiptPaymentsDetails(int type, int series, int number)
        {
            return _providerReceiptDoc.GetReceiptPaymentsDetails(type, series, number);
        }
    }
}
