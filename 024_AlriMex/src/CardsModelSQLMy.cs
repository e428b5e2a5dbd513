/*
 * Card store that builds SQL text, runs it through the shared Database object and maps the results
 * with DataTableToList. Each method opens the connection, runs its statements and closes it. The
 * present-session list is kept in Cache so later calls that ask for the cache skip the query.
 * Activation clears a status 0 or 2 row for the number, refuses a customer who already has a row,
 * inserts the card and then sets its entry price.
 */
using System;
using RalnoRa.Entities;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using AlriMex;
using Functions = RalnoRa.Utils.Functions;

namespace AlriMex
{
	public class CardsModelSQLMy : CardsModelSQL
	{	
		private Database database;
		
		public CardsModelSQLMy(Database database)
		{
			this.database = database;
		}	
	    
	    /**
		 * @param boolean cache
		 * */
		public override List<SaleZoneAreaObjectBE> GetPresentSessionCards(bool cache)
		{
			List<SaleZoneAreaObjectBE> list = new List<SaleZoneAreaObjectBE>();
			// The cache is used only when asked for and already filled; otherwise the query runs
			// and refills it.
			if (cache && Cache != null)
			{
				// Clones are returned so edits by the caller never reach the cached objects.
				list = Cache.Select(o => o.Clone()).ToList();
			}
			else
			{
				database.OpenConnection();
				// The first branch turns every document header created on the session date into a
				// status-2 card carrying its paid amount. The second branch lists live cards whose
				// status is not 2. Statuses 1 and 3 keep their own total, 0 gives 0, and any other
				// status, such as the 4 set on activation, takes the matching series' minimum
				// consumption or 0. The series id is the card's own when above 0, else the series
				// whose StartSerie to EndSerie range holds the id: card 57 in a 50–99 series gets
				// that series.
				String qryGetAllSaleZonesAreaObjects =
					String.Format(
					
					@"
                        select
                            dh.salezoneareaobjectid as Id,
                            dh.salezoneareaobjectid as Description,
                            dh.EntityKeyId as CustomerKeyId,
                            dh.creationdate as logindate,
                            dh.closedate as logoutdate,
                            2 as status,
                            ifnull(sd.id, 0) as cardserieid,
                            dh.PaidAmount as Total
                            from documentsheaders dh
                              LEFT JOIN SeriesDiscount AS SD
                                      ON dh.salezoneareaobjectid >= SD.StartSerie
                                         AND dh.salezoneareaobjectid <= SD.EndSerie
                            where
                                date(dh.creationdate) = date('{0}')
                        union all
                        select
                               SZH.Id as Id,
                               SZH.Description as Description,
                               SZH.CustomerKeyId as CustomerKeyId,
                               SZH.LoginDate as logindate,
                               SZH.LogoutDate as logoutdate,
                               SZH.Status as status,
                               CASE WHEN IFNULL(SZH.CardSerieId, 0) > 0 THEN SZH.CardSerieId ELSE ifnull(sd.id, 0) END as cardserieid,
                               ( CASE SZH.Status
                                   WHEN 0 THEN 0
                                   WHEN 1 THEN SZH.TOTAL
                                   WHEN 2 THEN 0           
                                   WHEN 3 THEN SZH.TOTAL
                                   ELSE ifnull(SD.MinConsumption,0)
                                end ) AS Total
                                FROM   XConfigSaleZonesAreaObjects AS SZH 
                                LEFT JOIN SeriesDiscount AS SD
                                      ON SZH.Id >= SD.StartSerie AND SZH.Id <= SD.EndSerie
                                where
                                    SZH.Status <> 2", 
                                     AlriMex.Controller.MainController.Singleton.SessionDate.ToString("yyyy-MM-dd"));
                                
				// A failed query or mapping is logged and leaves the list empty, and that empty
				// list is still cached below.
				try {
					list = DataTableToList(database.GetDataTable(qryGetAllSaleZonesAreaObjects));
				}catch (Exception e) {
					Functions.Log(e);
				}

				database.CloseConnection();
				
				Cache = list.Select(o => o.Clone()).ToList();
			}

		    return list;
		}


		/// <summary>
		/// Reads history cards and sums their document totals for each card's own session date. The
		/// where clause on DH columns keeps only history rows with at least one matching document,
		/// and any error yields an empty list.
		/// </summary>
		public override List<SaleZoneAreaObjectBE> GetPastSessionCards()
		{
			List<SaleZoneAreaObjectBE> list = new List<SaleZoneAreaObjectBE>();

			database.OpenConnection();
			String qryGetAllPastCards =
				    // Query to get all past cards
				    @"SELECT SZH.Id,SZH.Description,SZH.CustomerKeyId, SZH.LoginDate,SZH.LogoutDate,SZH.Status, 
                                SUM(DH.Total) as Total, ifnull(SZH.CardSerieId,0) as CardSerieId 
                                FROM XConfigSaleZonesAreaObjectsHistory as SZH

                                LEFT JOIN DocumentsHeaders as DH ON DH.SaleZoneAreaObjectId = SZH.Id

                                where  date(DH.CreationDate) =  date(SZH.SessionDate)

                                Group by  SZH.Id
                                ";
			try
			{
				list = DataTableToList(database.GetDataTable(qryGetAllPastCards));
			}catch(Exception){
			}
			
			database.CloseConnection();

		   return list;
		}
		
		/// <summary>
		/// Activates a <paramref name="cardNumber"/> card for a <paramref name="customerKeyId"/>.
		/// </summary>
		/// <param name="cardNumber">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="customerKeyId">
		/// A <see cref="System.String"/>
		/// </param>
		public override void ActivateCard(int cardNumber, 
		                                                string customerKeyId,
		                                                int cardSerieId)
		{
			CardsModelOperationException cmoe = null;
			// Backslashes are doubled before quotes so the key fits inside a single-quoted
			// literal; a null key becomes an empty one.
			string safeCustomerKeyId = (customerKeyId ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
			
			database.OpenConnection();

			
			// Frees the card number: a row for it with status 0 or 2 is removed so the insert
			// below can reuse the id, while a row in any other status is left alone.
			String qryCleanCard = "delete from xconfigsalezonesareaobjects where id = "
                + cardNumber.ToString() + " and status in (0,2)";
			
			database.ExecuteCommand(qryCleanCard);
			
			
			String qryActivateCard;
		    
			qryCleanCard = "select 1 from xconfigsalezonesareaobjects"+
			" where customerkeyid = '"+ safeCustomerKeyId +"'";
			
			DataTable result = database.GetDataTable(qryCleanCard);
			
			// True when the lookup returned no table or no rows; && binds tighter than ||, so the
			// null case is caught by the last test.
			if(result != null && result.Rows.Count <= 0 || result == null)
			{
				// Inserts sale zone area 1, the card number again as Description, the current
				// local time as LoginDate, status 4 and total 0. The present-session query then
				// reports this card with its series' minimum consumption.
				qryActivateCard =
			    // Query to try activate the card
					  
						"Insert into XConfigSaleZonesAreaObjects" +
						"(" +
					    "    Id, SaleZoneAreaId, Description, LoginDate, CustomerKeyId, Status, Total, CardSerieId" +
						")" +
					    "values(" +
						" " + cardNumber.ToString() + ", " +
						1.ToString() + ",'" + cardNumber.ToString() + "'," +
					    "'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +"','" + safeCustomerKeyId + "'," +
						4.ToString() + "," +
						0.ToString() + "," +
                        cardSerieId.ToString() + ");";
				
				// No affected row is reported as a plain operation failure.
				if (database.ExecuteCommand(qryActivateCard) <= 0)
					cmoe = new CardsModelOperationException();

			}
			else
			{
				cmoe = new CustomerAlreadyRegisteredException();
			}
			
			database.CloseConnection();
			// NOTE: set entry price when the card is activated
			InsertEntryPrice iep = new InsertEntryPrice();
			// Deferred so the connection is closed before the error propagates; the entry price
			// is set, after the connection is closed, only when the card was activated.
			if (null != cmoe)
				throw cmoe;
			iep.InsertInto(cardNumber);
		}
		
		/// <summary>
		/// Returns every card id held by the customer, and -1 for any value that fails to parse, so
		/// rows 12 and 40 give [12, 40]. A null table or no rows throws
		/// NoCardNumberForCustomerException rather than returning an empty array.
		/// </summary>
		public override int[] GetCustomerCardNumber(string customerKeyId)
		{
			int[] result;
			int cardNumber = -1;
			string safeCustomerKeyId = (customerKeyId ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
			database.OpenConnection();
			
			// Query to get the customer's card numbers
			string qryCustomerCardNumber =
			    @"select ifnull(xcard.Id,-1) from xconfigsalezonesareaobjects as xcard
                where customerkeyid = '" + safeCustomerKeyId + "';";

			DataTable	CardsDataTable = database.GetDataTable(qryCustomerCardNumber);
			// The table is read whole, so the connection is closed before either outcome.
			database.CloseConnection();
			
			if (CardsDataTable != null && CardsDataTable.Rows.Count > 0)
			{
				result = new int[CardsDataTable.Rows.Count];
				for(int i = 0; i < CardsDataTable.Rows.Count; i++)
				{
					if(int.TryParse(CardsDataTable.Rows[i][0].ToString(), out cardNumber))
						result[i] = cardNumber;
					else
						result[i] = -1;
				}
			}
			else
			{
				throw new NoCardNumberForCustomerException();
			}
			
			return result;
		}
	}
}
