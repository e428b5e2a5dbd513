/*
 * Shared base for the SQL card stores: it keeps the last loaded card list and maps a query result
 * table to SaleZoneAreaObjectBE objects, while each subclass supplies the four queries. Subclasses
 * fill Cache after a fresh load and hand out clones of it, so the stored list stays apart from
 * whatever callers change.
 */
using System;
using RalnoRa.Entities;
using System.Data;
using System.Collections.Generic;

namespace AlriMex
{
	public abstract class CardsModelSQL : AlriMex.CardsModel
	{
		/// <summary>
		/// Null until a subclass first loads the present-session cards; afterwards holds the clones
		/// of that load.
		/// </summary>
		private List<SaleZoneAreaObjectBE> cache;
		
		public List<SaleZoneAreaObjectBE> Cache { get {return cache;} set {cache = value;} }
		
		public List<SaleZoneAreaObjectBE> GetCache()
		{
			return cache;
		}
		
		abstract public List<SaleZoneAreaObjectBE> GetPresentSessionCards(bool cache);
		
		abstract public List<SaleZoneAreaObjectBE> GetPastSessionCards();
		
		abstract public void ActivateCard(int cardNumber, 
		                                                string customerKeyId,
		                                                int cardSerieId);
		
		abstract public int[] GetCustomerCardNumber(string customerKeyId);
		
		/// <summary>
		/// Returns an empty list for a null or empty table. Id, Status and CardSerieId are read
		/// with no null check, so a NULL in any of them reaches Convert as an empty string and
		/// throws.
		/// </summary>
		public List<SaleZoneAreaObjectBE> DataTableToList(DataTable queryResultDT)
		{
			List<SaleZoneAreaObjectBE> result = new List  <SaleZoneAreaObjectBE> ();
			
			SaleZoneAreaObjectBE saleZone;
			            
			if (queryResultDT != null && queryResultDT.Rows.Count > 0)
			{
				for (int i = 0; i < queryResultDT.Rows.Count; i++)
				{
					DataRow data = queryResultDT.Rows[i];
					
					saleZone = new SaleZoneAreaObjectBE();

						saleZone.Id = Convert.ToInt32(queryResultDT.Rows[i]["Id"].ToString());
			            saleZone.Description = queryResultDT.Rows[i]["Description"].ToString();

			            if (!data.IsNull("CustomerKeyId"))
							saleZone.CustomerKeyId = queryResultDT.Rows[i]["CustomerKeyId"].ToString();

			            if (!data.IsNull("LoginDate"))
							saleZone.LoginDate = Convert.ToDateTime(queryResultDT.Rows[i]["LoginDate"].ToString());

			            if (!data.IsNull("LogoutDate"))
							saleZone.LogoutDate = Convert.ToDateTime(queryResultDT.Rows[i]["LogoutDate"].ToString());

			            saleZone.Status = Convert.ToInt32(queryResultDT.Rows[i]["Status"].ToString());
			            
						// A NULL total is stored as 0, which also covers a status whose series has
						// no minimum consumption.
						if (!data.IsNull("Total"))
			            	saleZone.Total = Convert.ToDecimal(queryResultDT.Rows[i]["Total"].ToString());
						else
							saleZone.Total = 0.0m;

						saleZone.CardSerieId =
							Convert.ToInt32(queryResultDT.Rows[i]["CardSerieId"].ToString());

			            result.Add(saleZone);
				}
			}
			
			return result;
		}
	}
}
