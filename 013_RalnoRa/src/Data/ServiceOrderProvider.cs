using System;
using System.Collections.ObjectModel;
using System.Data;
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
        /// The lines of the service order (or intervention) with this Guid.
        /// </summary>
        public ObservableCollection<ServiceOrderDetail> GetDocumentDetails(Guid serviceOrderGuid)
        {
            return new InterventionProvider(_currentDb).GetDocumentDetails(new Intervention { Guid = serviceOrderGuid });
        }
    }
}
