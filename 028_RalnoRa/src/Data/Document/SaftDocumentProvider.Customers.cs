/*
 * Collects the distinct customers and other parties that appear in documents created within a date
 * range, for a SAF-T export. GetAllEntitiesInDocuments builds one SQL text that unions five header
 * tables (documentsheaders, docheaderscanceled, docheadersmanual, documentsheaderssub and
 * receiptsheaders). It picks a MySQL or SQLite dialect from IniFile.DbType. Next it fills in a
 * document-type filter and a series certification-number condition chosen from its flags. It then
 * runs the query through Db.CurrentDatabase.GetDataReader and maps each row to one Entity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;
using MySql.Data.MySqlClient;
using Npgsql;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Document
{
	public partial class SaftDocumentProvider
	{
		#region Methods

		/// <summary>
		/// Devolve Uma Lista Com todas as Entidades Envolvidas no Periodo Selecionado
		/// </summary>
        /// <see cref="RalnoRa.Entities.Entity"/>
		public List<Entity> GetAllEntitiesInDocuments(DateTime StartDate, DateTime EndDate, bool isOnlyMovementOfGoods, bool isSimplifiedSAFT, string certificationNumber, SaftPTVersion saftVersion)
		{
			// Declared outside the try so the catch block can still reach and close the reader. It
			// stays null if the failure happens before GetDataReader returns, for example while
			// the SQL text is being built or inside GetDataReader itself.
			DbDataReader DB_Reader = null;
			// Any failure, whether while building the query, running it or reading rows, is logged
			// and rethrown. Callers can therefore tell "no parties" apart from
			// an error.
			try
			{
				// Each inner SELECT builds a party key as VAT, key id and address id joined by
				// dots, with a null VAT turned into an empty string. For example, VAT "123", key 5
				// and address 2 give "123.5.2", and a null VAT gives ".5.2". Receipt rows always
				// use '0' as the address part, so they give "123.5.0". Both ends of the date range
				// are inclusive, and only the day counts, because each bound is formatted as
				// year-month-day and wrapped in date(). Any time of day in StartDate or EndDate is
				// ignored. EntityType is 1 for GTF, GRF, GAF, GCF, GDF and NGT, and 0 otherwise.
				// UNION ALL keeps repeats, and the outer DISTINCT and GROUP BY then fold them.
				// Because the grouping is on CustomerID and EntityType, one party can come back
				// twice, once per type.
				String SQL_SEL =
				" SELECT Distinct(UPPER(CustomerID)) as CustomerID," +
				"        EntityKeyId," +
				"        EntityAddress," +
				"        EntityVat," +
				"        EntityDescription," +
				"        EntityPostalCode," +
				"        EntityState," +
				"        EntityCity," +
				"        EntityCountry," +
				"        InvoiceType," +
				"        EntityType " +
				"   FROM (" +
				"      SELECT concat( ifnull(EntityVat,''), '.', EntityKeyId, '.', EntityAddressId ) AS CustomerID, " +
				"					 Id," +
				"                     DocumentTypeId," +
				"                     SerieId," +
				"                     EntityKeyId," +
				"                     trim( EntityVat ) AS EntityVat," +
				"                     EntityDescription," +
				"                     EntityAddress," +
				"                     EntityPostalCode," +
				"                     EntityState," +
				"                     EntityCity," +
				"                     EntityCountry," +
				"                     InvoiceType," +
				"                     CASE" +
				"                       WHEN InvoiceType = 'GTF' " +
				"                      OR " +
				"                     InvoiceType = 'GRF' " +
				"                      OR " +
				"                     InvoiceType = 'GAF' " +
				"                      OR " +
				"                     InvoiceType = 'GCF' " +
				"                      OR " +
				"                     InvoiceType = 'GDF' " +
				"                      OR " +
				"                     InvoiceType = 'NGT' THEN 1 " +
				"                      ELSE 0" +
				"                     END AS Entitytype" +
				"                FROM documentsheaders" +
				"               WHERE date( documentsheaders.creationdate ) >= date( '" + StartDate.ToString("yyyy-MM-dd") + "' )" +
				"                     AND" +
				"                     date( documentsheaders.creationdate ) <= date( '" + EndDate.ToString("yyyy-MM-dd") + "' )" +
				"     UNION ALL" +
				"     SELECT concat( ifnull(EntityVat,''), '.', EntityKeyId, '.', EntityAddressId ) AS CustomerID, " +
				"					 Id," +
				"                     DocumentTypeId," +
				"                     SerieId," +
				"                     EntityKeyId," +
				"                     trim( EntityVat ) AS EntityVat," +
				"                     EntityDescription," +
				"                     EntityAddress," +
				"                     EntityPostalCode," +
				"                     EntityState," +
				"                     EntityCity," +
				"                     EntityCountry," +
				"                     InvoiceType," +
				"                     CASE" +
				"                       WHEN InvoiceType = 'GTF' " +
				"                      OR " +
				"                     InvoiceType = 'GRF' " +
				"                      OR " +
				"                     InvoiceType = 'GAF' " +
				"                      OR " +
				"                     InvoiceType = 'GCF' " +
				"                      OR " +
				"                     InvoiceType = 'GDF' " +
				"                      OR " +
				"                     InvoiceType = 'NGT' THEN 1 " +
				"                      ELSE 0" +
				"                     END AS Entitytype" +
				"                FROM docheaderscanceled" +
				"               WHERE date( docheaderscanceled.creationdate ) >= date( '" + StartDate.ToString("yyyy-MM-dd") + "' )" +
				"                     AND" +
				"                     date( docheaderscanceled.creationdate ) <= date( '" + EndDate.ToString("yyyy-MM-dd") + "' )" +
				"     UNION ALL" +
				"     SELECT concat( ifnull(EntityVat,''), '.', EntityKeyId, '.', EntityAddressId ) AS CustomerID, " +
				"					 Id," +
				"                     DocumentTypeId," +
				"                     SerieId," +
				"                     EntityKeyId," +
				"                     trim( EntityVat ) AS EntityVat," +
				"                     EntityDescription," +
				"                     EntityAddress," +
				"                     EntityPostalCode," +
				"                     EntityState," +
				"                     EntityCity," +
				"                     EntityCountry," +
				"                     InvoiceType," +
				"                     CASE" +
				"                       WHEN InvoiceType = 'GTF' " +
				"                      OR " +
				"                     InvoiceType = 'GRF' " +
				"                      OR " +
				"                     InvoiceType = 'GAF' " +
				"                      OR " +
				"                     InvoiceType = 'GCF' " +
				"                      OR " +
				"                     InvoiceType = 'GDF' " +
				"                      OR " +
				"                     InvoiceType = 'NGT' THEN 1 " +
				"                      ELSE 0" +
				"                     END AS Entitytype" +
				"                FROM docheadersmanual" +
				"               WHERE date( docheadersmanual.creationdate ) >= date( '" + StartDate.ToString("yyyy-MM-dd") + "' )" +
				"                     AND" +
				"                     date( docheadersmanual.creationdate ) <= date( '" + EndDate.ToString("yyyy-MM-dd") + "' )" +
				"     UNION ALL" +
				"     SELECT concat( ifnull(EntityVat,''), '.', EntityKeyId, '.', EntityAddressId ) AS CustomerID, " +
				"					 Id," +
				"                     DocumentTypeId," +
				"                     SerieId," +
				"                     EntityKeyId," +
				"                     trim( EntityVat ) AS EntityVat," +
				"                     EntityDescription," +
				"                     EntityAddress," +
				"                     EntityPostalCode," +
				"                     EntityState," +
				"                     EntityCity," +
				"                     EntityCountry," +
				"                     InvoiceType," +
				"                     CASE" +
				"                       WHEN InvoiceType = 'GTF' " +
				"                      OR " +
				"                     InvoiceType = 'GRF' " +
				"                      OR " +
				"                     InvoiceType = 'GAF' " +
				"                      OR " +
				"                     InvoiceType = 'GCF' " +
				"                      OR " +
				"                     InvoiceType = 'GDF' " +
				"                      OR " +
				"                     InvoiceType = 'NGT' THEN 1 " +
				"                      ELSE 0" +
				"                     END AS Entitytype" +
				"                FROM documentsheaderssub" +
				"               WHERE date( documentsheaderssub.creationdate ) >= date( '" + StartDate.ToString("yyyy-MM-dd") + "' )" +
				"                     AND" +
				"                     date( documentsheaderssub.creationdate ) <= date( '" + EndDate.ToString("yyyy-MM-dd") + "' )" +
				"     UNION ALL" +
				"     SELECT " +
				" 		concat( ifnull(EntityVat,''), '.', EntityKeyId, '.', '0' ) AS CustomerID, " +
				"					 receiptsheaders.Id as Id," +
				"                     DocumentTypeId," +
				"                     SerieId," +
				"                     EntityKeyId," +
				"                     trim( EntityVat ) AS EntityVat," +
				"                     EntityDescription," +
				"                     EntityAddress," +
				"                     EntityPostalCode," +
				"                     EntityState," +
				"                     EntityCity," +
				"                     Entities.Country AS EntityCountry," +
				"                     xconfigdocumentstypes.InvoiceType as InvoiceType," +
				"                     CASE " +
 				"                          WHEN xconfigdocumentstypes.InvoiceType = 'GTF' " +
				"                     OR " +
				"                    xconfigdocumentstypes.InvoiceType = 'GRF' " +
				"                     OR " +
				"                    xconfigdocumentstypes.InvoiceType = 'GAF' " +
				"                     OR " +
				"                    xconfigdocumentstypes.InvoiceType = 'GCF' " +
				"                     OR " +
				"                    xconfigdocumentstypes.InvoiceType = 'GDF' " +
				"                    OR " +
				"                    xconfigdocumentstypes.InvoiceType = 'NGT' THEN 1 " +
				"                          ELSE 0" +
				"                     END AS Entitytype" +
				"                FROM receiptsheaders" +
				"                     LEFT JOIN Entities" +
				"                            ON Entities.KeyId = receiptsheaders.EntityKeyId" +
				"                     left join" +
				"               xconfigdocumentstypes ON xconfigdocumentstypes.Id = DocumentTypeId" +
				"               WHERE date( receiptsheaders.creationdate ) >= date( '" + StartDate.ToString("yyyy-MM-dd") + "' )" +
				"                     AND" +
				"                     date( receiptsheaders.creationdate ) <= date( '" + EndDate.ToString("yyyy-MM-dd") + "' ) " +
				" )  " +
				" AS customerView " +
				"    left join " +
				" xconfigdocumentsseries ON xconfigdocumentsseries.Id = SerieId" +
				" <<WHERE>> " +
				" <<CERTIFICATIONNUMBER>> " +
				" group by customerView.CustomerID, EntityType;";

					// This replaces the whole MySQL text, not just part of it, so a column or
					// table change must be made in both strings. The SQLite text joins with
					// "||" instead of concat. Its inner SELECTs carry no Id column. Both texts
					// keep the <<WHERE>> and <<CERTIFICATIONNUMBER>> markers for the later Replace
					// calls.
					if (IniFile.DbType == DbTypes.SQLITE)
					{
		                                // Every branch must yield the columns the reader below
		                                // asks for by name: CustomerID, EntityKeyId, EntityVat,
		                                // EntityDescription, EntityAddress, EntityPostalCode,
		                                // EntityState, EntityCity, EntityCountry and EntityType.
		                                // GetOrdinal throws if one is missing, and the catch then
		                                // logs and rethrows the error.
		                                SQL_SEL =
		                                " SELECT distinct(UPPER(CustomerView.CustomerID)) as CustomerID," +
		                                "        CustomerView.EntityKeyId," +
		                                "        CustomerView.EntityVat," +
		                                "        CustomerView.EntityDescription," +
		                                "        CustomerView.EntityAddress," +
		                                "        CustomerView.EntityPostalCode," +
		                                "        CustomerView.EntityState," +
		                                "        CustomerView.EntityCity," +
		                                "        CustomerView.EntityCountry," +
		                                "        CustomerView.InvoiceType," +
		                                "        CustomerView.EntityType " +
		                                "   FROM (" +
		                                "      SELECT (ifnull(EntityVat,'') || '.' || EntityKeyId || '.' || EntityAddressId)  AS CustomerID," +
		                                "                     DocumentTypeId," +
		                                "                     SerieId," +
		                                "                     EntityKeyId," +
		                                "                     trim( EntityVat ) AS EntityVat," +
		                                "                     EntityDescription," +
		                                "                     EntityAddress," +
		                                "                     EntityPostalCode," +
		                                "                     EntityState," +
		                                "                     EntityCity," +
		                                "                     EntityCountry," +
		                                "                     InvoiceType," +
		                                "                     CASE" +
		                                "                       WHEN InvoiceType = 'GTF' " +
		                                "                      OR " +
		                                "                     InvoiceType = 'GRF' " +
		                                "                      OR " +
		                                "                     InvoiceType = 'GAF' " +
		                                "                      OR " +
		                                "                     InvoiceType = 'GCF' " +
		                                "                      OR " +
		                                "                     InvoiceType = 'GDF'" +
		                                "                      OR " +
		                                "                     InvoiceType = 'NGT' THEN 1 " +
		                                "                      ELSE 0" +
		                                "                     END AS Entitytype" +
		                                "                FROM documentsheaders" +
		                                "               WHERE date( documentsheaders.creationdate ) >= date( '" + StartDate.ToString("yyyy-MM-dd") + "' )" +
		                                "                 AND" +
		                                "                     date( documentsheaders.creationdate ) <= date( '" + EndDate.ToString("yyyy-MM-dd") + "' )" +
		                                "       UNION ALL" +
		                                "      SELECT (ifnull(EntityVat,'') || '.' || EntityKeyId || '.' || EntityAddressId)  AS CustomerID," +
		                                "                     DocumentTypeId," +
		                                "                     SerieId," +
		                                "                     EntityKeyId," +
		                                "                     trim( EntityVat ) AS EntityVat," +
		                                "                     EntityDescription," +
		                                "                     EntityAddress," +
		                                "                     EntityPostalCode," +
		                                "                     EntityState," +
		                                "                     EntityCity," +
		                                "                     EntityCountry," +
		                                "                     InvoiceType," +
		                                "                     CASE" +
		                                "                       WHEN InvoiceType = 'GTF' " +
		                                "                      OR " +
		                                "                     InvoiceType = 'GRF' " +
		                                "                      OR " +
		                                "                     InvoiceType = 'GAF' " +
		                                "                      OR " +
		                                "                     InvoiceType = 'GCF' " +
		                                "                      OR " +
		                                "                     InvoiceType = 'GDF'" +
		                                "                      OR " +
		                                "                     InvoiceType = 'NGT' THEN 1 " +
		                                "                      ELSE 0" +
		                                "                     END AS Entitytype" +
		                                "                FROM docheaderscanceled" +
		                                "               WHERE date( docheaderscanceled.creationdate ) >= date( '" + StartDate.ToString("yyyy-MM-dd") + "' )" +
		                                "                 AND" +
		                                "                     date( docheaderscanceled.creationdate ) <= date( '" + EndDate.ToString("yyyy-MM-dd") + "' )" +
		                                "       UNION ALL" +
		                                "      SELECT (ifnull(EntityVat,'') || '.' || EntityKeyId || '.' || EntityAddressId)  AS CustomerID," +
		                                "                     DocumentTypeId," +
		                                "                     SerieId," +
		                                "                     EntityKeyId," +
		                                "                     trim( EntityVat ) AS EntityVat," +
		                                "                     EntityDescription," +
		                                "                     EntityAddress," +
		                                "                     EntityPostalCode," +
		                                "                     EntityState," +
		                                "                     EntityCity," +
		                                "                     EntityCountry," +
		                                "                     InvoiceType," +
		                                "                     CASE" +
		                                "                       WHEN InvoiceType = 'GTF' " +
		                                "                      OR " +
		                                "                     InvoiceType = 'GRF' " +
		                                "                      OR " +
		                                "                     InvoiceType = 'GAF' " +
		                                "                      OR " +
		                                "                     InvoiceType = 'GCF' " +
		                                "                      OR " +
		                                "                     InvoiceType = 'GDF'" +
		                                "                      OR " +
		                                "                     InvoiceType = 'NGT' THEN 1 " +
		                                "                      ELSE 0" +
		                                "                     END AS Entitytype" +
		                                "                FROM docheadersmanual" +
		                                "               WHERE date( docheadersmanual.creationdate ) >= date( '" + StartDate.ToString("yyyy-MM-dd") + "' )" +
		                                "                 AND" +
		                                "                     date( docheadersmanual.creationdate ) <= date( '" + EndDate.ToString("yyyy-MM-dd") + "' )" +
		                                "       UNION ALL" +
		                                "      SELECT (ifnull(EntityVat,'') || '.' || EntityKeyId || '.' || EntityAddressId)  AS CustomerID," +
		                                "                     DocumentTypeId," +
		                                "                     SerieId," +
		                                "                     EntityKeyId," +
		                                "                     trim( EntityVat ) AS EntityVat," +
		                                "                     EntityDescription," +
		                                "                     EntityAddress," +
		                                "                     EntityPostalCode," +
		                                "                     EntityState," +
		                                "                     EntityCity," +
		                                "                     EntityCountry," +
		                                "                     InvoiceType," +
		                                "                     CASE" +
		                                "                       WHEN InvoiceType = 'GTF' " +
		                                "                      OR " +
		                                "                     InvoiceType = 'GRF' " +
		                                "                      OR " +
		                                "                     InvoiceType = 'GAF' " +
		                                "                      OR " +
		                                "                     InvoiceType = 'GCF' " +
		                                "                      OR " +
		                                "                     InvoiceType = 'GDF'" +
		                                "                      OR " +
		                                "                     InvoiceType = 'NGT' THEN 1 " +
		                                "                      ELSE 0" +
		                                "                     END AS Entitytype" +
		                                "                FROM documentsheaderssub" +
		                                "               WHERE date( documentsheaderssub.creationdate ) >= date( '" + StartDate.ToString("yyyy-MM-dd") + "' )" +
		                                "                 AND" +
		                                "                     date( documentsheaderssub.creationdate ) <= date( '" + EndDate.ToString("yyyy-MM-dd") + "' )" +
		                                "       UNION ALL" +
		                                "      SELECT (ifnull(EntityVat,'') || '.' || EntityKeyId || '.' || '0')  AS CustomerID," +
		                                "                     DocumentTypeId," +
		                                "                     SerieId," +
		                                "                     EntityKeyId," +
		                                "                     trim( EntityVat ) AS EntityVat," +
		                                "                     EntityDescription," +
		                                "                     EntityAddress," +
		                                "                     EntityPostalCode," +
		                                "                     EntityState," +
		                                "                     EntityCity," +
		                                "                     Entities.Country AS EntityCountry," +
		                                "                     xconfigdocumentstypes.InvoiceType as InvoiceType," +
		                                "                     CASE " +
		                                "                          WHEN xconfigdocumentstypes.InvoiceType = 'GTF' " +
		                                "                     OR " +
		                                "                    xconfigdocumentstypes.InvoiceType = 'GRF' " +
		                                "                     OR " +
		                                "                    xconfigdocumentstypes.InvoiceType = 'GAF' " +
		                                "                     OR " +
		                                "                    xconfigdocumentstypes.InvoiceType = 'GCF' " +
		                                "                     OR " +
		                                "                    xconfigdocumentstypes.InvoiceType = 'GDF' THEN 1 " +
		                                "                          ELSE 0" +
		                                "                     END AS Entitytype" +
		                                "                FROM receiptsheaders" +
		                                "                     LEFT JOIN Entities" +
		                                "                            ON Entities.KeyId = receiptsheaders.EntityKeyId" +
		                                "                     left join" +
		                                "               xconfigdocumentstypes ON xconfigdocumentstypes.Id = DocumentTypeId" +
		                                "               WHERE date( receiptsheaders.creationdate ) >= date( '" + StartDate.ToString("yyyy-MM-dd") + "' )" +
		                                "                 AND" +
		                                "                     date( receiptsheaders.creationdate ) <= date( '" + EndDate.ToString("yyyy-MM-dd") + "' ) " +
		                                "   )  " +
		                                " AS CustomerView " +
		                                "    left join " +
		                                " xconfigdocumentsseries ON xconfigdocumentsseries.Id = SerieId" +
		                                " <<WHERE>> " +
		                                " <<CERTIFICATIONNUMBER>> " +
		                                " group by CustomerID, EntityType;";
					}

					// The certification number is spliced straight into the SQL text, so only its
					// digits are kept; a null number becomes an empty string. For example "12/AT"
					// becomes "12". If it has no digits at all, it is compared with ''.
					string safeCertificationNumber = new string((certificationNumber ?? "").Where(char.IsDigit).ToArray());
					// An empty result would leave the SQL ending in "CertificationNumber = " with
					// nothing after it, which is a syntax error. The quoted empty literal keeps
					// the statement valid. It then matches only series whose certification number
					// compares equal to ''.
					if (safeCertificationNumber.Length == 0)
						safeCertificationNumber = "''";

					// The flags are checked in order. If both isOnlyMovementOfGoods and
					// isSimplifiedSAFT are true, the movement-of-goods filter wins and
					// isSimplifiedSAFT is ignored.
					if (isOnlyMovementOfGoods)
					{
						// Keeps only transport and movement types: GR, GT, GA, GC, GD, GAF, GDF
						// and NGT. The filter sits in the outer query, so it tests the InvoiceType
						// column of the unioned rows. For receipts, that column comes from the
						// xconfigdocumentstypes join.
						SQL_SEL = SQL_SEL.Replace("<<WHERE>>", " WHERE (invoiceType = 'GR' OR invoicetype = 'GT' OR invoicetype = 'GA' OR invoicetype = 'GC' OR invoicetype = 'GD'  OR invoicetype = 'GAF' OR invoicetype = 'GDF' OR invoicetype = 'NGT')");
						// The text starts with "and", so it extends the WHERE added just above.
						// For a certification number "12", the result reads "WHERE (...) and
						// xconfigdocumentsseries.CertificationNumber = 12". Because this compares
						// a column of the LEFT JOINed series table, any row with no matching
						// series gets NULL there and is dropped.
						SQL_SEL = SQL_SEL.Replace("<<CERTIFICATIONNUMBER>>", " and xconfigdocumentsseries.CertificationNumber = " + safeCertificationNumber);
					}
					else if (isSimplifiedSAFT)
					{
						// The simplified export takes only FT, VD, NC, ND, FS, FR, DC and RE. It
						// leaves out FC and every movement-of-goods type.
						SQL_SEL = SQL_SEL.Replace("<<WHERE>>", " WHERE (InvoiceType = 'FT' or InvoiceType = 'VD' or InvoiceType = 'NC' or InvoiceType = 'ND' or InvoiceType = 'FS' or InvoiceType = 'FR'  or InvoiceType = 'DC' or InvoiceType = 'RE')");
						// This is the same series condition as in the other two branches. Only the
						// type list above differs between branches.
						SQL_SEL = SQL_SEL.Replace("<<CERTIFICATIONNUMBER>>", " AND xconfigdocumentsseries.CertificationNumber = " + safeCertificationNumber);
					}
					else
					{
					    // The full export takes every simplified type, plus FC and all
					    // movement-of-goods types. NE, ORC and FPF are added only when saftVersion
					    // equals SaftPTVersion.Version_1_04, and any other version gets an empty
					    // string there. With Version_1_04 the clause ends "... or invoicetype =
					    // 'NGT'  or invoicetype = 'NE' or invoicetype = 'ORC' or invoicetype =
					    // 'FPF' )".
					    SQL_SEL = SQL_SEL.Replace("<<WHERE>>", " WHERE (InvoiceType = 'FT' or InvoiceType = 'VD' or InvoiceType = 'NC' or InvoiceType = 'ND' or InvoiceType = 'FS' or InvoiceType = 'FR'  or InvoiceType = 'DC' or invoicetype = 'FC' or InvoiceType = 'RE' or  invoiceType = 'GR' OR invoicetype = 'GT' OR invoicetype = 'GA' OR invoicetype = 'GC' OR invoicetype = 'GD' OR invoicetype = 'GAF' OR invoicetype = 'GDF' OR invoicetype = 'NGT' " + ((saftVersion != SaftPTVersion.Version_1_04 ) ? "" : " or invoicetype = 'NE' or invoicetype = 'ORC' or invoicetype = 'FPF' ") + ")");
					    // All three branches replace both markers. Any new branch must do the
					    // same, or the literal marker text stays in the SQL and the statement
					    // fails to parse.
					    SQL_SEL = SQL_SEL.Replace("<<CERTIFICATIONNUMBER>>", " AND xconfigdocumentsseries.CertificationNumber = " + safeCertificationNumber);
					}

				// This list is only returned when reading succeeds; the catch block rethrows
				// the error.
				List<Entity> EntityItems = new List<Entity>();
				// Assigning inside the using keeps the DB_Reader variable set for the catch block.
				// The using disposes the reader when the block ends, on both the normal path and
				// an exception.
				using (DB_Reader = Db.CurrentDatabase.GetDataReader(SQL_SEL))
				{
					// A null reader or an empty result gives an empty list, not an exception.
					// Callers cannot tell "no documents in range" apart from a provider that
					// returned no reader.
					if (DB_Reader != null && DB_Reader.HasRows)
					{
						// Each row becomes one Entity, in the order the database returns them. The
						// SQL has no ORDER BY, so that order is not fixed.
						while (DB_Reader.Read())
						{
							// A new Entity per row. Any property whose column is NULL is left at
							// whatever the Entity constructor sets.
							Entity Entity = new Entity();
							// Ordinals are looked up by column name on every row, not cached
							// before the loop. Renaming an alias in either SQL text therefore
							// breaks this lookup on the first row read.
							int IndexEntityID = DB_Reader.GetOrdinal("CustomerID");
							if (!DB_Reader.IsDBNull(IndexEntityID))
                            {
                                // The value is the upper-cased dotted key from the query, for
                                // example "123.5.2". It holds apart parties that share a VAT
                                // number but differ in key or address.
                                Entity.EntityID = DB_Reader.GetString(IndexEntityID);
                            }
                            // EntityKeyId is read by name from the outer SELECT of both SQL texts.
                            int IndexEntityKeyId = DB_Reader.GetOrdinal("EntityKeyId");
                            // Like the other columns, a NULL here leaves the Entity property
                            // untouched instead of writing an empty value.
                            if (!DB_Reader.IsDBNull(IndexEntityKeyId))
                            {
                                // The key id is read as a string and stored in KeyId. Its numeric
                                // form is also part of EntityID above.
                                Entity.KeyId = DB_Reader.GetString(IndexEntityKeyId);
                            }
                            // EntityVat has already been trimmed by the SQL, so surrounding spaces
                            // never reach Vat.
                            int IndexEntityVat = DB_Reader.GetOrdinal("EntityVat");
							// A NULL VAT skips this assignment. By contrast, the CustomerID above
							// replaces a NULL VAT with an empty segment.
							if (!DB_Reader.IsDBNull(IndexEntityVat))
                            {
                                // Unlike EntityID, the VAT is not upper-cased, so Vat keeps the
                                // letter case stored in the header tables.
                                Entity.Vat = DB_Reader.GetString(IndexEntityVat);
                            }
                            // The party name comes from the EntityDescription column.
                            int IndexEntityName = DB_Reader.GetOrdinal("EntityDescription");
							// A NULL description leaves Name unset.
							if (!DB_Reader.IsDBNull(IndexEntityName))
                            {
                                // Name takes the description copied onto the document header, not
                                // a value from the Entities table.
                                Entity.Name = DB_Reader.GetString(IndexEntityName);
                            }
                            // The address text comes from the document header. Receipt rows also
                            // take it from their own header.
                            int IndexEntityAddress = DB_Reader.GetOrdinal("EntityAddress");
							// A NULL address leaves Address unset.
							if (!DB_Reader.IsDBNull(IndexEntityAddress))
						    {
                                // Only the stored text is copied. The address id used in EntityID
                                // is not kept as a separate property.
                                Entity.Address = DB_Reader.GetString(IndexEntityAddress);
                            }
							// Postal code is read the same way as the other text columns.
							int IndexEntityPostalCode = DB_Reader.GetOrdinal("EntityPostalCode");
							// A NULL postal code leaves PostalCode unset.
							if (!DB_Reader.IsDBNull(IndexEntityPostalCode))
                            {
                                // The value is copied as stored, with no trimming or formatting.
                                Entity.PostalCode = DB_Reader.GetString(IndexEntityPostalCode);
                            }
                            // EntityState comes from the header row like the other address
                            // columns.
                            int IndexEntityState = DB_Reader.GetOrdinal("EntityState");
							// A NULL state leaves State unset.
							if (!DB_Reader.IsDBNull(IndexEntityState))
                            {
                                // The value is copied as stored.
                                Entity.State = DB_Reader.GetString(IndexEntityState);
                            }
                            // The city is taken from the header row.
                            int IndexEntityCity = DB_Reader.GetOrdinal("EntityCity");
							// A NULL city leaves City unset.
							if (!DB_Reader.IsDBNull(IndexEntityCity))
                            {
                                // The value is copied as stored.
                                Entity.City = DB_Reader.GetString(IndexEntityCity);
                            }
                            // For document headers the country comes from the header itself. For
                            // receipts it comes from Entities.Country through a LEFT JOIN.
                            int IndexEntityCountry = DB_Reader.GetOrdinal("EntityCountry");
							// When a receipt's EntityKeyId has no match in Entities, the joined
							// country is NULL and this check skips it.
							if (!DB_Reader.IsDBNull(IndexEntityCountry))
                            {
                                // The value is copied as stored.
                                Entity.Country = DB_Reader.GetString(IndexEntityCountry);
                            }
                            // The inner SELECTs alias this column as "Entitytype", and it is asked
                            // for here as "EntityType".
                            int IndexEntityType = DB_Reader.GetOrdinal("EntityType");
							// The CASE always has an ELSE 0, so this value is never NULL in either
							// SQL text. The check only guards against query changes.
							if (!DB_Reader.IsDBNull(IndexEntityType))
                            {
                                // The value is 1 for the transport types listed in the CASE and 0
                                // for every other document type.
                                Entity.EntityType = DB_Reader.GetInt32(IndexEntityType);
                            }

                            // The same party can be added twice, once with EntityType 0 and once
                            // with 1, because the query groups on both columns.
                            EntityItems.Add(Entity);
						}
					}
				}

				// The returned list may be empty, but it is never null.
				return EntityItems;
			}
			catch (Exception Ex)
			{
				// If the failure happened inside the using block, the reader has already been
				// disposed, so IsClosed is normally true and this is skipped. If DB_Reader was
				// never assigned, it is null and this is also skipped.
				if (DB_Reader != null && !DB_Reader.IsClosed)
				{
					// Close ends the read on the open reader before it is released.
					DB_Reader.Close();
					// Dispose then frees the reader's remaining resources before the exception is
					// logged.
					DB_Reader.Dispose();
				}
				// The exception is logged and then rethrown.
				Log.Write(Ex);
				// No list is returned, so rows read before the failure are dropped.
				throw;
			}
		}

		#endregion
	}
}
