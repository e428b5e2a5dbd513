/*
 * Handles receipt headers. Plain insert, update, delete and select calls go to Db routines.
 * Listing, soft deletion and the check for documents already on a receipt build SQL text here and
 * run it on Db.CurrentDatabase. MarkAsDeleted sets the Deleted flag that ReceiptContainsDocument
 * filters on, so a receipt marked deleted no longer counts as holding its documents.
 */
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using System.Data;
using System;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
	public class ReceiptHeaderBO
	{
		private ReceiptHeaderBE _receiptHeader;
		private static ReceiptHeaderBO _instance;

		public ReceiptHeaderBO ()
		{
		}

		public ReceiptHeaderBO(ReceiptHeaderBE receiptHeader)
		{
			_receiptHeader = receiptHeader;
		}

		public static ReceiptHeaderBO GetInstance()
		{
			if (_instance == null)
				_instance = new ReceiptHeaderBO();

			return _instance;
		}

		public ReceiptHeaderBE ReceiptHeader
		{
			get { return _receiptHeader; }
			set { _receiptHeader = value; }
		}

		public int DbInsert(ReceiptHeaderBE receiptHeader)
		{
			return Db.ReceiptHeaderInsert(receiptHeader);
		}

		public int DbUpdate(ReceiptHeaderBE receiptHeader)
		{
			return Db.ReceiptHeaderUpdate(receiptHeader);
		}

		public int DbDelete(ReceiptHeaderBE receiptHeader)
		{
			return Db.ReceiptHeaderDelete(receiptHeader);
		}

		public ReceiptHeaderBE DbSelect(int receiptHeaderId)
		{
			return Db.ReceiptHeaderSelect(receiptHeaderId);
		}

		public List<ReceiptHeaderBE> GetAllReceiptsHeaders()
		{
			DataTable dt;
			var list = new List<ReceiptHeaderBE>();
			ReceiptHeaderBE receiptHeaderBE;

			// The left join keeps headers whose DocumentTypeId has no row in
			// XConfigDocumentsTypes. For those, ifnull turns the missing KeyId into an empty
			// string. The ordering groups the list by document type, then series, then number.
			string SQL = @"
				select 	
					rh.Id, 	
					rh.DocumentTypeId, 	
					rh.SerieId, 	
					rh.Number, 	
					rh.OsDate, 	
					rh.CreationDate, 	
					rh.CreationUserId, 	
					rh.EntityKeyId, 	
					rh.EntityDescription, 
					rh.EntityAddress, 	
					rh.EntityPostalCode, 	
					rh.EntityCity, 	
					rh.EntityState, 	
					rh.EntityVat, 	
					rh.CurrencyId, 	
					rh.CurrencyRate,    
					rh.DiscountPercentage,    
					rh.DiscountValue, 	
					rh.Total, 	
					rh.Obs,
					ifnull(xt.KeyId,'') as DocumentTypeKeyId
					from ReceiptsHeaders rh	
					left join XConfigDocumentsTypes xt on
						rh.DocumentTypeId = xt.Id
					order by rh.DocumentTypeId, rh.SerieId, rh.Number ";

			dt = Db.CurrentDatabase.GetDataTable(SQL);

			// When GetDataTable returns null, the loop is skipped and an empty list is returned
			// rather than null.
			if (dt != null) 
			{
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					receiptHeaderBE = new ReceiptHeaderBE ();
					receiptHeaderBE.Id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());
					receiptHeaderBE.DocumentTypeId =  Convert.ToInt32(dt.Rows[i]["DocumentTypeId"].ToString());
					receiptHeaderBE.DocumentTypeShortDescriptionHolder = dt.Rows[i]["DocumentTypeKeyId"].ToString();
					receiptHeaderBE.SerieId = Convert.ToInt32(dt.Rows[i]["SerieId"].ToString());
					receiptHeaderBE.Number =  Convert.ToInt32(dt.Rows[i]["Number"].ToString());
					// Each value is turned into text and parsed back. The dates therefore go
					// through the current culture's format both ways, and the decimals go through
					// StringUtils.StringToDecimal.
					receiptHeaderBE.OsDate = Convert.ToDateTime(dt.Rows[i]["OsDate"].ToString());
					receiptHeaderBE.CreationDate = Convert.ToDateTime(dt.Rows[i]["CreationDate"].ToString());
					receiptHeaderBE.EntityKeyId = Convert.ToString(dt.Rows[i]["EntityKeyId"].ToString());
					receiptHeaderBE.EntityDescription = dt.Rows[i]["EntityDescription"].ToString();
					receiptHeaderBE.EntityAddress = dt.Rows[i]["EntityAddress"].ToString();
					receiptHeaderBE.EntityPostalCode = dt.Rows[i]["EntityPostalCode"].ToString();
					receiptHeaderBE.EntityCity = dt.Rows[i]["EntityCity"].ToString();
					receiptHeaderBE.EntityState = dt.Rows[i]["EntityState"].ToString();
					receiptHeaderBE.EntityVat = dt.Rows[i]["EntityVat"].ToString();
					receiptHeaderBE.CurrencyId = Convert.ToInt32(dt.Rows[i]["CurrencyId"].ToString());
					receiptHeaderBE.CurrencyRate = StringUtils.StringToDecimal(dt.Rows[i]["CurrencyRate"].ToString());
					receiptHeaderBE.DiscountPercentage = StringUtils.StringToDecimal(dt.Rows[i]["DiscountPercentage"].ToString());
					receiptHeaderBE.DiscountValue = StringUtils.StringToDecimal(dt.Rows[i]["DiscountValue"].ToString());
					receiptHeaderBE.Total = StringUtils.StringToDecimal(dt.Rows[i]["Total"].ToString());
					receiptHeaderBE.Obs = dt.Rows[i]["Obs"].ToString();
					list.Add(receiptHeaderBE);
				}
			}		

			return list;
		}


		/// <summary>
		/// Finds a header by its document number within a series and document type, rather than by
		/// its Id.
		/// </summary>
		public ReceiptHeaderBE DbSelect(int number, int serieId, int documentTypeId)
		{
			return Db.ReceiptHeaderSelect(number, serieId, documentTypeId);
		}

		public void MarkAsDeleted(ReceiptHeaderBE receipt)
		{
			// Single quotes are doubled so the reason stays inside the quoted SQL literal; for
			// example, "can't" becomes "can''t". A null reason stays null, and concatenating null
			// gives nothing, so the stored StatusReason becomes an empty string.
			string statusReason = receipt.StatusReason == null ? null : receipt.StatusReason.Replace("'", "''");
			// MySQL reads a backslash inside a string literal as an escape, so it is doubled there.
			if (statusReason != null && IniFile.DbType == (int)Constant.DbType.MySql)
				statusReason = statusReason.Replace("\\", "\\\\");
			// The row is only flagged with Deleted=1 and kept in the table.
			Db.CurrentDatabase.ExecuteCommand("update ReceiptsHeaders set Deleted=1, StatusReason = '" + statusReason + "' where Id = " + receipt.Id + ";");
		}
		
		public bool ReceiptContainsDocument(DocumentHeaderBE documentHeader)
		{
			try
			{
				// Counts the body lines that point at the given document (number, series and
				// type). Only lines whose header is not marked deleted are counted.
				string SQL = @"SELECT 
     count(receiptsbodys.Id) as count 
FROM
    receiptsbodys,
    receiptsheaders
WHERE
    receiptsheaders.Deleted = 0
        AND receiptsbodys.Number = <<NUMBER>> 
        AND receiptsbodys.SerieId = <<SERIEID>> 
        AND receiptsbodys.DocumentTypeId = <<DOCUMENTTYPEID>>
        and receiptsheaders.Id = receiptsbodys.IdHeader; ";

				// The placeholders are filled with the document's integer fields as text, so the
				// values appear in the SQL unquoted.
				SQL = SQL.Replace ("<<NUMBER>>", documentHeader.Number.ToString ());
				SQL = SQL.Replace ("<<SERIEID>>", documentHeader.SerieId.ToString ());
				SQL = SQL.Replace ("<<DOCUMENTTYPEID>>", documentHeader.DocumentTypeId.ToString ());

				var row = Db.CurrentDatabase.GetDataRow (SQL);

				// Any count other than "0" means the document is already on a live receipt; for
				// example, a count of 2 returns true.
				return row["count"].ToString() != "0" ? true : false;
			}

			catch (Exception ex) 
			{
				// A failing query or a missing row is logged and reported as false, so callers see
				// it the same as "not on any receipt".
				Log.Write (ex);
				return false;
			}
		}
	}
}
