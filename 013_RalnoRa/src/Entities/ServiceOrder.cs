using System;
using System.Collections.ObjectModel;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A service order (repair or maintenance job; a row of ServiceOrder), numbered by series: the
    /// customer and the equipment brought in, its state and priority, who is responsible, the
    /// accessories left with it, the interventions and RMAs done under it and its lines.
    /// </summary>
    [DescriptionField("Designation")]
    [UniqueKeyId(new string[] { "Guid" })]
    public class ServiceOrder : ExtendableObject
    {
        public ServiceOrder()
        {
            Guid = Guid.NewGuid();
        }

        public Guid Guid { get; set; }

        [DisplayNameLocalized(2283)]
        public int SerieId { get; set; }

        [DisplayNameLocalized(1390)]
        public int Number { get; set; }

        /// <summary>"OS series/number", as the order is named in messages and mails.</summary>
        public string DocIdentifier => "OS " + SerieId + "/" + Number;

        public string Designation { get; set; }

        public ServiceOrderState Status { get; set; }

        /// <summary>The state key the order had when it was read, to log a state change on save.</summary>
        public string OriginalStatus { get; set; }

        public ServiceOrderStateHistory StateHistory { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime DeliveryForecast { get; set; }

        /// <summary>Who opened the order.</summary>
        public UserBE User { get; set; }

        public UserBE UserResponsible { get; set; }

        public Equipment Equipment { get; set; } = new Equipment();

        public bool FormatEquipment { get; set; }

        public bool BackupEquipment { get; set; }

        public string EquipmentPassword { get; set; }

        /// <summary>The customer as written on the order (a copy: the order keeps the data it was opened with).</summary>
        public Entity Entity { get; set; }

        public string EntityKeyId => Entity?.KeyId;

        public int EntityContractId { get; set; }

        public ServiceOrderPriority Priority { get; set; }

        public AssistanceType AssistanceType { get; set; }

        public string BreakdownDescription { get; set; }

        public int BreakdownResponsible { get; set; }

        public string TechnicalReport { get; set; }

        public string AdditionalObservations { get; set; }

        public bool Closed { get; set; }

        public bool Deleted { get; set; }

        public DateTime DeletedDate { get; set; }

        public ObservableCollection<Accessory> Accessories { get; set; } = new ObservableCollection<Accessory>();

        public ObservableCollection<Intervention> Interventions { get; set; } = new ObservableCollection<Intervention>();

        public ObservableCollection<RMA> RmaList { get; set; } = new ObservableCollection<RMA>();

        public ObservableCollection<ServiceOrderDetail> Details { get; set; } = new ObservableCollection<ServiceOrderDetail>();

        public override string ToString()
        {
            return DocIdentifier;
        }
    }

    /// <summary>
    /// A state a service order can be in (a row of ServiceOrderStates): whether entering it asks a
    /// reason or closes the order, and the SMS or e-mail the customer gets then.
    /// </summary>
    [DescriptionField("Description")]
    [UniqueKeyId(new string[] { "KeyId" })]
    [ClassTranslation(38750)]
    public class ServiceOrderState : SimpleObjectRow
    {
        protected override string TableName => "ServiceOrderStates";

        protected override string[] FieldList => new[] { "KeyId", "Description", "RequestReason", "CloseServiceOrder", "SendSmsToCustomer", "SendEmailToCustomer",
            "SMSText", "EmailLayoutGuid", "EmailLayoutHTMLGuid", "ClosePendingQuotes" };

        [DisplayNameLocalized(37415), ColumnWidth(75)]
        [BrowsableFlags(BrowsableFlagTypes.InListsAndQuicksearchesThenFormsAndFilters)]
        public string KeyId { get; set; }

        [DisplayNameLocalized(37416), ColumnWidth(200)]
        [BrowsableFlags(BrowsableFlagTypes.InListsAndQuicksearchesThenFormsAndFilters)]
        public string Description { get; set; }

        public bool RequestReason { get; set; }

        public bool CloseServiceOrder { get; set; }

        public bool SendSmsToCustomer { get; set; }

        public bool SendEmailToCustomer { get; set; }

        /// <summary>The SMS text with its fields as stored ([CUSTOMER_NAME]...).</summary>
        public string SMSText { get; set; }

        /// <summary>The SMS text as the user edits it (fields shown by their display names).</summary>
        public string SMSTextUser { get; set; }

        public Guid EmailLayoutGuid { get; set; }

        public Guid EmailLayoutHTMLGuid { get; set; }

        public bool ClosePendingQuotes { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }

    /// <summary>A service order priority (a row of ServiceOrderPriorities).</summary>
    [DescriptionField("Description")]
    [UniqueKeyId(new string[] { "KeyId" })]
    [ClassTranslation(38751)]
    public class ServiceOrderPriority : SimpleObjectRow
    {
        protected override string TableName => "ServiceOrderPriorities";

        protected override string[] FieldList => new[] { "KeyId", "Description" };

        [DisplayNameLocalized(37415), ColumnWidth(75)]
        [BrowsableFlags(BrowsableFlagTypes.InListsAndQuicksearchesThenFormsAndFilters)]
        public string KeyId { get; set; }

        [DisplayNameLocalized(37416), ColumnWidth(200)]
        [BrowsableFlags(BrowsableFlagTypes.InListsAndQuicksearchesThenFormsAndFilters)]
        public string Description { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }

    /// <summary>
    /// The data of a service order label (the sticker put on the equipment left for repair): its
    /// layouts are listed with the service order's.
    /// </summary>
    public class ServiceOrderLabel
    {
        public ServiceOrderLabel()
        {
        }

        public ServiceOrderLabel(ServiceOrder serviceOrder)
        {
            ServiceOrder = serviceOrder;
        }

        public ServiceOrder ServiceOrder { get; set; }

        public string DocIdentifier => ServiceOrder?.DocIdentifier;

        public string CustomerName => ServiceOrder?.Entity?.Name;

        public string Equipment => ServiceOrder?.Equipment?.Description;

        public DateTime CreationDate => ServiceOrder?.CreationDate ?? DateTime.MinValue;
    }

    /// <summary>
    /// A row of a simple table keyed by KeyId (SimpleObjectProvider): its fields are the
    /// properties of the same names.
    /// </summary>
    public abstract class SimpleObjectRow : ISimpleObject
    {
        protected abstract string TableName { get; }

        protected abstract string[] FieldList { get; }

        string ISimpleObject.TableName => TableName;

        string[] ISimpleObject.FieldList => FieldList;

        string[] ISimpleObject.PrimaryKeys => new[] { "KeyId" };

        void ISimpleObject.Fill(System.Data.DataRow dr)
        {
            foreach (string field in FieldList)
            {
                if (dr == null || dr.IsNull(field))
                    continue;
                var property = GetType().GetProperty(field);
                object value = dr[field];
                property.SetValue(this, property.PropertyType == typeof(Guid) ? (Guid.TryParse(value.ToString(), out Guid guid) ? guid : Guid.Empty)
                    : Convert.ChangeType(value, property.PropertyType));
            }
        }

        object ISimpleObject.GetValue(string field)
        {
            object value = GetType().GetProperty(field)?.GetValue(this);
            return value is Guid ? value.ToString() : value;
        }
    }
}
