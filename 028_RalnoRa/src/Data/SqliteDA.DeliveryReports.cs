/*
 * Runs SQLite queries for delivery statistics and registers a SHA1 scalar function with SQLite.
 * GetDataSetReportInfo builds one command text that holds two SELECTs for the
 * delivery-by-deliveryman report: totals per delivery employee and totals per delivery. It adds
 * the date and time bounds to the caller's parameters and returns the result of GetDataSet. Errors
 * are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {

		///<summary>
		///Obtém os dados necessários às estatísticas com informação exclusiva de entregas,
		///por entregador e por entrega, no intervalo de datas indicado.
        ///</summary>
		public System.Data.DataSet GetDataSetReportInfo(RalnoRa.Utils.ReportType reptype, DateTime InicialDate, DateTime FinalDate, System.Data.IDbDataParameter[] parameters)
        {
			string SQLCommand = "";

			string ExtraSQLCommand = "";

			// The final bound is used as given. Each bound is split into a date part and a
			// time-of-day part, so 08:30 on the initial day is sent as "08:30:00" for
			// @p_InitialTime.
			DateTime OFDate = FinalDate;

			string OIDateDate = InicialDate.ToString("yyyy-MM-dd");
			string OFDateDate = OFDate.ToString("yyyy-MM-dd");

			string OIDateTime = InicialDate.ToString("HH:mm:ss");
			string OFDateTime = OFDate.ToString("HH:mm:ss");

			switch (reptype)
			{
				#region REPORTTYPES
				case RalnoRa.Utils.ReportType.DeliveryByDeliveryMan:

						// The date and the time of day are compared separately, so a row counts
						// if its date is in range and its time of day is within the two times; a
						// final time before the initial one runs over midnight (22:00 to 02:00).
						SQLCommand = @" SELECT 	
										DL.DeliveryEmployeeId AS DeliveryEmployeeId, 
										US.Name as DeliveryEmployeeName, 
										SUM(bodys.Total) AS Total, 
										SUM(bodys.TotalDiscounts) AS Descount, 
										SUM(CASE WHEN bodys.ItemGroupId = @p_GroupTaxId THEN bodys.Total ELSE 0 END) AS DeliveryTax, 
										SUM(bodys.ServiceTaxValue) AS ServiceTax 
										FROM Delivery as DL 
										 LEFT JOIN DocumentsBodys as bodys
												ON bodys.Number = DL.DocumentNumber 
										 		AND bodys.SerieId = DL.SerieId 
										 		AND bodys.DocumentTypeId = DL.DocumentTypeId
										 LEFT JOIN Users as US
												ON DL.DeliveryEmployeeId = US.Id
										WHERE DATE( DL.CreationDate ) >= DATE(@p_InitialDate) AND DATE( DL.CreationDate ) <= DATE(@p_FinalDate) 
       									AND 
       									( TIME( DL.CreationDate ) >= TIME(@p_InitialTime) AND TIME( DL.CreationDate ) <= TIME(@p_FinalTime) OR TIME(@p_InitialTime) > TIME(@p_FinalTime) AND ( TIME( DL.CreationDate ) >= TIME(@p_InitialTime) OR TIME( DL.CreationDate ) <= TIME(@p_FinalTime) ) ) 
										GROUP BY DL.DeliveryEmployeeId; ";

						// This is a second result set, per delivery. It starts from the document
						// bodies, and the del.Id IS NOT NULL filter keeps only bodies linked to a
						// delivery. The first query starts from Delivery, so a delivery with no
						// bodies still gives a row there, with null sums.
						SQLCommand += @"
						SELECT 
						del.DeliveryEmployeeId AS MotoBoyId,
						del.Id AS DeliveryId,
						SUM(bodys.Total) AS Total,
						SUM(bodys.TotalDiscounts) AS Descount,
						SUM(CASE WHEN bodys.ItemGroupId = @p_GroupTaxId THEN bodys.Total ELSE 0 END) AS DeliveryTax,
						SUM(bodys.ServiceTaxValue) AS ServiceTax
						FROM     documentsbodys AS bodys
							LEFT JOIN Delivery AS del
								 ON bodys.Number = del.DocumentNumber 
								AND bodys.SerieId = del.SerieId 
								AND bodys.DocumentTypeId = del.DocumentTypeId
						WHERE del.Id IS NOT NULL
       						AND 
       						DATE( del.CreationDate ) >= DATE(@p_InitialDate) AND DATE( del.CreationDate ) <= DATE(@p_FinalDate) 
       						AND 
       						( TIME( del.CreationDate ) >= TIME(@p_InitialTime) AND TIME( del.CreationDate ) <= TIME(@p_FinalTime) OR TIME(@p_InitialTime) > TIME(@p_FinalTime) AND ( TIME( del.CreationDate ) >= TIME(@p_InitialTime) OR TIME( del.CreationDate ) <= TIME(@p_FinalTime) ) ) 
						GROUP BY del.Id; ";

				break;
				#endregion

				// Every other report type has no query and throws.
				default:
					throw new Exception("ReportInfo: Query Mising in MySQL \nType: " + reptype);
			}

			// The caller's parameters come first and must include @p_GroupTaxId, which both
			// queries use. Only the four date and time parameters are added here.
			var queryParameters = new List<System.Data.IDbDataParameter>();
			if (parameters != null)
			{
				queryParameters.AddRange(parameters);
			}
			queryParameters.Add(new Mono.Data.Sqlite.SqliteParameter("@p_InitialDate", OIDateDate));
			queryParameters.Add(new Mono.Data.Sqlite.SqliteParameter("@p_InitialTime", OIDateTime));
			queryParameters.Add(new Mono.Data.Sqlite.SqliteParameter("@p_FinalDate", OFDateDate));
			queryParameters.Add(new Mono.Data.Sqlite.SqliteParameter("@p_FinalTime", OFDateTime));

			try
			{
				//Execute Extra Query
				if (!string.IsNullOrEmpty(ExtraSQLCommand.Trim()))
				{
					if (parameters != null)
					{
						ExecuteCommand(ExtraSQLCommand, parameters);
					}
					else
					{
						ExecuteCommand(ExtraSQLCommand);
					}
				}
				// The logged exception is rethrown to the caller.
				return GetDataSet(SQLCommand, queryParameters.ToArray());
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
        }

    }

	/// <summary>
	/// Sqlite SHA1: receives a blob or a string and returns its SHA1 as a lower case hexadecimal string (null for other values)
	/// </summary>
    [Mono.Data.Sqlite.SqliteFunction(Name = "SHA1", Arguments = 1, FuncType = Mono.Data.Sqlite.FunctionType.Scalar)]
    public class Sha1 : Mono.Data.Sqlite.SqliteFunction
    {
        /// <summary>
        /// The attribute registers Invoke as the one-argument scalar SHA1 function on SQLite
        /// connections. A blob is hashed directly, text is hashed as UTF-8 bytes, and any other
        /// value gives null.
        /// </summary>
        public override object Invoke(object[] args)
        {
            var bytes = args[0] as byte[];
            if(bytes == null)
            {
                string s = args[0] as string;

                if (s != null)
                {
                    bytes = System.Text.Encoding.UTF8.GetBytes(s);
                }
            }

            if(null == bytes)
            {
                return null;
            }

            // Each hash byte becomes two lower-case hex digits, for example 0x0A becomes "0a". A
            // 20-byte SHA1 hash therefore gives 40 characters.
            string strRet = string.Empty;
            var crypt = System.Security.Cryptography.SHA1.Create();
            var hash = crypt.ComputeHash(bytes);
            foreach (var bit in hash)
            {
                strRet += string.Format("{0:x2}", bit);
            }
            return strRet;
        }
    }
}
