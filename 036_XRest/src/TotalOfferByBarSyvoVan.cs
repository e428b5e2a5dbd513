/*
 * Builds a summary from closed document lines. It groups the lines by bar, by user and by item,
 * and reports offered items, fully discounted items and ordinary sales. The constructor fixes the
 * grid column list, whose field names match the aliases the SQL returns. GetQuery then picks the
 * SQLite or the MySQL text according to IniFile.DbType. Both query builders union DocumentsBodys
 * with DocBodysManual and sign each quantity and value by the document type's CashierFlow. They
 * splice in the document type number and an optional series certification filter, and leave the
 * date and time bounds as @ parameters that the query text does not bind itself.
 */
using System;
using System.Collections.Generic;
using System.Data;

using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{

  /// <summary>
  /// TotalOfferByBarSyvoVan
  /// </summary>
  [ClassTranslation(330)]
  public class TotalOfferByBarSyvoVan : SyvoVanBase
  {
    #region Fields
    /// <summary>
    /// Document type whose integer value is written into the WHERE clause of both halves of each
    /// union, so only lines whose DocType.DocumentType equals it are summed.
    /// </summary>
    private EDocumentType _documentType;

    /// <summary>
    /// Column definitions exposed through GridColumns. The list is filled once in the constructor,
    /// and the same instance is returned on every read, so a caller that changes it changes the
    /// columns for later reads too.
    /// </summary>
    private List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings>();
    #endregion

    #region Constructors
    /// <summary>
    /// TotalOfferByBarSyvoVan
    /// </summary>
    public TotalOfferByBarSyvoVan()
      : base()
    {
      // Each field name equals an alias in the SELECT list of GetMySql and GetSqlLite. Bar and
      // UserId come from the char casts, UserName from the Users join and the rest from the
      // aggregated sums.
      _gridColumns.Add(new XDctrGridViewColumn.Settings("Bar", typeof(string), true, false) { Caption = Language.Translate(2071) });
      _gridColumns.Add(new XDctrGridViewColumn.Settings("UserId", typeof(string), true, false) { Caption = Language.Translate(6006), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
      _gridColumns.Add(new XDctrGridViewColumn.Settings("UserName", typeof(string), true, false) { Caption = Language.Translate(2501) });
      _gridColumns.Add(new XDctrGridViewColumn.Settings("ItemKeyId", typeof(string), true, false) { Caption = Language.Translate(10312) });
      _gridColumns.Add(new XDctrGridViewColumn.Settings("ItemDescription", typeof(string), true, false) { Caption = Language.Translate(1102) });
      // Quantity columns use a fixed two-decimal format, while the money columns use TotalFormat.
      _gridColumns.Add(new XDctrGridViewColumn.Settings("OfferQuantity", typeof(decimal), true, false) { Caption = Language.Translate(331), Format = "0.00" });
      _gridColumns.Add(new XDctrGridViewColumn.Settings("OfferPurchaseValue", typeof(decimal), true, false) { Caption = Language.Translate(332), Format = TotalFormat });
      _gridColumns.Add(new XDctrGridViewColumn.Settings("OfferSaleValue", typeof(decimal), true, false) { Caption = Language.Translate(333), Format = TotalFormat });
      // QuantitySigned and ValueSigned collect lines that are not offers but carry a DiscountValue
      // of exactly 100. SalesQuantity and SalesValue collect every other non-offer line, so each
      // non-offer line lands in exactly one of the two pairs.
      _gridColumns.Add(new XDctrGridViewColumn.Settings("QuantitySigned", typeof(decimal), true, false) { Caption = Language.Translate(334), Format = "0.00" });
      _gridColumns.Add(new XDctrGridViewColumn.Settings("ValueSigned", typeof(decimal), true, false) { Caption = Language.Translate(335), Format = TotalFormat });
      _gridColumns.Add(new XDctrGridViewColumn.Settings("SalesQuantity", typeof(decimal), true, false) { Caption = Language.Translate(10302), Format = "0.00" });
      _gridColumns.Add(new XDctrGridViewColumn.Settings("SalesValue", typeof(decimal), true, false) { Caption = Language.Translate(14202), Format = TotalFormat });
    }
    #endregion
    
    #region Properties
    /// <summary>
    /// Name
    /// </summary>
    public override string Name
    {
      get
      {
        // Uses the same translation id as the ClassTranslation attribute on the class.
        return Language.Translate(330);
      }
    }

    /// <summary>
    /// GridColumns
    /// </summary>
    public override List<XDctrGridViewColumn.Settings> GridColumns
    {
      get
      {
        return this._gridColumns;
      }
    }
    #endregion

    #region Methods
    /// <summary>
    /// GetQuery
    /// </summary>
    public override ReportQuery GetQuery()
    {
      // Only SQLite gets the SQLite text; any other DbType value falls through to the MySQL text,
      // so a new database type would receive MySQL syntax.
      if (IniFile.DbType == DbTypes.SQLITE)
      {
        return new ReportQuery()
        {
          Sql = this.GetSqlLite()
        };
      }
      else
      {       
        return new ReportQuery()
        {
          Sql = this.GetMySql()
        };
      }
    }

    /// <summary>
    /// Builds the MySQL query. The inner View1 union reads both DocumentsBodys and DocBodysManual
    /// and turns every line into a signed row. With CashierFlow 1, Quantity, Total and Quantity ×
    /// RetailPrice keep their sign; with 2 they are negated; any other flow yields 0. This lets
    /// returns cancel sales in the outer sums. For example, a line of 2 at retail 5 on a
    /// CashierFlow 2 document becomes Quantity -2, TotalOutDiscount -10 and Total equal to minus
    /// its stored total.
    /// </summary>
    private string GetMySql()
    {
      // The outer query splits rows by IsOffer and DiscountValue. Offer and signed values sum
      // TotalOutDiscount, which is the price before discount, while SalesValue sums the stored
      // Total. OfferPurchaseValue adds the item's PurchasePrice once per offer row, not times
      // quantity, with IFNULL turning a missing item or price into 0. Rows whose DocumentTypeId
      // has no DocType match drop out, because the inner WHERE then compares NULL. HAVING keeps
      // only groups with a positive offer or signed quantity, so groups holding only plain sales,
      // or whose returns cancel out, are not listed.
      return ("SELECT " +

              "\tcast(View1.Bar as char(11)) as Bar, " +
              "\tcast(View1.CreationUserId as char(11)) AS UserId, " +
              "\tUsr.Name AS UserName, " +

              "    View1.ItemKeyId AS ItemKeyId, " +
              "    View1.ItemDescription AS ItemDescription, " +

              "    SUM(CASE " +
              "         WHEN IsOffer <> 0 THEN View1.Quantity " +
              "        ELSE 0.000 " +
              "    END) AS OfferQuantity," +

              "\tSUM(CASE " +
              "\t\tWHEN View1.IsOffer <> 0 THEN IFNULL(plu.PurchasePrice,0.000) " +
              "        ELSE 0.000 " +
              "    END) AS OfferPurchaseValue, " +
              
              "    SUM(CASE " +
              "\t\tWHEN View1.IsOffer <> 0 THEN View1.TotalOutDiscount " +
              "        ELSE 0.000 " +
              "    END) AS OfferSaleValue, " +

              "    SUM(CASE " +
              "        WHEN View1.IsOffer = 0 AND View1.DiscountValue = 100 THEN View1.Quantity " +
              "        ELSE 0.000 " +
              "    END) AS QuantitySigned, " +

              "\tSUM(CASE " +
              "        WHEN View1.IsOffer = 0 and View1.DiscountValue = 100 THEN View1.TotalOutDiscount " +
              "\t\tELSE 0.000 " +
              "    END) AS ValueSigned, " +

              "    SUM(CASE " +
              "\t\tWHEN View1.IsOffer = 0 AND View1.DiscountValue <> 100 THEN View1.Quantity " +
              "\t\tELSE 0.000 " +
              "\tEND) AS SalesQuantity, " +

              "\tSUM(CASE " +
              "\t\tWHEN View1.IsOffer = 0 AND View1.DiscountValue <> 100 THEN View1.Total " +
              "\t\tELSE 0.000 " +
              "\tEND)  AS SalesValue " +

              "   FROM (" +
              "         SELECT " +
              "\t\t\tBar, " +
              "\t\t\tCreationUserId, " +
              "            ItemKeyId, " +
              "            ItemDescription, " +
              "\t\t\tCASE " +
              "\t\t\t\tWHEN Doctype.CashierFlow = 1 THEN Quantity" +
              "\t\t\t\tWHEN Doctype.CashierFlow = 2 THEN ((- 1) * Quantity)" +
              "\t\t\t\tELSE 0.000" +
              "\t\t\tEND AS Quantity, " +
              "            CloseDate, " +
              "            DocumentTypeId, " +
              "            SerieId," +
              "            IsOffer," +
              "            DiscountValue, " +
              "\t\t\tRetailPrice," +
              "\t\t\tCASE " +
              "\t\t\t\tWHEN Doctype.CashierFlow = 1 THEN (Quantity * RetailPrice)" +
              "\t\t\t\tWHEN Doctype.CashierFlow = 2 THEN ((- 1) * (Quantity * RetailPrice))" +
              "\t\t\t\tELSE 0.000" +
              "\t\t\tEND AS TotalOutDiscount," +
              "\t\t\tCASE " +
              "\t\t\t\tWHEN Doctype.CashierFlow = 1 THEN Total" +
              "\t\t\t\tWHEN Doctype.CashierFlow = 2 THEN ((- 1) * Total)" +
              "\t\t\t\tELSE 0.000" +
              "\t\t\tEND AS Total" +
              "\t   FROM DocumentsBodys As db" +
              "\t   LEFT JOIN XConfigDocumentsTypes AS DocType" +
              "\t\t\t  ON DocType.Id = db.DocumentTypeId" +
              "\t   LEFT JOIN XConfigDocumentsSeries" +
              "\t\t\t  ON XConfigDocumentsSeries.Id = db.SerieId" +
              "  WHERE DocType.DocumentType = " + ((int)_documentType).ToString() +

              " <<CERTIFICATIONNUMBER>>" +

              "\t  UNION ALL " +
              "\t\tSELECT " +
              "\t\t\tBar, " +
              "\t\t\tCreationUserId, " +
              "            ItemKeyId, " +
              "            ItemDescription," +
              "            CASE " +
              "\t\t\t\tWHEN Doctype.CashierFlow = 1 THEN Quantity" +
              "\t\t\t\tWHEN Doctype.CashierFlow = 2 THEN ((- 1) * Quantity)" +
              "\t\t\t\tELSE 0.000" +
              "\t\t\tEND AS Quantity, " +
              "            CloseDate, " +
              "            DocumentTypeId, " +
              "            SerieId," +
              "            IsOffer," +
              "            DiscountValue," +
              "\t\t\tRetailPrice," +
              "            CASE " +
              "\t\t\t\tWHEN Doctype.CashierFlow = 1 THEN (Quantity * RetailPrice)" +
              "\t\t\t\tWHEN Doctype.CashierFlow = 2 THEN ((- 1) * (Quantity * RetailPrice))" +
              "\t\t\t\tELSE 0.000" +
              "\t\t\tEND AS TotalOutDiscount," +
              "\t\t\tCASE " +
              "\t\t\t\tWHEN Doctype.CashierFlow = 1 THEN Total" +
              "\t\t\t\tWHEN Doctype.CashierFlow = 2 THEN ((- 1) * Total)" +
              "\t\t\t\tELSE 0.000" +
              "\t\t\tEND AS Total" +
              "\t   FROM DocBodysManual AS DBM" +
              "       LEFT JOIN XConfigDocumentsTypes AS DocType" +
              "\t\t\t  ON DocType.Id = DBM.DocumentTypeId" +
              "       LEFT JOIN XConfigDocumentsSeries" +
              "\t\t\t  ON XConfigDocumentsSeries.Id = DBM.SerieId" +
              " WHERE DocType.DocumentType = " + ((int)_documentType).ToString() +

              " <<CERTIFICATIONNUMBER>>" +
              " " +

              " ) AS View1 " +

              "  LEFT JOIN Items As plu" +
              "\t\tON plu.keyId = View1.ItemKeyId" +

              " LEFT JOIN Users AS Usr" +
              "\t\tON Usr.Id = View1.CreationUserId " +
              
              " WHERE " +

              "  (" +
              "\t(DATE(View1.CloseDate) >= DATE(@initialDate) AND DATE(View1.CloseDate) <= DATE(@finalDate)) " +
              "\tAND " +
              "\t(" +
              "\t\tTIME(View1.CloseDate) >= TIME(@initialTime) and TIME(View1.CloseDate) <= TIME(@initialSecondTime) " +
              "\t\tOR " +
              "\t\tTIME(View1.CloseDate) >= TIME(@finalSecondTime) and TIME(View1.CloseDate) <= TIME(@finalTime) " +
              "\t)" +
              "  )" +

              " GROUP BY View1.Bar, " +
              "\t\t  View1.ItemKeyId, " +
              "\t\t  View1.CreationUserId " +

              "         HAVING OfferQuantity > 0 OR QuantitySigned > 0" +

              " ORDER BY View1.Bar, View1.CreationUserId, " + DbUtil.GetSQLOrderBy("View1.ItemKeyId") + "; ").

              Replace("<<CERTIFICATIONNUMBER>>",
                      !string.IsNullOrEmpty (IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");
    }

    private string GetSqlLite()
    {
      // Bar and the creation user id are cast to text to fit the string grid columns. Results are
      // grouped by bar, item key and user, and sorted by bar, user and the item key expression
      // DbUtil.GetSQLOrderBy returns. Both <<CERTIFICATIONNUMBER>> markers are replaced together.
      // When TerminalAplicationSeriesCriteria is non-empty, they become a condition on
      // xconfigdocumentsseries.CertificationNumber with the value inserted unquoted; otherwise
      // they vanish and no series filter applies.
      return ("SELECT " +

              "\tcast(View1.Bar as char(11)) as Bar, " +
              "\tcast(View1.CreationUserId as char(11)) AS UserId, " +
              "\tUsr.Name AS UserName, " +

              "    View1.ItemKeyId AS ItemKeyId, " +
              "    View1.ItemDescription AS ItemDescription, " +

              "    SUM(CASE " +
              "         WHEN IsOffer <> 0 THEN View1.Quantity " +
              "        ELSE 0.000 " +
              "    END) AS OfferQuantity," +

              "\tSUM(CASE " +
              "\t\tWHEN View1.IsOffer <> 0 THEN IFNULL(plu.PurchasePrice,0.000) " +
              "        ELSE 0.000 " +
              "    END) AS OfferPurchaseValue, " +

              "    SUM(CASE " +
              "\t\tWHEN View1.IsOffer <> 0 THEN View1.TotalOutDiscount " +
              "        ELSE 0.000 " +
              "    END) AS OfferSaleValue, " +

              "    SUM(CASE " +
              "        WHEN View1.IsOffer = 0 AND View1.DiscountValue = 100 THEN View1.Quantity " +
              "        ELSE 0.000 " +
              "    END) AS QuantitySigned, " +

              "\tSUM(CASE " +
              "        WHEN View1.IsOffer = 0 and View1.DiscountValue = 100 THEN View1.TotalOutDiscount " +
              "\t\tELSE 0.000 " +
              "    END) AS ValueSigned, " +

              "    SUM(CASE " +
              "\t\tWHEN View1.IsOffer = 0 AND View1.DiscountValue <> 100 THEN View1.Quantity " +
              "\t\tELSE 0.000 " +
              "\tEND) AS SalesQuantity, " +

              "\tSUM(CASE " +
              "\t\tWHEN View1.IsOffer = 0 AND View1.DiscountValue <> 100 THEN View1.Total " +
              "\t\tELSE 0.000 " +
              "\tEND)  AS SalesValue " +

              "   FROM (" +
              "         SELECT " +
              "\t\t\tBar, " +
              "\t\t\tCreationUserId, " +
              "            ItemKeyId, " +
              "            ItemDescription, " +
              "\t\t\tCASE " +
              "\t\t\t\tWHEN Doctype.CashierFlow = 1 THEN Quantity" +
              "\t\t\t\tWHEN Doctype.CashierFlow = 2 THEN ((- 1) * Quantity)" +
              "\t\t\t\tELSE 0.000" +
              "\t\t\tEND AS Quantity, " +
              "            CloseDate, " +
              "            DocumentTypeId, " +
              "            SerieId," +
              "            IsOffer," +
              "            DiscountValue, " +
              "\t\t\tRetailPrice," +
              "\t\t\tCASE " +
              "\t\t\t\tWHEN Doctype.CashierFlow = 1 THEN (Quantity * RetailPrice)" +
              "\t\t\t\tWHEN Doctype.CashierFlow = 2 THEN ((- 1) * (Quantity * RetailPrice))" +
              "\t\t\t\tELSE 0.000" +
              "\t\t\tEND AS TotalOutDiscount," +
              "\t\t\tCASE " +
              "\t\t\t\tWHEN Doctype.CashierFlow = 1 THEN Total" +
              "\t\t\t\tWHEN Doctype.CashierFlow = 2 THEN ((- 1) * Total)" +
              "\t\t\t\tELSE 0.000" +
              "\t\t\tEND AS Total" +
              "\t   FROM DocumentsBodys As db" +
              "\t   LEFT JOIN XConfigDocumentsTypes AS DocType" +
              "\t\t\t  ON DocType.Id = db.DocumentTypeId" +
              "        LEFT JOIN XConfigDocumentsSeries " +
              "              ON XConfigDocumentsSeries.Id = db.SerieId" +
              "  WHERE DocType.DocumentType = " + ((int)_documentType).ToString() +

              " <<CERTIFICATIONNUMBER>>" +

              "\t  UNION ALL " +
              "\t\tSELECT " +
              "\t\t\tBar, " +
              "\t\t\tCreationUserId, " +
              "            ItemKeyId, " +
              "            ItemDescription," +
              "            CASE " +
              "\t\t\t\tWHEN Doctype.CashierFlow = 1 THEN Quantity" +
              "\t\t\t\tWHEN Doctype.CashierFlow = 2 THEN ((- 1) * Quantity)" +
              "\t\t\t\tELSE 0.000" +
              "\t\t\tEND AS Quantity, " +
              "            CloseDate, " +
              "            DocumentTypeId, " +
              "            SerieId," +
              "            IsOffer," +
              "            DiscountValue," +
              "\t\t\tRetailPrice," +
              "            CASE " +
              "\t\t\t\tWHEN Doctype.CashierFlow = 1 THEN (Quantity * RetailPrice)" +
              "\t\t\t\tWHEN Doctype.CashierFlow = 2 THEN ((- 1) * (Quantity * RetailPrice))" +
              "\t\t\t\tELSE 0.000" +
              "\t\t\tEND AS TotalOutDiscount," +
              "\t\t\tCASE " +
              "\t\t\t\tWHEN Doctype.CashierFlow = 1 THEN Total" +
              "\t\t\t\tWHEN Doctype.CashierFlow = 2 THEN ((- 1) * Total)" +
              "\t\t\t\tELSE 0.000" +
              "\t\t\tEND AS Total" +
              "\t   FROM DocBodysManual AS DBM" +
              "       LEFT JOIN XConfigDocumentsTypes AS DocType" +
              "\t\t\t  ON DocType.Id = DBM.DocumentTypeId" +
              "       LEFT JOIN XConfigDocumentsSeries " +
              "              ON XConfigDocumentsSeries.Id = DBM.SerieId" +
              "  WHERE DocType.DocumentType = " + ((int)_documentType).ToString() +

              " <<CERTIFICATIONNUMBER>>" +

              " ) AS View1" +

              " LEFT JOIN Items As plu" +
              "\t\tON plu.keyId = View1.ItemKeyId" +

              " LEFT JOIN Users AS Usr" +
              "\t\tON Usr.Id = View1.CreationUserId " +

              " WHERE" +

              "  (" +
              "\t(DATE(View1.CloseDate) >= DATE(@initialDate) AND DATE(View1.CloseDate) <= DATE(@finalDate)) " +
              "\tAND " +
              "\t(" +
              "\t\tTIME(View1.CloseDate) >= TIME(@initialTime) and TIME(View1.CloseDate) <= TIME(@initialSecondTime) " +
              "\t\tOR " +
              "\t\tTIME(View1.CloseDate) >= TIME(@finalSecondTime) and TIME(View1.CloseDate) <= TIME(@finalTime) " +
              "\t)" +
              "  )" +

              " GROUP BY View1.Bar, " +
              "\t\t  View1.ItemKeyId, " +
              "\t\t  View1.CreationUserId " +

              "         HAVING OfferQuantity > 0 OR QuantitySigned > 0" +

              " ORDER BY View1.Bar, View1.CreationUserId, " + DbUtil.GetSQLOrderBy("View1.ItemKeyId") + "; ").

              Replace("<<CERTIFICATIONNUMBER>>",
                      !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");
    }
    #endregion
  }
  
}
