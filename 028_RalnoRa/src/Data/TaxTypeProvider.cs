/*
 * Reads and writes tax types in xconfigtaxestypes as XConfigTaxTypeBE objects keyed by the text
 * KeyId. Get and GetAll read them. Delete removes a type by key without checking whether anything
 * uses it. Save sends the entity to Insert or to Update, which changes only Description. Unlike
 * the other tax providers in this document, none of its writes touch extension data.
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

	public class TaxTypeProvider : IEntityProvider<XConfigTaxTypeBE>
	{
		DbUniversal _currentDb=null;

		#region Constructors
		public TaxTypeProvider():base()
		{
			_currentDb = Db.CurrentDatabase;
		}

		public TaxTypeProvider (DbUniversal context)
		{
			_currentDb = context;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns null when no row matches. The returned KeyId is the argument upper-cased rather
		/// than the stored value; for example, "abc" comes back as "ABC".
		/// </summary>
		public XConfigTaxTypeBE Get (String KeyId)
		{
			DbParameter[] dbParams=new DbParameter[1];

			string sql=
				@"select 
                    KeyId, Description
                              from xconfigtaxestypes
                              Where KeyId = @p_keyId          ";

			// Created before the query, but returned only when a row is found.
			XConfigTaxTypeBE taxType = new XConfigTaxTypeBE();

			try
			{
				dbParams[0]=_currentDb.CreateParameter("@p_keyId",KeyId);

				DataRow row = _currentDb.GetDataRow(sql, dbParams);

				if (row != null)
				{
					taxType.KeyId = KeyId.ToUpper();

					if (!row.IsNull("Description"))
					{
						taxType.Description = row["Description"].ToString();
					}
					else
					{
						taxType.Description = "";
					}
					return taxType;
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
		/// No ORDER BY, so row order is up to the database. NULL columns come out as empty strings
		/// through DBNull.ToString().
		/// </summary>
		public List<XConfigTaxTypeBE> GetAll()
		{
			List<XConfigTaxTypeBE> list=new List<XConfigTaxTypeBE>();

			const string sql=
				"select KeyId, Description from XConfigTaxesTypes;";

			DataTable dt = _currentDb.GetDataTable(sql);

			XConfigTaxTypeBE taxType = null;

			if (dt != null)
			{
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					taxType = new XConfigTaxTypeBE();
					taxType.KeyId = dt.Rows[i]["KeyId"].ToString();
					taxType.Description = dt.Rows[i]["Description"].ToString();

					list.Add(taxType);
				}
			}

			return list;
		}

		/// <summary>
		/// Deletes by KeyId alone and returns true once ExecuteCommand finishes without an
		/// exception, whether or not a row matched.
		/// </summary>
		public bool Delete (XConfigTaxTypeBE taxType)
		{
			DbParameter[] dbParams=new DbParameter[1];

			string sql=
				@"delete from xconfigtaxestypes Where KeyId = @p_KeyId;";

			bool toReturn=false;

			try
			{
				dbParams[0]=_currentDb.CreateParameter("@p_KeyId",taxType.KeyId);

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

		public bool Save(XConfigTaxTypeBE Entity,bool isNew)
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
		/// KeyId is written as given; it is not upper-cased the way Get returns it.
		/// </summary>
		private void Insert(XConfigTaxTypeBE taxType)
		{
			DbParameter[] dbParams=new DbParameter[2];

			string sql=
				@"insert into xconfigtaxestypes
		          (
					KeyId, Description
					          )
					          values
					          (
					@p_KeyId, @p_Description
					          )";

			try
			{
				dbParams[0]=_currentDb.CreateParameter("@p_KeyId",taxType.KeyId);
				dbParams[1]=_currentDb.CreateParameter("@p_Description",taxType.Description);

				_currentDb.ExecuteCommand(sql, dbParams);
			}
			catch (Exception exp)
			{
				Log.Write(exp);
				throw exp;
			}
		}

		/// <summary>
		/// KeyId identifies the row and is not changed; only Description is written.
		/// </summary>
		private void Update(XConfigTaxTypeBE taxType)
		{
			DbParameter[] dbParams=new DbParameter[2];

			string sql=
				@"update xconfigtaxestypes
                          set
                Description = @p_Description
                          Where KeyId = @p_KeyId;";

			try
			{
				dbParams[0]=_currentDb.CreateParameter("@p_KeyId",taxType.KeyId);
				dbParams[1]=_currentDb.CreateParameter("@p_Description",taxType.Description);

				_currentDb.ExecuteCommand(sql, dbParams);
			}
			catch (Exception exp)
			{
				Log.Write(exp);
				throw exp;
			}
		}

		/// <summary>
		/// Counts the non-null keyid values. Any exception is replaced by a new one carrying
		/// translated message 7 and is not logged.
		/// </summary>
		int Count()
		{
			int toReturn;

			try
			{
				toReturn=Convert.ToInt32(_currentDb.ExecuteScalarCommand("select count(keyid) from xconfigtaxestypes;"));
			}
			catch
			{
				throw new Exception(Language.Translate(7));
			}

			return toReturn;
		}
		#endregion
	}
}
