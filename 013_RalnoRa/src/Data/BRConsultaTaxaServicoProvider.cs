using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities.Brazil;

namespace RalnoRa.Data
{
    /// <summary>
    /// The sale lines whose service charge went to an employee (DocumentsBodys.ServiceTaxUserId) in a
    /// period of days, with their total.
    /// </summary>
    public class BRConsultaTaxaServicoProvider
    {
        private readonly DbUniversal _currentDb;

        public BRConsultaTaxaServicoProvider() : this(Db.CurrentDatabase)
        {
        }

        public BRConsultaTaxaServicoProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public List<BRConsultaTaxaServicoBE> GetList(int employeeId, DateTime initialDate, DateTime finalDate, out decimal total)
        {
            DataTable table = _currentDb.GetDataTable(
                "SELECT CreationDate, ItemKeyId, ItemDescription, Quantity, ServiceTaxValue FROM DocumentsBodys " +
                "WHERE ServiceTaxUserId = @p_employee AND ServiceTaxValue <> 0 AND CreationDate >= @p_from AND CreationDate < @p_to ORDER BY CreationDate;",
                _currentDb.CreateParameter("@p_employee", employeeId),
                _currentDb.CreateParameter("@p_from", initialDate.Date),
                _currentDb.CreateParameter("@p_to", finalDate.Date.AddDays(1)));
            List<BRConsultaTaxaServicoBE> lines = table == null ? new List<BRConsultaTaxaServicoBE>() : table.Rows.Cast<DataRow>().Select(row => new BRConsultaTaxaServicoBE
            {
                CreationDate = Convert.ToDateTime(row["CreationDate"]),
                ItemKeyId = row["ItemKeyId"].ToString(),
                ItemDescription = row["ItemDescription"].ToString(),
                Quantity = Convert.ToDecimal(row["Quantity"]),
                ServiceTaxValue = Convert.ToDecimal(row["ServiceTaxValue"])
            }).ToList();
            total = lines.Sum(line => line.ServiceTaxValue);
            return lines;
        }
    }
}
