/*
 * Represents an equipment state as a KeyId and Description, mapped to the equipmentstates table
 * through explicit ISimpleObject members. Fill copies the two columns from a row, skipping DBNull
 * values, and GetValue returns them by case-insensitive name. Unlike the brand and model types it
 * has no ClassTranslation attribute, and both of its properties carry MandatoryField.
 */
using System;
using System.Data;

using RalnoRa.Utils;
using RalnoRa.Business;

namespace RalnoRa.Entities
{
	public class EquipmentState : ISimpleObject
	{
		#region Class Variables

		private string  _keyId;
		private string  _description;
		#endregion Class Variables

		#region Constructors

		public EquipmentState() { }

		#endregion

		#region Interface

		string ISimpleObject.TableName
		{
			get { return "equipmentstates"; }
		}
		string[] ISimpleObject.FieldList
		{
			get { return new string[] { "KeyId", "Description" }; }
		}

		string[] ISimpleObject.PrimaryKeys
		{
			get { return new string[] { "KeyId" }; }
		}

		void ISimpleObject.Fill(DataRow dr)
		{
			// A null row leaves the object unchanged, and a row without either column makes
			// DataRow.IsNull throw.
			if (dr != null)
			{
				if (!dr.IsNull("KeyId")) this._keyId = dr["KeyId"].ToString();
				if (!dr.IsNull("Description")) this._description = dr["Description"].ToString();
		
			}
		}

		object ISimpleObject.GetValue(string field)
		{
			// The name is upper-cased before matching, so "keyid" and "KeyId" both hit the first
			// case; unknown names return null.
			switch (field.ToUpper())
			{
				case "KEYID": return this._keyId;
				case "DESCRIPTION": return this._description;
			}
			return null;
		}

		#endregion Interface

		#region Properties

		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.MandatoryField | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		[ColumnWidth(75)]
		[DisplayNameLocalized(37415)]
		public string KeyId
		{
			get { return _keyId; }
			set { _keyId = value; }
		}

		[ColumnWidth(200)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.MandatoryField | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		[DisplayNameLocalized(37416)]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		#endregion Properties
	}
}
