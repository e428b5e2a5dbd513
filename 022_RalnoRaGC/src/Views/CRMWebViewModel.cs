/*
 * Supplies the single-instance partner licence web view with the browser address to show. By
 * default it points at a base portal address. When the current CRM entity is set, the address gets
 * a query string with the entity's trimmed VAT number and an MD5 hash of that VAT followed by the
 * current local date. It then raises a change for Navigation.
 */
using System;
using System.Text;
using RalnoRa.Framework;
using RalnoRa.GC.Views.Widgets;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Business;
using RalnoRa.GC.Core.Model;

namespace RalnoRa.GC.Views
{
    public class CRMWebViewModel : ViewModelBase, ICRMView
    {
        private Entity _entity;
        private static string _url = "https://www.partner-portal.example/comunidade/partnerlic/gc.php";
        /// <summary>
        /// Before any entity is assigned, the navigation points at the bare base address with no
        /// query string.
        /// </summary>
        private BrowserNavigation _navigation = new BrowserNavigation() { Url = _url };


        #region Construtor
        public CRMWebViewModel()
        {
            AllowMultipleInstances = false;
            ViewId = "CRMWebView";
        }

        public override Type ModelType
        {
            get { return typeof(RalnoRa.License.LicenceData); }
        }

        public override string Title
        {
            get
            {
                return "Licenças Parceiro";
            }
        }

        public override Framework.MenuGroups Menu
        {
            get { return null; }
        }

        public BrowserNavigation Navigation
        {
            get
            {
                return _navigation;
            }
        }

        protected override bool CanExecute(RalnoRa.Framework.CommandParameter param)
        {
            return true;
        }
        #endregion

        #region ICrmView Membros
        public override PresenterBase BasePresenter
        {
            get { return null; }
        }

        public override object BaseModel
        {
            get { return null; }
        }

        Entity ICRMView.CurrentEntity
        {
            get { return _entity; }
            set
            {
                _entity = value;
                // A new navigation object replaces the old one. When the entity is null it stays
                // without a Url instead of falling back to the base address.
                _navigation = new BrowserNavigation();

                if (_entity != null)
                {
                    // The query has the form partner_nif=<vat>&hash=<MD5 of vat + yyyyMMdd>,
                    // hashed with ASCII encoding. The hash is worked out only when the entity is
                    // set, so it reflects the day of assignment.
                    string url = "partner_nif=" + _entity.Vat.Trim() + "&hash=" + Hash.GetHash(_entity.Vat.Trim() + DateTime.Now.Date.ToString("yyyyMMdd"), Hash.HashType.MD5, Encoding.ASCII);
                    _navigation.Url = _url + "?" + url;
                }

                // Navigation is a new object, so the change notification is what makes bound views
                // read and load the new address.
                RaisePropertyChanged("Navigation");
            }
        }

        bool ICRMView.CreateReportsMenu
        {
            get { return false; }
        }

        bool ICRMView.IsDefaultView
        {
            get { return true; }
        }

        bool ICRMView.Hide
        {
            get { return false; }
        }
        #endregion
    }

}
