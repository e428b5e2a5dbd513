using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Fornece metodos de acesso & manuseamento de documentos de venda
    /// </summary>
    public partial class SalesDocumentProvider
    {
        /// <summary>
        /// Método que permite corrigir o mapa statutory após a adição de novos códigos de iva.
        /// Exemplo: Para correr o mapa corretamente no novo codigo tem que alterar as linhas e cabeçalhos de documentos deixando os códigos de iva correctos.
        /// </summary>
        public void FixDocumentsVat(DateTime initialDate, int documentTypeId, int serieId, int number)
        {
            var dtInitialDate = initialDate;

            if (IniFile.DbType == 1)
            {
                //Mysql
                try
                {
                    string str = "";
                    string condition = "";
                    //Força ter o discount nas linhas sendo o valor = 0
                    condition = "update documentsbodys set discount = '0' where ltrim(rtrim(discount)) = '' or discount is null ";
                    // documentTypeId > 0 selects a single document by type, series and number;
                    // otherwise a wider filter is used. The placeholders are replaced afterwards
                    // and are left unused when their branch is not taken.
                    if (documentTypeId > 0)
                    {
                        //Filtra pelo documentId
                        condition += " and (DocumentTypeId = <<DOCUMENTTYPEID>> and SerieId = <<SERIEID>> and Number = <<NUMBER>>);";
                    }
                    else
                    {
                        condition += ";";
                    }
                    str = condition;

                    str = str.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    str = str.Replace("<<SERIEID>>", serieId.ToString());
                    str = str.Replace("<<NUMBER>>", number.ToString());
                    // <<CURDATE>> appears only in the date branch; the replacement has no effect
                    // when the query filters by document.
                    str = str.Replace("<<CURDATE>>", "'" + dtInitialDate.ToString("yyyy-MM-dd") + "'");
                    _currentDb.ExecuteCommand(str);

                    //Actualiza os valores de discountValue e EntityKeyId
                    str = @"update documentsbodys
									left join documentsHeaders on	
										DocumentsBodys.DocumentTypeid = DocumentsHeaders.DocumentTypeId and
										DocumentsBodys.SerieId = DocumentsHeaders.SerieId and
										DocumentsBodys.Number = DocumentsHeaders.Number
									set
										DocumentsBodys.DiscountValue = ifnull(DocumentsHeaders.DiscountValue,0),
										DocumentsBodys.EntityKeyId = ifnull(DocumentsHeaders.EntityKeyId,DocumentsBodys.EntityKeyId) ";

                    condition = "";
                    if (documentTypeId > 0)
                    {
                        //Filtra pelo documentId
                        condition += " where DocumentsBodys.DocumentTypeId = <<DOCUMENTTYPEID>> and DocumentsBodys.SerieId = <<SERIEID>> and DocumentsBodys.Number = <<NUMBER>>;";
                    }
                    else
                    {
                        condition += ";";
                    }
                    str += condition;
                    str = str.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    str = str.Replace("<<SERIEID>>", serieId.ToString());
                    str = str.Replace("<<NUMBER>>", number.ToString());
                    str = str.Replace("<<CURDATE>>", "'" + dtInitialDate.ToString("yyyy-MM-dd") + "'");
                    _currentDb.ExecuteCommand(str);

                    //Efectua os novos calculos para os Documents Bodys
                    str = @"UPDATE   DocumentsBodys 
                            SET   TotalIncome = (Quantity * RetailPrice) / (1 + ((taxvalue + secondtaxvalue)/ 100)), 
                                  TotalIncome = TotalIncome - round((TotalIncome * (cast(discount as decimal(18,6))) / 100),2), 
                                  TotalTaxes = (Quantity * RetailPrice) - (Quantity * RetailPrice) / (1 + ((taxvalue + secondtaxvalue)/ 100)), 
                                  TotalTaxes = TotalTaxes - (TotalTaxes * (cast(Discount as decimal(18,6)) / 100)), 
                                  TotalDiscounts = (Quantity * RetailPrice) * (cast(discount as decimal(18,6)) / 100), 
                                  TotalDiscounts = ((Quantity * RetailPrice) - TotalDiscounts) * (ifnull(DiscountValue,0) / 100), 
                                  Total = TotalIncome + TotalTaxes ";

                    condition = "";
                    if (documentTypeId > 0)
                    {
                        //Filtra pelo documentId
                        condition += "WHERE  DocumentTypeId = <<DOCUMENTTYPEID>> AND SerieId = <<SERIEID>> AND Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        //Se o document id não são fornecidos filtra por data de criação
                        condition += "WHERE  DATE(creationdate) >= DATE(<<CURDATE>>); ";
                    }
                    str += condition;
                    str = str.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    str = str.Replace("<<SERIEID>>", serieId.ToString());
                    str = str.Replace("<<NUMBER>>", number.ToString());
                    str = str.Replace("<<CURDATE>>", "'"+dtInitialDate.ToString("yyyy-MM-dd")+"'");
                    _currentDb.ExecuteCommand(str);

                    //Efectua os novos calculos para os Documents Headers
                    str = @"update DocumentsHeaders 
                            set TotalIncome = (
                                select sum(totalIncome) from documentsbodys
                                where 
                                       DocumentsBodys.Number = DocumentsHeaders.Number and 
                                       DocumentsBodys.SerieId = DocumentsHeaders.SerieId and 
                                       DocumentsBodys.DocumentTypeId = DocumentsHeaders.DocumentTypeId 
                                ),    
                                TotalTaxes = (
                                select sum(totaltaxes) from documentsbodys
                                where 
                                       DocumentsBodys.Number = DocumentsHeaders.Number and 
                                       DocumentsBodys.SerieId = DocumentsHeaders.SerieId and 
                                       DocumentsBodys.DocumentTypeId = DocumentsHeaders.DocumentTypeId 
                                ), 
                                TotalDiscounts = (
                                   select sum(totaldiscounts) from documentsbodys
                                    where 
                                       DocumentsBodys.Number = DocumentsHeaders.Number and 
                                       DocumentsBodys.SerieId = DocumentsHeaders.SerieId and 
                                       DocumentsBodys.DocumentTypeId = DocumentsHeaders.DocumentTypeId 
                                )
                                ";

                    condition = "";
                    if (documentTypeId > 0)
                    {
                        //Filtra pelo documentId
                        condition += "WHERE  DocumentsHeaders.DocumentTypeId = <<DOCUMENTTYPEID>> AND DocumentsHeaders.SerieId = <<SERIEID>> AND DocumentsHeaders.Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        //Se o document id não são fornecidos filtra por data de criação
                        condition += "WHERE  date(DocumentsHeaders.CreationDate) >= date(<<CURDATE>>); ";
                    }
                    str += condition;
                    str = str.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    str = str.Replace("<<SERIEID>>", serieId.ToString());
                    str = str.Replace("<<NUMBER>>", number.ToString());
                    str = str.Replace("<<CURDATE>>", "'" + dtInitialDate.ToString("yyyy-MM-dd") + "'");
                    _currentDb.ExecuteCommand(str);

                    //Efectua os novos calculos para os Bodys de documentos anulados
                    str = @"update DocBodysCanceled  
                            set  
                                TotalIncome = Round(TotalIncome,6), 
                                TotalTaxes = Round(TotalTaxes,6), 
                                TotalDiscounts = Round(TotalDiscounts,6) ";

                    condition = "";
                    if (documentTypeId > 0)
                    {
                        //Filtra pelo documentId
                        condition += " WHERE  DocBodysCanceled.DocumentTypeId = <<DOCUMENTTYPEID>> AND DocBodysCanceled.SerieId = <<SERIEID>> AND DocBodysCanceled.Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        //Se o document id não são fornecidos filtra por data de criação
                        condition += "      WHERE  date(DocBodysCanceled.CreationDate) >= date(<<CURDATE>>); ";
                    }
                    str += condition;
                    str = str.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    str = str.Replace("<<SERIEID>>", serieId.ToString());
                    str = str.Replace("<<NUMBER>>", number.ToString());
                    str = str.Replace("<<CURDATE>>", "'" + dtInitialDate.ToString("yyyy-MM-dd") + "'");
                    _currentDb.ExecuteCommand(str);

                    //Efectua os novos calculos para os Headers de documentos anulados
                    str = @"update DocHeadersCanceled 
                            set 
                                TotalIncome = Round(TotalIncome,6), 
                                TotalTaxes = Round(TotalTaxes,6), 
                                TotalDiscounts = Round(TotalDiscounts,6) ";

                    condition = "";
                    if (documentTypeId > 0)
                    {
                        //Filtra pelo documentId
                        condition += "WHERE  DocumentTypeId = <<DOCUMENTTYPEID>> AND SerieId = <<SERIEID>> AND Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        //Se o document id não são fornecidos filtra por data de criação
                        condition += "WHERE  date(DocHeadersCanceled.CreationDate) >= date(<<CURDATE>>); ";
                    }
                    str += condition;
                    str = str.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    str = str.Replace("<<SERIEID>>", serieId.ToString());
                    str = str.Replace("<<NUMBER>>", number.ToString());
                    str = str.Replace("<<CURDATE>>", "'" + dtInitialDate.ToString("yyyy-MM-dd") + "'");
                    _currentDb.ExecuteCommand(str);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                //Postgres
                try
                {
                    //Actualiza os valores de DiscountValue, EntityKeyId e Quantity
                    string condition = @"UPDATE documentsbodys
   						                SET 
											quantity = round( quantity, 6 ) + 0.000000,
											DiscountValue = ifnull((
												select DiscountValue from DocumentsHeaders 
												where 
													DocumentsBodys.Number = DocumentsHeaders.Number and 
													DocumentsBodys.DocumentTypeId = DocumentsHeaders.DocumentTypeId and 
													DocumentsBodys.SerieId = DocumentsHeaders.SerieId),0),
											EntityKeyId = (
												select EntityKeyId from DocumentsHeaders 
												where 
													DocumentsBodys.Number = DocumentsHeaders.Number and 
													DocumentsBodys.DocumentTypeId = DocumentsHeaders.DocumentTypeId and 
													DocumentsBodys.SerieId = DocumentsHeaders.SerieId)";

                    string where = " WHERE ";

                    if (documentTypeId > 0)
                    {
                        //Filtra pelo documentId
                        where += "  DocumentTypeId = <<DOCUMENTTYPEID>> AND SerieId = <<SERIEID>> AND Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        //Se o document id não são fornecidos filtra por data de criação
                        where += " date(creationdate) >= date('" + dtInitialDate.ToString("yyy-MM-dd") + "');";
                    }

                    where = where.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    where = where.Replace("<<SERIEID>>", serieId.ToString());
                    where = where.Replace("<<NUMBER>>", number.ToString());

                    _currentDb.ExecuteCommand(condition + where);

                    //Efectua os novos calculos para os Documents Bodys
                    string body_command = @"UPDATE DocumentsBodys
							                   SET TotalIncome =( ((Quantity + 0.000) * (RetailPrice + 0.000000 )) - (((Quantity + 0.000) * (RetailPrice + 0.000000) )*( (CAST ( Discount AS decimal(12,6) ) + 0.000000 )/ 100.000 ) )  ) / ( 1 +( (TaxValue + SecondTaxValue) / 100.000 ) ),
							                       TotalTaxes = ( ( ((Quantity + 0.000) * (RetailPrice + 0.000000 )) - (((Quantity + 0.000) * (RetailPrice + 0.000000) )*( (CAST ( Discount AS decimal(12,6) ) + 0.000000 )/ 100.000 ) )  ) / ( 1 +( (TaxValue + SecondTaxValue) / 100.000 ) ))*( (TaxValue + SecondTaxValue) / 100.000 )
							    				<<WHERE>>

												UPDATE DocumentsBodys
							                       SET Total = round(( TotalIncome + 0.000000 ) +( TotalTaxes + 0.000000 ), 4) + 0.00 
												<<WHERE>>

												UPDATE DocumentsBodys
							                       SET TotalDiscounts = (quantity * retailPrice) * ((cast(discount as decimal(12,6) )/ 100.000))
												<<WHERE>>

												UPDATE DocumentsBodys
							                       SET TotalDiscounts = TotalDiscounts + (Total * (  ( DiscountValue + 0.000 ) / 100.000 ))
												<<WHERE>>";

                    where = " where ";
                    if (documentTypeId > 0)
                    {
                        //Filtra pelo documentId
                        where += "  DocumentTypeId = <<DOCUMENTTYPEID>> AND SerieId = <<SERIEID>> AND Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        //Se o document id não são fornecidos filtra por data de criação
                        where += " date(creationdate) >= date('" + dtInitialDate.ToString("yyy-MM-dd") + "');";
                    }

                    where = where.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    where = where.Replace("<<SERIEID>>", serieId.ToString());
                    where = where.Replace("<<NUMBER>>", number.ToString());
                    // The same WHERE text is put into all four statements, so every step touches
                    // the same rows.
                    body_command = body_command.Replace("<<WHERE>>", where);

                    _currentDb.ExecuteCommand(body_command);

                    //Efectua os novos calculos para os Documents Headers
                    string header_command = @" UPDATE documentsheaders
							                   SET totalincome =( 
							                           SELECT sum( totalincome )
							                             FROM documentsbodys
							                            WHERE number = documentsheaders.Number 
							                                  AND
							                                  serieid = documentsheaders.SerieId 
							                                  AND
							                                  documenttypeid = documentsheaders.DocumentTypeId 
							                       ),
							                       totaltaxes =( 
							                           SELECT sum( totaltaxes )
							                             FROM documentsbodys
							                            WHERE number = documentsheaders.Number 
							                                  AND
							                                  serieid = documentsheaders.SerieId 
							                                  AND
							                                  documenttypeid = documentsheaders.DocumentTypeId 
							                       ),
													totaldiscounts =( 
							                           SELECT sum( totaldiscounts )
							                             FROM documentsbodys
							                            WHERE number = documentsheaders.Number 
							                                  AND
							                                  serieid = documentsheaders.SerieId 
							                                  AND
							                                  documenttypeid = documentsheaders.DocumentTypeId) ";

                    where = " where ";
                    if (documentTypeId > 0)
                    {
                        //Filtra pelo documentId
                        where += "  DocumentTypeId = <<DOCUMENTTYPEID>> AND SerieId = <<SERIEID>> AND Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        //Se o document id não são fornecidos filtra por data de criação
                        where += " date( DocumentsHeaders.creationdate ) >= date('" + dtInitialDate.ToString("yyy-MM-dd") + "'); ";
                    }

                    header_command += where;
                    header_command = header_command.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    header_command = header_command.Replace("<<SERIEID>>", serieId.ToString());
                    header_command = header_command.Replace("<<NUMBER>>", number.ToString());

                    _currentDb.ExecuteCommand(header_command);

                    //Actualiza os valores de DiscountValue, EntityKeyId
                    condition = @"UPDATE docbodysCanceled
					                   SET quantity = round( quantity, 6 ) + 0.000000,
											DiscountValue = ifnull ((
												select DiscountValue from DocHeadersCanceled 
												where 
													docbodysCanceled.Number = DocHeadersCanceled.Number and 
													docbodysCanceled.DocumentTypeId = DocHeadersCanceled.DocumentTypeId and 
													docbodysCanceled.SerieId = DocHeadersCanceled.SerieId),6),
											EntityKeyId = (
												select EntityKeyId from DocHeadersCanceled 
												where 
													docbodysCanceled.Number = DocHeadersCanceled.Number and 
													docbodysCanceled.DocumentTypeId = DocHeadersCanceled.DocumentTypeId and 
													docbodysCanceled.SerieId = DocHeadersCanceled.SerieId)
								<<WHERE>> ";

                    where = " where ";
                    if (documentTypeId > 0)
                    {
                        //Filtra pelo documentId
                        where += "  DocumentTypeId = <<DOCUMENTTYPEID>> AND SerieId = <<SERIEID>> AND Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        //Se o document id não são fornecidos filtra por data de criação
                        where += " date(creationdate) >= date('" + dtInitialDate.ToString("yyy-MM-dd") + "');";
                    }

                    where = where.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    where = where.Replace("<<SERIEID>>", serieId.ToString());
                    where = where.Replace("<<NUMBER>>", number.ToString());
                    _currentDb.ExecuteCommand(condition.Replace("<<WHERE>>", where));
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        #region Certification Program
        /// <summary>
        /// Returns at most limit headers for one type and series. Active, cancelled, manual and
        /// DocumentsHeadersSub headers are all included, with the highest numbers first. Returns an
        /// empty list, never null, when nothing matches.
        /// </summary>
        public List<DocumentHeaderBE> GetHeadersForCheckCertificationProgram(int documentTypeId, int serieId, int limit)
		{
			#region SQL
			string SQL = @"
				select
	                dh.DocumentTypeId,
	                dh.SerieId,
	                dh.Number,
	                dh.CreationDate,
	                dh.OsDate,
	                dh.Total,
	                dh.SignatureHashPT,
	                dh.SignatureStampPT,
	                dt.KeyId as ShortDescription
	                from 
		                (
		                select
			                DocumentTypeId,
			                SerieId,
			                Number,
			                CreationDate,
			                OsDate,
			                Total,
			                SignatureHashPT,
			                SignatureStampPT
			                from documentsheaders
		                union all
		                select
			                DocumentTypeId,
			                SerieId,
			                Number,
			                CreationDate,
			                OsDate,
			                Total,
			                SignatureHashPT,
			                SignatureStampPT
			                from docheaderscanceled
						union all
			                select
				                DocumentTypeId,
				                SerieId,
				                Number,
				                CreationDate,
				                OsDate,
				                Total,
				                SignatureHashPT,
				                SignatureStampPT
				                from docheadersmanual
						union all
		                select
			                DocumentTypeId,
			                SerieId,
			                Number,
			                CreationDate,
			                OsDate,
			                Total,
			                SignatureHashPT,
			                SignatureStampPT
			                from DocumentsHeadersSub
		                ) as dh
	                left join XConfigDocumentsTypes dt on
		                dh.DocumentTypeId = dt.Id
	                where
		                documenttypeid = <<TYPE>> and
		                serieid = <<SERIE>>
	                order by documenttypeid, serieid, number desc
	                limit <<LIMIT>>;";
			#endregion
			SQL = SQL.Replace("<<TYPE>>", documentTypeId.ToString());
			SQL = SQL.Replace("<<SERIE>>", serieId.ToString());
			SQL = SQL.Replace("<<LIMIT>>", limit.ToString());
			DataTable dt = _currentDb.GetDataTable(SQL);
			if (dt != null && dt.Rows.Count > 0)
			{
				List<DocumentHeaderBE> toReturn = new List<DocumentHeaderBE>(dt.Rows.Count);
				DocumentHeaderBE dh = null;
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					dh = new DocumentHeaderBE();
					dh.DocumentTypeId = Convert.ToInt32(dt.Rows[i]["DocumentTypeId"].ToString());
					dh.SerieId = Convert.ToInt32(dt.Rows[i]["SerieId"].ToString());
					dh.Number = Convert.ToInt32(dt.Rows[i]["Number"].ToString());
					dh.CreationDate = Convert.ToDateTime(dt.Rows[i]["CreationDate"].ToString());
					dh.OsDate = Convert.ToDateTime(dt.Rows[i]["OsDate"].ToString());
					dh.Total = StringUtils.StringToDecimal(dt.Rows[i]["Total"].ToString());
					dh.SignatureHashPT = dt.Rows[i]["SignatureHashPT"].ToString();
					dh.SignatureStampPT = dt.Rows[i]["SignatureStampPT"].ToString();
					dh.DocumentKeyId = dt.Rows[i]["ShortDescription"].ToString();
					toReturn.Add(dh);
				}
				return toReturn;
			}
			else
			{
				return new List<DocumentHeaderBE>();
			}
		}
        #endregion Certification Program

        /// <summary>
        /// Retorna Data de criação da fatura anterior e da próxima
        /// </summary>
        /// <param name="document"></param>
        public void GetLastAndNextCreateDates(ItemTransactionDocument document, out DateTime previousDate, out DateTime nextDate)
        {
            // MinValue and MaxValue mean "no neighbour", so a range check against them always
            // passes on that side. Document number 1 therefore always keeps MinValue.
            previousDate = DateTime.MinValue;
            nextDate = DateTime.MaxValue;

            DbParameter[] p = new DbParameter[3];
            p[0] = _currentDb.CreateParameter("@p_documentTypeId", document.Type);
            p[1] = _currentDb.CreateParameter("@p_serieId", document.Series);
            p[2] = _currentDb.CreateParameter("@p_number", document.Number);

            string SQL = "Select Number, CreationDate from DocumentsHeaders " +
                         "where DocumentTypeId=@p_documentTypeId and SerieId=@p_serieId and (number=@p_number-1 or number=@p_number+1) " +
                         "order by id;";

            DataTable dt = _currentDb.GetDataTable(SQL, p);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    int number = Convert.ToInt32(dt.Rows[i]["Number"].ToString());
                    var createDate = Convert.ToDateTime(dt.Rows[i]["CreationDate"].ToString());

                    if (number == (document.Number - 1))
                    {
                        // .Date drops the time of day, so comparisons with these dates work on
                        // whole days.
                        previousDate = createDate.Date;
                    }
                    else if (number == (document.Number + 1))
                    {
                        nextDate = createDate.Date;
                    }
                }
            }
        }

        /// <summary>
        /// Remover o registo das contas corrente para a transação solicitada
        /// </summary>
        /// <param name="currentDocument"></param>
        public void DeleteLedger(Guid currentDocument)
        {
            try
            {
                BusinessAccountLedgerProvider _accountsLedgerProvider = new BusinessAccountLedgerProvider();
                _accountsLedgerProvider.DeleteByDocumentGuid(currentDocument);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// True when net sales in the current calendar quarter exceed StartupLimit. Credit notes
        /// (NC) are subtracted, so FT 1000 plus NC 200 counts as 800.
        /// </summary>
        public bool StartUpQuarterLimitPassed()
        {
            DbParameter[] p = new DbParameter[1];
            p[0] = _currentDb.CreateParameter("@p_limit", StartupLimit);

            string SQL = @"SELECT 
                            SUM(CASE
                                WHEN InvoiceType = 'NC' THEN - TotalNetAmount
                                ELSE TotalNetAmount
                            END) as Total,
                            YEAR(CreationDate) as Year,
                            QUARTER(CreationDate) as Quarter
    
                        FROM
                            documentsheaders
                        WHERE
                            InvoiceType IN ('FT' , 'FR', 'FS', 'NC', 'ND') AND 
                            YEAR(CreationDate) = YEAR(CurDate()) AND
                            QUARTER(CreationDate) = QUARTER(CurDate())
                        Group by Year, Quarter
                        Having Total>@p_limit;";

            DataTable dt = _currentDb.GetDataTable(SQL,  p);

            return dt.Rows.Count>0;
        }

        /// <summary>
        /// The yearly limit is four times the quarterly StartupLimit. With no year filter, a single
        /// row means any year in the table is over, not only the current one.
        /// </summary>
        public bool StartUpYearLimitPassed()
        {
            DbParameter[] p = new DbParameter[1];
            p[0] = _currentDb.CreateParameter("@p_limit", StartupLimit * 4);

            string SQL = @"SELECT 
                            SUM(CASE
                                WHEN InvoiceType = 'NC' THEN - TotalNetAmount
                                ELSE TotalNetAmount
                            END) as Total,
                            YEAR(CreationDate) as Year
    
                        FROM
                            documentsheaders
                        WHERE
                            InvoiceType IN ('FT' , 'FR', 'FS', 'NC', 'ND')
                        Group by Year
                        Having Total>@p_limit;";

            DataTable dt = _currentDb.GetDataTable(SQL, p);

            return dt.Rows.Count > 0;
        }

        /// <summary>
        /// Net sales, with NC subtracted, for the calendar quarter that contains createDate.
        /// </summary>
        public decimal GetCurrentStartupSales(DateTime createDate)
        {
            string SQL = @"SELECT 
                            SUM(CASE
                                WHEN InvoiceType = 'NC' THEN - TotalNetAmount
                                ELSE TotalNetAmount
                            END) as Total
                        FROM
                            documentsheaders
                        WHERE
                            InvoiceType IN ('FT' , 'FR', 'FS', 'NC', 'ND') AND
                            YEAR(CreationDate) = YEAR(@p_createDate) AND
                            QUARTER(CreationDate) = QUARTER(@p_createDate);";

            DbParameter[] p = new DbParameter[1];
            p[0] = _currentDb.CreateParameter("@p_createDate", createDate);

            object total = _currentDb.ExecuteScalarCommand(SQL, p);

            decimal returnValue = 0;

            // SUM over no matching rows returns DBNull, so a quarter with no sales returns 0.
            if (total is DBNull)
                returnValue = 0;
            else if (total == null)
                returnValue = 0;
            else
                returnValue = StringUtils.StringToDecimal(total);

            return returnValue;
        }
    }
}
