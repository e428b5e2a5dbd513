/*
 * Reads and writes rows of the ItemCategories table through one DbUniversal held in _currentDb,
 * which is either the context passed in or Db.CurrentDatabase. GetAll maps each row of a plain
 * select into an ItemCategories object through GetItemCategories(DataRow). Save hands the object
 * to Insert or Update according to the caller's isNew flag. GetItemCategories() joins
 * ItemCategoriesReference to build a per-item lookup of categories. Errors are written to Log and
 * then either turned into a fallback value (GetAll, Delete, the join lookup) or rethrown (Save,
 * GetNextFreeId and the two Id/Description lookups).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Utils;
using RalnoRa.Entities;


namespace RalnoRa.Data.Providers
{
	public class ItemCategoriesProvider : IEntityProvider<ItemCategories>
	{
		/// <summary>
		/// Every query in this class goes through this object, and only the constructors assign it.
		/// </summary>
		private DbUniversal _currentDb;

		/// <summary>
		/// Binds to whatever Db.CurrentDatabase returns when the provider is constructed.
		/// </summary>
		public ItemCategoriesProvider ()
		{
			_currentDb = Db.CurrentDatabase;
		}

		public ItemCategoriesProvider (DbUniversal context)
		{
			_currentDb = context;
		}

		public ItemCategories Get(string id)
		{
			return null;
		}

		/// <summary>
		/// On any failure the caller gets an empty list, so an error looks the same as an empty
		/// table except in the log.
		/// </summary>
		public List<ItemCategories> GetAll()
		{
			try
			{
				List<ItemCategories> list = new List<ItemCategories>();

				string select = GetSelect();
				
				DataTable dt = _currentDb.GetDataTable(select);
				
				// A null table is treated as no rows and still yields an empty list.
				if (dt != null)
				{
				  for (int i = 0; i < dt.Rows.Count; i++)
				  {
				    DataRow dr = dt.Rows[i];
				    ItemCategories itemCategories = GetItemCategories(dr);
				    list.Add(itemCategories);
				  }
				}
				
				return list;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return new List<ItemCategories>();
			}
		}

		/// <summary>
		/// Returns true whenever the command runs without throwing, even if no row had that Id.
		/// </summary>
		public bool Delete(ItemCategories itemCategories)
		{
			try
			{
				string deleteString = "DELETE FROM ItemCategories WHERE Id = @p_id";
				
				DbParameter[] parameters = new DbParameter[1];
				parameters[0] = _currentDb.CreateParameter("@p_id", itemCategories.Id);
				
				_currentDb.ExecuteCommand(deleteString, parameters);
				return true;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return false;
			}
		}

		/// <summary>
		/// isNew picks INSERT, where the caller supplies the Id (for example from GetNextFreeId),
		/// or UPDATE by Id. Exceptions are logged and rethrown, so any value that returns is true.
		/// </summary>
		public bool Save(ItemCategories itemCategories, bool isNew)
		{
			try
			{
				if (isNew)
				{
				  Insert(itemCategories);
				}
				else
				{
				  Update(itemCategories);
				}
				
				return true;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		public void Fill(ItemCategories config)
		{
			config = null;
		}

		#region Private Methods

		/// <summary>
		/// The Id is written exactly as the caller set it; nothing here asks the table to generate
		/// one.
		/// </summary>
		private void Insert(ItemCategories itemCategories)
		{
			DbParameter[] parameters = new DbParameter[2];
			
			string insertString = @"INSERT INTO ItemCategories
		          (
		            Id, Description
		          )
		          VALUES
		          (
                    @p_id, @p_description
		          );";
			
			parameters[0] = _currentDb.CreateParameter("@p_id", itemCategories.Id);
			parameters[1] = _currentDb.CreateParameter("@p_description", itemCategories.Description);
			
			_currentDb.ExecuteCommand(insertString, parameters);
		}

		/// <summary>
		/// Changes only Description on the row matching Id, and does not check whether any row
		/// matched.
		/// </summary>
		private void Update(ItemCategories itemCategories)
		{
     		string updateString = "UPDATE ItemCategories SET " +
			  "Description = @p_description " +
			  "WHERE Id = @p_id;";
			
			DbParameter[] parameters = new DbParameter[2];
			parameters[0] = _currentDb.CreateParameter("@p_id", itemCategories.Id);
			parameters[1] = _currentDb.CreateParameter("@p_description", itemCategories.Description);

			_currentDb.ExecuteCommand(updateString, parameters);
		}

		/// <summary>
		/// Null columns leave the object's defaults in place. Id goes through ToString and then
		/// Convert.ToInt32, so a stored 7 becomes "7" and then 7.
		/// </summary>
		private ItemCategories GetItemCategories(DataRow dr)
		{
			ItemCategories itemCategories = new ItemCategories();
			
			if (!dr.IsNull("Id"))
			  itemCategories.Id = Convert.ToInt32(dr["Id"].ToString());
			if(!dr.IsNull("Description"))
			  itemCategories.Description = dr["Description"].ToString();
			
			return itemCategories;
		}

		private string GetSelect()
		{
			return @"SELECT Id, Description FROM ItemCategories";
		}

		/// <summary>
		/// Returns one above the highest Id, or 1 when the table is empty because MAX yields NULL
		/// and ifnull turns it into 1. For Ids 1, 2 and 5 it returns 6; if the value cannot be
		/// parsed it returns 0.
		/// </summary>
		public int GetNextFreeId()
		{
			try
			{
				DataRow row = _currentDb.GetDataRow("Select ifnull( Max(Id) + 1,1) as Counter From ItemCategories");
				int lastId = 0;
				int.TryParse(row[0].ToString(), out lastId);
				return lastId;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Builds a map keyed by ItemKeyId, with an empty string when that column is null, whose
		/// values map category Id to category. A repeated item/category pair keeps the first row.
		/// Rows (A,1), (A,3), (B,1) give {A:{1,3}, B:{1}}.
		/// </summary>
		public Dictionary<string, Dictionary<int, ItemCategories>> GetItemCategories()
		{
			DbDataReader dr = null;
			
			string select = "SELECT * FROM ItemCategoriesReference AS reference " +
				"       INNER JOIN ItemCategories AS categories " +
				"            ON reference.ItemCategoriesId = categories.Id ";
			
			var allItemCategories = new Dictionary<string, Dictionary<int, ItemCategories>>();
			
			try
			{
				// The using block disposes the reader, and the finally block below also closes it
				// if it is still open.
				using(dr = _currentDb.GetDataReader(select))
				{
					while (dr.Read())
					{
 						ItemCategories itemCategories = new ItemCategories();
						string id = "";
						
						// Columns are looked up by name on each row rather than by fixed position
						// in the SELECT * result.
						int indexItemKeyId = dr.GetOrdinal("ItemKeyId");
						if (!dr.IsDBNull(indexItemKeyId))
							id = dr.GetString(indexItemKeyId);
						
						int indexId = dr.GetOrdinal("Id");
						if(!dr.IsDBNull(indexId))
						  itemCategories.Id = dr.GetInt32(indexId);
						
						int indexDescription = dr.GetOrdinal("Description");
						if(!dr.IsDBNull(indexDescription))
						  itemCategories.Description = dr.GetString(indexDescription);

						if (allItemCategories.ContainsKey(id))
						{
						  if (!allItemCategories[id].ContainsKey(itemCategories.Id))
								allItemCategories[id].Add(itemCategories.Id, itemCategories);
						}
						else
						{
						  // Doesn't exist
						  Dictionary<int, ItemCategories> itemCategoriesDict = new Dictionary<int, ItemCategories>();
						  itemCategoriesDict.Add(itemCategories.Id, itemCategories);
						  allItemCategories.Add(id, itemCategoriesDict);
						}
					}
				}
				return allItemCategories;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				// Failure returns null here, unlike GetAll, which returns an empty list.
				return null;
			}
			finally
			{
				// Errors while closing are swallowed so they cannot replace the returned value or
				// the exception already in flight.
				try
				{
					if (dr != null)
					{
						if (!dr.IsClosed)
						{
							dr.Close();
						}
					}
				}
				catch { }
			}
		}

        /// <summary>
        /// Matches Description exactly through a parameter and returns 0 when the matched Id is
        /// null.
        /// </summary>
        public int GetIdFromDescription(string description)
        {
            try
            {
                DbParameter[] parameters = new DbParameter[1];
                parameters[0] = _currentDb.CreateParameter("@p_description", description);

                DataRow row = _currentDb.GetDataRow("SELECT Id FROM ItemCategories " +
                                                    "WHERE Description = @p_description", parameters);

                int result = 0;
                if (!row.IsNull("Id"))
                    result = Convert.ToInt32(row["Id"].ToString());

                return result;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The id arrives as a string and is bound as-is; a null Description comes back as an empty
        /// string.
        /// </summary>
        public string GetDescriptionFromId(string id)
        {
            try
            {
                DbParameter[] parameters = new DbParameter[1];
                parameters[0] = _currentDb.CreateParameter("@p_id", id);

                DataRow row = _currentDb.GetDataRow("SELECT Description FROM ItemCategories " +
                                                    "WHERE Id = @p_id", parameters);

                string result = string.Empty;
                if (!row.IsNull("Description"))
                    result = row["Description"].ToString();

                return result;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion
	}
}
