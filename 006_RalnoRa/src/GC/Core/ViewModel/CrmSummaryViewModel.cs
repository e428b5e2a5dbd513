/*
 * Holds the customer for the customer chart views and a document type that chooses the view's
 * title. It has no presenter, model or menu items. Customer changes are announced through the
 * static CustomerChanged event, which is shared by every instance, so listeners hear changes from
 * any instance. Without a document type, the default value selects the general title.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Representa a viewmodel dos graficos do cliente
    /// </summary>
	[ClassTranslation(37210)]
    public class CrmSummaryViewModel : ViewModelBase, ICRMView
    {
        #region Private Members
        private Entity _currentCustomer;
        #endregion

        #region Public Events
        /// <summary>
        /// Static, so it is shared by all instances. A subscriber stays referenced by the event
        /// until it unsubscribes.
        /// </summary>
        public static event EventHandler<EventArgs> CustomerChanged;

        /// <summary>
        /// Raises CustomerChanged, and does nothing when there are no subscribers.
        /// </summary>
        public static void OnCustomerChanged(object sender, EventArgs args)
        {
            if (CustomerChanged != null)
            {
                CustomerChanged(sender, args);
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// -1 cast to EDocumentType is the "show all" value. It matches neither Sales nor Purchase,
        /// so Title falls back to key 34677.
        /// </summary>
        private EDocumentType _docType = (EDocumentType)(-1);//indica que é para mostrar tudo
        /// <summary>
        /// Construtor por defeito
        /// </summary>
        public CrmSummaryViewModel()
        {
            this.AllowMultipleInstances = true;
            // The field is already null here, so this assignment raises no event.
            Customer = null;
        }

        /// <summary>
        /// O documento: Compra => account stament, venda => faturado
        /// </summary>
        /// <param name="docType"></param>
        public CrmSummaryViewModel(EDocumentType docType) : this()
        {
            // Chains to the parameterless constructor first, so AllowMultipleInstances is set
            // before the type is stored.
            _docType = docType;
            // For example, EDocumentType.Sales gives the ViewId "CrmSummaryViewModel_Sales".
            ViewId = "CrmSummaryViewModel_" + docType.ToString();
        }

        /// <summary>
        /// Cosntrutor por defeito que permite inicializar o cliente nas propriedades
        /// </summary>
        /// <param name="customer"></param>
        public CrmSummaryViewModel(Entity customer) : this(customer, false)
        {

        }

        /// <summary>
        /// Cosntrutor por defeito que permite inicializar o cliente nas propriedades
        /// </summary>
        /// <param name="_customer"></param>
        public CrmSummaryViewModel(Entity _customer, bool loadInCrm)
        {
            this.AllowMultipleInstances = true;
            // A non-null customer stores the value, raises Customer and fires CustomerChanged.
            Customer = _customer;
        }

        /// <summary>
        /// Cosntrutor por cópia
        /// </summary>
        /// <param name="vm"></param>
        public CrmSummaryViewModel(CrmSummaryViewModel vm)
        {
            this.AllowMultipleInstances = true;
            Customer = vm.Customer;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Indica se documento é compra/venda
        /// </summary>
        public EDocumentType DocType
        {
            get { return _docType; }
        }

        /// <summary>
        /// Encontra o cliente no presenter
        /// </summary>
        public Entity Customer
        {
            get { return _currentCustomer; }
            set
            {
                // Assigning null when a customer is set keeps the old customer but still fires
                // CustomerChanged.
                if (_currentCustomer != value)
                {
                    if (value != null)
                    {
                        _currentCustomer = value;
                        RaisePropertyChanged("Customer");
                    }
                    CrmSummaryViewModel.OnCustomerChanged(this, new EventArgs());
                }
            }
        }
        #endregion

        #region ViewModelBase Overrides
        public override Type ModelType
        {
            get
            {
                return typeof(ChartReport);
            }
        }

        public override string Title
        {
            get
            {
                if (_docType == EDocumentType.Sales)
                    return Language.Translate(38627);
                else if (_docType == EDocumentType.Purchase)
                    return Language.Translate(38628);
                else
                    return Language.Translate(34677);
            }
        }

        /// <summary>
        /// Returns a new empty MenuGroups on every read.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                return new MenuGroups();
            }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        public override PresenterBase BasePresenter
        {
            get
            {
                return null;
            }
        }

        public override object BaseModel
        {
            get
            {
                return null;
            }
        }

        #endregion
        #region Menu Events
        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }
        #endregion

        #region ICRMView Implementation
        /// <summary>
        /// Lets the CRM host set the customer, which fires CustomerChanged for chart listeners.
        /// </summary>
        Entity ICRMView.CurrentEntity
        {
            get
            {
                return this.Customer;
            }
            set
            {
                this.Customer = value;
            }
        }

        /// <summary>
        /// No reports menu for the chart view, unlike the sales view.
        /// </summary>
        bool ICRMView.CreateReportsMenu
        {
            get
            {
                return false;
            }
        }

        bool ICRMView.IsDefaultView
        {
            get
            {
                return true;
            }
        }

        bool ICRMView.Hide { get { return false; } }

        #endregion
    }
}
