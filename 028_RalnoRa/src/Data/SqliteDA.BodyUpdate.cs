/*
 * Writes one document-body row back to a table the caller names. DocumentBodyUpdate overwrites
 * every listed column of the row whose Id matches. DocumentBodyDelete removes that row. Both
 * methods splice the table name into the SQL text, so each checks it against a letters, digits,
 * underscore and dot pattern before anything runs. Column values travel as named SQLite parameters
 * rather than as text. The command goes to ExecuteCommand, its int result is returned unchanged,
 * and any exception is logged through Log.Write and thrown again to the caller.
 */
using System;
using System.Data;
using System.Data.Common;

using Npgsql;

using Mono.Data.Sqlite;

using MySql.Data.MySqlClient;



using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public partial class SqliteDA
	{
		#region DocumentBodyBE Methods

		/// <summary>
		/// Sets every column in the SET list from documentBody, with the row chosen by
		/// documentBody.Id, and returns the value ExecuteCommand gives back. If documentBody is
		/// null, the first property read after the table check throws, and that exception is logged
		/// and rethrown like any other.
		/// </summary>
		public int DocumentBodyUpdate(DocumentBodyBE documentBody, string dataTable)
		{
			// The table name is concatenated because SQL parameters can stand only for values, not
			// identifiers. Every column here reads from an @p_ name, so a new column needs both a
			// SET entry and a parameter with exactly the same name below.
			string commandText =
			@"Update " + dataTable + @"
				Set
					Session = @p_session, Shift = @p_shift, SaleZoneAreaObjectId = @p_saleZoneAreaObjectId
				  , SerieId = @p_serieId, Number = @p_number, SessionDate = @p_sessionDate, CreationUserId = @p_creationUserId, CreationDate = @p_creationDate
				  , CloseUserId = @p_closeUserId, CloseDate = @p_closeDate, SortNumber = @p_sortNumber, SortLevel = @p_sortLevel
				  , EntityKeyId = @p_entityKeyId
				  , ItemKeyId = @p_itemKeyId, ItemGroupId = @p_itemGroupId, ItemDescription = @p_itemDescription, ItemType = @p_itemType
				  , Quantity = @p_quantity, RetailPrice = @p_retailPrice, TaxId = @p_taxId, TaxValue = @p_taxValue, Discount = @p_discount
				  , DiscountValue = @p_discountValue, TotalIncome = @p_totalIncome, TotalTaxes = @p_totalTaxes, TotalDiscounts = @p_totalDiscounts
				  , Total = @p_total, PaymentType = @p_paymentType, Deleted = @p_deleted, DeletedDate = @p_deletedDate, OrderNumber = @p_orderNumber
				  , Terminal = @p_terminal 
                  , NumDocCX = @p_numDocCX, Bar = @p_bar 
                  , DocumentTypeId = @p_documentTypeId, IdShop = @p_idShop 		
                  , ReasonsCancellation = @p_reasonsCancellation, Observation = @p_observation
                  , IsOffer = @p_isOffer, SortKey = @p_sortKey 
                  , HoldingTaxValue = @p_holdingTaxValue, TotalHoldingTaxes = @p_totalHoldingTaxes
                  , CurrencyId = @p_currencyId, CurrencyRate = @p_currencyRate
                  , PaymentDivisionDiscount = @p_paymentDivisionDiscount, ServiceTaxValue = @p_serviceTaxValue, ServiceTaxUserId = @p_serviceTaxUserId
                  , DocumentGuid = @p_documentGuid, Guid = @p_guid, ParentGuid = @p_parentGuid, NetPrice = @p_netPrice
                  , OriginWarehouse = @p_originWarehouse
                  , DestinationWarehouse = @p_destinationWarehouse, DiscountPercent1 = @p_discountPercent1, DiscountPercent2 = @p_discountPercent2, DiscountPercent3 = @p_discountPercent3 
                  , TotalNetAmount = @p_totalNetAmount, TotalTaxAmount = @p_totalTaxAmount, TotalAmount = @p_totalAmount, TaxPointDate = @p_taxPointDate
                  , HeaderDiscountAmount = @p_headerDiscountAmount 
                  , Commission = @p_commission 
                  , StockFlow = @p_stockFlow, StockBehavior = @p_stockBehavior, LastCostPrice = @p_lastCostPrice, AverageCostPrice = @p_averageCostPrice 
                  , TaxAmount = @p_taxAmount
                  , SecondTaxAmount = @p_secondTaxAmount, SecondTaxId = @p_secondTaxId, SecondTaxValue = @p_secondTaxValue 
                  , Measure1 = @p_measure1, Measure2 = @p_measure2, Measure3 = @p_measure3
				Where
					Id = @p_id;";

			// Slots 0 to 73 are each filled below. Adding a column means enlarging this array as
			// well as adding its parameter, since an unfilled slot stays null.
			SqliteParameter[] dbParams = new SqliteParameter[74];

			int result;

			try
			{
				// Null becomes an empty string, and the + quantifier needs at least one character,
				// so both null and empty names are rejected. For example, "DocumentBody" and
				// "main.DocumentBody" pass, while "Doc Body" fails because of the space. The
				// ArgumentException is raised inside the try, so it is logged and rethrown like
				// any other failure.
				if (!System.Text.RegularExpressions.Regex.IsMatch(dataTable ?? string.Empty, @"^[A-Za-z0-9_\.]+$"))
					throw new ArgumentException("Invalid table name.", "dataTable");

				// Parameters bind by name, so their position in the array need not follow the
				// column order of the SET clause.
				dbParams[0] = new SqliteParameter("@p_id", DbType.Int32);
				dbParams[0].Value = documentBody.Id;

				dbParams[1] = new SqliteParameter("@p_session", DbType.Int32);
				dbParams[1].Value = documentBody.Session;

				dbParams[2] = new SqliteParameter("@p_shift", DbType.Int32);
				dbParams[2].Value = documentBody.Shift;

				dbParams[3] = new SqliteParameter("@p_saleZoneAreaObjectId", DbType.Int32);
				dbParams[3].Value = documentBody.SaleZoneAreaObjectId;
				
				dbParams[4] = new SqliteParameter("@p_serieId", DbType.Int32);
				dbParams[4].Value = documentBody.SerieId;

				dbParams[5] = new SqliteParameter("@p_number", DbType.Int32);
				dbParams[5].Value = documentBody.Number;

				dbParams[6] = new SqliteParameter("@p_sessionDate", DbType.DateTime);
				dbParams[6].Value = documentBody.SessionDate;

				dbParams[7] = new SqliteParameter("@p_creationUserId", DbType.Int32);
				dbParams[7].Value = documentBody.CreationUserId;

				dbParams[8] = new SqliteParameter("@p_closeUserId", DbType.Int32);
				dbParams[8].Value = documentBody.CloseUserId;

				dbParams[9] = new SqliteParameter("@p_sortNumber", DbType.Int32);
				dbParams[9].Value = documentBody.SortNumber;

				dbParams[10] = new SqliteParameter("@p_sortLevel", DbType.Int32);
				dbParams[10].Value = documentBody.SortLevel;

				// The string parameters for key ids and the description carry a Size, and the
				// Observation and guid parameters further down carry none.
				dbParams[11] = new SqliteParameter("@p_entityKeyId", DbType.String);
				dbParams[11].Value = documentBody.EntityKeyId;
				dbParams[11].Size = 25;

				dbParams[12] = new SqliteParameter("@p_itemKeyId", DbType.String);
				dbParams[12].Value = documentBody.ItemKeyId;
				dbParams[12].Size = 25;

				dbParams[13] = new SqliteParameter("@p_itemGroupId", DbType.Int32);
				dbParams[13].Value = documentBody.ItemGroupId;

				dbParams[14] = new SqliteParameter("@p_itemDescription", DbType.String);
				dbParams[14].Value = documentBody.ItemDescription;
				dbParams[14].Size = 40;

				dbParams[15] = new SqliteParameter("@p_itemType", DbType.Int32);
				dbParams[15].Value = documentBody.ItemType;

				dbParams[16] = new SqliteParameter("@p_quantity", DbType.Decimal);
				dbParams[16].Value = documentBody.Quantity;
				dbParams[16].Size = 12;

				dbParams[17] = new SqliteParameter("@p_retailPrice", DbType.Decimal);
				dbParams[17].Value = documentBody.RetailPrice;
				dbParams[17].Size = 12;

				dbParams[18] = new SqliteParameter("@p_taxId", DbType.Int32);
				dbParams[18].Value = documentBody.TaxId;

				dbParams[19] = new SqliteParameter("@p_taxValue", DbType.Decimal);
				dbParams[19].Value = documentBody.TaxValue;
				dbParams[19].Size = 12;

				// Discount is bound as a string of Size 20, while its neighbouring amounts such as
				// DiscountValue are decimals.
				dbParams[20] = new SqliteParameter("@p_discount", DbType.String);
				dbParams[20].Value = documentBody.Discount;
				dbParams[20].Size = 20;

				dbParams[21] = new SqliteParameter("@p_discountValue", DbType.Decimal);
				dbParams[21].Value = documentBody.DiscountValue;
				dbParams[21].Size = 12;

				dbParams[22] = new SqliteParameter("@p_totalIncome", DbType.Decimal);
				dbParams[22].Value = documentBody.TotalIncome;
				dbParams[22].Size = 12;

				dbParams[23] = new SqliteParameter("@p_totalTaxes", DbType.Decimal);
				dbParams[23].Value = documentBody.TotalTaxes;
				dbParams[23].Size = 12;

				dbParams[24] = new SqliteParameter("@p_totalDiscounts", DbType.Decimal);
				dbParams[24].Value = documentBody.TotalDiscounts;
				dbParams[24].Size = 12;

				dbParams[25] = new SqliteParameter("@p_total", DbType.Decimal);
				dbParams[25].Value = documentBody.Total;
				dbParams[25].Size = 12;

				dbParams[26] = new SqliteParameter("@p_paymentType", DbType.Int32);
				dbParams[26].Value = documentBody.PaymentType;

				// Deleted goes in as a Boolean parameter, and DeletedDate is bound separately at
				// slot 31, so the flag and its date are written independently.
				dbParams[27] = new SqliteParameter("@p_deleted", DbType.Boolean);
				dbParams[27].Value = documentBody.Deleted;

				dbParams[28] = new SqliteParameter("@p_orderNumber", DbType.Int32);
				dbParams[28].Value = documentBody.OrderNumber;

				// CreationDate, CloseDate and DeletedDate sit here, after OrderNumber, even though
				// they come earlier in the SQL. Named binding makes this order harmless.
				dbParams[29] = new SqliteParameter("@p_creationDate", DbType.DateTime);
				dbParams[29].Value = documentBody.CreationDate;

				dbParams[30] = new SqliteParameter("@p_closeDate", DbType.DateTime);
				// The entity property is ClosedDate, but the parameter and the column are both
				// named CloseDate. Renaming either side must keep this pairing.
				dbParams[30].Value = documentBody.ClosedDate;

				dbParams[31] = new SqliteParameter("@p_deletedDate", DbType.DateTime);
				dbParams[31].Value = documentBody.DeletedDate;

				dbParams[32] = new SqliteParameter("@p_terminal", DbType.Int32);
				dbParams[32].Value = documentBody.Terminal;

				dbParams[33] = new SqliteParameter("@p_numDocCX", DbType.Int32);
				dbParams[33].Value = documentBody.NumDocCX;

				dbParams[34] = new SqliteParameter("@p_bar", DbType.Int32);
				dbParams[34].Value = documentBody.Bar;

				dbParams[35] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
				dbParams[35].Value = documentBody.DocumentTypeId;

				dbParams[36] = new SqliteParameter("@p_idShop", DbType.Int32);
				dbParams[36].Value = documentBody.IdShop;

                // ReasonsCancellation is bound as an Int32 here, although its name reads like
                // text.
                dbParams[37] = new SqliteParameter("@p_reasonsCancellation", DbType.Int32);
                dbParams[37].Value = documentBody.ReasonsCancellation;

                dbParams[38] = new SqliteParameter("@p_observation", DbType.String);
                dbParams[38].Value = documentBody.Observation;

                // The explicit cast hands the parameter an int value to match its DbType.Int32,
                // rather than whatever type IsOffer has on the entity.
                dbParams[39] = new SqliteParameter("@p_isOffer", DbType.Int32);
                dbParams[39].Value = (int)documentBody.IsOffer;

                dbParams[40] = new SqliteParameter("@p_sortKey", DbType.Int32);
                dbParams[40].Value = documentBody.SortKey;

                dbParams[41] = new SqliteParameter("@p_holdingTaxValue", DbType.Decimal);
                dbParams[41].Value = documentBody.HoldingTaxValue;

                dbParams[42] = new SqliteParameter("@p_totalHoldingTaxes", DbType.Decimal);
                dbParams[42].Value = documentBody.TotalHoldingTaxes;

                dbParams[43] = new SqliteParameter("@p_currencyId", DbType.Int32);
                dbParams[43].Value = documentBody.CurrencyId;

                dbParams[44] = new SqliteParameter("@p_currencyRate", DbType.Decimal);
                dbParams[44].Value = documentBody.CurrencyRate;

                dbParams[45] = new SqliteParameter("@p_paymentDivisionDiscount", DbType.Decimal);
                dbParams[45].Value = documentBody.PaymentDivisionDiscount;

                dbParams[46] = new SqliteParameter("@p_serviceTaxValue", DbType.Decimal);
                dbParams[46].Value = documentBody.ServiceTaxValue;

                dbParams[47] = new SqliteParameter("@p_serviceTaxUserId", DbType.Int32);
                dbParams[47].Value = documentBody.ServiceTaxUserId;

                // DocumentGuid, Guid and ParentGuid are bound as strings, so whatever value the
                // entity holds is written through a string-typed parameter.
                dbParams[48] = new SqliteParameter("@p_documentGuid", DbType.String);
                dbParams[48].Value = documentBody.DocumentGuid;

                dbParams[49] = new SqliteParameter("@p_guid", DbType.String);
                dbParams[49].Value = documentBody.Guid;

                dbParams[50] = new SqliteParameter("@p_parentGuid", DbType.String);
                dbParams[50].Value = documentBody.ParentGuid;

                dbParams[51] = new SqliteParameter("@p_netPrice", DbType.Decimal);
                dbParams[51].Value = documentBody.NetPrice;

                dbParams[52] = new SqliteParameter("@p_originWarehouse", DbType.Int32);
                dbParams[52].Value = documentBody.OriginWarehouse;

                dbParams[53] = new SqliteParameter("@p_destinationWarehouse", DbType.Int32);
                dbParams[53].Value = documentBody.DestinationWarehouse;

                dbParams[54] = new SqliteParameter("@p_discountPercent1", DbType.Decimal);
                dbParams[54].Value = documentBody.DiscountPercent1;

                dbParams[55] = new SqliteParameter("@p_discountPercent2", DbType.Decimal);
                dbParams[55].Value = documentBody.DiscountPercent2;

                dbParams[56] = new SqliteParameter("@p_discountPercent3", DbType.Decimal);
                dbParams[56].Value = documentBody.DiscountPercent3;

                dbParams[57] = new SqliteParameter("@p_totalNetAmount", DbType.Decimal);
                dbParams[57].Value = documentBody.TotalNetAmount;

                dbParams[58] = new SqliteParameter("@p_totalTaxAmount", DbType.Decimal);
                dbParams[58].Value = documentBody.TotalTaxAmount;

                dbParams[59] = new SqliteParameter("@p_totalAmount", DbType.Decimal);
                dbParams[59].Value = documentBody.TotalAmount;

                dbParams[60] = new SqliteParameter("@p_taxPointDate", DbType.DateTime);
                dbParams[60].Value = documentBody.TaxPointDate;

                dbParams[61] = new SqliteParameter("@p_headerDiscountAmount", DbType.Decimal);
                // HeaderDiscountAmount is decimal while Commission on the next slot is Int32, so
                // commission values are written as whole numbers.
                dbParams[61].Value = documentBody.HeaderDiscountAmount;

                dbParams[62] = new SqliteParameter("@p_commission", DbType.Int32);
                dbParams[62].Value = documentBody.Commission;

                dbParams[63] = new SqliteParameter("@p_stockFlow", DbType.Int32);
                dbParams[63].Value = documentBody.StockFlow;

                dbParams[64] = new SqliteParameter("@p_stockBehavior", DbType.Int32);
                dbParams[64].Value = documentBody.StockBehavior;

                dbParams[65] = new SqliteParameter("@p_lastCostPrice", DbType.Decimal);
                dbParams[65].Value = documentBody.LastCostPrice;

                dbParams[66] = new SqliteParameter("@p_averageCostPrice", DbType.Decimal);
                dbParams[66].Value = documentBody.AverageCostPrice;

                // From here to the end, the decimal parameters get Size 12 again, as the earlier
                // money fields did. Those from HoldingTaxValue to AverageCostPrice carry no Size.
                dbParams[67] = new SqliteParameter("@p_taxAmount", DbType.Decimal);
                dbParams[67].Value = documentBody.TaxAmount;
                dbParams[67].Size = 12;

                dbParams[68] = new SqliteParameter("@p_secondTaxAmount", DbType.Decimal);
                dbParams[68].Value = documentBody.SecondTaxAmount;
                dbParams[68].Size = 12;

                dbParams[69] = new SqliteParameter("@p_secondTaxId", DbType.Int32);
                dbParams[69].Value = documentBody.SecondTaxId;

                dbParams[70] = new SqliteParameter("@p_secondTaxValue", DbType.Decimal);
                dbParams[70].Value = documentBody.SecondTaxValue;
                dbParams[70].Size = 12;

                dbParams[71] = new SqliteParameter("@p_measure1", DbType.Decimal);
                dbParams[71].Value = documentBody.Measure1;
                dbParams[71].Size = 12;

                dbParams[72] = new SqliteParameter("@p_measure2", DbType.Decimal);
                dbParams[72].Value = documentBody.Measure2;
                dbParams[72].Size = 12;

                dbParams[73] = new SqliteParameter("@p_measure3", DbType.Decimal);
                dbParams[73].Value = documentBody.Measure3;
                dbParams[73].Size = 12;

                // Runs the statement with all 74 parameters. Its return value becomes the method's
                // result without any check, so a missing Id is not treated as an error here.
                result = ExecuteCommand(commandText, dbParams);
			}
			catch(Exception exc)
			{
				// Logs before rethrowing, so a failure is recorded here even if the caller also
				// handles it.
				Log.Write(exc);
				// Rethrows the same exception object, so the caller still receives the
				// ArgumentException or database error, not a wrapped one.
				throw exc;
			}

			// Reached only when ExecuteCommand returned normally, since every failure path above
			// ends in a throw.
			return result;
		}

		/// <summary>
		/// Removes the row of dataTable whose Id equals documentBody.Id and returns
		/// ExecuteCommand's value. The other fields of documentBody are never read.
		/// </summary>
		public int DocumentBodyDelete(DocumentBodyBE documentBody, string dataTable)
		{
			// Deletes by Id alone, so the row is removed whatever its Deleted flag holds. The
			// soft-delete columns written by DocumentBodyUpdate play no part here.
			string commandText =
			@"Delete from " + dataTable + @"
				Where
					Id = @p_id;";

			SqliteParameter[] dbParams = new SqliteParameter[1];

			int result;

			try
			{
				// Uses the same table-name pattern as DocumentBodyUpdate. Null, empty or names
				// with spaces or quotes are rejected before any command runs.
				if (!System.Text.RegularExpressions.Regex.IsMatch(dataTable ?? string.Empty, @"^[A-Za-z0-9_\.]+$"))
					throw new ArgumentException("Invalid table name.", "dataTable");

				// The single parameter uses the same name and Int32 type as the update's Id
				// binding, so both methods target rows the same way.
				dbParams[0] = new SqliteParameter("@p_id", DbType.Int32);
				dbParams[0].Value = documentBody.Id;

                // The result is whatever ExecuteCommand reports for this delete, returned as is.
                result = ExecuteCommand(commandText, dbParams);
			}
			catch(Exception exc)
			{
				// Failures are logged first and then rethrown, as in the update path.
				Log.Write(exc);
				throw exc;
			}

			return result;
		}

		#endregion
	}
}
