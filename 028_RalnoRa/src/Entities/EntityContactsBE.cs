/*
 * Holds one contact of an entity: names, phones, e-mails, social handles, picture ids and a
 * location. Each value is a property whose attributes give its localized caption and where it
 * shows in lists and forms. Most properties only wrap a field. The read-only GetSex and
 * GetBirthDate give display forms of Sex and BirthDate, and Picture loads a bitmap from the
 * thumbnail id. Country prefers the country of the owning entity, found in GlobalVars by
 * EntityKeyId, and Latitude and Longitude pass through StringUtils.ValidateStringLength with a
 * limit of 20 when set.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using RalnoRa.Business;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(38015)]
    [UniqueKeyId(new string[] { "Id" })]
    public partial class EntityContactsBE : ExtendableObject, IEntityGeoLocalize
    {
        #region Attributes
        private int _id;
        private string _entityKeyId;
        private string _name;
        private bool _sex;
        private DateTime _birthDate;
        private string _address;
        private string _phone1;
        private string _phone2;
        private string _mobilePhone1;
        private string _mobilePhone2;
        private string _mobilePhone3;
        private string _email1;
        private string _email2;
        private string _email3;
        private string _obs;
        private string _title;
        private string _postalCode;
        private string _state;
        private string _position;

        // The constructor sets this to the creation time, and it keeps that value until SyncStamp
        // is assigned.
        private DateTime _syncStamp;

        private string _faceBook, _linkedIn, _skype;

        private string _picturePath;
        private EntityContactType _entityType;

        /* Entity Pictures */
        private Guid _pictureId;
        // Picture reads this id; Guid.Empty means the contact has no picture.
        private Guid _thumbId;

        // Coordinates are stored as text, not as numbers.
        private string _latitude, _longitude;

        private string _country;

        #endregion

        #region CTOR
        public EntityContactsBE()
        {
            _syncStamp = DateTime.Now;
        }
        #endregion

        #region Properties

        #region BackOffice properties
        // The class-level UniqueKeyId attribute names this property as the unique key.
        [DisplayNameLocalized(38016), BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public Int32 Id { get { return _id; } set { _id = value; } }

        [DisplayNameLocalized(38017), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String EntityKeyId { get { return _entityKeyId; } set { _entityKeyId = value; } }

        [DisplayNameLocalized(38018), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String Title { get { return _title; } set { _title = value; } }

        [DisplayNameLocalized(38019), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String Name { get { return _name; } set { _name = value; } }

        // GetSex shows true as F and false as M, so a new contact, which starts as false, shows M.
        [DisplayNameLocalized(38020), BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public Boolean Sex { get { return _sex; } set { _sex = value; } }

        [DisplayNameLocalized(38021), DateCellTemplate(false, false), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public DateTime BirthDate { get { return _birthDate; } set { _birthDate = value; } }

        [DisplayNameLocalized(38022), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String Address { get { return _address; } set { _address = value; } }

        [DisplayNameLocalized(38023, "1"), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String Phone1 { get { return _phone1; } set { _phone1 = value; } }

        [DisplayNameLocalized(38023, "2"), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String Phone2 { get { return _phone2; } set { _phone2 = value; } }

        [DisplayNameLocalized(38024, "1"), PhoneNumber, BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String MobilePhone1 { get { return _mobilePhone1; } set { _mobilePhone1 = value; } }
        [PhoneNumber, DisplayNameLocalized(38024, "2"), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String MobilePhone2 { get { return _mobilePhone2; } set { _mobilePhone2 = value; } }
        [PhoneNumber, DisplayNameLocalized(38024, "3"), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String MobilePhone3 { get { return _mobilePhone3; } set { _mobilePhone3 = value; } }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string PicturePath { get { return _picturePath; } set { _picturePath = value; } }

        [DisplayNameLocalized(38025, "1"), EmailAddress, ColumnWidth(200), MailToCellTemplate]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String Email1 { get { return _email1; } set { _email1 = value; } }
        [DisplayNameLocalized(38025, "2"), EmailAddress, ColumnWidth(200), MailToCellTemplate, BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String Email2 { get { return _email2; } set { _email2 = value; } }
        [DisplayNameLocalized(38025, "3"), EmailAddress, ColumnWidth(200), MailToCellTemplate, BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String Email3 { get { return _email3; } set { _email3 = value; } }

        [DisplayNameLocalized(38026), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String Obs { get { return _obs; } set { _obs = value; } }

        [DisplayNameLocalized(38027), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String PostalCode { get { return _postalCode; } set { _postalCode = value; } }

        [DisplayNameLocalized(38028), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String State { get { return _state; } set { _state = value; } }

        [DisplayNameLocalized(38029), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String Position { get { return _position; } set { _position = value; } }

        [DisplayNameLocalized(38020), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String GetSex { get { if (_sex) return "F"; else return "M"; } }

        // An unset BirthDate is DateTime.MinValue and formats as 0001-01-01; any other date gives
        // year, month and day with dashes, e.g. 1990-03-07.
        [DisplayNameLocalized(38021), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String GetBirthDate { get { return _birthDate.ToString("yyyy-MM-dd"); } }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public DateTime SyncStamp { get { return _syncStamp; } set { _syncStamp = value; } }

        [BrowsableFlags(BrowsableFlagTypes.InLists), FacebookCellTemplate]
        public string FaceBook { get { return _faceBook; } set { _faceBook = value; } }
        [BrowsableFlags(BrowsableFlagTypes.InLists), LinkedInCellTemplate]
        public string LinkedIn { get { return _linkedIn; } set { _linkedIn = value; } }
        [BrowsableFlags(BrowsableFlagTypes.InLists), SkypeCellTemplate]
        public string Skype { get { return _skype; } set { _skype = value; } }

        [DisplayNameLocalized(38030), BrowsableFlags(BrowsableFlagTypes.InLists), EnumCellTemplate(typeof(EntityContactType))]
        public EntityContactType EntityType { get { return _entityType; } set { _entityType = value; } }
        #endregion

        #region Entity Picture

        [EntityModelIgnore, Browsable(false)]
        public Guid PictureId { get { return _pictureId; } set { _pictureId = value; } }
        [EntityModelIgnore, Browsable(false)]
        public Guid ThumbId { get { return _thumbId; } set { _thumbId = value; } }

        // Loads only the thumbnail, through a new PictureResourceManager on every read; nothing is
        // cached here, so each read calls GetBitmap again. It returns null when ThumbId is
        // Guid.Empty.
        [Browsable(false)]
        public Bitmap Picture
        {
            get
            {
                if (!ThumbId.Equals(Guid.Empty))
                    return new PictureResourceManager().GetBitmap(ThumbId);
                return null;
            }
        }
        #endregion

        #region Location
        // The value goes through StringUtils.ValidateStringLength with 20 before it is stored;
        // Longitude does the same.
        [DisplayNameLocalized(38031), BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InForms)]
        public String Latitude { get { return _latitude; } set { _latitude = StringUtils.ValidateStringLength(value, 20); } }
        [DisplayNameLocalized(38032), BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InForms)]
        public String Longitude { get { return _longitude; } set { _longitude = StringUtils.ValidateStringLength(value, 20); } }

        [Browsable(false)]
        public string Country
        {
            // When EntityKeyId is set and found in GlobalDictionaryEntities, the entity's Country
            // overwrites the stored value on every read. A value given to the setter is therefore
            // returned only while the key is empty or not in the dictionary. ContainsKey is
            // checked first, so an unknown key does not throw.
            get
            {
                if (!String.IsNullOrEmpty(_entityKeyId))
                {
                    if (GlobalVars.GlobalDictionaryEntities.ContainsKey(_entityKeyId))
                    {
                        _country = GlobalVars.GlobalDictionaryEntities[_entityKeyId].Country;
                    }
                }
                return _country;
            }
            set
            {
                _country = value;
            }
        }

        #endregion

        #endregion

        #region Methods
        // MemberwiseClone copies fields shallowly: the copy shares every reference field,
        // inherited ones included, while Guids, dates and enums are copied as values.
        public EntityContactsBE Clone()
        {
            return (EntityContactsBE)MemberwiseClone();
        }
        #endregion
    }
}
