/*
 * Shows a grid of price configurations for an item, with one column per item attribute followed by
 * five menu prices and a purchase price, and lets the user switch the shown prices between
 * tax-included and net. The constructor keeps the caller's attribute list, config list and tax
 * rate, builds a DataTable whose column names match the keys read from each ExpandoObject, wraps
 * it in an XDctrListView and fills it. Toggling the checkbox flips the tax mode, rewrites the
 * prices inside the shared config objects, so the caller sees the change too, and then refills the
 * table. Row activations on the grid are passed on to subscribers of RowActivated.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
  public class ItemAttributePricesGridWidget : BinContainer
  {
    decimal _currentItemTax;
    /// <summary>
    /// Target mode for the next conversion in CheckAttributePrices: true converts the stored prices
    /// to tax-included, false converts them to net.
    /// </summary>
    bool _taxIncludedPrices = true;

    DataTable _dt;
    XDctrListView _grid;
    List<ItemAttribute> _itemAttributes;
    List<ExpandoObject> _priceConfigs;

    public delegate void RowActivateHandler(int line, Gtk.TreeViewColumn column);
    /// <summary>
    /// Backing delegate for RowActivated; it is null until a handler subscribes.
    /// </summary>
    RowActivateHandler rowActivated;

    public event RowActivateHandler RowActivated
    {
      add { rowActivated += value; }
      remove { rowActivated -= value; }
    }

    public ItemAttributePricesGridWidget(List<ItemAttribute> itemAttributes,
                                         List<ExpandoObject> priceConfigs,
                                         decimal currentItemTax)
    {
      _itemAttributes = itemAttributes;
      _priceConfigs = priceConfigs;
      _currentItemTax = currentItemTax;

      MyBuild();
    }

    void MyBuild()
    {
      var mainContainer = new Gtk.VBox();

      _dt = new DataTable();

      // Each attribute gets a string column named after it, and RaiseGridProperties reads the
      // config key of the same name to fill it.
      foreach (ItemAttribute attribute in _itemAttributes)
      {
        var dataColumn = new DataColumn(attribute.Name, typeof(string));
        _dt.Columns.Add(dataColumn);
      }

      //LBL Preco 1, Preco 2, Preco 3, Preco 4, Preco 5, Preço de compra

      var col1 = new DataColumn("Price1", typeof(decimal));
      _dt.Columns.Add(col1);

      var col2 = new DataColumn("Price2", typeof(decimal));
      _dt.Columns.Add(col2);

      var col3 = new DataColumn("Price3", typeof(decimal));
      _dt.Columns.Add(col3);

      var col4 = new DataColumn("Price4", typeof(decimal));
      _dt.Columns.Add(col4);

      var col5 = new DataColumn("Price5", typeof(decimal));
      _dt.Columns.Add(col5);

      var col6 = new DataColumn("PurchasePrice", typeof(decimal));
      _dt.Columns.Add(col6);

      // The grid is built over the empty table, and its rows are filled later by
      // RaiseGridProperties.
      _grid = new XDctrListView(_dt);

      _grid.SetActiveRowColor(SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut, SkinUtilsUI.LoadedSkin.SkinButton.LabelFontColor);
      _grid.ShowLineColor = true;
      _grid.Resizable = true;
      _grid.RowActivated += _grid_RowActivated;
      // Each column spec is a comma-separated header, DataTable column name and alignment, as
      // built by GetColumns.
      _grid.SetColumnsProperties(GetColumns());

      Gtk.CheckButton cbTaxes = new Gtk.CheckButton(Language.Translate(33775)); //Mostrar preços sem imposto
      SkinUtilsUI.Font.SetLabelFont(cbTaxes.Children[0] as Gtk.Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
      cbTaxes.Active = false;
      cbTaxes.Toggled += CbTaxes_Toggled;

      mainContainer.PackStart(_grid, true, true, 5);
      mainContainer.PackStart(cbTaxes, false, false, 5);

      this.Add(mainContainer);
      // The first fill runs after the grid is packed and before ShowAll, so the widget appears
      // with its rows.
      RaiseGridProperties(_priceConfigs);
      this.ShowAll();
    }

    private void _grid_RowActivated(int line, Gtk.TreeViewColumn column)
    {
      // The null check drops activations when no handler has subscribed.
      if (rowActivated != null) rowActivated(line, column);
    }

    /// <summary>
    /// Attribute columns use the attribute name as both header and field and are left-aligned,
    /// while the price columns get translated headers and are right-aligned. Because the specs go
    /// into a HashSet, identical entries collapse into one.
    /// </summary>
    public string[] GetColumns()
    {
      var columns = new HashSet<string>();

      //Atributte Columns
      foreach (ItemAttribute attribute in _itemAttributes)
      {
        columns.Add(attribute.Name + "," + attribute.Name + ",left");
      }

      //Price Columns
      columns.Add(Language.Translate(33613) + ",Price1,right");  // RES Preços de menu 1
      columns.Add(Language.Translate(33614) + ",Price2,right");  // RES Preços de menu 2
      columns.Add(Language.Translate(33615) + ",Price3,right");  // RES Preços de menu 3
      columns.Add(Language.Translate(33616) + ",Price4,right");  // RES Preços de menu 4
      columns.Add(Language.Translate(33617) + ",Price5,right");  // RES Preços de menu 5
      columns.Add(Language.Translate(33612) + ",PurchasePrice,right"); // RES Preços de compra

      return columns.ToArray();
    }

    /// <summary>
    /// Clear removes the rows but keeps the columns, so the table's schema from MyBuild stays
    /// valid. Every config must carry a key for each attribute name and for the six price names.
    /// </summary>
    public void RaiseGridProperties(List<ExpandoObject> priceConfigs)
    {
      _priceConfigs = priceConfigs;
      _dt.Clear();

      foreach (IDictionary<string, object> log in _priceConfigs)
      {
        var dr = _dt.NewRow();

        foreach (ItemAttribute attribute in _itemAttributes)
          dr[attribute.Name] = log[attribute.Name] == null ? "Qualquer" : log[attribute.Name];

        dr["Price1"] = log["Price1"];
        dr["Price2"] = log["Price2"];
        dr["Price3"] = log["Price3"];
        dr["Price4"] = log["Price4"];
        dr["Price5"] = log["Price5"];
        dr["PurchasePrice"] = log["PurchasePrice"];
        _dt.Rows.Add(dr);
      }
      // Hands the refilled table to the grid so it redraws.
      _grid.ModifyDataTable(_dt);
    }

    void CbTaxes_Toggled(object sender, EventArgs e)
    {
      // A checked box means net prices are shown, so the flag is the negation of Active.
      _taxIncludedPrices = !(sender as Gtk.CheckButton).Active;
      // The prices are converted before the refill so that the grid shows the converted values.
      CheckAttributePrices();
      RaiseGridProperties(_priceConfigs);
    }

    public void CheckAttributePrices()
    {
      foreach (IDictionary<string, object> log in _priceConfigs)
      {
        // Each price must be stored as a boxed decimal, because a value of another type or a null
        // value makes the cast throw.
        decimal makPrice = (decimal)log["Price1"];
        decimal makPrice2 = (decimal)log["Price2"];
        decimal makPrice3 = (decimal)log["Price3"];
        decimal makPrice4 = (decimal)log["Price4"];
        decimal makPrice5 = (decimal)log["Price5"];
        decimal cost = (decimal)log["PurchasePrice"];

        // The checkbox starts unchecked while _taxIncludedPrices starts true, so the first check
        // converts the shown prices to net and unchecking again converts them back to tax-included.
        if (_taxIncludedPrices)
        {
          log["Price1"] = Calculate.CalculateTaxIncludedPrice(makPrice, _currentItemTax);
          log["Price2"] = Calculate.CalculateTaxIncludedPrice(makPrice2, _currentItemTax);
          log["Price3"] = Calculate.CalculateTaxIncludedPrice(makPrice3, _currentItemTax);
          log["Price4"] = Calculate.CalculateTaxIncludedPrice(makPrice4, _currentItemTax);
          log["Price5"] = Calculate.CalculateTaxIncludedPrice(makPrice5, _currentItemTax);
          log["PurchasePrice"] = Calculate.CalculateTaxIncludedPrice(cost, _currentItemTax);
        }
        else
        {
          log["Price1"] = Calculate.CalculateNetPrice(makPrice, _currentItemTax);
          log["Price2"] = Calculate.CalculateNetPrice(makPrice2, _currentItemTax);
          log["Price3"] = Calculate.CalculateNetPrice(makPrice3, _currentItemTax);
          log["Price4"] = Calculate.CalculateNetPrice(makPrice4, _currentItemTax);
          log["Price5"] = Calculate.CalculateNetPrice(makPrice5, _currentItemTax);
          log["PurchasePrice"] = Calculate.CalculateNetPrice(cost, _currentItemTax);
        }
      }
    }
  }
}
