/*
 * Writes a numeric document code onto a document header row in one of three tables, using the
 * DbUniversal passed in or Db.CurrentDatabase. The IEntityProvider members all throw
 * NotSupportedException, so UpdateATDocCodeID is the only working operation.
 */
using System;
using System.Collections.Generic;

using RalnoRa.Entities;
using RalnoRa.Data;

namespace RalnoRa.Data.Document
{
	public class TransportationDocumentProvider : IEntityProvider<SalesDocument>
	{

		/// <summary>
		/// Fixed at construction; every query in UpdateATDocCodeID runs on it.
		/// </summary>
		private DbUniversal _currentDb;

		public TransportationDocumentProvider()
		{
			_currentDb = Db.CurrentDatabase;
		}

		public TransportationDocumentProvider(DbUniversal context)
		{
			_currentDb = context;
		}

		#region IEntityProvider<SalesDocument> interface implementation

		/// <summary>
		/// These are explicit interface implementations, reachable only through the interface type,
		/// and each throws.
		/// </summary>
		SalesDocument IEntityProvider<SalesDocument, string>.Get(string KeyId)
		{
			throw new NotSupportedException();
		}

		List<SalesDocument> IEntityProvider<SalesDocument, string>.GetAll()
		{
			throw new NotSupportedException();
		}

		bool IEntityProvider<SalesDocument, string>.Delete(SalesDocument Entity)
		{
			throw new NotSupportedException();
		}

		bool IEntityProvider<SalesDocument, string>.Save(SalesDocument Entity, bool isNew)
		{
			throw new NotSupportedException();
		}

		void IEntityProvider<SalesDocument>.Fill(SalesDocument Entity)
		{
			throw new NotSupportedException();
		}

		#endregion

		/// <summary>
		/// Returns false when the code is not all digits or no row comes back. Returns true when a
		/// row exists, even if sourcebilling is null or an unknown letter and nothing is updated.
		/// Database exceptions are rethrown to the caller.
		/// </summary>
		public bool UpdateATDocCodeID(int number, int serieId, int documentTypeId, string ATDocCodeID)
		{
			try
			{
				if (!IsNumericCode(ATDocCodeID))
				{
					return false;
				}

				// Same lookup as in ValidateResponse: 'p', 'a' or 'm' names the table that holds
				// the document.
				var query = "SELECT " +
					"    source.sourcebilling as sourcebilling " +
					"FROM" +
					"    (SELECT " +
					"        'p' AS sourcebilling " +
					"    FROM" +
					"        documentsheaders " +
					"    WHERE" +
					"        number = " + number + " AND serieid = " + serieId +
					"            AND documenttypeid = " + documentTypeId + " UNION ALL SELECT " +
					"        'a' AS sourcebilling " +
					"    FROM" +
					"        docheaderscanceled " +
					"    WHERE" +
					"        number = " + number + " AND serieid = " + serieId +
					"            AND documenttypeid = " + documentTypeId + " UNION ALL SELECT " +
					"        'm' AS sourcebilling " +
					"    FROM" +
					"        docheadersmanual " +
					"    WHERE" +
					"        number = " + number + " AND serieid = " + serieId +
					"            AND documenttypeid = " + documentTypeId + ") AS source";

				var resultSalesDocument = _currentDb.GetDataRow(query);
				if (resultSalesDocument != null)
				{
					if (!resultSalesDocument.IsNull("sourcebilling"))
					{
						switch (resultSalesDocument["sourcebilling"].ToString())
						{
							case "p":
								// The code is concatenated unquoted, which relies on the digit
								// check at the start of the method.
								_currentDb.ExecuteCommand("update documentsheaders set ATDocCodeID = " + ATDocCodeID + " WHERE number = " + number + " AND serieid = " + serieId + " AND documenttypeid = " + documentTypeId + ";");
								break;
							case "a":
								_currentDb.ExecuteCommand("update docheaderscanceled set ATDocCodeID = " + ATDocCodeID + " WHERE number = " + number + " AND serieid = " + serieId + " AND documenttypeid = " + documentTypeId + ";");
								break;
							case "m":
								_currentDb.ExecuteCommand("update docheadersmanual set ATDocCodeID = " + ATDocCodeID + " WHERE number = " + number + " AND serieid = " + serieId + " AND documenttypeid = " + documentTypeId + ";");
								break;
							default:
								break;
						}
					}

					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}

		}

		/// <summary>
		/// Accepts only ASCII digits; null or empty is false.
		/// </summary>
		private static bool IsNumericCode(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}

			foreach (char c in value)
			{
				if (c < '0' || c > '9')
				{
					return false;
				}
			}

			return true;
		}

	}
}
