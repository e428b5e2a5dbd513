/*
 * Models orders as received and exposes them to the delivery side. AmOrder wraps a response with
 * status fields and a list of Order objects. Each Order has an AmTable, whose AmFamilyList roots a
 * tree of AmRelation nodes (families, items, complements, menus), and an ExtraInfo with customer
 * details. Order implements IDeliveryOrder by deriving id, mode, provider name and table kind from
 * these fields, and it builds the Entity and EntityAddress records. An order counts as cancelled
 * when one of its active flags has the key "Cancel".
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Xml.Serialization;
using RalnoRa.Business;

namespace RalnoRa.Entities.AirMenu
{


    /// <summary>
    /// These attributes let XmlSerializer read and write the four derived node types wherever an
    /// AmRelation is declared, including inside Childs.
    /// </summary>
    [XmlInclude(typeof(AmFamily))]
    [XmlInclude(typeof(AmItem))]
    [XmlInclude(typeof(AmComplementItem))]
    [XmlInclude(typeof(AmMenu))]
    public class AmRelation
    {
        private string _title;
        private string _menuRelation;
        /// <summary>
        /// Null until Add or the setter assigns it, except in AmRelationItemBase subclasses, whose
        /// constructor creates an empty list.
        /// </summary>
        private List<AmRelation> _child;

        public string Title
        {
            get
            {
                return _title;
            }

            set
            {
                _title = value;
            }
        }

        public string MenuRelation
        {
            get
            {
                return _menuRelation;
            }

            set
            {
                _menuRelation = value;
            }
        }

        public List<AmRelation> Childs
        {
            get
            {
                return _child;
            }

            set
            {
                _child = value;
            }
        }

        /// <summary>
        /// Creates the child list on first use, so plain AmRelation and AmFamily nodes need no list
        /// set beforehand.
        /// </summary>
        public void Add(AmRelation item)
        {
            if (_child == null)
            {
                _child = new List<AmRelation>();
            }
            _child.Add(item);
        }
    }

    /// <summary>
    /// Envelope for an orders response; its list starts empty.
    /// </summary>
    public class AmOrder
    {
        private string _action;
        private string _status;
        private int _statusCode;
        private int _errorCode;
        private string _errorName;
        private List<Order> _ordersList;

        public string Action
        {
            get
            {
                return _action;
            }

            set
            {
                _action = value;
            }
        }

        public string Status
        {
            get
            {
                return _status;
            }

            set
            {
                _status = value;
            }
        }

        public int StatusCode
        {
            get
            {
                return _statusCode;
            }

            set
            {
                _statusCode = value;
            }
        }

        public int ErrorCode
        {
            get
            {
                return _errorCode;
            }

            set
            {
                _errorCode = value;
            }
        }

        public string ErrorName
        {
            get
            {
                return _errorName;
            }

            set
            {
                _errorName = value;
            }
        }


        public List<Order> OrdersList
        {
            get
            {
                return _ordersList;
            }

            set
            {
                _ordersList = value;
            }
        }

        /// <summary>
        /// Returns false for a null or empty list; otherwise returns true if any order's IsCanceled
        /// returns true.
        /// </summary>
        public bool HasCancelations()
        {
            if (_ordersList != null)
            {
                return _ordersList.Exists(x => x.IsCanceled());
            }

            return false;
        }

        public AmOrder()
        {
            _ordersList = new List<Order>();
        }

        /// <summary>
        /// Throws NullReferenceException if OrdersList was set to null.
        /// </summary>
        public void AddOrder(Order order)
        {
            _ordersList.Add(order);
        }
    }

    /// <summary>
    /// Most derived properties dereference Table or ExtraInfo without a null check, so both must be
    /// set before those properties are read.
    /// </summary>
    public class Order : IDeliveryOrder
    {             
        public const string AIRMENU = "AirMenu";

        public string Title { get; set; }
        public string MenuRelation { get; set; }
        public AmTable Table { get; set; }
        public string UserName { get; set; }
        public int OrderId { get; set; }
        public int OrderCounter { get; set; }
        public string EmployeeId { get; set; }
        public DateTime OrderDate { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// Always equal to OrderDate. ExtraInfo.DeliveryDate is separate and is not read here.
        /// </summary>
        public DateTime DeliveryDate { get { return OrderDate; } }
        public ExtraInfo ExtraInfo { get; set; }
        public string PaymentMethod { get; set; }
        public List<ActiveFlags> activeFlags { get; set; }

        public bool IsCanceled()
        {
            if (activeFlags != null)
            {
                // Entries with null or empty keys are skipped. The match ignores case under the
                // current culture, so "cancel" also counts. A null list returns false.
                return activeFlags.Exists(x => !string.IsNullOrEmpty(x.key) && x.key.Equals("Cancel", StringComparison.CurrentCultureIgnoreCase));
            }

            return false;
        }

        // Identifier
        public string Id => OrderId.ToString();

        // Common "Mode" name
        public string DeliveryType => Title == "Menu" ? AirMenuMode.AirMenu.ToString() : AirMenuMode.Dralano.ToString();
        /// <summary>
        /// A blank provider name falls back to DeliveryType. For example, Title "Menu" with no
        /// provider name gives "AirMenu".
        /// </summary>
        public string DeliveryProviderName => string.IsNullOrWhiteSpace(ExtraInfo.AM_PROVIDER_NAME) ? DeliveryType : ExtraInfo.AM_PROVIDER_NAME;

        // On site order
        public bool OnSiteOrder => Table.Number>0
            && !Table.Name.Equals(AirMenuAPI.DralanoEnterpriseType.TakeAway.ToString())
            && !Table.Name.Equals(AirMenuAPI.DralanoEnterpriseType.Delivery.ToString())
            && !Table.Name.Equals(AirMenuAPI.DralanoEnterpriseType.Reservation.ToString());

        /// <summary>
        /// Compares Table.Name with the Reservation name exactly and case-sensitively. Unlike
        /// OnSiteOrder, it ignores Table.Number.
        /// </summary>
        public bool IsTableReservation => Table.Name.Equals(AirMenuAPI.DralanoEnterpriseType.Reservation.ToString());

        public string DeliveryExtenderId => AIRMENU;

        // Constructor
        public Order()
        {

        }

        // Common Entity
        public Entity GetEntity()
        {
            // Returns null when ExtraInfo is missing, so callers must check the result.
            Entity entity = null;
            if (ExtraInfo != null)
            {
                // Null text fields become empty strings, except KeyId and ContactEmail. State is
                // copied from City, DoorNumber 0 becomes "0", and DeliveryRegionId is fixed at 1.
                // The phones are shifted: ContactPhone takes MobilePhone1, and the entity's
                // MobilePhone1 takes MobilePhone2.
                entity = new Entity
                {
                    KeyId = ExtraInfo.KeyId,
                    Name = ExtraInfo.Name ?? String.Empty,
                    ContactEmail = ExtraInfo.Email,
                    Vat = ExtraInfo.Vat ?? String.Empty,
                    State = ExtraInfo.City ?? String.Empty,
                    City = ExtraInfo.City ?? String.Empty,
                    Address = ExtraInfo.Address ?? String.Empty,
                    PortNumber = ExtraInfo.DoorNumber.ToString(),
                    Neighborhood = ExtraInfo.Neighborhood ?? String.Empty,
                    PostalCode = ExtraInfo.PostalCode ?? String.Empty,
                    Country = ExtraInfo.Country ?? String.Empty,
                    Reference = ExtraInfo.ReferencePoint ?? String.Empty,
                    Obs = ExtraInfo.Obs ?? string.Empty,
                    ContactPhone = ExtraInfo.MobilePhone1 ?? String.Empty,
                    MobilePhone1 = ExtraInfo.MobilePhone2 ?? String.Empty,
                    DeliveryRegionId = 1
                };

                // When an Dralano order has no email, the user name is used as the contact email.
                if (DeliveryType == AirMenuMode.Dralano.ToString() && string.IsNullOrWhiteSpace(entity.ContactEmail))
                {
                    // This branch is reached only when Title is not "Menu", because DeliveryType
                    // is Dralano for any other title.
                    entity.ContactEmail = UserName;
                }

                // Marks the new entity as a customer type under key 0.
                entity.Types.Add(0, EntityTypes.NewCustomerEntityType());
            }
            return entity;
        }

        // Customer Address
        public EntityAddress GetAddress()
        {
            // Unlike GetEntity, which returns null, a missing ExtraInfo throws here.
            if(ExtraInfo == null)
            {
                throw new AirMenuException("ExtraInfo can not be null");
            }

            // Reads delivery configuration 1 on every call. Its IdAddressType is used as the
            // address type, and -1 is replaced by 99.
            DeliveryProvider dataProvider = new DeliveryProvider();
            DeliveryConfigBE config = dataProvider.DeliveryConfigSelect(1);

            return new EntityAddress
            {
                EntityKeyId = ExtraInfo.KeyId,
                Address = ExtraInfo.Address ?? String.Empty,
                PortNumber = ExtraInfo.DoorNumber.ToString(),
                Neighborhood = ExtraInfo.Neighborhood ?? String.Empty,
                Complement = ExtraInfo.complement ?? String.Empty,
                City = ExtraInfo.City ?? String.Empty,
                PostalCode = ExtraInfo.PostalCode ?? String.Empty,
                Reference = ExtraInfo.ReferencePoint ?? String.Empty,
                DeliveryRegionId = 1,
                AddressType = config.IdAddressType != -1 ? config.IdAddressType : 99
            };
        }
    }

    /// <summary>
    /// Flag attached to an order. Only key is read here, and it is compared with "Cancel".
    /// </summary>
    public class ActiveFlags
    {
        public string operatorEmail { get; set; }
        public int orderId { get; set; }
        public string key { get; set; }

    }

    /// <summary>
    /// Order subtype that adds a start time and a person count.
    /// </summary>
    public class ReservationOrder : Order
    {
        public DateTime StartDate { get; set; }
        public int PersonCount { get; set; }
    }

    /// <summary>
    /// Name decides the order kind: TakeAway, Delivery, Reservation, or anything else for an
    /// on-site table. AmFamilyList holds the roots of the item tree.
    /// </summary>
    public class AmTable
    {
        private string _name;
        private int _number;
        private List<AmRelation> _amFamilies;

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public int Number
        {
            get
            {
                return _number;
            }

            set
            {
                _number = value;
            }
        }

        public List<AmRelation> AmFamilyList
        {
            get
            {
                return _amFamilies;
            }

            set
            {
                _amFamilies = value;
            }
        }

        public AmTable()
        {
            _amFamilies = new List<AmRelation>();
        }

        /// <summary>
        /// The list always exists unless it was replaced by a null value. Passing a null familyList
        /// makes List.AddRange throw ArgumentNullException.
        /// </summary>
        public void AddRange(List<AmRelation> familyList)
        {
            _amFamilies.AddRange(familyList);
        }

        public void Add(AmRelation family)
        {
            _amFamilies.Add(family);
        }
    }

    public class AmFamily : AmRelation
    {

    }

    /// <summary>
    /// Base class for priced nodes. Count is decimal, so quantities may be fractional.
    /// </summary>
    public class AmRelationItemBase : AmRelation
    {
        private decimal _price;
        private decimal _count;
        private string _plu;
        private decimal _tax;
        public decimal Price
        {
            get
            {
                return _price;
            }

            set
            {
                _price = value;
            }
        }

        public decimal Count
        {
            get
            {
                return _count;
            }

            set
            {
                _count = value;
            }
        }

        public string Plu
        {
            get
            {
                return _plu;
            }

            set
            {
                _plu = value;
            }
        }

        public decimal Tax
        {
            get
            {
                return _tax;
            }

            set
            {
                _tax = value;
            }
        }

        /// <summary>
        /// Gives every priced node an empty Childs list, so its children can be enumerated without
        /// a null check.
        /// </summary>
        public AmRelationItemBase() : base() => Childs = new List<AmRelation>();
    }

    public class AmItem : AmRelationItemBase
    {
        private decimal _auxPrice;

        public decimal AuxPrice
        {
            get
            {
                return _auxPrice;
            }

            set
            {
                _auxPrice = value;
            }
        }

        /// <summary>
        /// A private auto-property used as storage for the public ExtraInfo list of untyped
        /// objects. The constructor fills it with an empty list.
        /// </summary>
        private List<Object>  _extraInfo{get;set;}
        public List<Object> ExtraInfo
        {
            get { return _extraInfo;}
            set { _extraInfo = value;}
        }

        public AmItem() : base()
        {
            this._extraInfo = new List<object>();
        }
    }

    public class AmComplementItem : AmRelationItemBase
    {

    }

    public class AmMenu : AmRelationItemBase
    {

    }

    /// <summary>
    /// Customer and delivery details read by Order. NotifyPOS defaults to an empty string rather
    /// than null.
    /// </summary>
    public class ExtraInfo
    {
        public string KeyId { get; set; }
        public string Name { get; set; }
        public string Vat { get; set; }
        public string Address { get; set; }
        public int DoorNumber { get; set; }
        public string complement { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string Neighborhood { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string ReferencePoint { get; set; }
        public string MobilePhone1 { get; set; }
        public string MobilePhone2 { get; set; }
        public string Payment { get; set; }
        public string Obs { get; set; }

        public string AM_PROVIDER_ORDER_ID { get; set; }

        public string AM_ORDER_TYPE { get; set; }

        public string AM_PROVIDER_NAME { get; set; }

        public string NotifyPOS { get; set; } = string.Empty;

        public DateTime DeliveryDate { get; set; }
        public int PersonCount { get; set; }

        public bool IssueBillingDocument { get; set; }
        public bool LockTable { get; set; }
        public bool DoNotUpdateTableDescription { get; set; }
        public bool IssueBillingDocumentPrintOnBackend { get; set; }

        /// <summary>
        /// Skips blank parts and a DoorNumber of 0 or less. For example, Address "Street",
        /// DoorNumber 12, complement "B", PostalCode "1000" and City "Town" give "Street, N. 12,
        /// B\n1000 - Town". With a blank Address, the result starts with ", N. 12".
        /// </summary>
        public string GetAddress()
        {
            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(this.Address))
            {
                sb.Append(this.Address);
            }

            if (this.DoorNumber > 0)
            {
                sb.Append(", N. " + this.DoorNumber.ToString());
            }

            if (!string.IsNullOrWhiteSpace(this.complement))
            {
                sb.Append(", " + this.complement);
            }

            if (!string.IsNullOrWhiteSpace(this.PostalCode))
            {
                sb.Append("\n" + this.PostalCode);
            }

            if (!string.IsNullOrWhiteSpace(this.City))
            {
                sb.Append(" - " + this.City);
            }

            return sb.ToString();
        }
    }
}
