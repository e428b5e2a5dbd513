/*
 * Reads and writes country rows in xconfigcountries as XConfigCountryBE objects through one
 * DbUniversal connection, either the current database or one passed in. Get maps a single row and
 * turns NULL text columns into empty strings, GetAll maps every row ordered by Id, and Save routes
 * to the private Insert or Update according to isNew. Delete refuses a country still referenced by
 * XConfigRegions. On MySql, each write also passes the entity to ExtendableObjectDataProvider
 * before the main SQL runs. Most methods log an exception and rethrow it, so a true result means
 * the SQL completed.
 */
namespace RalnoRa.Data
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using RalnoRa.Entities;
	using RalnoRa.Utils;
	using RalnoRa.Data.Providers;

	public class TaxCountryProvider : IEntityProvider<XConfigCountryBE>
	{
		/// <summary>
		/// Connection used by every query in this class; a constructor sets it and nothing replaces
		/// it afterwards.
		/// </summary>
		DbUniversal _currentDb=null;

		#region Constructors
		/// <summary>
		/// Captures Db.CurrentDatabase once, so if the current database changes later, this
		/// instance keeps the connection it started with.
		/// </summary>
		public TaxCountryProvider ():base()
		{
			_currentDb = Db.CurrentDatabase;
		}

		/// <summary>
		/// Lets the caller share one connection between this provider and others built on the same
		/// context.
		/// </summary>
		public TaxCountryProvider (DbUniversal context)
		{
			_currentDb = context;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns null when no row has this Id. Id is not selected, so it is copied from the
		/// argument into the result.
		/// </summary>
		public XConfigCountryBE Get(int id)
		{
			DbParameter[] dbParams=new DbParameter[1];

			string sql=
				@"select 
                    KeyId, ShortDescription, Description
                    from xconfigcountries
                    Where Id = @p_Id          ";

			try
			{
				dbParams[0]=_currentDb.CreateParameter("@p_Id",id);

				DataRow row = _currentDb.GetDataRow(sql, dbParams);

				if (row != null)
				{
					XConfigCountryBE item = new XConfigCountryBE();
					item.Id = id;

					// NULL columns become empty strings, so this method never returns null text
					// fields.
					if (!row.IsNull("KeyId"))
					{
						item.KeyId = row["KeyId"].ToString();
					}
					else
					{
						item.KeyId = "";
					}

					if (!row.IsNull("ShortDescription"))
					{
						item.ShortDescription = row["ShortDescription"].ToString();
					}
					else
					{
						item.ShortDescription = "";
					}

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

		/// <summary>
		/// Unlike Get, there are no NULL checks here. DBNull.ToString() already gives an empty
		/// string, but a NULL Id would reach Convert.ToInt32 as an empty string and fail to parse.
		/// </summary>
		public List<XConfigCountryBE> GetAll ()
		{
			List<XConfigCountryBE> list=new List<XConfigCountryBE>();

			const string sql=
				"select Id,KeyId,ShortDescription,Description from XConfigCountries order by Id;";

			// A null table gives an empty list rather than null.
			DataTable dt = _currentDb.GetDataTable(sql);

			XConfigCountryBE taxCountry = null;

			if (dt != null)
			{
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					taxCountry = new XConfigCountryBE();
					taxCountry.Id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());
					taxCountry.KeyId = dt.Rows[i]["KeyId"].ToString();
					taxCountry.ShortDescription = dt.Rows[i]["ShortDescription"].ToString();
					taxCountry.Description = dt.Rows[i]["Description"].ToString();

					list.Add(taxCountry);
				}
			}

			return list;
		}

		/// <summary>
		/// Any referencing region makes this throw before anything is deleted. That check sits
		/// outside the try, so it is not logged. On MySql the extension data goes before the
		/// country row.
		/// </summary>
		public bool Delete(XConfigCountryBE country)
		{
			DbParameter[] dbParams={
					 _currentDb.CreateParameter("@p_Id",country.Id)
						};

			// Any returned row means at least one XConfigRegions row has this CountryId.
			DataTable dt = _currentDb.GetDataTable("select 1 from XConfigRegions where CountryId = @p_Id", dbParams );
			if (dt != null && dt.Rows.Count > 0)
			{
				throw new Exception( "Country in use." );
			}

			DbParameter[] dbParams2=new DbParameter[1];

			string sql=
				@"delete from xconfigcountries
                    Where Id = @p_Id;";

			bool toReturn=false;

			try
			{
				dbParams2[0]=_currentDb.CreateParameter("@p_Id",country.Id);

				// Only MySql removes extension data; other database types delete just the country
				// row.
				if (_currentDb.DbType==DatabaseType.MySql)
				{
					ExtendableObjectDataProvider<XConfigCountryBE> extProvider=new ExtendableObjectDataProvider<XConfigCountryBE>(_currentDb);
					extProvider.Delete(country);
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

		public bool Save(XConfigCountryBE Entity,bool isNew)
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

		/// <summary>
		/// The caller supplies Id, and the insert writes it explicitly instead of letting the
		/// database assign one.
		/// </summary>
		private void Insert(XConfigCountryBE country)
		{
			DbParameter[] dbParams=new DbParameter[4];

			string sql=
				@"insert into xconfigcountries
					          (
					Id,KeyId, ShortDescription, Description
					          )
					          values
					          (
					@p_Id, @p_KeyId, @p_ShortDescription, @p_Description
					          )";

			try
			{
				dbParams[0]=_currentDb.CreateParameter("@p_Id",country.Id);
				dbParams[1]=_currentDb.CreateParameter("@p_KeyId",country.KeyId);
				dbParams[2]=_currentDb.CreateParameter("@p_ShortDescription",country.ShortDescription);
				dbParams[3]=_currentDb.CreateParameter("@p_Description",country.Description);

				// On MySql the extension data is saved, with isNew false, before the country row
				// is inserted.
				if(_currentDb.DbType==DatabaseType.MySql)
				{
					ExtendableObjectDataProvider<XConfigCountryBE> extProvider=new ExtendableObjectDataProvider<XConfigCountryBE>(_currentDb);
					extProvider.Save(country, false);
				}

				_currentDb.ExecuteCommand(sql, dbParams);
			}
			catch (Exception exp)
			{
				Log.Write(exp);
				throw exp;
			}
		}

		private void Update(XConfigCountryBE country)
		{
			DbParameter[] dbParams=new DbParameter[4];

			// Id locates the row and is not changed; the three text columns are all overwritten.
			string sql=
				@"update xconfigcountries
                  set
                    KeyId = @p_KeyId, ShortDescription = @p_ShortDescription, Description = @p_Description
                    Where Id = @p_Id;";

			try
			{
				dbParams[0]=_currentDb.CreateParameter("@p_Id",country.Id);
				dbParams[1]=_currentDb.CreateParameter("@p_KeyId",country.KeyId);
				dbParams[2]=_currentDb.CreateParameter("@p_ShortDescription",country.ShortDescription);
				dbParams[3]=_currentDb.CreateParameter("@p_Description",country.Description);

				if(_currentDb.DbType==DatabaseType.MySql)
				{
					ExtendableObjectDataProvider<XConfigCountryBE> extProvider=new ExtendableObjectDataProvider<XConfigCountryBE>(_currentDb);
					extProvider.Save(country, false);
				}

				_currentDb.ExecuteCommand(sql, dbParams);
			}
			catch (Exception exp)
			{
				Log.Write(exp);
				throw exp;
			}
		}
		
		#endregion

		/// <summary>
		/// Non-numeric or out-of-range text gives null, the same as a missing row. For example,
		/// "12" looks up Id 12, while "abc" returns null without querying.
		/// </summary>
		public XConfigCountryBE Get(string id)
		{
		    int number;
		    return int.TryParse(id, out number) ? Get(number) : null;
		}

		/// <summary>
		/// Always throws NotSupportedException, so this provider cannot fill an existing entity.
		/// </summary>
		public void Fill(XConfigCountryBE Entity)
		{
		    throw new System.NotSupportedException();
		}
	}
}
