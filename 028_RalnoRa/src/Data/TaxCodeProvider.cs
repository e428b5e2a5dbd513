/*
 * Reads and writes tax codes in table xconfigtaxescodes through a DbUniversal connection chosen at
 * construction. Its tax lookups read the in-memory lists in GlobalVars, not the database. A tax
 * code is tied to taxes per region by XConfigTaxesGroups entries, and the order of those entries
 * decides which tax is primary (the first for a code and region) and which is secondary (the
 * second). Delete refuses a code that any XConfigTaxesGroups row in the database still uses. On
 * MySQL, Delete, Insert and Update first call ExtendableObjectDataProvider for the same entity,
 * then run their own SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;

namespace RalnoRa.Data
{
    public class TaxCodeProvider: IEntityProvider<XConfigTaxCodeBE>
    {
        
      /// <summary>
      /// Connection used by every database method; a constructor sets it once and nothing changes
      /// it afterwards.
      /// </summary>
      private DbUniversal _currentDb;
      
      /// <summary>
      /// Binds to Db.CurrentDatabase as it is at construction, so a later change of the current
      /// database does not reach this instance.
      /// </summary>
      public TaxCodeProvider ()
      {
        _currentDb = Db.CurrentDatabase;
      }
      
      public TaxCodeProvider (DbUniversal context)
      {
        _currentDb = context;
      }
      
      public XConfigTaxCodeBE Get(string KeyId){
      	throw new NotImplementedException();
      }
      
      /// <summary>
      /// Returns null when no row has the id. The Id is copied from the argument, not read back
      /// from the row, and a NULL Description becomes an empty string.
      /// </summary>
      public XConfigTaxCodeBE Get(int id){

        string qSelect = @"select 
					id, Description
          		from xconfigtaxescodes
          		Where Id = @p_id;";

        DbParameter[] _params = new DbParameter[1];

        try
        {
          _params[0] = _currentDb.CreateParameter("@p_id", id);

          var rowTaxCode = _currentDb.GetDataRow(qSelect, _params);

          if (rowTaxCode != null)
          {

            var taxCode = new XConfigTaxCodeBE();
            taxCode.Id = id;
            	if(!rowTaxCode.IsNull("Description")){
					taxCode.Description = rowTaxCode["Description"].ToString();
				}else{
					taxCode.Description = "";
				}

            return taxCode;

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
      /// Never returns null: a null table gives an empty list. Each Id goes through ToString and
      /// Convert.ToInt32. The column is read as "id" although the query names it "Id", which
      /// DataRow resolves without regard to case. A NULL Description turns into an empty string
      /// through DBNull.ToString.
      /// </summary>
      public List<XConfigTaxCodeBE> GetAll(){	
			
			List<XConfigTaxCodeBE> taxesCodesColl = new List<XConfigTaxCodeBE>();
			
			DataTable dtTaxesCodes = @_currentDb.GetDataTable("select Id , Description from XConfigTaxesCodes;");
			
			XConfigTaxCodeBE taxeCode = null;

          	if (dtTaxesCodes != null)
          	{

              for (int i = 0; i < dtTaxesCodes.Rows.Count; i++)
              {

                  taxeCode = new XConfigTaxCodeBE();
                  taxeCode.Id = Convert.ToInt32(dtTaxesCodes.Rows[i]["id"].ToString());
                  taxeCode.Description = dtTaxesCodes.Rows[i]["Description"].ToString();
                  
                  taxesCodesColl.Add(taxeCode);

              }
          	}
			
			return taxesCodesColl;
	  }
      
      /// <summary>
      /// Returns true or throws; it never returns false.
      /// </summary>
      public bool Delete(XConfigTaxCodeBE taxCode)
      { 

     
        
        DbParameter[] _paramsCheck = new DbParameter[1];
        _paramsCheck[0] = _currentDb.CreateParameter("@p_id", taxCode.Id);
        
        DataTable dttaxcodes;
        
        try{
        	 // Any XConfigTaxesGroups row that links this code blocks the delete. The "TaxCode in
        	 // use." exception is caught by the surrounding catch, logged and rethrown, so neither
        	 // deletion below runs.
        	 dttaxcodes = _currentDb.GetDataTable("select 1 from XConfigTaxesGroups where TaxCodeId = @p_id;", _paramsCheck);
        	 if(dttaxcodes != null && dttaxcodes.Rows.Count > 0){
        	 	throw new Exception("TaxCode in use.");
        	 }
        }catch(Exception ex1){
        	Log.Write(ex1);
        	throw ex1;
        }
        
        DbParameter[] _params = new DbParameter[1];

        string qDelete = @"delete from xconfigtaxescodes
          		Where Id = @p_id;";

        try
        {
          // On MySQL the ExtendableObjectDataProvider delete runs before the row delete, and an
          // exception from it stops the row delete too.
          if (_currentDb.DbType == DbTypes.MySQL)
          {
            new ExtendableObjectDataProvider<XConfigTaxCodeBE>
              (_currentDb).Delete(taxCode);
          }

          _params[0] = _currentDb.CreateParameter("@p_id", taxCode.Id);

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
      /// isNew picks Insert or Update, and true means success. A failure is logged once in Insert
      /// or Update and again here before it is rethrown.
      /// </summary>
      public bool Save(XConfigTaxCodeBE Entity, bool isNew)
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
      /// The Id comes from the entity as given and is written explicitly; nothing here generates
      /// one.
      /// </summary>
      private void Insert(XConfigTaxCodeBE taxCode)
      { 
        DbParameter[] _params = new DbParameter[2];
        string qInsert = @"insert into xconfigtaxescodes
                  (
                        id, Description
                  )
                  values
                  (
                        @p_id, @p_description
                  )";

        try
        {
          
          _params[0] = _currentDb.CreateParameter("@p_id", taxCode.Id);
          _params[1] = _currentDb.CreateParameter("@p_description", taxCode.Description);

        // On MySQL the ExtendableObjectDataProvider save happens before the row insert, and it is
        // called with isNew false.
        if (_currentDb.DbType == DbTypes.MySQL)
          {
            new ExtendableObjectDataProvider<XConfigTaxCodeBE>
              (_currentDb).Save(taxCode, false);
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
      /// Only Description changes, and Id selects the row. An Id that matches no row changes
      /// nothing and raises no error, because the command's result is not checked.
      /// </summary>
      private void Update(XConfigTaxCodeBE taxCode)
      { 
        DbParameter[] _params = new DbParameter[2];

        string qEdit = @"update xconfigtaxescodes
                  set
			        Description = @p_Description
                  Where Id = @p_id ;";

        try
        {
          _params[0] = _currentDb.CreateParameter("@p_id", taxCode.Id);
          _params[1] = _currentDb.CreateParameter("@p_Description", taxCode.Description);


          	if (_currentDb.DbType == DbTypes.MySQL)
            {
              new ExtendableObjectDataProvider<XConfigTaxCodeBE>
                (_currentDb).Save(taxCode, false);
            }

          _currentDb.ExecuteCommand(qEdit, _params);
        }
        catch (Exception ex)
        {
          Log.Write(ex);
          throw ex;
        }
      }
      
      public void Fill(XConfigTaxCodeBE Entity)
      { 
       throw new NotImplementedException();
      }

	  /// <summary>
	  /// Gets the primary tax for a tax code and region.
	  /// </summary>
	  /// <returns>The primary tax for region.</returns>
	  /// <param name="taxCodeId">Tax code identifier.</param>
	  /// <param name="regionId">Region identifier.</param>
      public XConfigTaxesBE GetPrimaryTax(int taxCodeId, int regionId){

      try{
      		return GetTax(0, taxCodeId, regionId);

      }catch(Exception ex){
      	throw ex;
      }

      }

	  /// <summary>
	  /// Gets the secondary tax.
	  /// </summary>
	  /// <returns>The secondary tax.</returns>
	  /// <param name="taxCodeId">Tax code identifier.</param>
	  /// <param name="regionId">Region identifier.</param>
      public XConfigTaxesBE GetSecondaryTax(int taxCodeId, int regionId){
      try{
      
      		return GetTax(1, taxCodeId, regionId);
      
        }catch(Exception ex){
            throw ex;
        }
      }
      
      /// <summary>
      /// Walks GlobalVars.GlobalListTaxesGroups in list order and counts the groups matching both
      /// taxCodeId and regionId; the match whose count equals taxIndex wins, so 0 picks the first
      /// match and 1 the second. Example: matches at list positions 2 and 5 give position 5 for
      /// taxIndex 1, and nothing for taxIndex 2. When no group is found, index 0 throws a localized
      /// message ending in "(taxCodeId - regionId)", while any other index returns null.
      /// </summary>
      private XConfigTaxesBE GetTax(int taxIndex, int taxCodeId, int regionId){
      	
      	try{
      		XConfigTaxGroupBE taxGroup = null;
			
			int count = 0;
			
			for(int i=0; i < GlobalVars.GlobalListTaxesGroups.Count; i++){
				if(GlobalVars.GlobalListTaxesGroups[i].TaxCodeId == taxCodeId && GlobalVars.GlobalListTaxesGroups[i].RegionId == regionId){
					
					if(count == taxIndex){
						taxGroup = GlobalVars.GlobalListTaxesGroups[i];
						break;
					}
					
					count++;
				}
			}
          
			if(taxGroup != null){
				// SingleOrDefault gives null when no cached tax has the id and throws when two
				// cached taxes share it. That throw is logged under "==TAXES==" and rethrown.
				return GlobalVars.GlobalListTaxes.SingleOrDefault(o => o.Id == taxGroup.TaxId);
			}else{
				if(taxIndex == 0){
				throw new Exception(Localization.Language.Translate(14443) + "\n(" + taxCodeId.ToString() + " - " + regionId + ")");
				}
				return null;
				}

			}catch(Exception ex){
				
				Log.Write("==TAXES==");
				Log.Write(ex);
				
				throw ex;
				
		  }
      }
	  
	  
	/// <summary>
	/// Gets the primary tax value based on tax code id and region id.
	/// </summary>
	/// <param name="taxCodeId">Tax code identifier.</param>
	/// <param name="regionId">Region identifier.</param>
	public decimal GetPrimaryTaxValue(int taxCodeId, int regionId){
		return GetTaxValue(0, taxCodeId, regionId);
    }
	
    /// <summary>
    /// Gets the secondary tax value.
    /// </summary>
    /// <returns>The secondary tax value.</returns>
    /// <param name="taxCodeId">Tax code identifier.</param>
    /// <param name="regionId">Region identifier.</param>
	public decimal GetSecondaryTaxValue(int taxCodeId, int regionId){
		return GetTaxValue(1, taxCodeId, regionId);
	}
	
	
	/// <summary>
	/// Unlike GetTax, this never throws. A missing primary group, a missing tax or any other
	/// failure is logged and turns into 0, so a 0 here cannot be told apart from a real zero rate.
	/// </summary>
	private decimal GetTaxValue(int taxIndex, int taxCodeId, int regionId){
		
		try{
		
			var taxBE = GetTax(taxIndex, taxCodeId, regionId);
			
			if(taxBE == null){
				return 0;
			}
			
			return taxBE.Tax;
			
		}catch(Exception ex){
			
			Log.Write("==TAXES==");
			Log.Write(ex);
			
			return 0;
		}
	}
	
	/// <summary>
	/// Gets the tax code identifier.
	/// </summary>
	/// <returns>The tax code identifier.</returns>
	/// <param name="taxId">Tax identifier.</param>
    public int GetTaxCodeId(int taxId){
    		
    	// The first group in list order whose TaxId matches wins, so a tax linked to several codes
    	// yields only the first code. A tax with no group throws.
    	for(int i=0; i<GlobalVars.GlobalListTaxesGroups.Count; i++){
    		if(GlobalVars.GlobalListTaxesGroups[i].TaxId == taxId)
    			return GlobalVars.GlobalListTaxesGroups[i].TaxCodeId;
    	}
    	
    	throw new Exception("TAXLINK NOT FOUND");

    }
    
    /// <summary>
    /// Gets the tax by value and region identifier, return NULL if no tax is found.
    /// </summary>
    /// <returns>The tax by value.</returns>
    /// <param name="taxValue">Tax value.</param>
    /// <param name="regionId">Region identifier.</param>
    public XConfigTaxesBE GetTaxByValue(decimal taxValue, int regionId){

		List<XConfigTaxGroupBE> listTaxesGroup = GlobalVars.GlobalListTaxesGroups
			.Where(o => o.RegionId == regionId).ToList();
			
		if(listTaxesGroup != null){

			XConfigTaxesBE taxBE = null;	
			
			for(int i=0; i<listTaxesGroup.Count; i++){
				
				// Groups of the region are checked in list order, and the first whose tax equals
				// taxValue is returned. Decimal equality ignores trailing zeros, so 23.00 matches
				// 23. Groups whose TaxId has no cached tax are skipped.
				taxBE = GlobalVars.GlobalListTaxes.FirstOrDefault(o => o.Id == listTaxesGroup[i].TaxId);
				
				if(taxBE != null){
					
					if(taxBE.Tax.Equals(taxValue)){
						return taxBE;
					}
				}

			}
				
		}
		
		return null;
	
	}
    
    /// <summary>
    /// Gets the first tax from region, return NULL if no tax code is found.
    /// </summary>
    /// <returns>The first tax from region.</returns>
    /// <param name="regionId">Region identifier.</param>
    public XConfigTaxesBE GetFirstTaxFromRegion(int regionId){
    
    	List<XConfigTaxGroupBE> listTaxesGroup = GlobalVars.GlobalListTaxesGroups
			.Where(o => o.RegionId == regionId).ToList();
    	
    	if(listTaxesGroup != null && listTaxesGroup.Count > 0){
	
			// Uses only the region's first group in list order. Null comes back both for a region
			// without groups and for a first group whose tax is not cached.
			return GlobalVars.GlobalListTaxes.FirstOrDefault(o => o.Id == listTaxesGroup[0].TaxId);
		}
		
		return null;
	
    }
	
	/// <summary>
	/// Gets the TaxCode with higher value from a region.
	/// </summary>
	/// <returns>The higher tax code from region.</returns>
	/// <param name="regionId">Region identifier.</param>
	public XConfigTaxCodeBE GetHigherTaxCodeFromRegion(int regionId){
		
		var taxCodesList = this.GetListByRegion(regionId);
		
		XConfigTaxesBE taxBE = null;

		XConfigTaxCodeBE taxCodeBE = null;

		decimal taxValue = 0;

		// Compares each code's primary tax with a strict greater-than, starting from 0. Primary
		// taxes 6, 23, 23 give the first code with 23, and a region that has no codes, or whose
		// rates are all 0, gives null. Codes listed twice by GetListByRegion do not change the
		// result.
		for(int i=0; i<taxCodesList.Count; i++){
			
			taxBE = this.GetPrimaryTax(taxCodesList[i].Id, regionId);
			
			if(taxBE.Tax > taxValue){
				taxCodeBE = taxCodesList[i];
				taxValue = taxBE.Tax;
			}
			
		}
		
		return taxCodeBE;
		
	}

	/// <summary>
	/// Gets the list by region.
	/// </summary>
	/// <returns>The list by region.</returns>
	/// <param name="regionId">Region identifier.</param>
	public List<XConfigTaxCodeBE> GetListByRegion(int regionId){

    	List<XConfigTaxGroupBE> taxGroups = GlobalVars.GlobalListTaxesGroups.Where(x => x.RegionId == regionId).ToList();
		
		List<XConfigTaxCodeBE> taxCodes = new List<XConfigTaxCodeBE>();
		
		if(taxGroups != null && taxGroups.Count > 0){
			// Adds the matching cached codes once per group, in group order, so a code linked to
			// the region by two groups appears twice.
			for(int i=0;i <taxGroups.Count; i++){
				taxCodes.AddRange(
					GlobalVars.GlobalListTaxesCodes
					.Where(x => x.Id == taxGroups[i].TaxCodeId)
					.ToList());
				}
			}
		
		return taxCodes;
	}
	
	/// <summary>
	/// Gets the next sugested id tax code.
	/// </summary>
	/// <returns>The next sugested Id.</returns>
	public int GetNextSugestedIdTaxeCode(){

		// An empty cached list gives 1. Example: cached ids 1, 2 and 5 give 6; gaps are not
		// reused.
		var maxId = (GlobalVars.GlobalListTaxesCodes.Max(x => (int?)x.Id) ?? 0) + 1;
	
      	return maxId;
  
    }
	
  }   
}
