using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads service orders (ServiceOrder) and their lines (ServiceOrderDetails), which
    /// interventions share.
    /// </summary>
    public class ServiceOrderProvider
    {
        /// <summary>
        /// The document type id under which service orders are referenced ("SO").
        /// </summary>
        public const int DocumentTypeId = -2;

        private readonly DbUniversal _currentDb;

        public ServiceOrderProvider() : this(Db.CurrentDatabase)
        {
        }

        public ServiceOrderProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// The identifier (type "SO", series and number) of the service order, or null when there
        /// is none with this Guid.
        /// </summary>
        public DocumentIdentifier GetDocIdentifier(Guid serviceOrderGuid)
        {
            DataRow dr = _currentDb.GetDataRow("SELECT Serie, Number, CreationDate FROM ServiceOrder WHERE Guid = @p_guid;",
                new DbParameter[] { _currentDb.CreateParameter("@p_guid", serviceOrderGuid.ToString()) });
            if (dr == null)
            {
                return null;
            }
            return new DocumentIdentifier
            {
                Type = DocumentTypeId,
                Series = Convert.ToInt32(dr["Serie"]),
                Number = Convert.ToInt32(dr["Number"]),
                CreationDate = Convert.ToDateTime(dr["CreationDate"])
            };
        }

        /// <summary>
        /// The Guid of the service order with this series and number, or Guid.Empty when there is none.
        /// </summary>
        public Guid GetGuid(int series, int number)
        {
            DataRow dr = _currentDb.GetDataRow("SELECT Guid FROM ServiceOrder WHERE Serie = @p_serie AND Number = @p_number;",
                new DbParameter[] { _currentDb.CreateParameter("@p_serie", series), _currentDb.CreateParameter("@p_number", number) });
            return dr == null ? Guid.Empty : new Guid(dr["Guid"].ToString());
        }

        /// <summary>
        /// The last service order number and creation date, for the licence's activity log (as
        /// DocumentCounterProvider.FillLastDocNumberAndDate does for fiscal documents); a failure
        /// leaves the log unchanged.
        /// </summary>
        public void FillLastServiceOrderNumberAndDate(CustomerActivityLog activityLog)
        {
            try
            {
                DataRow row = _currentDb.GetDataRow("SELECT MAX(Number) AS LastNumber, MAX(CreationDate) AS LastDate FROM ServiceOrder;");
                if (row != null)
                {
                    if (int.TryParse(row[0].ToString(), out int number))
                        activityLog.LastServiceOrderNumber = number;
                    if (DateTime.TryParse(row[1].ToString(), out DateTime date))
                        activityLog.LastServiceOrderDate = date.ToUnix();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The service order with this Guid, with its accessories, lines, interventions and RMAs;
        /// null when there is none.
        /// </summary>
        public ServiceOrder Get(Guid serviceOrderGuid)
        {
            DataRow dr = _currentDb.GetDataRow("SELECT * FROM ServiceOrder WHERE Guid = @p_guid;",
                new DbParameter[] { _currentDb.CreateParameter("@p_guid", serviceOrderGuid.ToString()) });
            return dr == null ? null : GetServiceOrder(dr);
        }

        public ServiceOrder Get(string serviceOrderGuid)
        {
            return Guid.TryParse(serviceOrderGuid, out Guid guid) ? Get(guid) : null;
        }

        /// <summary>The service order with this series and number; null when there is none.</summary>
        public ServiceOrder Get(int series, int number)
        {
            Guid guid = GetGuid(series, number);
            return guid == Guid.Empty ? null : Get(guid);
        }

        /// <summary>The number the next service order of the series takes (the last one plus one).</summary>
        public int GetNextFreeNumber(int series)
        {
            object last = _currentDb.ExecuteScalarCommand("SELECT MAX(Number) FROM ServiceOrder WHERE Serie = @p_serie;",
                new DbParameter[] { _currentDb.CreateParameter("@p_serie", series) });
            return (last == null || last == DBNull.Value ? 0 : Convert.ToInt32(last)) + 1;
        }

        /// <summary>How many service orders there are.</summary>
        public int Count()
        {
            return Convert.ToInt32(_currentDb.ExecuteScalarCommand("SELECT COUNT(*) FROM ServiceOrder;"));
        }

        /// <summary>The sales documents issued from the service order (their extra data names it), newest first.</summary>
        public System.Collections.Generic.List<SalesDocument> GetIssuedDocuments(Guid serviceOrderGuid)
        {
            var documents = new System.Collections.Generic.List<SalesDocument>();
            DataTable dt = _currentDb.GetDataTable(@"SELECT dh.Guid, dh.DocumentTypeId, dh.SerieId, dh.Number, dh.CreationDate, dh.Total
                FROM DocumentsHeaders AS dh INNER JOIN DocumentsHeadersExtraData AS ed ON ed.Guid = dh.Guid
                WHERE ed.ServiceOrderGuid = @p_guid ORDER BY dh.CreationDate DESC;",
                new DbParameter[] { _currentDb.CreateParameter("@p_guid", serviceOrderGuid.ToString()) });
            if (dt == null)
                return documents;
            foreach (DataRow dr in dt.Rows)
            {
                documents.Add(new SalesDocument
                {
                    Guid = new Guid(dr["Guid"].ToString()),
                    Type = Convert.ToInt32(dr["DocumentTypeId"]),
                    Series = Convert.ToInt32(dr["SerieId"]),
                    Number = Convert.ToInt32(dr["Number"]),
                    CreateDate = Convert.ToDateTime(dr["CreationDate"]),
                    TotalAmount = StringUtils.StringToDecimal(dr["Total"])
                });
            }
            return documents;
        }

        /// <summary>
        /// Writes the order (its customer and equipment as written on it), its accessories and lines
        /// (replaced as a whole) and, when set, the state change to log, in one transaction.
        /// </summary>
        public bool Save(ServiceOrder so, bool isNew)
        {
            const string fields = "Number, Serie, Designation, Status, CreationDate, UserId, EquipmentId, EquipmentDescription, EquipmentType, EquipmentModel, EquipmentBrand, "
                + "EquipmentSerialNumber, EquipmentImei, FormatEquipment, BackupEquipment, ResponsibleUserId, EntityKeyId, EntityDescription, EntityAddress, EntityPostalCode, EntityCity, "
                + "EntityState, EntityCountry, EntityVat, EntityPhoneNumber, EntityEmail, Priority, DeliveryForecast, BreakdownDescription, TechnicalReport, AdditionalObservations, "
                + "Deleted, DeletedDate, AssistanceTypeKeyId, BreakdownResponsible, EquipmentPassword, Closed, EntityContractId";
            string[] names = fields.Split(',').Select(x => x.Trim()).ToArray();
            string sql = isNew
                ? "INSERT INTO ServiceOrder (Guid, " + fields + ") VALUES (@p_Guid, " + string.Join(", ", names.Select(x => "@p_" + x)) + ");"
                : "UPDATE ServiceOrder SET " + string.Join(", ", names.Select(x => x + " = @p_" + x)) + " WHERE Guid = @p_Guid;";
            Equipment equipment = so.Equipment ?? new Equipment();
            Entity entity = so.Entity ?? new Entity();
            object[] values =
            {
                so.Number, so.SerieId, so.Designation ?? string.Empty, so.Status?.KeyId ?? string.Empty, so.CreationDate, so.User?.Id ?? 0, equipment.Id, equipment.Description ?? string.Empty,
                equipment.Type?.KeyId ?? string.Empty, equipment.Model?.KeyId, equipment.Brand?.KeyId, equipment.SerialNumber, equipment.Imei, so.FormatEquipment, so.BackupEquipment,
                so.UserResponsible?.Id ?? 0, entity.KeyId, entity.Name ?? string.Empty, entity.Address, entity.PostalCode, entity.City, entity.State, entity.Country, entity.Vat,
                entity.Phone1, entity.ContactEmail, so.Priority?.KeyId, so.DeliveryForecast, so.BreakdownDescription, so.TechnicalReport, so.AdditionalObservations, so.Deleted,
                so.DeletedDate, so.AssistanceType?.KeyId ?? string.Empty, so.BreakdownResponsible, so.EquipmentPassword, so.Closed, so.EntityContractId
            };
            bool committed = false;
            try
            {
                _currentDb.StartTransaction();
                var parameters = names.Select((x, i) => _currentDb.CreateParameter("@p_" + x, values[i])).ToList();
                parameters.Add(_currentDb.CreateParameter("@p_Guid", so.Guid.ToString()));
                _currentDb.ExecuteCommand(sql, parameters.ToArray());

                DbParameter[] guidParameter = { _currentDb.CreateParameter("@p_guid", so.Guid.ToString()) };
                _currentDb.ExecuteCommand("DELETE FROM ServiceOrderAccessories WHERE ServiceOrderGuid = @p_guid;", guidParameter);
                foreach (Accessory accessory in so.Accessories)
                {
                    _currentDb.ExecuteCommand("INSERT INTO ServiceOrderAccessories (ServiceOrderGuid, Name, SerialNumber) VALUES (@p_guid, @p_name, @p_serial);",
                        new DbParameter[] { _currentDb.CreateParameter("@p_guid", so.Guid.ToString()), _currentDb.CreateParameter("@p_name", accessory.Description ?? string.Empty),
                            _currentDb.CreateParameter("@p_serial", accessory.SerialNumber ?? string.Empty) });
                }

                _currentDb.ExecuteCommand("DELETE FROM ServiceOrderDetails WHERE ServiceOrderGuid = @p_guid;", guidParameter);
                // The screen's blank last line, to type the next item in, is not a line of the order.
                foreach (ServiceOrderDetail detail in so.Details.Where((x, i) => i < so.Details.Count - 1 || x.State != DetailStateType.New))
                {
                    if (detail.Guid == Guid.Empty)
                        detail.Guid = Guid.NewGuid();
                    _currentDb.ExecuteCommand(@"INSERT INTO ServiceOrderDetails (Guid, ServiceOrderGuid, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice, NetPrice, TaxId, TaxValue, SerialNumber, IMEI)
                        VALUES (@p_guid, @p_soGuid, @p_itemKeyId, @p_itemGroupId, @p_itemDescription, @p_itemType, @p_quantity, @p_retailPrice, @p_netPrice, @p_taxId, @p_taxValue, @p_serialNumber, @p_imei);",
                        new DbParameter[]
                        {
                            _currentDb.CreateParameter("@p_guid", detail.Guid.ToString()), _currentDb.CreateParameter("@p_soGuid", so.Guid.ToString()),
                            _currentDb.CreateParameter("@p_itemKeyId", detail.ItemKeyId ?? string.Empty), _currentDb.CreateParameter("@p_itemGroupId", detail.ItemGroup?.Id ?? 0),
                            _currentDb.CreateParameter("@p_itemDescription", detail.Description ?? detail.Item?.Description), _currentDb.CreateParameter("@p_itemType", detail.Item?.ItemType ?? 0),
                            _currentDb.CreateParameter("@p_quantity", detail.Quantity), _currentDb.CreateParameter("@p_retailPrice", detail.Price.TaxIncludedPrice),
                            _currentDb.CreateParameter("@p_netPrice", detail.Price.NetPrice), _currentDb.CreateParameter("@p_taxId", detail.TaxValue?.Id ?? detail.DefaultTaxId),
                            _currentDb.CreateParameter("@p_taxValue", detail.TaxValue?.Tax ?? 0m), _currentDb.CreateParameter("@p_serialNumber", detail.SerialNumber),
                            _currentDb.CreateParameter("@p_imei", detail.Imei)
                        });
                }

                ServiceOrderStateHistory history = so.StateHistory;
                if (history != null)
                {
                    _currentDb.ExecuteCommand(@"INSERT INTO ServiceOrderStateHistory (ServiceOrderGuid, ChangeDate, OriginalState, NewState, StateChangeReason, ChangedBy, OperationType)
                        VALUES (@p_guid, @p_date, @p_original, @p_new, @p_reason, @p_user, @p_operation);",
                        new DbParameter[]
                        {
                            _currentDb.CreateParameter("@p_guid", so.Guid.ToString()), _currentDb.CreateParameter("@p_date", history.ChangeDate),
                            _currentDb.CreateParameter("@p_original", history.OriginalState ?? string.Empty), _currentDb.CreateParameter("@p_new", history.NewState ?? string.Empty),
                            _currentDb.CreateParameter("@p_reason", history.StateChangeReason), _currentDb.CreateParameter("@p_user", history.ChangedBy?.Id ?? 0),
                            _currentDb.CreateParameter("@p_operation", (int)history.OperationType)
                        });
                }
                _currentDb.CommitTransaction();
                committed = true;
                so.OriginalStatus = so.Status?.KeyId;

                // The RMAs and interventions added on the order's screen (kept in its lists until
                // then) are written with it, under its Guid.
                var rmaProvider = new RMAProvider(_currentDb);
                foreach (RMA rma in so.RmaList)
                {
                    rma.ServiceOrderGuid = so.Guid;
                    rmaProvider.Save(rma, rma.IsNew);
                }
                var interventionProvider = new InterventionProvider(_currentDb);
                foreach (Intervention intervention in so.Interventions)
                {
                    intervention.ServiceOrderGuid = so.Guid;
                    intervention.ServiceOrderSerie = so.SerieId;
                    intervention.ServiceOrderNumber = so.Number;
                    interventionProvider.Save(intervention, !interventionProvider.Exists(intervention.Guid));
                }
                return true;
            }
            catch (Exception ex)
            {
                if (!committed)
                    _currentDb.RollbackTransaction();
                Log.Write(ex);
                return false;
            }
        }

        private ServiceOrder GetServiceOrder(DataRow dr)
        {
            string text(string column) => dr.IsNull(column) ? null : dr[column].ToString();
            DateTime date(string column) => dr.IsNull(column) ? DateTime.MinValue : Convert.ToDateTime(dr[column]);
            bool flag(string column) => !dr.IsNull(column) && DbUtil.GetBoolean(_currentDb.DbType, dr[column]);
            int number(string column) => dr.IsNull(column) ? 0 : Convert.ToInt32(dr[column]);

            var so = new ServiceOrder
            {
                Guid = new Guid(dr["Guid"].ToString()),
                Number = number("Number"),
                SerieId = number("Serie"),
                Designation = text("Designation"),
                Status = new SimpleObjectProvider<ServiceOrderState>(_currentDb).Get(text("Status")) ?? new ServiceOrderState { KeyId = text("Status") },
                OriginalStatus = text("Status"),
                CreationDate = date("CreationDate"),
                DeliveryForecast = date("DeliveryForecast"),
                User = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == number("UserId")),
                UserResponsible = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == number("ResponsibleUserId")),
                FormatEquipment = flag("FormatEquipment"),
                BackupEquipment = flag("BackupEquipment"),
                EquipmentPassword = text("EquipmentPassword"),
                EntityContractId = number("EntityContractId"),
                Priority = text("Priority") == null ? null : new SimpleObjectProvider<ServiceOrderPriority>(_currentDb).Get(text("Priority")),
                AssistanceType = new SimpleObjectProvider<AssistanceType>(_currentDb).Get(text("AssistanceTypeKeyId")),
                BreakdownDescription = text("BreakdownDescription"),
                BreakdownResponsible = number("BreakdownResponsible"),
                TechnicalReport = text("TechnicalReport"),
                AdditionalObservations = text("AdditionalObservations"),
                Closed = flag("Closed"),
                Deleted = flag("Deleted"),
                DeletedDate = date("DeletedDate"),
                Entity = new Entity
                {
                    KeyId = text("EntityKeyId"), Name = text("EntityDescription"), Address = text("EntityAddress"), PostalCode = text("EntityPostalCode"), City = text("EntityCity"),
                    State = text("EntityState"), Country = text("EntityCountry"), Vat = text("EntityVat"), Phone1 = text("EntityPhoneNumber"), ContactEmail = text("EntityEmail")
                }
            };

            // The equipment as written on the order: the registered one when it has an id, with the
            // order's own description, type, brand, model and numbers.
            Equipment equipment = number("EquipmentId") != 0 ? new EquipmentProvider(_currentDb).Get(number("EquipmentId")) : null;
            so.Equipment = equipment ?? new Equipment();
            so.Equipment.Description = text("EquipmentDescription");
            so.Equipment.Type = new SimpleObjectProvider<EquipmentType>(_currentDb).Get(text("EquipmentType")) ?? new EquipmentType();
            // A brand or model no longer in its table (or none) keeps the key the order was written with.
            so.Equipment.Brand = (text("EquipmentBrand") == null ? null : new SimpleObjectProvider<EquipmentBrand>(_currentDb).Get(text("EquipmentBrand")))
                ?? new EquipmentBrand { KeyId = text("EquipmentBrand") ?? string.Empty, Description = text("EquipmentBrand") ?? string.Empty };
            so.Equipment.Model = (text("EquipmentModel") == null ? null : new SimpleObjectProvider<EquipmentModel>(_currentDb).Get(text("EquipmentModel")))
                ?? new EquipmentModel { KeyId = text("EquipmentModel") ?? string.Empty, Description = text("EquipmentModel") ?? string.Empty };
            so.Equipment.SerialNumber = text("EquipmentSerialNumber");
            so.Equipment.Imei = text("EquipmentImei");

            DbParameter[] guidParameter = { _currentDb.CreateParameter("@p_guid", so.Guid.ToString()) };
            DataTable accessories = _currentDb.GetDataTable("SELECT Name, SerialNumber FROM ServiceOrderAccessories WHERE ServiceOrderGuid = @p_guid;", guidParameter);
            if (accessories != null)
            {
                foreach (DataRow row in accessories.Rows)
                    so.Accessories.Add(new Accessory { Description = row["Name"].ToString(), SerialNumber = row["SerialNumber"].ToString() });
            }
            so.Details = GetDocumentDetails(so.Guid);
            so.Interventions = new InterventionProvider(_currentDb).GetAllFromServiceOrder(so.Guid);
            so.RmaList = new ObservableCollection<RMA>(new RMAProvider(_currentDb).GetAllFromServiceOrder(so.Guid));
            return so;
        }

        /// <summary>
        /// The lines of the service order (or intervention) with this Guid.
        /// </summary>
        public ObservableCollection<ServiceOrderDetail> GetDocumentDetails(Guid serviceOrderGuid)
        {
            return new InterventionProvider(_currentDb).GetDocumentDetails(new Intervention { Guid = serviceOrderGuid });
        }
    }
}
