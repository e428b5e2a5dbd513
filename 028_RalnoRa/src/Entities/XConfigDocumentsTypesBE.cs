/*
 * Holds one document-type configuration record as get/set properties whose attributes set
 * localized captions, grid column widths and visibility. Nearly every property only stores a value
 * in its backing field. Nature is the exception: it is computed on each read from
 * GlobalVars.GlobalListDocumentTypes2, using DocumentType as the index and InvoiceType as the
 * nature key. The private CheckPermission overloads all end in the group-id version, which checks
 * _groups. Clone returns a shallow copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using RalnoRa.Utils;
using RalnoRa.Framework;

namespace RalnoRa.Entities
{
    [ClassTranslation(30977)]
    [UniqueKeyId(new string[] {"KeyId"})]
    public partial class XConfigDocumentsTypesBE
    {
        // _isValued starts true, so a new instance reports IsValued as true until it is set
        // otherwise.
        private bool _isValued = true;
        private int _id;

        #region System atributes - Do NOT change ANY of the names or types of the members of this class since this are used by reflection
        private string _keyId;
        private int _entityType;
        private string _description;
        private int _checkingAccountFlow;
        private int _stockFlow;
        private int _documentType;
        private int _cashierFlow;
        private string _invoiceType;
        private int _printSystemType;
        private bool _certificationPT;
        private decimal _limitValue;
        private decimal _nifLimit;
        private decimal _fullInfoLimit;
        private DateTime _syncStamp;
        // Both request modes start at ExtraInfoRequestType.Document, whatever the enum's default
        // member is, until they are assigned.
        private ExtraInfoRequestType _serialNumbersRequest = ExtraInfoRequestType.Document;
        private ExtraInfoRequestType _batchesRequest = ExtraInfoRequestType.Document;
        private bool _globalDocument;
        private bool _keep;
        private bool _keepPDF;
        private int _instances;
        private string _reportLayout;
        private string _htmlLayout;
        private bool _isTaxIncluded;
        private bool _sendEmail;
        private int _stockBehaviour;
        private int _defaultEntityType;
        private int _voucherExpirationDays;
        private int _voucherDeductibleAfter;
        private bool _extraTableRequired;
        private bool _printSortByItemgroup;
        private bool _inactive;
        private bool _isAdvancement;
        private bool _mandatoryExtraReference;

        // _groups stays null unless it is assigned, and CheckPermission treats null as no
        // restriction, so every group passes.
        private List<UserGroupBE> _groups = null;
        #endregion


        // _moveSetting sits outside the reflection region. MoveSetting exposes it as a raw int,
        // and the EnumCellTemplate attribute on that property ties it to DocMoveSetting.
        private int _moveSetting;

        public XConfigDocumentsTypesBE()
        {
            // SyncStamp starts as the local time of construction until it is assigned, and a copy
            // made by Clone keeps the same stamp.
            _syncStamp = DateTime.Now;
        }


        #region System properties - Do NOT change the getters/setters since this are used by reflection

        [DisplayNameLocalized(31660), ColumnWidth(50), BrowsableFlags(BrowsableFlagTypes.InGrids | BrowsableFlagTypes.InLists)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DisplayNameLocalized(31804)]
        public int EntityType
        {
            get { return _entityType; }
            set { _entityType = value; }
        }
        [DisplayNameLocalized(31661), ColumnWidth(200), BrowsableFlags(BrowsableFlagTypes.InGrids | BrowsableFlagTypes.InLists)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [DisplayNameLocalized(31790)]
        public int CheckingAccountFlow
        {
            get { return _checkingAccountFlow; }
            set { _checkingAccountFlow = value; }
        }

        [DisplayNameLocalized(31791)]
        public int StockFlow
        {
            get { return _stockFlow; }
            set { _stockFlow = value; }
        }

        // KeyId is the property named by string in the class-level UniqueKeyId attribute, so
        // renaming it would break that reference.
        [DisplayNameLocalized(31662), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public string KeyId
        {
            get { return _keyId; }
            set { _keyId = value; }
        }

        // Nature uses this value as the index into GlobalVars.GlobalListDocumentTypes2.
        [DisplayNameLocalized(31792)]
        public int DocumentType
        {
            get { return _documentType; }
            set { _documentType = value; }
        }

        [DisplayNameLocalized(31793)]
        public int CashierFlow
        {
            get { return _cashierFlow; }
            set { _cashierFlow = value; }
        }

        [DisplayNameLocalized(31794)]
        public string InvoiceType
        {
            get { return _invoiceType; }
            set { _invoiceType = value; }
        }

        [Browsable(false)]
        public int PrintSystemType
        {
            get { return _printSystemType; }
            set { _printSystemType = value; }
        }

        [Browsable(false)]
        public bool CertificationPT
        {
            get { return _certificationPT; }
            set { _certificationPT = value; }
        }

        [DisplayNameLocalized(31795)]
        public decimal LimitValue
        {
            get { return _limitValue; }
            set { _limitValue = value; }
        }

        [DisplayNameLocalized(31796)]
        public decimal NifLimit
        {
            get { return _nifLimit; }
            set { _nifLimit = value; }
        }

        [DisplayNameLocalized(31797)]
        public decimal FullInfoLimit
        {
            get { return _fullInfoLimit; }
            set { _fullInfoLimit = value; }
        }

        // Hidden from property grids. Its only value in this class comes from the constructor's
        // clock read.
        [Browsable(false)]
        public DateTime SyncStamp
        {
            get { return _syncStamp; }
            set { _syncStamp = value; }
        }

        [DisplayNameLocalized(31798)]
        public bool GlobalDocument
        {
            get { return _globalDocument; }
            set { _globalDocument = value; }
        }

        [Browsable(false)]
        public bool Keep
        {
            get { return _keep; }
            set { _keep = value; }
        }

        [DisplayNameLocalized(31799)]
        public bool KeepPDF
        {
            get { return _keepPDF; }
            set { _keepPDF = value; }
        }

        [DisplayNameLocalized(31800)]
        public int Instances
        {
            get { return _instances; }
            set { _instances = value; }
        }

        [Browsable(false)]
        public string ReportLayout
        {
            get { return _reportLayout; }
            set { _reportLayout = value; }
        }
        
        [Browsable(false)]
        public string HtmlLayout
        {
            get { return _htmlLayout; }
            set { _htmlLayout = value; }
        }

        [DisplayNameLocalized(31801)]
        public bool IsTaxIncluded
        {
            get { return _isTaxIncluded; }
            set { _isTaxIncluded = value; }
        }

        [DisplayNameLocalized(31802)]
        public bool SendEmail
        {
            get { return _sendEmail; }
            set { _sendEmail = value; }
        }
        //This variable is not in the database
        [DisplayNameLocalized(31803)]
        public string Nature
        {
            get
            {
                // Any failure in the lookup is swallowed and yields an empty string. This covers a
                // null global list, a DocumentType with no entry, and a null DocumentNatures.
                try
                {
                    // Takes the first nature whose KeyId equals _invoiceType. For example,
                    // DocumentType 2 with InvoiceType "X" returns the Description of the first
                    // nature keyed "X" under entry 2.
                    var temp = GlobalVars.GlobalListDocumentTypes2[_documentType].DocumentNatures.FirstOrDefault(x => x.KeyId == _invoiceType);
                    // When no nature matches, the result is also an empty string, so a miss and a
                    // caught error look the same to callers.
                    return temp != null ? temp.Description : string.Empty;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        [DisplayNameLocalized(32089)]
        public bool IsValued
        {
            get { return _isValued; }
            set { _isValued = value; }
        }

        [DisplayNameLocalized(32090)]
        public int StockBehaviour
        {
            get { return _stockBehaviour; }
            set { _stockBehaviour = value; }
        }

        [Browsable(false)]
        public int DefaultEntityType
        {
            get { return _defaultEntityType; }
            set { _defaultEntityType = value; }
        }

        [Browsable(false)]
        public int VoucherExpirationDays
        {
            get { return _voucherExpirationDays; }
            set { _voucherExpirationDays = value; }
        }

        [Browsable(false)]
        public int VoucherDeductibleAfter
        {
            get { return _voucherDeductibleAfter; }
            set { _voucherDeductibleAfter = value; }
        }

        [Browsable(false)]
        public bool ExtraTableRequired
        {
            get { return _extraTableRequired; }
            set { _extraTableRequired = value; }
        }

        // This property has no attributes, so its visibility and caption follow the default
        // property-grid behaviour.
        public bool PrintSortByItemgroup
        {
            get { return _printSortByItemgroup; }
            set { _printSortByItemgroup = value; }
        }

        [ColumnWidth(100)]
        [DisplayNameLocalized(30975)]
        [BrowsableFlags(BrowsableFlagTypes.InGrids | BrowsableFlagTypes.InLists)]
        public bool Inactive
        {
            get { return _inactive; }
            set { _inactive = value; }
        }

        [Browsable(false)]
        public bool IsAdvancement
        {
            get { return _isAdvancement; }
            set { _isAdvancement = value; }
        }

        [DisplayNameLocalized(39423)]
        public bool MandatoryExtraReference
        {
            get { return _mandatoryExtraReference; }
            set { _mandatoryExtraReference = value; }
        }
        
        public ExtraInfoRequestType SerialNumbersRequest
        {
            get { return _serialNumbersRequest; }
            set { _serialNumbersRequest = value; }
        }

        public ExtraInfoRequestType BatchesRequest
        {
            get { return _batchesRequest; }
            set { _batchesRequest = value; }
        }

        [EnumCellTemplate(typeof(DocMoveSetting), false, true)]
        public int MoveSetting
        {
            get { return _moveSetting; }
            set { _moveSetting = value; }
        }
        #endregion
        // Reads the group of SystemSettings.CurrentUser, so a current user must be set before this
        // overload is called.
        private bool CheckPermission()
        {
            return CheckPermission(SystemSettings.CurrentUser.GroupId);
        }

        // Passes the user's GroupId through. A null user throws NullReferenceException before any
        // group check runs.
        private bool CheckPermission(UserBE user)
        {
            return CheckPermission(user.GroupId);
        }

        // A null _groups allows every group and an empty list allows none. Otherwise the group
        // must match some entry's Id: with groups {1, 4}, group 4 passes and group 2 fails.
        private bool CheckPermission(int groupId)
        {
            if (_groups == null)
                return true;
            return _groups.Exists(x => x.Id == groupId);
        }

        // MemberwiseClone makes a shallow copy. The clone shares the same _groups list instance
        // with the original, while value-type fields and string references are copied.
        public XConfigDocumentsTypesBE Clone()
        {
            return (XConfigDocumentsTypesBE)MemberwiseClone();
        }
    }
}
