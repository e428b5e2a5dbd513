/*
 * Maps rows of XConfigTaxes to XConfigTaxesBE and writes them back through the DbUniversal
 * connection held in _currentDb. Besides get, list, delete and save, it answers questions that
 * span tables. These are: which taxes no tax code uses through XConfigTaxesGroups, which taxes the
 * items of given groups carry in the terminal's region, whether any document line still uses a
 * tax, and which id comes next. Save, Delete and the private Insert and Update log and then throw,
 * while InsertOrUpdate logs and returns 0. Exemption reasons come from two stores: the
 * XConfigTaxesExemptions table and a list kept through Framework.ConfigHelper.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.Linq;

using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data.Providers;

namespace RalnoRa.Data
{
	public class TaxProvider: IEntityProvider<XConfigTaxesBE>
	{
	  
	  /// <summary>
	  /// Connection for every query here; a constructor sets it and nothing changes it afterwards.
	  /// </summary>
	  private DbUniversal _currentDb;
      
      /// <summary>
      /// Binds to Db.CurrentDatabase as it is at construction; a later change of the current
      /// database does not reach this instance.
      /// </summary>
      public TaxProvider ()
      {
        _currentDb = Db.CurrentDatabase;
      }
      
      public TaxProvider (DbUniversal context)
      {
        _currentDb = context;
      }
      
      public XConfigTaxesBE Get(string keyId){
      	throw new NotImplementedException();
      }
      
      /// <summary>
      /// Returns null when no row matches. Each column is copied only when it is not NULL, so a
      /// NULL column leaves the entity's default for that property. Tax is read as text and parsed
      /// by StringUtils.StringToDecimal.
      /// </summary>
      public XConfigTaxesBE Get(int xconfigTaxesId)
      { 
        
        try
        {

          string qSelect = @"Select
    						Description,
						    Tax, DocumentDescription, TaxCode, TaxType, ExemptionKeyId
    						From XConfigTaxes
    						Where
        						Id = @p_id;";

          DbParameter[] _params = new DbParameter[1];


          _params[0] = _currentDb.CreateParameter("@p_id", xconfigTaxesId);


          DataRow rowXconfigTaxes = _currentDb.GetDataRow(qSelect, _params);

          if (rowXconfigTaxes != null)
          {

            var xconfigTaxesBE = new XConfigTaxesBE();
            xconfigTaxesBE.Id = xconfigTaxesId;
            if(!rowXconfigTaxes.IsNull("Description")){
				xconfigTaxesBE.Description = rowXconfigTaxes["Description"].ToString();
			}
			if(!rowXconfigTaxes.IsNull("Tax")){
				xconfigTaxesBE.Tax = StringUtils.StringToDecimal(rowXconfigTaxes["Tax"].ToString());
			}
			if(!rowXconfigTaxes.IsNull("DocumentDescription")){
				xconfigTaxesBE.DocumentDescription = rowXconfigTaxes["DocumentDescription"].ToString();
			}
			if(!rowXconfigTaxes.IsNull("TaxCode")){
				xconfigTaxesBE.TaxCode = rowXconfigTaxes["TaxCode"].ToString();
			}
			if(!rowXconfigTaxes.IsNull("TaxType")){
				xconfigTaxesBE.TaxType = rowXconfigTaxes["TaxType"].ToString();
			}
			if(!rowXconfigTaxes.IsNull("ExemptionKeyId")){
				xconfigTaxesBE.ExemptionKeyId = rowXconfigTaxes["ExemptionKeyId"].ToString();
			}
            
            return xconfigTaxesBE;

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
      /// Rows come ordered by Id. The ifnull in the query makes a NULL ExemptionKeyId an empty
      /// string, and other NULL text columns become empty through DBNull.ToString. A null table
      /// gives null, not an empty list.
      /// </summary>
      public List<XConfigTaxesBE> GetAll()
      { 
        try
        {

          DataTable dtXconfigTaxes = new DataTable();

          			string qSelectAll = @"
   Select
    Id,
    Description,
    Tax,
    DocumentDescription,
    TaxCode,
    TaxType,
    ifnull(ExemptionKeyId,'') as ExemptionKeyId
    From XConfigTaxes
    Order By Id ;";

          List<XConfigTaxesBE> xconfigTaxesColl = new List<XConfigTaxesBE>();

          dtXconfigTaxes = _currentDb.GetDataTable(qSelectAll);

          if (dtXconfigTaxes != null)
          {

            for (int i = 0; i < dtXconfigTaxes.Rows.Count; i++)
            {

              XConfigTaxesBE xconfigTaxesEnt = new XConfigTaxesBE();
              xconfigTaxesEnt.Id = Convert.ToInt32(dtXconfigTaxes.Rows[i]["Id"].ToString());
              xconfigTaxesEnt.Description = dtXconfigTaxes.Rows[i]["Description"].ToString();
              xconfigTaxesEnt.Tax = StringUtils.StringToDecimal(dtXconfigTaxes.Rows[i]["Tax"].ToString());
              xconfigTaxesEnt.DocumentDescription = dtXconfigTaxes.Rows[i]["DocumentDescription"].ToString();
              xconfigTaxesEnt.TaxCode = dtXconfigTaxes.Rows[i]["TaxCode"].ToString();
              xconfigTaxesEnt.TaxType = dtXconfigTaxes.Rows[i]["TaxType"].ToString();
              xconfigTaxesEnt.ExemptionKeyId = dtXconfigTaxes.Rows[i]["ExemptionKeyId"].ToString();
              xconfigTaxesColl.Add(xconfigTaxesEnt);

            }

            return xconfigTaxesColl;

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
      /// Does not check whether documents use the tax; CanDelete answers that and is not called
      /// here. Returns true or throws.
      /// </summary>
      public bool Delete(XConfigTaxesBE xconfigTaxes)
      { 
        DbParameter[] _params = new DbParameter[1];

        string qDelete = @"Delete from XConfigTaxes
    						Where
        						Id = @p_id;";

        try
        {

          // On MySQL the ExtendableObjectDataProvider delete runs first; if it throws, the row is
          // not deleted.
          if (_currentDb.DbType == DbTypes.MySQL)
          {
            new ExtendableObjectDataProvider<XConfigTaxesBE>
              (_currentDb).Delete(xconfigTaxes);
          }

          _params[0] = _currentDb.CreateParameter("@p_id",
                    xconfigTaxes.Id);


          _currentDb.ExecuteCommand(qDelete, _params);

          return true;

        }
        catch (Exception ex)
        {
          Log.Write(ex);
          throw ex;
        }
      }
      /// <summary>
      /// isNew picks Insert or Update. Errors are logged inside those methods and again here, then
      /// rethrown.
      /// </summary>
      public bool Save(XConfigTaxesBE Entity, bool isNew)
      { 
        try
        {

          if (isNew)
          {
            this.Insert(Entity);
          }
          else
          {
            this.Update(Entity);
          }


          return true;

        }
        catch (Exception ex)
        {
          Log.Write(ex);
          throw ex;
        }
      }
      
      
      /// <summary>
      /// Writes all eight columns, including the Id chosen by the caller and a SyncStamp set to the
      /// local time of the call.
      /// </summary>
      private void Insert(XConfigTaxesBE xconfigTaxes)
      { 
        DbParameter[] _params = new DbParameter[8];

        string qInsert = @"Insert into XConfigTaxes
(
    Id,
    Description,
    Tax,
    DocumentDescription,
    TaxCode,
    SyncStamp,
    TaxType,
    ExemptionKeyId
)
values
(
    @p_id,
    @p_description,
    @p_tax,
    @p_documentDescription,
    @p_taxCode,
    @p_syncStamp,
    @p_taxType,
    @p_exemptionKeyId
);";

        try
        {

          _params[0] = _currentDb.CreateParameter("@p_id",
                    xconfigTaxes.Id);
          _params[1] = _currentDb.CreateParameter("@p_description",
                    xconfigTaxes.Description);
          _params[2] = _currentDb.CreateParameter("@p_tax",
                    xconfigTaxes.Tax);
          _params[3] = _currentDb.CreateParameter("@p_documentDescription",
                    xconfigTaxes.DocumentDescription);
          _params[4] = _currentDb.CreateParameter("@p_taxCode",
                    xconfigTaxes.TaxCode);
          _params[5] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
          _params[6] = _currentDb.CreateParameter("@p_taxtype",
                    xconfigTaxes.TaxType);
          _params[7] = _currentDb.CreateParameter("@p_exemptionKeyId",
                    xconfigTaxes.ExemptionKeyId);


          // The ExtendableObjectDataProvider save runs before the row insert on MySQL; both Insert
          // and Update pass isNew false to it.
          if (_currentDb.DbType == DbTypes.MySQL)
          {
            new ExtendableObjectDataProvider<XConfigTaxesBE>
              (_currentDb).Save(xconfigTaxes, false);
          }

          _currentDb.ExecuteCommand(qInsert, _params);


        }
        catch (Exception ex)
        {
          Log.Write(ex);
          throw ex;
        }
      }
      
      /// <summary>
      /// Rewrites every column except Id, which selects the row, and stamps SyncStamp with the
      /// current local time.
      /// </summary>
      private void Update(XConfigTaxesBE xconfigTaxes)
      { 
        DbParameter[] _params = new DbParameter[8];

        string qUpdate = @"Update XConfigTaxes
    Set 
        Description = @p_description,
        Tax = @p_tax,
        DocumentDescription = @p_documentDescription,
        TaxCode = @p_taxCode,
        SyncStamp = @p_syncStamp,
        TaxType = @p_taxType,
        ExemptionKeyId = @p_exemptionKeyId
    Where 
        Id = @p_id;";

        try
        {


          _params[0] = _currentDb.CreateParameter("@p_id",
                    xconfigTaxes.Id);
          _params[1] = _currentDb.CreateParameter("@p_description",
                    xconfigTaxes.Description);
          _params[2] = _currentDb.CreateParameter("@p_tax",
                    xconfigTaxes.Tax);
          _params[3] = _currentDb.CreateParameter("@p_documentDescription",
                    xconfigTaxes.DocumentDescription);
          _params[4] = _currentDb.CreateParameter("@p_taxCode",
                    xconfigTaxes.TaxCode);
          _params[5] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
          _params[6] = _currentDb.CreateParameter("@p_taxtype",
                    xconfigTaxes.TaxType);
          _params[7] = _currentDb.CreateParameter("@p_exemptionKeyId",
                    xconfigTaxes.ExemptionKeyId);


          if (_currentDb.DbType == DbTypes.MySQL)
          {
            new ExtendableObjectDataProvider<XConfigTaxesBE>
              (_currentDb).Save(xconfigTaxes, false);
          }

          _currentDb.ExecuteCommand(qUpdate, _params);

        }
        catch (Exception ex)
        {
          Log.Write(ex);
          throw ex;
        }
      }
      public void Fill(XConfigTaxesBE Entity)
      { 
      	throw new NotImplementedException();
      }
      
      /// <summary>
      /// Gets all available taxes
      /// </summary>
      public List<XConfigTaxesBE> GetAvailableTaxes(){
      	
      	List<XConfigTaxesBE> taxesColl = new List<XConfigTaxesBE>();
        DataTable dtTaxes = new DataTable();
        XConfigTaxesBE taxBe;

		// The left join keeps every tax, and the is null test then keeps only taxes with no
		// XConfigTaxesGroups row, that is, taxes not yet tied to any tax code and region. Example:
		// taxes 1, 2 and 3, with groups using only tax 2, give 1 and 3 in Id order.
		string query = @"
				select
				    XConfigTaxes.Id as Id,
				    XConfigTaxes.Description as Description,  
					XConfigTaxes.Tax as Tax, 
			        XConfigTaxes.DocumentDescription as DocumentDescription,
				    TaxCode as TaxCode,
				    TaxType as TaxType,
				    ifnull(ExemptionKeyId,'') as ExemptionKeyId
				    from XConfigTaxes
				    left join XConfigTaxesGroups on
				        XConfigTaxes.Id = XConfigTaxesGroups.TaxId
				    where
				        XConfigTaxesGroups.TaxId is null
				    order by
				        XConfigTaxes.Id;";
				        
	  try{
	  
	  		dtTaxes = _currentDb.GetDataTable(query);

          if (dtTaxes!= null)
          {

            for (int i = 0; i < dtTaxes.Rows.Count; i++)
            {

              taxBe = new XConfigTaxesBE();
              
              taxBe.Id = Convert.ToInt32(dtTaxes.Rows[i]["Id"].ToString());
              taxBe.Description = dtTaxes.Rows[i]["Description"].ToString();
              taxBe.Tax = StringUtils.StringToDecimal(dtTaxes.Rows[i]["Tax"].ToString());
              taxBe.DocumentDescription = dtTaxes.Rows[i]["DocumentDescription"].ToString();
              taxBe.TaxCode = dtTaxes.Rows[i]["TaxCode"].ToString();
              taxBe.TaxType = dtTaxes.Rows[i]["TaxType"].ToString();
              taxBe.ExemptionKeyId = dtTaxes.Rows[i]["ExemptionKeyId"].ToString();
              
              taxesColl.Add(taxBe);

            }

            return taxesColl;

          }

          // A null table gives null rather than an empty list.
          return null;

	  }catch(Exception ex){
	  	Log.Write(ex);
        throw ex;
	  }
      }
      
      /// <summary>
      /// The taxes the items of the given item groups carry in the terminal's region (each once,
      /// by id): what a scale is sent as its tax table.
      /// </summary>
      public List<XConfigTaxesBE> GetAvailableForScale(List<int> itemGroupsIds){
        List<XConfigTaxesBE> taxesColl = new List<XConfigTaxesBE>();
        // A null or empty list returns an empty list without querying, which also avoids an empty
        // in clause.
        if (itemGroupsIds == null || itemGroupsIds.Count == 0)
          return taxesColl;

        // The first parameter holds the region from GlobalVars.GlobalXConfigBE. Each group id then
        // gets its own parameter, named by its position, so ids 4 and 9 become @p_groupId0 and
        // @p_groupId1. Skip(1) keeps the region parameter out of the in list.
        var _params = new List<DbParameter> { _currentDb.CreateParameter("@p_regionId", GlobalVars.GlobalXConfigBE.RegionId) };
        for (int i = 0; i < itemGroupsIds.Count; i++)
          _params.Add(_currentDb.CreateParameter("@p_groupId" + i, itemGroupsIds[i]));

        // Items link to tax codes through Items.Tax1, and tax codes link to taxes in the region
        // through XConfigTaxesGroups. distinct keeps one row per tax however many items share it.
        // Only Id, Description and Tax are filled; the other properties keep their defaults.
        string query = @"
				select distinct
				    XConfigTaxes.Id as Id,
				    XConfigTaxes.Description as Description,
				    XConfigTaxes.Tax as Tax
				    from XConfigTaxes
				    inner join XConfigTaxesGroups on XConfigTaxesGroups.TaxId = XConfigTaxes.Id
				    inner join Items on Items.Tax1 = XConfigTaxesGroups.TaxCodeId
				    where
				        XConfigTaxesGroups.RegionId = @p_regionId and
				        Items.GroupId in (" + string.Join(", ", _params.Skip(1).Select(x => x.ParameterName)) + @")
				    order by
				        XConfigTaxes.Id;";

        DataTable dtTaxes = _currentDb.GetDataTable(query, _params.ToArray());
        foreach (DataRow row in dtTaxes.Rows)
        {
          taxesColl.Add(new XConfigTaxesBE
          {
            Id = Convert.ToInt32(row["Id"].ToString()),
            Description = row["Description"].ToString(),
            Tax = StringUtils.StringToDecimal(row["Tax"].ToString())
          });
        }
        return taxesColl;
      }

      /// <summary>
      /// Gets the next sugested identifier.
      /// </summary>
      /// <returns>The next sugested identifier.</returns>
      public int GetNextSugestedId(){
      
      	// The database computes max plus one, so an empty table yields 1 and ids 1, 2 and 7 yield
      	// 8. The 0 below comes back only when no row is returned.
      	string query = "select ifnull(max(id),0) + 1 as Id from XConfigTaxes;";
      	
      	var row = this._currentDb.GetDataRow(query); 
      	
      	if(row != null){
      		return Convert.ToInt32(row[0].ToString());
      	}
      	
      	return 0;
      	
      }
      
      /// <summary>
      /// Looks up the Id first, then runs UPDATE when a row exists and INSERT otherwise. Null text
      /// fields are sent as empty strings, and neither statement sets SyncStamp, unlike Insert and
      /// Update. Returns ExecuteCommand's result; any failure is logged and gives 0 instead of an
      /// exception.
      /// </summary>
      public int InsertOrUpdate(XConfigTaxesBE taxesBE){

          string query;
          
          try{
          
	          query = "";
	          
	          string query2 = " SELECT Id FROM XConfigTaxes WHERE Id = " + taxesBE.Id;
	          
	          var row = this._currentDb.GetDataRow(query2);
	          
	          DbParameter[] _params = new DbParameter[7];
	          _params[0] = _currentDb.CreateParameter("@p_id", taxesBE.Id);
	          _params[1] = _currentDb.CreateParameter("@p_description", (taxesBE.Description != null ? taxesBE.Description : ""));
	          _params[2] = _currentDb.CreateParameter("@p_tax", taxesBE.Tax);
	          _params[3] = _currentDb.CreateParameter("@p_documentDescription", (taxesBE.DocumentDescription != null ? taxesBE.DocumentDescription : ""));
	          _params[4] = _currentDb.CreateParameter("@p_taxCode", (taxesBE.TaxCode != null ? taxesBE.TaxCode : ""));
	          _params[5] = _currentDb.CreateParameter("@p_taxType", (taxesBE.TaxType != null ? taxesBE.TaxType : ""));
	          _params[6] = _currentDb.CreateParameter("@p_exemptionKeyId", (taxesBE.ExemptionKeyId != null ? taxesBE.ExemptionKeyId : ""));
	          
	          if (row != null)
	          {
	              query += " UPDATE XConfigTaxes SET " +
	                      " Description = @p_description, " +
	                      " Tax = @p_tax, " +
	                      " TaxCode = @p_taxCode, " +
	                      " TaxType = @p_taxType, " +
	                      " ExemptionKeyId = @p_exemptionKeyId, " + 
	                      " DocumentDescription = @p_documentDescription " +
							" WHERE Id = @p_id";
	          }
	          else
	          {
	              query += "INSERT INTO XConfigTaxes (Id, Description, Tax, DocumentDescription, TaxCode, TaxType, ExemptionKeyId ) values" +
	                      " (@p_id" +
	                      ",@p_description" +
	                      ",@p_tax" +
	                      ",@p_documentDescription" +
	                      ",@p_taxCode" +
	                      ",@p_taxType" +
	                      ",@p_exemptionKeyId" +
	                      ")";
	          }

			  return this._currentDb.ExecuteCommand(query, _params);
	  		}catch(Exception ex){
	  			Log.Write(ex);
	  			return 0;
	  		}

      }
      
      
      
      /// <summary>
      /// The tax exemption reasons as the taxes screen lists them, "KeyId Description" by KeyId,
      /// after an empty entry when addEmpty.
      /// </summary>
      public List<string> GetTaxExemptions(bool addEmpty){
        var list = new List<string>();
        if (addEmpty)
          list.Add(string.Empty);
        // Rows are ordered by KeyId in the query. Each entry joins KeyId and Description with one
        // space, so KeyId A with Description B gives "A B". A null table leaves only the optional
        // empty entry.
        DataTable table = _currentDb.GetDataTable("select KeyId, Description from XConfigTaxesExemptions order by KeyId;");
        if (table != null)
          list.AddRange(table.Rows.Cast<DataRow>().Select(row => row["KeyId"] + " " + row["Description"]));
        return list;
      }

      /// <summary>The fixed exemption reasons (table XConfigTaxesExemptions), which the users cannot edit.</summary>
      public List<string> TaxExemptions => GetTaxExemptions(false);

      /// <summary>The exemption reasons the users wrote themselves, kept as one list of descriptions (ConfigHelper).</summary>
      public List<string> GetTaxExemptions(){
        // A missing setting gives an empty list instead of null.
        return Framework.ConfigHelper.Load<List<string>>("TaxExemptions") ?? new List<string>();
      }

      public void SaveTaxExemptions(List<string> taxExemptions){
        // Stores the whole list under the "TaxExemptions" key, replacing the list stored there
        // before.
        Framework.ConfigHelper.Save("TaxExemptions", taxExemptions);
      }

      /// <summary>
      /// Gets the discount taxes from the global list,
      /// assuming that discount is the 1st element.
      /// </summary>
      /// <returns>The discount taxes.</returns>
      public XConfigTaxesBE GetDiscountTaxes(){

        // An empty cached list gives a new, unfilled entity rather than null.
        if (GlobalVars.GlobalListTaxes.Count > 0)
          {
            return GlobalVars.GlobalListTaxes[0];
          }

          return new XConfigTaxesBE();
      }

	  public bool CanDelete(XConfigTaxesBE tax){
	  	int numberOfDocs = 0;

	  	// The union all stacks the TaxId of every line in documentsbodys, documentsbodyssub and
	  	// docbodyscanceled, duplicates included. The left join and the where clause then keep the
	  	// lines that name this tax, so the count is the number of such lines across the three
	  	// tables. Example: two lines in documentsbodys and one in docbodyscanceled give 3, and
	  	// CanDelete returns false.
	  	string query = @"select 
                                count(ifnull(countbodys.TaxId, 0)) as numberOfDocuments
                            from
                                (select 
                                    xconfigTaxes.Id, taxes.TaxId as TaxId
                                from
                                    xconfigtaxes
                                left join (select 
                                    taxid
                                from
                                    documentsbodys union all select 
                                    taxid
                                from
                                    documentsbodyssub union all select 
                                    taxid
                                from
                                    docbodyscanceled) as taxes ON xconfigtaxes.Id = taxes.taxid) as countbodys
                            where countbodys.taxid = @p_taxId;";

	  	var _params = new DbParameter[1];

		_params[0] = _currentDb.CreateParameter("@p_taxId", tax.Id);

		var row = _currentDb.GetDataRow(query, _params);

		if (row != null && !row.IsNull("numberOfDocuments"))
		{
		    // If the count is missing or does not parse, numberOfDocs stays 0 and the method
		    // returns true.
		    Int32.TryParse(row["numberOfDocuments"].ToString(), out numberOfDocs);
		}

		return numberOfDocs == 0;
	  }
	}
}
