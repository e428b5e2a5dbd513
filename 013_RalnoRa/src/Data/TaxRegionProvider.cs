#region

using System;
using System.Collections.Generic;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using DbParameter = System.Data.Common.DbParameter;
using IDbDataParameter = System.Data.IDbDataParameter;

#endregion

namespace RalnoRa.Data
{
	/// <summary>
	/// Tax regions are identified by KeyId together with CountryId, so the single-key Get is not
	/// supported.
	/// </summary>
	public class TaxRegionProvider : IEntityProvider<XConfigRegionBE>, IEntityProvider<XConfigRegionBE, string>
	{
		private DbUniversal _currentDb;

		/// <summary>
		/// Constructor for this class
		/// </summary>
		public TaxRegionProvider() { _currentDb = Db.CurrentDatabase; }

		public TaxRegionProvider(DbUniversal context) { _currentDb = context; }

		#region IEntityProvider<XConfigRegionBE,string> Members

		/// <summary>
		/// Not supported for regions; use the overload that also takes the country id
		/// </summary>
		/// <param name="KeyId"></param>
		/// <returns>the requested entity</returns>
		public XConfigRegionBE Get(string KeyId) { throw new NotSupportedException(); }

		/// <summary>
		/// Retrieves the entity with the specified key and country from the datasource
		/// </summary>
		/// <param name="keyId"></param>
		/// <param name="countryId"></param>
		/// <returns>the requested entity</returns>
		public XConfigRegionBE Get(string keyId, int countryId)
		{
			var parameters = new DbParameter[2];

			// Returns null when no region has this KeyId in this country. KeyId and CountryId on
			// the result are copied from the arguments, not read from the row.
			var command = @"select 
					Id, Description
					          from xconfigregions
					          Where KeyId = @p_keyId and CountryId = @p_countryId;";
			try
			{
				parameters[0] = _currentDb.CreateParameter("@p_keyId", keyId);
				parameters[1] = _currentDb.CreateParameter("@p_countryId", countryId);

				System.Data.DataRow result = _currentDb.GetDataRow(command, parameters);

				if (result != null)
				{
					var region = new XConfigRegionBE();
					if (!result.IsNull("Id")) region.Id = Convert.ToInt32(result["Id"].ToString());
					region.KeyId     = keyId;
					region.CountryId = countryId;
					// A null Description becomes an empty string, never null.
					if (!result.IsNull("Description")) region.Description = result["Description"].ToString();
					else region.Description = "";

					return region;
				}

				return null;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Retrieves all the entities from the datasource
		/// </summary>
		/// <returns>a List of XConfigRegionBE objects, or an empty list</returns>
		public List<XConfigRegionBE> GetAll()
		{
			var regions = new List<XConfigRegionBE>();

			// The left join keeps regions whose CountryId matches no country. For those,
			// CountryDescriptionHolder is an empty string, because DBNull converts to "".
			System.Data.DataTable result =
				_currentDb
					.GetDataTable("select XConfigRegions.Id as Id,XConfigRegions.KeyId as KeyId,XConfigRegions.CountryId as CountryId,XConfigRegions.Description as Description, XConfigCountries.Description as CountryDescriptionHolder from XConfigRegions left join XConfigCountries on XConfigRegions.CountryId = XConfigCountries.Id order by Id;"); //Only need to add the joins here for some reports, doesnt happen for others. Simpler to put here

			XConfigRegionBE Region = null;

			if (result != null)
				for (var i = 0; i < result.Rows.Count; i++)
				{
					Region           = new XConfigRegionBE();
					// Id and CountryId must be non-null. A null converts to "" and Convert.ToInt32
					// then throws a FormatException.
					Region.Id        = Convert.ToInt32(result.Rows[i]["Id"].ToString());
					Region.KeyId     = result.Rows[i]["KeyId"].ToString();
					Region.Description = result.Rows[i]["Description"].ToString();
					Region.CountryId = Convert.ToInt32(result.Rows[i]["CountryId"].ToString());
					Region.CountryDescriptionHolder = result.Rows[i]["CountryDescriptionHolder"].ToString();
					regions.Add(Region);
				}

			return regions;
		}

		/// <summary>
		/// Deletes the specified region
		/// </summary>
		/// <param name="region"></param>
		/// <returns>true if successful, false otherwise.</returns>
		public bool Delete(XConfigRegionBE region)
		{
			//Checkings
			var checkParameters = new DbParameter[1];

			// A region still used by any tax group is refused with a "Region in Use." exception
			// before anything is deleted. So this method never returns false: it returns true or
			// throws.
			checkParameters[0] = _currentDb.CreateParameter("@p_id", region.Id);
			try
			{
				System.Data.DataTable checkResult =
					_currentDb.GetDataTable("select 1 from XConfigTaxesGroups where RegionId = @p_id;", checkParameters);
				if (checkResult != null && checkResult.Rows.Count > 0) throw new Exception("Region in Use.");
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}

			var parameters = new DbParameter[1];

			var command = @"delete from xconfigregions
          			Where Id = @p_id;";
			try
			{
				parameters[0] = _currentDb.CreateParameter("@p_id", region.Id);
				// On MySQL, the ExtendableObjectDataProvider delete runs before the region row
				// itself is deleted.
				if (_currentDb.DbType == DbTypes.MySQL)
					new RalnoRa.Data.Providers.ExtendableObjectDataProvider<XConfigRegionBE>(_currentDb).Delete(region);
				_currentDb.ExecuteCommand(command, parameters);

				return true;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Saves the specified Entity to the data source
		/// </summary>
		/// <param name="Entity"></param>
		/// <param name="isNew">if true, forces an insert, else does an update.</param>
		public bool Save(XConfigRegionBE Entity, bool isNew)
		{
			// Returns true or throws, whatever isNew is.
			try
			{
				if (isNew)
					Insert(Entity);
				else
					Update(Entity);

				return true;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Inserts the Entity into the data source.
		/// </summary>
		/// <param name="region"></param>
		private void Insert(XConfigRegionBE region)
		{
			var parameters = new DbParameter[4];

			// Id is not inserted. The database assigns it, and the trailing select reads back the
			// highest id with this KeyId and CountryId as the new region's Id.
			var command = @"insert into xconfigregions
					          (
					KeyId, CountryId, Description
					          )
					          values
					          (
					@p_keyId, @p_countryId, @p_description
					          );select max(id) from xconfigregions where KeyId = @p_keyId and CountryId = @p_countryId;";
			try
			{
				parameters[0] = _currentDb.CreateParameter("@p_id", region.Id);
				parameters[1] = _currentDb.CreateParameter("@p_keyId", region.KeyId);
				parameters[2] = _currentDb.CreateParameter("@p_countryId", region.CountryId);
				parameters[3] = _currentDb.CreateParameter("@p_description", region.Description);

				System.Data.DataRow result = _currentDb.GetDataRow(command, parameters);
				if (result != null) region.Id = Convert.ToInt32(result[0]);
				// On MySQL, this save runs only after region.Id has been set from the insert.
				if (_currentDb.DbType == DbTypes.MySQL)
					new RalnoRa.Data.Providers.ExtendableObjectDataProvider<XConfigRegionBE>(_currentDb).Save(
						region, false);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Updates the Entity in the datasource
		/// </summary>
		/// <param name="region"></param>
		private void Update(XConfigRegionBE region)
		{
			var parameters = new DbParameter[4];

			// Only Description can change. KeyId and CountryId stay as they were inserted.
			var command = @"update xconfigregions
					set
					Description = @p_description
			          Where Id = @p_id;";
			try
			{
				parameters[0] = _currentDb.CreateParameter("@p_id", region.Id);
				parameters[1] = _currentDb.CreateParameter("@p_keyId", region.KeyId);
				parameters[2] = _currentDb.CreateParameter("@p_countryId", region.CountryId);
				parameters[3] = _currentDb.CreateParameter("@p_description", region.Description);
				// On MySQL, the ExtendableObjectDataProvider save runs before the row update.
				if (_currentDb.DbType == DbTypes.MySQL)
					new RalnoRa.Data.Providers.ExtendableObjectDataProvider<XConfigRegionBE>(_currentDb).Save(
						region, false);
				_currentDb.ExecuteCommand(command, parameters);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Not supported for regions
		/// </summary>
		/// <param name="Entity"></param>
		public void Fill(XConfigRegionBE Entity) { throw new NotSupportedException(); }

		/// <summary>
		/// Gets a suggested id for the next key to be inserted on the DB.
		/// </summary>
		/// <returns></returns>
		public int GetNextSugestedId()
		{
			// ifnull makes an empty table suggest 1. With a highest id of 7, it suggests 8. Insert
			// does not use this value. 0 is returned only when no row comes back.
			var command = @"select ifnull(max(id),0) + 1 as Id from XConfigRegions";
			System.Data.DataRow result = _currentDb.GetDataRow(command);

			if (result != null) return Convert.ToInt32(result[0].ToString());

			return 0;
		}

		#endregion
	}
}
