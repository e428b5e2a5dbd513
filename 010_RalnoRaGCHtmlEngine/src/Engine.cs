/*
 * Opens layouts (HTML, SMS or document-type List & Label) in an HtmlEditor dialog, either
 * read-only for preview or editable for design. Callers pass sample data in several shapes.
 * GetCorrectLayoutData reduces that data to one object, such as a table row, a report value, a
 * list element or a reshaped item transaction document, and the editor builds its variables from
 * that object's properties. Preview replaces "<<Key>>" tags with example values through
 * GetProcessedStream, except for document-type layouts, which load their raw content. Design
 * writes the accepted content back into the Layout, rebuilds its SHA-256 hash and thumbnail, and
 * reports whether anything was stored.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Utils.Engines;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using Document = RalnoRa.Entities.Document;
using FuelTaxDescriptor = RalnoRa.Entities.FuelTaxDescriptor;
using RalnoRa.GC.Reports.Model;
using System.Data;
using RalnoRa.GC.HtmlEngine.View;
using RalnoRa.GC.HtmlEngine.EditorHTML;
using Microsoft.Win32;
using System.Diagnostics;

namespace RalnoRa.GC.HtmlEngine
{
    /// <summary>
    /// Holds no state: every member is static, and each call builds its own editor and streams.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// Preview a Layout
        /// </summary>
        /// <param name="layout">Layout to preview</param>
        /// <param name="exampleData">Data container that will be used to access the properties</param>
        public static void Preview(Layout layout, Object exampleData)
        {
            // Same as the three-argument overload, with no injectable parameters.
            Preview(layout, exampleData, null);
        }

        public static void Preview(Layout layout, Object exampleData, List<ReportPrintParameter> injectableData)
        {
            //Check the passed parameters
            if (exampleData == null)
            {
                // Only exampleData is checked here, and the message text comes from the
                // localization table.
                throw new ArgumentNullException(Language.Translate(45193));
            }

            //Check if we need to get the correct data
            Object parameterData = GetCorrectLayoutData(exampleData, layout);

            //And setup the Designer in Display mode
            DesingTypes desingTypes;
            // The layout type selects the editor mode. ListAndLabel maps to Dok only when the
            // content type is Document, and every other combination falls back to Html.
            if (layout.LayoutType == LayoutTypes.Html)
            {
                desingTypes = DesingTypes.Html;
            }
            else if (layout.LayoutType == LayoutTypes.SMS)
            {
                desingTypes = DesingTypes.Sms;
            }
            else if (layout.LayoutType == LayoutTypes.ListAndLabel && layout.ContentType == LayoutProjectType.Document)
            {
                desingTypes = DesingTypes.Dok;
            }
            else
                desingTypes = DesingTypes.Html;
            // The editor receives the reduced sample and the injectable parameters, so its
            // variable lists match the data being shown.
            HtmlEditor he = new HtmlEditor(parameterData, injectableData, desingTypes);

            if (desingTypes == DesingTypes.Dok)
            {
                // Dok content is loaded as stored, with no tag substitution.
                he.htmlEditorControl.LoadHtmlStream(layout.Content);
            }
            else
            {
                // The substitution receives parameterData, so its variables come from the picked
                // sample rather than the caller's container.
                Stream aux = GetProcessedStream(layout, parameterData, injectableData);
                he.htmlEditorControl.LoadHtmlStream(aux);
            }
            // Set after loading, so the dialog acts as a read-only preview; the result of
            // ShowDialog is not used.
            he.htmlEditorControl.AllowEdit = false;
            he.ShowDialog();
        }

        /// <summary>
        /// Gets a Layout tha's content points to a Stream processed with sample data.
        /// This can be handy for "Preview" functionalities
        /// </summary>
        /// <param name="layout">The layout</param>
        /// <param name="exampleData">The data object</param>
        /// <returns>Returns the layout content stream</returns>
        private static Stream GetProcessedStream(Layout layout, Object exampleData, List<ReportPrintParameter> injectableData)
        {
            // With no sample there is nothing to substitute, so null is returned instead of a
            // stream; for example, an empty DataView reduces to null.
            if (exampleData == null)
                return null;

            string result = null;

            //Check if we need to add the HTML Parser
            string leftSide = "<<";
            string rightSide = ">>";
            // Html layouts keep the tag brackets HTML-encoded, so "<<Name>>" must be matched as
            // "&lt;&lt;Name&gt;&gt;".
            if (layout.LayoutType == LayoutTypes.Html)
            {
                leftSide = "&lt;&lt;";
                rightSide = "&gt;&gt;";
            }

            try
            {
                //Handle the Variables
                TextVariableGenerator tvGenerator = new TextVariableGenerator();
                // Each generated variable carries a Key, which is matched inside the tag brackets,
                // and an ExampleValue, which is the replacement text.
                List<TextVariable> variables = tvGenerator.GetVariables(exampleData);
                tvGenerator.AllowImages = layout.LayoutType == LayoutTypes.Html;

                //Setup the TextLayout
                TextLayout tl = new TextLayout();
                // TextLayout parses the layout's stored content, and its Content stream holds the
                // body text read next.
                tl.FromStream(layout);

                //Read to a string
                string textContent = "";
                // The body is read as UTF-8 and is written back as UTF-8 below, so the encoding
                // stays the same through substitution.
                using (StreamReader sr = new StreamReader(tl.Content, Encoding.UTF8))
                {
                    textContent = sr.ReadToEnd();
                }
                result = textContent;
                //<< EXP >> Variables
                for (int i = 0; i < variables.Count; i++)
                {
                    // Variables with a null ExampleValue are skipped, so their tags stay as
                    // literal text. string.Replace replaces every occurrence: on an Html layout,
                    // Key "Total" with value 12.5 turns each "&lt;&lt;Total&gt;&gt;" into "12.5".
                    if (variables[i].ExampleValue != null)
                    {
                        result = result.Replace(leftSide + variables[i].Key + rightSide, variables[i].ExampleValue.ToString());
                    }
                }

                //Setup the content
                MemoryStream wstream = new MemoryStream();
                // The writer is not disposed, because disposing a StreamWriter closes the
                // MemoryStream that is returned. Encoding.UTF8 makes it write a byte-order mark
                // first.
                StreamWriter sw = new StreamWriter(wstream, Encoding.UTF8);
                sw.Write(result);
                sw.Flush();
                // The stream is rewound so the editor reads it from the beginning.
                wstream.Seek(0, SeekOrigin.Begin);
                wstream.Position = 0;
                return wstream;
            }
            catch (Exception e)
            {
                string layoutName = layout?.Name;
                // Any failure while reading or substituting is wrapped in a localized message
                // carrying the layout name, with the original exception kept as the inner
                // exception.
                throw new Exception(Language.Translate(45194, layoutName), e);
            }
        }

        /// <summary>
        /// This checks what type of context we have passed, and properly handles the object info to use
        /// </summary>
        /// <param name="obj">The passed context</param>
        /// <param name="layout"></param>
        /// <param name="index"></param>
        /// <returns>Returns the object to properly use with the Variable Handling Structure</returns>
        private static Object GetCorrectLayoutData(Object obj, Layout layout, int index = 0)
        {
            // The checks run in a fixed order: an exact DataView first, then any ReportBase
            // including subclasses, then types whose direct base is GenericReport, then any
            // generic type. Everything else goes to the item transaction handling. A type two
            // levels below GenericReport fails the BaseType test and falls through to the later
            // checks.
            Object ret = null;
            // obj must be non-null, because GetType throws on null.
            Type objType = obj.GetType();

            if (objType == typeof(DataView))
            {
                ret = HandleDataView(obj as DataView);
            }
            else if (obj is ReportBase)
            {
                ret = HandleReportBase((ReportBase)obj);
            }
            else if (objType.BaseType == typeof(GenericReport))
            {
                // index defaults to 0, and no caller in this class passes another value.
                ret = HandleGenericReport(obj, index);
            }
            else if (objType.IsGenericType)
            {
                // Generic types other than List<> and ObservableCollection<> end up as null in
                // HandleGenericList.
                ret = HandleGenericList(obj, objType, index);
            }
            else //Item Transaction
            {
                // Objects that are not item transaction documents come back unchanged.
                ret = HandleItemTransactionDocument(obj, layout);
            }
            return ret;
        }

        private static object HandleDataView(DataView view)
        {
            Type type;
            // The view's underlying Table is converted into a list of objects, and its first
            // element becomes the sample.
            var paramList = Collections.ToList(view.Table, out type);

            // An empty table gives null, meaning no sample.
            if (paramList.Count <= 0)
            {
                return null;
            }

            return paramList[0];
        }

        /// <summary>
        /// Gets the first value from the ReportBase to be tested
        /// </summary>
        /// <param name="rep"></param>
        /// <returns></returns>
        private static Object HandleReportBase(ReportBase rep)
        {
            // When there are no values, a new default instance of ValuesType is returned, so the
            // editor still has an object of the right type to list properties from.
            if (rep.Values != null && rep.Values.Count > 0)
            {
                return rep.Values[0];
            }
            else
            {
                return Activator.CreateInstance(rep.ValuesType);
            }
        }

        /// <summary>
        /// Gets the first element of the generic report, or sends null
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private static object HandleGenericReport(Object obj, int index)
        {
            // Details must be an IList with at least one element; otherwise the method returns
            // null.
            if (((GenericReport)obj).Details is IList col && col.Count > 0)
            {
                return col[index];
            }
            return null;
        }

        /// <summary>
        /// Gets the first element of the List, or generates one if it's empty
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="objType"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private static object HandleGenericList(Object obj, Type objType, int index)
        {
            // Only List<T> and ObservableCollection<T> are recognised; any other generic type
            // returns null.
            if (objType.GetGenericTypeDefinition() == typeof(List<>) ||
                objType.GetGenericTypeDefinition() == typeof(System.Collections.ObjectModel.ObservableCollection<>)) //It is a list
            {
                IList objLst = obj as IList;
                if (objLst.Count > 0)
                {
                    return objLst[index];
                }
                else //Try to create an instance
                {
                    try
                    {
                        //Get the underlying type
                        Type instanceType = objLst.GetType().GetGenericArguments().Single();
                        return Activator.CreateInstance(instanceType);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reshapes an item transaction document so the sample matches what the layout prints. The
        /// valued check, the country rewrites and the fuel-tax folding clone the document before
        /// changing it. The item-group sort, however, replaces Details on whichever document is
        /// current at that point.
        /// </summary>
        private static object HandleItemTransactionDocument(Object obj, Layout layout)
        {
            Object ret = obj;
            // Applies only when the layout's entity type derives from ItemTransactionDocument, and
            // then obj is cast directly, so it must be one. A null layout, as passed by
            // Design(text, ...), returns obj unchanged.
            if (layout != null && layout.EntityType.InheritsFrom(typeof(ItemTransactionDocument)))
            {
                ItemTransactionDocument doc = (ItemTransactionDocument)obj;
                // For non-valued document types, a clone has its values cleared, so the preview
                // shows no amounts while the caller's document keeps them.
                if (!doc.TypeEntity.IsValued)
                {
                    doc = doc.Clone(true, false, true);
                    ret = doc;
                    doc.ClearValues();
                }

                if (doc is SalesDocument)
                {
                    SalesDocument saleDoc = (SalesDocument)doc;
                    // Both lists are replaced on doc itself, before any clone below: deductions
                    // start with one empty InvoiceDeduction, and fuel taxes start empty.
                    saleDoc.InvoiceDeductions = new List<InvoiceDeduction> { new InvoiceDeduction() };
                    saleDoc.FuelTaxes = new List<FuelTaxDescriptor>();

                    // The three rewrites below run only when ClientCountryCode is 351.
                    if (SolroMex.ClientCountryCode == 351)
                    {
                        // hack: eliminar os guias transporte que constam no campo reference
                        if (saleDoc.DocumentReferences.Any(x => x.DestinationDocumentGuid == saleDoc.Guid && x.RelationType == DocumentRelationType.Transport))
                        {
                            // Each rewrite clones again before removing details, so the earlier
                            // objects keep their full detail lists.
                            saleDoc = (SalesDocument)saleDoc.Clone(true, false, true);

                            // Advance lines move from Details into InvoiceDeductions with their
                            // signs removed by Math.Abs; for example, an advance line with Total
                            // -100 becomes a deduction with Total 100. The Identifier reads
                            // DetailReferences[0], so each advance line needs at least one
                            // reference.
                            List<SalesDocumentDetail> deductionList = saleDoc.Details
                                .Where(x => ((SalesDocumentDetail)x).Item.ItemType == (int)ItemType.Advance)
                                .ToList();

                            // Removals iterate a separate list copy, so Details is not changed
                            // while it is being enumerated.
                            for (int i = 0; i < deductionList.Count; i++)
                            {
                                saleDoc.Details.Remove(deductionList[i]);
                                InvoiceDeduction invoiceDeduction = new InvoiceDeduction()
                                {
                                    Description = deductionList[i].Description,
                                    Identifier = deductionList[i].DetailReferences[0].OriginDocIdentifier,
                                    Total = Math.Abs(deductionList[i].Total),
                                    NetAmount = Math.Abs(deductionList[i].TotalNetAmount),
                                    TaxAmount = Math.Abs(deductionList[i].TotalTaxAmount)
                                };
                                saleDoc.InvoiceDeductions.Add(invoiceDeduction);
                            }
                        }
                        // Negative EcoTax or ReturnablePackage lines get the same move, but
                        // without an Identifier. Positive lines of those types stay as ordinary
                        // details.
                        if (saleDoc.Details.Any(x => (((SalesDocumentDetail)x).Item.ItemType == (int)ItemType.EcoTax || ((SalesDocumentDetail)x).Item.ItemType == (int)ItemType.ReturnablePackage) && ((SalesDocumentDetail)x).TotalAmount < 0))
                        {
                            saleDoc = (SalesDocument)saleDoc.Clone(true, false, true);

                            List<SalesDocumentDetail> deductionList = saleDoc.Details
                                .Where(x => (((SalesDocumentDetail)x).Item.ItemType == (int)ItemType.EcoTax || ((SalesDocumentDetail)x).Item.ItemType == (int)ItemType.ReturnablePackage) && ((SalesDocumentDetail)x).TotalAmount < 0)
                                .ToList();
                            for (int i = 0; i < deductionList.Count; i++)
                            {
                                saleDoc.Details.Remove(deductionList[i]);
                                InvoiceDeduction invoiceDeduction = new InvoiceDeduction()
                                {
                                    Description = deductionList[i].Description,
                                    Total = Math.Abs(deductionList[i].Total),
                                    NetAmount = Math.Abs(deductionList[i].TotalNetAmount),
                                    TaxAmount = Math.Abs(deductionList[i].TotalTaxAmount)
                                };
                                saleDoc.InvoiceDeductions.Add(invoiceDeduction);
                            }
                        }

                        // Fuel-tax folding runs only when the GCEnergia module is licensed.
                        if (SolroMex.IsModuleActive(License.LicenseModules.GCEnergia))
                        {
                            if (saleDoc.Details.Any(g => g.Item.IsInformativeEcoTax()))
                            {
                                saleDoc = (SalesDocument)saleDoc.Clone(true, false, true);

                                // Informative eco-tax lines are removed from Details and grouped
                                // into FuelTaxes by their parent line's ItemKeyId, compared
                                // case-insensitively.
                                List<SalesDocumentDetail> fuelTaxesList = saleDoc.Details
                                    .Where(x => x.Item.IsInformativeEcoTax())
                                    .ToList();

                                for (Int32 i = 0; i < fuelTaxesList.Count; ++i)
                                {
                                    var fuelTaxDetail = fuelTaxesList[i];
                                    saleDoc.Details.Remove(fuelTaxDetail);

                                    // ParentGuid locates the parent line. A missing parent or a
                                    // blank ItemKeyId drops the tax line and adds nothing.
                                    SalesDocumentDetail det = saleDoc.Details.FirstOrDefault(x => x.Guid == fuelTaxDetail.ParentGuid);
                                    if (det != null)
                                    {
                                        string groupId = det.ItemKeyId;

                                        if (!string.IsNullOrWhiteSpace(groupId))
                                        {
                                            FuelTaxDescriptor fuelTaxDescriptor = saleDoc.FuelTaxes.FirstOrDefault(x => x.ItemKeyId.Equals(groupId, StringComparison.InvariantCultureIgnoreCase));
                                            if (fuelTaxDescriptor == null)
                                            {
                                                // The first tax line of a group creates the
                                                // descriptor from the parent item's ExtraInfo.
                                                // Numeric fields are parsed with the current
                                                // culture, and any that fail to parse become zero.
                                                fuelTaxDescriptor = new FuelTaxDescriptor();
                                                fuelTaxDescriptor.ItemKeyId = groupId;
                                                fuelTaxDescriptor.FuelTaxAmount = fuelTaxDetail.TotalNetAmount;
                                                fuelTaxDescriptor.Nomenclature = det.Item.ExtraInfo.PropertyValue1;
                                                fuelTaxDescriptor.Designation = det.Item.ExtraInfo.PropertyValue2;
                                                fuelTaxDescriptor.FossilEnergyPercentage = decimal.TryParse(det.Item.ExtraInfo.PropertyValue3, out var fossilPercentage) ? fossilPercentage : decimal.Zero;
                                                fuelTaxDescriptor.RenewableEnergyPercentage = decimal.TryParse(det.Item.ExtraInfo.PropertyValue4, out var renewablePercentage) ? renewablePercentage : decimal.Zero;
                                                fuelTaxDescriptor.CO2Value = decimal.TryParse(det.Item.ExtraInfo.PropertyValue5, out var co2Value) ? co2Value : decimal.Zero;
                                                fuelTaxDescriptor.CO2Unit = det.Item.ExtraInfo.PropertyValue6;
                                                fuelTaxDescriptor.BiofuelOvercharge = decimal.TryParse(det.Item.ExtraInfo.PropertyValue7, out var biofuelOvercharge) ? biofuelOvercharge : decimal.Zero;
                                                saleDoc.FuelTaxes.Add(fuelTaxDescriptor);
                                            }
                                            else
                                            {
                                                // Later lines of the same group only add their net
                                                // amount; for example, 1.20 and 0.80 under key "GAS"
                                                // give one descriptor worth 2.00, with its text
                                                // fields taken from the first parent.
                                                fuelTaxDescriptor.FuelTaxAmount += fuelTaxDetail.TotalNetAmount;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The last clone becomes both the working document and the return value,
                        // so the sort below applies to it.
                        doc = saleDoc;
                        ret = saleDoc;
                    }
                }

                if (doc.TypeEntity.PrintSortByItemgroup)
                {
                    // A lista pode ser de varios tipos (SalesDocumentDetail, PurchaseDocumentDetail, ...)
                    // Por isso, em vez de ser feito um cast a lista "SalesDocumentDetail", a lista tem de ser criada de raiz
                    // para depois poder ser feita a alteracao da lista
                    var list = doc.Details.ToList();
                    // Items with a base group come first, ordered by group Id. Items without a
                    // group compare as equal and the sort is not stable, so their relative order
                    // is not guaranteed.
                    list.Sort((x, x1) =>
                    {
                        // Comparator: two grouped items compare by BaseGroup.Id, a grouped x sorts
                        // before an ungrouped x1 (-1), and an ungrouped x sorts after a grouped x1
                        // (1).
                        if (x.Item != null && x.Item.BaseGroup != null)
                        {
                            if (x1.Item != null && x1.Item.BaseGroup != null)
                            {
                                return x.Item.BaseGroup.Id.CompareTo(x1.Item.BaseGroup.Id);
                            }
                            else
                            {
                                return -1;
                            }
                        }

                        return (x1.Item != null && x1.Item.BaseGroup != null) ? 1 : 0;
                    });
                    // Details is replaced with a new ObservableCollection rather than reordered in
                    // place.
                    var details = new System.Collections.ObjectModel.ObservableCollection<SalesDocumentDetail>(list);
                    doc.Details = details;
                }
            }
            return ret;
        }

        /// <summary>
        /// Unlike GetProcessedStream, a null ExampleValue here replaces the tag with an empty
        /// string. A null or empty source returns "", and the html flag picks encoded or plain tag
        /// brackets.
        /// </summary>
        private static String ReplaceVariables(String source, List<TextVariable> variables, bool html = true)
        {
            if (string.IsNullOrEmpty(source))
                return "";

            //Check if we need to add the HTML Parser
            String leftSide = GetLeftTag(html);
            String rightSide = GetRightTag(html);
            String result = source;
            for (Int32 i = 0; i < variables.Count; i++)
            {
                result = result.Replace(leftSide + variables[i].Key + rightSide, variables[i].ExampleValue != null ? variables[i].ExampleValue.ToString() : "");
            }
            return result;
        }

        private static String GetLeftTag(bool html)
        {
            // html selects the HTML-encoded form "&lt;&lt;" that matches tags kept in Html layout
            // content.
            if (html)
            {
                return "&lt;&lt;";
            }
            else
            {
                return "<<";
            }
        }

        private static String GetRightTag(bool html)
        {
            // Mirrors GetLeftTag for the closing bracket pair.
            if (html)
            {
                return "&gt;&gt;";
            }
            else
            {
                return ">>";
            }
        }

        public static bool Design(Layout layout, Object exampleData = null)
        {
            // Each convenience overload disables temporary save, discards the save type and passes
            // allowSave as true.
            return Design(layout, exampleData, null, false, out _, true);
        }

        public static bool Design(Layout layout, List<ReportPrintParameter> injectableData)
        {
            return Design(layout, null, injectableData, false, out _, true);
        }

        public static bool Design(Layout layout, Object ExampleData, List<ReportPrintParameter> injectableData)
        {
            return Design(layout, ExampleData, injectableData, false, out _, true);
        }


        public static bool Design(Layout layout, Object ExampleData, List<ReportPrintParameter> injectableData,
            bool allowTemporarySave, out SaveTypes saveType, bool allowSave)
        {
            // saveType stays NotSaved unless the dialog is accepted.
            saveType = SaveTypes.NotSaved;
            //Handle the layout passed
            TextLayout tl = new TextLayout();

            // A layout without content starts from an empty stream.
            if (layout.Content != null)
            {
                tl.FromStream(layout);
            }
            else
            {
                tl.Content = new MemoryStream();
            }

            Object param = null;
            // Without sample data, EntityFiller builds one from the layout's entity type and
            // metadata. A layout with no entity type leaves the editor with a null sample.
            if (ExampleData == null)//Check if we are able to manage this context
            {
                if (layout.EntityType != null)
                {
                    param = new EntityFiller(layout.EntityType).FillObject(layout.MetaData);

                    if (param != null)
                    {
                        param = GetCorrectLayoutData(param, layout);
                    }
                }
            }
            else
            {
                param = GetCorrectLayoutData(ExampleData, layout);
            }

            // Same type-to-mode mapping as Preview.
            DesingTypes desingTypes;
            if (layout.LayoutType == LayoutTypes.Html)
            {
                desingTypes = DesingTypes.Html;
            }
            else if (layout.LayoutType == LayoutTypes.SMS)
            {
                desingTypes = DesingTypes.Sms;
            }
            else if (layout.LayoutType == LayoutTypes.ListAndLabel && layout.ContentType == LayoutProjectType.Document)
            {
                desingTypes = DesingTypes.Dok;
            }
            else
                desingTypes = DesingTypes.Html;

            HtmlEditor he = new HtmlEditor(param, injectableData, desingTypes);
            // The email subject is kept apart from the body and copied back on accept.
            he.htmlEditorControl.EmailSubject = tl.Subject;
            he.htmlEditorControl.LoadHtmlStream(tl.Content);
            he.htmlEditorControl.AllowTemporarySave = allowTemporarySave;
            // Only Dok turns editing on explicitly; the other modes keep the editor's default.
            if (desingTypes == DesingTypes.Dok)
                he.htmlEditorControl.AllowEdit = true;

            if (he.ShowDialog() == true)
            {
                saveType = he.htmlEditorControl.CurrentSaveType;
                tl.Subject = he.htmlEditorControl.EmailSubject;
                // For Dok, content is stored only when the editor text or the stored content
                // differs from the last saved text. Otherwise the method returns false even though
                // the dialog was accepted, leaving the layout unchanged while saveType is already
                // set.
                if (desingTypes == DesingTypes.Dok) // Desenhador de dok!
                {
                    bool existeAlteracaoEditor = !he.htmlEditorControl.EditText.Equals(he.htmlEditorControl.LastSaveHtmlText);
                    bool existeAlteracaoConteudo = !tl.GetContentString().Equals(he.htmlEditorControl.LastSaveHtmlText);

                    if (existeAlteracaoEditor || existeAlteracaoConteudo)
                    {
                        // LastSaveHtmlText, not EditText, is what gets stored.
                        tl.SetContentString(he.htmlEditorControl.LastSaveHtmlText);
                        layout.Content = tl.Content;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // Other modes serialize the whole TextLayout, including the updated Subject.
                    layout.Content = tl.ToStream();
                }

                // The hash is rebuilt as lowercase hex of SHA-256 over the content, 64 characters
                // long; for example, bytes 0x0a and 0xff give "0aff". ComputeHash reads to the end
                // of the stream.
                layout.HashCode = "";

                byte[] data = new System.Security.Cryptography.SHA256Managed().ComputeHash(layout.Content);
                foreach (byte b in data)
                {
                    layout.HashCode += b.ToString("x2");
                }

                // Rewound after hashing so later readers start at the beginning.
                layout.Content.Position = 0;

                try
                {
                    // A null or unseekable thumbnail raises here and is ignored, but
                    // layout.Thumbnail keeps whatever was assigned.
                    layout.Thumbnail = he.htmlEditorControl.Thumbnail;
                    layout.Thumbnail.Seek(0, SeekOrigin.Begin);
                }
                catch (Exception) { }

                // Only with a debugger attached, and only for internal .dok layouts loaded from a
                // resource file rather than the database, the content and a .png thumbnail are
                // written back to disk.
                if (Debugger.IsAttached)
                {
                    if (desingTypes == DesingTypes.Dok && layout.Internal && !layout.LoadedFromDb && layout.ResourceFilePath != null && layout.ResourceFilePath.EndsWith(".dok", StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            using (Stream fileStreamLittle = new FileStream(layout.ResourceFilePath,
                                FileMode.Create))
                            {
                                layout.Content.CopyTo(fileStreamLittle);
                                layout.Content.Seek(0, SeekOrigin.Begin);
                            }

                            // Swaps the four-character ".dok" extension for ".png", so "a/b.dok"
                            // becomes "a/b.png".
                            string thumbnailPath = layout.ResourceFilePath.Substring(0, layout.ResourceFilePath.Length - 4) + ".png";
                            using (Stream fileStreamLittle = new FileStream(thumbnailPath,
                                FileMode.Create))
                            {
                                layout.Thumbnail.CopyTo(fileStreamLittle);
                                layout.Thumbnail.Seek(0, SeekOrigin.Begin);
                            }
                        }
                        catch
                        {
                            // A write failure returns false even though the layout in memory has
                            // already been updated.
                            return false;
                        }
                    }
                }

                return true; //Return confirmation
            }

            return false;
        }

        public static String Design(String text, Type objectType, DesingTypes desingTypes)
        {
            // Same as the five-argument overload, with temporary save disabled and the save type
            // discarded.
            return Design(text, objectType, desingTypes, false, out _);
        }


        public static String Design(String text, Type objectType, DesingTypes desingTypes, bool allowTemporarySave, out SaveTypes saveType)
        {
            saveType = SaveTypes.NotSaved;
            // The sample comes from EntityFiller without metadata, and a null layout means
            // documents are not reshaped.
            EntityFiller ef = new EntityFiller(objectType);
            Object val = ef.FillObject();
            Object param = GetCorrectLayoutData(val, null);

            //Setup the Stream
            MemoryStream wstream = new MemoryStream();
            // StreamWriter(Stream) writes UTF-8 without a byte-order mark.
            StreamWriter sw = new StreamWriter(wstream);
            sw.Write(text);
            sw.Flush();
            wstream.Position = 0;

            HtmlEditor he = new HtmlEditor(param, null, desingTypes);
            he.htmlEditorControl.LoadHtmlStream(wstream);
            he.htmlEditorControl.AllowTemporarySave = allowTemporarySave;
            if (he.ShowDialog() == true)
            {
                saveType = he.htmlEditorControl.CurrentSaveType;


                String result = "";
                // The result is read from wstream starting at its current position, and disposing
                // the reader also closes the stream.
                using (StreamReader sr = new StreamReader(wstream, System.Text.Encoding.UTF8))
                {
                    result = sr.ReadToEnd();
                }
                return result;
            }

            // A cancelled dialog returns the input text unchanged, with saveType still NotSaved.
            return text;
        }
    }
}
