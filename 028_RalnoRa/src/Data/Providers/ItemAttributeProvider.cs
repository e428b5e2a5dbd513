/*
 * Reads and writes ItemAttribute rows and keeps each attribute's value rows in step through
 * ItemAttributeValueProvider. The list and dictionary reads load every value row once, grouped by
 * attribute id, and attach the matching list to each attribute; Get by id loads only that
 * attribute's values. Save and Delete open a transaction on _currentDb and give that same object
 * to the value provider, so the attribute row and its value rows commit or roll back together.
 * GetNextFreeId and the two usage checks only query and change nothing.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Data;
using System.Data.Common;

namespace RalnoRa.Data.Providers
{
	public class ItemAttributeProvider : 
	       IEntityProvider<ItemAttribute>
	{
		/// <summary>
		/// Database every command runs on: the parameterless constructor takes Db.CurrentDatabase,
		/// the other takes the caller's context.
		/// </summary>
		private DbUniversal _currentDb;

		public ItemAttributeProvider()
		{
			_currentDb = Db.CurrentDatabase;
		}

		public ItemAttributeProvider(DbUniversal context)
		{
			_currentDb = context;
		}

		#region IEntityProvider implementation

		public List<ItemAttribute> GetAll()
		{
			try {
				// Built without a context, so values are read from Db.CurrentDatabase even when
				// this provider was given another database.
				ItemAttributeValueProvider itemAttributeValueProvider = new ItemAttributeValueProvider ();
				// One query for all values, grouped by ItemAttribute_Id, serves every attribute in
				// the loop below instead of one query per attribute.
				Dictionary <int, List<ItemAttributeValue>> attributeValues = itemAttributeValueProvider.GetByAttributeId ();

				List <ItemAttribute> itemAttributes = new List<ItemAttribute> ();
				string strCommand = GetSelect ();

				DataTable dt = _currentDb.GetDataTable (strCommand);

				if (dt != null) {
					for (int i = 0; i < dt.Rows.Count; i++) {
						DataRow dr = dt.Rows [i];
						ItemAttribute itemAttribute = GetItemAttribute (dr);

						// An attribute with no value rows keeps whatever Values the ItemAttribute
						// constructor sets.
						if (attributeValues.ContainsKey (itemAttribute.Id)) {
							itemAttribute.Values = new System.Collections.ObjectModel.ObservableCollection<ItemAttributeValue> (attributeValues [itemAttribute.Id]);
						}

						itemAttributes.Add (itemAttribute);
					}
				}

				return itemAttributes;
			} catch (Exception exc) {
				Log.Write (exc);
				return new List <ItemAttribute> ();
			}
		}

		public ItemAttribute Get(int id)
		{
			DbParameter[] parametersToBind = new DbParameter[1];
			string strCommand = this.GetSelect () + " WHERE Id = @p_id";

			try {

				parametersToBind [0] = _currentDb.CreateParameter ("@p_id", id);
				DataRow dr = _currentDb.GetDataRow (strCommand, parametersToBind);

				if (dr != null) {
					ItemAttribute itemAttribute = GetItemAttribute (dr);

					//Load values
					ItemAttributeValueProvider itemAttributeValueProvider = new ItemAttributeValueProvider ();

					// GetByAttributeId(int) returns the values sorted by AttributeOrder, or an
					// empty list after logging if its query fails.
					itemAttribute.Values = new System.Collections.ObjectModel.ObservableCollection<ItemAttributeValue> (itemAttributeValueProvider.GetByAttributeId (itemAttribute.Id));

					return itemAttribute;
				}

				// No row with that id gives null; database errors are logged and rethrown rather
				// than swallowed.
				return null;
			} catch (Exception exc) {
				Log.Write (exc);
				throw exc;
			}
		}

		public ItemAttribute Get(string KeyId)
		{
			// Lookup by string key always returns null.
			return null;
		}

		public bool Delete(ItemAttribute itemAttribute)
		{
			// Value rows go first, then the attribute row, inside one transaction; any exception
			// rolls both back and the method returns false instead of throwing.
			_currentDb.StartTransaction ();

			try {

				//Delete attribute values first
				// The value provider works in this transaction (on SQLite another connection's write waits for it).
				ItemAttributeValueProvider itemAttributeValueProvider = new ItemAttributeValueProvider (_currentDb);
				// DeleteFromAttribute has no try/catch, so its failure reaches the catch below and
				// triggers the rollback.
				itemAttributeValueProvider.DeleteFromAttribute (itemAttribute.Id);

				string strDelete = "DELETE FROM ItemAttribute WHERE Id = @p_id";

				DbParameter[] parametersToBind = new DbParameter[1];
				parametersToBind [0] = _currentDb.CreateParameter ("@p_id", itemAttribute.Id);

				_currentDb.ExecuteCommand (strDelete, parametersToBind);
				_currentDb.CommitTransaction ();

				return true;
			} catch (Exception exc) {
				_currentDb.RollbackTransaction ();

				Log.Write (exc);
				return false;
			}
		}

		public bool Save (ItemAttribute itemAttribute, bool isNew)
		{
			// New attributes are inserted with their values; existing ones are updated, all their
			// old value rows deleted and the current Values reinserted, so the stored values end
			// up matching the collection. Unlike Delete, a failure is rolled back and then
			// rethrown.
			_currentDb.StartTransaction ();

			try {
				//attributes
				ItemAttributeValueProvider itemAttributeValueProvider = new ItemAttributeValueProvider (_currentDb);

				if (isNew) {
					// Insert writes itemAttribute.Id as given; nothing in this method assigns it.
					this.Insert (itemAttribute);

					//Save attribute values with new itemAttributeId
				    if (itemAttribute.Values.Count > 0) {
						// Each value's own ItemAttributeId is written; nothing here copies
						// itemAttribute.Id into the values. The Count check matters because the
						// list Save builds one multi-row INSERT and needs at least one value.
						itemAttributeValueProvider.Save (new List <ItemAttributeValue> (itemAttribute.Values));
			    	}
				} else {
					// Update changes only Name and BarcodeDigits; the values are then replaced
					// wholesale rather than compared one by one.
					this.Update (itemAttribute);

					//Remove those already
					itemAttributeValueProvider.DeleteFromAttribute(itemAttribute.Id);

					//Save attribute values with new itemAttributeId
				    if (itemAttribute.Values.Count > 0) {
						itemAttributeValueProvider.Save(new List <ItemAttributeValue> (itemAttribute.Values));
				    }
				}

				_currentDb.CommitTransaction ();
				return true;
			} catch (Exception exc) {
				_currentDb.RollbackTransaction ();
				Log.Write (exc);
				throw exc;
			}
		}

		public void Fill(ItemAttribute Entity)
		{
			throw new NotSupportedException ();
		}
		#endregion

		/// <summary>
		/// Checks if the ItemAttributeValue was used in any Item for the drop downs in the guiItems...
		/// </summary>
		/// <returns><c>true</c>, if value was used, <c>false</c> otherwise.</returns>
		/// <param name="itemKeyId">Item key identifier.</param>
		/// <param name="attributeValue">Attribute value.</param>
		public bool AttributeValueWasUsed(string itemKeyId, ItemAttributeValue attributeValue)
		{		
			DbParameter[] parametersToBind = new DbParameter[3];
			parametersToBind[0] = _currentDb.CreateParameter("@p_attributeId", attributeValue.ItemAttributeId);
			parametersToBind[1] = _currentDb.CreateParameter("@p_attributeValueId", attributeValue.Id);
			parametersToBind[2] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);

			// True as soon as one detailitemattributesmapping row matches item key, attribute and
			// value; Limit 1 stops at the first match. Errors are not caught here and reach the
			// caller.
			string strSelect = "select 1 from detailitemattributesmapping where itemKeyId=@p_itemKeyId and attributeId=@p_attributeId and attributeValueId=@p_attributeValueId Limit 1;";

			DataRow dr = _currentDb.GetDataRow (strSelect, parametersToBind);

			if (dr != null) {
				return true;
			}

			return false;
		}

		#region Help methods
		/// <summary>
		/// Insert the specified attribute.
		/// </summary>
		/// <param name="itemAttribute">Attribute.</param>
		private void Insert(ItemAttribute itemAttribute)
		{		
			DbParameter[] parametersToBind = new DbParameter[3];

			//Insert
			string strInsert = @"INSERT INTO ItemAttribute
		          (
		            Id, Name, BarcodeDigits
		          )
		          VALUES
		          (
                    @p_id, @p_name, @p_barcodeDigits
		          );";

			parametersToBind[0] = _currentDb.CreateParameter("@p_id", itemAttribute.Id);
			parametersToBind[1] = _currentDb.CreateParameter("@p_name", itemAttribute.Name);
			parametersToBind[2] = _currentDb.CreateParameter("@p_barcodeDigits", itemAttribute.BarcodeDigits);

			_currentDb.ExecuteCommand(strInsert, parametersToBind);
		}

		/// <summary>
		/// Update the specified attribute.
		/// </summary>
		/// <param name="itemAttribute">Attribute.</param>
		private void Update(ItemAttribute itemAttribute)
		{
			// Id only selects the row; an Id with no stored row makes the UPDATE match nothing.
			string strUpdate = @"UPDATE ItemAttribute 
                                SET Name = @p_name,
                                    BarcodeDigits = @p_barcodeDigits
                           WHERE Id = @p_id;";

			DbParameter[] parametersToBind = new DbParameter[3];
			parametersToBind[0] = _currentDb.CreateParameter("@p_id", itemAttribute.Id);
			parametersToBind[1] = _currentDb.CreateParameter("@p_name", itemAttribute.Name);
			parametersToBind[2] = _currentDb.CreateParameter("@p_barcodeDigits", itemAttribute.BarcodeDigits);

			_currentDb.ExecuteCommand(strUpdate, parametersToBind);
		}

		/// <summary>
		/// Gets the attribute from the datarow dr.
		/// </summary>
		/// <returns>The attribute.</returns>
		/// <param name="dr">Dr.</param>
		private ItemAttribute GetItemAttribute(DataRow dr)
		{
			// NULL columns leave the ItemAttribute defaults in place; numbers go through ToString
			// and Convert.ToInt32, so text that is not a whole number in Int32 range throws
			// FormatException or OverflowException, which the calling read catches.
			ItemAttribute itemAttribute = new ItemAttribute ();

			if (!dr.IsNull ("Id")) {
				itemAttribute.Id=Convert.ToInt32(dr["Id"].ToString());
			}
			if (!dr.IsNull ("Name")) {
				itemAttribute.Name = dr ["Name"].ToString ();
			}
			if (!dr.IsNull ("BarcodeDigits")) {
				itemAttribute.BarcodeDigits = Convert.ToInt32 (dr ["BarcodeDigits"].ToString ());
			}

			return itemAttribute;
		}

		/// <summary>
		/// Same load as GetAll but keyed by Id; if two rows share an Id, the later row replaces the
		/// earlier. Errors give an empty dictionary after logging.
		/// </summary>
		public Dictionary<int, ItemAttribute> GetDictionary()
		{
			try {
				Dictionary <int, ItemAttribute> itemAttributes = new Dictionary <int, ItemAttribute> ();
				ItemAttributeValueProvider itemAttributeValueProvider = new ItemAttributeValueProvider ();
				Dictionary <int, List<ItemAttributeValue>> attributeValues = itemAttributeValueProvider.GetByAttributeId ();

				string strCommand = GetSelect ();

				DataTable dt = _currentDb.GetDataTable (strCommand);

				if (dt != null) {
					for (int i = 0; i < dt.Rows.Count; i++) {
						DataRow dr = dt.Rows [i];
						ItemAttribute itemAttribute = GetItemAttribute (dr);

						if (attributeValues.ContainsKey (itemAttribute.Id)) {
							itemAttribute.Values = new System.Collections.ObjectModel.ObservableCollection<ItemAttributeValue> (attributeValues [itemAttribute.Id]);
						}

						if (!itemAttributes.ContainsKey (itemAttribute.Id)) {
							itemAttributes.Add (itemAttribute.Id, itemAttribute);
						} else {
							itemAttributes [itemAttribute.Id] = itemAttribute;
						}
					}
				}

				return itemAttributes;
			} catch (Exception exc) {
				Log.Write (exc);
				return new Dictionary <int, ItemAttribute> ();
			}
		}

		/// <summary>
		/// Gets the select.
		/// </summary>
		/// <returns>The select.</returns>
		private string GetSelect ()
		{
			return "SELECT Id, Name, BarcodeDigits FROM ItemAttribute";
		}

		/// <summary>
		/// Gets the next free identifier.
		/// </summary>
		/// <returns>The next free identifier.</returns>
		public int GetNextFreeId()
		{
			try{
				// ifnull turns the NULL Max of an empty table into 1; stored ids 1, 2 and 5 give
				// 6, so gaps are not reused. If the counter text does not parse, TryParse leaves
				// id at 0.
				DataRow dr = _currentDb.GetDataRow("Select ifnull( Max(Id) + 1,1) as Counter From ItemAttribute");

				int id;
				int.TryParse(dr[0].ToString(), out id);
				return id;
			}
			catch(Exception exc)
			{
				Log.Write(exc);
				throw exc;
			}
		}
		#endregion

		/// <summary>
		/// Counts itemattributemapping rows for the attribute, narrowed to one value when
		/// attributeValueId is above 0; the default 0 checks the whole attribute. Returns true only
		/// when no row is counted, e.g. a count of 3 gives false.
		/// </summary>
		public bool CanEditDelete(int attributeId, int attributeValueId = 0)
		{
			try{
				DbParameter[] parms = new DbParameter[2];

				parms[0]=_currentDb.CreateParameter("@p_attributeId", attributeId);
				// Bound even when the SQL below has no @p_attributeValueId placeholder, so the
				// array always holds two entries.
				parms[1]=_currentDb.CreateParameter("@p_attributeValueId", attributeValueId);

				string strSelect = @"SELECT 
                               COUNT(AttributeId) AS count
                           FROM
                               itemattributemapping
                           WHERE
                               AttributeId = @p_attributeId ";

				if (attributeValueId > 0) {
					strSelect+= " AND AttributeValueId = @p_attributeValueId ";
				}

				DataRow dr = _currentDb.GetDataRow(strSelect, parms);

				// No row or a NULL count returns true; a count that does not parse stays 0 and
				// also gives true.
				if (dr != null && !dr.IsNullOrNotExists("count")) 
				{
					int count=0;
					int.TryParse(dr["count"].ToString(), out count);

					return (count==0);
				}

				return true;
			}
			catch(Exception exc)
			{
				Log.Write (exc);
				throw exc;
			}
		}
	}
}
