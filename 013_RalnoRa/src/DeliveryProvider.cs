using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;
using RalnoRa.Data;
using RalnoRa.Utils;
using System;
using RalnoRa.Framework;

namespace RalnoRa
{
    /// <summary>
    /// Reads and writes DeliveryStatus orders and the DeliveryConfig row through a DbUniversal
    /// connection. New orders are created as placeholders and then given a number and a board slot.
    /// </summary>
    public class DeliveryProvider
    {
        private DbUniversal _currentDb = null;
        /// <summary>
        /// Every column read by GetFromDataRow must be listed here. dr.IsNull on a name that is
        /// absent from the result throws. The trailing space lets callers append a WHERE clause
        /// directly.
        /// </summary>
        private String _selectQueryBase = @"SELECT  Id, TerminalId, DocNumber, DocSerie, DocType, DocOrderNumber, CustomerKeyId, CustomerAddressId, IsDelivery, 
                                               DeliveryTaxId, EmployeeId, DeliveryEmployeeId, DeliveryStatus, CustomerPhone, CustomerName, CustomerAddress, 
                                               CustomerObs, PaymentTypeId, PaymentTypeValue, CustomerVat, PaymentObs, EmployeeName, DeliveryEmployeeName, 
                                               DeliveryTaxValue , SubtotalValue, DiscountValue, TotalValue, ExchangeValue, RepiqueValue, OrderDate, SessionDate, DeliveryDate, CloseDate, 
                                               ProductionTime, DeliveryTime, DiferenceValue, AnnulmentValue, BoardNumber, IsDeliveryTax, IsCustomerVat, IsDiscountValue, 
                                               HeaderGuid, ExternalOrderId, ExternalOrderId2, Type, ExtenderType, LineDiscountsValue, IsSchedule, PlatformExtraInfo 
                                               FROM DeliveryStatus ";

        public DeliveryProvider(DbUniversal dataContext)
        {
            // A null context falls back to a clone of Db.CurrentDatabase, so this provider never
            // works on the shared instance directly.
            if (dataContext == null)
            {
                _currentDb = Db.CurrentDatabase.Clone();
            }
            else
            {
                _currentDb = dataContext;
            }
        }

        public DeliveryProvider()
        {
            // If no database has been set up yet, the configuration is loaded and a connection is
            // made before cloning. Without this, Clone would be called on null.
            if (Db.CurrentDatabase == null)
            {
                IniFile.Load();
                Db.Configure();
                Db.Connect();
            }

            _currentDb = Db.CurrentDatabase.Clone();
        }

        /// <summary>
        /// Creates a placeholder order and returns its Id, its sequential delivery number and its
        /// board slot.
        /// </summary>
        public void CreateNewOrder(out int deliveryStatusId, out int deliveryNumber, out int deliveryBoard)
        {

            try
            {
                // The placeholder insert, the Id read, the counter increment and the number/board
                // update run as one transaction, so none of them persists unless all succeed.
                // GetDeliveryNumber does not throw, though: if it fails, the order is still
                // committed with number 0.
                _currentDb.StartTransaction();

                CreateEmptyRecord();
                // This reads MAX(Id) right after the insert and inside the same transaction, so
                // the placeholder just created is taken as the row with the highest Id.
                deliveryStatusId = GetLastId();

                deliveryNumber = GetDeliveryNumber();

                // The board slot is offset by terminal, so each terminal gets its own range of
                // numbers. With Terminal 2, GlobalDeliveryBoard 1000 and a new Id of 15, the board
                // is 2*1000+15 = 2015. ClearInvalidDeliveryStatusRecords treats every slot above
                // GlobalDeliveryBoard as a delivery board.
                deliveryBoard = IniFile.Terminal * GlobalVars.GlobalDeliveryBoard + deliveryStatusId;

                Update(deliveryStatusId, deliveryNumber, deliveryBoard);

                _currentDb.CommitTransaction();

            }
            catch (Exception ex)
            {
                // The out values are reset to 0 before rethrowing, so a caller that inspects them
                // after catching sees no partly built order.
                deliveryStatusId = 0;
                deliveryNumber = 0;
                deliveryBoard = 0;

                _currentDb.RollbackTransaction();
                Log.Write(ex);
                throw;
            }
        }

        public int CreateEmptyRecord()
        {
            // Zeros and empty strings give a placeholder row with TerminalId 0 and no customer.
            // The shape is cleared by ClearInvalidDeliveryStatusRecords if the order is never
            // filled in. DateTime.MinValue marks dates that are not yet set.
            DeliveryStatusBE deliveryStatus = new DeliveryStatusBE();
            deliveryStatus.TerminalId = 0;
            deliveryStatus.BoardNumber = 0;
            deliveryStatus.DocNumber = 0;
            deliveryStatus.DocSerie = 0;
            deliveryStatus.DocType = 0;
            deliveryStatus.DocOrderNumber = 0;
            deliveryStatus.CustomerKeyId = "";
            deliveryStatus.CustomerAddressId = 0;
            deliveryStatus.IsDelivery = 0;
            deliveryStatus.IsDeliveryTax = 0;
            deliveryStatus.IsCustomerVat = 0;
            deliveryStatus.IsDiscountValue = false;
            deliveryStatus.DeliveryTaxId = 0;
            deliveryStatus.EmployeeId = 0;
            deliveryStatus.DeliveryEmployeeId = 0;
            deliveryStatus.CustomerPhone = "";
            deliveryStatus.CustomerName = "";
            deliveryStatus.CustomerAddress = "";
            deliveryStatus.CustomerObs = "";
            deliveryStatus.PaymentTypeId = "";
            deliveryStatus.PaymentTypeValue = "";
            deliveryStatus.CustomerVat = "";
            deliveryStatus.PaymentObs = "";
            deliveryStatus.EmployeeName = "";
            deliveryStatus.DeliveryEmployeeName = "";
            deliveryStatus.DeliveryEmployeePhone = "";
            deliveryStatus.ReasonCancellation = "";
            deliveryStatus.PlatformExtraInfo = "";
            deliveryStatus.DeliveryTaxValue = 0;
            deliveryStatus.SubtotalValue = 0;
            deliveryStatus.DiscountValue = 0;
            deliveryStatus.TotalValue = 0;
            deliveryStatus.ExchangeValue = 0;
            deliveryStatus.RepiqueValue = 0;
            deliveryStatus.AnnulmentValue = 0;
            deliveryStatus.OrderDate = System.DateTime.MinValue;
            deliveryStatus.SessionDate = System.DateTime.MinValue;
            deliveryStatus.DeliveryDate = System.DateTime.MinValue;
            deliveryStatus.CloseDate = System.DateTime.MinValue;
            deliveryStatus.ProductionTime = 0;
            deliveryStatus.DeliveryTime = 0;
            deliveryStatus.IsSelectedDH = false;

            return Insert(deliveryStatus);
        }

        public int GetLastId()
        {
            // On an empty table, IFNULL turns the NULL maximum into 0.
            DataRow dr = _currentDb.GetDataRow("select ifnull(max(id),0) from DeliveryStatus;");
            if (dr != null)
            {
                return Convert.ToInt32(dr[0].ToString());
            }

            return 0;
        }

        /// <summary>
        /// The header update and the renumbering of its items run in one transaction. OnCreate
        /// fires only after the commit succeeds. On failure the work is rolled back and logged, the
        /// exception is not passed to the caller, and OnCreate is skipped.
        /// </summary>
        public void Update(DeliveryStatusBE delivery, int deliveryNumber)
        {
            try
            {
                _currentDb.StartTransaction();
                Update(delivery);

                DeliveryItemProvider dip = new DeliveryItemProvider(_currentDb);
                dip.UpdateAllItems(delivery.Id, deliveryNumber);

                _currentDb.CommitTransaction();

                DataOperationsManager.OnCreate(delivery);
            }
            catch (Exception ex)
            {
                _currentDb.RollbackTransaction();
                Log.Write(ex);
            }
        }

        public void Update(int deliveryStatusId, int deliveryNumber, int deliveryBoard)
        {
            DbParameter[] parameters = new DbParameter[3];

            // This changes only the order number and the board. All other columns keep their
            // placeholder values.
            string strSQL = "UPDATE DeliveryStatus SET DocOrderNumber = @p_deliveryNumber, BoardNumber = @p_deliveryBoard WHERE Id = @p_deliveryStatusId;";
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_deliveryNumber", deliveryNumber);
                parameters[1] = _currentDb.CreateParameter("@p_deliveryBoard", deliveryBoard);
                parameters[2] = _currentDb.CreateParameter("@p_deliveryStatusId", deliveryStatusId);

                _currentDb.ExecuteCommand(strSQL, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public int Update(DeliveryStatusBE deliveryStatus)
        {
            // Id is set to the same @p_id used in the WHERE clause, so the row keeps its key.
            string strSQL = @"Update DeliveryStatus set 
                              Id = @p_id, TerminalId = @p_terminalId, DocNumber = @p_docNumber, DocSerie = @p_docSerie, DocType = @p_docType, DocOrderNumber = @p_docOrderNumber, 
                              CustomerKeyId = @p_customerKeyId, CustomerAddressId = @p_cutomerAddressId, IsDelivery = @p_isDelivery, DeliveryTaxId = @p_deliveryTaxId, EmployeeId = @p_employeeId, 
                              DeliveryEmployeeId = @p_deliveryEmployeeId, DeliveryStatus = @p_deliveryStatus, CustomerPhone = @p_cutomerPhone, CustomerName = @p_customerName, 
                              CustomerAddress = @p_customerAddress, CustomerObs = @p_customerObs, PaymentTypeId = @p_paymentTypeId, PaymentTypeValue = @p_paymentTypeValue, 
                              CustomerVat = @p_customerVat, PaymentObs = @p_paymentObs, EmployeeName = @p_employeeName, DeliveryEmployeeName = @p_deliveryEmployeeName, 
                              DeliveryTaxValue = @p_deliveryTaxValue, SubtotalValue = @p_subtotalValue, DiscountValue = @p_discountValue, TotalValue = @p_totalValue, 
                              ExchangeValue = @p_exchangeValue, RepiqueValue = @p_repiqueValue, OrderDate = @p_orderDate, SessionDate = @p_sessionDate, DeliveryDate = @p_deliveryDate, CloseDate = @p_closeDate, ProductionTime = @p_productionTime, 
                              DeliveryTime = @p_deliveryTime, DiferenceValue = @p_diferenceValue, AnnulmentValue = @p_annulmentValue, BoardNumber = @p_boardNumber, 
                              IsDeliveryTax = @p_isDeliveryTax, IsCustomerVat = @p_isCustomerVat, IsDiscountValue = @p_isDiscountValue, HeaderGuid = @p_headerGuid, ExternalOrderId = @p_externalOrderId, ExternalOrderId2 = @p_externalOrderId2, 
                              Type = @p_type, ExtenderType = @p_extenderType, LineDiscountsValue = @p_lineDiscountsValue, IsSchedule = @p_isSchedule, PlatformExtraInfo = @p_platformExtraInfo 
                              Where Id = @p_id; ";

            try
            {
                DbParameter[] parameters = GetParameters(deliveryStatus);
                return _currentDb.ExecuteCommand(strSQL, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// All columns except Id are written from the entity.
        /// </summary>
        public int Insert(DeliveryStatusBE deliveryStatus)
        {
            string strSQL = @"Insert into DeliveryStatus(
                                  TerminalId, DocNumber, DocSerie, DocType, DocOrderNumber, CustomerKeyId, CustomerAddressId, IsDelivery,  
                                  DeliveryTaxId, EmployeeId, DeliveryEmployeeId, DeliveryStatus, CustomerPhone, CustomerName, CustomerAddress,  
                                  CustomerObs, PaymentTypeId, PaymentTypeValue, CustomerVat, PaymentObs, EmployeeName, DeliveryEmployeeName,  
                                  DeliveryTaxValue , SubtotalValue, DiscountValue, TotalValue, ExchangeValue, RepiqueValue, OrderDate, SessionDate, DeliveryDate, CloseDate,  
                                  ProductionTime, DeliveryTime, DiferenceValue, AnnulmentValue, BoardNumber, IsDeliveryTax, IsCustomerVat, IsDiscountValue,  
                                  HeaderGuid, ExternalOrderId, ExternalOrderId2, Type, ExtenderType, LineDiscountsValue, IsSchedule, PlatformExtraInfo )values(
                                  @p_terminalId, @p_docNumber, @p_docSerie, @p_docType, @p_docOrderNumber, @p_customerKeyId, @p_cutomerAddressId, @p_isDelivery, 
                                  @p_deliveryTaxId, @p_employeeId, @p_deliveryEmployeeId, @p_deliveryStatus, @p_cutomerPhone, @p_customerName, @p_customerAddress, 
                                  @p_customerObs, @p_paymentTypeId, @p_paymentTypeValue, @p_customerVat, @p_paymentObs, @p_employeeName, @p_deliveryEmployeeName, 
                                  @p_deliveryTaxValue, @p_subtotalValue, @p_discountValue, @p_totalValue, @p_exchangeValue, @p_repiqueValue, @p_orderDate, @p_sessionDate, @p_deliveryDate, @p_closeDate, 
                                  @p_productionTime, @p_deliveryTime, @p_diferenceValue, @p_annulmentValue, @p_boardNumber, @p_isDeliveryTax, @p_isCustomerVat, @p_isDiscountValue, 
                                  @p_headerGuid, @p_externalOrderId, @p_externalOrderId2, @p_type, @p_extenderType, @p_lineDiscountsValue, @p_isSchedule, @p_platformExtraInfo 
);";
            try
            {
                DbParameter[] parameters = GetParameters(deliveryStatus);

                return _currentDb.ExecuteCommand(strSQL, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public DeliveryStatusBE Get(int Id)
        {
            DbParameter[] parameters = new DbParameter[1];

            string strSQL = _selectQueryBase + " WHERE Id = @p_id;";
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", Id);
                DataRow dr = _currentDb.GetDataRow(strSQL, parameters);
                if (dr == null)
                {
                    // When no order has this Id, null is returned rather than an exception being
                    // thrown.
                    return null;
                }

                return GetFromDataRow(dr);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public DeliveryStatusBE GetByExternalOrderId(string externalOrderId)
        {
            DbParameter[] parameters = new DbParameter[1];

            // This filters on the ExternalOrderId2 column, which holds ExternalOrderCorrelationId,
            // not ExternalOrderDisplayId, despite the parameter name.
            string strSQL = _selectQueryBase + " WHERE ExternalOrderId2 = @p_ExternalOrderId2;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_ExternalOrderId2", externalOrderId);

                var dr = _currentDb.GetDataRow(strSQL, parameters);
                if (dr == null)
                {
                    return null;
                }

                return GetFromDataRow(dr);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public DeliveryStatusBE GetByBoardNumber(int boardNumber)
        {
            DbParameter[] parameters = new DbParameter[1];

            // The same board number can occur on different days, and there is no ORDER BY, so
            // which matching row LIMIT 1 returns is up to the database.
            string strSQL = _selectQueryBase + " WHERE BoardNumber = @p_boardNumber LIMIT 1;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_boardNumber", boardNumber);

                var dr = _currentDb.GetDataRow(strSQL, parameters);
                if (dr == null)
                {
                    return null;
                }

                return GetFromDataRow(dr);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// strWhere and strOrder are concatenated into the SQL text as given. When no parameters
        /// are passed, the parameterless GetDataTable overload is used.
        /// </summary>
        private List<DeliveryStatusBE> GetAll(string strWhere, string strOrder, params DbParameter[] parameters)
        {
            string strSQL = _selectQueryBase + " " + strWhere + " " + strOrder + ";";
            try
            {
                DataTable dataTable = parameters.Length == 0 ? _currentDb.GetDataTable(strSQL) : _currentDb.GetDataTable(strSQL, parameters);

                return GetFromDataTable(dataTable);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Results are ordered by session, then delivery date, then Id, so the oldest orders come
        /// first.
        /// </summary>
        public List<DeliveryStatusBE> GetAll(DeliveryOrderStatus status)
        {
            // The status is embedded as its integer value rather than bound as a parameter.
            string strWhere = string.Format("WHERE DeliveryStatus ={0}", (int)status);

            return GetAll(strWhere, "ORDER BY SessionDate, DeliveryDate, ID;");
        }

        public List<DeliveryStatusBE> GetAll(string customerKeyId)
        {
            string strWhere = "WHERE CustomerKeyId = @p_customerKeyId";

            // A null key is bound as an empty string.
            return GetAll(strWhere, "ORDER BY OrderDate DESC", _currentDb.CreateParameter("@p_customerKeyId", customerKeyId ?? string.Empty));
        }

        public List<DeliveryStatusBE> GetAll(int boardNumber, DateTime orderDate)
        {

            // DATE() on both sides compares only the calendar day, so the time of day in orderDate
            // is ignored. This overload filters on OrderDate, while the date-only overloads filter
            // on SessionDate.
            string strWhere = string.Format("where BoardNumber = {0} AND DATE(OrderDate) = DATE('{1:yyyy-MM-dd}')", boardNumber, orderDate);

            return GetAll(strWhere, "ORDER BY SessionDate, DeliveryDate, ID;");
        }

        public List<DeliveryStatusBE> GetAll(DateTime orderDate)
        {
            // The filter is on SessionDate, not OrderDate, so an order appears under the day of
            // its session.
            string strWhere = string.Format("WHERE DATE(SessionDate) = DATE('{0:yyyy-MM-dd}')", orderDate);

            return GetAll(strWhere, "ORDER BY DeliveryStatus, SessionDate, DeliveryDate, ID;");
        }

        public List<DeliveryStatusBE> GetAllPending()
        {
            // "Pending" means any status other than Canceled or Closed, so new placeholder rows
            // are included as well.
            string strWhere = string.Format("WHERE DeliveryStatus != {0} AND DeliveryStatus != {1}", Convert.ToInt32(DeliveryOrderStatus.Canceled), Convert.ToInt32(DeliveryOrderStatus.Closed));

            return GetAll(strWhere, "ORDER BY SessionDate, DeliveryDate, ID;");
        }

        public List<DeliveryStatusBE> GetAllPending(DateTime orderDate)
        {
            string strWhere = string.Format("WHERE DeliveryStatus != {0} AND DeliveryStatus != {1} AND DATE(SessionDate) = DATE('{2:yyyy-MM-dd}')", Convert.ToInt32(DeliveryOrderStatus.Canceled), Convert.ToInt32(DeliveryOrderStatus.Closed), orderDate);

            return GetAll(strWhere, "ORDER BY SessionDate, DeliveryDate, ID;");
        }

        public List<DeliveryStatusBE> GetAllForDeliveryExtender(string deliveryExtenderId, string externalOrderId)
        {
            // Type is matched against the extender id, and the ExternalOrderId column holds the
            // display id. "&&" is accepted as AND by MySQL. Null arguments are bound as empty
            // strings, so they match only rows whose values are empty strings.
            string strWhere = " where Type=@p_type && ExternalOrderId=@p_externalOrderId";

            return GetAll(strWhere, "ORDER BY DeliveryStatus, SessionDate, DeliveryDate, ID;",
                          _currentDb.CreateParameter("@p_type", deliveryExtenderId ?? string.Empty),
                          _currentDb.CreateParameter("@p_externalOrderId", externalOrderId ?? string.Empty));
        }

        public decimal GetProductionTime()
        {
            // Rows with a ProductionTime of 0 or less are left out, so orders not yet timed do not
            // lower the average. Times of 10, 20 and 0 give 15. With no qualifying rows, IFNULL
            // returns 0.
            DataRow dr = _currentDb.GetDataRow("select ifnull(AVG(ProductionTime),0) from DeliveryStatus Where ProductionTime > 0;");
            if (dr != null)
            {
                return StringUtils.StringToDecimal(dr[0].ToString());
            }

            return 0;
        }

        public decimal GetDeliveryTime()
        {
            // This follows the same rule as GetProductionTime: only positive DeliveryTime values
            // count, and an empty set gives 0.
            DataRow dr = _currentDb.GetDataRow("select ifnull(AVG(DeliveryTime),0) from DeliveryStatus where DeliveryTime > 0;");
            if (dr != null)
            {
                return StringUtils.StringToDecimal(dr[0].ToString());
            }

            return 0;
        }

        public void ClearInvalidDeliveryStatusRecords()
        {
            // On any database type other than MySql, this method does nothing.
            if (IniFile.DbType == DbTypes.MySql)
            {
                DbParameter[] parameters = new DbParameter[1];
                // The first statement removes delivery board slots from TmpDocumentsTables, and
                // only those numbered above GlobalDeliveryBoard. A slot is removed when no
                // DeliveryStatus row has that board, or when its row is still a placeholder
                // (DeliveryStatus, terminalId and CustomerKeyId all 0). The second statement then
                // deletes those placeholder orders. @p_boardNumber is used only by the first
                // statement.
                String strSQL = @"
                            DELETE tdt.* FROM TmpDocumentsTables AS tdt
                                    LEFT JOIN
                                    deliverystatus AS ds ON tdt.salezoneareaobjectid = ds.boardNumber 
                                WHERE (
                                    tdt.salezoneareaobjectid > @p_boardNumber 
                                        AND 
                                    (
                                        ds.boardNumber IS NULL
                                            OR 
                                        (ds.DeliveryStatus = 0
                                        AND ds.terminalId = 0
                                        AND ds.CustomerKeyId = 0)
                                    )
                            );

                            DELETE FROM deliverystatus 
                            WHERE
                                DeliveryStatus = 0 AND terminalId = 0
                                AND CustomerKeyId = 0;";
                parameters[0] = _currentDb.CreateParameter("@p_boardNumber", GlobalVars.GlobalDeliveryBoard);
                _currentDb.ExecuteCommand(strSQL, parameters);
            }
        }

        private DbParameter[] GetParameters(DeliveryStatusBE entity)
        {
            // Insert and Update share this array and bind by name, so each name, including the
            // "cutomer" spellings, must match its placeholder in both SQL texts. Insert does not
            // use @p_id.
            return new DbParameter[]{  _currentDb.CreateParameter("@p_id", entity.Id),
                                       _currentDb.CreateParameter("@p_terminalId", entity.TerminalId),
                                       _currentDb.CreateParameter("@p_docNumber", entity.DocNumber),
                                       _currentDb.CreateParameter("@p_docSerie", entity.DocSerie),
                                       _currentDb.CreateParameter("@p_docType", entity.DocType),
                                       _currentDb.CreateParameter("@p_docOrderNumber", entity.DocOrderNumber),
                                       _currentDb.CreateParameter("@p_customerKeyId", entity.CustomerKeyId),
                                       _currentDb.CreateParameter("@p_cutomerAddressId", entity.CustomerAddressId),
                                       _currentDb.CreateParameter("@p_isDelivery", entity.IsDelivery),
                                       _currentDb.CreateParameter("@p_deliveryTaxId", entity.DeliveryTaxId),
                                       _currentDb.CreateParameter("@p_employeeId", entity.EmployeeId),
                                       _currentDb.CreateParameter("@p_deliveryEmployeeId", entity.DeliveryEmployeeId),
                                       _currentDb.CreateParameter("@p_deliveryStatus", entity.DeliveryStatus),
                                       _currentDb.CreateParameter("@p_cutomerPhone", entity.CustomerPhone ?? string.Empty),
                                       _currentDb.CreateParameter("@p_customerName", entity.CustomerName ?? string.Empty),
                                       _currentDb.CreateParameter("@p_customerAddress", entity.CustomerAddress ?? string.Empty),
                                       _currentDb.CreateParameter("@p_customerObs", entity.CustomerObs),
                                       _currentDb.CreateParameter("@p_paymentTypeId", entity.PaymentTypeId),
                                       _currentDb.CreateParameter("@p_paymentTypeValue", entity.PaymentTypeValue),
                                       _currentDb.CreateParameter("@p_customerVat", entity.CustomerVat),
                                       _currentDb.CreateParameter("@p_paymentObs", entity.PaymentObs),
                                       _currentDb.CreateParameter("@p_employeeName", entity.EmployeeName),
                                       _currentDb.CreateParameter("@p_deliveryEmployeeName", entity.DeliveryEmployeeName),
                                       _currentDb.CreateParameter("@p_deliveryTaxValue", entity.DeliveryTaxValue),
                                       _currentDb.CreateParameter("@p_subtotalValue", entity.SubtotalValue),
                                       _currentDb.CreateParameter("@p_discountValue", entity.DiscountValue),
                                       _currentDb.CreateParameter("@p_lineDiscountsValue", entity.LineDiscountsValue),
                                       _currentDb.CreateParameter("@p_totalValue", entity.TotalValue),
                                       _currentDb.CreateParameter("@p_exchangeValue", entity.ExchangeValue),
                                       _currentDb.CreateParameter("@p_repiqueValue", entity.RepiqueValue),
                                       _currentDb.CreateParameter("@p_orderDate", entity.OrderDate),
                                       _currentDb.CreateParameter("@p_sessionDate", entity.SessionDate),
                                       _currentDb.CreateParameter("@p_deliveryDate", entity.DeliveryDate),
                                       _currentDb.CreateParameter("@p_closeDate", entity.CloseDate),
                                       _currentDb.CreateParameter("@p_productionTime", entity.ProductionTime),
                                       _currentDb.CreateParameter("@p_deliveryTime", entity.DeliveryTime),
                                       _currentDb.CreateParameter("@p_diferenceValue", entity.DiferenceValue),
                                       _currentDb.CreateParameter("@p_annulmentValue", entity.AnnulmentValue),
                                       _currentDb.CreateParameter("@p_boardNumber", entity.BoardNumber),
                                       _currentDb.CreateParameter("@p_isDeliveryTax", entity.IsDeliveryTax),
                                       _currentDb.CreateParameter("@p_isCustomerVat", entity.IsCustomerVat),
                                       _currentDb.CreateParameter("@p_isDiscountValue", entity.IsDiscountValue),
                                       _currentDb.CreateParameter("@p_headerGuid", entity.HeaderGuid),
                                       _currentDb.CreateParameter("@p_externalOrderId", entity.ExternalOrderDisplayId),
                                       _currentDb.CreateParameter("@p_externalOrderId2", entity.ExternalOrderCorrelationId),
                                       _currentDb.CreateParameter("@p_type", entity.Type),
                                       _currentDb.CreateParameter("@p_extenderType", entity.ExtenderType),
                                       _currentDb.CreateParameter("@p_isSchedule", entity.IsSchedule),
                                       _currentDb.CreateParameter("@p_platformExtraInfo", entity.PlatformExtraInfo)
                                    };
        }

        private List<DeliveryStatusBE> GetFromDataTable(DataTable dataTable)
        {
            List<DeliveryStatusBE> lst = new List<DeliveryStatusBE>();
            // A null table yields an empty list, never null.
            if (dataTable == null)
            {
                return lst;
            }

            foreach (DataRow dr in dataTable.Rows)
            {
                DeliveryStatusBE deliveryStatusBE = GetFromDataRow(dr);
                lst.Add(deliveryStatusBE);
            }

            return lst;
        }

        private DeliveryStatusBE GetFromDataRow(DataRow dr)
        {
            DeliveryStatusBE deliveryStatus;

            // The two-argument constructor is used only when both Type and ExtenderType are
            // present, and it takes ExtenderType first. If either is NULL, the order is built with
            // the default constructor and neither value is set from the row.
            if (!dr.IsNull("Type") && !dr.IsNull("ExtenderType"))
            {
                deliveryStatus = new DeliveryStatusBE(dr["ExtenderType"].ToString(), dr["Type"].ToString());
            }
            else
            {
                deliveryStatus = new DeliveryStatusBE();
            }

            // Each field is assigned only when its column is not NULL, so NULL columns keep the
            // entity's constructor defaults.
            if (!dr.IsNull("Id"))
            {
                deliveryStatus.Id = Convert.ToInt32(dr["Id"].ToString());
            }

            if (!dr.IsNull("TerminalId"))
            {
                deliveryStatus.TerminalId = Convert.ToInt32(dr["TerminalId"].ToString());
            }

            if (!dr.IsNull("BoardNumber"))
            {
                deliveryStatus.BoardNumber = Convert.ToInt32(dr["BoardNumber"].ToString());
            }

            if (!dr.IsNull("DocNumber"))
            {
                deliveryStatus.DocNumber = Convert.ToInt32(dr["DocNumber"].ToString());
            }

            if (!dr.IsNull("DocSerie"))
            {
                deliveryStatus.DocSerie = Convert.ToInt32(dr["DocSerie"].ToString());
            }

            if (!dr.IsNull("DocType"))
            {
                deliveryStatus.DocType = Convert.ToInt32(dr["DocType"].ToString());
            }

            if (!dr.IsNull("DocOrderNumber"))
            {
                deliveryStatus.DocOrderNumber = Convert.ToInt32(dr["DocOrderNumber"].ToString());
            }

            if (!dr.IsNull("CustomerKeyId"))
            {
                deliveryStatus.CustomerKeyId = dr["CustomerKeyId"].ToString();
            }

            if (!dr.IsNull("CustomerAddressId"))
            {
                deliveryStatus.CustomerAddressId = Convert.ToInt32(dr["CustomerAddressId"].ToString());
            }

            if (!dr.IsNull("IsDelivery"))
            {
                deliveryStatus.IsDelivery = Convert.ToInt32(dr["IsDelivery"].ToString());
            }

            if (!dr.IsNull("DeliveryTaxId"))
            {
                deliveryStatus.DeliveryTaxId = Convert.ToInt32(dr["DeliveryTaxId"].ToString());
            }

            if (!dr.IsNull("EmployeeId"))
            {
                deliveryStatus.EmployeeId = Convert.ToInt32(dr["EmployeeId"].ToString());
            }

            if (!dr.IsNull("DeliveryEmployeeId"))
            {
                deliveryStatus.DeliveryEmployeeId = Convert.ToInt32(dr["DeliveryEmployeeId"].ToString());
            }

            if (!dr.IsNull("DeliveryStatus"))
            {
                deliveryStatus.DeliveryStatus = Convert.ToInt32(dr["DeliveryStatus"].ToString());
            }

            if (!dr.IsNull("IsDeliveryTax"))
            {
                deliveryStatus.IsDeliveryTax = Convert.ToInt32(dr["IsDeliveryTax"].ToString());
            }

            if (!dr.IsNull("IsCustomerVat"))
            {
                deliveryStatus.IsCustomerVat = Convert.ToInt32(dr["IsCustomerVat"].ToString());
            }

            if (!dr.IsNull("IsDiscountValue"))
            {
                // Booleans are read through DbUtil.GetBoolean with the current DB type rather than
                // Convert, because the stored form is passed through as the raw column value.
                deliveryStatus.IsDiscountValue = Data.DbUtil.GetBoolean(_currentDb.DbType, dr["IsDiscountValue"]);
            }

            if (!dr.IsNull("CustomerPhone"))
            {
                deliveryStatus.CustomerPhone = dr["CustomerPhone"].ToString();
            }

            if (!dr.IsNull("CustomerName"))
            {
                deliveryStatus.CustomerName = dr["CustomerName"].ToString();
            }

            if (!dr.IsNull("CustomerAddress"))
            {
                deliveryStatus.CustomerAddress = dr["CustomerAddress"].ToString();
            }

            if (!dr.IsNull("CustomerObs"))
            {
                deliveryStatus.CustomerObs = dr["CustomerObs"].ToString();
            }

            if (!dr.IsNull("PaymentTypeId"))
            {
                deliveryStatus.PaymentTypeId = dr["PaymentTypeId"].ToString();
            }

            if (!dr.IsNull("PaymentTypeValue"))
            {
                deliveryStatus.PaymentTypeValue = dr["PaymentTypeValue"].ToString();
            }

            if (!dr.IsNull("CustomerVat"))
            {
                deliveryStatus.CustomerVat = dr["CustomerVat"].ToString();
            }

            if (!dr.IsNull("PaymentObs"))
            {
                deliveryStatus.PaymentObs = dr["PaymentObs"].ToString();
            }

            if (!dr.IsNull("EmployeeName"))
            {
                deliveryStatus.EmployeeName = dr["EmployeeName"].ToString();
            }

            if (!dr.IsNull("DeliveryEmployeeName"))
            {
                deliveryStatus.DeliveryEmployeeName = dr["DeliveryEmployeeName"].ToString();
            }

            if (!dr.IsNull("PlatformExtraInfo"))
            {
                deliveryStatus.PlatformExtraInfo = dr["PlatformExtraInfo"].ToString();
            }

            if (!dr.IsNull("DeliveryTaxValue"))
            {
                deliveryStatus.DeliveryTaxValue = StringUtils.StringToDecimal(dr["DeliveryTaxValue"].ToString());
            }

            if (!dr.IsNull("SubtotalValue"))
            {
                deliveryStatus.SubtotalValue = StringUtils.StringToDecimal(dr["SubtotalValue"].ToString());
            }

            if (!dr.IsNull("LineDiscountsValue"))
            {
                deliveryStatus.LineDiscountsValue = StringUtils.StringToDecimal(dr["LineDiscountsValue"].ToString());
            }

            if (!dr.IsNull("DiscountValue"))
            {
                deliveryStatus.DiscountValue = StringUtils.StringToDecimal(dr["DiscountValue"].ToString());
            }

            if (!dr.IsNull("TotalValue"))
            {
                deliveryStatus.TotalValue = StringUtils.StringToDecimal(dr["TotalValue"].ToString());
            }

            if (!dr.IsNull("ExchangeValue"))
            {
                deliveryStatus.ExchangeValue = StringUtils.StringToDecimal(dr["ExchangeValue"].ToString());
            }

            if (!dr.IsNull("RepiqueValue"))
            {
                deliveryStatus.RepiqueValue = StringUtils.StringToDecimal(dr["RepiqueValue"].ToString());
            }

            if (!dr.IsNull("AnnulmentValue"))
            {
                deliveryStatus.AnnulmentValue = StringUtils.StringToDecimal(dr["AnnulmentValue"].ToString());
            }

            if (!dr.IsNull("DiferenceValue"))
            {
                deliveryStatus.DiferenceValue = StringUtils.StringToDecimal(dr["DiferenceValue"].ToString());
            }

            if (!dr.IsNull("OrderDate"))
            {
                // The value is converted to text and parsed back with Convert.ToDateTime, so
                // parsing depends on the current culture. OrderDateText is set only when OrderDate
                // is not NULL.
                deliveryStatus.OrderDate = Convert.ToDateTime(dr["OrderDate"].ToString());
                deliveryStatus.OrderDateText = deliveryStatus.OrderDate.ToString("HH:mm");
            }

            if (!dr.IsNull("SessionDate"))
            {
                deliveryStatus.SessionDate = Convert.ToDateTime(dr["SessionDate"].ToString());
            }

            if (!dr.IsNull("DeliveryDate"))
            {
                deliveryStatus.DeliveryDate = Convert.ToDateTime(dr["DeliveryDate"].ToString());
                // DeliveryDateText is filled only when DeliveryDate is not NULL. Otherwise it
                // keeps whatever the entity was constructed with.
                deliveryStatus.DeliveryDateText = deliveryStatus.DeliveryDate.ToString("HH:mm");
            }

            if (!dr.IsNull("CloseDate"))
            {
                deliveryStatus.CloseDate = Convert.ToDateTime(dr["CloseDate"].ToString());
            }

            if (!dr.IsNull("ProductionTime"))
            {
                deliveryStatus.ProductionTime = Convert.ToInt32(dr["ProductionTime"].ToString());
            }

            if (!dr.IsNull("DeliveryTime"))
            {
                deliveryStatus.DeliveryTime = Convert.ToInt32(dr["DeliveryTime"].ToString());
            }

            if (!dr.IsNull("HeaderGuid"))
            {
                // A non-NULL HeaderGuid that is not valid GUID text makes new Guid throw, and the
                // whole read fails.
                deliveryStatus.HeaderGuid = new Guid(dr["HeaderGuid"].ToString());
            }

            if (!dr.IsNull("ExternalOrderId"))
            {
                deliveryStatus.ExternalOrderDisplayId = dr["ExternalOrderId"].ToString();
            }

            if (!dr.IsNull("ExternalOrderId2"))
            {
                deliveryStatus.ExternalOrderCorrelationId = dr["ExternalOrderId2"].ToString();
            }

            if (!dr.IsNull("IsSchedule"))
            {
                deliveryStatus.IsSchedule = Data.DbUtil.GetBoolean(_currentDb.DbType, dr["IsSchedule"]);
            }

            return deliveryStatus;
        }

        /// <summary>
        /// Increments the stored delivery counter and returns the new value.
        /// </summary>
        public int GetDeliveryNumber()
        {
            try
            {
                int nDeliveryNumber = 0;
                // A NULL counter is read as 0. The next number is the stored value plus one, and
                // it is written back: a stored 41 yields 42 and leaves 42 in xconfig. If xconfig
                // returns no row, nothing is written and 0 is returned.
                DataRow dr = _currentDb.GetDataRow("select ifnull(OrderCounterDelivery,0) from xconfig;");
                if (dr != null)
                {
                    nDeliveryNumber = Convert.ToInt32(dr[0].ToString()) + 1;

                    // This UPDATE has no WHERE clause, so every xconfig row receives the same
                    // counter value.
                    string strSQL = "UPDATE xconfig SET OrderCounterDelivery = " + nDeliveryNumber.ToString() + ";";
                    _currentDb.ExecuteCommand(strSQL);
                }

                return nDeliveryNumber;
            }
            catch (Exception ex)
            {
                // Any error is logged and turned into 0 rather than thrown. Callers therefore
                // receive order number 0 on failure and get no exception.
                Log.Write("Erro ao recuperar numero do Delivery (" + ex + ")");
                return 0;
            }
        }

        public int DeliveryConfigInsert(DeliveryConfigBE entity)
        {
            string strSQL = @"
                INSERT INTO DeliveryConfig
                (
                   City, FractionatedName, PromotionText, AlertTime, PriceRules, IsShowPrice, IsBlockBlackList, 
                   IsShowDeliveryMan, BanCep1, BanCep2, BanCep3, BanCep4, IsFindByCep, IsShowSubitemsMenu, 
                   IsDefaultPizzaMode, AllowMultiSelection, IdAddressType, ForceUseDeliveryRegion,
                   DefaultDeliveryRegion
                )
                VALUES
                (
                   @p_city, @p_fractionatedName, @p_promotionText, @p_alertTime, @p_priceRules, @p_isShowPrice, @p_isBlockBlackList, 
                   @p_isShowDeliveryMan, @p_banCep1, @p_banCep2, @p_banCep3, @p_banCep4, @p_isFindByCep, @p_isShowSubitemsMenu, 
                   @p_isDefaultPizzaMode, @p_allowMultiSelection, @p_idAddressType, @p_forceUseDeliveryRegion,
                   @p_defaultDeliveryRegion
                );";
            try
            {
                // The insert leaves Id to the database. The @p_id parameter is bound but not
                // referenced by this SQL.
                return _currentDb.ExecuteCommand(strSQL, GetParameters(entity));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public int DeliveryConfigUpdate(DeliveryConfigBE entity)
        {

            string strSQL = @"
                 UPDATE DeliveryConfig SET
                     City = @p_city, FractionatedName = @p_fractionatedName, PromotionText = @p_promotionText, AlertTime = @p_alertTime, 
                     PriceRules = @p_priceRules, IsShowPrice = @p_isShowPrice, IsBlockBlackList = @p_isBlockBlackList, 
                     IsShowDeliveryMan = @p_isShowDeliveryMan, BanCep1 = @p_banCep1, BanCep2 = @p_banCep2, BanCep3 = @p_banCep3, 
                     BanCep4 = @p_banCep4, IsFindByCep = @p_isFindByCep, IsShowSubitemsMenu = @p_isShowSubitemsMenu, IsDefaultPizzaMode = @p_isDefaultPizzaMode, 
                     AllowMultiSelection = @p_allowMultiSelection, IdAddressType = @p_idAddressType, ForceUseDeliveryRegion = @p_forceUseDeliveryRegion,
                     DefaultDeliveryRegion = @p_defaultDeliveryRegion
                 WHERE Id = @p_id 
                ;";

            try
            {
                // Only the row whose Id matches entity.Id is updated. If there is no such row,
                // nothing changes.
                return _currentDb.ExecuteCommand(strSQL, GetParameters(entity));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        private DbParameter[] GetParameters(DeliveryConfigBE entity)
        {
            return new DbParameter[] { _currentDb.CreateParameter("@p_id", entity.Id), 
                                       _currentDb.CreateParameter("@p_city", entity.City),
                                       _currentDb.CreateParameter("@p_fractionatedName", entity.FractionatedName),
                                       _currentDb.CreateParameter("@p_promotionText", entity.PromotionText),
                                       _currentDb.CreateParameter("@p_alertTime", entity.AlertTime),
                                       _currentDb.CreateParameter("@p_priceRules", entity.PriceRules),
                                       _currentDb.CreateParameter("@p_isShowPrice", entity.IsShowPrice), 
                                       _currentDb.CreateParameter("@p_isBlockBlackList", entity.IsBlockBlackList), 
                                       _currentDb.CreateParameter("@p_isShowDeliveryMan", entity.IsShowDeliveryMan), 
                                       _currentDb.CreateParameter("@p_banCep1", entity.BanCep1), 
                                       _currentDb.CreateParameter("@p_banCep2", entity.BanCep2), 
                                       _currentDb.CreateParameter("@p_banCep3", entity.BanCep3), 
                                       _currentDb.CreateParameter("@p_banCep4", entity.BanCep4), 
                                       _currentDb.CreateParameter("@p_isFindByCep", entity.IsFindByCep), 
                                       _currentDb.CreateParameter("@p_isShowSubitemsMenu", entity.IsShowSubitemsMenu), 
                                       _currentDb.CreateParameter("@p_isDefaultPizzaMode", entity.IsDefaultPizzaMode), 
                                       _currentDb.CreateParameter("@p_allowMultiSelection", entity.AllowMultiSelection),
                                       _currentDb.CreateParameter("@p_idAddressType", entity.IdAddressType),
                                       _currentDb.CreateParameter("@p_forceUseDeliveryRegion", entity.ForceUseDeliveryRegion),
                                       _currentDb.CreateParameter("@p_defaultDeliveryRegion", entity.DefaultDeliveryRegion)
                                          };
        }

        public DeliveryConfigBE DeliveryConfigSelect(int Id)
        {
            DbParameter[] parameters = new DbParameter[1];

            string strSQL = @"
                SELECT
                    Id, City, FractionatedName, PromotionText, AlertTime, PriceRules, IsShowPrice, 
                    IsBlockBlackList, IsShowDeliveryMan, BanCep1, BanCep2, BanCep3, BanCep4, IsFindByCep, 
                    IsShowSubitemsMenu, IsDefaultPizzaMode, AllowMultiSelection, IdAddressType, ForceUseDeliveryRegion,
                    DefaultDeliveryRegion
                FROM DeliveryConfig 
                WHERE Id = @p_id;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", Id);
                DataRow dr = _currentDb.GetDataRow(strSQL, parameters);
                // A missing configuration row gives null, so callers must handle the case where no
                // configuration exists.
                if (dr == null)
                {
                    return null;
                }

                return new DeliveryConfigBE()
                {
                    Id = dr.GetValueOrFallback<int>("Id"),
                    City = dr.GetValueOrFallback<string>("City"),
                    FractionatedName = dr.GetValueOrFallback<string>("FractionatedName"),
                    PromotionText = dr.GetValueOrFallback<string>("PromotionText"),
                    AlertTime = dr.GetValueOrFallback<int>("AlertTime"),
                    PriceRules = dr.GetValueOrFallback<int>("PriceRules"),
                    IsShowPrice = dr.GetValueOrFallback<bool>("IsShowPrice"),
                    IsBlockBlackList = dr.GetValueOrFallback<bool>("IsBlockBlackList"),
                    IsShowDeliveryMan = dr.GetValueOrFallback<bool>("IsShowDeliveryMan"),
                    BanCep1 = dr.GetValueOrFallback<string>("BanCep1"),
                    BanCep2 = dr.GetValueOrFallback<string>("BanCep2"),
                    BanCep3 = dr.GetValueOrFallback<string>("BanCep3"),
                    BanCep4 = dr.GetValueOrFallback<string>("BanCep4"),
                    IsFindByCep = dr.GetValueOrFallback<bool>("IsFindByCep"),
                    IsShowSubitemsMenu = dr.GetValueOrFallback<bool>("IsShowSubitemsMenu"),
                    IsDefaultPizzaMode = dr.GetValueOrFallback<bool>("IsDefaultPizzaMode"),
                    AllowMultiSelection = dr.GetValueOrFallback<bool>("AllowMultiSelection"),
                    IdAddressType = dr.GetValueOrFallback<int>("IdAddressType"),
                    ForceUseDeliveryRegion = dr.GetValueOrFallback<bool>("ForceUseDeliveryRegion"),
                    DefaultDeliveryRegion = dr.GetValueOrFallback<int>("DefaultDeliveryRegion")
                };
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }
    }
}
