/*
 * Imports item detail lines from a text file whose layout is described by a saved PDT definition,
 * and also builds the extra-field panels, loads document types and series, and starts new
 * documents for this view model. ImportPDT loads and clones the definition, lets
 * InvalidPDTDefinition turn a directory into a single file (possibly through the
 * RequestSelectPDTFile event), and reads every non-empty line. It then parses those lines on a
 * BackgroundWorker into ItemDetailImport records, collecting per-line messages in a list and an
 * error flag that both worker delegates share. The completion handler passes the records to the
 * sales manager, refreshes the view, reports either the message list or a success message, and
 * then calls PDTUtils.MoveFilePDT on the file. LoadVars calls LoadDocumentTypes before reading the
 * series list, and every InitializeNewDocument overload ends in one private method that first asks
 * CanInitializeNewDocument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using RalnoRa.GC.Core.Utils;

using RalnoRa.GC.Core.Model;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class SalesDocumentViewModel : RalnoRa.Framework.ViewModelBase<ItemTransactionDocument>, System.ComponentModel.IDataErrorInfo, RalnoRa.Framework.ISubscriber, RalnoRa.Utils.ICachedViewModel
    {
        /// <summary>
        /// Runs the PDT import command; the parameter is not read. Each early return below comes
        /// before any detail is touched. Once the worker starts, the method returns at once, and
        /// the document only changes later, when RunWorkerCompleted calls ImportDetails with the
        /// gathered records.
        /// </summary>
        protected void ImportPDT(RalnoRa.Framework.CommandParameter param)
        {
            // Filled by the DoWork delegate and read by the RunWorkerCompleted delegate; both
            // capture this local, so nothing else hands the records from the worker to the
            // document.
            List<ItemDetailImport> newDetails;

            // A null result means no layout has been saved yet; the warning below then offers the
            // dlg command so the user can open the definition editor instead of importing.
            PDTDocumentDefinition pdt_DocumentDefinition = RalnoRa.Framework.ConfigHelper.Load<PDTDocumentDefinition>(RalnoRa.Framework.SecondaryIdMode.Type);

            // The command shown on the warning messages; invoking it runs
            // PDTDocumentDefinitionButton, which raises RequestPDTDocumentDefinition when someone
            // is subscribed.
            RalnoRa.Framework.DelegateCommand<RalnoRa.Framework.CommandParameter> dlg = new RalnoRa.Framework.DelegateCommand<RalnoRa.Framework.CommandParameter>("showPdt", PDTDocumentDefinitionButton);
            // Both delegates capture these. Every rejected field or line appends a translated
            // message carrying its 1-based line number and sets error, and the completion handler
            // later appends the sales manager's own errors, so the user sees one combined list.
            List<string> importErrors = new List<string>();
            bool error = false;


            if (pdt_DocumentDefinition == null)
            {
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Utils.Localization.Language.Translate(33805),
                            RalnoRa.Utils.Localization.Language.Translate(33830),
                            RalnoRa.Utils.Localization.Language.Translate(33831), dlg, RalnoRa.Framework.ViewMessageImage.Warning);

                return;

            }
            // The import works on a copy because InvalidPDTDefinition may overwrite FilePath with
            // a file picked from a directory; that change then lands on the copy and not on the
            // instance returned by ConfigHelper.Load.
            PDTDocumentDefinition pdtDocumentDefinition = pdt_DocumentDefinition.Clone();

            // A true result stops the import. For a directory a false result normally means
            // FilePath now names one file. When several files exist and nothing handles
            // RequestSelectPDTFile, however, the path is still the directory, and the File.Exists
            // check below stops the import with its warning.
            if (this.InvalidPDTDefinition(pdtDocumentDefinition))
            {
                return;
            }
            if (!File.Exists(pdtDocumentDefinition.FilePath))
            {
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Utils.Localization.Language.Translate(33805),
                                RalnoRa.Utils.Localization.Language.Translate(33832),
                                RalnoRa.Utils.Localization.Language.Translate(33831), dlg, RalnoRa.Framework.ViewMessageImage.Warning);
                return;

            }
            // Starts empty so the zero-length check below also covers a file that yields no text.
            string[] lines = new string[] { };
            try
            {
                // The file is opened read-only and shared for reading. Any exception while opening
                // or reading is caught below, and the import ends with a warning.
                using (FileStream fs = File.Open(pdtDocumentDefinition.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    Byte[] info = new Byte[fs.Length];
                    fs.Read(info, 0, (int)fs.Length);
                    // Rewinds to the first byte so the StreamReader that follows reads the whole
                    // file as text.
                    fs.Position = 0;
                    // With no encoding given, StreamReader decodes as UTF-8 unless a byte order
                    // mark names another encoding.
                    string readText = new StreamReader(fs).ReadToEnd();
                    lines = readText.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch
            {
                // Covers every failure of the read, such as a locked or vanished file, with one
                // generic warning; nothing has been changed yet.
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(39314), RalnoRa.Utils.Localization.Language.Translate(39418));
                return;
            }

            // The file exists but holds only line breaks or nothing at all.
            if (lines.Length == 0)
            {
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(33855), RalnoRa.Utils.Localization.Language.Translate(33856));
                return;
            }
            // When the document already has details and the detail manager's validation fails, the
            // last detail is removed before importing, so the imported lines are appended after
            // the valid details only.
            if (this._presenter.CurrentDocument.Details.Count >= 1 && !this._presenter.SalesManager.DetailManager.ValidateDetail(true))
            {
                this._presenter.CurrentDocument.Details.RemoveAt(this._presenter.CurrentDocument.Details.Count - 1);
            }
            newDetails = new List<ItemDetailImport>();
            // DoWork runs on a thread-pool thread. RunWorkerCompleted is raised on the
            // synchronization context that called RunWorkerAsync, which is where the document is
            // actually updated.
            BackgroundWorker importLinesBackgroundWorker = new BackgroundWorker();
            importLinesBackgroundWorker.DoWork +=
                delegate (object o, DoWorkEventArgs args)
                {
                    // An exception stops parsing of the remaining lines but is caught here, so the
                    // worker still completes normally and the records gathered so far are imported
                    // by the completion handler.
                    try
                    {


                        // The two layouts number positions differently. With a separator, the
                        // PosIni values are 1-based field numbers; in fixed-width mode they are
                        // 0-based character offsets paired with a Length.
                        if (pdtDocumentDefinition.UseSeparator)
                        {

                            for (int idx = 0; idx < lines.Length; idx++)
                            {
                                // Every character of Character acts as a separator on its own. For
                                // example, Character ";" turns "ABC;2;3;1" into the fields ABC, 2,
                                // 3 and 1.
                                string[] valuesLine = lines[idx].Split(pdtDocumentDefinition.Character.ToCharArray());

                                // The reference field must exist: ReferencePosIni 1 picks ABC in
                                // the example above, while 0 or a number past the field count
                                // rejects the whole line with a message.
                                if (pdtDocumentDefinition.ReferencePosIni > 0 && pdtDocumentDefinition.ReferencePosIni <= valuesLine.Length)
                                {
                                    ItemBE item = null;
                                    string itemKey = valuesLine[pdtDocumentDefinition.ReferencePosIni - 1]?.Trim();
                                    // The key is checked with ItemExists before FindItem. An
                                    // unknown key and a FindItem null result report the same
                                    // message, with the line number and the key.
                                    if (_presenter.SalesManager.DetailManager.ItemExists(itemKey))
                                    {
                                        ItemDetailImport newDetail;
                                        SalesDocumentDetailManager manager = this._presenter.SalesManager.DetailManager;
                                        string attributesKey = null;
                                        // FindItem returns the item, fills attributesKey by ref
                                        // and returns qtyMultiple, which scales every imported
                                        // quantity for this line; for example, qtyMultiple 12 and
                                        // an amount field of 2 give Quantity 24.
                                        item = manager.FindItem(itemKey, true, _presenter.SalesManager.IsPurchase, ref attributesKey, out decimal qtyMultiple, null);

                                        if (item != null)
                                        {
                                            // The attribute key text from FindItem is turned into
                                            // the attribute element stored on the record,
                                            // alongside the item's KeyId.
                                            var itemAttributeKey = RalnoRa.Entities.ItemAttributeElement.FromKey(attributesKey);

                                            newDetail = new ItemDetailImport
                                            {
                                                KeyId = item.KeyId,
                                                Attributes = itemAttributeKey
                                            };

                                            // AmountPosIni 0 means the file has no amount field.
                                            // Quantity is then left unset here, unlike fixed-width
                                            // mode, which falls back to qtyMultiple.
                                            if (pdtDocumentDefinition.AmountPosIni > 0)
                                            {
                                                // The 1-based position is checked against the field
                                                // count; AmountPosIni 3 on a two-field line records
                                                // an error, and the line is still imported without a
                                                // quantity.
                                                if (pdtDocumentDefinition.AmountPosIni - 1 < valuesLine.Length)
                                                {
                                                    if (RalnoRa.Utils.StringUtils.TryGetDecimal(valuesLine[pdtDocumentDefinition.AmountPosIni - 1], out decimal amountImported))
                                                    {
                                                        // Stock documents accept zero quantities and other
                                                        // documents need a positive one. A negative value,
                                                        // or a zero on a non-stock document, is skipped
                                                        // without any message, leaving Quantity unset.
                                                        if (!_presenter.SalesManager.IsStock)
                                                        {
                                                            if (amountImported > 0)
                                                            {
                                                                newDetail.Quantity = amountImported * qtyMultiple;
                                                            }
                                                        }
                                                        else if (amountImported >= 0)
                                                        {
                                                            newDetail.Quantity = amountImported * qtyMultiple;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33833, new string[] { (idx + 1).ToString() }));
                                                        error = true;
                                                    }
                                                }
                                                else
                                                {
                                                    importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33834, new string[] { (idx + 1).ToString() }));
                                                    error = true;
                                                }
                                            }

                                            // Only a positive price is assigned. Zero or negative
                                            // prices are skipped without a message, whereas the
                                            // fixed-width branch also accepts zero.
                                            if (pdtDocumentDefinition.PriceUnitPosIni > 0)
                                            {
                                                if (pdtDocumentDefinition.PriceUnitPosIni - 1 < valuesLine.Length)
                                                {
                                                    if (RalnoRa.Utils.StringUtils.TryGetDecimal(valuesLine[pdtDocumentDefinition.PriceUnitPosIni - 1], out decimal puImported))
                                                    {
                                                        if (puImported > 0)
                                                        {
                                                            newDetail.NetPrice = puImported ;
                                                        }


                                                    }
                                                    else
                                                    {
                                                        importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33835, new string[] { (idx + 1).ToString() }));
                                                        error = true;
                                                    }
                                                }
                                                else
                                                {
                                                    importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33836, new string[] { (idx + 1).ToString() }));
                                                    error = true;
                                                }
                                            }

                                            // int.TryParse with default styles allows surrounding
                                            // spaces and a sign. A negative warehouse number
                                            // parses but is ignored without a message.
                                            if (pdtDocumentDefinition.WarehousePosIni > 0)
                                            {
                                                if (pdtDocumentDefinition.WarehousePosIni - 1 < valuesLine.Length)
                                                {
                                                    if (int.TryParse(valuesLine[pdtDocumentDefinition.WarehousePosIni - 1], out int warehouseImported))
                                                    {
                                                        if (warehouseImported >= 0)
                                                        {
                                                            newDetail.Warehouse = warehouseImported;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33837, new string[] { (idx + 1).ToString() }));
                                                        error = true;
                                                    }
                                                }
                                                else
                                                {
                                                    importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33838, new string[] { (idx + 1).ToString() }));
                                                    error = true;
                                                }
                                            }
                                            // The record is added even when some of its fields
                                            // produced errors above, so a line with a bad price
                                            // still imports its item and quantity.
                                            manager.CurrentDetail.State = DetailStateType.New;
                                            newDetails.Add(newDetail);
                                        }
                                        else
                                        {
                                            importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33839, new string[] { (idx + 1).ToString(), itemKey }));
                                            error = true;
                                        }
                                    }
                                    else
                                    {
                                        importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33839, new string[] { (idx + 1).ToString(), itemKey }));
                                        error = true;
                                    }
                                }
                                else
                                {
                                    // The reference field number is 0 or larger than the number of
                                    // fields on this line.
                                    importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33840, new string[] { (idx + 1).ToString() }));
                                    error = true;
                                }
                            }

                        }
                        else
                        {
                            // Fixed-width layout: each field is cut with Substring(offset, length)
                            // and trimmed before parsing.
                            for (int idx = 0; idx < lines.Length; idx++)
                            {
                                // ValidateLength decides whether the offset and length fit this
                                // line; only then is Substring called, so a short line is reported
                                // instead of throwing. For example, offset 0 and length 6 on "ABC
                                // 0002" give "ABC   ", trimmed to ABC.
                                if (PDTUtils.ValidateLength(pdtDocumentDefinition.ReferencePosIni, pdtDocumentDefinition.ReferenceLength, lines[idx].Length))
                                {
                                    ItemBE item = null;
                                    string itemKey = lines[idx].Substring(pdtDocumentDefinition.ReferencePosIni, pdtDocumentDefinition.ReferenceLength).Trim();
                                    if (_presenter.SalesManager.DetailManager.ItemExists(itemKey))
                                    {
                                        ItemDetailImport newDetail;
                                        SalesDocumentDetailManager manager = this._presenter.SalesManager.DetailManager;
                                        // In this layout the detail manager is reinitialised
                                        // before each FindItem call, one call per line that has a
                                        // known key.
                                        manager.Init(false, false);
                                        string attributesKey = null;
                                        item = manager.FindItem(itemKey, true, _presenter.SalesManager.IsPurchase, ref attributesKey, out decimal qtyMultiple, null);
                                        if (item != null)
                                        {
                                            var itemAttributeKey = RalnoRa.Entities.ItemAttributeElement.FromKey(attributesKey);

                                            newDetail = new ItemDetailImport
                                            {
                                                KeyId = item.KeyId,
                                                Attributes = itemAttributeKey
                                            };

                                            // A fixed-width field counts as configured when its
                                            // offset is 0 or more and its length is positive; a
                                            // length of 0 means the file has no amount field.
                                            if (pdtDocumentDefinition.AmountPosIni >= 0 && pdtDocumentDefinition.AmountLength > 0)
                                            {
                                                if (PDTUtils.ValidateLength(pdtDocumentDefinition.AmountPosIni, pdtDocumentDefinition.AmountLength, lines[idx].Length))
                                                {
                                                    if (RalnoRa.Utils.StringUtils.TryGetDecimal(lines[idx].Substring(pdtDocumentDefinition.AmountPosIni, pdtDocumentDefinition.AmountLength).Trim(), out decimal amountImported))
                                                    {
                                                        // The quantity may be split over two fields, a whole
                                                        // part and a decimal part. The decimal text must
                                                        // parse by itself, then it is appended after a comma
                                                        // to the whole part and parsed again. For example,
                                                        // "0012" and "05" give "12,05"; how that is read
                                                        // depends on StringUtils.TryGetDecimal. If this
                                                        // joined parse fails, Quantity stays unset without a
                                                        // message.
                                                        if (pdtDocumentDefinition.AmountDecimalPosIni >= 0 && pdtDocumentDefinition.AmountDecimalLength > 0)
                                                        {
                                                            if (PDTUtils.ValidateLength(pdtDocumentDefinition.AmountDecimalPosIni, pdtDocumentDefinition.AmountDecimalLength, lines[idx].Length))
                                                            {
                                                                string decimalAmountText = lines[idx].Substring(pdtDocumentDefinition.AmountDecimalPosIni, pdtDocumentDefinition.AmountDecimalLength).Trim();
                                                                if (RalnoRa.Utils.StringUtils.TryGetDecimal(decimalAmountText, out decimal decimalAmountImported))
                                                                {
                                                                    if (RalnoRa.Utils.StringUtils.TryGetDecimal(amountImported.ToString() + "," + decimalAmountText, out decimal valueImported))
                                                                    {
                                                                        if (!_presenter.SalesManager.IsStock)
                                                                        {
                                                                            if (valueImported > 0)
                                                                            {
                                                                                newDetail.Quantity = valueImported * qtyMultiple;
                                                                            }
                                                                        }
                                                                        else if (valueImported >= 0)
                                                                        {
                                                                            newDetail.Quantity = valueImported * qtyMultiple;
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // The decimal part did not parse; an error is
                                                                    // recorded but the line still gets a quantity from
                                                                    // the whole part alone, under the same sign rules.
                                                                    importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33841, new string[] { (idx + 1).ToString() }));
                                                                    error = true;
                                                                    if (!_presenter.SalesManager.IsStock)
                                                                    {
                                                                        if (amountImported > 0)
                                                                        {
                                                                            newDetail.Quantity = amountImported * qtyMultiple;
                                                                        }
                                                                    }
                                                                    else if (amountImported >= 0)
                                                                    {
                                                                        newDetail.Quantity = amountImported * qtyMultiple;
                                                                    }

                                                                }
                                                            }
                                                            else
                                                            {
                                                                // The decimal field does not fit the line; as above,
                                                                // an error is recorded and the whole part is used as
                                                                // the quantity.
                                                                importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33842, new string[] { (idx + 1).ToString() }));
                                                                error = true;
                                                                if (!this._presenter.SalesManager.IsStock)
                                                                {
                                                                    if (amountImported > 0)
                                                                    {
                                                                        newDetail.Quantity = amountImported * qtyMultiple;
                                                                    }
                                                                }
                                                                else if (amountImported >= 0)
                                                                {
                                                                    newDetail.Quantity = amountImported * qtyMultiple;
                                                                }
                                                            }
                                                        }
                                                        else if (!this._presenter.SalesManager.IsStock)
                                                        {
                                                            if (amountImported > 0)
                                                            {
                                                                newDetail.Quantity = amountImported * qtyMultiple;
                                                            }
                                                        }
                                                        else if (amountImported >= 0)
                                                        {
                                                            newDetail.Quantity = amountImported * qtyMultiple;
                                                        }

                                                    }
                                                    else
                                                    {
                                                        importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33843, new string[] { (idx + 1).ToString() }));
                                                        error = true;
                                                    }
                                                }
                                                else
                                                {
                                                    importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33844, new string[] { (idx + 1).ToString() }));
                                                    error = true;
                                                }
                                            }
                                            else
                                            {
                                                // With no amount field, each line counts as one unit
                                                // times qtyMultiple; qtyMultiple 1 gives Quantity 1,
                                                // and a non-positive multiple leaves Quantity unset.
                                                if (qtyMultiple > 0)
                                                {
                                                    newDetail.Quantity = qtyMultiple;
                                                }
                                            }

                                            // The price follows the same whole and decimal pattern
                                            // as the amount. Here a price of zero is accepted, and
                                            // the joined whole-and-decimal value is assigned
                                            // without any sign check.
                                            if (pdtDocumentDefinition.PriceUnitPosIni >= 0 && pdtDocumentDefinition.PriceUnitLength > 0)
                                            {
                                                if (PDTUtils.ValidateLength(pdtDocumentDefinition.PriceUnitPosIni, pdtDocumentDefinition.PriceUnitLength, lines[idx].Length))
                                                {
                                                    if (RalnoRa.Utils.StringUtils.TryGetDecimal(lines[idx].Substring(pdtDocumentDefinition.PriceUnitPosIni, pdtDocumentDefinition.PriceUnitLength).Trim(), out decimal priceUnitImported))
                                                    {
                                                        if (pdtDocumentDefinition.PriceUnitDecimalPosIni >= 0 && pdtDocumentDefinition.PriceUnitDecimalLength > 0)
                                                        {
                                                            if (PDTUtils.ValidateLength(pdtDocumentDefinition.PriceUnitDecimalPosIni, pdtDocumentDefinition.PriceUnitDecimalLength, lines[idx].Length))
                                                            {
                                                                string decimalPriceUnitText = lines[idx].Substring(pdtDocumentDefinition.PriceUnitDecimalPosIni, pdtDocumentDefinition.PriceUnitDecimalLength).Trim();
                                                                if (RalnoRa.Utils.StringUtils.TryGetDecimal(decimalPriceUnitText, out decimal decimalPriceUnitImported))
                                                                {
                                                                    if (RalnoRa.Utils.StringUtils.TryGetDecimal(priceUnitImported.ToString() + "," + decimalPriceUnitText, out decimal valueImported))
                                                                    {
                                                                        newDetail.NetPrice = valueImported;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // The decimal part of the price did not parse; an
                                                                    // error is recorded and the whole part is used as
                                                                    // the price when it is zero or more.
                                                                    importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33845, new string[] { (idx + 1).ToString() }));
                                                                    error = true;
                                                                    if (priceUnitImported >= 0)
                                                                    {
                                                                        newDetail.NetPrice = priceUnitImported;
                                                                    }

                                                                }
                                                            }
                                                            else
                                                            {
                                                                // The decimal price field does not fit the line; the
                                                                // whole-part price is used after recording the
                                                                // error.
                                                                importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33846, new string[] { (idx + 1).ToString() }));
                                                                error = true;
                                                                if (priceUnitImported >= 0)
                                                                {
                                                                    newDetail.NetPrice = priceUnitImported;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (priceUnitImported >= 0)
                                                            {
                                                                newDetail.NetPrice = priceUnitImported;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33847, new string[] { (idx + 1).ToString() }));
                                                        error = true;
                                                    }
                                                }
                                                else
                                                {
                                                    importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33848, new string[] { (idx + 1).ToString() }));
                                                    error = true;
                                                }

                                            }

                                            // The warehouse is read from its own fixed-width
                                            // field; a negative number parses but is ignored
                                            // without a message.
                                            if (pdtDocumentDefinition.WarehousePosIni >= 0 && pdtDocumentDefinition.WarehouseLength > 0)
                                            {
                                                if (PDTUtils.ValidateLength(pdtDocumentDefinition.WarehousePosIni, pdtDocumentDefinition.WarehouseLength, lines[idx].Length))
                                                {
                                                    if (int.TryParse(lines[idx].Substring(pdtDocumentDefinition.WarehousePosIni, pdtDocumentDefinition.WarehouseLength).Trim(), out int warehouseImported))
                                                    {
                                                        if (warehouseImported >= 0)
                                                        {
                                                            newDetail.Warehouse = warehouseImported;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33849, new string[] { (idx + 1).ToString() }));
                                                        error = true;
                                                    }
                                                }
                                                else
                                                {
                                                    importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33850, new string[] { (idx + 1).ToString() }));
                                                    error = true;
                                                }
                                            }

                                            // As in the separator branch, the record is added even
                                            // when some of its fields were rejected above.
                                            newDetails.Add(newDetail);
                                        }
                                        else
                                        {
                                            importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33839, new string[] { (idx + 1).ToString(), itemKey }));
                                            error = true;
                                        }
                                    }
                                    else
                                    {
                                        importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33839, new string[] { (idx + 1).ToString(), itemKey }));
                                        error = true;
                                    }

                                }
                                else
                                {
                                    // ValidateLength rejected the reference offset and length for
                                    // this line, so nothing from it is imported.
                                    importErrors.Add(RalnoRa.Utils.Localization.Language.Translate(33852, new string[] { (idx + 1).ToString() }));
                                    error = true;
                                }
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                        // Shows the exception text after a translated prefix. Lines after the
                        // failing one are not parsed, and records already added to newDetails are
                        // still imported.
                        RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(38725) + ex.Message.ToString());
                    }
                };
            // Applies the parsed records to the document and reports the outcome; it runs after
            // DoWork whether parsing finished or stopped on an exception.
            importLinesBackgroundWorker.RunWorkerCompleted +=
                delegate (object o, RunWorkerCompletedEventArgs args)
                {
                    // All records go to ImportDetails in one call, even when error is already set
                    // from parsing; any errors it returns are merged into the same message list
                    // below.
                    var result = this._presenter.SalesManager.ImportDetails(newDetails, true, null, false);

                    // After the import, the tax summary is rebuilt, the new detail is selected and
                    // property changes are raised so bound views show the added lines.
                    FillCollumnResumeTaxList();

                    this.SelectNewDetail();


                    this.RaiseProperties();

                    if (!result.Success)
                    {
                        error = true;
                        importErrors.AddRange(result.ErrorList);
                    }
                    // Either one warning listing every collected message is shown, or a plain
                    // success message when neither parsing nor ImportDetails reported a problem.
                    if (error)
                    {
                        MessageDispatcher.ShowMessageList(RalnoRa.Utils.Localization.Language.Translate(34114),
                                                RalnoRa.Utils.Localization.Language.Translate(34113),
                                                importErrors, RalnoRa.Framework.MessageButton.OK, RalnoRa.Framework.ViewMessageImage.Warning);
                    }
                    else
                    {
                        RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Utils.Localization.Language.Translate(33853),
                            RalnoRa.Utils.Localization.Language.Translate(33854));
                    }
                    // Runs after the message, whether or not errors occurred, so a file with
                    // rejected lines is still passed to MoveFilePDT.
                    PDTUtils.MoveFilePDT(pdtDocumentDefinition.FilePath);
                };

            // Starts the worker and returns immediately; ImportPDT finishes before any line is
            // parsed.
            importLinesBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Returns true when the import must stop. A definition that is not a directory always
        /// passes, and its file is checked by the caller. For a directory, FilePath is replaced
        /// with the one .txt or .csv file found there, or with the file a RequestSelectPDTFile
        /// handler chooses.
        /// </summary>
        private bool InvalidPDTDefinition(PDTDocumentDefinition pdtDocumentDefinition)
        {
            if (pdtDocumentDefinition.IsDirectory)
            {
                if (Directory.Exists(pdtDocumentDefinition.FilePath))
                {
                    // GetFiles without a SearchOption lists only the top level of the directory,
                    // so files in subfolders are not found.
                    string[] dirTxt = Directory.GetFiles(pdtDocumentDefinition.FilePath, "*.txt");
                    string[] dirCsv = Directory.GetFiles(pdtDocumentDefinition.FilePath, "*.csv");

                    // For example, one .txt and no .csv gives 1 and that file is used directly,
                    // while one of each gives 2 and the user is asked to choose.
                    int numeroFicheirosEncontrados = dirTxt.Length + dirCsv.Length;

                    if (numeroFicheirosEncontrados > 0)
                    {
                        if (numeroFicheirosEncontrados == 1)
                        {
                            if (dirTxt.Length != 0)
                            {
                                pdtDocumentDefinition.FilePath = dirTxt[0];
                            }
                            else
                            {
                                pdtDocumentDefinition.FilePath = dirCsv[0];
                            }

                            return false;
                        }
                        else
                        {
                            // With several candidates, the handler receives the directory path and
                            // must set Handled and selectedFile. Handled false stops the import
                            // without a message here. With no subscriber, this block is skipped
                            // and the method returns false at the end with FilePath still naming
                            // the directory.
                            if (RequestSelectPDTFile != null)
                            {
                                var RequestSelectPDTFileArgs = new RequestSelectPDTFileEventArgs(pdtDocumentDefinition.FilePath);
                                this.RequestSelectPDTFile?.Invoke(this, RequestSelectPDTFileArgs);

                                if (RequestSelectPDTFileArgs.Handled)
                                {
                                    pdtDocumentDefinition.FilePath = RequestSelectPDTFileArgs.selectedFile;
                                    return false;
                                }
                                else
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The directory exists but holds no .txt or .csv file.
                        RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(33805),
                                               RalnoRa.Utils.Localization.Language.Translate(38726));
                        return true;
                    }
                }
                else
                {
                    // The configured directory does not exist; the warning offers the same
                    // definition button as ImportPDT.
                    RalnoRa.Framework.DelegateCommand<RalnoRa.Framework.CommandParameter> dlg = new RalnoRa.Framework.DelegateCommand<RalnoRa.Framework.CommandParameter>("showPdt", PDTDocumentDefinitionButton);
                    RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Utils.Localization.Language.Translate(33805),
                                           RalnoRa.Utils.Localization.Language.Translate(38727),
                                            RalnoRa.Utils.Localization.Language.Translate(33831), dlg, RalnoRa.Framework.ViewMessageImage.Warning);
                    return true;
                }

            }



            return false;

        }

        /// <summary>
        /// The target of the dlg command on the warnings; the parameter is not read. It raises
        /// RequestPDTDocumentDefinition, passing this view model in the event args, and does
        /// nothing when no handler is attached.
        /// </summary>
        private void PDTDocumentDefinitionButton(RalnoRa.Framework.CommandParameter obj)
        {


            if (this.RequestPDTDocumentDefinition != null)
            {

                var args = new RequestEventArgsViewModel(this);
                RequestPDTDocumentDefinition(this, args);
            }
        }



        /// <summary>
        /// Points the header extra-field holder at the current document and the detail holder at
        /// the current document and CurrentDetail, then rebuilds both view-model dictionaries and
        /// their panels. The inner block runs on every call; forceCreation only decides whether the
        /// new dictionaries are handed to HeaderExtraFields and DetailExtraFields.
        /// </summary>
        public void CreateExtraFieldsPanels(bool forceCreation = false)
        {
            _headerExtraFields.Document = _presenter.CurrentDocument;
            _detailExtraFields.SalesDocument = _presenter.CurrentDocument;
            _detailExtraFields.Detail = CurrentDetail;

            {
                // The links held by the previous view models are cleared before the dictionaries
                // are replaced with new instances.
                if (_headerExtraFieldsViewModels != null)
                {
                    foreach (var model in _headerExtraFieldsViewModels.Values)
                    {
                        model.ClearLinks();
                    }
                }
                if (_detailsExtraFieldsViewModels != null)
                {
                    foreach (var model in _detailsExtraFieldsViewModels.Values)
                    {
                        model.ClearLinks();
                    }
                }

                // Both dictionaries are keyed by table Name; Dictionary.Add throws if two single
                // extra tables share a name.
                _headerExtraFieldsViewModels = new Dictionary<string, ExtraFieldsViewModel>();
                _detailsExtraFieldsViewModels = new Dictionary<string, ExtraFieldsViewModel>();

                foreach (var singleExtraTable in _headerExtraFields.SingleExtraTables)
                {
                    var entityExtraFieldAvailableViewModel = new ExtendableExtraFieldsViewModel(_headerExtraFields, singleExtraTable);
                    // Each header table's view model is linked to this view model's
                    // HeaderExtraFields.ExtObj path under the name ExtObject before it is stored
                    // by table name.
                    LinkTo(entityExtraFieldAvailableViewModel, $"{nameof(HeaderExtraFields)}.ExtObj", "ExtObject", false);
                    _headerExtraFieldsViewModels.Add(singleExtraTable.Name, entityExtraFieldAvailableViewModel);
                }

                // The header panels are created only after every header table view model exists
                // and is linked; the detail panels follow the same order below.
                MainWindowViewModel.CreateSingleExtraTablePanels(this, ViewId, _headerExtraFields, "uiHeaderExtraFieldsPanel");

                foreach (var singleExtraTable in _detailExtraFields.SingleExtraTables)
                {
                    var entityExtraFieldAvailableViewModel = new ExtendableExtraFieldsViewModel(_detailExtraFields, singleExtraTable);
                    LinkTo(entityExtraFieldAvailableViewModel, $"{nameof(DetailExtraFields)}.ExtObj", "ExtObject", false);
                    _detailsExtraFieldsViewModels.Add(singleExtraTable.Name, entityExtraFieldAvailableViewModel);
                }

                MainWindowViewModel.CreateSingleExtraTablePanels(this, ViewId, _detailExtraFields, "uiDetailExtraFieldsPanel");
            }            
            // With forceCreation true, the rebuilt dictionaries stay in the fields but are not
            // assigned to the two extra-field objects.
            if (!forceCreation)
            {
                HeaderExtraFields.ExtraFieldsViewModels = _headerExtraFieldsViewModels;
                DetailExtraFields.ExtraFieldsViewModels = _detailsExtraFieldsViewModels;
            }
        }

        /// <summary>
        /// Loads the lists a new document needs. Document types come first, then the series list.
        /// The series id strings are taken from the _documentsSeriesList field straight after
        /// DocumentSeriesList is assigned. Extra-field definitions for header and detail are then
        /// loaded, and both payment verifications are reset.
        /// </summary>
        private void LoadVars()
        {
            LoadDocumentTypes();

            DocumentSeriesList = _presenter.GetDocumentsSeriesListForNew();

            _documentsSeriesIdList = (from x in _documentsSeriesList select x.Id.ToString()).ToList();

            EntityExtraFieldHelper.Load(_headerExtraFields);
            EntityExtraFieldHelper.Load(_detailExtraFields);

            _presenter.ResetVerificationMbwayPayment();
            _presenter.ResetVerificationGuitaPayment();
        }

        /// <summary>
        /// Fills three fields: the types offered to the user, the full list of type keys, and a
        /// key-to-text dictionary. The first matching branch wins: stock, then a set _nature, then
        /// sales, then any other type. Duplicate KeyIds are skipped by ContainsKey, so the first
        /// occurrence is kept.
        /// </summary>
        private void LoadDocumentTypes()
        {
            if (_presenter.DocumentType == EDocumentType.Stock)
            {
                _documentsTypesList = _presenter.GetStockDocumentsTypesList();
                _completeDocumentsTypesKeyIdList = (from x in _documentsTypesList select x.KeyId).ToList();
                _documentsTypesKeyIdList = new Dictionary<string, string>();
                foreach (var documentTypeKeyId in _documentsTypesList)
                {
                    // For stock documents the dictionary maps each KeyId to itself; the other
                    // branches map it to the Description.
                    if (!_documentsTypesKeyIdList.ContainsKey(documentTypeKeyId.KeyId))
                    {
                        _documentsTypesKeyIdList.Add(documentTypeKeyId.KeyId, documentTypeKeyId.KeyId);
                    }
                }
            }
            else if (_nature != null)
            {
                // The offered list is filtered by the nature's key, while the complete key list
                // comes from the unfiltered call.
                _documentsTypesList = _presenter.GetDocumentsTypesList(_nature.KeyId);
                _completeDocumentsTypesKeyIdList = (from x in _presenter.GetDocumentsTypesList() select x.KeyId).ToList();
                List<string> invoicesTypesFiltersList = new List<string>();
                // A type enters the dictionary when its InvoiceType is one of these eight codes,
                // differs from the nature's KeyId, and its DocumentType equals the current
                // document type as an int.
                invoicesTypesFiltersList.AddRange(new string[] { "FT", "FS", "VD", "FR", "ND", "NC", "FTF", "FRF" });
                _documentsTypesKeyIdList = new Dictionary<string, string>();
                foreach (XConfigDocumentsTypesBE docType in _presenter.GetDocumentsTypesList())
                {
                    foreach (string filter in invoicesTypesFiltersList)
                    {
                        if (docType.InvoiceType == filter && docType.InvoiceType != _nature.KeyId)
                        {
                            if (docType.DocumentType == (int)_presenter.DocumentType)
                            {
                                if (!_documentsTypesKeyIdList.ContainsKey(docType.KeyId))
                                {
                                    _documentsTypesKeyIdList.Add(docType.KeyId, docType.Description);
                                }
                            }
                        }
                    }
                }
            }
            else if (_presenter.DocumentType == EDocumentType.Sales)
            {
                _documentsTypesList = _presenter.GetDocumentsTypesList();
                _completeDocumentsTypesKeyIdList = (from x in _documentsTypesList select x.KeyId).ToList();
                List<string> invoicesTypesFiltersList = new List<string>();
                // Without a nature, sales documents use six codes, with no nature exclusion and no
                // DocumentType comparison.
                invoicesTypesFiltersList.AddRange(new string[] { "FT", "FS", "VD", "FR", "ND", "NC" });
                _documentsTypesKeyIdList = new Dictionary<string, string>();
                foreach (XConfigDocumentsTypesBE docType in _presenter.GetDocumentsTypesList())
                {
                    foreach (string filter in invoicesTypesFiltersList)
                    {
                        if (docType.InvoiceType == filter)
                        {
                            if (!_documentsTypesKeyIdList.ContainsKey(docType.KeyId))
                            {
                                _documentsTypesKeyIdList.Add(docType.KeyId, docType.Description);
                            }
                        }
                    }
                }
            }
            else
            {
                // Any other document type sets the two lists only; _documentsTypesKeyIdList keeps
                // whatever value it had before.
                _documentsTypesList = _presenter.GetDocumentsTypesList();
                _completeDocumentsTypesKeyIdList = (from x in _documentsTypesList select x.KeyId).ToList();
            }
        }

        #region Public Methods

        /// <summary>
        /// Starts a new document with no command action, no duplicate and onLoading false, so the
        /// salesman is also set for POS mode.
        /// </summary>
        public bool InitializeNewDocument(bool resetDocument)
        {
            return InitializeNewDocument(null, resetDocument, null);
        }

        /// <summary>
        /// onLoading true skips SetSalesmanToPosMode; the other steps are the same.
        /// </summary>
        public bool InitializeNewDocument(bool resetDocument, bool onLoading)
        {
            return InitializeNewDocument(null, resetDocument, null, onLoading);
        }

        /// <summary>
        /// Passes askedQuestionForChanges through to CanInitializeNewDocument together with the
        /// command's action.
        /// </summary>
        private bool InitializeNewDocumentForExistingDocs(CommandParameter commandParameter, bool resetDocument, bool askedQuestionForChanges)
        {
            return InitializeNewDocument(commandParameter, resetDocument, null, false, askedQuestionForChanges);
        }

        /// <summary>
        /// Returns false and changes nothing when CanInitializeNewDocument refuses; a null
        /// commandParameter passes a null action. Otherwise the presenter starts the new document,
        /// with duplicate passed through (null in every overload shown). Then come the salesman
        /// setting unless loading, the tax summary, the property notifications and the Guita
        /// payment reset, and the method returns true.
        /// </summary>
        private bool InitializeNewDocument(CommandParameter commandParameter, bool resetDocument, ItemTransactionDocument duplicate, bool onLoading = false, bool askedQuestionForChanges = false)
        {
            if (!this.CanInitializeNewDocument(commandParameter?.Action, askedQuestionForChanges)) return false;

            // Inicializar o gestor dos documentos.
            _presenter.InitializeNew(resetDocument, duplicate);

            if (!onLoading)
            {
                SetSalesmanToPosMode();
            }
            FillCollumnResumeTaxList();

            this.RaisePropertyChanged(nameof(ModelDigitalArchive));
            this.RaisePropertyChanged(nameof(CurrentDetailItemKeyId));

            this.RaisePropertyChanged(nameof(ShowCashierItemsTotal));

            _presenter.ResetVerificationGuitaPayment();

            return true;
        }

        #endregion
    }
}
