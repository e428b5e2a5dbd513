/*
 * Edits CRM history entries through a CrmProvider, either for one customer or for all customers.
 * The constructor with a key, or any later assignment of CurrentCustomerKeyId, switches to
 * customer mode, and GetEntityList then queries that customer's history, falling back to all
 * history when the key is null or empty. Save and Delete report true when the provider call does
 * not throw and log any exception; Delete first requires the CRM edit delete permission.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.Presenter
{
    public class CrmEditPresenter : PresenterBase<CRM_HistoryBE>
    {
        private bool selectedCustomer;
        private string currentCustomerKeyId;
        private CrmProvider _provider = new CrmProvider();

        public CrmEditPresenter()
            : base()
        {
            this.selectedCustomer = false;
        }

        public CrmEditPresenter(string customerKeyId)
            : base()
        {
            this.selectedCustomer = true;
            this.currentCustomerKeyId = customerKeyId;
        }

        public string CurrentCustomerKeyId
        {
            get { return this.currentCustomerKeyId; }
            // Assigning even a null or empty key sets customer mode, but GetEntityList still
            // returns all history in that case.
            set
            {
                this.selectedCustomer = true;
                this.currentCustomerKeyId = value;
            }
        }

        public override List<CRM_HistoryBE> GetEntityList(bool LoadFullData = false)
        {
            if (this.selectedCustomer && !string.IsNullOrEmpty(this.currentCustomerKeyId))
            {
                return this._provider.GetAllCustomerHistoryTasks(this.currentCustomerKeyId);
            }

            return this._provider.GetAll();
        }

        public override bool Save(CRM_HistoryBE value, bool isNew)
        {
            try
            {
                this._provider.Save(value, isNew);
                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        /// <summary>
        /// A missing permission shows a warning and returns false before the provider is called.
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
                this._provider.Delete(value);
                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((CRM_HistoryBE)value, isNew);
        }

        /// <summary>
        /// Every call reloads from the provider; nothing is cached.
        /// </summary>
        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            return this.GetEntityList(LoadFullData);
        }

        public override bool Delete(object value)
        {
            return Delete(value as CRM_HistoryBE);
        }
    }
}
