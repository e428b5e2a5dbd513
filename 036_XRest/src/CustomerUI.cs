/*
 * Holds widget fields and helpers for a Gtk window that edits one customer entity. Most fields are
 * widgets for the window's notebook pages, held beside the entity, data providers and the lists
 * behind its grids. Two static helpers place each row in a box at a running index, so rows appear
 * in the order the code builds them, whenever each was first packed. The constructor that takes a
 * key id first runs the constructor that takes only the parent window. It then writes the key into
 * the number entry and calls the key id handler itself, so loading relies on every widget already
 * existing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using Gdk;
using Gtk;
using GtkSharp;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Interfaces;
using RalnoRa.Business;
using MySqlConnector;
using Gtk;
using System.Xml.Serialization;

namespace XRest
{
    public partial class CustomerUI : Gtk.Window
    {
        /// <summary>
        /// Puts a row at position pos of its box (packing it first when it is not in the box yet,
        /// without expanding) and moves pos on, so rows keep the order they are built in.
        /// </summary>
        private static void PackChildAtPosition(Container container, Widget child, ref int pos)
        {
            // A child already inside this container is not packed a second time; it skips straight
            // to the reorder step below. A new child, or one whose parent is some other widget,
            // goes through the packing branch.
            if (child.Parent != container)
            {
                if (container is Box box)
                {
                    // Expand and fill are both false with no padding, so the row keeps its natural
                    // size along the box and any spare space is not handed to it.
                    box.PackStart(child, false, false, 0);
                }
                else
                {
                    // A container that is not a Box gets a plain Add. For these, the later reorder
                    // step does nothing, so their order is simply the order of the Add calls.
                    container.Add(child);
                }
            }
            // This runs for both newly packed and already packed children, so calling the helper
            // again on an existing row moves it back to pos rather than leaving it where it sat.
            // Example: rows A then B, built with pos starting at 0, land at positions 0 and 1, and
            // pos ends at 2.
            MoveChildToPosition(container, child, pos);
            // pos goes up by one per call even when the container is not a Box and nothing moved.
            // Callers that share one counter across several rows therefore stay in step.
            pos++;
        }

        /// <summary>
        /// Moves a packed child to the given position of its box.
        /// </summary>
        private static void MoveChildToPosition(Container container, Widget child, int position)
        {
            // Only a Box has an order of children to change here; for any other container the
            // method returns with no effect.
            if (container is Box box)
            {
                // The child has to be in this box already; PackChildAtPosition packs it before
                // calling, so that path always meets this.
                box.ReorderChild(child, position);
            }
        }

        #region Fields
        // Photo
        private Gtk.Image _photo;
        private Stream _photoStream;
        private String _photoPath;

        // Layout
        private Gtk.Fixed fix;
        private Gtk.VBox customersMainVBox;
        private Gtk.ScrolledWindow ScroolBarLarge;
        private NotebookXD notebook1;
        private Gtk.HBox customerMainHBox;
        private NotebookXD notebook6;
        private NotebookXD notebookExtra;
        private NotebookXD notebookDoc;
        private NotebookXD notebookCard;
        private NotebookXD notebookAddress;
        private NotebookXD notebookSocialMedia;
        private Gtk.HBox hbox3;
        private Gtk.VBox customersVBox;
        private Gtk.VBox addressVBox;
        private Gtk.Label labelNumber;
        private Gtk.Label labelName;
        private Gtk.Label labelAddress;
        private Gtk.Label labelPostalCode;
        private Gtk.Label labelPortNumber;
        private Gtk.Label labelComplement;
        private Gtk.Label labelReference;
        private Gtk.Label labelDeliveryTax;
        private Gtk.Label labelState;
        private Gtk.Label labelMunicipalCode;
        private Gtk.Label labelNeighborhood;
        private Gtk.Label labelCountry;
        private Gtk.Label labelNif;
        private Gtk.Label labelBirthDate;
        private Gtk.Label labelPhone1;
        private Gtk.Label labelPhone2;
        private Gtk.Label labelFax1;
        private Gtk.Label labelFax2;
        private Gtk.Label labelMobilePhone1;
        private Gtk.Label labelMobilePhone2;
        private Gtk.Label labelEmail1;
        private Gtk.Label labelEmail2;
        private Gtk.Label labelCreationDate;
        private Gtk.Label labelWebSite;
        private Gtk.Label labelFaceBook;
        private Gtk.Label labelLinkedIn;
        private Gtk.Label labelSkype;
        private EntryXD entryWebSite;
        private EntryXD entryFaceBook;
        private EntryXD entryLinkedIn;
        private EntryXD entrySkype;
        private XDctrButtonWT webSiteBt;
        private XDctrButtonWT facebookBt;
        private XDctrButtonWT linkedInBt;
        private XDctrButtonWT contactEmailBt;
        private XDctrButtonWT coordinatesBt;
        private Gtk.HBox hb1;
        private Gtk.HBox hb2;
        private Gtk.HBox hb3;
        private EntryXD entryNumber;
        private Gtk.ComboBox cbEntitiesTypes;
        private EntryXD entryEntityTypes;
        private XDctrButtonWT leftSwitch;
        private XDctrButtonWT rightSwitch;
        private XDctrButtonWT btSearch;
        private EntryXD entryName;
        private Gtk.ScrolledWindow GtkScrolledWindow;
        private EntryXD entryAddress;
        private EntryXD entryAddress2;
        private EntryXD entryPortNumber;
        private EntryXD entryComplement;
        private EntryXD entryReference;
        private EntryXD entryDeliveryTax;
        private EntryXD entryPostalCode;
        private EntryXD entryState;
        private EntryXD entryCity;
        private Gtk.ComboBox cbMunicipalCode;
        private Gtk.HBox hbMunicipalCode;
        private Gtk.HBox hbState;
        private Gtk.HBox hbNif;
        private Gtk.ComboBox cbState;
        private EntryXD entryNeighborhood;
        private Gtk.ComboBox cbCountry;
        private Gtk.ComboBox cbComboRegion;
        private EntryXD entryNif;
        private XDctrButtonWT loadBrazilDataButton;
        private XDctrButtonWT loadPortugalDataButton;
        private HollyLibrary.HDateEdit comboBirthDate;
        private EntryXD entryPhone1;
        private EntryXD entryPhone2;
        private EntryXD entryFax1;
        private EntryXD entryFax2;
        private EntryXD entryMobilePhone1;
        private EntryXD entryMobilePhone2;
        private EntryXD entryEmail1;
        private EntryXD entryEmail2;
        private XDctrDateCalendarWT comboCreationDate;
        private Gtk.VBox vbox5;
        private Gtk.VBox vbox6;
        private NotebookXD notebook7;
        private Gtk.HBox hbox4;
        private Gtk.HBox hbox5;
        private Gtk.VBox otherInformationVBox;
        private Gtk.VBox webSocialMedia;
        private Gtk.Label labelNib;
        private Gtk.Label labelLastPurchase;
        private Gtk.Label labelBalance;
        private Gtk.Label labelPoints;
        private Gtk.Label labelDiscount;
        private Gtk.Label labelPassword;
        private Gtk.Label labelObservations;
        private Gtk.Label labelContactName;
        private Gtk.Label labelContactPhone;
        private Gtk.Label labelContactEmail;
        private Gtk.VBox vbox7;
        private Gtk.VBox configurationsVBox;
        private EntryXD entryNib;
        private EntryXD entryLastPurchase;
        private EntryXD entryBalance;
        private EntryXD entryPoints;
        private EntryXD entryDiscount;
        private EntryXD entryPassword;
        private Gtk.ScrolledWindow GtkScrolledWindow1;
        private Gtk.TextView textViewObservations;
        private EntryXD entryContactName;
        private EntryXD entryContactPhone;
        private EntryXD entryContactEmail;
        private Gtk.Label labelInsurance;
        private EntryXD entryInsurance;
        private Gtk.Label labelLatitude;
        private Gtk.Label labelLongitude;
        private XDctrButtonWT btExtract;
        private XDctrButtonWT btQeroSubscriberClient;
        private EntryXD entryLatitude;
        private EntryXD entryLongitude;
        private Gtk.CheckButton chkIsResource;
        private Gtk.CheckButton chkInactive;
        private EntryXD entryCustomerCardExpirationDate;
        private EntryXD entryCardDaysLeft;
        private Gtk.Label lbCustomerCardExpirationDate;
        private Gtk.Label lbCustomerCardNumber;
        private EntryXD entryCustomerCardNumber;
        private Gtk.Entry entryCustomerCardBalance;
        private Gtk.Label lbCardBalance;
        private NotebookXD notebook3;
        private Gtk.VBox vboxCustomerCard;
        private Gtk.HBox hboxCustomerCard;
        private Gtk.Label labelCustomerCard;
        private EntryXD entryCustomerCard;
        private Gtk.VBox mainCustomerContactsVBox;
        private Gtk.HBox hboxGridContacts;
        private Gtk.HSeparator hseparator1;
        private Gtk.HBox hContactButtonbox2;
        private XDctrButtonWT btAddContact;
        private XDctrButtonWT btRemoveContact;
        private XDctrButtonWT btSaveContact;
        private XDctrButtonWT btnPostalCode;
        private Gtk.HSeparator hseparator2;
        private Gtk.HBox hboxCustomerContacts;
        private Gtk.HBox hbox15;
        private Gtk.VBox customerContactsVBox;
        private SensitiveDataMultiSelection _customerContactsSentitiveDataMultiSelection;
        private Gtk.Label labelCustomerContactTitle;
        private Gtk.Label labelCustomerContactName;
        private Gtk.Label labelCustomerContactAddress;
        private Gtk.Label labelCustomerContactPostalCode;
        private Gtk.Label labelCustomerContactState;
        private Gtk.Label labelCustomerContactBirthDate;
        private Gtk.Label labelCustomerContactPosition;
        private EntryXD entryCustomerContactTitle;
        private Gtk.Label labelCustomerContactGender;
        private Gtk.ComboBox cbCustomerContactGender;
        private EntryXD entryCustomerContactName;
        private EntryXD entryCustomerContactAddress;
        private EntryXD entryCustomerContactPostalCode;
        private EntryXD entryCustomerContactState;
        private Gtk.Label labelCustomerContactSkype;
        private Gtk.Label labelCustomerContactFacebook;
        private Gtk.Label labelCustomerContactLinkedIn;
        private EntryXD entryCustomerContactSkype;
        private EntryXD entryCustomerContactFacebook;
        private EntryXD entryContactContactLinkedIn;
        private HollyLibrary.HDateEdit comboCustomerContactBirthDate;
        private EntryXD entryCustomerContactPosition;
        private Gtk.Label labelCustomerContactTel1;
        private EntryXD entryCustomerContactMobilePhone1;
        private EntryXD entryCustomerContactMobilePhone2;
        private EntryXD entryCustomerContactMobilePhone3;
        private Gtk.Label labelCustomerContactEmail;
        private EntryXD entryCustomerContactEmail1;
        private EntryXD entryCustomerContactEmail2;
        private EntryXD entryCustomerContactEmail3;
        private Gtk.Label labelCustomerContactObs;
        private Gtk.ScrolledWindow GtkScrolledWindow2;
        private Gtk.TextView textviewCustomerContactObs;
        private Gtk.VBox mainEntityAddressVBox;
        private Gtk.HBox hboxGridEntityAddress;
        private Gtk.HBox hEntityAddressButtonbox2;
        private Gtk.HSeparator hseparator7;
        private XDctrButtonWT btAddEntityAddress;
        private XDctrButtonWT btRemoveEntityAddress;
        private XDctrButtonWT btSaveEntityAddress;
        private XDctrButtonWT btAddEntityAddressDeliveryRegion;
        private XDctrButtonWT btAddEntityAddressType;
        private XDctrButtonWT btnEntityAddressPostalCode;
        private Gtk.HSeparator hseparator8;
        private Gtk.HBox hboxEntityAddresses;
        private Gtk.HBox hbox16;
        private Gtk.HBox hboxEntityAddressCity;
        private Gtk.HBox hboxEntityAddressState;
        private Gtk.VBox entityAddressesVBox;
        private Gtk.Label labelEntityAddressType;
        private Gtk.Label labelEntityAddress1;
        private Gtk.Label labelEntityAddressPostalCode;
        private Gtk.Label labelEntityAddressCity;
        private Gtk.Label labelEntityAddressCountry;
        private Gtk.Label labelEntityAddressState;
        private Gtk.Label labelEntityAddressCoordinates;
        private Gtk.Label labelEntityAddressNeighborhood;
        private Gtk.Label labelEntityAddressPortNumber;
        private Gtk.Label labelEntityAddressComplement;
        private Gtk.Label labelEntityAddressDeliveryRegion;
        private Gtk.Label labelEntityAddressReference;
        private EntryXD entryEntityAddress1;
        private EntryXD entryEntityAddress2;
        private EntryXD entryEntityAddressPostalCode;
        private EntryXD entryEntityAddressLatitude;
        private EntryXD entryEntityAddressLongitude;
        private EntryXD entryEntityAddressNeighborhood;
        private EntryXD entryEntityAddressPortNumber;
        private EntryXD entryEntityAddressComplement;
        private EntryXD entryEntityAddressReference;
        private EntryXD entryEntityAddressCity;
        private EntryXD entryEntityAddressState;
        private Gtk.ComboBox cbEntityAddressType;
        private Gtk.ComboBox cbEntityAddressCity;
        private Gtk.ComboBox cbEntityAddressState;
        private Gtk.ComboBox cbEntityAddressCountry;
        private Gtk.ComboBox cbEntityAddressDeliveryRegion;
        private Gtk.CheckButton checkButtonEntityAddressDefaultShipmentAddress;
        private XDctrButtonWT btAddTask;
        private EntryXD entryTaskName;
        private Gtk.VBox mainCRMVBox;
        private Gtk.HBox hboxGridHistory;
        private Gtk.VBox vboxHistory;
        private Gtk.HSeparator hseparator5;
        private Gtk.HBox crmButtonHBox;
        private XDctrButtonWT btAddHistory;
        private XDctrButtonWT btRemoveHistory;
        private XDctrButtonWT btSaveHistory;
        private Gtk.HSeparator hseparator6;
        private Gtk.Label labelHistoryTask;
        private Gtk.Label labelHistoryDate;
        private Gtk.Label labelHistoryUser;
        private Gtk.ComboBox comboHistoryTask;
        private EntryXD entryHistoryDate;
        private XDctrDateCalendarWT CalendarHistory;
        private Gtk.ComboBox comboHistoryUser;
        private Gtk.Label labelHistoryObs;
        private Gtk.ScrolledWindow GtkScrolledWindow3;
        private Gtk.TextView textviewHistoryObs;
        private Gtk.Label lblTax;
        private Gtk.HBox mainButttonBox;
        private XDctrButtonWT btDelete;
        private XDctrButtonWT btClose;
        private XDctrButtonWT btSave;
        private XDctrButtonWT btChangeNumber;


        // Customer Info
        private RalnoRa.Entities.Entity customer;
        private Gtk.Window parentWindow;

        XConfigBE _xconfig;
        private object currentFocusedObject;
        XDctrButtonWT keyboardButton;
        XDctrButtonWT exportButton;
        XDctrButtonWT sensitiveDataButton;
        XDctrButtonWT sensitiveDataViewButton;

        private Dictionary<string, string> countryList;

        /// <summary>
        /// Contacts, entity addresses, CRM tasks and CRM history each use the same set of three
        /// fields: a list of records, a DataGridList typed to the same record class, and a single
        /// field of that record type. Changing a record class means keeping all three in step.
        /// </summary>
        List<EntityContactsBE> listOfCustomersContacts;
        DataGridList<EntityContactsBE> dataGridCustomers;
        EntityContactsBE CustomerContact;

        /// <summary>
        /// Entity addresses also keep a separate list of AddressType values beside the usual list,
        /// grid and single-record fields.
        /// </summary>
        List<EntityAddress> listOfEntityAddress;
        List<AddressType> addressesTypesFromEntityAddress;
        DataGridList<EntityAddress> dataGridEntityAddress;
        EntityAddress CurrentEntityAddress;

        DataGridList<CRM_TaskBE> dataGridTasks;
        List<CRM_TaskBE> listCustomerTasks;
        CRM_TaskBE customerTask;

        DataGridList<CRM_HistoryBE> dataGridCustomerHistory;
        List<CRM_HistoryBE> listCustomerHistory;
        CRM_HistoryBE customerHistory;

        /// <summary>
        /// Fields from here down are declared without an access modifier, which in C# makes them
        /// private, the same as the explicitly private fields above.
        /// </summary>
        Gtk.ComboBox cmbTax;
        Gtk.CheckButton cbHoldingTax;
        EntryXD entryHoldingTaxAmount;
        Gtk.Label labelHoldingTaxType;
        Gtk.ComboBox cbxHoldingTaxType;
        Gtk.Label labelFeapBroker;
        ComboBoxXD cbFeapBroker;
        Gtk.Label labelCashRegime;
        Gtk.ComboBox cbxCashRegime;
        Gtk.CheckButton cbAlertMessage;
        Gtk.CheckButton cbForbiddenDocuments;
        Gtk.CheckButton cbEInvoicing;
        Gtk.HBox hbSendNFe;
        Gtk.CheckButton cbSendNFe;
        Gtk.Label labelRegionId;
        Gtk.ComboBox cbxRegionId;
        Gtk.Label labelPriceLine;
        Gtk.ComboBox cbxPriceLine;
        List<PaymentModeBE> paymentModeList;
        Gtk.Label labelPaymentType;
        Gtk.ComboBox cbxPaymentType;
        Gtk.Label lbSalesMan;
        EntryXD txSalesMan;
        Gtk.ComboBox cbSalesMan;
        Gtk.Label lblGender;
        Gtk.ComboBox cmbGender;
        Gtk.Label lbCarrierDescription;
        EntryXD entryCarrierDescription;
        Gtk.Label lbIdentificationNumber;
        EntryXD entryIdentificationNumber;
        Gtk.Label labelIdentificationNumberInd;
        Gtk.ComboBox cbIdentificationNumberInd;
        Gtk.HBox hbIdentificationNumberInd;
        EntryXD _entryLimitCredit;
        EntryXD _entryDaysLimit;
        EntryXD _entryLimitAlert;
        Gtk.ComboBox _cbCreditLimitTypes;
        string extractFileName;
        string liquidationWarningFileName;


        Gtk.Window spinWin;
        Gtk.Label spinWinLabel;

        List<RalnoRa.Entities.EntityTypes> entitiesTypes;
        /// <summary>
        /// Keyed by int, so each key holds at most one entity type. A second entry under the same
        /// key cannot sit beside the first.
        /// </summary>
        Dictionary<int, RalnoRa.Entities.EntityTypes> _selectedEntityTypes;

        /// <summary>
        /// A price table manager kept together with the list of price tables it works with.
        /// </summary>
        private PriceTableManager _priceTableManager;
        List<PriceTable> _priceTableList;
        EntityProvider _entityProvider;
        /// <summary>
        /// readonly means this provider can only be assigned in a constructor or field initializer.
        /// It cannot be swapped for another instance later in the window's life.
        /// </summary>
        private readonly EntityAddressProvider _entityAddressProvider;
        /// <summary>
        /// Wrapped in Lazy, so the ledger provider is not created until the first read of Value.
        /// Later reads return that same instance.
        /// </summary>
        private Lazy<EntityPointsLedgerProvider> _pointsLedgerProvider;

        private List<Node> _feapBrokers;

        /// <summary>
        /// Each string key pairs one SensitiveDataWT with a list of widgets, so one key can cover
        /// several widgets at once rather than just one.
        /// </summary>
        private Dictionary<string, Tuple<SensitiveDataWT, List<Widget>>> _sensitiveEntityDataDictionary;
        /// <summary>
        /// Unlike the entity dictionary above, each key here maps to exactly one widget, with no
        /// SensitiveDataWT attached.
        /// </summary>
        private Dictionary<string, Widget> _sensitiveCustomerContactDataDictionary;

        /// <summary>
        /// Starts false, so nothing is marked for clearing until code sets this flag.
        /// </summary>
        private bool _clearSentiveData = false;
        private NotebookXD _gdprNotebook;
        private VBox _gdprVBox;

        UserBE _currentUser;

        // flag that indicates how many tries when sending emails errors occurs
        private const int emailMaxTries = 30;

        /// <summary>
        /// Holds ComboRegionStruct values. Being a plain, non-readonly field, it can be replaced
        /// with a new list at any time.
        /// </summary>
        List<ComboRegionStruct> _comboRegions;

        /// <summary>
        /// readonly fixes the list reference after construction. Items can still be added to or
        /// removed from the list, but the field cannot point at a different list.
        /// </summary>
        private readonly List<CreditLimitTypes> _creditLimitTypes;

        #endregion
        #region Events

        /// <summary>
        /// Public, so code outside this window subscribes here. The event is null until a handler
        /// is attached, so raising it needs a null check.
        /// </summary>
        public event FinishEventHandler editionDoneEvent;

        #endregion

        /// <summary>
        /// Starts false, so the window begins with this flag off until code sets it.
        /// </summary>
        bool _sensitiveDataIsVisible = false;

        /// <summary>
        /// Chains to the single-argument constructor first, so every widget, entryNumber included,
        /// exists before the body runs.
        /// </summary>
        public CustomerUI (Gtk.Window parent, string customerKeyId) : this (parent)
        {
            // The key id is written into the number entry as text, with no parsing or checking at
            // this point.
            entryNumber.Text = customerKeyId;
            // The handler is called directly with a null sender and null arguments. Any change
            // that makes OnKeyIDTextInsert read either parameter would break this path.
            this.OnKeyIDTextInsert (null, null);
        }

    }
}
