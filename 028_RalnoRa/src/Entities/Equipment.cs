/*
 * Describes one piece of equipment: identifiers, its type, brand and model objects, the owning
 * entity, an address, picture ids and purchase details. The constructor creates empty type, brand
 * and model objects, and the Type setter swaps null for a new one, so TypeHolder always has an
 * object to read. The holder properties and EntityKeyId expose a referenced object's text, giving
 * "" or "ND" when the reference is null. EntityKeyId's setter resolves an entity from the global
 * dictionary, and Picture loads a bitmap by PictureId on every read.
 */
using System;
using Newtonsoft.Json;
using System.Drawing;
using System.ComponentModel;

using RalnoRa.Utils;
using RalnoRa.Business;

namespace RalnoRa.Entities
{
	[ClassTranslation(37477)]
	[UniqueKeyId(new string[] { "Id" })]
	public class Equipment : ExtendableObject
	{
		#region Class Variables

		private Int32 _id;
		private String _description;
		private EquipmentType _type;
		private EquipmentBrand _brand;
		private EquipmentModel _model;
		private String _serialNumber;
		private String _imei;
		private Entity _entity;
		private Address _address;
		private string _image;
		private Guid _pictureId;
		private String _obs;
		private Guid _thumbId;
		private String _invoiceNumber;
		private String _password;
		private DateTime _acquisitionDate;
		private DateTime _warrantyEnd;

		#endregion

		// Starting with fresh type, brand and model objects means the holder properties return
		// each object's Description, which is null on a new object, rather than "" until real
		// objects are assigned.
		public Equipment()
		{
			_type = new EquipmentType();
			_brand = new EquipmentBrand();
			_model = new EquipmentModel();
		}

		[DisplayNameLocalized(37478)]
		[ColumnWidth(75)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		[DisplayNameLocalized(37479)]
		[ColumnWidth(180)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		[Browsable(false)]
		public EquipmentType Type
		{
			get { return _type; }
			// A null assignment is replaced by a new EquipmentType, so _type is never null. Brand
			// and Model have no such guard and accept null.
			set
			{
				if (value == null)
				{
					_type = new EquipmentType();
				}
				else
				{
					_type = value;
				}
			}
		}

		// When the current type has no description, this returns null.
		[DisplayNameLocalized(37480)]
		[ColumnWidth(120)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public string TypeHolder 
		{ 
			get
			{
				if (_type != null) return _type.Description;
				return "";
			} 
		}

		[Browsable(false)]
		public EquipmentBrand Brand
		{
			get { return _brand; }
			set { _brand = value; }
		}

		[DisplayNameLocalized(37481)]
		[ColumnWidth(120)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public string BrandHolder
		{
			get
			{
				if (_brand != null) return _brand.Description;
				return "";
			}
		}

		[Browsable(false)]
		public EquipmentModel Model
		{
			get { return _model; }
			set { _model = value; }
		}
		
		[DisplayNameLocalized(37482)]
		[ColumnWidth(120)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public string ModelHolder
		{
			get
			{
				if (_model != null) return _model.Description;
				return "";
			}
		}

		[DisplayNameLocalized(37483)]
		[ColumnWidth(120)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public string SerialNumber
		{
			get { return _serialNumber; }
			set { _serialNumber = value; }
		}

		[DisplayNameLocalized(37484)]
		[ColumnWidth(120)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public string Imei
		{
			get { return _imei; }
			set { _imei = value; }
		}

		[Browsable(false)]
		public Entity Entity
		{
			get { return _entity; }
			set { _entity = value; }
		}

		[DisplayNameLocalized(37601)]
		[ColumnWidth(80)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public string EntityKeyId
		{
			// Returns "ND" when no entity is set, not null or "".
			get
			{
				if (_entity != null) return _entity.KeyId;
				return "ND";
			}
			// The value is trimmed and looked up in GlobalVars.GlobalDictionaryEntities: " C01 "
			// becomes "C01", and if that key exists its entity is assigned. A blank, null or
			// unknown key leaves the current entity unchanged rather than clearing it.
			set
			{
				if (!string.IsNullOrWhiteSpace(value))
				{
					var key = value.Trim();

					if (GlobalVars.GlobalDictionaryEntities.ContainsKey(key))
					{
						_entity = GlobalVars.GlobalDictionaryEntities[key];
					}
				}
			}
		}

		[DisplayNameLocalized(37485)]
		[ColumnWidth(120)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public string EntityHolder
		{
			get
			{
				if (_entity != null) return _entity.Name;
				return "ND";
			}
		}

		[Browsable(false)]
		public Address Address
		{
			get { return _address; }
			set { _address = value; }
		}

		[Browsable(false)]
		public string Image
		{
			get { return _image; }
			set { _image = value; }
		}

		[Browsable(false)]
		public Guid PictureId
		{
			get { return _pictureId; }
			set { _pictureId = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public Bitmap Picture
		{
			// A new PictureResourceManager is created and GetBitmap is called on every read, so
			// repeated reads repeat the load. Guid.Empty yields null without loading anything.
			get
			{
				if (_pictureId != Guid.Empty)
				{
					return new PictureResourceManager().GetBitmap(_pictureId);
				}
				return null;
			}
		}

		// Kept separately from PictureId; Picture reads only PictureId.
		[Browsable(false)]
		public Guid ThumbId
		{
			get { return _thumbId; }
			set { _thumbId = value; }
		}

		[Browsable(false)]
		public string Obs
		{
			get { return _obs; }
			set { _obs = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public string InvoiceNumber
		{
			get { return _invoiceNumber; }
			set { _invoiceNumber = value; }
		}

		// Neither date is checked against the other, and both default to DateTime.MinValue.
		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public DateTime AcquisitionDate
		{
			get { return _acquisitionDate; }
			set { _acquisitionDate = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public DateTime WarrantyEnd
		{
			get { return _warrantyEnd; }
			set {_warrantyEnd = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}
	}
}
