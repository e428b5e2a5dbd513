/*
 * Loads the line items stored in a caller-named document table and returns them as DocumentBodyBE
 * objects. GetAllTableDocuments first builds a SELECT from a template with three placeholders. It
 * fills them from the table number, the complements flag and the terminal's configured sort mode,
 * then runs the query through Db.CurrentDatabase. Each returned row is copied column by column
 * into a new DocumentBodyBE, and any column that is NULL leaves the property at its default. Any
 * exception is logged, and the method returns null instead of a partial list.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

#endregion

namespace RalnoRa.Data
{

	public partial class MySqlDA : IDA
	{
		#region Dinamic Buttons - (Botões Dinamicos) ===============================================================
		#region "GetAllTableDocuments"
		/// <summary>
		/// Retorna a lista de artigos imputados na mesa
		/// </summary>
		/// <param name="dataTable">Tabela Origem</param>
		/// <param name="table">Mesa</param>
		/// <param name="withoutComplements">false ou true - traz resultados sem complementos</param>
		/// <returns>Collection DocumentBodyBE</returns>
		public List<DocumentBodyBE> GetAllTableDocuments(string dataTable, int table, bool withoutComplements)
		{
			string sql;
			try
			{
				// The table name in dataTable is joined straight into the FROM clause, so it must
				// be a real table with all the selected columns. The three LEFT JOINs keep rows
				// that have no matching item group, item or unit. Those rows get NULL group fields
				// and empty unit text from the ifnull fallbacks. WHERE 1 = 1 lets each optional
				// filter start with AND, whether or not another filter comes before it.
				sql = @"SELECT tmpDocTable.Id,
				       tmpDocTable.Session,
				       tmpDocTable.Shift,
				       tmpDocTable.SaleZoneAreaObjectId, 
						tmpDocTable.DocumentTypeId,
				       tmpDocTable.SerieId,
				       tmpDocTable.Terminal,
				       tmpDocTable.NumDocCX,
				       tmpDocTable.Number,
				       tmpDocTable.OrderNumber,
				       tmpDocTable.SessionDate,
				       tmpDocTable.CreationUserId,
				       tmpDocTable.CreationDate,
				       tmpDocTable.CloseUserId,
				       tmpDocTable.CloseDate,
				       tmpDocTable.SortNumber,
				       tmpDocTable.SortLevel,
				       tmpDocTable.EntityKeyId,
				       tmpDocTable.ItemKeyId,
				       tmpDocTable.ItemGroupId,
				       tmpDocTable.ItemDescription,
				       tmpDocTable.ItemType,
				       tmpDocTable.Quantity,
				       tmpDocTable.RetailPrice,
				       tmpDocTable.TaxId,
				       tmpDocTable.TaxValue,
				       tmpDocTable.Discount,
				       tmpDocTable.DiscountValue,
				       tmpDocTable.TotalIncome,
				       tmpDocTable.TotalTaxes,
				       tmpDocTable.TotalDiscounts,
				       tmpDocTable.Total,
				       tmpDocTable.PaymentType,
				       tmpDocTable.Deleted,
				       tmpDocTable.DeletedDate,
				       tmpDocTable.Bar, 
						tmpDocTable.IdShop, 
						tmpDocTable.ReasonsCancellation, 
						tmpDocTable.Observation,
				       tmpDocTable.IsOffer, 
						case when IGroups.DocumentsPrintingOrder > 0 or 
						IGroups.DocumentsPrintingOrder is null 
						then  IGroups.DocumentsPrintingOrder 
						else 999999999 end AS PrintItemOrder,
				       ifnull(tmpDocTable.SortKey,0) as SortKey,
				       tmpDocTable.HoldingTaxValue,
				       tmpDocTable.TotalHoldingTaxes,
				       ifnull(tmpDocTable.CurrencyId, 1) as CurrencyId,
				       tmpDocTable.CurrencyRate,
				       ifnull(XConfigItemsUnits.Description,'') as ItemUnitDescription,
				       ifnull(XConfigItemsUnits.ShortName,'') as ItemUnit,
				       tmpDocTable.PaymentDivisionDiscount as PaymentDivisionDiscount,
				       tmpDocTable.ServiceTaxValue as ServiceTaxValue,
				       tmpDocTable.ServiceTaxUserId as ServiceTaxUserId,
				       tmpDocTable.DocumentGuid as DocumentGuid,
				       tmpDocTable.Guid as Guid,
				       tmpDocTable.ParentGuid as ParentGuid,
				       tmpDocTable.NetPrice as NetPrice,
				       tmpDocTable.OriginWarehouse as OriginWarehouse,
				       tmpDocTable.DestinationWarehouse as DestinationWarehouse,
				       tmpDocTable.DiscountPercent1 as DiscountPercent1,
				       tmpDocTable.DiscountPercent2 as DiscountPercent2,
				       tmpDocTable.DiscountPercent3 as DiscountPercent3,
				       tmpDocTable.TotalNetAmount as TotalNetAmount,
				       tmpDocTable.TotalTaxAmount as TotalTaxAmount,
				       tmpDocTable.TotalAmount as TotalAmount,
				       tmpDocTable.TaxPointDate as TaxPointDate,
				       tmpDocTable.HeaderDiscountAmount as HeaderDiscountAmount,
				       tmpDocTable.Commission as Commission,
				       tmpDocTable.StockFlow as StockFlow,
				       tmpDocTable.StockBehavior as StockBehavior,
				       tmpDocTable.LastCostPrice as LastCostPrice,
				       tmpDocTable.AverageCostPrice as AverageCostPrice,
				       tmpDocTable.TaxAmount,
				       tmpDocTable.SecondTaxAmount,
				       tmpDocTable.SecondTaxId,
				       tmpDocTable.SecondTaxValue,
				       tmpDocTable.Measure1,
				       tmpDocTable.Measure2,
				       tmpDocTable.Measure3
				  FROM " + dataTable + @" AS tmpDocTable
				       LEFT JOIN ItemsGroups AS IGroups
				              ON tmpDocTable.ItemGroupId = IGroups.Id
				       LEFT JOIN Items on
				              tmpDocTable.ItemKeyId = Items.KeyId
				       LEFT JOIN XConfigItemsUnits on
				              Items.UnitOfSale = XConfigItemsUnits.Id 
					WHERE 1 = 1 <<SALEZONEAREAOBJECT>> 
				        <<COMPLEMENTS>> 
				 ORDER BY <<SORTMODE>>; ";

				// Only a positive table number adds a filter. With 0 or a negative number the
				// placeholder becomes empty and the rows of every sale zone object are returned.
				// For example, table 12 adds "AND SaleZoneAreaObjectId = 12".
				if (table > 0)
				{
					sql = sql.Replace("<<SALEZONEAREAOBJECT>>", " AND SaleZoneAreaObjectId = " + table);
				}
				else
				{
					sql = sql.Replace("<<SALEZONEAREAOBJECT>>", "");
				}

				// When withoutComplements is true, rows whose ItemType is 3 are left out. When it
				// is false, every item type is returned.
				if (withoutComplements)
				{
					sql = sql.Replace("<<COMPLEMENTS>>", "AND tmpDocTable.ItemType <> 3");
				}
				else
				{
					sql = sql.Replace("<<COMPLEMENTS>>", "");
				}


				// DocumentSortMode 0 sorts by group print order and then by description. Any other
				// value sorts by group order and then by row Id, which keeps rows in insertion
				// order inside a group. In both modes ifnull puts rows with no group order after
				// the others: a group with order 2 sorts before a row whose group order is NULL,
				// because that row sorts as 999999.
				if (IniFile.TerminalConfiguration.DocumentSortMode == 0)
				{
					sql = sql.Replace("<<SORTMODE>>", "ifnull(IGroups.OrdersPrintingOrder,999999), tmpDocTable.ItemDescription");
				}
				else
				{
					sql = sql.Replace("<<SORTMODE>>", "ifnull(IGroups.OrdersPrintingOrder,999999), tmpDocTable.Id ");
				}


				// Every placeholder has been replaced by now. A token left in the text would make
				// the statement invalid SQL.
				DataTable dt = Db.CurrentDatabase.GetDataTable(sql);

				List<DocumentBodyBE> documentBodyList = new List<DocumentBodyBE>();

				// Each row becomes a new object in the query's ORDER BY order. No rows gives an
				// empty list, not null.
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					DocumentBodyBE documentBody = new DocumentBodyBE();
					DataRow row = dt.Rows[i];

					// Integer columns are turned into text and parsed with Convert.ToInt32. A
					// value that does not parse throws, which reaches the catch and discards the
					// whole result.
					if (!row.IsNull("Id")) documentBody.Id = Convert.ToInt32(row["Id"].ToString());

					if (!row.IsNull("Session")) documentBody.Session = Convert.ToInt32(row["Session"].ToString());

					if (!row.IsNull("Shift")) documentBody.Shift = Convert.ToInt32(row["Shift"].ToString());

					if (!row.IsNull("SaleZoneAreaObjectId"))
					{
						documentBody.SaleZoneAreaObjectId = Convert.ToInt32(row["SaleZoneAreaObjectId"].ToString());
					}
					if (!row.IsNull("DocumentTypeId"))
					{
						documentBody.DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
					}

					if (!row.IsNull("SerieId")) documentBody.SerieId = Convert.ToInt32(row["SerieId"].ToString());

					if (!row.IsNull("Number")) documentBody.Number = Convert.ToInt32(row["Number"].ToString());

					if (!row.IsNull("SessionDate"))
					{
						documentBody.SessionDate = Convert.ToDateTime(row["SessionDate"].ToString());
					}
					if (!row.IsNull("CreationUserId"))
					{
						documentBody.CreationUserId = Convert.ToInt32(row["CreationUserId"].ToString());
					}

					if (!row.IsNull("CloseUserId"))
					{
						documentBody.CloseUserId = Convert.ToInt32(row["CloseUserId"].ToString());
					}

					if (!row.IsNull("SortNumber"))
					{
						documentBody.SortNumber = Convert.ToInt32(row["SortNumber"].ToString());
					}

					if (!row.IsNull("SortLevel")) documentBody.SortLevel = Convert.ToInt32(row["SortLevel"].ToString());

					// EntityKeyId and ItemKeyId are kept as text. ItemKeyId is also the key the
					// query joins to Items.KeyId.
					if (!row.IsNull("EntityKeyId")) documentBody.EntityKeyId = row["EntityKeyId"].ToString();

					if (!row.IsNull("ItemKeyId")) documentBody.ItemKeyId = row["ItemKeyId"].ToString();

					if (!row.IsNull("ItemGroupId"))
					{
						documentBody.ItemGroupId = Convert.ToInt32(row["ItemGroupId"].ToString());
					}
					if (!row.IsNull("ItemDescription"))
					{
						documentBody.ItemDescription = row["ItemDescription"].ToString();
					}

					if (!row.IsNull("ItemType")) documentBody.ItemType = Convert.ToInt32(row["ItemType"].ToString());

					// Decimal columns are read through their text form with
					// StringUtils.StringToDecimal, not through a direct cast of the database
					// value.
					if (!row.IsNull("Quantity")) documentBody.Quantity = StringUtils.StringToDecimal(row["Quantity"].ToString());

					if (!row.IsNull("RetailPrice"))
					{
						documentBody.RetailPrice = StringUtils.StringToDecimal(row["RetailPrice"].ToString());
					}
					if (!row.IsNull("TaxId")) documentBody.TaxId = Convert.ToInt32(row["TaxId"].ToString());

					if (!row.IsNull("TaxValue")) documentBody.TaxValue = StringUtils.StringToDecimal(row["TaxValue"].ToString());

					// Discount is copied as text, while DiscountValue just below is parsed as a
					// decimal.
					if (!row.IsNull("Discount")) documentBody.Discount = row["Discount"].ToString();

					if (!row.IsNull("DiscountValue"))
					{
						documentBody.DiscountValue = StringUtils.StringToDecimal(row["DiscountValue"].ToString());
					}
					if (!row.IsNull("TotalIncome"))
					{
						documentBody.TotalIncome = StringUtils.StringToDecimal(row["TotalIncome"].ToString());
					}

					if (!row.IsNull("TotalTaxes"))
					{
						documentBody.TotalTaxes = StringUtils.StringToDecimal(row["TotalTaxes"].ToString());
					}

					if (!row.IsNull("TotalDiscounts"))
					{
						documentBody.TotalDiscounts = StringUtils.StringToDecimal(row["TotalDiscounts"].ToString());
					}

					if (!row.IsNull("Total")) documentBody.Total = StringUtils.StringToDecimal(row["Total"].ToString());

					if (!row.IsNull("PaymentType")) documentBody.PaymentType = Convert.ToInt32(row["PaymentType"].ToString());

					if (!row.IsNull("Deleted"))
					{
						// Deleted is passed to DbUtil.GetBoolean as the raw column value, not as
						// text, unlike the other columns.
						documentBody.Deleted = DbUtil.GetBoolean(row["Deleted"]);
					}
					if (!row.IsNull("OrderNumber"))
					{
						documentBody.OrderNumber = Convert.ToInt32(row["OrderNumber"].ToString());
					}

					if (!row.IsNull("CreationDate"))
					{
						// Dates go through ToString and Convert.ToDateTime, so both the formatting
						// and the parsing use the current culture.
						documentBody.CreationDate = Convert.ToDateTime(row["CreationDate"].ToString());
					}


					if (!row.IsNull("CloseDate"))
					{
						// The CloseDate column is stored in the ClosedDate property.
						documentBody.ClosedDate = Convert.ToDateTime(row["CloseDate"].ToString());
					}


					if (!row.IsNull("DeletedDate"))
					{
						documentBody.DeletedDate = Convert.ToDateTime(row["DeletedDate"].ToString());
					}

					if (!row.IsNull("Terminal")) documentBody.Terminal = Convert.ToInt32(row["Terminal"].ToString());

					if (!row.IsNull("NumDocCX")) documentBody.NumDocCX = Convert.ToInt32(row["NumDocCX"].ToString());

					if (!row.IsNull("Bar")) documentBody.Bar = Convert.ToInt32(row["Bar"].ToString());

					if (!row.IsNull("IdShop")) documentBody.IdShop = Convert.ToInt32(row["IdShop"].ToString());

					if (!row.IsNull("ReasonsCancellation"))
					{
						documentBody.ReasonsCancellation = Convert.ToInt32(row["ReasonsCancellation"].ToString());
					}

					if (!row.IsNull("Observation"))
					{
						documentBody.Observation = row["Observation"].ToString();
					}

					// IsOffer is matched on its text: "2" gives Automatic, "1" gives Manual, and
					// any other non-null value, such as "0", gives None. A NULL leaves the
					// property at its default.
					if (!row.IsNull("IsOffer"))
					{
						string val = row["IsOffer"].ToString();
						if (val == "2")
						{
							documentBody.IsOffer = OfferMethod.Automatic;
						}
						else if (val == "1")
						{
							documentBody.IsOffer = OfferMethod.Manual;
						}
						else
						{
							documentBody.IsOffer = OfferMethod.None;
						}
					}

					// The query replaces a NULL SortKey with 0, so this check only skips a row if
					// that fallback is removed from the SQL.
					if (!row.IsNull("SortKey")) documentBody.SortKey = Convert.ToInt32(row["SortKey"].ToString());

					if (!row.IsNull("HoldingTaxValue"))
					{
						documentBody.HoldingTaxValue = StringUtils.StringToDecimal(row["HoldingTaxValue"].ToString());
					}

					if (!row.IsNull("TotalHoldingTaxes"))
					{
						documentBody.TotalHoldingTaxes =
							StringUtils.StringToDecimal(row["TotalHoldingTaxes"].ToString());
					}

					// The query turns a NULL CurrencyId into 1, so rows with no currency still get
					// currency 1 here.
					if (!row.IsNull("CurrencyId")) documentBody.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString());

					if (!row.IsNull("CurrencyRate")) documentBody.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString());

					if (!row.IsNull("ItemUnitDescription"))
					{
						// Unit description and short name go into the ...Holder properties. After
						// the ifnull in the query they are empty strings, not NULL, when the item
						// or its unit is missing.
						documentBody.ItemUnitDescriptionHolder = row["ItemUnitDescription"].ToString();
					}

					if (!row.IsNull("ItemUnit"))
					{
						documentBody.ItemUnitHolder = row["ItemUnit"].ToString();
					}

					if (!row.IsNull("PaymentDivisionDiscount"))
					{
						documentBody.PaymentDivisionDiscount = StringUtils.StringToDecimal(row["PaymentDivisionDiscount"].ToString());
					}

					if (!row.IsNull("ServiceTaxValue"))
					{
						documentBody.ServiceTaxValue = StringUtils.StringToDecimal(row["ServiceTaxValue"].ToString());
					}

					if (!row.IsNull("ServiceTaxUserId"))
					{
						documentBody.ServiceTaxUserId = Convert.ToInt32(row["ServiceTaxUserId"].ToString());
					}

					// A GUID is parsed only when the column is neither NULL nor empty text, so
					// empty strings leave the property at its default. Text that is not a valid
					// GUID makes the Guid constructor throw, and the catch then turns the whole
					// call into null.
					if (!row.IsNull("DocumentGuid") && !string.IsNullOrEmpty(row["DocumentGuid"].ToString()))
					{
						documentBody.DocumentGuid = new Guid(row["DocumentGuid"].ToString());
					}

					if (!row.IsNull("Guid") && !string.IsNullOrEmpty(row["Guid"].ToString()))
					{
						documentBody.Guid = new Guid(row["Guid"].ToString());
					}

					if (!row.IsNull("ParentGuid") && !string.IsNullOrEmpty(row["ParentGuid"].ToString()))
					{
						documentBody.ParentGuid = new Guid(row["ParentGuid"].ToString());
					}

					if (!row.IsNull("NetPrice"))
					{
						documentBody.NetPrice = StringUtils.StringToDecimal(row["NetPrice"].ToString());
					}

					if (!row.IsNull("OriginWarehouse"))
					{
						documentBody.OriginWarehouse = Convert.ToInt32(row["OriginWarehouse"].ToString());
					}

					if (!row.IsNull("DestinationWarehouse"))
					{
						documentBody.DestinationWarehouse = Convert.ToInt32(row["DestinationWarehouse"].ToString());
					}

					if (!row.IsNull("DiscountPercent1"))
					{
						documentBody.DiscountPercent1 = StringUtils.StringToDecimal(row["DiscountPercent1"].ToString());
					}

					if (!row.IsNull("DiscountPercent2"))
					{
						documentBody.DiscountPercent2 = StringUtils.StringToDecimal(row["DiscountPercent2"].ToString());
					}

					if (!row.IsNull("DiscountPercent3"))
					{
						documentBody.DiscountPercent3 = StringUtils.StringToDecimal(row["DiscountPercent3"].ToString());
					}

					if (!row.IsNull("TotalNetAmount"))
					{
						documentBody.TotalNetAmount = StringUtils.StringToDecimal(row["TotalNetAmount"].ToString());
					}

					if (!row.IsNull("TotalTaxAmount"))
					{
						documentBody.TotalTaxAmount = StringUtils.StringToDecimal(row["TotalTaxAmount"].ToString());
					}

					if (!row.IsNull("TotalAmount"))
					{
						documentBody.TotalAmount = StringUtils.StringToDecimal(row["TotalAmount"].ToString());
					}

					if (!row.IsNull("TaxPointDate"))
					{
						documentBody.TaxPointDate = Convert.ToDateTime(row["TaxPointDate"].ToString());
					}

					if (!row.IsNull("HeaderDiscountAmount"))
					{
						documentBody.HeaderDiscountAmount = StringUtils.StringToDecimal(row["HeaderDiscountAmount"].ToString());
					}

					if (!row.IsNull("Commission"))
					{
						documentBody.Commission = StringUtils.StringToDecimal(row["Commission"].ToString());
					}

					if (!row.IsNull("StockFlow"))
					{
						documentBody.StockFlow = Convert.ToInt32(row["StockFlow"].ToString());
					}

					if (!row.IsNull("StockBehavior"))
					{
						documentBody.StockBehavior = Convert.ToInt32(row["StockBehavior"].ToString());
					}

					if (!row.IsNull("LastCostPrice"))
					{
						documentBody.LastCostPrice = StringUtils.StringToDecimal(row["LastCostPrice"].ToString());
					}

					if (!row.IsNull("AverageCostPrice"))
					{
						documentBody.AverageCostPrice = StringUtils.StringToDecimal(row["AverageCostPrice"].ToString());
					}
					// TaxAmount is a separate column from TaxValue and TotalTaxAmount, and each is
					// copied into its own property.
					if (!row.IsNull("TaxAmount"))
						documentBody.TaxAmount = StringUtils.StringToDecimal(row["TaxAmount"].ToString());

					if (!row.IsNull("SecondTaxAmount"))
						documentBody.SecondTaxAmount = StringUtils.StringToDecimal(row["SecondTaxAmount"].ToString());

					if (!row.IsNull("SecondTaxId"))
						documentBody.SecondTaxId = Convert.ToInt32(row["SecondTaxId"].ToString());

					if (!row.IsNull("SecondTaxValue"))
						documentBody.SecondTaxValue = StringUtils.StringToDecimal(row["SecondTaxValue"].ToString());

					// Measure1 to Measure3 are read as decimals and left at their default when
					// NULL.
					if (!row.IsNull("Measure1"))
						documentBody.Measure1 = StringUtils.StringToDecimal(row["Measure1"].ToString());

					if (!row.IsNull("Measure2"))
						documentBody.Measure2 = StringUtils.StringToDecimal(row["Measure2"].ToString());

					if (!row.IsNull("Measure3"))
						documentBody.Measure3 = StringUtils.StringToDecimal(row["Measure3"].ToString());

					// The object is added only after all of its columns are mapped, so an
					// exception partway through a row never leaves a half-filled entry in the
					// list.
					documentBodyList.Add(documentBody);
				}
				// On success the list is never null, even when no rows match.
				return documentBodyList;
			}
			catch (Exception ex)
			{
				// Query errors and conversion errors both end here. The caller gets null rather
				// than an exception, so it must tell null (failure) apart from an empty list (no
				// rows).
				Log.Write(ex);
				return null;
			}
		}
		#endregion
		#endregion
	}
}
