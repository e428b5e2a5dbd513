using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Scales;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
	/// <summary>
	/// The tickets of the generic scales (GenericScaleManager): a ticket belongs to a scale and a
	/// shop, and is found by its section and number there.
	/// </summary>
	public partial class ScaleTicketProvider
	{
		private const string TicketColumns = "Guid, Type, ScaleGuid, IdShop, Terminal, Section, Number, Salesman, IssueDate, Total, Processed";

		/// <summary>
		/// The stored ticket of the scale and shop with this section and number, with its lines;
		/// null when there is none.
		/// </summary>
		public ScaleTicket GetTicket(Guid scaleGuid, int section, int ticketNumber, int idShop)
		{
			string sql = "SELECT " + TicketColumns + " FROM ScaleTicketHeader WHERE ScaleGuid = @p_scaleGuid AND Section = @p_section AND Number = @p_number AND IdShop = @p_idShop";
			DbParameter[] p = new DbParameter[]
			{
				_currentDb.CreateParameter("@p_scaleGuid", scaleGuid),
				_currentDb.CreateParameter("@p_section", section),
				_currentDb.CreateParameter("@p_number", ticketNumber),
				_currentDb.CreateParameter("@p_idShop", idShop)
			};
			DataRow row = _currentDb.GetDataRow(sql, p);
			return row == null ? null : ReadScaleTicket(row);
		}

		/// <summary>
		/// The tickets of the scale and shop not yet brought into a document, with their lines.
		/// </summary>
		public List<ScaleTicket> GetAllTicketsNotProcessed(Guid scaleGuid, int idShop)
		{
			string sql = "SELECT " + TicketColumns + " FROM ScaleTicketHeader WHERE ScaleGuid = @p_scaleGuid AND IdShop = @p_idShop AND Processed = @p_processed";
			DbParameter[] p = new DbParameter[]
			{
				_currentDb.CreateParameter("@p_scaleGuid", scaleGuid),
				_currentDb.CreateParameter("@p_idShop", idShop),
				_currentDb.CreateParameter("@p_processed", false)
			};
			List<ScaleTicket> tickets = new List<ScaleTicket>();
			DataTable table = _currentDb.GetDataTable(sql, p);
			foreach (DataRow row in table.Rows)
			{
				tickets.Add(ReadScaleTicket(row));
			}
			return tickets;
		}

		/// <summary>
		/// True when the scale already has a ticket of this shop, section and number stored.
		/// </summary>
		public bool Exist(ScaleTicket ticket)
		{
			return GetTicket(ticket.Id.ScaleGuid, ticket.Id.Section, ticket.Id.TicketNumber, ticket.Id.IdShop) != null;
		}

		/// <summary>
		/// Stores the ticket and its lines in one transaction; a failure rolls back and is thrown.
		/// </summary>
		public bool Save(ScaleTicket ticket)
		{
			try
			{
				_currentDb.StartTransaction();

				string sql = "INSERT INTO ScaleTicketHeader (" + TicketColumns + ") VALUES (@p_guid, @p_type, @p_scaleGuid, @p_idShop, @p_terminal, @p_section, @p_number, @p_salesman, @p_issueDate, @p_total, @p_processed);";
				DbParameter[] p = new DbParameter[]
				{
					_currentDb.CreateParameter("@p_guid", ticket.Guid),
					_currentDb.CreateParameter("@p_type", ticket.Id.Type ?? string.Empty),
					_currentDb.CreateParameter("@p_scaleGuid", ticket.Id.ScaleGuid),
					_currentDb.CreateParameter("@p_idShop", ticket.Id.IdShop),
					_currentDb.CreateParameter("@p_terminal", ticket.Id.Terminal),
					_currentDb.CreateParameter("@p_section", ticket.Id.Section),
					_currentDb.CreateParameter("@p_number", ticket.Id.TicketNumber),
					_currentDb.CreateParameter("@p_salesman", ticket.SalesmanId),
					_currentDb.CreateParameter("@p_issueDate", ticket.IssueDate),
					_currentDb.CreateParameter("@p_total", ticket.Total),
					_currentDb.CreateParameter("@p_processed", ticket.Processed)
				};
				_currentDb.ExecuteCommand(sql, p);

				foreach (ScaleTicketDetail detail in ticket.Details)
				{
					string detailSql = "INSERT INTO ScaleTicketDetail (Guid, HeaderGuid, PLU, Price, Weight) VALUES (@p_guid, @p_headerGuid, @p_plu, @p_price, @p_weight);";
					DbParameter[] dp = new DbParameter[]
					{
						_currentDb.CreateParameter("@p_guid", detail.Guid),
						_currentDb.CreateParameter("@p_headerGuid", ticket.Guid),
						_currentDb.CreateParameter("@p_plu", detail.Plu),
						_currentDb.CreateParameter("@p_price", detail.Price),
						_currentDb.CreateParameter("@p_weight", detail.Weight)
					};
					_currentDb.ExecuteCommand(detailSql, dp);
				}

				_currentDb.CommitTransaction();
				return true;
			}
			catch (Exception exc)
			{
				_currentDb.RollbackTransaction();
				Log.Write(exc);
				throw;
			}
		}

		/// <summary>
		/// Deletes every stored ticket of the scale (of all shops) with its lines.
		/// </summary>
		public bool DeleteAll(Guid scaleGuid)
		{
			string sql = "DELETE FROM ScaleTicketDetail WHERE HeaderGuid IN (SELECT Guid FROM ScaleTicketHeader WHERE ScaleGuid = @p_scaleGuid); DELETE FROM ScaleTicketHeader WHERE ScaleGuid = @p_scaleGuid;";
			try
			{
				_currentDb.StartTransaction();
				_currentDb.ExecuteCommand(sql, new DbParameter[] { _currentDb.CreateParameter("@p_scaleGuid", scaleGuid) });
				_currentDb.CommitTransaction();
				return true;
			}
			catch (Exception exc)
			{
				_currentDb.RollbackTransaction();
				Log.Write(exc);
				throw;
			}
		}

		private ScaleTicket ReadScaleTicket(DataRow row)
		{
			ScaleTicket ticket = new ScaleTicket
			{
				Guid = new Guid(row["Guid"].ToString()),
				Id = new ScaleTicketId
				{
					Type = row["Type"].ToString(),
					ScaleGuid = new Guid(row["ScaleGuid"].ToString()),
					IdShop = Convert.ToInt32(row["IdShop"]),
					Terminal = Convert.ToInt32(row["Terminal"]),
					Section = Convert.ToInt32(row["Section"]),
					TicketNumber = Convert.ToInt32(row["Number"])
				},
				SalesmanId = Convert.ToInt32(row["Salesman"]),
				IssueDate = row.IsNull("IssueDate") ? DateTime.MinValue : Convert.ToDateTime(row["IssueDate"]),
				Total = row.IsNull("Total") ? 0m : Convert.ToDecimal(row["Total"]),
				Processed = Convert.ToBoolean(row["Processed"])
			};
			foreach (var detail in GetAllTicketsDetails(ticket.Guid))
			{
				ticket.Details.Add(new ScaleTicketDetail { Guid = detail.Guid, Plu = detail.Plu, Price = detail.Price, Weight = detail.Weight });
			}
			return ticket;
		}
	}
}
