/*
 * Adds an entry charge to a sale card when its card series has a positive entry price. InsertInto
 * drives the flow. It reads the price from seriesdiscount, checks tmpDocumentstables for an
 * existing '9016' line on the card, and inserts or updates the '9016' Items row at that price. It
 * then builds a document body line, stores it and raises the card's total. Helpers that query
 * directly open and close the controller's shared Database connection around their own SQL, and
 * the parameter type follows the configured database type. Several helpers log failures to the
 * console and return a default value instead of throwing.
 */
using Mono.Data.Sqlite;
using MySqlConnector;
using System;
using System.Data;
using AlriMex.Controller;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Enums = DiscoCardVerification.Enums;

namespace AlriMex
{
	public class InsertEntryPrice
	{
		public InsertEntryPrice()
		{

		}

		private void ItemInsert(ItemBE item)
		{
			try
			{
				String query = "INSERT INTO Items (KeyId,GroupId,Description,ShortName1,RetailPrice1,RetailPrice2,RetailPrice3,RetailPrice4,RetailPrice5,Tax1,KerbWeight,GroupOnAccount) " +
								  "  VALUES ('9016',0,'VALOR DE ENTRADA','VALOR DE ENTRADA',@p_retailPrice1,@p_retailPrice2,@p_retailPrice3,@p_retailPrice4,@p_retailPrice5,0,0,1); ";

				IDbDataParameter[] parameters;

				// MySQL parameters take the decimals directly, while the SQLite ones are typed
				// DbType.Decimal before their value is set.
				if(MainController.Singleton.Configuration.DatabaseType == Enums.DatabaseType.MYSQL) {
					parameters = new IDbDataParameter[] {
					new MySqlParameter("@p_retailPrice1",item.RetailPrice1),
					new MySqlParameter("@p_retailPrice2",item.RetailPrice2),
					new MySqlParameter("@p_retailPrice3",item.RetailPrice3),
					new MySqlParameter("@p_retailPrice4",item.RetailPrice4),
					new MySqlParameter("@p_retailPrice5",item.RetailPrice5)
					};
				}
				else
				{
					parameters = new IDbDataParameter[] {
					new SqliteParameter("@p_retailPrice1",DbType.Decimal) { Value = item.RetailPrice1 },
					new SqliteParameter("@p_retailPrice2",DbType.Decimal) { Value = item.RetailPrice2 },
					new SqliteParameter("@p_retailPrice3",DbType.Decimal) { Value = item.RetailPrice3 },
					new SqliteParameter("@p_retailPrice4",DbType.Decimal) { Value = item.RetailPrice4 },
					new SqliteParameter("@p_retailPrice5",DbType.Decimal) { Value = item.RetailPrice5 },
					};
				}

				MainController.Singleton.Database.OpenConnection();
				MainController.Singleton.Database.ExecuteCommand(query, parameters);
				MainController.Singleton.Database.CloseConnection();
			}
			catch( Exception e ) { Console.WriteLine( e ); }

		}
		/// <summary>
		/// Rewrites the description, short name and five retail prices of the row keyed '9016';
		/// item's Tax1 and GroupId are not written.
		/// </summary>
		private void ItemUpdate(ItemBE item)
		{
			try
			{
				String query = "Update Items Set " +
								   "  Description = 'VALOR DE ENTRADA', " +
								   "  ShortName1 = 'VALOR DE ENTRADA', " +
								   "  RetailPrice1 = @p_retailPrice1, " +
								   "  RetailPrice2 = @p_retailPrice2, " +
								   "  RetailPrice3 = @p_retailPrice3, " +
								   "  RetailPrice4 = @p_retailPrice4, " +
								   "  RetailPrice5 = @p_retailPrice5 " +
								   "WHERE KeyId = '9016'; ";

				IDbDataParameter[] parameters;
				if(MainController.Singleton.Configuration.DatabaseType == Enums.DatabaseType.MYSQL) {
					parameters = new IDbDataParameter[] {
					new MySqlParameter("@p_retailPrice1",item.RetailPrice1),
					new MySqlParameter("@p_retailPrice2",item.RetailPrice2),
					new MySqlParameter("@p_retailPrice3",item.RetailPrice3),
					new MySqlParameter("@p_retailPrice4",item.RetailPrice4),
					new MySqlParameter("@p_retailPrice5",item.RetailPrice5)
				};
				}
				else
				{
					parameters = new IDbDataParameter[] {
						new SqliteParameter("@p_retailPrice1",DbType.Decimal) { Value = item.RetailPrice1 },
						new SqliteParameter("@p_retailPrice2",DbType.Decimal) { Value = item.RetailPrice2 },
						new SqliteParameter("@p_retailPrice3",DbType.Decimal) { Value = item.RetailPrice3 },
						new SqliteParameter("@p_retailPrice4",DbType.Decimal) { Value = item.RetailPrice4 },
						new SqliteParameter("@p_retailPrice5",DbType.Decimal) { Value = item.RetailPrice5 },
					};
				} 
				MainController.Singleton.Database.OpenConnection();
				MainController.Singleton.Database.ExecuteCommand(query, parameters);
				MainController.Singleton.Database.CloseConnection();
			}
			catch( Exception e ) { Console.WriteLine( e ); }

		}
		/// <summary>
		/// Only tests whether a '9016' row exists. If one does, it returns a fresh ItemBE with no
		/// values read from the row; otherwise null. A failed query gives a null table, so the Rows
		/// access throws and the catch also returns null.
		/// </summary>
		private ItemBE ItemSelect(string keyId)
		{
			try
			{
				String query = "SELECT id FROM Items " +
								   " WHERE KeyId = '9016'; ";

				MainController.Singleton.Database.OpenConnection();
				DataTable dt = MainController.Singleton.Database.GetDataTable(query);
				MainController.Singleton.Database.CloseConnection();

				if(dt.Rows.Count > 0)
				{
					return new ItemBE();
				}
				else
					return null;
			}
			catch( Exception e )
			{
				Console.WriteLine( e );
				return null;
			}
		}

		/// <summary>
		/// Checks whether tmpDocumentstables already has a '9016' line for this card, so the charge
		/// is added at most once per card. A null table counts as no line, and other exceptions go
		/// back to InsertInto.
		/// </summary>
		private bool VerifyEntryPrice(int card)
		{
			try
			{

				String query = "SELECT 1 " +
							   "  FROM (  " +
							   "      SELECT ItemkeyId, SaleZoneAreaObjectId" +
							   "      FROM tmpDocumentstables" +
							   "       WHERE SaleZoneAreaObjectId = " + card + " " +
							   "      ) AS TmpView" +
							   "      WHERE TmpView.ItemKeyId = '9016';";

				MainController.Singleton.Database.OpenConnection();
				DataTable dt = MainController.Singleton.Database.GetDataTable(query);
				MainController.Singleton.Database.CloseConnection();

				if(dt != null)
					return dt.Rows.Count > 0;
				else
					return false;
			}
			catch ( Exception e ) { throw e; }
		}

		/// <summary>
		/// Returns the Tax column for Id tax1, or 0 when there is no such row or the query fails,
		/// which makes TotalTaxes 0.
		/// </summary>
		private decimal GetTaxValue(int tax1)
		{
			try
			{
				String query = "SELECT * FROM XConfigTaxes " +
								" WHERE Id = " + tax1 + "; ";

				MainController.Singleton.Database.OpenConnection();
				DataTable dt = MainController.Singleton.Database.GetDataTable(query);
				MainController.Singleton.Database.CloseConnection();

				if(dt.Rows.Count > 0)
					return Convert.ToDecimal(dt.Rows[0]["Tax"]);
				else
					return 0;
			}
			catch( Exception e )
			{
				Console.WriteLine( e );
				return 0;
			}
		}

		/// <summary>
		/// An empty XConfigTerminals still returns one row with a null Id. Converting that throws,
		/// so the catch returns 0.
		/// </summary>
		private int GetFirstTerminal()
		{
			try
			{
				String query = "Select MIN(Id) AS Id from XConfigTerminals;";


				MainController.Singleton.Database.OpenConnection();
				DataTable dt = MainController.Singleton.Database.GetDataTable(query);
				MainController.Singleton.Database.CloseConnection();

				if(dt.Rows.Count > 0)
					return Convert.ToInt32(dt.Rows[0]["Id"]);
				else
					return 0;
			}
			catch( Exception e )
			{
				Console.WriteLine( e );
				return 0;
			}
		}

		private DocumentBodyBE GenerateBody(ItemBE item, int boardNumber)
		{
			try
			{
				int user = 1;
				int terminal = GetFirstTerminal();

				DocumentBodyBE bodyBE = new DocumentBodyBE();

				decimal rectailPrice = item.RetailPrice1;
				decimal tax = GetTaxValue(item.Tax1);
				bodyBE.SaleZoneAreaObjectId = boardNumber;
				bodyBE.IdShop = 1;
				bodyBE.SerieId = 1;
				bodyBE.Discount = "0";
				bodyBE.CreationUserId = user;
				bodyBE.CloseUserId = user;
				bodyBE.SortNumber = 1;
				bodyBE.SortLevel = 1;
				bodyBE.EntityKeyId = "1";
				bodyBE.ItemKeyId = "9016";
				bodyBE.ItemGroupId = item.GroupId;
				bodyBE.ItemDescription = "VALOR DE ENTRADA";
				bodyBE.ItemType = 0;
				bodyBE.Quantity = 1;
				bodyBE.RetailPrice = rectailPrice;
				bodyBE.TaxId = item.Tax1;
				bodyBE.TaxValue = tax;
				// The formula treats tax as a rate already included in the price. With price 12
				// and tax 0.2, TotalTaxes is 12 - 12/1.2 = 2, Total is 12 and TotalIncome is 10.
				bodyBE.TotalTaxes = ((rectailPrice * bodyBE.Quantity) - ((rectailPrice * bodyBE.Quantity) / (1 + tax)));
				bodyBE.TotalDiscounts = 0;
				bodyBE.PaymentType = 1;
				bodyBE.Deleted = false;
				bodyBE.Terminal = terminal;
				bodyBE.NumDocCX = 0;
				bodyBE.Bar = 0;
				bodyBE.DiscountValue = 0;
				bodyBE.Total = rectailPrice * bodyBE.Quantity;
				bodyBE.TotalIncome = bodyBE.Total - bodyBE.TotalTaxes;
				bodyBE.IsOffer = RalnoRa.Utils.OfferMethod.IndividualOffer;
				bodyBE.CurrencyId = 1;
				bodyBE.CurrencyRate = 1;

				int sortKey;
				var dataStr = DateTime.Now.Ticks.ToString();
				// Puts the terminal id in front of tick digits so the string has 9 characters and
				// fits an int. With terminal 3 and ticks 123456789012345678, 8 digits from index 4
				// give 356789012. A failed parse leaves 0.
				dataStr = dataStr.Substring(4, 9 - terminal.ToString().Length);
				int.TryParse(terminal.ToString() + dataStr, out sortKey);

				bodyBE.SortKey = sortKey;
				return bodyBE;
			}
			catch( Exception e )
			{
				Console.WriteLine( e );
				return null;
			}
		}

		/// <summary>
		/// Stores the line in TmpDocumentsTables, then sets the card's Status to 1 and adds
		/// RetailPrice1 to its Total before saving. Errors are logged and rethrown to InsertInto.
		/// </summary>
		private void AddItemToTable(ItemBE item, int boardNumber)
		{
			try
			{
				DocumentBodyBE bodyBE = GenerateBody(item, boardNumber);
				DocumentBodyBO.GetInstance().CalculateBody(bodyBE, true);
				if(bodyBE == null) throw new Exception("Não foi posivel cerar o registo de VALOR DE ENTRADA ! ");
				new SalesDocumentProvider().DocumentBodyInsert(bodyBE, "TmpDocumentsTables");

				// Loads the terminal configuration through the shared DbUniversal, but only when
				// nothing has set it yet.
				if(IniFile.TerminalConfiguration == null)
					IniFile.TerminalConfiguration = new TerminalProvider(DatabaseToDbUniversalConverter.GetUniversalDb()).Get(IniFile.Terminal);

				SaleZoneAreaObjectProvider salesObj = new SaleZoneAreaObjectProvider();
				var card = salesObj.Get(boardNumber);

				card.Status = 1;
				card.Total = card.Total + item.RetailPrice1;
				salesObj.Save(card, false);
			}
			catch ( Exception e ) { Console.WriteLine( e ); throw e; }

		}

		/// <summary>
		/// Looks up the price first through the card's CardSerieId, and only when that returns no
		/// row through a series whose StartSerie to EndSerie range holds the card number. A null
		/// EntryPrice comes back as -1. No row in either query, or any failure, gives 0.
		/// </summary>
		private decimal GetEntryPrice(int boardNumber)
		{
			try
			{
				decimal entryPrice;
				entryPrice = 0;
				string query = "SELECT IFNULL(EntryPrice,-1) AS EntryPrice FROM seriesdiscount WHERE Id = (SELECT ifnull(CardSerieId,0) FROM xconfigsalezonesareaobjects WHERE Id = " + boardNumber.ToString() + ");";
				string query2 = "SELECT IFNULL(EntryPrice,-1) AS EntryPrice  FROM seriesdiscount WHERE " + boardNumber.ToString() + " >= StartSerie AND " + boardNumber.ToString() + " <= EndSerie;";

				MainController.Singleton.Database.OpenConnection();
				DataTable dt = MainController.Singleton.Database.GetDataTable(query);
				if(dt != null && dt.Rows.Count > 0)
				{
					entryPrice = Convert.ToDecimal(dt.Rows[0]["EntryPrice"]);
				}
				else
				{
					dt = MainController.Singleton.Database.GetDataTable(query2);
					if(dt != null && dt.Rows.Count > 0)
					{
						entryPrice = Convert.ToDecimal(dt.Rows[0]["EntryPrice"]);
					}
				}
				MainController.Singleton.Database.CloseConnection();
				return entryPrice;
			}
			catch( Exception e )
			{
				Console.WriteLine( e );
				return 0;
			}
		}

		/// <summary>
		/// Runs only when the price is above 0 and the card has no '9016' line. For example, a
		/// price of 5 sets all five price levels to 5, adds the line and raises the card total by
		/// 5. Exceptions are logged and not passed on.
		/// </summary>
		public void InsertInto(int boardNumber)
		{
			try
			{
				decimal entryPrice = GetEntryPrice(boardNumber);
				int taxID = 1;

				if(entryPrice > 0)
				{
					if(!VerifyEntryPrice(boardNumber))
					{
						ItemBE itemBE = null;

						itemBE = ItemSelect("9016");
						if(itemBE == null)
						{
							itemBE = new ItemBE
							{
								KeyId = "9016",
								GroupId = 0,
								Description = "VALOR DE ENTRADA",
								UnitOfSale = 1,
								ReplacementItem = "1",
								RetailPrice1 = entryPrice,
								RetailPrice2 = entryPrice,
								RetailPrice3 = entryPrice,
								RetailPrice4 = entryPrice,
								RetailPrice5 = entryPrice,
								Tax1 = taxID
							};
							ItemInsert(itemBE);
						}
						else
						{
							itemBE.Tax1 = taxID;
							itemBE.RetailPrice1 = entryPrice;
							itemBE.RetailPrice2 = entryPrice;
							itemBE.RetailPrice3 = entryPrice;
							itemBE.RetailPrice4 = entryPrice;
							itemBE.RetailPrice5 = entryPrice;
							ItemUpdate(itemBE);
						}

						// Whichever branch produced itemBE, it now holds the entry price and Tax1
						// 1 that GenerateBody uses.
						AddItemToTable(itemBE, boardNumber);
					}
				}
			}
			catch( Exception e )
			{
				Console.WriteLine( e );
			}
		}
	}
}
