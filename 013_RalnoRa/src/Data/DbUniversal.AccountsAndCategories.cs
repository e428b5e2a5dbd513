using System.Collections;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Accounts, account headings and categories, item extra fields and document counters: the
    /// engine-neutral providers do this work, so these operations hand it to them.
    /// </summary>
    public partial class DbUniversal
    {
        #region BusinessAccount

        public void BusinessAccountInsert(BusinessAccount account)
        {
            new BusinessAccountProvider(this).Save(account, true);
        }

        public void BusinessAccountUpdate(BusinessAccount account)
        {
            new BusinessAccountProvider(this).Save(account, false);
        }

        public void BusinessAccountDelete(BusinessAccount account)
        {
            new BusinessAccountProvider(this).Delete(account);
        }

        public BusinessAccount BusinessAccountSelect(int accountId)
        {
            return new BusinessAccountProvider(this).Get(accountId);
        }

        public DataTable BusinessAccountSelectAll()
        {
            return GetDataTable("select * from BusinessAccounts order by Id;");
        }

        public List<BusinessAccount> BusinessAccountSelectAllByType(int type)
        {
            return new BusinessAccountProvider(this).BusinessAccountSelectAllByType(type);
        }

        /// <summary>
        /// One row holding the first free id.
        /// </summary>
        public DataRow GetNextFreeBusinessAccountId()
        {
            return GetDataRow("select ifnull(max(Id), 0) + 1 as Id from BusinessAccounts;");
        }

        /// <summary>
        /// True when the user already owns an account.
        /// </summary>
        public bool BusinessAccountAlreadyExists(int userId)
        {
            return GetDataRow("select 1 from BusinessAccounts where AccountOwner = @p_userId;", new IDbDataParameter[] { CreateParameter("@p_userId", userId) }) != null;
        }

        #endregion

        #region AccountHeading

        public void AccountHeadingInsert(AccountHeadingBE accountHeading)
        {
            new AccountHeadingProvider(this).Save(accountHeading, true);
        }

        public void AccountHeadingUpdate(AccountHeadingBE accountHeading)
        {
            new AccountHeadingProvider(this).Save(accountHeading, false);
        }

        public void AccountHeadingDelete(AccountHeadingBE accountHeading)
        {
            new AccountHeadingProvider(this).Delete(accountHeading);
        }

        public AccountHeadingBE AccountHeadingSelect(int accountHeadingId)
        {
            return new AccountHeadingProvider(this).Get(accountHeadingId);
        }

        public DataTable AccountHeadingSelectAll()
        {
            return GetDataTable("select * from AccountHeadings order by Id;");
        }

        public int GetNextFreeAccountHeadingId()
        {
            return new AccountHeadingProvider(this).GetNextFreeAccountHeadingId();
        }

        #endregion

        #region AccountCategorie

        public void AccountCategorieInsert(AccountCategoriesBE accountCategorie)
        {
            new AccountCategoryProvider(this).Save(accountCategorie, true);
        }

        public void AccountCategorieUpdate(AccountCategoriesBE accountCategorie)
        {
            new AccountCategoryProvider(this).Save(accountCategorie, false);
        }

        public void AccountCategorieDelete(AccountCategoriesBE accountCategorie)
        {
            new AccountCategoryProvider(this).Delete(accountCategorie);
        }

        public AccountCategoriesBE AccountCategorieSelect(int accountCategorieId)
        {
            return new AccountCategoryProvider(this).Get(accountCategorieId);
        }

        public List<AccountCategoriesBE> GetAllAccountCategories()
        {
            return new AccountCategoryProvider(this).GetAll();
        }

        public ArrayList GetAccountCategoriesArrayList()
        {
            return new AccountCategoryProvider(this).GetArrayList();
        }

        public DataTable GetAccountCategoriesTreeList(int parentGroup)
        {
            return new AccountCategoryProvider(this).GetTreeList(parentGroup);
        }

        public int GetAccountCategoriesNextSugestedId()
        {
            return new AccountCategoryProvider(this).GetNextSugestedId();
        }

        public bool CheckIfAccountCategorieIsPossible(int originalGroup, int destinationGroup)
        {
            return new AccountCategoryProvider(this).CheckIfAccountCategorieIsPossible(originalGroup, destinationGroup);
        }

        public bool CanDeleteAccountCategorie(int accountCategorie)
        {
            return new AccountCategoryProvider(this).CanDelete(accountCategorie);
        }

        public DataTable GetAllTopLevelAccountCategorie(bool order)
        {
            return new AccountCategoryProvider(this).GetAllTopLevelAccountCategorie(order);
        }

        public DataTable GetSubCategoriesForId(int parentId, bool order)
        {
            return new AccountCategoryProvider(this).GetSubCategoriesForId(parentId, order);
        }

        #endregion

        /// <summary>
        /// The extra fields of every item.
        /// </summary>
        public List<ItemsExtraFieldsBE> GetAllOfItem()
        {
            var list = new List<ItemsExtraFieldsBE>();
            foreach (DataRow row in GetDataTable("select ItemKeyId from ItemsExtraFields order by ItemKeyId;").Rows)
            {
                list.Add(ItemsExtraFieldsSelect(row[0].ToString()));
            }
            return list;
        }

        /// <summary>
        /// The closing stock at endDate over every warehouse.
        /// </summary>
        public List<RalnoRa.Entities.SAFT.Stock> GetAllItemsStock(System.DateTime endDate)
        {
            return GetAllItemsStock(endDate, 0);
        }

        public List<XConfigDocumentsCountersBE> GetDocumentsCountersList()
        {
            return new DocumentCounterProvider(this).GetAll();
        }
        #region DeliveryStatus

        /// <summary>
        /// Writes a new delivery status row on the given context (this database when null).
        /// </summary>
        public void DeliveryStatusInsert(DeliveryStatusBE entity, DbUniversal context = null)
        {
            context = context ?? this;
            context.ExecuteCommand("insert into DeliveryStatus (TerminalId, DocNumber, DocSerie, DocType, DocOrderNumber, CustomerId, CustomerAddressId, IsDelivery, DeliveryTaxId, EmployeeId, DeliveryEmployeeId, DeliveryStatus, CustomerPhone, CustomerName, CustomerAddress, CustomerObs, PaymentTypeId, PaymentTypeValue, CustomerVat, PaymentObs, EmployeeName, DeliveryEmployeeName, DeliveryTaxValue, SubtotalValue, DiscountValue, TotalValue, ExchangeValue, OrderDate, DeliveryDate, CloseDate, ProductionTime, DeliveryTime, DiferenceValue, AnnulmentValue, BoardNumber, IsDeliveryTax, IsCustomerVat, IsDiscountValue) values (@p_TerminalId, @p_DocNumber, @p_DocSerie, @p_DocType, @p_DocOrderNumber, @p_CustomerId, @p_CustomerAddressId, @p_IsDelivery, @p_DeliveryTaxId, @p_EmployeeId, @p_DeliveryEmployeeId, @p_DeliveryStatus, @p_CustomerPhone, @p_CustomerName, @p_CustomerAddress, @p_CustomerObs, @p_PaymentTypeId, @p_PaymentTypeValue, @p_CustomerVat, @p_PaymentObs, @p_EmployeeName, @p_DeliveryEmployeeName, @p_DeliveryTaxValue, @p_SubtotalValue, @p_DiscountValue, @p_TotalValue, @p_ExchangeValue, @p_OrderDate, @p_DeliveryDate, @p_CloseDate, @p_ProductionTime, @p_DeliveryTime, @p_DiferenceValue, @p_AnnulmentValue, @p_BoardNumber, @p_IsDeliveryTax, @p_IsCustomerVat, @p_IsDiscountValue);", DeliveryStatusParameters(entity, context));
        }

        public void DeliveryStatusUpdate(DeliveryStatusBE entity, DbUniversal context = null)
        {
            context = context ?? this;
            var parameters = new List<IDbDataParameter>(DeliveryStatusParameters(entity, context));
            parameters.Add(context.CreateParameter("@p_Id", entity.Id));
            context.ExecuteCommand("update DeliveryStatus set TerminalId = @p_TerminalId, DocNumber = @p_DocNumber, DocSerie = @p_DocSerie, DocType = @p_DocType, DocOrderNumber = @p_DocOrderNumber, CustomerId = @p_CustomerId, CustomerAddressId = @p_CustomerAddressId, IsDelivery = @p_IsDelivery, DeliveryTaxId = @p_DeliveryTaxId, EmployeeId = @p_EmployeeId, DeliveryEmployeeId = @p_DeliveryEmployeeId, DeliveryStatus = @p_DeliveryStatus, CustomerPhone = @p_CustomerPhone, CustomerName = @p_CustomerName, CustomerAddress = @p_CustomerAddress, CustomerObs = @p_CustomerObs, PaymentTypeId = @p_PaymentTypeId, PaymentTypeValue = @p_PaymentTypeValue, CustomerVat = @p_CustomerVat, PaymentObs = @p_PaymentObs, EmployeeName = @p_EmployeeName, DeliveryEmployeeName = @p_DeliveryEmployeeName, DeliveryTaxValue = @p_DeliveryTaxValue, SubtotalValue = @p_SubtotalValue, DiscountValue = @p_DiscountValue, TotalValue = @p_TotalValue, ExchangeValue = @p_ExchangeValue, OrderDate = @p_OrderDate, DeliveryDate = @p_DeliveryDate, CloseDate = @p_CloseDate, ProductionTime = @p_ProductionTime, DeliveryTime = @p_DeliveryTime, DiferenceValue = @p_DiferenceValue, AnnulmentValue = @p_AnnulmentValue, BoardNumber = @p_BoardNumber, IsDeliveryTax = @p_IsDeliveryTax, IsCustomerVat = @p_IsCustomerVat, IsDiscountValue = @p_IsDiscountValue where Id = @p_Id;", parameters.ToArray());
        }

        /// <summary>
        /// The delivery statuses on the given context (this database when null).
        /// </summary>
        public List<DeliveryStatusBE> DeliveryStatusSelectAll(string strWhere, string strOrder, DbUniversal context)
        {
            return (context ?? this).DeliveryStatusSelectAll(strWhere, strOrder);
        }

        public void DeliveryStatusDelete(DeliveryStatusBE entity)
        {
            ExecuteCommand("delete from DeliveryStatus where Id = @p_Id;", new IDbDataParameter[] { CreateParameter("@p_Id", entity.Id) });
        }

        /// <summary>
        /// The delivery status with this id, or null.
        /// </summary>
        public DeliveryStatusBE DeliveryStatusSelect(int entityId)
        {
            List<DeliveryStatusBE> list = DeliveryStatusSelectAll("where Id = " + entityId, "");
            return list != null && list.Count > 0 ? list[0] : null;
        }

        private static IDbDataParameter[] DeliveryStatusParameters(DeliveryStatusBE entity, DbUniversal context)
        {
            return new IDbDataParameter[]
            {
                context.CreateParameter("@p_TerminalId", entity.TerminalId),
                context.CreateParameter("@p_DocNumber", entity.DocNumber),
                context.CreateParameter("@p_DocSerie", entity.DocSerie),
                context.CreateParameter("@p_DocType", entity.DocType),
                context.CreateParameter("@p_DocOrderNumber", entity.DocOrderNumber),
                context.CreateParameter("@p_CustomerId", entity.CustomerId),
                context.CreateParameter("@p_CustomerAddressId", entity.CustomerAddressId),
                context.CreateParameter("@p_IsDelivery", entity.IsDelivery),
                context.CreateParameter("@p_DeliveryTaxId", entity.DeliveryTaxId),
                context.CreateParameter("@p_EmployeeId", entity.EmployeeId),
                context.CreateParameter("@p_DeliveryEmployeeId", entity.DeliveryEmployeeId),
                context.CreateParameter("@p_DeliveryStatus", entity.DeliveryStatus),
                context.CreateParameter("@p_CustomerPhone", entity.CustomerPhone),
                context.CreateParameter("@p_CustomerName", entity.CustomerName),
                context.CreateParameter("@p_CustomerAddress", entity.CustomerAddress),
                context.CreateParameter("@p_CustomerObs", entity.CustomerObs),
                context.CreateParameter("@p_PaymentTypeId", entity.PaymentTypeId),
                context.CreateParameter("@p_PaymentTypeValue", entity.PaymentTypeValue),
                context.CreateParameter("@p_CustomerVat", entity.CustomerVat),
                context.CreateParameter("@p_PaymentObs", entity.PaymentObs),
                context.CreateParameter("@p_EmployeeName", entity.EmployeeName),
                context.CreateParameter("@p_DeliveryEmployeeName", entity.DeliveryEmployeeName),
                context.CreateParameter("@p_DeliveryTaxValue", entity.DeliveryTaxValue),
                context.CreateParameter("@p_SubtotalValue", entity.SubtotalValue),
                context.CreateParameter("@p_DiscountValue", entity.DiscountValue),
                context.CreateParameter("@p_TotalValue", entity.TotalValue),
                context.CreateParameter("@p_ExchangeValue", entity.ExchangeValue),
                context.CreateParameter("@p_OrderDate", entity.OrderDate),
                context.CreateParameter("@p_DeliveryDate", entity.DeliveryDate),
                context.CreateParameter("@p_CloseDate", entity.CloseDate),
                context.CreateParameter("@p_ProductionTime", entity.ProductionTime),
                context.CreateParameter("@p_DeliveryTime", entity.DeliveryTime),
                context.CreateParameter("@p_DiferenceValue", entity.DiferenceValue),
                context.CreateParameter("@p_AnnulmentValue", entity.AnnulmentValue),
                context.CreateParameter("@p_BoardNumber", entity.BoardNumber),
                context.CreateParameter("@p_IsDeliveryTax", entity.IsDeliveryTax),
                context.CreateParameter("@p_IsCustomerVat", entity.IsCustomerVat),
                context.CreateParameter("@p_IsDiscountValue", entity.IsDiscountValue)
            };
        }

        #endregion
    }
}
