/*
 * SQLite card store with the same operations as the other SQL store, using SQLite-specific text.
 * Only quotes in customer keys are doubled, the series id of a new card is passed as a parameter,
 * and the present-session list comes from one grouped query. Each method opens and closes the
 * shared connection itself. Errors from the list queries are swallowed and give an empty list.
 * Activation here sets no entry price.
 */
using System;
using RalnoRa.Entities;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;

namespace AlriMex
{
	public class CardsModelSQLite : CardsModelSQL
	{	
		private Database database;
		
		public CardsModelSQLite (Database database)
		{
			this.database = database;
		}	
	    
	    /**
		 * @param boolean cache
		 * */
		public override List<SaleZoneAreaObjectBE> GetPresentSessionCards(bool cache)
		{
			List<SaleZoneAreaObjectBE> list = new List <SaleZoneAreaObjectBE>();
			// Cached clones are returned only when asked for and already present.
			if(cache && Cache != null)
			{
				list = Cache.Select(o => o.Clone()).ToList();
			}
			else
			{
				database.OpenConnection();
				// Lists every live card, whatever its status, one row per id. Status 2 takes a
				// document total from that session date's headers for the card, or 0 when there is
				// none. Statuses 1 and 3 keep their own total, 0 gives 0, and any other status
				// gets the series' minimum consumption. That minimum is NULL when no series
				// matches, which DataTableToList turns into 0.
				String qryGetAllSaleZonesAreaObjects =
					String.Format(
					@"SELECT 
                        SZH.Id,
                        SZH.Description,
                        SZH.CustomerKeyId,
                        SZH.LoginDate,
                        SZH.LogoutDate,
                        SZH.Status, 
                        CASE WHEN IFNULL(SZH.CardSerieId, 0) > 0 THEN SZH.CardSerieId ELSE ifnull(SD.Id, 0) END as CardSerieId,
                        (
                        CASE SZH.Status 
                        WHEN 0 THEN 0
                        WHEN 1 THEN SZH.TOTAL 
                        WHEN 2 THEN ifnull(DH.Total,0)
                        WHEN 3 THEN SZH.TOTAL 
                        ELSE SD.MinConsumption END
                        ) 
                        as Total
                        FROM XConfigSaleZonesAreaObjects as SZH
                        LEFT JOIN DocumentsHeaders as DH ON DH.SaleZoneAreaObjectId = SZH.Id and date(DH.CreationDate) = date('{0}')
                        left join SeriesDiscount as SD ON SZH.Id >= SD.StartSerie AND SZH.Id <= SD.EndSerie
                        Group by  SZH.Id", AlriMex.Controller.MainController.Singleton.SessionDate.ToString("yyyy-MM-dd"));

				// Errors are dropped without logging, so an empty list is both returned and
				// cached.
				try {
					list = DataTableToList(database.GetDataTable(qryGetAllSaleZonesAreaObjects));
				}
				catch (Exception) {
				}

				database.CloseConnection();
				
				Cache = list.Select(o => o.Clone()).ToList();
			}
			
	         return list;
		}


		public override List<SaleZoneAreaObjectBE> GetPastSessionCards()
		{
			List<SaleZoneAreaObjectBE> list = new List<SaleZoneAreaObjectBE>();

			database.OpenConnection();
			// Same history query as the other store, built from concatenated lines; rows without a
			// document on their session date are dropped by the where clause.
			String qryGetAllPastCards =
				    "SELECT SZH.Id,SZH.Description,SZH.CustomerKeyId, SZH.LoginDate," + 
				    "SZH.LogoutDate,SZH.Status, SUM(DH.Total) as Total, ifnull(SZH.CardSerieId,0) as CardSerieId \r\n" +
					"FROM XConfigSaleZonesAreaObjectsHistory as SZH\r\n" +
					"\r\n" +
					"LEFT JOIN DocumentsHeaders as DH ON DH.SaleZoneAreaObjectId = SZH.Id\r\n" +
					"\r\n" +
					"where  date(DH.CreationDate) =  date(SZH.SessionDate)\r\n" +
					"\r\n" +
					"Group by  SZH.Id\r\n";

			try
			{
				list = DataTableToList(database.GetDataTable(qryGetAllPastCards));
			}catch(Exception){
			}
			
			database.CloseConnection();

		   return list;
		}
		
		public override void ActivateCard(int cardNumber, 
		                                                string customerKeyId,
		                                                int cardSerieId)
		{
			CardsModelOperationException cmoe = null;
			// Only quotes are doubled, since SQLite treats a backslash in a literal as an ordinary
			// character.
			string safeCustomerKeyId = (customerKeyId ?? string.Empty).Replace("'", "''");
			
			database.OpenConnection();

			
			// Removes a status 0 or 2 row for the number so the id can be reused.
			String qryCleanCard = "delete from xconfigsalezonesareaobjects where id = "+
			cardNumber.ToString() + " and status in (0,2)";
			
			database.ExecuteCommand(qryCleanCard);
			
			
			String qryActivateCard;
		    
			qryCleanCard = "select 1 from xconfigsalezonesareaobjects"+
			" where customerkeyid = '"+ safeCustomerKeyId +"'";
			
			DataTable result = database.GetDataTable(qryCleanCard);
			
			// True when no table came back or it has no rows, meaning the customer holds no card
			// yet.
			if(result != null && result.Rows.Count <= 0 || result == null)
			{
				// Same insert as the other store, except that the series id is bound to
				// @p_cardSerieId.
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
						0.ToString() + ", @p_cardSerieId);";
				
				if (database.ExecuteCommand(qryActivateCard, new IDbDataParameter[] { new SqliteParameter("@p_cardSerieId", cardSerieId) }) <= 0)
					cmoe = new CardsModelOperationException();
			}
			else
			{
				cmoe = new CustomerAlreadyRegisteredException();
			}
			
			database.CloseConnection();

			if (null != cmoe)
				throw cmoe;
		}
		
		/// <summary>
		/// Returns all the customer's card ids, with -1 for any that fails to parse, and throws
		/// NoCardNumberForCustomerException when no row is found.
		/// </summary>
		public override int[] GetCustomerCardNumber(string customerKeyId)
		{
			int[] result;
			int cardNumber = -1;
			string safeCustomerKeyId = (customerKeyId ?? string.Empty).Replace("'", "''");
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
