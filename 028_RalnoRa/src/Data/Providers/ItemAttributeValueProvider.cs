/*
 * Reads and writes ItemAttributeValue rows, each tied to an attribute by ItemAttribute_Id and
 * sorted by AttributeOrder. Every read goes through GetSelect and GetItemAttributeValue and
 * returns values either as one list, as one attribute's list or as a dictionary grouped by
 * attribute id. Writes cover single insert or update, one multi-row insert for a whole list, an
 * insert that skips existing keys, and deletes by value or by attribute. The provider opens no
 * transaction itself; built with another provider's database, as ItemAttributeProvider does in
 * Save and Delete, its commands run inside that provider's transaction.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace RalnoRa.Data.Providers
{
	public class ItemAttributeValueProvider : 
	       IEntityProvider<ItemAttributeValue>
	{
		/// <summary>
		/// Database every command runs on: Db.CurrentDatabase by default, or the context passed by
		/// a caller such as ItemAttributeProvider.
		/// </summary>
		private DbUniversal _currentDb;

		public ItemAttributeValueProvider()
		{
			_currentDb = Db.CurrentDatabase;
		}

		public ItemAttributeValueProvider(DbUniversal context)
		{
			_currentDb = context;
		}

		#region IEntityProvider implementation

		/// <summary>
		/// Values of all attributes in one list sorted by AttributeOrder only, so values of
		/// different attributes interleave; failures give an empty list after logging.
		/// </summary>
		public List<ItemAttributeValue> GetAll()
		{
			try {
				List<ItemAttributeValue> itemAttributesValues = new List<ItemAttributeValue> ();
				string strCommand = GetSelect () + " ORDER BY AttributeOrder;";

				DataTable dt = _currentDb.GetDataTable (strCommand);

				if (dt != null) {
					for (int i = 0; i < dt.Rows.Count; i++) {
						DataRow dr = dt.Rows [i];

						ItemAttributeValue itemAttributeValue = GetItemAttributeValue (dr);						

						itemAttributesValues.Add (itemAttributeValue);
					}
				}

				return itemAttributesValues;
			} catch (Exception exc) {
				Log.Write (exc);
				return new List <ItemAttributeValue> ();
			}
		}			

		public ItemAttributeValue Get(string KeyId)
		{
			// Lookup by string key always returns null.
			return null;
		}

		/// <summary>
		/// Filtered to one attribute and sorted by AttributeOrder; an attribute with no values, or
		/// a failed query, gives an empty list, never null.
		/// </summary>
		public List<ItemAttributeValue> GetByAttributeId(int attributeId)
		{
			try {

				DbParameter[] parametersToBind = new DbParameter[1];
				parametersToBind[0] = _currentDb.CreateParameter("@p_ItemAttribute_Id", attributeId);
	
				List<ItemAttributeValue> itemAttributesValues = new List<ItemAttributeValue> ();
				string strCommand = GetSelect () + " WHERE ItemAttribute_Id = @p_ItemAttribute_Id ORDER BY AttributeOrder;";

				DataTable dt = _currentDb.GetDataTable (strCommand, parametersToBind);

				if (dt != null) {
					for (int i = 0; i < dt.Rows.Count; i++) {
						DataRow dr = dt.Rows [i];

						ItemAttributeValue itemAttributeValue = GetItemAttributeValue (dr);						

						itemAttributesValues.Add (itemAttributeValue);
					}
				}

				return itemAttributesValues;
			} catch (Exception exc) {
				Log.Write (exc);
				return new List <ItemAttributeValue> ();
			}
		}

		public bool Delete(ItemAttributeValue itemAttributeValue)
		{
			try {
				// Both Id and ItemAttribute_Id must match, so a value whose ItemAttributeId
				// differs from the stored one deletes nothing; errors are logged and give false.
				string strDelete = "DELETE FROM ItemAttributeValue WHERE Id = @p_id AND ItemAttribute_Id = @p_ItemAttribute_Id";

				DbParameter[] parametersToBind = new DbParameter[2];
				parametersToBind [0] = _currentDb.CreateParameter ("@p_id", itemAttributeValue.Id);
				parametersToBind [1] = _currentDb.CreateParameter ("@p_ItemAttribute_Id", itemAttributeValue.ItemAttributeId);

				_currentDb.ExecuteCommand (strDelete, parametersToBind);

				return true;
			} catch (Exception exc) {
				Log.Write (exc);
				return false;
			}
		}

		/// <summary>
		/// isNew chooses Insert or Update; errors are logged and rethrown, so a returned true
		/// always means the command ran.
		/// </summary>
		public bool Save (ItemAttributeValue itemAttribute, bool isNew)
		{
			try {
				//attributes
				if (isNew) {
					this.Insert (itemAttribute);
				} else {
					this.Update (itemAttribute);
				}

				return true;
			} catch (Exception exc) {
				Log.Write (exc);
				throw exc;
			}
		}

		public void Save(List<ItemAttributeValue> itemAttributes)
		{
			DbParameter[] parameters = new DbParameter[itemAttributes.Count * 5];

			int iCounter = 0;
			string sqlValues = string.Empty;

			//Save every one
			for (int i = 0; i < itemAttributes.Count; i++) {
				ItemAttributeValue itemAttributeValue = itemAttributes [i];

				parameters [iCounter++] = _currentDb.CreateParameter ("@p_id_" + i, itemAttributeValue.Id);
				parameters [iCounter++] = _currentDb.CreateParameter ("@p_ItemAttribute_Id_" + i, itemAttributeValue.ItemAttributeId);
				parameters [iCounter++] = _currentDb.CreateParameter ("@p_Value_" + i, itemAttributeValue.Value);
				parameters [iCounter++] = _currentDb.CreateParameter ("@p_AttributeOrder_" + i, itemAttributeValue.Order);
				parameters [iCounter++] = _currentDb.CreateParameter ("@p_Tag_" + i, itemAttributeValue.Tag);

				//Generate Values Sql
				if ( itemAttributeValue.Equals(itemAttributes.Last())) {
					sqlValues += "( @p_id_" + i + ", @p_ItemAttribute_Id_" + i +", @p_Value_" +i +", @p_AttributeOrder_"+i+", @p_Tag_"+i+")";
				}
				else {
					sqlValues += "( @p_id_" + i + ", @p_ItemAttribute_Id_" + i +", @p_Value_" +i +", @p_AttributeOrder_"+i+", @p_Tag_"+i+"), ";
				}
			}
			// Each row's Id and ItemAttribute_Id are written as given; nothing here assigns them.
			string insertISql = string.Format("INSERT INTO ItemAttributeValue (Id, ItemAttribute_Id, Value, AttributeOrder, Tag) VALUES {0} ", sqlValues);

			//Save
			_currentDb.ExecuteCommand(insertISql, parameters);
		}

		public void Fill(ItemAttributeValue Entity)
		{
			// Filling an existing entity is not supported and always throws NotSupportedException.
			throw new NotSupportedException ();
		}
		#endregion
		#region Help methods

			/// <summary>
			/// Deletes all item attribute values with the itemAttributeId
			/// </summary>
			/// <returns><c>true</c>, if from attribute was deleted, <c>false</c> otherwise.</returns>
			/// <param name="attributeId">Attribute identifier.</param>
			public bool DeleteFromAttribute(int attributeId)
			{	
				// Removes every value of the attribute at once and returns true whenever the
				// command does not throw; with no try/catch, database errors propagate, which lets
				// ItemAttributeProvider roll back its transaction.
				string strDelete = "DELETE FROM ItemAttributeValue WHERE ItemAttribute_Id = @p_ItemAttribute_Id";

				DbParameter[] parametersToBind = new DbParameter[1];
				parametersToBind [0] = _currentDb.CreateParameter ("@p_ItemAttribute_Id", attributeId);

				_currentDb.ExecuteCommand (strDelete, parametersToBind);

				return true;
			}

			/// <summary>
			/// Gets the ItemAttributeValues as a dictionary with the ItemAttributeId as key
			/// </summary>
			/// <returns>The by attribute identifier.</returns>
			public Dictionary<int,List<ItemAttributeValue>> GetByAttributeId()
			{
				try{
					Dictionary <int, List<ItemAttributeValue>> itemAttributesValues = new Dictionary <int, List<ItemAttributeValue>> ();
					// The query is sorted by AttributeOrder before grouping, so each attribute's
					// list keeps that order. Example: rows (attr 1, order 2), (attr 2, order 1),
					// (attr 1, order 1) are read as order 1, 1, 2 and grouped as 1 → [order 1,
					// order 2], 2 → [order 1].
					string strCommand = GetSelect()+" ORDER BY AttributeOrder;";

					DataTable dt = _currentDb.GetDataTable (strCommand);

					if (dt != null) {
						for (int i = 0; i < dt.Rows.Count; i++) {
							DataRow dr = dt.Rows [i];

							ItemAttributeValue itemAttributeValue = GetItemAttributeValue (dr);						

							// The first value of an attribute creates its list; later ones append.
							// Attributes with no values get no key, so callers check ContainsKey.
							if (itemAttributesValues.ContainsKey(itemAttributeValue.ItemAttributeId)) {
								itemAttributesValues [itemAttributeValue.ItemAttributeId].Add (itemAttributeValue);
							} 
							else {
								itemAttributesValues.Add (itemAttributeValue.ItemAttributeId, new List<ItemAttributeValue> (){ itemAttributeValue });
							}

						}
					}

					return itemAttributesValues;
				} catch (Exception exc) {
					Log.Write (exc);
					return new Dictionary <int, List<ItemAttributeValue>> ();
				}
			}

			/// <summary>
			/// Inserts the itemattributvalue.
			/// </summary>
			/// <param name="itemAttributeValue">Item attribute value.</param>
			private void Insert(ItemAttributeValue itemAttributeValue)
			{		
				// Writes Id and ItemAttribute_Id as given; nothing here allocates them, and
				// GetNextFreeId can supply the Id.
				DbParameter[] parametersToBind = new DbParameter[5];

				//Insert
				string strInsert = @"INSERT INTO ItemAttributeValue
		          (
		            Id, ItemAttribute_Id, Value, AttributeOrder, Tag
		          )
		          VALUES
		          (
                    @p_id, @p_ItemAttribute_Id, @p_Value, @p_AttributeOrder, @p_Tag
		          );";

				parametersToBind[0] = _currentDb.CreateParameter("@p_id", itemAttributeValue.Id);
				parametersToBind[1] = _currentDb.CreateParameter("@p_ItemAttribute_Id", itemAttributeValue.ItemAttributeId);
				parametersToBind[2] = _currentDb.CreateParameter("@p_Value", itemAttributeValue.Value);
				parametersToBind[3] = _currentDb.CreateParameter("@p_AttributeOrder", itemAttributeValue.Order);
				parametersToBind[4] = _currentDb.CreateParameter("@p_Tag", itemAttributeValue.Tag);

				_currentDb.ExecuteCommand(strInsert, parametersToBind);
			}

			/// <summary>
			/// Inserts the updated itemattributvalue.
			/// </summary>
			/// <param name="itemAttributeValue">Item attribute value.</param>
			public void InsertIgnore(ItemAttributeValue itemAttributeValue)
			{		
				DbParameter[] parametersToBind = new DbParameter[5];

				//Insert
				string strInsert = @"INSERT IGNORE INTO ItemAttributeValue
		          (
		            Id, ItemAttribute_Id, Value, AttributeOrder, Tag
		          )
		          VALUES
		          (
                    @p_id, @p_ItemAttribute_Id, @p_Value, @p_AttributeOrder, @p_Tag
		          );";

				parametersToBind[0] = _currentDb.CreateParameter("@p_id", itemAttributeValue.Id);
				parametersToBind[1] = _currentDb.CreateParameter("@p_ItemAttribute_Id", itemAttributeValue.ItemAttributeId);
				parametersToBind[2] = _currentDb.CreateParameter("@p_Value", itemAttributeValue.Value);
				parametersToBind[3] = _currentDb.CreateParameter("@p_AttributeOrder", itemAttributeValue.Order);
				parametersToBind[4] = _currentDb.CreateParameter("@p_Tag", itemAttributeValue.Tag);

				_currentDb.ExecuteCommand(strInsert, parametersToBind);
			}

			/// <summary>
			/// Update the specified itemAttributeValue.
			/// </summary>
			/// <param name="itemAttributeValue">Item attribute value.</param>
			private void Update(ItemAttributeValue itemAttributeValue)
			{
				// Id and ItemAttribute_Id only select the row, so Update cannot move a value to
				// another attribute; only Value, AttributeOrder and Tag change.
				string strUpdate = "UPDATE ItemAttributeValue SET Value = @p_Value, AttributeOrder = @p_AttributeOrder, Tag = @p_Tag WHERE Id = @p_id AND ItemAttribute_Id = @p_ItemAttribute_Id;";

				DbParameter[] parametersToBind = new DbParameter[5];
				parametersToBind[0] = _currentDb.CreateParameter("@p_id", itemAttributeValue.Id);
				parametersToBind[1] = _currentDb.CreateParameter("@p_ItemAttribute_Id", itemAttributeValue.ItemAttributeId);
				parametersToBind[2] = _currentDb.CreateParameter("@p_Value", itemAttributeValue.Value);
				parametersToBind[3] = _currentDb.CreateParameter("@p_AttributeOrder", itemAttributeValue.Order);
				parametersToBind[4] = _currentDb.CreateParameter("@p_Tag", itemAttributeValue.Tag);

				_currentDb.ExecuteCommand(strUpdate, parametersToBind);
			}

			/// <summary>
			/// Gets the attribute from the datarow dr.
			/// </summary>
			/// <returns>The attribute.</returns>
			/// <param name="dr">Dr.</param>
			private ItemAttributeValue GetItemAttributeValue(DataRow dr)
			{
				// NULL columns leave the ItemAttributeValue defaults in place; ItemAttribute_Id
				// and AttributeOrder go through Convert.ToInt32, which throws on text that is not
				// a whole number in Int32 range.
				ItemAttributeValue itemAttributeValue = new ItemAttributeValue ();

				if (!dr.IsNull ("Id")) {
					itemAttributeValue.Id=Convert.ToInt32(dr["Id"].ToString());
				}
				if (!dr.IsNull ("ItemAttribute_Id")) {
					itemAttributeValue.ItemAttributeId = Convert.ToInt32(dr["ItemAttribute_Id"].ToString());
				}
				if (!dr.IsNull ("Value")) {
					itemAttributeValue.Value = dr ["Value"].ToString ();
				}
				if (!dr.IsNull ("AttributeOrder")) {
					itemAttributeValue.Order = Convert.ToInt32 (dr ["AttributeOrder"].ToString ());
				}
				if (!dr.IsNull ("Tag")) {
					itemAttributeValue.Tag = dr ["Tag"].ToString ();
				}

				return itemAttributeValue;
			}

			/// <summary>
			/// Gets the select.
			/// </summary>
			/// <returns>The select.</returns>
			private string GetSelect ()
			{
				return "SELECT Id, ItemAttribute_Id, Value, AttributeOrder, Tag FROM ItemAttributeValue";
			}

			/// <summary>
			/// Gets the next free identifier.
			/// </summary>
			/// <returns>The next free identifier.</returns>
			public int GetNextFreeId()
			{
				try{
					// Max is taken over the whole table, not per attribute, so ids are numbered
					// across all attributes; an empty table gives 1.
					DataRow dr = _currentDb.GetDataRow("Select ifnull( Max(Id) + 1,1) as Counter From ItemAttributeValue");

					int id;
					// If the counter text does not parse, TryParse leaves id at 0.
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
	}
}
