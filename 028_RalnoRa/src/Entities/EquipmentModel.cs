/*
 * Represents an equipment model with KeyId, Description and the KeyId of its brand, mapped to the
 * equipmentmodels table through an explicit ISimpleObject implementation. A new instance starts
 * with IsNew true, and Fill with a non-null row sets it false, so IsNew tells whether the values
 * came from a row. BrandHolder turns BrandKeyId into the brand's description through the global
 * brand dictionary.
 */
using System;
using System.Data;
using System.ComponentModel;

using RalnoRa.Utils;
using RalnoRa.Business;

namespace RalnoRa.Entities
{
	[ClassTranslation(37428)]
	public class EquipmentModel : ISimpleObject
	{
		#region Class Variables

		private bool _isNew;
		private bool _temporary = false;
		private string _keyId;
		private string _description;
		private string _brandKeyId;

		#endregion Class Variables

		#region Constructors

		public EquipmentModel()
		{
			_isNew = true;
		}

		#endregion Constructors

		#region Interface

		string ISimpleObject.TableName
		{
			get { return "equipmentmodels"; }
		}

		string[] ISimpleObject.FieldList
		{
			get { return new string[] { "KeyId", "Description", "BrandKeyId" }; }
		}

		object ISimpleObject.GetValue(string field)
		{
			switch (field.ToUpper())
			{
				case "KEYID": return this._keyId;
				case "DESCRIPTION": return this._description;
				case "BRANDKEYID": return this._brandKeyId;
			}
			return null;
		}

		string[] ISimpleObject.PrimaryKeys
		{
			get { return new string[] { "KeyId" }; }
		}

		void ISimpleObject.Fill(DataRow dr)
		{
			if (dr != null)
			{
				if (!dr.IsNull("KeyId")) this._keyId = dr["KeyId"].ToString();
				if (!dr.IsNull("Description")) this._description = dr["Description"].ToString();
				if (!dr.IsNull("BrandKeyId")) this._brandKeyId = dr["BrandKeyId"].ToString();

				// Set only when a row was supplied, even if every column in it was DBNull.
				this._isNew = false;
			}
		}
		#endregion

		#region Properties

		[DisplayNameLocalized(37415)]
		[ColumnWidth(29)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.MandatoryField | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public string KeyId
		{
			get { return _keyId; }
			set { _keyId = value; }
		}

		[DisplayNameLocalized(37416)]
		[ColumnWidth(75)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.MandatoryField | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public string BrandKeyId
		{
			get { return _brandKeyId; }
			set { _brandKeyId = value; }
		}

		[DisplayNameLocalized(37736)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public string BrandHolder
		{
			get
			{
				// Returns an empty string when BrandKeyId is null, empty or not in
				// GlobalVars.GlobalDictionaryEquipmentBrand. For example, BrandKeyId "B1" with a
				// dictionary entry for "B1" returns that brand's Description.
				if (!string.IsNullOrEmpty(_brandKeyId) && GlobalVars.GlobalDictionaryEquipmentBrand.ContainsKey(_brandKeyId))
				{
					return GlobalVars.GlobalDictionaryEquipmentBrand[_brandKeyId].Description;
				}

				return string.Empty;
			}
		}

		[Browsable(false)]
		public bool IsNew
		{
			get { return _isNew; }
			set { _isNew = value; }
		}

		/// <summary>
		/// MemberwiseClone copies every field, and all of them are strings or bools, so the clone
		/// shares no mutable state with the source. IsNew and Temporary are copied as they stand.
		/// </summary>
		public EquipmentModel Clone()
		{
			return (EquipmentModel)MemberwiseClone();
		}

		public bool Temporary
		{
			get { return _temporary; }
			set { _temporary = value; }
		}

		#endregion Properties
	}
}
