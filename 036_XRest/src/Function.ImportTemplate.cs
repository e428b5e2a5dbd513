/*
 * Builds a spreadsheet template from the current database and saves it to the given path,
 * returning whether this succeeded. GenerateXLS2XD fills the sheets in a fixed order: item groups,
 * items, a fiscal sheet only when the client country code is 55, then entities. One DataTable
 * variable holds each query result in turn, and wsItems is reused for the entities sheet. Each
 * table's columns are renamed by position to translated headers before InsertDataTable writes
 * them, so every SELECT column order and its rename indices must stay in step. An empty table gets
 * one sample row, and legend blocks to the right of the data list the allowed codes, partly from
 * GlobalVars lists.
 */
using GemBox.Spreadsheet;
using System;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// Functions of XRest.
    /// </summary>
    public static partial class Function
    {
        /// <summary>
        /// Writes the template to fullPath and returns true after the save. Any exception thrown in
        /// the body is logged and turned into false, in which case no file may have been written.
        /// </summary>
        public static bool GenerateXLS2XD(string fullPath)
        {
            try
            {
                // The workbook stays in memory until Save at the end, and sheets appear in the
                // workbook in the order they are added.
                ExcelFile xlsFile = new ExcelFile();
                ExcelWorksheet wsItemsGroups = xlsFile.Worksheets.Add(Language.Translate(72));

                // Boolean flags are cast to a one-character string so the sheet shows 1 or 0 as
                // text, and ifnull turns a missing parent into 0. The seven selected columns land
                // in A to G.
                DataTable dtItemsGroups = Db.CurrentDatabase.GetDataTable("select Id, ifnull(IdParent,0) as IdParent, Description, CAST(VisibleOnFAMIX as char(1)) as VisibleOnFAMIX, CAST(VisibleOnAUTOPLU as char(1)) as VisibleOnAUTOPLU, CAST(VisibleOnDELIVERY as char(1)) as VisibleOnDELIVERY, CAST(VisibleOnMobile as char(1)) as VisibleOnMobile from ItemsGroups;");

                ExcelWorksheet wsItems, wsFiscalBrasil;

                // An empty table still yields a template with one example row, which shows the
                // expected shape of each column. The values are assigned by the SELECT aliases,
                // which is why this must run before the columns are renamed below.
                if (dtItemsGroups.Rows.Count == 0)
                {
                    DataRow dr = dtItemsGroups.NewRow();
                    dr["Id"] = "1";
                    dr["IdParent"] = 0;
                    dr["Description"] = "SNACK";
                    dr["VisibleOnFAMIX"] = "1";
                    dr["VisibleOnAUTOPLU"] = "1";
                    dr["VisibleOnDELIVERY"] = "1";
                    dr["VisibleOnMobile"] = "1";
                    dtItemsGroups.Rows.Add(dr);
                }

                // Renaming by index means index 0 is Id, 1 is IdParent and so on, following the
                // SELECT order. Adding or reordering a selected column requires shifting these
                // indices. The new names become the header row of the sheet.
                dtItemsGroups.Columns[0].ColumnName = Language.Translate(72);
                dtItemsGroups.Columns[1].ColumnName = Language.Translate(73);
                dtItemsGroups.Columns[2].ColumnName = Language.Translate(70);
                dtItemsGroups.Columns[3].ColumnName = Language.Translate(14187);
                dtItemsGroups.Columns[4].ColumnName = Language.Translate(14188);
                dtItemsGroups.Columns[5].ColumnName = Language.Translate(20163);
                dtItemsGroups.Columns[6].ColumnName = Language.Translate(38302);

                // ColumnHeaders true writes the renamed column names in row 1 and the data from
                // row 2 onward.
                wsItemsGroups.InsertDataTable(dtItemsGroups, new InsertDataTableOptions()
                {
                    ColumnHeaders = true,
                    StartRow = 0
                });

                // The legend goes in column I, leaving H blank after the last data column G, so it
                // never overlaps inserted data.
                wsItemsGroups.Cells["I1"].Value = Language.Translate(38238);
                wsItemsGroups.Cells["I2"].Value = "1 = " + Language.Translate(22) + " 0 = " + Language.Translate(23);

                wsItemsGroups.Cells["I1"].Style.Borders.SetBorders(MultipleBorders.Outside, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItemsGroups.Cells["I2"].Style.Borders.SetBorders(MultipleBorders.Outside, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);

                // Makes row 1 bold and autofits columns A to K, which also covers legend column I.
                // An error on one column is swallowed so it cannot abort the export. This runs
                // after the legend is written so the widths take it into account.
                for (int w = 0; w <= 10; w++)
                {
                    try
                    {
                        wsItemsGroups.Columns[w].Cells[0].Style.Font.Weight = ExcelFont.BoldWeight;
                        wsItemsGroups.Columns[w].AutoFit();
                    }
                    catch (Exception) { }
                }

                // Second sheet, for items. The DataTable variable is overwritten with the items
                // query result.
                wsItems = xlsFile.Worksheets.Add(Language.Translate(900));

                // Only rows with itemtype below 9 are exported. The 31 selected columns fill A to
                // AE. Prices and purchase price are coalesced to 0, text fields to empty strings,
                // and flag columns are cast to one character.
                dtItemsGroups = Db.CurrentDatabase.GetDataTable("select KeyId, ifnull(Description,'') as Description, ifnull(ShortName1,'') as ShortName1, ifnull(RetailPrice1,0) as RetailPrice1, ifnull(RetailPrice2,0) RetailPrice2, " +
                    "ifnull(RetailPrice3,0) as RetailPrice3, ifnull(RetailPrice4,0) as RetailPrice4, ifnull(RetailPrice5,0) as RetailPrice5, ifnull(PurchasePrice,0) as PurchasePrice, GroupId, Tax1," +
                    "CAST(Printer1 as Char(1)) as Printer1, CAST(Printer2 as Char(1)) as Printer2, CAST(Printer3 as Char(1)) as Printer3," +
                    "ifnull(Barcode,'') as Barcode, itemtype, CAST(ifnull(RequiresQuantity,0) as Char(1)) as RequiresQuantity, CAST(AskingPrice as Char(1)) as AskingPrice, " +
                    "CAST(ifnull(QuantityFromBalance,0) as Char(1)) as QuantityFromBalance, CAST(GroupOnOrders as Char(1)) as GroupOnOrders, CAST(GroupOnAccount as Char(1)) as GroupOnAccount," +
                    "CAST(StockControl as Char(1)) as StockControl, CAST(Discontinued as Char(1)) as Discontinued, UnitOfSale, CAST(VisibleOnFamiN as Char(1)) as VisibleOnFamiN," +
                    "CAST(VisibleOnFamiX as Char(1)) as VisibleOnFamiX, CAST(VisibleOnAutoPLU as Char(1)) as VisibleOnAutoPLU, CAST(VisibleOnDelivery as Char(1)) as VisibleOnDelivery," +
                    "CAST(VisibleOnMobile as Char(1)) as VisibleOnMobile, AlternativeTaxId, CAST(ServiceTxAuto as Char(1)) as ServiceTxAuto from items where itemtype < 9;");

                // Same empty-table fallback as for groups. The example item's GroupId 1 matches
                // the example group row added above.
                if (dtItemsGroups.Rows.Count == 0)
                {
                    DataRow dr = dtItemsGroups.NewRow();
                    dr["KeyId"] = "A001";
                    dr["Description"] = "Exemplo 1";
                    dr["ShortName1"] = "Exemplo 1";
                    dr["RetailPrice1"] = 1.5m;
                    dr["RetailPrice2"] = 0m;
                    dr["RetailPrice3"] = 0m;
                    dr["RetailPrice4"] = 0m;
                    dr["RetailPrice5"] = 0m;
                    dr["PurchasePrice"] = 0.75m;
                    dr["GroupId"] = 1;
                    dr["Tax1"] = 1;
                    dr["Printer1"] = "1";
                    dr["Printer2"] = "0";
                    dr["Printer3"] = "0";
                    dr["Barcode"] = "123456789";
                    dr["ItemType"] = 0;
                    dr["RequiresQuantity"] = "1";
                    dr["AskingPrice"] = "1";
                    dr["QuantityFromBalance"] = "0";
                    dr["GroupOnOrders"] = "1";
                    dr["GroupOnAccount"] = "1";
                    dr["StockControl"] = "0";
                    dr["Discontinued"] = "0";
                    dr["UnitOfSale"] = 1;
                    dr["VisibleOnFamiN"] = "1";
                    dr["VisibleOnFamiX"] = "0";
                    dr["VisibleOnAutoPLU"] = "0";
                    dr["VisibleOnDelivery"] = "0";
                    dr["VisibleOnMobile"] = "0";
                    dr["AlternativeTaxId"] = "0";
                    dr["ServiceTxAuto"] = "0";
                    dtItemsGroups.Rows.Add(dr);
                }

                // Positional renames for all 31 columns. Indexes 3 to 8 are the five retail prices
                // and the purchase price, and any colon is removed from their translated labels.
                dtItemsGroups.Columns[0].ColumnName = Language.Translate(4251);
                dtItemsGroups.Columns[1].ColumnName = Language.Translate(70);
                dtItemsGroups.Columns[2].ColumnName = Language.Translate(935);
                dtItemsGroups.Columns[3].ColumnName = Language.Translate(30679).Replace(":", "");
                dtItemsGroups.Columns[4].ColumnName = Language.Translate(30680).Replace(":", "");
                dtItemsGroups.Columns[5].ColumnName = Language.Translate(30681).Replace(":", "");
                dtItemsGroups.Columns[6].ColumnName = Language.Translate(30682).Replace(":", "");
                dtItemsGroups.Columns[7].ColumnName = Language.Translate(30683).Replace(":", "");
                dtItemsGroups.Columns[8].ColumnName = Language.Translate(30684).Replace(":", "");
                dtItemsGroups.Columns[9].ColumnName = Language.Translate(72);
                dtItemsGroups.Columns[10].ColumnName = Language.Translate(4251) + " " + Language.Translate(932);
                // Columns 11 to 13 share one translation, which receives the printer number as its
                // argument.
                dtItemsGroups.Columns[11].ColumnName = Language.Translate(37742, new[] { "1" });
                dtItemsGroups.Columns[12].ColumnName = Language.Translate(37742, new[] { "2" });
                dtItemsGroups.Columns[13].ColumnName = Language.Translate(37742, new[] { "3" });
                dtItemsGroups.Columns[14].ColumnName = Language.Translate(12325);
                dtItemsGroups.Columns[15].ColumnName = Language.Translate(804).Replace(":", "");
                dtItemsGroups.Columns[16].ColumnName = Language.Translate(4154);
                dtItemsGroups.Columns[17].ColumnName = Language.Translate(36456);
                dtItemsGroups.Columns[18].ColumnName = Language.Translate(4155);
                dtItemsGroups.Columns[19].ColumnName = Language.Translate(6022);
                dtItemsGroups.Columns[20].ColumnName = Language.Translate(14168);
                dtItemsGroups.Columns[21].ColumnName = Language.Translate(812);
                dtItemsGroups.Columns[22].ColumnName = Language.Translate(30975);
                dtItemsGroups.Columns[23].ColumnName = Language.Translate(31345);
                dtItemsGroups.Columns[24].ColumnName = Language.Translate(40470);
                dtItemsGroups.Columns[25].ColumnName = Language.Translate(14187);
                dtItemsGroups.Columns[26].ColumnName = Language.Translate(14188);
                dtItemsGroups.Columns[27].ColumnName = Language.Translate(20163);
                dtItemsGroups.Columns[28].ColumnName = Language.Translate(38302);
                dtItemsGroups.Columns[29].ColumnName = Language.Translate(40469);
                dtItemsGroups.Columns[30].ColumnName = Language.Translate(6010);

                // For n items the data occupies A1 to AE(n+1). The legends start at AG, leaving AF
                // blank.
                wsItems.InsertDataTable(dtItemsGroups, new InsertDataTableOptions()
                {
                    ColumnHeaders = true,
                    StartRow = 0
                });

                // Each legend block has a header cell with a full outline, value rows bordered
                // left and right, and a bottom border on the last value row, so the block reads as
                // one framed box.
                wsItems.Cells["AG1"].Value = Language.Translate(38238);

                wsItems.Cells["AG2"].Value = "FAMI_N";
                wsItems.Cells["AG2"].Style.Font.Weight = ExcelFont.BoldWeight;

                wsItems.Cells["AG3"].Value = "1 = " + Language.Translate(22) + " 0 = " + Language.Translate(23);

                wsItems.Cells["AG4"].Value = Language.Translate(14192);
                wsItems.Cells["AG4"].Style.Font.Weight = ExcelFont.BoldWeight;
                wsItems.Cells["AG5"].Value = "0 = " + Language.Translate(38237);
                wsItems.Cells["AG6"].Value = "1 = " + Language.Translate(22);
                wsItems.Cells["AG7"].Value = "2 = " + Language.Translate(23);

                wsItems.Cells["AG1"].Style.Borders.SetBorders(MultipleBorders.Outside, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AG2"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AG3"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AG4"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AG5"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AG6"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AG7"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AG7"].Style.Borders.SetBorders(MultipleBorders.Bottom, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);

                // Legend for the item type column at index 15 (P), listing codes 0 to 5.
                wsItems.Cells["AI1"].Value = Language.Translate(804).Replace(":", "");
                wsItems.Cells["AI2"].Value = "0 - " + Language.Translate(4188);
                wsItems.Cells["AI3"].Value = "1 - " + Language.Translate(4191);
                wsItems.Cells["AI4"].Value = "2 - " + Language.Translate(4192);
                wsItems.Cells["AI5"].Value = "3 - " + Language.Translate(4193);
                wsItems.Cells["AI6"].Value = "4 - " + Language.Translate(4194);
                wsItems.Cells["AI7"].Value = "5 - " + Language.Translate(13564);

                wsItems.Cells["AI1"].Style.Borders.SetBorders(MultipleBorders.Outside, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AI2"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AI3"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AI4"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AI5"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AI6"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AI7"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AI7"].Style.Borders.SetBorders(MultipleBorders.Bottom, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);

                // The length of this legend is not fixed: it is filled from
                // GlobalVars.GlobalListTaxesCodes.
                wsItems.Cells["AK1"].Value = Language.Translate(4251) + " " + Language.Translate(932) + "(" + Language.Translate(38102) + ")";

                wsItems.Cells["AK1"].Style.Borders.SetBorders(MultipleBorders.Outside, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);

                // With n codes the entries go to AK2 through AK(n+1), and the bottom border is
                // drawn on AK(n+1). For example, 3 codes fill AK2 to AK4 and the box closes at
                // AK4. With a null or empty list only the header AK1 is written.
                if (GlobalVars.GlobalListTaxesCodes != null && GlobalVars.GlobalListTaxesCodes.Count > 0)
                {
                    for (int i = 0; i < GlobalVars.GlobalListTaxesCodes.Count; i++)
                    {
                        wsItems.Cells["AK" + (i + 2).ToString()].Value = GlobalVars.GlobalListTaxesCodes[i].Id + " - " + GlobalVars.GlobalListTaxesCodes[i].Description;

                        wsItems.Cells["AK" + (i + 2).ToString()].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                    }

                    wsItems.Cells["AK" + (GlobalVars.GlobalListTaxesCodes.Count + 1).ToString()].Style.Borders.SetBorders(MultipleBorders.Bottom, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                }

                // This legend lists both the digit and the letter form for each choice.
                wsItems.Cells["AM1"].Value = Language.Translate(1010);
                wsItems.Cells["AM2"].Value = "1 ou S - " + Language.Translate(22);
                wsItems.Cells["AM3"].Value = "0 ou N - " + Language.Translate(23);

                wsItems.Cells["AM1"].Style.Borders.SetBorders(MultipleBorders.Outside, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AM2"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AM3"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AM3"].Style.Borders.SetBorders(MultipleBorders.Bottom, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);

                // Five client country codes select full unit names; any other code gets short
                // abbreviations. The numbers 1 to 5 are the unit of sale codes the AO legend
                // explains.
                bool isBR = SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 244 || SolroMex.ClientCountryCode == 238 || SolroMex.ClientCountryCode == 55 || SolroMex.ClientCountryCode == 258;

                wsItems.Cells["AO1"].Value = Language.Translate(805).Replace(":", "");
                wsItems.Cells["AO2"].Value = "1 - " + (isBR ? "Unidade" : "UND");
                wsItems.Cells["AO3"].Value = "2 - " + (isBR ? "Quilograma" : "Kg");
                wsItems.Cells["AO4"].Value = "3 - " + (isBR ? "Metros" : "M");
                wsItems.Cells["AO5"].Value = "4 - " + (isBR ? "Gramas" : "GM");
                wsItems.Cells["AO6"].Value = "5 - " + (isBR ? "Litros" : "LT");

                wsItems.Cells["AO1"].Style.Borders.SetBorders(MultipleBorders.Outside, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AO2"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AO3"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AO4"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AO5"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AO6"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AO6"].Style.Borders.SetBorders(MultipleBorders.Bottom, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);


                wsItems.Cells["AQ1"].Value = Language.Translate(38238);
                wsItems.Cells["AQ2"].Value = "0 - " + Language.Translate(23);
                wsItems.Cells["AQ3"].Value = "1 - " + Language.Translate(22);

                wsItems.Cells["AQ1"].Style.Borders.SetBorders(MultipleBorders.Outside, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AQ2"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AQ3"].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["AQ3"].Style.Borders.SetBorders(MultipleBorders.Bottom, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);

                // Built like the AK block, but from GlobalVars.GlobalListTaxes. Its header reuses
                // the translation given to the items column at index 29 (AD).
                wsItems.Cells["AS1"].Value = Language.Translate(40469);
                wsItems.Cells["AS1"].Style.Borders.SetBorders(MultipleBorders.Outside, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);

                // With n taxes the entries fill AS2 to AS(n+1), and the bottom border closes the
                // box at AS(n+1).
                if (GlobalVars.GlobalListTaxes != null && GlobalVars.GlobalListTaxes.Count > 0)
                {
                    for (int i = 0; i < GlobalVars.GlobalListTaxes.Count; i++)
                    {
                        wsItems.Cells["AS" + (i + 2).ToString()].Value = GlobalVars.GlobalListTaxes[i].Id + " - " + GlobalVars.GlobalListTaxes[i].Description;

                        wsItems.Cells["AS" + (i + 2).ToString()].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                    }

                    wsItems.Cells["AS" + (GlobalVars.GlobalListTaxes.Count + 1).ToString()].Style.Borders.SetBorders(MultipleBorders.Bottom, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                }

                // Bolds row 1 and autofits columns A to AY (index 50), which covers the data and
                // every legend column up to AS.
                for (int w = 0; w <= 50; w++)
                {
                    try
                    {
                        wsItems.Columns[w].Cells[0].Style.Font.Weight = ExcelFont.BoldWeight;
                        wsItems.Columns[w].AutoFit();
                    }
                    catch (Exception) { }
                }

                for (int w = 1; w < dtItemsGroups.Rows.Count + 1; w++)
                {
                    wsItems.Columns["D"].Cells[w].Style.NumberFormat = ("0.00");

                    wsItems.Columns["E"].Cells[w].Style.NumberFormat = ("0.00");

                    wsItems.Columns["F"].Cells[w].Style.NumberFormat = ("0.00");

                    wsItems.Columns["G"].Cells[w].Style.NumberFormat = ("0.00");

                    wsItems.Columns["H"].Cells[w].Style.NumberFormat = ("0.00");

                    wsItems.Columns["I"].Cells[w].Style.NumberFormat = ("0.00");
                }

                // The fiscal sheet is added only for client country code 55. For every other code
                // the workbook ends up with three sheets.
                if (SolroMex.ClientCountryCode == 55)
                {
                    // Headers are written by hand in row 1, and the query result is inserted from
                    // row 2 without its own headers. The 29 selected columns therefore map one to
                    // one onto A through AC.
                    wsFiscalBrasil = xlsFile.Worksheets.Add("Fiscal Brasil");

                    wsFiscalBrasil.Cells["A1"].Value = Language.Translate(4251);
                    wsFiscalBrasil.Cells["B1"].Value = "CFOP";
                    wsFiscalBrasil.Cells["C1"].Value = "NCM";
                    wsFiscalBrasil.Cells["D1"].Value = "Região NCM";
                    wsFiscalBrasil.Cells["E1"].Value = "CEST";
                    wsFiscalBrasil.Cells["F1"].Value = "Código ICMS";
                    wsFiscalBrasil.Cells["G1"].Value = "Aliquota ICMS";
                    wsFiscalBrasil.Cells["H1"].Value = "Código PIS Saída";
                    wsFiscalBrasil.Cells["I1"].Value = "Aliquota PIS Saída";
                    wsFiscalBrasil.Cells["J1"].Value = "COFINS Saída";
                    wsFiscalBrasil.Cells["K1"].Value = "Aliquota COFINS Saída";
                    wsFiscalBrasil.Cells["L1"].Value = "FCP";
                    wsFiscalBrasil.Cells["M1"].Value = "FCP ST";
                    wsFiscalBrasil.Cells["N1"].Value = "Redução de BC";
                    wsFiscalBrasil.Cells["O1"].Value = "MVAST";
                    wsFiscalBrasil.Cells["P1"].Value = "Redução de BC de ST";
                    wsFiscalBrasil.Cells["Q1"].Value = "ICMS ST";
                    wsFiscalBrasil.Cells["R1"].Value = "Percentual do diferimento";
                    wsFiscalBrasil.Cells["S1"].Value = "Aliq. cálc. crédito";
                    wsFiscalBrasil.Cells["T1"].Value = "Aliquota suportada pelo consumidor (ST)";
                    wsFiscalBrasil.Cells["U1"].Value = "Código de Beneficiário";
                    wsFiscalBrasil.Cells["V1"].Value = "Código de Serviço";
                    wsFiscalBrasil.Cells["W1"].Value = "Aliquota de Serviço";
                    wsFiscalBrasil.Cells["X1"].Value = "Aliquota de Serviço";
                    wsFiscalBrasil.Cells["Y1"].Value = "Código CST IBS/CBS";
                    wsFiscalBrasil.Cells["Z1"].Value = "Código cClassTrib IBS/CBS";
                    wsFiscalBrasil.Cells["AA1"].Value = "Alíquota Estadual IBS";
                    wsFiscalBrasil.Cells["AB1"].Value = "Alíquota Municipal IBS";
                    wsFiscalBrasil.Cells["AC1"].Value = "Alíquota Federal CBS";

                    // LEFT JOIN keeps every item, and an item without a fiscal row gets empty
                    // fiscal cells. Rows are ordered by item Id. Unlike the items sheet, no
                    // itemtype filter applies here.
                    dtItemsGroups = Db.CurrentDatabase.GetDataTable("SELECT items.`KeyId`, itemstaxesbrasil.`Cfop`, itemstaxesbrasil.`NcmCode`, itemstaxesbrasil.`NcmRegion`, itemstaxesbrasil.`CestCode`, itemstaxesbrasil.`IcmsCode`, itemstaxesbrasil.`IcmsTax`, " +
                        "itemstaxesbrasil.`PisOutCode`, itemstaxesbrasil.`PisOutTax`, itemstaxesbrasil.`CofinsOutCode`, itemstaxesbrasil.`CofinsOutTax`, " +
                        "itemstaxesbrasil.`FcpTax`, itemstaxesbrasil.`FcpSTTax`, itemstaxesbrasil.`RedBCTax`, itemstaxesbrasil.`MVASTTax`, itemstaxesbrasil.`RedBCSTTax`, itemstaxesbrasil.`ICMSSTTax`, itemstaxesbrasil.`DifTax`, itemstaxesbrasil.`CredSNTax`," +
                        "itemstaxesbrasil.`STTax`, itemstaxesbrasil.`BenefCode`, itemstaxesbrasil.`ISSCode`, itemstaxesbrasil.`ISSTax`, itemstaxesbrasil.`HoldISS`, itemstaxesbrasil.`IbsCbsCstCode`, itemstaxesbrasil.`IbsCbsClassificationCode`, itemstaxesbrasil.`IbsStateRate`, itemstaxesbrasil.`IbsMunicipalityRate`, itemstaxesbrasil.`CbsFederalRate`\r\n" +
                        "FROM items LEFT JOIN itemstaxesbrasil ON itemstaxesbrasil.`ItemKeyId` = items.`KeyId`\r\n" +
                        "ORDER BY items.`Id`;");

                    wsFiscalBrasil.InsertDataTable(dtItemsGroups, new InsertDataTableOptions()
                    {
                        ColumnHeaders = false,
                        StartRow = 1
                    });

                    // After insertion, columns F, H and J (IcmsCode, PisOutCode and CofinsOutCode
                    // by position) hold numeric ids. Each id is replaced by the Code of the record
                    // the provider returns for it. The loop starts at row 2 because row 1 is the
                    // header, and it runs up to the sheet's row count.
                    int num;
                    FiscalTaxesBrazilBE ticketReason;
                    FiscalTaxesBrazilProvider fiscalTaxesBrazilProvider = new FiscalTaxesBrazilProvider();
                    for (int i = 2; i <= wsFiscalBrasil.Rows.Count; i++)
                    {
                        ticketReason = null;
                        num = 0;
                        // Value is null for an item without a fiscal row. Then ToString yields
                        // null, TryParse fails and num stays 0. Get is still called with 0, but
                        // the num check sends such rows to the else branch, which writes 0.
                        int.TryParse(wsFiscalBrasil.Cells[$"F{i}"].Value?.ToString(), out num);
                        ticketReason = fiscalTaxesBrazilProvider.Get(num);
                        if (ticketReason != null && num != 0)
                        {
                            wsFiscalBrasil.Cells[$"F{i}"].Value = ticketReason.Code;
                        }
                        else
                        {
                            wsFiscalBrasil.Cells[$"F{i}"].Value = 0;
                        }
                        ticketReason = null;
                        num = 0;
                        // Same lookup for column J. An id for which the provider returns null is
                        // also written as 0.
                        int.TryParse(wsFiscalBrasil.Cells[$"J{i}"].Value?.ToString(), out num);
                        ticketReason = fiscalTaxesBrazilProvider.Get(num);
                        if (ticketReason != null && num != 0)
                        {
                            wsFiscalBrasil.Cells[$"J{i}"].Value = ticketReason.Code;
                        }
                        else
                        {
                            wsFiscalBrasil.Cells[$"J{i}"].Value = 0;
                        }
                        ticketReason = null;
                        num = 0;
                        int.TryParse(wsFiscalBrasil.Cells[$"H{i}"].Value?.ToString(), out num);
                        ticketReason = fiscalTaxesBrazilProvider.Get(num);
                        if (ticketReason != null && num != 0)
                        {
                            wsFiscalBrasil.Cells[$"H{i}"].Value = ticketReason.Code;
                        }
                        else
                        {
                            wsFiscalBrasil.Cells[$"H{i}"].Value = 0;
                        }
                        // NcmRegion is turned from a number into a letter: 0 becomes N, 1 becomes
                        // I, 2 becomes E and 3 becomes M. An empty or unparsable value parses to 0
                        // and so becomes N. Any other number is left in the cell unchanged.
                        num = 0;
                        int.TryParse(wsFiscalBrasil.Cells[$"D{i}"].Value?.ToString(), out num);
                        switch (num)
                        {
                            case 0:
                                wsFiscalBrasil.Cells["D" + i.ToString()].Value = "N";
                                break;
                            case 1:
                                wsFiscalBrasil.Cells["D" + i.ToString()].Value = "I";
                                break;
                            case 2:
                                wsFiscalBrasil.Cells["D" + i.ToString()].Value = "E";
                                break;
                            default:
                                if (num != 3)
                                {
                                    break;
                                }
                                wsFiscalBrasil.Cells["D" + i.ToString()].Value = "M";
                                break;
                        }
                    }

                    // Same bold-and-autofit pass as on the items sheet, over columns A to AY.
                    for (int w = 0; w <= 50; w++)
                    {
                        try
                        {
                            wsFiscalBrasil.Columns[w].Cells[0].Style.Font.Weight = ExcelFont.BoldWeight;
                            wsFiscalBrasil.Columns[w].AutoFit();
                        }
                        catch (Exception) { }
                    }
                }

                // Last sheet, for entities. wsItems is reassigned to it, while the items sheet
                // stays in the workbook.
                wsItems = xlsFile.Worksheets.Add(Language.Translate(30017));

                // The entity with KeyId '0' is excluded. The date of birth is formatted as
                // day/month/year in SQL, using DATE_FORMAT on MySQL and STRFTIME otherwise, so the
                // sheet receives text rather than a date value. The 23 columns fill A to W.
                dtItemsGroups = Db.CurrentDatabase.GetDataTable("select KeyId, Name, Vat, IdentificationNumber, Address, Neighborhood, PortNumber, complement, State, City, Country, PostalCode, MobilePhone1, Phone1, Fax1, Email1, Obs," + 
                    (Db.CurrentDatabase.DbType == DbTypes.MYSQL ? "DATE_FORMAT(DateOfBirth,'%d/%m/%Y') as DateOfBirth,": "STRFTIME('%d/%m/%Y', DateOfBirth) as DateOfBirth,")  + 
                    " EntityType, HoldingTaxType, DefaultPaymentMode, SalesMan, Balance from Entities Where KeyId <> '0';");

                // Example entity for an empty table. Its date of birth is given as text in the
                // same day/month/year form the query produces.
                if (dtItemsGroups.Rows.Count == 0)
                {
                    DataRow dr = dtItemsGroups.NewRow();
                    dr["KeyId"] = "1";
                    dr["Name"] = "Nome de Exemplo";
                    dr["Vat"] = "123456789";
                    dr["IdentificationNumber"] = "123456789";
                    dr["Address"] = "Rua de Exemplo";
                    dr["Neighborhood"] = "Bairro de exemplo";
                    dr["PortNumber"] = "25";
                    dr["complement"] = "Complemento teste";
                    dr["State"] = "Paranhos";
                    dr["City"] = "Porto";
                    dr["Country"] = "PT";
                    dr["PostalCode"] = "4200-000";
                    dr["MobilePhone1"] = "910001122";
                    dr["Phone1"] = "220001122";
                    dr["Fax1"] = "220001123";
                    dr["Email1"] = "exemplo@mail.com";
                    dr["Obs"] = "Obs";
                    dr["DateOfBirth"] = "01/01/1980";
                    dr["EntityType"] = "0";
                    dr["HoldingTaxType"] = "0";
                    dr["DefaultPaymentMode"] = "1";
                    dr["SalesMan"] = "0";
                    dr["Balance"] = "0";
                    dtItemsGroups.Rows.Add(dr);
                }

                // Positional renames for the 23 columns. Indexes 18 to 20 (S to U) are explained
                // by the legends in X, Y and Z, whose headers reuse the same translations.
                dtItemsGroups.Columns[0].ColumnName = Language.Translate(102);
                dtItemsGroups.Columns[1].ColumnName = Language.Translate(103);
                dtItemsGroups.Columns[2].ColumnName = Language.Translate(20002);
                dtItemsGroups.Columns[3].ColumnName = Language.Translate(14298);
                dtItemsGroups.Columns[4].ColumnName = Language.Translate(2504);
                dtItemsGroups.Columns[5].ColumnName = Language.Translate(46058);
                dtItemsGroups.Columns[6].ColumnName = Language.Translate(40091);
                dtItemsGroups.Columns[7].ColumnName = Language.Translate(30171);
                dtItemsGroups.Columns[8].ColumnName = Language.Translate(30819);
                dtItemsGroups.Columns[9].ColumnName = Language.Translate(4260);
                dtItemsGroups.Columns[10].ColumnName = Language.Translate(4261);
                dtItemsGroups.Columns[11].ColumnName = Language.Translate(4258);
                dtItemsGroups.Columns[12].ColumnName = Language.Translate(4266);
                dtItemsGroups.Columns[13].ColumnName = Language.Translate(4264);
                dtItemsGroups.Columns[14].ColumnName = Language.Translate(4265);
                dtItemsGroups.Columns[15].ColumnName = Language.Translate(4267);
                dtItemsGroups.Columns[16].ColumnName = Language.Translate(4274);
                dtItemsGroups.Columns[17].ColumnName = Language.Translate(4263);
                dtItemsGroups.Columns[18].ColumnName = Language.Translate(31804);
                dtItemsGroups.Columns[19].ColumnName = Language.Translate(30494);
                dtItemsGroups.Columns[20].ColumnName = Language.Translate(30813);
                dtItemsGroups.Columns[21].ColumnName = Language.Translate(4251) + " " + Language.Translate(31298);
                dtItemsGroups.Columns[22].ColumnName = Language.Translate(4271);

                wsItems.InsertDataTable(dtItemsGroups, new InsertDataTableOptions()
                {
                    ColumnHeaders = true,
                    StartRow = 0
                });

                // Here the legends start right after the last data column W. Each one is a header
                // cell plus a single cell that lists all codes in one line.
                wsItems.Cells["X1"].Value = Language.Translate(31804);
                wsItems.Cells["X2"].Value = "0 = " + Language.Translate(4235) + "1 = " + Language.Translate(14366);

                wsItems.Cells["X1"].Style.Borders.SetBorders(MultipleBorders.Outside, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["X2"].Style.Borders.SetBorders(MultipleBorders.Outside, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);

                wsItems.Cells["Y1"].Value = Language.Translate(30494);
                wsItems.Cells["Y2"].Value = "0 = " + Language.Translate(30492) + "; 1 = " + Language.Translate(30494) + "; 2 = " + Language.Translate(30493);

                wsItems.Cells["Y1"].Style.Borders.SetBorders(MultipleBorders.Outside, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["Y2"].Style.Borders.SetBorders(MultipleBorders.Outside, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);

                wsItems.Cells["Z1"].Value = Language.Translate(30813);

                // With a loaded payment mode list, each entry is written as "Id = Description" and
                // the entries are joined by semicolons; ids 1 and 2, for example, give "1 = …;2 =
                // …". Without a list, a fixed text of six modes is written instead.
                if (GlobalVars.GlobalListPaymentMode != null && GlobalVars.GlobalListPaymentMode.Count > 0)
                {
                    wsItems.Cells["Z2"].Value = string.Join(";", GlobalVars.GlobalListPaymentMode.Select(x => x.Id + " = " + x.Description));
                }
                else
                {
                    wsItems.Cells["Z2"].Value = "1 = Pronto; 2 = 15Dias; 3 = 30Dias; 4 = 60Dias; 5 = 90Dias; 6 = 120Dias;";
                }
                wsItems.Cells["Z1"].Style.Borders.SetBorders(MultipleBorders.Outside, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                wsItems.Cells["Z2"].Style.Borders.SetBorders(MultipleBorders.Outside, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Medium);
                // Autofits columns A to Z, covering the 23 data columns and the three legends.
                for (int w = 0; w <= 25; w++)
                {
                    try
                    {
                        wsItems.Columns[w].Cells[0].Style.Font.Weight = ExcelFont.BoldWeight;
                        wsItems.Columns[w].AutoFit();
                    }
                    catch (Exception) { }
                }

                // SaveOptions.XlsDefault selects the XLS format for the file written to fullPath.
                xlsFile.Save(fullPath, SaveOptions.XlsDefault);

                return true;
            }
            catch (Exception e)
            {
                // Any failure, whether from the database, a lookup or the save, is logged and
                // reported to the caller only as false.
                Log.Write(e);
                return false;
            }
        }
    }
}
