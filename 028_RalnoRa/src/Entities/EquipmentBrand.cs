/*
 * Represents an equipment brand as a KeyId and Description and maps it to the equipmentbrands
 * table through ISimpleObject. The interface members are implemented explicitly, so they are
 * reachable only through an ISimpleObject reference. FieldList, GetValue and Fill all cover the
 * same two columns; Temporary is not among them.
 */
using System;
using System.Data;

using RalnoRa.Utils;
using RalnoRa.Business;

namespace RalnoRa.Entities
{
	[ClassTranslation(37422)]
	public class EquipmentBrand : ISimpleObject
	{
		#region Class Variables

		private string _keyId;
		private string _description;
		private bool _temporary;

		#endregion

		#region Constructors

		public EquipmentBrand() { }
		#endregion

		#region Properties

		string ISimpleObject.TableName
		{
			get { return "equipmentbrands"; }
		}

		string[] ISimpleObject.FieldList
		{
			get { return new string[] { "KeyId", "Description" }; }
		}

		object ISimpleObject.GetValue(string field)
		{
			// Field names match case-insensitively by upper-casing, and an unlisted name returns
			// null.
			switch (field.ToUpper())
			{
				case "KEYID": return this._keyId;
				case "DESCRIPTION": return this._description;
			}
			return null;
		} 

		string[] ISimpleObject.PrimaryKeys
		{
			get { return new string[] { "KeyId" }; }
		}

		void ISimpleObject.Fill(DataRow dr)
		{
			// A null row is ignored, and a DBNull column keeps the field's previous value. A row
			// missing either column makes DataRow.IsNull throw.
			if (dr != null)
			{
				if (!dr.IsNull("KeyId")) this._keyId = dr["KeyId"].ToString();
				if (!dr.IsNull("Description")) this._description = dr["Description"].ToString();
			}
		}

		[DisplayNameLocalized(37415)]
		[ColumnWidth(75)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public string KeyId
		{
			get { return _keyId; }
			set { _keyId = value; }
		}

		[DisplayNameLocalized(37416)]
		[ColumnWidth(200)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}
		

		public bool Temporary
		{
			get { return _temporary; }
			set { _temporary = value; }
		}

		#endregion
	}
}
