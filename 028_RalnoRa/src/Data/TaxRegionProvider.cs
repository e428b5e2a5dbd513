/*
 * Reads and writes regions in xconfigregions as XConfigRegionBE objects, each tied to a country by
 * CountryId. Get finds one region by key within a country, and GetAll lists all regions with the
 * country description joined in. Save dispatches to Insert, which lets the database assign the Id
 * and reads it back, or to Update, which changes only the description. Delete refuses a region
 * still used by XConfigTaxesGroups. On MySql, writes also go through ExtendableObjectDataProvider,
 * and GetNextSugestedId offers the highest Id plus one.
 */
namespace RalnoRa.Data
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using RalnoRa.Entities;
	using RalnoRa.Utils;
	using RalnoRa.Utils.Localization;
	using RalnoRa.Data.Providers;

	public class TaxRegionProvider : IEntityProvider<XConfigRegionBE>
	{
		/// <summary>
		/// Connection used by every query; a constructor sets it and it is not replaced.
		/// </summary>
		DbUniversal _currentDb=null;

		#region Constructors
		public TaxRegionProvider():base()
		{
			_currentDb = Db.CurrentDatabase;
		}

		public TaxRegionProvider(DbUniversal context)
		{
			_currentDb = context;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns null when no region has this key in this country. A NULL Id leaves item.Id
		/// unset, and a NULL description becomes empty.
		/// </summary>
		public XConfigRegionBE Get (String keyId, int countryId)
		{
			DbParameter[] dbParams=new DbParameter[2];

			string sql=
				@"select 
					Id, Description
					          from xconfigregions
					          Where KeyId = @p_keyId and CountryId = @p_countryId;";

			try
			{
				dbParams[0]=_currentDb.CreateParameter("@p_keyId",keyId);
				dbParams[1]=_currentDb.CreateParameter("@p_countryId",countryId);

				DataRow row = _currentDb.GetDataRow(sql, dbParams);

				if (row != null)
				{
					XConfigRegionBE item = new XConfigRegionBE();

					if (!row.IsNull("Id"))
					{
						item.Id = Convert.ToInt32(row["Id"].ToString());
					}

					item.KeyId = keyId;
					item.CountryId = countryId;

					if (!row.IsNull("Description"))
					{
						item.Description = row["Description"].ToString();
					}
					else
					{
						item.Description = "";
					}

					return item;
				}
				
				return null;
			}
			catch (Exception exp)
			{
				Log.Write(exp);
				throw exp;
			}
		}

		public List<XConfigRegionBE> GetAll ()
		{
			List<XConfigRegionBE> list=new List<XConfigRegionBE>();

			// The left join keeps regions whose country row is missing. Their
			// CountryDescriptionHolder is DBNull and becomes an empty string.
			string sql=
				@"select XConfigRegions.Id as Id,
					XConfigRegions.KeyId as KeyId,
					XConfigRegions.CountryId as CountryId,
					XConfigRegions.Description as Description,
					XConfigCountries.Description as CountryDescriptionHolder
					          from XConfigRegions
					          left join XConfigCountries on XConfigRegions.CountryId = XConfigCountries.Id
					          order by Id;";

			DataTable dt = _currentDb.GetDataTable(sql);

			XConfigRegionBE region = null;

			if (dt != null)
			{
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					region = new XConfigRegionBE();
					region.Id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());
					region.KeyId = dt.Rows[i]["KeyId"].ToString();
					region.Description = dt.Rows[i]["Description"].ToString();
					region.CountryId = Convert.ToInt32(dt.Rows[i]["CountryId"].ToString());
					region.CountryDescriptionHolder = dt.Rows[i]["CountryDescriptionHolder"].ToString();

					list.Add(region);
				}
			}

			return list;
		}

		/// <summary>
		/// Steps run in this order: usage check, then MySql extension data, then the region row. A
		/// region referenced by any tax group throws before anything is deleted.
		/// </summary>
		public bool Delete (XConfigRegionBE region)
		{
			DbParameter[] dbParams={
					 _currentDb.CreateParameter("@p_id",region.Id)
						};

			try
			{
				//Check if this region is in use
				DataTable dt = _currentDb.GetDataTable("select 1 from XConfigTaxesGroups where RegionId = @p_id;", dbParams);
				if (dt != null && dt.Rows.Count > 0)
				{
					throw new Exception("Region in Use.");
				}
			}
			catch(Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}

			DbParameter[] dbParams2=new DbParameter[1];

			string sql=
				@"delete from xconfigregions
          			Where Id = @p_id;";

			bool toReturn=false;

			try
			{
				dbParams2[0]=_currentDb.CreateParameter("@p_id",region.Id);

				if (_currentDb.DbType==XdDbType.MySql)
				{
					ExtendableObjectDataProvider<XConfigRegionBE> extProvider=new ExtendableObjectDataProvider<XConfigRegionBE>(_currentDb);
					extProvider.Delete(region);
				}

				_currentDb.ExecuteCommand(sql, dbParams2);

				toReturn=true;
			}
			catch (Exception exp)
			{
				Log.Write(exp);
				throw exp;
			}

			return toReturn;
		}

		public bool Save(XConfigRegionBE Entity,bool isNew)
		{
			bool toReturn=false;

			try
			{
				if (isNew)
				{
					Insert(Entity);
				}
				else
				{
					Update(Entity);
				}

				toReturn=true;
			}
			catch (Exception exp)
			{
				Log.Write(exp);
				throw exp;
			}

			return toReturn;
		}

		private void Insert(XConfigRegionBE region)
		{
			DbParameter[] dbParams=new DbParameter[4];

			// Id is not inserted. The select max(id) in the same batch returns the new Id, which
			// is copied into region.Id.
			string sql=
				@"insert into xconfigregions
					          (
					KeyId, CountryId, Description
					          )
					          values
					          (
					@p_KeyId, @p_CountryId, @p_Description
					          );select max(id) from xconfigregions;";

			try
			{
				dbParams[0]=_currentDb.CreateParameter("@p_id",region.Id);
				dbParams[1]=_currentDb.CreateParameter("@p_KeyId",region.KeyId);
				dbParams[2]=_currentDb.CreateParameter("@p_CountryId",region.CountryId);
				dbParams[3]=_currentDb.CreateParameter("@p_Description",region.Description);

				DataRow row = _currentDb.GetDataRow(sql, dbParams);

				// When no row comes back, region.Id keeps whatever value the caller set.
				if (row != null)
				{
					region.Id = Convert.ToInt32(row[0]);
				}

				// The extension data is saved after the row here, so region.Id already holds the
				// Id read back above.
				if(_currentDb.DbType==XdDbType.MySql)
				{
					ExtendableObjectDataProvider<XConfigRegionBE> extProvider=new ExtendableObjectDataProvider<XConfigRegionBE>(_currentDb);
					extProvider.Save(region, false);
				}
				
			}
			catch (Exception exp)
			{
				Log.Write(exp);
				throw exp;
			}
		}

		/// <summary>
		/// Only Description changes. KeyId and CountryId stay as stored, and the row is found by
		/// Id.
		/// </summary>
		private void Update(XConfigRegionBE region)
		{
			DbParameter[] dbParams=new DbParameter[4];

			string sql=
				@"update xconfigregions
					set
					Description = @p_Description
			          Where Id = @p_id;";

			try
			{
				dbParams[0]=_currentDb.CreateParameter("@p_id",region.Id);
				dbParams[1]=_currentDb.CreateParameter("@p_keyId",region.KeyId);
				dbParams[2]=_currentDb.CreateParameter("@p_countryId",region.CountryId);
				dbParams[3]=_currentDb.CreateParameter("@p_description",region.Description);

				if(_currentDb.DbType==XdDbType.MySql)
				{
					ExtendableObjectDataProvider<XConfigRegionBE> extProvider=new ExtendableObjectDataProvider<XConfigRegionBE>(_currentDb);
					extProvider.Save(region, false);
				}

				_currentDb.ExecuteCommand(sql, dbParams);
			}
			catch (Exception exp)
			{
				Log.Write(exp);
				throw exp;
			}
		}

		/// <summary>
		/// The next suggested ID.
		/// </summary>
		/// <returns>Highest id plus one.</returns>
		public int GetNextSugestedId()
		{
			// ifnull makes an empty table give 1. With Ids 1, 2 and 7 the result is 8, so gaps are
			// never reused.
			string sql = "select ifnull(max(id),0) + 1 as Id from XConfigRegions";
			DataRow row = _currentDb.GetDataRow(sql);

			if(row != null)
			{
				return Convert.ToInt32 (row[0].ToString());
			}

			// Returns 0 only when the query yields no row at all.
			return 0;
		}
		
		#endregion
	}
}
