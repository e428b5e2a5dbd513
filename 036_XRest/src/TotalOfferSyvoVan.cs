/*
 * Lists every document line that was an offer or carried a full 100 discount, grouped by terminal,
 * item and offer method, as a two-level master/detail table. GetQuery chooses the SQLite or MySQL
 * text by IniFile.DbType. Both texts return one row per document, user, item and offer method,
 * with a signed, summed quantity and a translated OfferMethod label. GetTableValuesFromDataTable
 * then regroups those rows into parent rows, one per terminal, item and label, each followed by
 * its document rows. Parents and children are linked through the Id and ParentId columns named in
 * MasterDetail, and each parent carries the sum of its children's quantities.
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
  /// TotalOfferSyvoVan
  /// </summary>
  [ClassTranslation(5044)]
  public class TotalOfferSyvoVan : SyvoVanBase
  {
    #region Fields
    /// <summary>
    /// Integer value spliced into the WHERE clause of both queries to keep only lines of that
    /// DocumentType.
    /// </summary>
    private EDocumentType _documentType;

    /// <summary>
    /// Names of the key column and the parent-key column that GetTableValuesFromDataTable appends
    /// to its result; top-level rows get ParentId 0.
    /// </summary>
    private Tuple<string, string> _masterDetail = new Tuple<string, string>("Id", "ParentId");

    private List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings>();    
    #endregion

    #region Constructors
    /// <summary>
    /// TotalOfferSyvoVan
    /// </summary>
    public TotalOfferSyvoVan()
      : base()
    {
      // Field names match the query aliases. Terminal, ItemKeyId, ItemDescription and OfferMethod
      // are filled only on parent rows, Document and CreationUserId only on child rows, and
      // Quantity on both.
      _gridColumns.Add(new XDctrGridViewColumn.Settings("Terminal", typeof(string), true, false) { Caption = Language.Translate(4029), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
      _gridColumns.Add(new XDctrGridViewColumn.Settings("Document", typeof(string), true, false) { Caption = Language.Translate(10412) });
      _gridColumns.Add(new XDctrGridViewColumn.Settings("CreationUserId", typeof(string), true, false) { Caption = Language.Translate(10325), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
      _gridColumns.Add(new XDctrGridViewColumn.Settings("ItemKeyId", typeof(string), true, false) { Caption = Language.Translate(10312), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
      _gridColumns.Add(new XDctrGridViewColumn.Settings("ItemDescription", typeof(string), true, false) { Caption = Language.Translate(4295) });
      _gridColumns.Add(new XDctrGridViewColumn.Settings("Quantity", typeof(decimal), true, false) { Caption = Language.Translate(10323), Format = QuantityFormat });
      _gridColumns.Add(new XDctrGridViewColumn.Settings("OfferMethod", typeof(string), true, false) { Caption = Language.Translate(402) });      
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
        return Language.Translate(5044);
      }
    }
    /// <summary>
    /// MasterDetail
    /// </summary>
    public override Tuple<string, string> MasterDetail
    {
      get
      {
        return this._masterDetail;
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
    #endregion //Properties

    #region Methods
    /// <summary>
    /// GetQuery
    /// </summary>
    public override ReportQuery GetQuery()
    {
      // Only SQLite gets the SQLite text; any other DbType value receives the MySQL text.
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
    /// GetTableValuesFromDataTable
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    protected override DataTable GetTableValuesFromDataTable(DataTable data)
    {
      // Result columns are the grid columns in their declared order, followed by the two integer
      // MasterDetail columns.
      DataTable table1 = new DataTable();

      for (int i = 0; i < this._gridColumns.Count; i++)
      {
        table1.Columns.Add(this._gridColumns[i].Field, this._gridColumns[i].DataType);
      }

      //MasterDetail
      table1.Columns.Add(this._masterDetail.Item1, typeof(int));
      table1.Columns.Add(this._masterDetail.Item2, typeof(int));      
            
      // Nested grouping by terminal, then item key, then offer label. Each leaf pairs the parent
      // row created for that group with the set of detail rows collected for it.
      Dictionary<string, Dictionary<string, Dictionary<string, KeyValuePair<DataRow, HashSet<DataRow>>>>> table2 =
            new Dictionary<string, Dictionary<string, Dictionary<string, KeyValuePair<DataRow, HashSet<DataRow>>>>>();
      foreach (DataRow row in data.Rows) {
        // Convert.ToString turns DBNull into an empty string, so lines with no terminal, item or
        // label are grouped under an empty key.
        string terminal = Convert.ToString(row["Terminal"]);
        string item = Convert.ToString(row["ItemKeyId"]);
        string offer = Convert.ToString(row["OfferMethod"]);
        if (!table2.ContainsKey(terminal))
        {
          table2.Add(terminal, new Dictionary<string, Dictionary<string, KeyValuePair<DataRow, HashSet <DataRow>>>>());          
        }
        if (!table2[terminal].ContainsKey(item))
        {
          table2[terminal].Add(item, new Dictionary<string, KeyValuePair<DataRow, HashSet<DataRow>>>());          
        }
        // The first input row of a group creates its parent row and supplies its description;
        // later rows in the same group never change it.
        if (!table2[terminal][item].ContainsKey(offer))
        {
          DataRow ordDataRow = table1.NewRow();
          ordDataRow["Terminal"] = terminal;
          ordDataRow["ItemKeyId"] = item;
          ordDataRow["ItemDescription"] = row["ItemDescription"];
          ordDataRow["OfferMethod"] = offer;
          table2[terminal][item].Add(offer, new KeyValuePair<DataRow, HashSet<DataRow>>(ordDataRow, new HashSet<DataRow>()));
        }

        // Every input row yields one detail row, including the row that created the parent. A
        // DBNull Quantity makes Convert.ToDecimal throw. Each detail row is a new object, so none
        // collapse in the HashSet.
        DataRow dataRow = table1.NewRow();
        dataRow["Document"] = row["Document"];
        dataRow["CreationUserId"] = row["CreationUserId"];
        dataRow["Quantity"] = Convert.ToDecimal(row["Quantity"]);        
        table2[terminal][item][offer].Value.Add(dataRow);
      }

      // Ids come from one running sequence starting at 1: a parent takes the next id and its
      // children the ids right after it. For example, a group with rows of quantity 2 and -1 gives
      // the parent Id 1 and the children Ids 2 and 3 with ParentId 1. The parent's Quantity is
      // then 1, and the next parent starts at Id 4.
      int std_id = 1;
      foreach (KeyValuePair<string, Dictionary<string, Dictionary<string, KeyValuePair<DataRow, HashSet<DataRow>>>>> table2_terminal in table2)
            {
              foreach (KeyValuePair<string, Dictionary<string, KeyValuePair<DataRow, HashSet<DataRow>>>> table2_item in table2_terminal.Value)
              {
                foreach (KeyValuePair<string, KeyValuePair<DataRow, HashSet<DataRow>>> table2_offer in table2_item.Value)
                {
                  int cur_id = std_id++;
                  decimal eq1 = new decimal();
                  DataRow dataRow = table2_offer.Value.Key;
                  dataRow[this._masterDetail.Item1] = cur_id;
                  // ParentId 0 marks a top-level row. The parent is added before its children, so
                  // it precedes them in the returned table.
                  dataRow[this._masterDetail.Item2] = 0;
                  table1.Rows.Add(dataRow);
                  foreach (DataRow row in table2_offer.Value.Value)
                  {
                    row[this._masterDetail.Item1] = std_id++;
                    row[this._masterDetail.Item2] = cur_id;
                    // The direct unboxing cast works because the value was stored as a decimal
                    // when the detail row was built.
                    eq1 += (decimal)row["Quantity"];
                    table1.Rows.Add(row);
                  }
                  // The parent row is already in the table, so setting its total here still
                  // changes the returned row; a group whose quantities cancel ends with 0.
                  dataRow["Quantity"] = eq1;
                }
              }
            }

      return table1;
    }

    /// <summary>
    /// Doubles each single quote so translated labels can sit inside single-quoted SQL literals; a
    /// label containing one apostrophe gets two. A null input is returned as null and concatenates
    /// as empty text.
    /// </summary>
    private static string EscapeSqlText(string value)
    {
      return value == null ? value : value.Replace("'", "''");
    }
    
    /// <summary>
    /// Builds the MySQL query. Each DocumentsBodys line is signed by its type's CashierFlow: 1
    /// keeps it, 2 negates it and other flows give 0. Lines are summed per terminal, item, discount
    /// value, offer label, document type, series, number and user, so one document can yield
    /// several rows. IsOffer 1 and 2 each get their own translated label, and any other value gets
    /// a third label, which covers lines admitted only by DiscountValue = 100. Document reads as
    /// type KeyId, a space, series, a slash and number.
    /// </summary>
    private string GetMySql()
    {
      // The date range and the two time windows come from @ parameters that this text does not
      // bind. <<CERTIFICATIONNUMBER>> becomes an unquoted CertificationNumber condition when
      // TerminalAplicationSeriesCriteria is set, and is removed otherwise.
      return ("SELECT " +
              "   DocumentsBodys.Terminal AS Terminal, " +
              "   CONCAT(DocType.KeyId, ' ', DocumentsBodys.SerieId, '/', DocumentsBodys.Number) AS Document, " +
              "   DocumentsBodys.CreationUserId, " +
              "   DocumentsBodys.ItemKeyId AS ItemKeyId, " +
              "   DocumentsBodys.ItemDescription AS ItemDescription, " +
              "   SUM(CASE " +
              "       WHEN Doctype.CashierFlow = 1 THEN (DocumentsBodys.Quantity)" +
              "       WHEN Doctype.CashierFlow = 2 THEN ((- 1) * (DocumentsBodys.Quantity))" +
              "       ELSE 0.000" +
              "   END) AS Quantity, " +
              "   (CASE " +
              "       WHEN IsOffer = 1 THEN '" + EscapeSqlText(Language.Translate(10446)) + "'" +
              "       WHEN IsOffer = 2 THEN '" + EscapeSqlText(Language.Translate(10474)) + "'" +
              "       ELSE '" + EscapeSqlText(Language.Translate(403)) + "'" +
              "   END) as OfferMethod " +
              "FROM DocumentsBodys" +
              " LEFT JOIN XConfigDocumentsTypes AS DocType " +
              "      ON DocType.Id = DocumentsBodys.DocumentTypeId " +
              " LEFT JOIN XConfigDocumentsSeries " +
              "      ON XConfigDocumentsSeries.Id = DocumentsBodys.SerieId" +

              "  WHERE " +
              "  (" +
              "\t(DATE(DocumentsBodys.Closedate) >= DATE(@initialDate) AND DATE(DocumentsBodys.Closedate) <= DATE(@finalDate)) " +
              "\tAND " +
              "\t(" +
              "\t\tTIME(DocumentsBodys.CloseDate) >= TIME(@initialTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@initialSecondTime) " +
              "\t\tOR " +
              "\t\tTIME(DocumentsBodys.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@finalTime) " +
              "\t)" +
              "  )" +
              "        AND DocType.DocumentType = " + ((int)_documentType).ToString() +

              " <<CERTIFICATIONNUMBER>>" +

              "        AND" +
              "        (IsOffer = 1 OR IsOffer = 2 OR DiscountValue = 100)" +

              "  GROUP BY DocumentsBodys.Terminal, " +
              "          DocumentsBodys.ItemKeyId, " +
              "          DiscountValue," +
              "          OfferMethod, " +
              "          DocumentsBodys.DocumentTypeId, " +
              "          DocumentsBodys.SerieId, " +
              "          DocumentsBodys.Number, " +
              "          DocumentsBodys.CreationUserId;").Replace("<<CERTIFICATIONNUMBER>>",
      !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");
    }

    /// <summary>
    /// Same selection and filters as GetMySql in SQLite syntax, so changes to one need mirroring in
    /// the other. Concatenation uses || instead of CONCAT, and GROUP BY repeats the OfferMethod
    /// CASE expression instead of naming its alias.
    /// </summary>
    private string GetSqlLite()
    {
      // Adding 0.000000 makes SQLite do the arithmetic in floating point, so the summed Quantity
      // comes back as a real number even when the stored quantities are integers.
      return ("SELECT " +
                "   DocumentsBodys.Terminal AS Terminal, " +
                "   (DocType.KeyId || ' ' || DocumentsBodys.SerieId || '/' || DocumentsBodys.Number) AS Document, " +
                "   DocumentsBodys.CreationUserId, " +
                "   DocumentsBodys.ItemKeyId AS ItemKeyId, " +
                "   DocumentsBodys.ItemDescription AS ItemDescription, " +
                "   SUM(CASE " +
                "       WHEN Doctype.CashierFlow = 1 THEN (DocumentsBodys.Quantity + 0.000000) " +
                "       WHEN Doctype.CashierFlow = 2 THEN ((- 1) * (DocumentsBodys.Quantity + 0.000000)) " +
                "       ELSE 0.000 " +
                "   END) AS Quantity, " +
                "   (CASE " +
                "       WHEN IsOffer = 1 THEN '" + EscapeSqlText(Language.Translate(10446)) + "'" +
                "       WHEN IsOffer = 2 THEN '" + EscapeSqlText(Language.Translate(10474)) + "'" +
                "       ELSE '" + EscapeSqlText(Language.Translate(403)) + "'" +
                "   END) as OfferMethod " +
                "FROM DocumentsBodys " +
                "        LEFT JOIN " +
                "    XConfigDocumentsTypes AS DocType ON DocType.Id = DocumentsBodys.DocumentTypeId " +
                "        LEFT JOIN XConfigDocumentsSeries " +
                "          ON XConfigDocumentsSeries.Id = DocumentsBodys.SerieId" +

              "  WHERE " +
              "  (" +
              "\t(DATE(DocumentsBodys.Closedate) >= DATE(@initialDate) AND DATE(DocumentsBodys.Closedate) <= DATE(@finalDate)) " +
              "\tAND " +
              "\t(" +
              "\t\tTIME(DocumentsBodys.CloseDate) >= TIME(@initialTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@initialSecondTime) " +
              "\t\tOR " +
              "\t\tTIME(DocumentsBodys.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@finalTime) " +
              "\t)" +
              "  )" +
              "        AND DocType.DocumentType = " + ((int)_documentType).ToString() +

              " <<CERTIFICATIONNUMBER>>" +

              "        AND" +
              "        (IsOffer = 1 OR IsOffer = 2 OR DiscountValue = 100)" +
              " GROUP BY DocumentsBodys.Terminal , DocumentsBodys.ItemKeyId , DiscountValue, " +
              "        (CASE " +
              "              WHEN (IsOffer = 1) THEN ('" + EscapeSqlText(Language.Translate(10446)) + "')" +
              "              WHEN (IsOffer = 2) THEN ('" + EscapeSqlText(Language.Translate(10474)) + "')" +
              "              ELSE '" + EscapeSqlText(Language.Translate(403)) + "' " +
              "          END), " +
              "          DocumentsBodys.DocumentTypeId, " +
              "          DocumentsBodys.SerieId, " +
              "          DocumentsBodys.Number, " +
              "          DocumentsBodys.CreationUserId;").Replace("<<CERTIFICATIONNUMBER>>",
      !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");
    } 
    #endregion //Methods
  }
}
