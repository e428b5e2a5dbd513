/*
 * Builds the attribute-price grid for the current item, shows and removes a modal spinner dialog,
 * and starts an item lookup by key on a background thread. LoadItemAttributesPrices does nothing
 * unless the item-attributes license module is active. When it runs, it empties
 * _hboxAttributesPrices, turns each stored price combination into a dynamic row keyed by attribute
 * name, and packs a new grid that also receives the primary tax value of the tax chosen in cmbTax.
 * ShowSpin stores its dialog in the shared dialog field, and DestroySpin destroys whatever that
 * field holds. PopulateItemInformation calls CleanUp before it starts PopulateItem on tItemSearch.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using Gtk;
using System.Dynamic;
using RalnoRa.Utils;
using RalnoRa.Business;
using RalnoRa.Entities;
using static RalnoRa.Utils.Extensions;
using static RalnoRa.Utils.Localization;
using NLog;
using RalnoRa.License;

namespace XRest
{
    public partial class ItemUI : Window
    {
        private void LoadItemAttributesPrices()
        {
            // When the module is off, the method returns before the box is cleared, so whatever it
            // already shows stays in place.
            if (RalnoRa.Utils.SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.ItemAttributes) == false)
            {
                return;
            }

            // Takes the children out of the box so that a reload does not put a second grid beside
            // the old one.
            foreach (Gtk.Widget c in _hboxAttributesPrices)
            {
                _hboxAttributesPrices.Remove(c);
            }

            // If any of these is missing, the box stays empty after the clearing above.
            if (_currentItem != null && _currentItem.AttributeInfo != null && !string.IsNullOrEmpty(_currentItem.KeyId) &&
                _currentItem.AttributeInfo.Attributes != null)
            {
                try
                {
                    if (_currentItem.AttributeInfo.AttributePriceInfo.HasPrices)
                    {
                        // Only attributes flagged AskPrice become grid columns. Each one is
                        // cloned, and a "Qualquer" value is inserted at position 0 of the clone's
                        // Values, ahead of the real values.
                        List<ItemAttribute> listAttributes = new List<ItemAttribute>();
                        foreach (ItemAttribute attr in _currentItem.AttributeInfo.Attributes)
                        {
                            if (attr.AskPrice == true)
                            {
                                var clon = attr.Clone();
                                clon.Values.Insert(0, new ItemAttributeValue { Value = "Qualquer" });
                                listAttributes.Add(clon);
                            }
                        }
                        List<ExpandoObject> dataSource = new List<ExpandoObject>();
                        foreach (ItemAttributePrices prices in _currentItem.AttributeInfo.AttributePriceInfo.Prices)
                        {
                            // The row is filled through IDictionary so that column names known
                            // only at runtime, the attribute names, can be added. The fixed keys
                            // are the five tax-included price levels, the purchase price and the
                            // raw attributes key.
                            IDictionary<string, object> row = new ExpandoObject();
                            List<ItemAttributeElement> attributeElements = ItemAttributeElement.FromKey(prices.AttributesKey);
                            row.Add("Price1", prices.Price1.TaxIncludedPrice);
                            row.Add("Price2", prices.Price2.TaxIncludedPrice);
                            row.Add("Price3", prices.Price3.TaxIncludedPrice);
                            row.Add("Price4", prices.Price4.TaxIncludedPrice);
                            row.Add("Price5", prices.Price5.TaxIncludedPrice);
                            row.Add("PurchasePrice", prices.PurchasePrice.TaxIncludedPrice);
                            row.Add("ItemAttributesKey", prices.AttributesKey);
                            // Worked example: the columns are Size and Color, and the key holds
                            // the single element Size with value id 3. For Size, the element
                            // matches and value 3's text is stored under "Size". For Color, the
                            // name differs, so "Color" is set to null. A null placed earlier is
                            // overwritten when a later element matches and its value id is found.
                            foreach (ItemAttribute attribute in listAttributes)
                            {
                                foreach (ItemAttributeElement attributeElement in attributeElements)
                                {
                                    if (attributeElement.AttributeName.Equals(attribute.Name))
                                    {
                                        ItemAttributeValue attrValue = attribute.Values.FirstOrDefault(x => x.Id == attributeElement.ItemAttributeValueId);
                                        if (attrValue != null)
                                        {
                                            if (!row.ContainsKey(attribute.Name))
                                            {
                                                row.Add(attribute.Name, attrValue.Value);
                                            }
                                            else
                                            {
                                                row[attribute.Name] = attrValue.Value;
                                            }
                                        }
                                    }
                                    else if (!row.ContainsKey(attribute.Name))
                                    {
                                        row.Add(attribute.Name, null);
                                    }
                                }
                            }
                            dataSource.Add((ExpandoObject)row);
                        }
                        // The tax value depends on the tax currently selected in cmbTax and on the
                        // configured region, so the grid follows the item's tax combo at load
                        // time.
                        decimal taxValue = _taxCodeProvider.GetPrimaryTaxValue(_taxList[cmbTax.Active].Id, RalnoRa.Utils.GlobalVars.GlobalXConfigBE.RegionId);
                        ItemAttributePricesGridWidget attributePricesGrid = new ItemAttributePricesGridWidget(listAttributes, dataSource, taxValue);
                        _hboxAttributesPrices.PackStart(attributePricesGrid, true, true, 1);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while building rows or the grid is logged and swallowed, which
                    // leaves the box without a grid.
                    Log.Write(ex);
                }
            }
        }

        /// <summary>
        /// Each call creates a new undecorated modal dialog, transient for this window and always
        /// centred, with an animated spinner and a translated caption. The dialog replaces the one
        /// in the dialog field, so DestroySpin reaches only the latest one.
        /// </summary>
        public void ShowSpin()
        {
            this.dialog = new Dialog();
            this.dialog.SetSizeRequest(ViewUtils.scale(300), ViewUtils.scaleHeight(149));
            this.dialog.Modal = true;
            this.dialog.TransientFor = this;
            this.dialog.TypeHint = Gdk.WindowTypeHint.Dialog;
            Fixed fix = new Fixed();
            dialog.VBox.Add(fix);

            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, ViewUtils.scale(300), ViewUtils.scaleHeight(150));

            Gtk.Image image;
            image = new Gtk.Image();
            image.PixbufAnimation = new Gdk.PixbufAnimation(Constant.PathImageControls + "spinner.gif");
            image.Show();
            dialog.Decorated = false;
            dialog.Modal = true;
            dialog.Opacity = 50.0;
            dialog.WindowPosition = Gtk.WindowPosition.CenterAlways;
            fix.Put(image, ViewUtils.scale(112), ViewUtils.scaleHeight(30));
            fix.ShowAll();
            Pango.FontDescription fontDescription = Pango.FontDescription.FromString("Sans " + ViewUtils.scale(10).ToString());
            Gtk.Label label = new Gtk.Label();
            SkinUtilsUI.Font.SetLabelFont(label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            label.Text = RalnoRa.Utils.Localization.Language.Translate(2044);
            fix.Put(label, ViewUtils.scale(30), ViewUtils.scaleHeight(110));
            this.dialog.ShowAll();
        }

        public void DestroySpin()
        {
            if (this.dialog != null)
                this.dialog.Destroy();
        }

        /// <summary>
        /// CleanUp runs first, so the form is reset even when the key field is blank; a blank or
        /// whitespace-only key stops there.
        /// </summary>
        private void PopulateItemInformation()
        {
            CleanUp();
            if (txtKeyId.Text.Trim() != "")
            {
                // A reserved key only triggers an information message; the search still starts
                // afterwards.
                if (ItemBE.Reserved.ReservedItems.Contains(txtKeyId.Text.Trim()))
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(14214));
                }
                // The delegate reads the untrimmed txtKeyId.Text when the thread runs. The thread
                // is kept in tItemSearch.
                tItemSearch = new Thread(delegate ()
                { PopulateItem(txtKeyId.Text); });
                tItemSearch.Start();
            }
        }
    }
}
