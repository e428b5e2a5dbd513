/*
 * Turns the current terminal's pending order lines for one sale zone area object into an order,
 * and later writes a finished document's lines into a destination table. ENVIA reads the
 * TmpDocumentsBodys table whose name ends in IniFile.Terminal. It enriches each line with the
 * matching TmpDocumentsTables row, printer and grouping flags, a unit and a commission, stamps it
 * with a new order number, deletes non-positive lines and saves the incremented order counter.
 * MoveBodysToFinalTable copies a board's TmpDocumentsTables rows into the destination table with
 * the header's values, then deletes that board's rows from both temp tables. Both build SQL by
 * replacing <<NAME>> placeholders in a text template, and both choose dates from GlobalVars in the
 * same order.
 */
using System;
using System.Data;

namespace RalnoRa.Data
{
	public partial class MySqlDA
	{
		/// <summary>
		/// Returns one row per pending body line for the board, or an empty table when the query
		/// returns null or throws. Through the ref parameter, xconf receives a copy of the config
		/// whose OrderCounter is one higher. That rows' OrderNumber column carries this same new
		/// value.
		/// </summary>
		public System.Data.DataTable ENVIA(
			int boardNumber, 
			int userId, 
			string entityKeyId, 
			ref RalnoRa.Entities.XConfigBE xconf,
			int terminal)
		{
			// Used only to persist the incremented counter, and only when at least one row was
			// returned.
			RalnoRa.Data.XConfigProvider prov = new RalnoRa.Data.XConfigProvider();
			int number = 0;
			// The counter is raised on a clone, so the caller's object is not touched until the
			// method copies the clone back at its end. Example: OrderCounter 41 becomes 42, and 42
			// is written into every row's OrderNumber.
			RalnoRa.Entities.XConfigBE xconfig = xconf.Clone();
			xconfig.OrderCounter += 1;
			number = xconfig.OrderCounter;
			
			System.Data.DataTable dt = new System.Data.DataTable();
			
			// Left joins keep every body line even when no item, group, user, unit or existing
			// table row matches, and ifnull defaults fill the gaps. Rows are kept when the
			// quantity is positive, or when it is negative and a TmpDocumentsTables row with the
			// same item, SortKey and board exists. Zero quantities are never returned. Group By
			// CurrentId folds the extra rows that several join matches would produce back to one
			// row per body Id.
			string stqry = @"select 
				 TmpDocumentsBodys<<TERMINAL>>.Id as CurrentId, 
                cast(0 as signed) as newId, 
                cast(<<SESSIONNUMBER>> as signed) as Session, 
                cast(<<SHIFT>> as signed) as Shift, 
                cast(<<SALEZONEAREAOBJECTID>> as signed) as SaleZoneAreaObjectId,
                cast(1 as signed) as SerieId, 
                cast(<<TERMINAL>> as signed) as Terminal, 
                cast(1 as signed) as NumDocCX, 
                cast(1 as signed) as Number, 
                cast(<<ORDERNUMBER>> as signed) as OrderNumber, 
                date_format('<<SESSIONDATE>>','%Y-%m-%d %k:%i:%S') as SessionDate,
                TmpDocumentsBodys<<TERMINAL>>.CreationUserId as CreationUserId, 
                TmpDocumentsBodys<<TERMINAL>>.Guid as Guid, 
                TmpDocumentsBodys<<TERMINAL>>.TaxPointDate as TaxPointDate, 
                date_format('<<CREATIONDATE>>','%Y-%m-%d %k:%i:%S') as CreationDate,
                cast(1 as signed) as SortNumber, 
                TmpDocumentsBodys<<TERMINAL>>.SortLevel as SortLevel, 
                '<<ENTITYKEYID>>' as EntityKeyId,
                TmpDocumentsBodys<<TERMINAL>>.ItemKeyId,
                TmpDocumentsBodys<<TERMINAL>>.ItemGroupId,
                TmpDocumentsBodys<<TERMINAL>>.ItemDescription,
                TmpDocumentsBodys<<TERMINAL>>.ItemType,
                TmpDocumentsBodys<<TERMINAL>>.TaxId,
                TmpDocumentsBodys<<TERMINAL>>.TaxValue,
                TmpDocumentsBodys<<TERMINAL>>.TaxAmount,
                TmpDocumentsBodys<<TERMINAL>>.SecondTaxAmount,
                TmpDocumentsBodys<<TERMINAL>>.SecondTaxId,
                TmpDocumentsBodys<<TERMINAL>>.SecondTaxValue,
                TmpDocumentsBodys<<TERMINAL>>.Discount as Discount,
                round(TmpDocumentsBodys<<TERMINAL>>.DiscountValue + 0.000000,6) as DiscountValue,
                case when (ifnull(TmpDocumentsBodys<<TERMINAL>>.PaymentType,0) <= 0) then 1 else TmpDocumentsBodys<<TERMINAL>>.PaymentType end  as PaymentType,
                ifnull(TmpDocumentsBodys<<TERMINAL>>.CurrencyId, 1) as CurrencyId,
                round(TmpDocumentsBodys<<TERMINAL>>.CurrencyRate,6) as CurrencyRate,
				round(TmpDocumentsBodys<<TERMINAL>>.Quantity,6) as  Quantity,
                round(TmpDocumentsBodys<<TERMINAL>>.Quantity,6) as newQuantity,
                TmpDocumentsBodys<<TERMINAL>>.RetailPrice,
                round(TmpDocumentsBodys<<TERMINAL>>.TotalIncome + 0.000000,6) as newTotalIncome,
                round(TmpDocumentsBodys<<TERMINAL>>.TotalTaxes + 0.000000,6)  as newTotalTaxes,
                round(TmpDocumentsBodys<<TERMINAL>>.TotalDiscounts + 0.000000,6) as newTotalDiscounts,
                round(TmpDocumentsBodys<<TERMINAL>>.Total + 0.000000,6) as newTotal,
                ifnull(TmpDocumentsBodys<<TERMINAL>>.Bar,0) as Bar,
                ifnull(TmpDocumentsBodys<<TERMINAL>>.ReasonsCancellation,0) as ReasonsCancellation,
                ifnull(TmpDocumentsBodys<<TERMINAL>>.Observation,'') as Observation,
                ifnull(TmpDocumentsBodys<<TERMINAL>>.IsOffer,0) as IsOffer,
                cast(TmpDocumentsBodys<<TERMINAL>>.Deleted as signed) newDeleted,
				cast(0 as signed) as Deleted,
                case when cast(TmpDocumentsBodys<<TERMINAL>>.Deleted as signed) = 1 then
                    date_format('<<SESSIONDATE>>','%Y-%m-%d %k:%i:%S')
                else
                    null
                end as DeletedDate, 
                TmpDocumentsBodys<<TERMINAL>>.SortKey, 
                TmpDocumentsBodys<<TERMINAL>>.ServiceTaxValue, 
                TmpDocumentsBodys<<TERMINAL>>.ServiceTaxUserId,
				TmpDocumentsTables.Id as exId,
                ifnull(TmpDocumentsTables.CurrencyId, 1) as exCurrencyId,
                round(TmpDocumentsTables.CurrencyRate,6) as exCurrencyRate,
                round(TmpDocumentsTables.Quantity,6) exQuantity,
                round(TmpDocumentsTables.TotalIncome + 0.000000,6) as exTotalIncome,
                round(TmpDocumentsTables.TotalTaxes  + 0.000000,6) as exTotalTaxes,
                round(TmpDocumentsTables.TotalDiscounts + 0.000000,6) as exTotalDiscounts,
                round(TmpDocumentsTables.Total + 0.000000,6) as exTotal,
                cast(TmpDocumentsTables.Deleted as signed) exDeleted,
				TmpDocumentsTables.CreationUserId as exCreationUserId, 
				TmpDocumentsTables.Guid as exGuid,
                TmpDocumentsTables.TaxPointDate as exTaxPointDate,
                null as delId,
                null as delCurrencyId,
                null as delCurrencyRate,
                null as delQuantity,
                null as delTotalIncome,
                null as delTotalTaxes,
                null as delTotalDiscounts,
                null as delTotal,
                null as delDeleted,
                case when TmpDocumentsTables.Quantity is null or Items.GroupOnOrders = 0 and TmpDocumentsTables.SortKey <> TmpDocumentsBodys<<TERMINAL>>.SortKey then 
                     case when TmpDocumentsTables.SortKey = TmpDocumentsBodys<<TERMINAL>>.SortKey then
                           1
                      		else
                 	  		0
                      		end
                 	  else 1
                end as HasExistent,
                cast(0 as signed) as HasDeleted,
                cast(ifnull(Items.FollowItem,1) as signed) as FollowItem,
				cast(ifnull(Items.Printer1,0) as signed) as Printer1,
				cast(ifnull(Items.Printer2,0) as signed) as Printer2,
				cast(ifnull(Items.Printer3,0) as signed) as Printer3,
				cast(ifnull(Items.Printer4,0) as signed) as Printer4,
				cast(ifnull(Items.Printer5,0) as signed) as Printer5,
				cast(ifnull(Items.Printer6,0) as signed) as Printer6,
				cast(ifnull(Items.Printer7,0) as signed) as Printer7,
				cast(ifnull(Items.Printer8,0) as signed) as Printer8,
				cast(ifnull(Items.Printer9,0) as signed) as Printer9,
				cast(ifnull(Items.Printer10,0) as signed) as Printer10,
				cast(ifnull(Items.Printer11,0) as signed) as Printer11,
				cast(ifnull(Items.Printer12,0) as signed) as Printer12,
				cast(ifnull(Items.Printer13,0) as signed) as Printer13,
				cast(ifnull(Items.Printer14,0) as signed) as Printer14,
				cast(ifnull(Items.Printer15,0) as signed) as Printer15,
				cast(ifnull(Items.Printer16,0) as signed) as Printer16,
				cast(ifnull(Items.Printer17,0) as signed) as Printer17,
				cast(ifnull(Items.Printer18,0) as signed) as Printer18,
				cast(ifnull(Items.Printer19,0) as signed) as Printer19,
				cast(ifnull(Items.Printer20,0) as signed) as Printer20,
				cast(ifnull(szaoConfig.XPrinter1,0) as signed) as XTPrinter1,
				cast(ifnull(szaoConfig.XPrinter2,0) as signed) as XTPrinter2,
				cast(ifnull(szaoConfig.XPrinter3,0) as signed) as XTPrinter3,
				cast(ifnull(szaoConfig.XPrinter4,0) as signed) as XTPrinter4,
				cast(ifnull(szaoConfig.XPrinter5,0) as signed) as XTPrinter5,
				cast(ifnull(szaoConfig.XPrinter6,0) as signed) as XTPrinter6,
				cast(ifnull(szaoConfig.XPrinter7,0) as signed) as XTPrinter7,
				cast(ifnull(szaoConfig.XPrinter8,0) as signed) as XTPrinter8,
				cast(ifnull(szaoConfig.XPrinter9,0) as signed) as XTPrinter9,
				cast(ifnull(szaoConfig.XPrinter10,0) as signed) as XTPrinter10,
				cast(ifnull(szaoConfig.XPrinter11,0) as signed) as XTPrinter11,
				cast(ifnull(szaoConfig.XPrinter12,0) as signed) as XTPrinter12,
				cast(ifnull(szaoConfig.XPrinter13,0) as signed) as XTPrinter13,
				cast(ifnull(szaoConfig.XPrinter14,0) as signed) as XTPrinter14,
				cast(ifnull(szaoConfig.XPrinter15,0) as signed) as XTPrinter15,
				cast(ifnull(szaoConfig.XPrinter16,0) as signed) as XTPrinter16,
				cast(ifnull(szaoConfig.XPrinter17,0) as signed) as XTPrinter17,
				cast(ifnull(szaoConfig.XPrinter18,0) as signed) as XTPrinter18,
				cast(ifnull(szaoConfig.XPrinter19,0) as signed) as XTPrinter19,
				cast(ifnull(szaoConfig.XPrinter20,0) as signed) as XTPrinter20,
				cast(ifnull(Users.XPrinter1,0) as signed) as XUPrinter1,
				cast(ifnull(Users.XPrinter2,0) as signed) as XUPrinter2,
				cast(ifnull(Users.XPrinter3,0) as signed) as XUPrinter3,
				cast(ifnull(Users.XPrinter4,0) as signed) as XUPrinter4,
				cast(ifnull(Users.XPrinter5,0) as signed) as XUPrinter5,
				cast(ifnull(Users.XPrinter6,0) as signed) as XUPrinter6,
				cast(ifnull(Users.XPrinter7,0) as signed) as XUPrinter7,
				cast(ifnull(Users.XPrinter8,0) as signed) as XUPrinter8,
				cast(ifnull(Users.XPrinter9,0) as signed) as XUPrinter9,
				cast(ifnull(Users.XPrinter10,0) as signed) as XUPrinter10,
				cast(ifnull(Users.XPrinter11,0) as signed) as XUPrinter11,
				cast(ifnull(Users.XPrinter12,0) as signed) as XUPrinter12,
				cast(ifnull(Users.XPrinter13,0) as signed)as XUPrinter13,
				cast(ifnull(Users.XPrinter14,0) as signed) as XUPrinter14,
				cast(ifnull(Users.XPrinter15,0) as signed) as XUPrinter15,
				cast(ifnull(Users.XPrinter16,0) as signed) as XUPrinter16,
				cast(ifnull(Users.XPrinter17,0) as signed) as XUPrinter17,
				cast(ifnull(Users.XPrinter18,0) as signed) as XUPrinter18,
				cast(ifnull(Users.XPrinter19,0) as signed) as XUPrinter19,
				cast(ifnull(Users.XPrinter20,0) as signed) as XUPrinter20,
				Items.GroupId,
				ItemsGroups.DocumentsPrintingOrder,
				cast(ifnull(Items.GroupOnOrders,1) as signed) as GroupOnOrders, 
				cast(ifnull(Items.LocalPrinting,0) as signed) as LocalPrinting,
				cast(ifnull(Items.GroupOnKitchen,1) as signed) as GroupOnKitchen,
                ifnull(XConfigItemsUnits.Description,'') as ItemUnitDescriptionHolder,
                ifnull(XConfigItemsUnits.ShortName,'') as ItemUnitHolder,
                case when (Items.Commission > 0) then Items.Commission else
                case when (ItemsGroups.Commission > 0) then ItemsGroups.Commission else
                case when (Users.Commission > 0) then Users.Commission else 0 end end end as Commission,
                ifnull(Items.ShortName1,'') as ShortName1,
                ifnull(Items.ShortName2,'') as ShortName2,
                ifnull(Items.ShortName3,'') as ShortName3,
                ifnull(Items.ShortName4,'') as ShortName4,
                ifnull(Items.ShortName5,'') as ShortName5,
                Items.ProductionPrinter as ProductionPrinter
                from TmpDocumentsBodys<<TERMINAL>>
                left join TmpDocumentsTables on 
                    TmpDocumentsBodys<<TERMINAL>>.ItemKeyId = TmpDocumentsTables.ItemKeyId and 
                    TmpDocumentsBodys<<TERMINAL>>.SortKey = TmpDocumentsTables.SortKey and 
                    TmpDocumentsBodys<<TERMINAL>>.SaleZoneAreaObjectId = TmpDocumentsTables.SaleZoneAreaObjectId 
				left join Items on 
					 TmpDocumentsBodys<<TERMINAL>>.ItemKeyId = Items.KeyId 
				left join XConfigSaleZonesAreaObjectsConfig szaoConfig on 
					 <<SALEZONEAREAOBJECTID>> = szaoConfig.Id 
				left join Users on 
					TmpDocumentsBodys<<TERMINAL>>.CreationUserId = Users.Id 
				left join ItemsGroups on 
					 TmpDocumentsBodys<<TERMINAL>>.ItemGroupId = ItemsGroups.Id
                left join XConfigItemsUnits on
                    Items.UnitOfSale = XConfigItemsUnits.Id 
				Where TmpDocumentsBodys<<TERMINAL>>.SaleZoneAreaObjectId = <<SALEZONEAREAOBJECTID>> <<X64>> 
                     and (TmpDocumentsBodys<<TERMINAL>>.Quantity > 0 or (TmpDocumentsBodys<<TERMINAL>>.Quantity < 0 and TmpDocumentsTables.Quantity is not null))
                Group By CurrentId
                Order by  SortKey, CurrentId;";
			
			// Runs after the select and removes this terminal's lines with zero or negative
			// quantity, except those with ItemType 15.
			string delStTerminal = @"delete from TmpDocumentsBodys<<TERMINAL>> where Quantity <= 0 and itemtype <> 15;";
			
			// When a terminal other than this machine's is requested, lines are also filtered on
			// their Terminal column. The inserted text contains <<TERMINAL>>, so this replacement
			// must happen before the <<TERMINAL>> replacement below, or that placeholder would
			// stay in the SQL.
			if (RalnoRa.Utils.IniFile.Terminal != terminal) 
			{
				stqry = stqry.Replace("<<X64>>", " and TmpDocumentsBodys<<TERMINAL>>.Terminal = " + terminal + " ");
			}
			else
			{
				stqry = stqry.Replace("<<X64>>", "");
			}
						
			// Values from the cloned config fill the session, shift and order number columns, so
			// the rows match the counter that is saved.
			stqry = stqry.Replace("<<SESSIONNUMBER>>", xconfig.Session.ToString());
			// SessionDate is chosen in this order: the re-edit close date while a document is
			// being re-edited, then the current document date if it has been set away from
			// MinValue, and otherwise the session's day joined to the current clock time.
			if (RalnoRa.Utils.GlobalVars.GlobalReEditDocumentNumber > 0)
			{
				stqry = stqry.Replace("<<SESSIONDATE>>", RalnoRa.Utils.GlobalVars.GlobalReEditCloseDate.ToString("yyyy-MM-dd HH:mm:ss"));
			}
            else if (RalnoRa.Utils.GlobalVars.GlobalCurrentDocumentDate != DateTime.MinValue)
            {
                stqry = stqry.Replace("<<SESSIONDATE>>", RalnoRa.Utils.GlobalVars.GlobalCurrentDocumentDate.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else
		    {
		        // Example: session day 2 with a clock of 14:05:09 gives the string for day 2 at
		        // 14:05:09. The template wraps this value in quotes and date_format.
		        stqry = stqry.Replace("<<SESSIONDATE>>",
		            xconfig.SessionDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss"));
		    }
			stqry = stqry.Replace("<<SHIFT>>", xconfig.Shift.ToString());
			// The board number is used both as the SaleZoneAreaObjectId column value and in the
			// szaoConfig join and the where filter.
			stqry = stqry.Replace("<<SALEZONEAREAOBJECTID>>", boardNumber.ToString());
			// Selects the per-terminal body table. For example, terminal 3 reads
			// TmpDocumentsBodys3, and the delete statement targets the same table.
			stqry = stqry.Replace("<<TERMINAL>>", RalnoRa.Utils.IniFile.Terminal.ToString());
			delStTerminal = delStTerminal.Replace("<<TERMINAL>>", RalnoRa.Utils.IniFile.Terminal.ToString());
			stqry = stqry.Replace("<<ORDERNUMBER>>", number.ToString());
			// Backslashes are doubled and single quotes are doubled, because the value goes inside
			// a quoted SQL literal. A null key removes the placeholder and leaves the quotes
			// empty.
			stqry = stqry.Replace("<<ENTITYKEYID>>",
			    entityKeyId == null ? null : entityKeyId.Replace("\\", "\\\\").Replace("'", "''"));
			// CreationDate always uses the session's day with the current time, whichever
			// SessionDate branch was taken.
			stqry = stqry.Replace("<<CREATIONDATE>>", 
			    xconfig.SessionDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss"));
			try
			{
				// HasExistent works out to 1 exactly when a TmpDocumentsTables row matched. If
				// none matched, its SortKey is null, the inner comparison is not true, and the
				// result is 0. If one matched, the join already made the SortKeys equal, so the
				// outer test fails or the inner test is true, and the result is 1. Commission is
				// the first positive value among item, group and user, for example 0, 5, 3 gives
				// 5.
				dt = RalnoRa.Data.Db.CurrentDatabase.GetDataTable(stqry);
				
				// Only a non-null result leads to the delete and the save; a null result leads to
				// an empty table.
				if (dt != null)
				{
					// Deletes this terminal's non-positive lines even when the select returned no
					// rows.
					RalnoRa.Data.Db.CurrentDatabase.ExecuteCommand(delStTerminal);
					
					if (dt.Rows.Count > 0)
					{
						// When rows were returned, the same delete is issued again, and then the
						// incremented counter is saved so the next call starts from the new value.
						RalnoRa.Data.Db.CurrentDatabase.ExecuteCommand(delStTerminal);
						prov.Save(xconfig, false);
					}
				    // Copies the incremented counter back to the caller before the normal return.
				    xconf = xconfig.Clone();
					return dt;
				}
				else
				{
					// The null case does not return here; it continues to the shared copy-back and
					// return after the try block.
					dt = new System.Data.DataTable();
				}
			}
			catch(System.Exception exc)
			{
				// Any failure in the select, the deletes or the save is logged and turned into an
				// empty table, and no exception reaches the caller.
				RalnoRa.Utils.Log.Write(exc);
				dt = new System.Data.DataTable();
			}
            // In the null and exception paths, the caller still receives the incremented counter,
            // even though the provider may not have saved it.
            xconf = xconfig.Clone();
			return dt;
		}
		
		/// <summary>
		/// Returns true when ExecuteCommand reports a positive count for the combined statement.
		/// The statement inserts the board's lines and then deletes that board's rows from both
		/// temp tables.
		/// </summary>
		public bool MoveBodysToFinalTable(
			RalnoRa.Entities.DocumentHeaderBE doc, 
			string destinationTable, 
			RalnoRa.Entities.XConfigBE xconfig,
			RalnoRa.Entities.XConfigDocumentsTypesBE docType
			)
		{
		
			// The statement has three parts: an insert-select from TmpDocumentsTables, with
			// SortNumber falling back to 999999 when the group printing order is not positive, and
			// two deletes for the board. doc.Guid, docType.StockFlow, docType.StockBehaviour and
			// the warehouse id are concatenated directly into the text. StockFlow applies only to
			// items with StockControl 1, and TaxPointDate falls back to the close date when it is
			// not after 1900-01-01.
			string stqry = @"insert into <<DESTINATIONTABLE>> ( 
    Terminal, NumDocCx, Session, Shift, SaleZoneAreaObjectId,
    DocumentTypeId, SerieId,Number,OrderNumber,SessionDate,CreationUserId,CreationDate,
    CloseUserId, CloseDate, SortLevel, EntityKeyId, ItemKeyId,
    ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice, TaxId,
    TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts,
    Total, PaymentType, Deleted, DeletedDate, Bar, SortNumber, IdShop,
 ReasonsCancellation, Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes,
    CurrencyId, CurrencyRate, PaymentDivisionDiscount, ServiceTaxValue, ServiceTaxUserId,
    DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2,
    DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate, HeaderDiscountAmount, Commission, StockFlow, StockBehavior, LastCostPrice, AverageCostPrice,
    TaxAmount, SecondTaxAmount, SecondTaxId, SecondTaxValue )  
    select 
    TmpDocumentsTables.Terminal, 
    TmpDocumentsTables.NumDocCx, 
    TmpDocumentsTables.Session, 
    TmpDocumentsTables.Shift, 
    <<TABLENUMBER>> as SaleZoneAreaObjectId,
	<<DOCUMENTTYPEID>> as DocumentTypeId, 
    <<SERIE>> as SerieId, 
    <<DOCUMENTNUMBER>> as Number, 
    ifnull(OrderNumber,0)as OrderNumber, 
    <<SESSIONDATE>> as SessionDate, 
    TmpDocumentsTables.CreationUserId, 
    <<CREATIONDATE>> as CreationDate, 
    <<EMPLOYEE>> as CloseUserId, 
    <<CLOSEDATE>> as CloseDate, 
    TmpDocumentsTables.SortLevel as SortLevel, 
    '<<ENTITYKEYID>>' as EntityKeyId, 
    TmpDocumentsTables.ItemKeyId, 
    TmpDocumentsTables.ItemGroupId, 
    TmpDocumentsTables.ItemDescription, 
    TmpDocumentsTables.ItemType, 
    TmpDocumentsTables.Quantity, 
    TmpDocumentsTables.RetailPrice, 
    TmpDocumentsTables.TaxId, 
    TmpDocumentsTables.TaxValue, 
    TmpDocumentsTables.Discount, 
    TmpDocumentsTables.DiscountValue, 
    TmpDocumentsTables.TotalIncome, 
    TmpDocumentsTables.TotalTaxes, 
    TmpDocumentsTables.TotalDiscounts, 
    TmpDocumentsTables.Total, 
    <<PAYMENTTYPE>> as PaymentType, 
    0 as Deleted, 
    '0001-01-01' as DeletedDate, 
    TmpDocumentsTables.Bar, 
    case when ItemsGroups.DocumentsPrintingOrder > 0 then 
        ItemsGroups.DocumentsPrintingOrder
    else 
        999999
    end as SortNumber,
	IdShop,
 ReasonsCancellation,
 Observation, 
    IsOffer, 
    SortKey, 
    HoldingTaxValue, 
    TotalHoldingTaxes, 
    CurrencyId, 
    CurrencyRate, 
    PaymentDivisionDiscount, 
    ServiceTaxValue, 
    ServiceTaxUserId,
'" + doc.Guid + @"' as DocumentGuid,
    Guid, 
    ParentGuid, 
    NetPrice, 
    OriginWarehouse, 
    DestinationWarehouse, 
    DiscountPercent1, 
    DiscountPercent2,
    DiscountPercent3, 
    TotalNetAmount, 
    TotalTaxAmount, 
    TotalAmount, 
    Case When TaxPointDate > '1900-01-01' Then TaxPointDate Else <<CLOSEDATE>> End as TaxPointDate, 
    HeaderDiscountAmount, 
    TmpDocumentsTables.Commission as Commission, 
    case when Items.StockControl = 1 then " + docType.StockFlow + @" else 0 end as StockFlow , " + docType.StockBehaviour + @" as StockBehavior,
    Items.PurchaseNetPrice as LastCostPrice,
    ifnull(ItemStock.AverageCostPrice,0) as AverageCostPrice,
    TmpDocumentsTables.TaxAmount,
    TmpDocumentsTables.SecondTaxAmount,
    TmpDocumentsTables.SecondTaxId,
    TmpDocumentsTables.SecondTaxValue
    from TmpDocumentsTables 
    left join ItemsGroups on
        TmpDocumentsTables.ItemGroupId = ItemsGroups.Id
    left join Items on
        TmpDocumentsTables.ItemKeyId = Items.KeyId
    left join ItemStock on
        Items.KeyId = ItemStock.ItemKeyId and
        ItemStock.WarehouseId = " + RalnoRa.Utils.IniFile.Terminal.ToString() + @"   
    <<ATTRIBUTES>>
    where 
        TmpDocumentsTables.SaleZoneAreaObjectId = <<TABLENUMBER>>
        AND TmpDocumentsTables.ItemKeyId <> '9011'
        AND TmpDocumentsTables.ItemKeyId <> '9012'
        AND TmpDocumentsTables.ItemKeyId <> '9017'
        AND TmpDocumentsTables.ItemType <> 8
    Order by 
       <<SORTMODE>>;
    delete from TmpDocumentsTables where TmpDocumentsTables.SaleZoneAreaObjectId = <<TABLENUMBER>>;
    delete from TmpDocumentsBodys<<TERMINAL>> where TmpDocumentsBodys<<TERMINAL>>.SaleZoneAreaObjectId = <<TABLENUMBER>>;";
		
		// Mode 0 orders lines by SortNumber and then by description; any other mode uses
		// SortNumber and then insertion Id.
		if (RalnoRa.Utils.IniFile.TerminalConfiguration.DocumentSortMode == 0) 
		{
			stqry = stqry.Replace("<<SORTMODE>>", "TmpDocumentsTables.SortNumber, TmpDocumentsTables.ItemDescription");
		}
		else
		{
			stqry = stqry.Replace("<<SORTMODE>>", "TmpDocumentsTables.SortNumber, TmpDocumentsTables.Id ");
		}
		
		// The fragment starts with "and", so it is appended to the ItemStock join condition. It
		// compares attributecode with the line's attribute pairs, joined as "{id,value}" in id
		// order and separated by ";". For example, pairs (2,7) and (5,1) give {2,7};{5,1}, and a
		// line with no pairs gives an empty string.
		if (RalnoRa.Utils.GlobalVars.GlobalDicItemAttribute != null 
		    && RalnoRa.Utils.GlobalVars.GlobalDicItemAttribute.Count > 0) 
		{
			stqry = stqry.Replace("<<ATTRIBUTES>>", @" and attributecode = ifnull((select group_concat('{', detailitemattributesmapping.Attributeid, ',', detailitemattributesmapping.attributevalueid, '}' 
                                                                             order by detailitemattributesmapping.Attributeid separator ';') as attributecode 
                                                                            from 
                                                                                detailitemattributesmapping where detailitemattributesmapping.detailguid = TmpDocumentsTables.guid),'') ");
		}
		else
		{
			// Without loaded attributes, the ItemStock join matches on item and warehouse only.
			stqry = stqry.Replace("<<ATTRIBUTES>>", "");
		}
		
		// The destination table name goes into the SQL exactly as given.
		stqry = stqry.Replace("<<DESTINATIONTABLE>>", destinationTable);
		stqry = stqry.Replace("<<SESSIONNUMBER>>", doc.Session.ToString());
		// TABLENUMBER occurs in the select value, the where filter and both deletes, and
		// String.Replace changes every occurrence.
		stqry = stqry.Replace("<<TABLENUMBER>>", doc.SaleZoneAreaObjectId.ToString());
		stqry = stqry.Replace("<<DOCUMENTTYPEID>>", doc.DocumentTypeId.ToString());
		stqry = stqry.Replace("<<SERIE>>", doc.SerieId.ToString());
		stqry = stqry.Replace("<<DOCUMENTNUMBER>>", doc.Number.ToString());
		stqry = stqry.Replace("<<EMPLOYEE>>", doc.CloseUserId.ToString());
		stqry = stqry.Replace("<<PAYMENTTYPE>>", doc.PaymentType.ToString());
		// Escaped in the same way as in ENVIA, because the value sits inside single quotes.
		stqry = stqry.Replace("<<ENTITYKEYID>>",
		    doc.EntityKeyId == null ? null : doc.EntityKeyId.Replace("\\", "\\\\").Replace("'", "''"));
		// Needed only for the final delete, which targets this machine's body table.
		stqry = stqry.Replace("<<TERMINAL>>", RalnoRa.Utils.IniFile.Terminal.ToString());
		
		// The date placeholders are not quoted in the template, so each branch supplies either a
		// quoted literal or a column name. For an external key with SourceBilling "M" or "D",
		// creation and close use the external creation date, and the session date keeps each
		// line's own column.
		if(doc.ExternalDocumentPrimaryKey.IsValid &&
           !string.IsNullOrEmpty(doc.ExternalDocumentPrimaryKey.SourceBilling) &&
           (doc.ExternalDocumentPrimaryKey.SourceBilling.Equals("M")
            || doc.ExternalDocumentPrimaryKey.SourceBilling.Equals("D")))
        {
            stqry = stqry.Replace("<<CREATIONDATE>>", "'" + 
                Convert.ToDateTime(doc.ExternalDocumentPrimaryKey.CreationDate).ToString("yyyy-MM-dd HH:mm:ss") + "'");
            stqry = stqry.Replace("<<SESSIONDATE>>", "TmpDocumentsTables.SessionDate");
            stqry = stqry.Replace("<<CLOSEDATE>>", "'" + 
                Convert.ToDateTime(doc.ExternalDocumentPrimaryKey.CreationDate).ToString("yyyy-MM-dd HH:mm:ss") + "'");
        }
        else
        {
		    // While a document is being re-edited, all three dates use the re-edit close day with
		    // the current time. CLOSEDATE also feeds the TaxPointDate fallback.
		    if (RalnoRa.Utils.GlobalVars.GlobalReEditDocumentNumber > 0)
		    {
			    stqry = stqry.Replace("<<CREATIONDATE>>", "'" + RalnoRa.Utils.GlobalVars.GlobalReEditCloseDate.ToString("yyyy-MM-dd") + " "
			                         + DateTime.Now.ToString("HH:mm:ss") + "'");
                stqry = stqry.Replace("<<SESSIONDATE>>", "'" + RalnoRa.Utils.GlobalVars.GlobalReEditCloseDate.ToString("yyyy-MM-dd") + " " 
                                     + DateTime.Now.ToString("HH:mm:ss") + "'");		                     

			    stqry = stqry.Replace("<<CLOSEDATE>>", "'" + RalnoRa.Utils.GlobalVars.GlobalReEditCloseDate.ToString("yyyy-MM-dd") + " " 
                                     + DateTime.Now.ToString("HH:mm:ss") + "'");
            }
            else if (RalnoRa.Utils.GlobalVars.GlobalCurrentDocumentDate != DateTime.MinValue)
            {
				// With a current document date set, the three dates use that day with the current
				// time.
				stqry = stqry.Replace("<<CREATIONDATE>>", "'" + RalnoRa.Utils.GlobalVars.GlobalCurrentDocumentDate.ToString("yyyy-MM-dd") + " "
			                         + DateTime.Now.ToString("HH:mm:ss") + "'");
                stqry = stqry.Replace("<<SESSIONDATE>>", "'" + RalnoRa.Utils.GlobalVars.GlobalCurrentDocumentDate.ToString("yyyy-MM-dd") + " " 
                                     + DateTime.Now.ToString("HH:mm:ss") + "'");		                     

			    stqry = stqry.Replace("<<CLOSEDATE>>", "'" + RalnoRa.Utils.GlobalVars.GlobalCurrentDocumentDate.ToString("yyyy-MM-dd") + " " 
                                     + DateTime.Now.ToString("HH:mm:ss") + "'");
            }
            else
            {
                // Otherwise creation and session dates come from each line's own columns, and the
                // close date comes from the header's CreationDate.
                stqry = stqry.Replace("<<CREATIONDATE>>", "TmpDocumentsTables.CreationDate");
                stqry = stqry.Replace("<<SESSIONDATE>>", "TmpDocumentsTables.SessionDate");
                stqry = stqry.Replace("<<CLOSEDATE>>", "'" + doc.CreationDate.ToString("yyyy-MM-dd HH:mm:ss") + "'");
            }
        }

			// The inserts and deletes are sent as one command, so a count of zero gives false.
			return RalnoRa.Data.Db.CurrentDatabase.ExecuteCommand(stqry) > 0;
		}
		
				
	}
}
