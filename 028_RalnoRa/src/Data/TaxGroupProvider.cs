/*
 * Maps rows of xconfigtaxesgroups to XConfigTaxGroupBE objects. Each row is keyed by tax code, tax
 * type key and region, and points to one TaxId. Get and GetAll read them, Delete removes extension
 * data and then the row, and Save sends the entity to Insert or Update. Insert first caps how many
 * groups a tax code may have in one region, using CountGroup. Both writes then open a transaction
 * on the shared connection, copy the group's tax type onto the referenced tax through a
 * TaxProvider on that same connection, and run the group SQL. A failure rolls back, is logged and
 * is rethrown.
 */
namespace RalnoRa.Data
{
	using System;
	using System.Data;
	using System.Data.Common;
	using RalnoRa.Entities;
	using RalnoRa.Utils;
	using RalnoRa.Utils.Localization;
	using System.Collections.Generic;
	using RalnoRa.Data.Providers;

	public class TaxGroupProvider : IEntityProvider<XConfigTaxGroupBE>
	{
		DbUniversal _currentDb=null;

		#region Constructors
		public TaxGroupProvider() : base()
		{
			_currentDb = Db.CurrentDatabase;
		}

		public TaxGroupProvider (DbUniversal context)
		{
			_currentDb = context;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Looks up a group by its three-part key and returns null when none matches. The key
		/// fields come from the arguments, and a NULL TaxId becomes 0.
		/// </summary>
		public XConfigTaxGroupBE Get (int taxCodeId, String taxTypeKeyId, int regionId)
		{

			DbParameter[] dbParams=new DbParameter[3];

			string sql=
				@"select 
					TaxId
		          from xconfigtaxesgroups
		          Where 
					TaxCodeId = @p_TaxCodeId and 
					TaxTypeKeyId = @p_taxTypeKeyId and 
					RegionId = @p_regionId;";

			try
			{
				dbParams[0]=_currentDb.CreateParameter("@p_taxCodeId",taxCodeId);
				dbParams[1]=_currentDb.CreateParameter("@p_taxTypeKeyId",taxTypeKeyId);
				dbParams[2]=_currentDb.CreateParameter("@p_regionId",regionId);

				DataRow row = _currentDb.GetDataRow(sql, dbParams);

				if (row != null)
				{
					XConfigTaxGroupBE taxGroup = new XConfigTaxGroupBE();

					taxGroup.TaxCodeId = taxCodeId;
					taxGroup.TaxTypeKeyId = taxTypeKeyId;
					taxGroup.RegionId = regionId;

					if (!row.IsNull("TaxId"))
					{
						taxGroup.TaxId = Convert.ToInt32(row["TaxId"].ToString());
					}
					else
					{
						taxGroup.TaxId = 0;
					}

					return taxGroup;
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
		/// Same as GetAll with an empty filter, which returns every row.
		/// </summary>
		public List<XConfigTaxGroupBE> GetAll()
		{
			return GetAll( "" );
		}

		/// <summary>
		/// The filter text is placed as-is after WHERE. For example, "RegionId = 3" gives "...
		/// XConfigTaxesGroups  where RegionId = 3;", and an empty filter simply removes the
		/// placeholder. There is no ORDER BY.
		/// </summary>
		public List<XConfigTaxGroupBE> GetAll(  string filter )
		{
			if (filter != "")
			{
				filter = " where " + filter;
			}

			string sql= @"select TaxCodeId, TaxTypeKeyId, RegionId, TaxId from XConfigTaxesGroups <<WHERE>>;";

			sql = sql.Replace("<<WHERE>>", filter);

			List<XConfigTaxGroupBE> list=new List<XConfigTaxGroupBE>();

			DataTable dt = _currentDb.GetDataTable(sql);

			XConfigTaxGroupBE taxGroup = null;

			if (dt != null)
			{
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					taxGroup = new XConfigTaxGroupBE();

					// No NULL checks here: a NULL numeric column arrives as an empty string, which
					// Convert.ToInt32 cannot parse.
					taxGroup.TaxCodeId = Convert.ToInt32(dt.Rows[i]["TaxCodeId"].ToString());
					taxGroup.TaxTypeKeyId = dt.Rows[i]["TaxTypeKeyId"].ToString();
					taxGroup.RegionId = Convert.ToInt32(dt.Rows[i]["RegionId"].ToString());

					taxGroup.TaxId = Convert.ToInt32(dt.Rows[i]["TaxId"].ToString());

					list.Add(taxGroup);
				}
			}

			return list;
		}

		/// <summary>
		/// Extension data is removed on every database type, not only MySql, and before the group
		/// row. No in-use check is made.
		/// </summary>
		public bool Delete (XConfigTaxGroupBE taxGroup)
		{
			DbParameter[] dbParams=new DbParameter[3];

			string sql=
				@"delete from xconfigtaxesgroups
					Where TaxCodeId = @p_TaxCodeId and TaxTypeKeyId = @p_taxTypeKeyId and RegionId = @p_regionId;";

			bool toReturn=false;

			try
			{
				new ExtendableObjectDataProvider<XConfigTaxGroupBE>(_currentDb).Delete(taxGroup);

				dbParams[0]=_currentDb.CreateParameter("@p_taxCodeId",taxGroup.TaxCodeId);
				dbParams[1]=_currentDb.CreateParameter("@p_taxTypeKeyId",taxGroup.TaxTypeKeyId);
				dbParams[2]=_currentDb.CreateParameter("@p_regionId",taxGroup.RegionId);

				_currentDb.ExecuteCommand(sql, dbParams);

				toReturn=true;
			}
			catch (Exception exp)
			{
				Log.Write(exp);
				throw exp;
			}

			return toReturn;
		}

		public bool Save(XConfigTaxGroupBE Entity,bool isNew)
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

		private void Insert(XConfigTaxGroupBE taxGroup)
		{
			DbParameter[] dbParams=new DbParameter[4];

			string sql=
				@"insert into xconfigtaxesgroups
					          (
					TaxCodeId, TaxTypeKeyId, RegionId, TaxId
					          )
					          values
					          (
					@p_TaxCodeId, @p_TaxTypeKeyId, @p_RegionId, @p_TaxId
					          )";

			try
			{
				// Counts existing groups for this tax code and region across all tax types. With
				// ClientCountryCode 34, two existing groups block the insert; with any other code,
				// one is enough.
				int cont = CountGroup(taxGroup.TaxCodeId, taxGroup.RegionId);

				if (SolroMex.ClientCountryCode == 34)
				{
					if (cont >= 2)
					{
						throw new Exception (Language.Translate(36866));
					}
				}
				else
				{
					if (cont >= 1)
					{
						throw new Exception (Language.Translate(36866));
					}
				}

				// From here to the commit, all writes share one transaction on _currentDb. The
				// TaxProvider below joins it because it is built on the same connection.
				_currentDb.StartTransaction();

				dbParams[0]=_currentDb.CreateParameter("@p_TaxCodeId",taxGroup.TaxCodeId);
				dbParams[1]=_currentDb.CreateParameter("@p_TaxTypeKeyId",taxGroup.TaxTypeKeyId);
				dbParams[2]=_currentDb.CreateParameter("@p_RegionId",taxGroup.RegionId);
				dbParams[3]=_currentDb.CreateParameter("@p_TaxId",taxGroup.TaxId);

				TaxProvider _taxProvider = new TaxProvider(_currentDb);
				// The tax named by TaxId gets this group's TaxTypeKeyId as its TaxType and is
				// saved through InsertOrUpdate before the group row is written.
				XConfigTaxesBE tax = _taxProvider.Get(taxGroup.TaxId);
				tax.TaxType = taxGroup.TaxTypeKeyId;

				_taxProvider.InsertOrUpdate(tax);

				if(_currentDb.DbType==XdDbType.MySql)
				{
					new ExtendableObjectDataProvider<XConfigTaxGroupBE>(_currentDb).Save(taxGroup, false);
				}

				// The group row goes in last, and CommitTransaction makes the tax change, the
				// extension data and the row permanent together.
				_currentDb.ExecuteCommand(sql, dbParams);

				_currentDb.CommitTransaction();
			}
			catch (Exception exp)
			{
				_currentDb.RollbackTransaction();

				Log.Write(exp);
				throw exp;
			}
		}

		/// <summary>
		/// Only TaxId can change, and the three key columns locate the row. It uses the same
		/// transaction and tax-type steps as Insert, but has no count limit.
		/// </summary>
		private void Update(XConfigTaxGroupBE taxGroup)
		{
			DbParameter[] dbParams=new DbParameter[4];

			string sql=
				@"update xconfigtaxesgroups
                  set
					TaxId = @p_TaxId
                  Where 
					TaxCodeId = @p_TaxCodeId and 
					TaxTypeKeyId = @p_taxTypeKeyId and 
					RegionId = @p_regionId;";

			try
			{
				_currentDb.StartTransaction();

				dbParams[0]=_currentDb.CreateParameter("@p_TaxCodeId",taxGroup.TaxCodeId);
				dbParams[1]=_currentDb.CreateParameter("@p_TaxTypeKeyId",taxGroup.TaxTypeKeyId);
				dbParams[2]=_currentDb.CreateParameter("@p_RegionId",taxGroup.RegionId);
				dbParams[3]=_currentDb.CreateParameter("@p_TaxId",taxGroup.TaxId);

				TaxProvider _taxProvider = new TaxProvider(_currentDb);
				XConfigTaxesBE tax = _taxProvider.Get(taxGroup.TaxId);
				tax.TaxType = taxGroup.TaxTypeKeyId;

				_taxProvider.InsertOrUpdate(tax);

				if(_currentDb.DbType==XdDbType.MySql)
				{
					new ExtendableObjectDataProvider<XConfigTaxGroupBE>(_currentDb).Save(taxGroup, false);
				}

				_currentDb.ExecuteCommand(sql, dbParams);

				_currentDb.CommitTransaction();
			}
			catch (Exception exp)
			{
				_currentDb.RollbackTransaction();

				Log.Write(exp);
				throw exp;
			}
		}

		/// <summary>
		/// Copies into XConfigTaxesLinks each TaxCodeKeyId/TaxTypeKeyId pair from
		/// XConfigTaxesGroups that has no link yet. The left join finds these as rows where the
		/// link Id is null.
		/// </summary>
		[Obsolete("Not used anymore but needed for database creation")]
		private void XConfigTaxGroupMakeLinks()
		{
			string sql=
				@"
				insert into XConfigTaxesLinks (TaxCodeKeyId, TaxTypeKeyId)    
				select
				    XConfigTaxesGroups.TaxCodeKeyId,
				    XConfigTaxesGroups.TaxTypeKeyId
				    from XConfigTaxesGroups
				    left join XConfigTaxesLinks on
				        XConfigTaxesGroups.TaxCodeKeyId = XConfigTaxesLinks.TaxCodeKeyId and
				        XConfigTaxesGroups.TaxTypeKeyId = XConfigTaxesLinks.TaxTypeKeyId 
				    where
				        XConfigTaxesLinks.Id is null
					order by
						XConfigTaxesGroups.TaxId
				";

			_currentDb.ExecuteCommand(sql);
		}

		/// <summary>
		/// Returns the number of groups for this tax code in this region, whatever their tax type.
		/// count(*) already yields 0 when no rows match, and the first cell of the first row is
		/// read.
		/// </summary>
		public int CountGroup(int taxCodeId, int taxRegionId)
		{
			string sql = @"
				select 
					ifnull(count(*),0) as cont 
					from xconfigtaxesgroups
				where
					taxcodeid = @p_taxCodeId and
					regionid = @p_taxRegionId;
			";

			DbParameter[] dbParams = {
				_currentDb.CreateParameter("@p_taxCodeId", taxCodeId),
				_currentDb.CreateParameter("@p_taxRegionId", taxRegionId),
			};

			try
			{
				DataTable dt = _currentDb.GetDataTable(sql, dbParams);

				return Convert.ToInt32(dt.Rows[0][0].ToString());
			}
			catch (Exception exp)
			{
				Log.Write(exp);
				throw exp;
			}
		}

		#endregion
	}
}
