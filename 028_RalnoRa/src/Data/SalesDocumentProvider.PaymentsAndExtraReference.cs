/*
 * Maps sales document identifiers to payment document lookups, and checks through a parameterized
 * query on the current database whether an entity already has a document header with a given
 * external reference.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using RalnoRa.Framework;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
	public partial class SalesDocumentProvider
	{



		/// <summary>
		/// Splits the identifier into type, series and number for the three-argument overload, so a
		/// null SalesDocId throws before any query runs.
		/// </summary>
		public List<DocumentIdentifier> GetPaymentDocuments(DocumentIdentifier SalesDocId)
		{
			return GetPaymentDocuments(SalesDocId.Type, SalesDocId.Series, SalesDocId.Number);
		}




		public DocumentIdentifier AlreadyExistExtraDocReference(string entityKeyId, string extraDocReference)
		{
			DbParameter[]	dbParameters			= new DbParameter[2];
			DataRow			docExtraReference;
			const string	sqlGetExtraDocReference	= "select DocumentTypeId, SerieId, Number from DocumentsHeaders where ExtraDocReference = @p_extraDocReference And EntityKeyId = @p_entityKeyId;";

			try
			{
				dbParameters[0]		= _currentDb.CreateParameter("@p_entityKeyId",		entityKeyId);
				dbParameters[1]		= _currentDb.CreateParameter("@p_extraDocReference",extraDocReference);

				docExtraReference	= _currentDb.GetDataRow(sqlGetExtraDocReference, dbParameters);

				// A null row means no header matched both values, so the method returns null.
				if (docExtraReference != null)
				{
					DocumentIdentifier docIdentifier = new DocumentIdentifier();

					// Each column is copied only when it is not DBNull, so a null column leaves
					// that field as the new identifier was constructed.
					if (!docExtraReference.IsNull("DocumentTypeId"))
					{
						docIdentifier.Type			= Convert.ToInt32(docExtraReference["DocumentTypeId"].ToString());
					}

					if (!docExtraReference.IsNull("SerieId"))
					{
						docIdentifier.Series		= Convert.ToInt32(docExtraReference["SerieId"].ToString());
					}

					if (!docExtraReference.IsNull("Number"))
					{
						docIdentifier.Number		= Convert.ToInt32(docExtraReference["Number"].ToString());
					}

					return docIdentifier;
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				// Failures are logged before being rethrown, so callers still receive the
				// exception.
				Log.Write(ex);
				throw ex;
			}
		}


	}
}
