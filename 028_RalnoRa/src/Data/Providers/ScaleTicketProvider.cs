/*
 * Reads and writes scale tickets stored as one header row in ScaleTicketHeader plus any number of
 * detail rows in ScaleTicketDetail, linked by HeaderGuid. Each read method maps header columns
 * into a MaximaTicket and then calls GetAllTicketsDetails with that header's Guid to fill Details,
 * so loading N headers runs N+1 queries. Save writes the header and then each detail through
 * SaveDetail inside one transaction on the shared _currentDb. Delete and DeleteAll also run inside
 * transactions. Failures are logged through Log.Write and rethrown, so callers see the exception
 * rather than a false result.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
	public partial class ScaleTicketProvider
	{
		#region Internals
		/// <summary>
		/// Every method goes through this one database wrapper, and the transaction calls are made
		/// on it, so transaction state belongs to the wrapper rather than to each call.
		/// </summary>
		DbUniversal _currentDb;
		#endregion

		#region Constructors

		/// <summary>
		/// Binds to Db.CurrentDatabase as it is when the provider is constructed.
		/// </summary>
		public ScaleTicketProvider() : this(Db.CurrentDatabase)
		{

		}

		/// <summary>
		/// Lets the caller choose the database this provider reads and writes.
		/// </summary>
		public ScaleTicketProvider(DbUniversal db)
		{
			_currentDb = db;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Returns null when GetDataRow finds no header with this section and number; otherwise it
		/// maps the row and loads its details.
		/// </summary>
		public MaximaTicket GetTicket(int section, int ticketNumber)
		{
			string sql = @"SELECT 
                                         Guid, Type, Section, Number, Salesman, Processed
                                 FROM 
                                         ScaleTicketHeader
                                 WHERE
                                         Section = @p_section AND
                                         Number = @p_ticketNumber ";

			try
			{
				DbParameter[] corrParam = new DbParameter[]
				{
					_currentDb.CreateParameter("@p_section", section),
					_currentDb.CreateParameter("@p_ticketNumber", ticketNumber)
				};

				DataRow dtTicket = _currentDb.GetDataRow(sql, corrParam);

				if (dtTicket != null)
				{
					MaximaTicket ticket = new MaximaTicket();

					// Each column is checked with IsNull first, so a null column leaves
					// MaximaTicket's own default for that field instead of throwing.
					if (!dtTicket.IsNull("Guid"))
					{
						ticket.Header.Guid = new Guid(dtTicket["Guid"].ToString());
					}

					if (!dtTicket.IsNull("Type"))
					{
						ticket.Header.Destiny = dtTicket["Type"].ToString();
					}

					if (!dtTicket.IsNull("Section"))
					{
						ticket.Header.Section = Convert.ToInt32(dtTicket["Section"].ToString());
					}

					if (!dtTicket.IsNull("Number"))
					{
						ticket.Header.CorrelativeNumber = Convert.ToInt32(dtTicket["Number"].ToString());
					}

					if (!dtTicket.IsNull("Salesman"))
					{
						ticket.Header.Salesman = Convert.ToInt32(dtTicket["Salesman"].ToString());
					}

					if (!dtTicket.IsNull("Processed"))
					{
						// Convert.ToBoolean on a string accepts only "True" or "False"
						// (case-insensitive), so the column must come back as a boolean; a value
						// of 1 gives "1" and throws FormatException.
						ticket.Header.Processed = Convert.ToBoolean(dtTicket["Processed"].ToString());
					}

					// Details are looked up with whatever Guid the header now holds, so this must
					// run after the Guid column is mapped.
					ticket.Details = GetAllTicketsDetails(ticket.Header.Guid);

					return ticket;
				}
				else
				{
					return null;
				}
			}
			catch (Exception exc)
			{
				Log.Write(exc);
				throw exc;
			}
		}

		/// <summary>
		/// Returns every header, each with its details; an empty table yields an empty list, not
		/// null.
		/// </summary>
		public List<MaximaTicket> GetAllTickets()
		{
			string sql = @"SELECT 
                                         Guid, Type, Section, Number, Salesman, Processed
                                      FROM 
                                         ScaleTicketHeader ";

			try
			{
				DataTable dtTickets = _currentDb.GetDataTable(sql);
				List<MaximaTicket> tickets = new List<MaximaTicket>();

				for (int i = 0; i < dtTickets.Rows.Count; i++)
				{
					DataRow dr = dtTickets.Rows[i];

					MaximaTicket ticket = new MaximaTicket();

					if (!dr.IsNull("Guid"))
					{
						ticket.Header.Guid = new Guid(dr["Guid"].ToString());
					}

					if (!dr.IsNull("Type"))
					{
						ticket.Header.Destiny = dr["Type"].ToString();
					}

					if (!dr.IsNull("Section"))
					{
						ticket.Header.Section = Convert.ToInt32(dr["Section"].ToString());
					}

					if (!dr.IsNull("Number"))
					{
						ticket.Header.CorrelativeNumber = Convert.ToInt32(dr["Number"].ToString());
					}

					if (!dr.IsNull("Salesman"))
					{
						ticket.Header.Salesman = Convert.ToInt32(dr["Salesman"].ToString());
					}

					if (!dr.IsNull("Processed"))
					{
						ticket.Header.Processed = Convert.ToBoolean(dr["Processed"].ToString());
					}

					ticket.Details = GetAllTicketsDetails(ticket.Header.Guid);

					tickets.Add(ticket);
				}

				return tickets;
			}
			catch (Exception exc)
			{
				Log.Write(exc);
				throw exc;
			}
		}
		
		/// <summary>
		/// Same mapping as GetAllTickets, limited to headers whose Processed column equals the
		/// false parameter.
		/// </summary>
		public List<MaximaTicket> GetAllTicketsNotProcessed()
		{
			string sql = @"SELECT 
                                         Guid, Type, Section, Number, Salesman, Processed
                                  FROM 
                                         ScaleTicketHeader 
                                  WHERE
                                         Processed = @p_processed";

			try
			{
				DbParameter[] param = new DbParameter[]
				{
					_currentDb.CreateParameter("@p_processed", false)
				};

				DataTable dtTickets = _currentDb.GetDataTable(sql, param);
				List<MaximaTicket> tickets = new List<MaximaTicket>();

				for (int i = 0; i < dtTickets.Rows.Count; i++)
				{
					DataRow dr = dtTickets.Rows[i];

					MaximaTicket ticket = new MaximaTicket();

					if (!dr.IsNull("Guid"))
					{
						ticket.Header.Guid = new Guid(dr["Guid"].ToString());
					}

					if (!dr.IsNull("Type"))
					{
						ticket.Header.Destiny = dr["Type"].ToString();
					}

					if (!dr.IsNull("Section"))
					{
						ticket.Header.Section = Convert.ToInt32(dr["Section"].ToString());
					}

					if (!dr.IsNull("Number"))
					{
						ticket.Header.CorrelativeNumber = Convert.ToInt32(dr["Number"].ToString());
					}

					if (!dr.IsNull("Salesman"))
					{
						ticket.Header.Salesman = Convert.ToInt32(dr["Salesman"].ToString());
					}

					if (!dr.IsNull("Processed"))
					{
						ticket.Header.Processed = Convert.ToBoolean(dr["Processed"].ToString());
					}

					ticket.Details = GetAllTicketsDetails(ticket.Header.Guid);

					tickets.Add(ticket);
				}

				return tickets;
			}
			catch (Exception exc)
			{
				Log.Write(exc);
				throw exc;
			}
		}

		/// <summary>
		/// Returns an empty list when the header has no detail rows; the rows come back in whatever
		/// order the query returns them.
		/// </summary>
		public List<MaximaTicketDetail> GetAllTicketsDetails(Guid headerGuid)
		{
			string sql = @"SELECT 
                                     Guid, PLU, Price, Weight
                                  FROM 
                                     ScaleTicketDetail 
                                  WHERE
                                     HeaderGuid = @p_headerGuid";

			try
			{
				DbParameter[] param = new DbParameter[]
				{
					_currentDb.CreateParameter("@p_headerGuid", headerGuid)
				};

				DataTable dtTicketsDetails = _currentDb.GetDataTable(sql, param);
				List<MaximaTicketDetail> details = new List<MaximaTicketDetail>();

				for (int i = 0; i < dtTicketsDetails.Rows.Count; i++)
				{
					DataRow dr = dtTicketsDetails.Rows[i];

					MaximaTicketDetail detail = new MaximaTicketDetail();

					if (!dr.IsNull("Guid"))
					{
						detail.Guid = new Guid(dr["Guid"].ToString());
					}

					if (!dr.IsNull("PLU"))
					{
						detail.Plu = Convert.ToInt32(dr["PLU"].ToString());
					}

					// Both ToString and Convert.ToDecimal use the current culture, so in a
					// comma-decimal culture 1.5 becomes "1,5" and parses back to 1.5.
					if (!dr.IsNull("Price"))
					{
						detail.Price = Convert.ToDecimal(dr["Price"].ToString());
					}

					if (!dr.IsNull("Weight"))
					{
						detail.Weight = Convert.ToDecimal(dr["Weight"].ToString());
					}

					details.Add(detail);
				}

				return details;
			}
			catch (Exception exc)
			{
				Log.Write(exc);
				throw exc;
			}
		}

		/// <summary>
		/// Writes the header first and then each detail. Commit happens only after all of them
		/// succeed, and any exception rolls back, so a header is never left stored without its
		/// details. The method either returns true or throws; it never returns false.
		/// </summary>
		public bool Save(MaximaTicket ticket)
		{
			try
			{
				_currentDb.StartTransaction();

				#region Create command

				// The six parameters line up with the six placeholders in the INSERT.
				DbParameter[] p = new DbParameter[6];
				string sqlCmd = @"INSERT INTO ScaleTicketHeader (Guid, Type, Section, Number, Salesman, Processed)
                                values(@p_guid, @p_type, @p_section, @p_number, @p_salesman, @p_processed);";

				p[0] = _currentDb.CreateParameter("@p_guid", ticket.Header.Guid);
				p[1] = _currentDb.CreateParameter("@p_type", ticket.Header.Destiny);
				p[2] = _currentDb.CreateParameter("@p_section", ticket.Header.Section);
				p[3] = _currentDb.CreateParameter("@p_number", ticket.Header.CorrelativeNumber);
				p[4] = _currentDb.CreateParameter("@p_salesman", ticket.Header.Salesman);
				p[5] = _currentDb.CreateParameter("@p_processed", ticket.Header.Processed);

				_currentDb.ExecuteCommand(sqlCmd, p);

				#endregion

				// Each detail is stored with the header's Guid as its HeaderGuid. A null Details
				// list throws inside the try, which rolls back the header insert.
				foreach (MaximaTicketDetail detail in ticket.Details)
				{
					SaveDetail(detail, ticket.Header.Guid);
				}

				_currentDb.CommitTransaction();

				return true;
			}
			catch (Exception exc)
			{
				_currentDb.RollbackTransaction();
				Log.Write(exc);
				throw exc;
			}
		}

		/// <summary>
		/// Opens no transaction of its own and relies on the one Save started. Its exception is
		/// rethrown so that Save's catch rolls back the whole ticket.
		/// </summary>
		private bool SaveDetail(MaximaTicketDetail mtb, Guid headerGuid)
		{
			try
			{
				#region Create command

				DbParameter[] p = new DbParameter[5];
				string sqlCmd = @"INSERT INTO ScaleTicketDetail (Guid, HeaderGuid, PLU, Price, Weight)
                                values(@p_guid, @p_headerGuid, @p_plu, @p_price, @p_weight);";

				p[0] = _currentDb.CreateParameter("@p_guid", mtb.Guid);
				p[1] = _currentDb.CreateParameter("@p_headerGuid", headerGuid);
				p[2] = _currentDb.CreateParameter("@p_plu", mtb.Plu);
				p[3] = _currentDb.CreateParameter("@p_price", mtb.Price);
				p[4] = _currentDb.CreateParameter("@p_weight", mtb.Weight);

				_currentDb.ExecuteCommand(sqlCmd, p);

				#endregion

				return true;
			}
			catch (Exception exc)
			{
				Log.Write(exc);
				throw exc;
			}
		}

		/// <summary>
		/// Removes one header and its details in a single command batch inside a transaction.
		/// Returns true even when no row matches headerGuid.
		/// </summary>
		public bool Delete(Guid headerGuid)
		{
			_currentDb.StartTransaction();

			DbParameter[] p = new DbParameter[1];

			// Both statements use the same @p_headerGuid parameter, so one parameter covers the
			// header and all of its details.
			string sql = "DELETE from ScaleTicketHeader WHERE Guid = @p_headerGuid; DELETE from ScaleTicketDetail WHERE HeaderGuid = @p_headerGuid;";

			try
			{
				p[0] = _currentDb.CreateParameter("@p_headerGuid", headerGuid);

				_currentDb.ExecuteCommand(sql, p);

				_currentDb.CommitTransaction();

				return true;
			}
			catch (Exception exc)
			{
				_currentDb.RollbackTransaction();
				Log.Write(exc);
				throw exc;
			}
		}

		/// <summary>
		/// Empties both tables in one batch inside a transaction, so a failure rolls back both
		/// deletes.
		/// </summary>
		public bool DeleteAll()
		{
			_currentDb.StartTransaction();

			string sql = "DELETE from ScaleTicketHeader; DELETE from ScaleTicketDetail;";

			try
			{
				_currentDb.ExecuteCommand(sql);

				_currentDb.CommitTransaction();

				return true;
			}
			catch (Exception exc)
			{
				_currentDb.RollbackTransaction();
				Log.Write(exc);
				throw exc;
			}
		}

		/// <summary>
		/// Matches on Type, Section and Number, not on Guid. A ticket with a new Guid but the same
		/// three values therefore counts as existing. Returns true when at least one row comes
		/// back.
		/// </summary>
		public bool Exist(MaximaTicket ticket)
		{
			try
			{
				string sql = @"Select 
                          Guid 
                      From 
                          scaleticketheader
                      Where
                          Type = @p_type AND
                          Section = @p_section AND
                          Number = @p_number ;";

				DbParameter[] p = new DbParameter[3];
				p[0] = _currentDb.CreateParameter("@p_type", ticket.Header.Destiny);
				p[1] = _currentDb.CreateParameter("@p_section", ticket.Header.Section);
				p[2] = _currentDb.CreateParameter("@p_number", ticket.Header.CorrelativeNumber);

				DataRow results = _currentDb.GetDataRow(sql, p);

				if (results != null)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception exc)
			{
				Log.Write(exc);
				throw exc;
			}
		}

		/// <summary>
		/// Sets Processed to 1 for the header with this Guid, which drops it out of
		/// GetAllTicketsNotProcessed. Returns true even when no row matches.
		/// </summary>
		public bool SetProcessed(Guid headerGuid)
		{
			try
			{
				#region Create command

				DbParameter[] p = new DbParameter[1];
				string sqlCmd = @"UPDATE scaleticketheader
                               SET
                                    Processed = 1
                               WHERE 
                                    Guid = @p_guid ;";

				p[0] = _currentDb.CreateParameter("@p_guid", headerGuid);

				_currentDb.ExecuteCommand(sqlCmd, p);

				#endregion

				return true;
			}
			catch (Exception exc)
			{
				_currentDb.RollbackTransaction();
				Log.Write(exc);
				throw exc;
			}
		}

		#endregion
	}
}
