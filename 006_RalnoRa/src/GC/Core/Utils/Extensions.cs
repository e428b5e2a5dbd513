/*
 * Extension methods that choose a print layout, map a .NET type to a dotted layout path, find the
 * next editable grid column, swap list items, and export business documents to PDF and mail them.
 * The layout path helpers join a category prefix and a type name, such as
 * "Documents.SalesDocument", and GetLayoutPath dispatches by type to the right helper. The export
 * methods mostly share one path: check the mail engine, pick an output folder, export one PDF per
 * checked instance through PrintEngine with settings from ToSettings, then mail the files on a
 * BackgroundWorker with a bounded number of attempts and offer a save dialog for the PDFs. The
 * worker's DoWork and RunWorkerCompleted lambdas share captured locals (sent flag, attempt count,
 * document id). DoWork writes them and the completion handler reads them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Printing;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using RalnoRa.Utils.Engines;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using SystemIO = System.IO;
using SystemComponentModel = System.ComponentModel;
using SystemReflection = System.Reflection;

namespace RalnoRa.GC.Core.Utils
{
    public static partial class Extensions
    {
        /// <summary>
        /// Altera o documento itd com dados de demonstração do sistema
        /// </summary>
        /// <param name="itd">ItemTransactionDocument</param>
        public static void SetDemoEntity(this ItemTransactionDocument itd)
        {
            // Only in demo mode is the document's customer replaced; outside it the document is
            // left untouched.
            if (SolroMex.IsDemo)
            {
                // The object returned by Clone is what receives the demo values, and it is then
                // assigned to both Entity and the Document's Account, so the two properties refer
                // to the same object afterwards. The casts to Account and Document throw
                // InvalidCastException if the clone or the document is not of those types.
                var demoAccount = itd.Entity.Clone();
                ((Account)demoAccount).Name = "Empresa Demo Lda";
                demoAccount.Address = "Rua Exemplo, 100";
                demoAccount.PostalCode = "1000-000";
                demoAccount.City = "Cidade Demo";
                // Every address field set here is overwritten, State included as an empty string,
                // so none of those fields keep the real customer's values on a demo document.
                demoAccount.State = "";
                demoAccount.Country = "Portugal";
                demoAccount.Vat = "999999990";

                // Entity and Account both receive the same demo object, which keeps the entity and
                // account views of the document in agreement.
                itd.Entity = demoAccount;
                ((Document)itd).Account = (Account)demoAccount;
            }
        }

        /// <summary>
        /// Altera o documento rd com dados de demonstração do sistema
        /// </summary>
        /// <param name="rd">ReceiptDocument</param>
        public static void SetDemoEntity(this ReceiptDocument rd)
        {
            // Same replacement as the ItemTransactionDocument overload, applied to a receipt's
            // Entity and Account, and likewise only in demo mode.
            if (SolroMex.IsDemo)
            {
                var demoAccount = rd.Entity.Clone();
                ((Account)demoAccount).Name = "Empresa Demo Lda";
                demoAccount.Address = "Rua Exemplo, 100";
                demoAccount.PostalCode = "1000-000";
                demoAccount.City = "Cidade Demo";
                demoAccount.State = "";
                demoAccount.Country = "Portugal";
                demoAccount.Vat = "999999990";

                rd.Entity = demoAccount;
                ((Document)rd).Account = (Account)demoAccount;
            }
        }

        /// <summary>
        /// Chooses the layout for a document type in three passes, each over active layouts only.
        /// The first pass takes the layout whose Guid matches the type's configured ReportLayout.
        /// The second takes the first layout marked IsDefault that is a ListAndLabel layout or has
        /// Document content. The third takes simply the first active one. Returns null for a null
        /// or empty list, or when every layout is inactive.
        /// </summary>
        public static Layout GetDefaultLayout(this List<Layout> layouts, XConfigDocumentsTypesBE doc)
        {
            if (layouts == null || layouts.Count == 0)
            {
                return null;
            }

            Guid layoutId;
            Layout layout = null;
            // A ReportLayout that does not parse as a Guid, or parses to Guid.Empty, skips the
            // first pass. A Guid that points at an inactive layout also falls through, because the
            // match requires !Inactive.
            if (Guid.TryParse(doc.ReportLayout, out layoutId))
            {
                if (layoutId != default(Guid))
                {
                    layout = layouts.FirstOrDefault(x => x.Guid == layoutId && !x.Inactive);
                }
            }

            if (layout == null)
            {
                // IsDefault alone is not enough here; the layout must also be ListAndLabel or have
                // Document content. A default layout of another kind is passed over in this pass
                // but may still be returned by the last one.
                layout = layouts.FirstOrDefault(x => x.IsDefault && !x.Inactive && (x.LayoutType == LayoutTypes.ListAndLabel || x.ContentType == LayoutProjectType.Document));
            }

            if (layout == null)
            {
                // Last resort: list order decides, so the first active layout wins even if it is
                // not a default.
                layout = layouts.FirstOrDefault(x => !x.Inactive);
            }

            return layout;
        }

        /// <summary>
        /// Maps a data type to its layout path by exact type comparison in the order written. The
        /// first matching branch decides, and types not listed return null. Derived types of the
        /// listed classes do not match, except in the UserTaskBase branch.
        /// </summary>
        public static String GetLayoutPath(this Type t)
        {
            if (t == typeof(SalesDocument))
            {
                // Example: typeof(SalesDocument) gives "Documents.SalesDocument".
                return t.GetDocumentsLayoutPath();
            }
            else if (t == typeof(PurchaseDocument))
            {
                return t.GetPurchaseLayoutPath();
            }
            else if (t == typeof(Entities.StockDocument))
            {
                // Stock layouts are requested without display names, so the path uses the type's
                // own Name. Example: "Stock.StockDocument", provided StockDocument does not derive
                // directly from GenericReport.
                return t.GetStockLayoutPath(false);
            }
            else if (t == typeof(ReceiptDocument))
            {
                return t.GetReceiptLayoutPath();
            }
            else if (t == typeof(BankRemittance))
            {
                return t.GetBankRemittanceLayoutPath();
            }
            else if (t == typeof(BankReceipt))
            {
                return t.GetBankReceiptLayoutPath();
            }
            else if (t == typeof(PointsDiscountDocument))
            {
                return t.GetPointsDiscountDocumentLayoutPath();
            }
            else if (t == typeof(ServiceOrder) || t == typeof(ServiceOrderLabel) || t == typeof(Intervention))
            {
                // ServiceOrder, ServiceOrderLabel and Intervention share the ServiceOrders prefix,
                // e.g. "ServiceOrders.Intervention".
                return t.GetServiceOrderLayoutPath();
            }
            else if (t == typeof(List<GC.Reports.ServiceOrdersReportData>) || t == typeof(List<GC.Reports.EquipmentData>) || t == typeof(List<GC.Reports.EntityContractData>))
            {
                // These three report list types end up under "ServiceOrders.Reports." with the
                // element type name, because GetReportsLayoutPath unwraps List<> and redirects
                // them. Example: List<EquipmentData> gives "ServiceOrders.Reports.EquipmentData".
                return t.GetReportsLayoutPath(false);
            }
            else if (t == typeof(ManualCheckingAccount))
            {
                return t.GetCheckingAccountLayoutPath();
            }
            else if (t == typeof(OfferTicketDocument))
            {
                return t.GetOfferTicketLayoutPath();
            }
            else if (t == typeof(Voucher))
            {
                return t.GetVoucherLayoutPath();
            }
            else if (t == typeof(ClosureSlip))
            {
                // ClosureSlip here, and CashierAccountSlip further down, fall into the generic
                // reports category. Unless their base type is GenericReport they map to "Reports."
                // plus the type name, e.g. "Reports.ClosureSlip".
                return t.GetReportsLayoutPath(false);
            }
            else if (t == typeof(Entities.UserTaskBase) || t.IsSubclassOf(typeof(Entities.UserTaskBase)) ||
                    t.IsGenericType && t.GetGenericArguments().Any(x => x.IsSubclassOf(typeof(Entities.UserTaskBase))))
            {
                // The condition above matches the base task type itself, any type derived from it,
                // and any generic type with at least one type argument derived from it.
                // IsSubclassOf is false for a type compared with itself, so List<UserTaskBase>
                // does not match through the generic clause.
                return t.GetUserTasksDataSetLayoutPath();
            }
            else if (t == typeof(CashierAccountSlip))
            {
                return t.GetReportsLayoutPath(false);
            }
            else if (t == typeof(ProductionOrder))
            {
                // Example: typeof(ProductionOrder) gives "ProductioOrder.ProductionOrder", with
                // the prefix exactly as GetProductionOrderLayoutPath writes it.
                return t.GetProductionOrderLayoutPath();
            }
            // Any other type, including a List<T> of a type not listed above, has no layout path
            // and yields null.
            return null;
        }

        /// <summary>
        /// Offer tickets sit under the sales document category: typeof(OfferTicketDocument) gives
        /// "Documents.SalesDocument.OfferTicketDocument".
        /// </summary>
        public static String GetOfferTicketLayoutPath(this Type t)
        {
            return "Documents.SalesDocument." + t.Name;
        }

        /// <summary>
        /// Vouchers share that sales document category, e.g. "Documents.SalesDocument.Voucher".
        /// </summary>
        public static String GetVoucherLayoutPath(this Type t)
        {
            return "Documents.SalesDocument." + t.Name;
        }

        /// <summary>
        /// Builds a "Listings." path. Only a closed List&lt;T&gt; is unwrapped to its element type,
        /// so List&lt;Customer&gt; gives "Listings.Customer". Another generic collection keeps its
        /// reflection name with the backtick arity, such as "ObservableCollection`1". With
        /// getWithDisplayName, GetClassDisplayName supplies the name instead of the type's Name.
        /// </summary>
        public static String GetListingsLayoutPath(this Type t, bool getWithDisplayName = false)
        {
            String name = "Listings.";
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                name += getWithDisplayName ? t.GetGenericArguments()[0].GetClassDisplayName(false) : t.GetGenericArguments()[0].Name;
            }
            else
            {
                name += getWithDisplayName ? t.GetClassDisplayName(false) : t.Name;
            }
            return name;
        }

        /// <summary>
        /// Builds a "Reports." path, with special cases checked in order. GenericReport subclasses
        /// resolve through their Details property, and List&lt;T&gt; is unwrapped. The three
        /// service-order report types move to the "ServiceOrders.Reports." prefix, and
        /// CustomerDueDocumentsReport maps to a fixed name. Anything else appends its own name.
        /// </summary>
        public static String GetReportsLayoutPath(this Type t, bool getWithDisplayName = false)
        {
            String name = "Reports.";
            // Only a direct subclass of GenericReport is matched here; a type two levels below it
            // falls through to the later branches.
            if (t.BaseType == typeof(RalnoRa.Utils.Printing.GenericReport))
            {
                // Looks for one public property named Details whose type name does not contain
                // IEnumerable; SingleOrDefault throws InvalidOperationException when two match,
                // and the lines below need one to exist. Its type is instantiated with
                // Activator.CreateInstance, which needs a public parameterless constructor. The
                // result of EntityFiller.ListOfWhat is then used as the type whose name or display
                // name ends the path.
                var parameter = t.GetProperties().SingleOrDefault(x => x.Name == "Details" && !x.PropertyType.Name.Contains("IEnumerable"));
                if (getWithDisplayName)
                {
                    name += EntityFiller.ListOfWhat(Activator.CreateInstance(parameter.PropertyType)).GetClassDisplayName(false);
                }
                else
                {
                    name += EntityFiller.ListOfWhat(Activator.CreateInstance(parameter.PropertyType)).Name;
                }
            }
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                // Service order report lists are redirected wholesale: the "Reports." prefix is
                // replaced, not extended, and getWithDisplayName is ignored. Example:
                // List<ServiceOrdersReportData> gives
                // "ServiceOrders.Reports.ServiceOrdersReportData".
                if(t.GetGenericArguments()[0] == typeof(GC.Reports.ServiceOrdersReportData) || t.GetGenericArguments()[0] == typeof(GC.Reports.EquipmentData) || t.GetGenericArguments()[0] == typeof(GC.Reports.EntityContractData))
                {
                    name = t.GetGenericArguments()[0].GetServiceOrderReportLayoutPath();
                }
                else
                {
                    name += getWithDisplayName ? t.GetGenericArguments()[0].GetClassDisplayName(false) : t.GetGenericArguments()[0].Name;
                }
            }
            else if (t == typeof(GC.Reports.ServiceOrdersReportData) || t == typeof(GC.Reports.EquipmentData) || t == typeof(GC.Reports.EntityContractData))
            {
                // The same three types passed directly, rather than inside a list, get the same
                // redirected path.
                name = t.GetServiceOrderReportLayoutPath();
            }
            else if(t == typeof(CustomerDueDocumentsReport))
            {
                // Fixed path "Reports.CustomerDueDocumentsData", independent of the type name and
                // of getWithDisplayName.
                name += "CustomerDueDocumentsData";
            }
            else
            {
                // Fallback. Example: typeof(ClosureSlip) with getWithDisplayName false gives
                // "Reports.ClosureSlip".
                name += getWithDisplayName ? t.GetClassDisplayName(false) : t.Name;
            }
            return name;
        }

        /// <summary>
        /// Example: typeof(PurchaseDocument) gives "Purchase.PurchaseDocument".
        /// </summary>
        public static String GetPurchaseLayoutPath(this Type t)
        {
            return "Purchase." + t.Name;
        }

        /// <summary>
        /// Same three-way resolution as GetReportsLayoutPath, with no special-cased types: a
        /// GenericReport subclass via Details, List&lt;T&gt; unwrapped, otherwise the type itself.
        /// The prefix is "Stock.", and getWithDisplayName has no default here, so callers must pass
        /// it.
        /// </summary>
        public static String GetStockLayoutPath(this Type t, bool getWithDisplayName)
        {
            String name = "Stock.";
            if (t.BaseType == typeof(RalnoRa.Utils.Printing.GenericReport))
            {
                // As in GetReportsLayoutPath, exactly one non-IEnumerable Details property is
                // expected, and its type must be constructible without arguments.
                var parameter = t.GetProperties().SingleOrDefault(x => x.Name == "Details" && !x.PropertyType.Name.Contains("IEnumerable"));
                if (getWithDisplayName)
                {
                    name += EntityFiller.ListOfWhat(Activator.CreateInstance(parameter.PropertyType)).GetClassDisplayName(false);
                }
                else
                {
                    name += EntityFiller.ListOfWhat(Activator.CreateInstance(parameter.PropertyType)).Name;
                }
            }
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                // Example: List<StockDocument> with getWithDisplayName false gives
                // "Stock.StockDocument".
                name += getWithDisplayName ? t.GetGenericArguments()[0].GetClassDisplayName(false) : t.GetGenericArguments()[0].Name;
            }
            else
            {
                name += getWithDisplayName ? t.GetClassDisplayName(false) : t.Name;
            }
            return name;
        }

        /// <summary>
        /// Dynamic reports are keyed by the Guid of their data rather than by a type name;
        /// report.Data must be a DynamicReportBase or the cast throws. String concatenation formats
        /// the Guid in its default hyphenated form, so the path is "DynamicReports." followed by 36
        /// characters.
        /// </summary>
        public static String GetReportsLayoutPath(this GC.Reports.Model.DynamicReport report)
        {
            return "DynamicReports." + ((DynamicReportBase)report.Data).Guid;
        }

        public static String GetReportsLayoutPath(this GC.Reports.Model.DynamicReportData report)
        {
            // Here the data object itself is cast to DynamicReportBase. A DynamicReport whose Data
            // is this object therefore resolves to the same path through either overload.
            return "DynamicReports." + ((DynamicReportBase)report).Guid;
        }

        public static String GetDocumentsLayoutPath(this Type t)
        {
            // Uses the plain type name; GetLayoutPath calls it only for SalesDocument, giving
            // "Documents.SalesDocument".
            return "Documents." + t.Name;
        }

        public static String GetReceiptLayoutPath(this Type t)
        {
            // Example: typeof(ReceiptDocument) gives "Receipts.ReceiptDocument".
            return "Receipts." + t.Name;
        }

        public static String GetOthersLayoutPath(this Type t)
        {
            // Example: a type named Foo gives "Others.Foo"; GetLayoutPath never routes to this
            // category.
            return "Others." + t.Name;
        }

        public static String GetBankRemittanceLayoutPath(this Type t)
        {
            // Example: typeof(BankRemittance) gives "BankRemittance.BankRemittance".
            return "BankRemittance." + t.Name;
        }

        public static String GetBankReceiptLayoutPath(this Type t)
        {
            // Example: typeof(BankReceipt) gives "BankReceipt.BankReceipt".
            return "BankReceipt." + t.Name;
        }

        public static String GetPointsDiscountDocumentLayoutPath(this Type t)
        {
            // Example: typeof(PointsDiscountDocument) gives
            // "PointsDiscount.PointsDiscountDocument".
            return "PointsDiscount." + t.Name;
        }

        public static String GetServiceOrderLayoutPath(this Type t)
        {
            return "ServiceOrders." + t.Name;
        }

        public static String GetServiceOrderReportLayoutPath(this Type t)
        {
            // Used by GetReportsLayoutPath for the service order report data types, e.g.
            // "ServiceOrders.Reports.EntityContractData".
            return "ServiceOrders.Reports." + t.Name;
        }

        public static String GetCheckingAccountLayoutPath(this Type t)
        {
            // Example: typeof(ManualCheckingAccount) gives
            // "CheckingAccount.ManualCheckingAccount".
            return "CheckingAccount." + t.Name;
        }

        /// <summary>
        /// Three cases in order. The base task type yields the bare prefix "UserTasksDataSet." with
        /// nothing after the dot. A type with exactly one generic argument, such as
        /// List&lt;SomeTask&gt;, yields "UserTasksDataSet.SomeTask". Any other type, including a
        /// non-generic task subclass, yields its own name.
        /// </summary>
        public static String GetUserTasksDataSetLayoutPath(this Type t)
        {
            if (t == typeof(Entities.UserTaskBase))
            {
                return "UserTasksDataSet.";
            }
            else if (t.GetGenericArguments().Length == 1)
            {
                return "UserTasksDataSet." + t.GetGenericArguments()[0].Name;
            }
            return "UserTasksDataSet." + t.Name;
        }

        public static String GetProductionOrderLayoutPath(this Type t)
        {
            return "ProductioOrder." + t.Name;
        }

        /// <summary>
        /// Returns the first editable column after the column whose FieldName matches, compared
        /// case-insensitively under the invariant culture. An empty FieldName returns the first
        /// editable column of all. No match, or no editable column after the match, returns null.
        /// </summary>
        public static Column GetNextEditableColumn(this List<Column> columns, String FieldName)
        {
            if (FieldName == "")
            {
                foreach (Column column in columns)
                    if (!column.ReadOnly)
                        return column;
                return null;
            }
            bool find = false;
            foreach (Column column in columns)
            {
                // The matched column itself is never returned: a match only sets find, and later
                // columns are tested in the else branch. Example: columns A (read-only), B, C
                // (read-only), D with FieldName "b" return D. A null FieldName matches nothing, so
                // the result is null, while a column whose own FieldName is null throws here.
                if (column.FieldName.Equals(FieldName, StringComparison.InvariantCultureIgnoreCase))
                    find = true;
                else
                    if (find && !column.ReadOnly)
                        return column;
            }
            return null;
        }

        /// <summary>
        /// Same search over an ObservableCollection of columns, with the same rules and results as
        /// the List overload.
        /// </summary>
        public static Column GetNextEditableColumn(this ObservableCollection<Column> columns, String FieldName)
        {
            if (FieldName == "")
            {
                foreach (Column column in columns)
                    if (!column.ReadOnly)
                        return column;
                return null;
            }
            bool find = false;
            foreach (Column column in columns)
            {
                if (column.FieldName.Equals(FieldName, StringComparison.InvariantCultureIgnoreCase))
                    find = true;
                else
                    if (find && !column.ReadOnly)
                        return column;
            }
            return null;
        }

        /// <summary>
        /// Swaps two items by value. It does nothing if either item is absent, or if both resolve
        /// to the same index. Items are located with Contains and IndexOf, so with repeated values
        /// the first occurrence of each is used.
        /// </summary>
        public static void Swap<T>(this ObservableCollection<T> collection, T obj1, T obj2)
        {
            if (!collection.Contains(obj1) || !collection.Contains(obj2))
                return;
            List<int> index = new List<int> { collection.IndexOf(obj1), collection.IndexOf(obj2) };
            if (index[0] == index[1])
                return;
            // Sorting the two indexes lets the higher position be removed first, so the lower
            // index is still valid for the second RemoveAt. Re-inserting at the lower index first
            // then makes the higher index land in the right place.
            index.Sort();
            List<T> objs = new List<T> { collection[index[0]], collection[index[1]] };
            collection.RemoveAt(index[1]);
            collection.RemoveAt(index[0]);
            // Trace with [a, b, c, d] swapping b and d: the indexes are 1 and 3, and the removals
            // leave [a, c]. Insert(1, d) gives [a, d, c], then Insert(3, b) gives [a, d, c, b]. On
            // an ObservableCollection each of the four steps raises its own change notification.
            collection.Insert(index[0], objs[1]);
            collection.Insert(index[1], objs[0]);
        }

        /// <summary>
        /// Same algorithm for a List; the ObservableCollection overload carries a worked trace.
        /// </summary>
        public static void Swap<T>(this List<T> list, T obj1, T obj2)
        {
            if (!list.Contains(obj1) || !list.Contains(obj2))
                return;
            List<int> index = new List<int> { list.IndexOf(obj1), list.IndexOf(obj2) };
            if (index[0] == index[1])
                return;
            index.Sort();
            List<T> objs = new List<T> { list[index[0]], list[index[1]] };
            list.RemoveAt(index[1]);
            list.RemoveAt(index[0]);
            list.Insert(index[0], objs[1]);
            list.Insert(index[1], objs[0]);
        }

        /// <summary>
        /// Index-based swap that does nothing for a null list, a negative or out-of-range index, or
        /// equal indexes. It removes both items by value and inserts them back in ascending index
        /// order.
        /// </summary>
        public static void Swap<T>(this IList<T> list, int indexA, int indexB)
        {
            if (
                (list != null) &&
                (indexA >= 0) &&
                (indexB >= 0) &&
                (indexA < list.Count) &&
                (indexB < list.Count) &&
                (indexA != indexB))
            {
                T objA = list[indexA];
                T objB = list[indexB];
                // Remove takes out the first element equal to each value, after which the list is
                // two items shorter.
                list.Remove(objA);
                list.Remove(objB);
                if (indexA < indexB)
                {
                    // With indexA below indexB, the lower slot is refilled first. Trace [a, b, c,
                    // d] with indexA 1 and indexB 3: the removals leave [a, c]. Insert(1, d) gives
                    // [a, d, c], then Insert(3, b) gives [a, d, c, b].
                    list.Insert(indexA, objB);
                    list.Insert(indexB, objA);
                }
                else
                {
                    // With indexA above indexB, the lower slot is indexB, so objA goes there
                    // first. Trace [a, b, c, d] with indexA 3 and indexB 1: the removals leave [a,
                    // c]. Insert(1, d) then Insert(3, b) give [a, d, c, b].
                    list.Insert(indexB, objA);
                    list.Insert(indexA, objB);
                }
            }
        }

        /// <summary>
        /// Returns the DisplayName of the EnumDisplayNameAttribute on the enum member, or the
        /// member name when it has none. Inherited attributes are not searched because of the false
        /// argument.
        /// </summary>
        public static String GetEnumTranslation(this Enum value)
        {
            // The field is looked up by the value's ToString, which must be the name of a declared
            // member for GetField to find it.
            var first = value.GetType()
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(EnumDisplayNameAttribute), false)
                .FirstOrDefault() as EnumDisplayNameAttribute;
            if (first == null)
                return value.ToString();
            return first.DisplayName;
        }

        /// <summary>
        /// When at least one print option sends mail, asks which contacts to use and lists the
        /// entities that have no address for any chosen contact. Returns false if the user picks no
        /// contact or declines to continue. When no option mails, no question is asked and contacts
        /// comes back as All.
        /// </summary>
        public static bool VerifyEmailFieldsToSendAndEntitiesEmailFieldsFilled(this List<PrintLayoutOpt> printLayoutOpts, IEnumerable<Entity> entities, out SendEmailContacts contacts)
        {
            contacts = SendEmailContacts.All;

            if (printLayoutOpts != null && printLayoutOpts.Count > 0 && printLayoutOpts.Exists(x => x.SendToMail))
            {
                var typeOptions = new List<MessageMultipleOption>();
                // Of the three choices, only the CustomerContact option starts ticked; the Ids of
                // the chosen options become the contact flags below.
                typeOptions.Add(new MessageMultipleOption((int)PrintLayoutOpt.EmailSendContactsOption.RepCustomer, false, Language.Translate(39413)));
                typeOptions.Add(new MessageMultipleOption((int)PrintLayoutOpt.EmailSendContactsOption.CustomerContact, true, Language.Translate(39414)));
                typeOptions.Add(new MessageMultipleOption((int)PrintLayoutOpt.EmailSendContactsOption.CustomerContact2, false, Language.Translate(39415)));

                var selectedOptions = MessageDispatcher.ShowMultipleOptionsMessage(true, Language.Translate(39416), Language.Translate(39417), typeOptions);
                // Summing the chosen Ids builds the flag value, which equals a bitwise OR as long
                // as each Id is a distinct power of two. Choosing nothing sums to 0, which is
                // checked against None after the entity scan.
                contacts = (SendEmailContacts)selectedOptions.Sum(x => x.Id);

                List<Entity> entitiesMissingEmailInformation = new List<Entity>();
                foreach (var cst in entities)
                {
                    // An entity counts as missing only when every chosen contact is empty for it.
                    if ((!contacts.HasFlag(SendEmailContacts.ContactEmail) || string.IsNullOrEmpty(cst.ContactEmail)) && 
                        (!contacts.HasFlag(SendEmailContacts.Email1) || string.IsNullOrEmpty(cst.Email1)) && 
                        (!contacts.HasFlag(SendEmailContacts.Email2) || string.IsNullOrEmpty(cst.Email2)))
                    {
                        entitiesMissingEmailInformation.Add(cst);
                    }
                }

                // The entity scan above runs even for None, but its result is discarded here: with
                // no contact chosen nothing can be sent.
                if (contacts == SendEmailContacts.None)
                {
                    return false;
                }

                // The missing entities are shown with KeyId and Name columns and Yes/No buttons.
                // Only an explicit No stops the send; any other answer falls through to true.
                if (entitiesMissingEmailInformation.Count > 0)
                {
                    if (MessageDispatcher.ShowMessageList(Language.Translate(44958),
                                                          Language.Translate(41905),
                                                          entitiesMissingEmailInformation,
                                                          new ObservableCollection<Column>
                                                          {
                                new Column("KeyId", Language.Translate(44959), true, (CellTemplateAttribute)null, 100d, true, true) {
                                    HorizontalContentAlignment = ColumnHorizontalContentAlignment.Left
                                },
                                new Column("Name", Language.Translate(44960), true, (CellTemplateAttribute)null, 450d, true, true)
                            },
                                                          MessageButton.YesNo,
                                                          ViewMessageImage.Error,
                                                          false) == MessageResult.No)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The form the purchase orders wizard (from production orders) calls: the mail's html is built from the documents'
        /// template (buildHtml: the full form always builds it) and is not opened for editing (modifyHtml: this form has no
        /// editor); alsoPrintPdf prints the document on its layout's printer as well.
        /// </summary>
        public static void EmailOrExportDocument(this Document doc, PrintLayoutOpt option, ViewModelBase vm, String filePath, List<string> listEmailsToSend, String pdfPrefix, bool buildHtml, bool modifyHtml, bool alsoPrintPdf, String ciusExportPath, bool notify = true)
        {
            // The buildHtml and modifyHtml flags are not forwarded. The call goes to the full form
            // with notify in its own position and both CIUS-PT inclusion and PDF exclusion off. C#
            // overload resolution picks the full form because it needs no default value for any of
            // these arguments.
            EmailOrExportDocument(doc, option, vm, filePath, listEmailsToSend, pdfPrefix, notify, false, false, ciusExportPath);
            // Printing runs synchronously once the export call returns, while any mail may still
            // be on its way on the worker thread.
            if (alsoPrintPdf)
                PrintEngine.Print(doc, option.Layout, option.ToSettings(PrintingMode.Print));
        }

        /// <summary>As the full form, with no view model to report to.</summary>
        public static void EmailOrExportDocument(this Document doc, PrintLayoutOpt option)
        {
            // With null as view model, the save dialogs later receive null as theirs.
            EmailOrExportDocument(doc, option, null);
        }

        public static void EmailOrExportDocument(this Document doc, PrintLayoutOpt option, ViewModelBase vm, String filePath = null, List<string> listEmailsToSend = null, String pdfPrefix = null, bool notify = true, bool includeCiusPT = false, bool excludePdf = false, String ciusExportPath = null)
        {
            // defaultFilePath stays empty for document types other than Sales, Purchase, Stock and
            // CheckingAccount. It is compared with filePath later to tell whether the PDFs sit in
            // the temporary folder.
            String defaultFilePath = String.Empty;
            String _send_message_error = Language.Translate(30394);

            HtmlMailingEngine htmlEngine = null;
            // sendEmail is a local copy of option.SendToMail that is turned off when mail is not
            // configured. The sending checks use this copy, while the synchronous save dialog
            // further down tests option.SendToMail.
            var sendEmail = option.SendToMail;
            if (sendEmail)
            {
                htmlEngine = new HtmlMailingEngine(FunctionsMailling.Documents);
                if (!htmlEngine.IsEmailConfigured())
                {
                    sendEmail = false;
                    if (notify)
                    {
                        MessageDispatcher.Show(Language.Translate(36265), Language.Translate(36266), MessageButton.OK, MessageImage.Error, MessageResult.OK);
                    }

                    // Without mail and without PDF output there is nothing left to do, so the
                    // method returns before any export.
                    if (!option.PrintToPdf) return;
                }
            }

            switch (doc.TypeEntity.DocumentType)
            {
                case (int)EDocumentType.Sales:
                case (int)EDocumentType.Purchase:
                case (int)EDocumentType.Stock:
                    // Sales, purchase and stock documents share the tmpInvoices folder. It is a
                    // relative path, so it resolves against the process's current directory.
                    defaultFilePath = "tmpInvoices";
                    break;
                case (int)EDocumentType.CheckingAccount:
                    defaultFilePath = "tmpReceipts";
                    break;
            }

            if (String.IsNullOrEmpty(filePath))
                filePath = defaultFilePath;
            // The folder is created on demand, and a caller's path that does not exist yet is
            // created too.
            if (!SystemIO.Directory.Exists(filePath))
                SystemIO.Directory.CreateDirectory(filePath);
            // pdfPrefix may be null, which concatenation treats as empty. Slashes become hyphens
            // and spaces become underscores, so the identifier can serve as a file name. Example:
            // identifier "FT A/15", no prefix and an empty LayoutNameSuffix give FT_A-15.pdf
            // inside tmpInvoices.
            String fileName = SystemIO.Path.Combine(filePath, pdfPrefix + doc.DocumentIdentifier.Replace('/', '-').Replace(' ', '_') + option.LayoutNameSuffix + ".pdf");
            List<string> fileNames = new List<string>();

            try
            {
                Layout layout = option.Layout;
                PrintingSetting settings = option.ToSettings(PrintingMode.Export, fileName);

                // With multiple-job printing and checked instances, one single-copy PDF is
                // exported per instance, with IssueNumber set to that instance. Each file name
                // carries the instance after an underscore: instances 1 and 3 give FT_A-15_1.pdf
                // and FT_A-15_3.pdf. LayoutNameSuffix is not part of these names.
                if (layout.MultipleJobPrinting && settings.ChekedInstancesList != null && settings.ChekedInstancesList.Count > 0)
                {
                    for (int i = 0; i < settings.ChekedInstancesList.Count; i++)
                    {
                        // In export mode LayoutName holds the output file path, as
                        // ToSettings(PrintingMode, string) sets it, so it is reassigned per
                        // instance before each Export.
                        settings.LayoutName = SystemIO.Path.Combine(filePath, pdfPrefix + doc.DocumentIdentifier.Replace('/', '-').Replace(' ', '_') + "_" + settings.ChekedInstancesList[i] + ".pdf");
                        settings.CopyNumber = 1;
                        settings.IssueNumber = settings.ChekedInstancesList[i];

                        // A file is kept for mailing only when Export reports success and
                        // excludePdf is off. With excludePdf the PDFs are still written, but they
                        // are neither attached nor offered for saving.
                        if (PrintEngine.Export(doc, layout, settings) && !excludePdf)
                        {
                            fileNames.Add(settings.LayoutName);
                        }
                    }
                }
                else if (PrintEngine.Export(doc, layout, settings) && !excludePdf)
                {
                    fileNames.Add(fileName);
                }

                // These locals are captured by the worker's DoWork and RunWorkerCompleted lambdas.
                // DoWork fills them on a thread-pool thread, and the completion handler reads them
                // after DoWork ends, so their final values decide what the user is told.
                bool localWasSent = false;
                int localTries = 0;
                String localError = String.Empty;
                // Initial id text, kept in the failure message if DoWork ends before assigning the
                // real identifier.
                String localDocId = Language.Translate(30395);

                FunctionResponse<string> ciusResponse = null;
                string ciusFilepath = null;
                var salesDoc = doc as SalesDocument;
                // CIUS-PT XML is produced into ciusExportPath only for sales documents, and only
                // when that folder already exists; it is not created here.
                if (!string.IsNullOrWhiteSpace(ciusExportPath) && SystemIO.Directory.Exists(ciusExportPath) && salesDoc != null)
                {
                    // Example: type key FT, series Id 1 and number 15 give FT_1_15.xml.
                    ciusFilepath = SystemIO.Path.Combine(ciusExportPath, string.Format("{0}_{1}_{2}.xml", doc.TypeEntity.KeyId, doc.SeriesEntity.Id, doc.Number));
                    string atachedPdf = null;
                    // The first exported PDF is passed to UblExporter as its attachment unless the
                    // submission configuration says not to. With no PDF exported, null is passed.
                    if (fileNames.Count > 0 && !PublicEntitiesDocumentSubmissionManager.Config.DoNotAttachPdfFile)
                    {
                        atachedPdf = fileNames[0];
                    }
                    ciusResponse = UblExporter.Export(salesDoc, atachedPdf);
                    if (ciusResponse.Success)
                    {
                        // Only a successful export is written to disk. On failure the response is
                        // kept, and the mail branch below does not attach it.
                        SystemIO.File.WriteAllText(ciusFilepath, ciusResponse.ResponseData);
                    }
                }

                // The condition reduces to: sendEmail is true and listEmailsToSend holds at least
                // one address. Otherwise no mail is attempted.
                if (((listEmailsToSend != null && listEmailsToSend.Count > 0) || sendEmail == false) && sendEmail)
                {
                    // With includeCiusPT the XML travels with the mail. If none was produced above
                    // for a sales document, one is made now in tmpInvoices and attached. If one
                    // was produced, it is attached only when that export succeeded.
                    if (includeCiusPT)
                    {
                        if (ciusResponse == null && salesDoc != null)
                        {
                            string atachedPdf = null;
                            if (fileNames.Count > 0 && !PublicEntitiesDocumentSubmissionManager.Config.DoNotAttachPdfFile)
                            {
                                atachedPdf = fileNames[0];
                            }
                            // This fallback always uses the relative tmpInvoices folder, whatever
                            // filePath the PDFs went to.
                            ciusFilepath = SystemIO.Path.Combine("tmpInvoices", string.Format("{0}_{1}_{2}.xml", doc.TypeEntity.KeyId, doc.SeriesEntity.Id, doc.Number));
                            ciusResponse = UblExporter.Export(salesDoc, atachedPdf);
                            if (ciusResponse.Success)
                            {
                                SystemIO.File.WriteAllText(ciusFilepath, ciusResponse.ResponseData);
                                fileNames.Add(ciusFilepath);
                            }
                        }
                        else if (ciusResponse.Success)
                        {
                            fileNames.Add(ciusFilepath);
                        }
                    }

                    // Mail is sent only while the active protection has not expired. Otherwise the
                    // restriction message is shown (with notify), and the PDFs stay where they
                    // were written, with no save dialog on this path.
                    if (!SolroMex.IsActiveProtectionExpired)
                    {
                        // WorkerSupportsCancellation lets the error handler in DoWork call
                        // CancelAsync without an InvalidOperationException.
                        System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                        worker.WorkerSupportsCancellation = true;

                        worker.DoWork += (object a, SystemComponentModel.DoWorkEventArgs b) =>
                        {
                            // docId is taken at the start of the background work and used in the
                            // CRM note, the communication log and the failure message.
                            String docId = String.Copy(doc.DocumentIdentifier);

                            try
                            {
                                LayoutPresenter localPresenter = new LayoutPresenter();

                                EngineLayout layoutCustom = null;

                                // The mail configuration is chosen for this document. Its Layout
                                // is the template used when the print option has no HTML layout,
                                // and its Recipients feed to_bcc.
                                EmailConfigurationUsage config = htmlEngine.GetCurrentConfigUsage(doc);
                                // An HTML layout with a non-empty Guid takes precedence. Its
                                // content is loaded through LayoutPresenter if not yet present,
                                // Engine.Process renders it for this document, and the result is
                                // looked up with the document as key. If Process returns nothing,
                                // layoutCustom stays null.
                                if (option.HtmlLayout != null && option.HtmlLayout.Guid != Guid.Empty)
                                {
                                    if (option.HtmlLayout.Content == null)
                                    {
                                        Layout layoutAux = option.HtmlLayout;
                                        localPresenter.FillContent(ref layoutAux);
                                    }
                                    var layouts = Engine.Process<Document>(doc, option.HtmlLayout);
                                    if (layouts != null && layouts.Count > 0)
                                        layoutCustom = layouts[doc];
                                }
                                else
                                {
                                    // The result of Clone is edited in place of the configured
                                    // template. Example: a subject "Your [DOCUMENT_DESCRIPTION]
                                    // for [CUSTOMER_NAME]" with type description Invoice becomes
                                    // "Your Invoice for " followed by the account name.
                                    layoutCustom = config.Layout.Clone();

                                    if (layoutCustom.Subject != null)
                                    {
                                        // Both [CUSTOMER_NAME] and [CUSTOMERNAME] are accepted for
                                        // the customer. Replace is case-sensitive, so any other
                                        // spelling stays in the text.
                                        layoutCustom.Subject = layoutCustom.Subject.Replace("[CUSTOMER_NAME]", doc.Account.Name);
                                        layoutCustom.Subject = layoutCustom.Subject.Replace("[CUSTOMERNAME]", doc.Account.Name);
                                        layoutCustom.Subject = layoutCustom.Subject.Replace("[DOCUMENT_DESCRIPTION]", doc.TypeEntity.Description);
                                    }
                                    if (layoutCustom.Content != null)
                                    {
                                        layoutCustom.Content = layoutCustom.Content.Replace("[CUSTOMER_NAME]", doc.Account.Name);
                                        layoutCustom.Content = layoutCustom.Content.Replace("[CUSTOMERNAME]", doc.Account.Name);
                                        layoutCustom.Content = layoutCustom.Content.Replace("[DOCUMENT_DESCRIPTION]", doc.TypeEntity.Description);
                                    }
                                }

                                // Each configured recipient entry may hold several addresses
                                // separated by semicolons, and empty pieces are dropped. Example:
                                // entries "p;q;" and "" give p and q. They are collected in to_bcc
                                // and passed as the last argument of Send.
                                var to_bcc = new List<string>();
                                if (config.Recipients != null)
                                {
                                    foreach (var item in config.Recipients)
                                    {
                                        if (!string.IsNullOrEmpty(item))
                                            to_bcc.AddRange(item.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                    }
                                }

                                int tries = 0;
                                bool wasSent = false;
                                if (listEmailsToSend.Count > 0)
                                {
                                    // Up to three attempts. tries ends at the number of attempts
                                    // made, 1 to 3, and a value of 3 with wasSent false is what
                                    // the completion handler reports as a failure.
                                    while ((!wasSent) && (tries < 3))
                                    {
                                        wasSent = htmlEngine.Send(layoutCustom, listEmailsToSend.ToArray(), fileNames.ToArray(), to_bcc.ToArray());
                                        tries += 1;
                                    }

                                    // The engine's log is written once, and only after the last
                                    // attempt has failed.
                                    if (!wasSent)
                                        RalnoRa.Utils.Log.Write(Language.Translate(44961, (tries + 1).ToString()) + ":\n" + string.Join("\n", htmlEngine.GetLog()));
                                }
                                else
                                    localError = docId + " - " + Language.Translate(44963);

                                // The bookkeeping after a successful send has its own try, so a
                                // CRM or log failure is only written to the log and does not turn
                                // a sent mail into an error.
                                if (wasSent)
                                {
                                    try
                                    {
                                        // A CRM history entry is saved only when sent documents
                                        // are to be included and the priority, state and task Ids
                                        // are all non-zero. The current employee is recorded as
                                        // both the user and the person in charge.
                                        if (RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.IncludeSentDocumentsInCrm &&
                                            RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.PriorityId != 0 &&
                                            RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.StateId != 0 &&
                                            RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.TaskId != 0)
                                        {
                                            var crmDal = new CrmProvider();
                                            var crmEntry = new CRM_HistoryBE
                                            {
                                                CustomerKeyId = doc.Account.KeyId,
                                                CustomerName = doc.Account.Name,
                                                Date = DateTime.Now,
                                                EndDate = DateTime.Now,
                                                InChargeUserId = RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber,
                                                InChargeUserName = RalnoRa.Utils.GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber)?.Name,
                                                Obs = Language.Translate(30396) + docId,
                                                PriorityId = RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.PriorityId,
                                                StateId = RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.StateId,
                                                Task_Id = RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.TaskId,
                                                User = RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber,
                                                UserName = RalnoRa.Utils.GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber)?.Name,
                                                Verified = true
                                            };
                                            crmDal.Save(crmEntry, true);
                                        }

                                        // The send is also recorded in the entity communication
                                        // log whether or not a CRM entry was made, though an
                                        // exception from the CRM save skips this. SendedTo joins
                                        // the recipients and then to_bcc with "; ": recipient p
                                        // with to_bcc q gives "p; q", and an empty to_bcc leaves a
                                        // trailing "; ". The descriptor for a sales document reads
                                        // "SalesDocument_FT A/15".
                                        EDocumentType eDocumentType = (EDocumentType)doc.TypeEntity.DocumentType;
                                        EntityCommunicationLogProvider entityCommunicationLogProvider = new EntityCommunicationLogProvider();
                                        entityCommunicationLogProvider.Save(new EntityCommunicationLog
                                        {
                                            KeyId = doc.Account.KeyId,
                                            SendDate = DateTime.Now,
                                            Type = EntityCommunicationType.DocumentationEmail,
                                            Subject = layoutCustom.Subject,
                                            SendedTo = string.Join("; ", listEmailsToSend) + "; " + string.Join("; ", to_bcc),
                                            ComunicationDescriptor = eDocumentType.ToString() + "Document_" + docId,
                                            Guid = doc.Guid
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Write(ex);
                                    }
                                }

                                // Results reach the captured locals only if DoWork gets this far
                                // without an exception.
                                localWasSent = wasSent;
                                localTries = tries;
                                localDocId = docId;

                            }
                            catch (Exception ex)
                            {
                                // On an error the worker is asked to cancel. With notify the error
                                // is shown from the worker thread; otherwise it is rethrown, and
                                // BackgroundWorker hands it to the completion event's arguments
                                // rather than to the caller of this method.
                                worker.CancelAsync();
                                if (notify)
                                {
                                    MessageDispatcher.Show(Language.Translate(30397) + ": " + ex, _send_message_error, MessageButton.OK, MessageImage.Error, MessageResult.OK);
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        };

                        // Runs once DoWork has finished, on the synchronization context that
                        // started the worker if there is one, so the captured locals hold their
                        // final values here. Messages appear only with notify; the PDF handling
                        // below runs either way.
                        worker.RunWorkerCompleted += (object a, SystemComponentModel.RunWorkerCompletedEventArgs b) =>
                        {
                            if (notify)
                            {
                                // Three failed attempts give the failure message; otherwise a
                                // stored error text is shown, and failing that, the success
                                // message.
                                if (localTries == 3 && !localWasSent)
                                {
                                    MessageDispatcher.Show(Language.Translate(36267, localDocId), Language.Translate(36268), MessageButton.OK, MessageImage.Error, MessageResult.OK);
                                }
                                else if (!String.IsNullOrWhiteSpace(localError))
                                {
                                    MessageDispatcher.Show(localError, Language.Translate(36269), MessageButton.OK, MessageImage.Error, MessageResult.OK);
                                }
                                else
                                {
                                    MessageDispatcher.ViewMessage(Language.Translate(36269), Language.Translate(36270));
                                }
                            }

                            // caso o filePath esteja vazio, o PrintEngine vai gerar um pdf temporário para fazer os emails
                            // mas caso opt.PrintToPdf = true, teremos que mover o pdf para o caminho definido pelo utilizador
                            // a partir do filedialog
                            if (option.PrintToPdf && filePath == defaultFilePath)
                            {
                                // PDFs are offered for saving only when they went to the default
                                // temporary folder; files exported to a caller's path stay there.
                                // Each file gets its own save dialog, and a cancelled dialog skips
                                // the copy but not the cleanup.
                                for (int i = 0; i < fileNames.Count; i++)
                                {
                                    FileChooserEventArgs e = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Save);
                                    e.Filter = String.Format("{0} (.pdf)|" + "*.pdf|" + "All Files (*.*)|" + "*.*", Language.Translate(31817));
                                    e.Filename = SystemIO.Path.GetFileName(fileNames[i]);
                                    e.Title = Language.Translate(31818);
                                    MainWindowViewModel.ShowFileChooserDialog(vm, e);
                                    if (e.Handled)
                                    {
                                        try
                                        {
                                            // This copy does not overwrite: an existing target
                                            // makes File.Copy throw, which is logged and, with
                                            // notify, shown.
                                            SystemIO.File.Copy(fileNames[i], e.Filename);
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Write(ex);
                                            if (notify)
                                            {
                                                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36271), Language.Translate(36272) + ex.Message);
                                            }
                                        }
                                    }

                                    // The temporary PDF is deleted after its dialog unless the
                                    // document type keeps PDFs. A failed delete is ignored.
                                    if (!doc.TypeEntity.KeepPDF)
                                    {
                                        try
                                        {
                                            SystemIO.File.Delete(fileNames[i]);
                                        }
                                        catch { }
                                    }
                                }
                            }
                        };

                        worker.RunWorkerAsync();
                    }
                    else
                    {
                        if (notify)
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38339), SolroMex.GetActiveProtectionRestrictionMessage(null));
                        }
                    }
                }

                // Without mail, the save dialogs run here on the calling thread, and this copy
                // overwrites an existing target.
                if ((option.PrintToPdf == true) && (!option.SendToMail) && (filePath == defaultFilePath))
                {
                    // caso o filePath esteja vazio, o PrintEngine vai gerar um pdf temporário para fazer os emails
                    // mas caso opt.PrintToPdf = true, teremos que mover o pdf para o caminho definido pelo utilizador
                    // a partir do filedialog
                    for (int i = 0; i < fileNames.Count; i++)
                    {
                        FileChooserEventArgs e = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Save);
                        e.Filter = String.Format("{0} (.pdf)|" + "*.pdf|" + "All Files (*.*)|" + "*.*", Language.Translate(31817));
                        e.Filename = SystemIO.Path.GetFileName(fileNames[i]);
                        e.Title = Language.Translate(31818);
                        MainWindowViewModel.ShowFileChooserDialog(vm, e);
                        if (e.Handled)
                        {
                            //tenta sobrepor ficheiro caso exista 
                            try
                            {
                                SystemIO.File.Copy(fileNames[i], e.Filename, true);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(ex);
                                if (notify)
                                {
                                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36271), Language.Translate(36272) + ex.Message);
                                }
                            }
                        }
                        // Same KeepPDF rule as on the mail path.
                        if (!doc.TypeEntity.KeepPDF)
                        {
                            try
                            {
                                SystemIO.File.Delete(fileNames[i]);
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches errors raised on the calling thread: export, CIUS-PT, file handling and
                // worker setup. With notify the message is shown; otherwise the exception goes to
                // the caller. Errors inside DoWork do not arrive here.
                if (notify)
                {
                    MessageDispatcher.Show(_send_message_error + ": " + ex.Message, _send_message_error, MessageButton.OK, MessageImage.Error, MessageResult.OK);
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Exports a production order to PDF and optionally mails it, in the manner of the Document
        /// overload. There is no CIUS-PT, no CRM or communication log, and no placeholder
        /// replacement in the configured template.
        /// </summary>
        public static void EmailOrExportDocument(this ProductionOrder po, PrintLayoutOpt option, ViewModelBase vm, String filePath = null, List<string> listEmailsToSend = null, String pdfPrefix = null, bool notify = true)
        {
            // Example: SerieId 2 and Number 7 give "OP 2/7" for messages and OP_2_7 for file
            // names, with both spaces and slashes becoming underscores.
            String poIdentifier = "OP " + po.SerieId.ToString() + "/" + po.Number.ToString();
            String poIdentifierFileName = poIdentifier.Replace(" ", "_").Replace("/", "_");

            // A fixed temporary folder; the save-dialog logic applies whenever the caller passes
            // no path.
            String defaultFilePath = "tmpProductionOrder";
            String _send_message_error = Language.Translate(30394);

            HtmlMailingEngine htmlEngine = null;
            var sendEmail = option.SendToMail;

            if (sendEmail)
            {
                htmlEngine = new HtmlMailingEngine(FunctionsMailling.Documents);
                if (!htmlEngine.IsEmailConfigured())
                {
                    sendEmail = false;
                    if (notify)
                    {
                        MessageDispatcher.Show(Language.Translate(36265), Language.Translate(36266), MessageButton.OK, MessageImage.Error, MessageResult.OK);
                    }

                    if (!option.PrintToPdf) return;
                }
            }


            if (String.IsNullOrEmpty(filePath))
                filePath = defaultFilePath;
            if (!SystemIO.Directory.Exists(filePath))
                SystemIO.Directory.CreateDirectory(filePath);

            String fileName = SystemIO.Path.Combine(filePath, pdfPrefix + poIdentifierFileName + ".pdf");

            try
            {
                Layout layout = option.Layout;
                PrintingSetting settings = option.ToSettings(PrintingMode.Export, fileName);
                String[] fileNames;

                // Each instance file name is recorded before its export and kept whatever Export
                // returns.
                if (layout.MultipleJobPrinting && settings.ChekedInstancesList != null && settings.ChekedInstancesList.Count > 0)
                {
                    fileNames = new String[settings.ChekedInstancesList.Count];
                    for (int i = 0; i < settings.ChekedInstancesList.Count; i++)
                    {
                        settings.LayoutName = SystemIO.Path.Combine(filePath, pdfPrefix + poIdentifierFileName + "_" + settings.ChekedInstancesList[i] + ".pdf");
                        settings.CopyNumber = 1;
                        settings.IssueNumber = settings.ChekedInstancesList[i];

                        fileNames[i] = settings.LayoutName;
                        PrintEngine.Export(po, layout, settings);
                    }
                }
                else
                {
                    fileNames = new String[] { fileName };
                    PrintEngine.Export(po, layout, settings);
                }

                bool localWasSent = false;
                int localTries = 0;
                String localDocId = Language.Translate(30395);

                // Unlike the Document overload, a null list also leads to mail. The worker then
                // sends with an empty recipient array alongside the to_bcc list.
                if ((listEmailsToSend != null && listEmailsToSend.Count > 0) || listEmailsToSend == null)
                {
                    if (sendEmail)
                    {
                        if (!SolroMex.IsActiveProtectionExpired)
                        {
                            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                            worker.WorkerSupportsCancellation = true;

                            worker.DoWork += (object a, SystemComponentModel.DoWorkEventArgs b) =>
                            {
                                try
                                {
                                    LayoutPresenter localPresenter = new LayoutPresenter();

                                    int tries = 0;
                                    bool wasSent = false;
                                    EngineLayout layoutCustom = null;

                                    // The configuration is requested without a document here.
                                    EmailConfigurationUsage config = htmlEngine.GetCurrentConfigUsage();
                                    if (option.HtmlLayout != null && option.HtmlLayout.Guid != Guid.Empty)
                                    {
                                        if (option.HtmlLayout.Content == null)
                                        {
                                            Layout layoutAux = option.HtmlLayout;
                                            localPresenter.FillContent(ref layoutAux);
                                        }
                                        var layouts = Engine.Process<ProductionOrder>(po, option.HtmlLayout);
                                        if (layouts != null && layouts.Count > 0)
                                            layoutCustom = layouts[po];
                                    }
                                    else
                                    {
                                        // The configured template is used as cloned, with no
                                        // placeholder replacement.
                                        layoutCustom = config.Layout.Clone();
                                    }
                                    var to_bcc = new List<string>();
                                    if (config.Recipients != null)
                                    {
                                        foreach (var item in config.Recipients)
                                        {
                                            if (!string.IsNullOrEmpty(item))
                                                to_bcc.AddRange(item.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                        }
                                    }

                                    // Each failed attempt is logged with its 1-based number, tries
                                    // + 1 before the increment. Three failures leave tries at 3
                                    // for the completion handler.
                                    while ((!wasSent) && (tries < 3))
                                    {
                                        if (listEmailsToSend != null && listEmailsToSend.Count > 0)
                                        {
                                            wasSent = htmlEngine.Send(layoutCustom, listEmailsToSend.ToArray(), fileNames, to_bcc.ToArray());
                                        }
                                        else
                                        {
                                            wasSent = htmlEngine.Send(layoutCustom, new string[0], fileNames, to_bcc.ToArray());
                                        }

                                        if (!wasSent)
                                            RalnoRa.Utils.Log.Write(Language.Translate(44961, (tries + 1).ToString()) + "\n" + string.Join("\n", htmlEngine.GetLog()));
                                        tries += 1;
                                    }

                                    localWasSent = wasSent;
                                    localTries = tries;
                                    localDocId = poIdentifier;
                                }
                                catch (Exception ex)
                                {
                                    // Same error handling as the Document overload: cancel, then
                                    // show the error or rethrow it into the worker's completion
                                    // arguments.
                                    worker.CancelAsync();
                                    if (notify)
                                    {
                                        MessageDispatcher.Show(Language.Translate(30397) + ": " + ex, _send_message_error, MessageButton.OK, MessageImage.Error, MessageResult.OK);
                                    }
                                    else
                                    {
                                        throw ex;
                                    }
                                }
                            };

                            // There is no stored error text in this overload, so the outcome is
                            // either the failure message or the success message.
                            worker.RunWorkerCompleted += (object a, SystemComponentModel.RunWorkerCompletedEventArgs b) =>
                            {
                                if (notify)
                                {
                                    if (localTries == 3 && !localWasSent)
                                    {
                                        MessageDispatcher.Show(Language.Translate(36267, localDocId), Language.Translate(36268), MessageButton.OK, MessageImage.Error, MessageResult.OK);
                                    }
                                    else
                                    {
                                        MessageDispatcher.ViewMessage(Language.Translate(36269), Language.Translate(36270));
                                    }
                                }

                                // caso o filePath esteja vazio, o PrintEngine vai gerar um pdf temporário para fazer os emails
                                // mas caso opt.PrintToPdf = true, teremos que mover o pdf para o caminho definido pelo utilizador
                                // a partir do filedialog
                                if (option.PrintToPdf && filePath == defaultFilePath)
                                {
                                    for (int i = 0; i < fileNames.Length; i++)
                                    {
                                        FileChooserEventArgs e = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Save);
                                        e.Filter = String.Format("{0} (.pdf)|" + "*.pdf|" + "All Files (*.*)|" + "*.*", Language.Translate(31817));
                                        e.Filename = SystemIO.Path.GetFileName(fileNames[i]);
                                        e.Title = Language.Translate(31818);
                                        MainWindowViewModel.ShowFileChooserDialog(vm, e);
                                        if (e.Handled)
                                        {
                                            try
                                            {
                                                SystemIO.File.Copy(fileNames[i], e.Filename);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Write(ex);
                                                if (notify)
                                                {
                                                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36271), Language.Translate(36272) + ex.Message);
                                                }
                                            }
                                        }

                                        // Here the temporary PDF is deleted after its dialog with
                                        // no KeepPDF check.
                                        try
                                        {
                                            SystemIO.File.Delete(fileNames[i]);
                                        }
                                        catch { }
                                    }
                                }
                            };
                            worker.RunWorkerAsync();
                        }
                        else
                        {
                            if (notify)
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38339), SolroMex.GetActiveProtectionRestrictionMessage(null));
                            }
                        }
                    }
                }
                // Save path without mail, run on the calling thread as in the Document overload,
                // with each file deleted afterwards.
                if ((option.PrintToPdf == true) && (!option.SendToMail) && (filePath == defaultFilePath))
                {
                    // caso o filePath esteja vazio, o PrintEngine vai gerar um pdf temporário para fazer os emails
                    // mas caso opt.PrintToPdf = true, teremos que mover o pdf para o caminho definido pelo utilizador
                    // a partir do filedialog
                    for (int i = 0; i < fileNames.Length; i++)
                    {
                        FileChooserEventArgs e = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Save);
                        e.Filter = String.Format("{0} (.pdf)|" + "*.pdf|" + "All Files (*.*)|" + "*.*", Language.Translate(31817));
                        e.Filename = SystemIO.Path.GetFileName(fileNames[i]);
                        e.Title = Language.Translate(31818);
                        MainWindowViewModel.ShowFileChooserDialog(vm, e);
                        if (e.Handled)
                        {
                            //tenta sobrepor ficheiro caso exista 
                            try
                            {
                                SystemIO.File.Copy(fileNames[i], e.Filename, true);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(ex);
                                if (notify)
                                {
                                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36271), Language.Translate(36272) + ex.Message);
                                }
                            }
                        }
                        try
                        {
                            SystemIO.File.Delete(fileNames[i]);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors before or while starting the worker end here; without notify they go to
                // the caller.
                if (notify)
                {
                    MessageDispatcher.Show(_send_message_error + ": " + ex.Message, _send_message_error, MessageButton.OK, MessageImage.Error, MessageResult.OK);
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Exports a service order and mails it through the ServiceOrder mail configuration. There
        /// is no notify flag, so problems are reported in message boxes, and no view model is
        /// passed to the save dialog.
        /// </summary>
        public static void EmailOrExportDocument(this ServiceOrder doc, PrintLayoutOpt option, String filePath = null, List<string> listEmailsToSend = null)
        {
            String defaultFilePath = "tmpServiceOrders";
            String _send_message_error = Language.Translate(30394);

            HtmlMailingEngine htmlEngine = null;
            if (option.SendToMail)
            {
                htmlEngine = new HtmlMailingEngine(FunctionsMailling.ServiceOrder);
                // When mail is not configured the user is told, and the method continues only if
                // PDF output was requested.
                if (!htmlEngine.IsEmailConfigured())
                {
                    MessageDispatcher.Show(Language.Translate(36265), Language.Translate(36266), MessageButton.OK, MessageImage.Error, MessageResult.OK);

                    if (!option.PrintToPdf) return;
                }
            }

            if (String.IsNullOrEmpty(filePath))
                filePath = defaultFilePath;
            if (!SystemIO.Directory.Exists(filePath))
                SystemIO.Directory.CreateDirectory(filePath);
            // Example: SerieId 2 and Number 15 give SO_2_15.pdf inside tmpServiceOrders, joined
            // with the platform's directory separator.
            String fileName = filePath + SystemIO.Path.DirectorySeparatorChar + "SO_" + doc.SerieId + "_" + doc.Number + ".pdf";

            try
            {
                // Without a layout nothing is exported, and the mail later goes without an
                // attachment.
                if (option.Layout != null)
                {
                    Layout layout = option.Layout;
                    PrintingSetting settings = option.ToSettings(PrintingMode.Export, fileName);

                    PrintEngine.Export<ServiceOrder>(doc, layout, settings);
                }

                bool localWasSent = false;
                int localTries = 0;
                String localDocId = Language.Translate(30395);

                // The inner branch runs for a null list or a non-empty one. An empty list skips
                // both the mail and the save dialog.
                if ((listEmailsToSend != null && listEmailsToSend.Count > 0) || listEmailsToSend == null)
                {
                    if (option.SendToMail)
                    {
                        if (!SolroMex.IsActiveProtectionExpired)
                        {
                            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                            worker.WorkerSupportsCancellation = true;

                            worker.DoWork += (object a, SystemComponentModel.DoWorkEventArgs b) =>
                            {
                                String docId = "OS " + doc.SerieId + "/" + doc.Number;

                                try
                                {
                                    LayoutPresenter localPresenter = new LayoutPresenter();
                                    bool wasSent = false;
                                    // tries starts at 1 and the loop runs while it is below 3, so
                                    // at most two sends are made. Two failures leave tries at 3,
                                    // which the completion handler reports as a failure. The
                                    // template and recipient list are rebuilt on each attempt.
                                    int tries = 1;
                                    for (; !wasSent && tries < 3; tries++)
                                    {
                                        EngineLayout layoutCustom = null;
                                        EmailConfigurationUsage config = htmlEngine.GetCurrentConfigUsage();
                                        if (option.HtmlLayout != null && option.HtmlLayout.Guid != Guid.Empty)
                                        {
                                            if (option.HtmlLayout.Content == null)
                                            {
                                                Layout layoutAux = option.HtmlLayout;
                                                localPresenter.FillContent(ref layoutAux);
                                            }
                                            var layouts = Engine.Process<ServiceOrder>(doc, option.HtmlLayout);
                                            if (layouts != null && layouts.Count > 0)
                                                layoutCustom = layouts[doc];
                                        }
                                        else
                                        {
                                            layoutCustom = config.Layout.Clone();

                                            if (layoutCustom.Subject != null)
                                            {
                                                // The description placeholder takes docId, e.g.
                                                // "OS 2/15".
                                                layoutCustom.Subject = layoutCustom.Subject.Replace("[CUSTOMER_NAME]", doc.Entity.Name);
                                                layoutCustom.Subject = layoutCustom.Subject.Replace("[CUSTOMERNAME]", doc.Entity.Name);
                                                layoutCustom.Subject = layoutCustom.Subject.Replace("[DOCUMENT_DESCRIPTION]", docId);
                                            }
                                            if (layoutCustom.Content != null)
                                            {
                                                layoutCustom.Content = layoutCustom.Content.Replace("[CUSTOMER_NAME]", doc.Entity.Name);
                                                layoutCustom.Content = layoutCustom.Content.Replace("[CUSTOMERNAME]", doc.Entity.Name);
                                                layoutCustom.Content = layoutCustom.Content.Replace("[DOCUMENT_DESCRIPTION]", docId);
                                            }
                                        }
                                        var to_bcc = new List<string>();
                                        if (config.Recipients != null)
                                        {
                                            foreach (var item in config.Recipients)
                                            {
                                                if (!string.IsNullOrEmpty(item))
                                                    to_bcc.AddRange(item.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                            }
                                        }
                                        if (option.Layout != null)
                                        {
                                            // The attachment is the exported PDF when a layout
                                            // existed, otherwise an empty array. This call passes
                                            // null before the to_bcc array.
                                            wasSent = htmlEngine.Send(layoutCustom, listEmailsToSend.ToArray(), new String[] { fileName }, null, to_bcc.ToArray());
                                        }
                                        else
                                        {
                                            wasSent = htmlEngine.Send(layoutCustom, listEmailsToSend.ToArray(), new String[0], null, to_bcc.ToArray());
                                        }
                                    }
                                    localWasSent = wasSent;
                                    localTries = tries;
                                    localDocId = docId;
                                }
                                catch (Exception ex)
                                {
                                    worker.CancelAsync();
                                    MessageDispatcher.Show(Language.Translate(30397) + ": " + ex, _send_message_error, MessageButton.OK, MessageImage.Error, MessageResult.OK);
                                }
                            };

                            worker.RunWorkerAsync();
                            // Reports failure after two failed attempts, otherwise success, with
                            // no notify check.
                            worker.RunWorkerCompleted += (object a, SystemComponentModel.RunWorkerCompletedEventArgs b) =>
                            {
                                if (localTries == 3 && !localWasSent)
                                {
                                    MessageDispatcher.Show(Language.Translate(36267, localDocId), Language.Translate(36268), MessageButton.OK, MessageImage.Error, MessageResult.OK);
                                }
                                else
                                {
                                    MessageDispatcher.ViewMessage(Language.Translate(36269), Language.Translate(36270));
                                }
                            };
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38339), SolroMex.GetActiveProtectionRestrictionMessage(null));
                        }
                    }
                    // The save dialog runs on the calling thread right after the worker starts,
                    // whatever folder the PDF went to. The exported file is deleted afterwards
                    // even when the caller chose that folder.
                    if (option.PrintToPdf)
                    {
                        FileChooserEventArgs e = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Save);
                        e.Filter = String.Format("{0} (.pdf)|" + "*.pdf|" + "All Files (*.*)|" + "*.*", Language.Translate(31817));
                        e.Filename = SystemIO.Path.GetFileName(fileName);
                        e.Title = Language.Translate(31818);
                        MainWindowViewModel.ShowFileChooserDialog(null, e);
                        if (e.Handled)
                        {
                            //tenta sobrepor ficheiro caso exista 
                            try
                            {
                                SystemIO.File.Copy(fileName, e.Filename, true);
                            }
                            catch (Exception ex)
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36271), Language.Translate(36272) + ex.Message);
                            }
                        }

                        try
                        {
                            SystemIO.File.Delete(fileName);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors on the calling thread end in a message box; nothing is rethrown.
                MessageDispatcher.Show(_send_message_error + ": " + ex.Message, _send_message_error, MessageButton.OK, MessageImage.Error, MessageResult.OK);
            }
        }

        /// <summary>
        /// Same flow as the ServiceOrder overload, for an intervention identified by its Id.
        /// </summary>
        public static void EmailOrExportDocument(this Intervention doc, PrintLayoutOpt option, String filePath = null, List<string> listEmailsToSend = null)
        {
            String defaultFilePath = "tmpInterventions";
            String _send_message_error = Language.Translate(30394);

            // filePath is defaulted before the mail check here; nothing reads it until the folder
            // is created below.
            if (String.IsNullOrEmpty(filePath))
                filePath = defaultFilePath;

            HtmlMailingEngine htmlEngine = null;
            if (option.SendToMail)
            {
                htmlEngine = new HtmlMailingEngine(FunctionsMailling.ServiceOrder);
                if (!htmlEngine.IsEmailConfigured())
                {
                    MessageDispatcher.Show(Language.Translate(36265), Language.Translate(36266), MessageButton.OK, MessageImage.Error, MessageResult.OK);

                    if (!option.PrintToPdf) return;
                }
            }

            if (!SystemIO.Directory.Exists(filePath))
                SystemIO.Directory.CreateDirectory(filePath);

            // Example: Id 42 gives INT_42.pdf inside tmpInterventions.
            String fileName = filePath + SystemIO.Path.DirectorySeparatorChar + "INT_" + doc.Id + ".pdf";

            try
            {
                if (option.Layout != null)
                {
                    Layout layout = option.Layout;
                    PrintingSetting settings = option.ToSettings(PrintingMode.Export, fileName);

                    PrintEngine.Export<Intervention>(doc, layout, settings);
                }

                bool localWasSent = false;
                int localTries = 0;
                String localDocId = Language.Translate(30395);

                if ((listEmailsToSend != null && listEmailsToSend.Count > 0) || listEmailsToSend == null)
                {
                    if (option.SendToMail)
                    {
                        if (!SolroMex.IsActiveProtectionExpired)
                        {
                            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                            worker.WorkerSupportsCancellation = true;

                            worker.DoWork += (object a, SystemComponentModel.DoWorkEventArgs b) =>
                            {
                                // Example: Id 42 gives "INT 42/", used for the description
                                // placeholder and the failure message.
                                String docId = "INT " + doc.Id + "/";

                                try
                                {
                                    LayoutPresenter localPresenter = new LayoutPresenter();
                                    bool wasSent = false;
                                    int tries = 1;
                                    for (; !wasSent && tries < 3; tries++)
                                    {
                                        EngineLayout layoutCustom = null;
                                        EmailConfigurationUsage config = htmlEngine.GetCurrentConfigUsage();
                                        if (option.HtmlLayout != null && option.HtmlLayout.Guid != Guid.Empty)
                                        {
                                            if (option.HtmlLayout.Content == null)
                                            {
                                                Layout layoutAux = option.HtmlLayout;
                                                localPresenter.FillContent(ref layoutAux);
                                            }
                                            var layouts = Engine.Process<Intervention>(doc, option.HtmlLayout);
                                            if (layouts != null && layouts.Count > 0)
                                                layoutCustom = layouts[doc];
                                        }
                                        else
                                        {
                                            layoutCustom = config.Layout.Clone();

                                            if (layoutCustom.Subject != null)
                                            {
                                                // Both customer placeholders are filled with the
                                                // entity's EntityKeyId, not a name.
                                                layoutCustom.Subject = layoutCustom.Subject.Replace("[CUSTOMER_NAME]", doc.EntityKeyId);
                                                layoutCustom.Subject = layoutCustom.Subject.Replace("[CUSTOMERNAME]", doc.EntityKeyId);
                                                layoutCustom.Subject = layoutCustom.Subject.Replace("[DOCUMENT_DESCRIPTION]", docId);
                                            }
                                            if (layoutCustom.Content != null)
                                            {
                                                layoutCustom.Content = layoutCustom.Content.Replace("[CUSTOMER_NAME]", doc.EntityKeyId);
                                                layoutCustom.Content = layoutCustom.Content.Replace("[CUSTOMERNAME]", doc.EntityKeyId);
                                                layoutCustom.Content = layoutCustom.Content.Replace("[DOCUMENT_DESCRIPTION]", docId);
                                            }
                                        }
                                        var to_bcc = new List<string>();
                                        if (config.Recipients != null)
                                        {
                                            foreach (var item in config.Recipients)
                                            {
                                                if (!string.IsNullOrEmpty(item))
                                                    to_bcc.AddRange(item.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                            }
                                        }
                                        if (option.Layout != null)
                                        {
                                            // Same attachment rule as for service orders; here
                                            // to_bcc is passed as the fourth argument.
                                            wasSent = htmlEngine.Send(layoutCustom, listEmailsToSend.ToArray(), new String[] { fileName }, to_bcc.ToArray());
                                        }
                                        else
                                        {
                                            wasSent = htmlEngine.Send(layoutCustom, listEmailsToSend.ToArray(), new String[0], to_bcc.ToArray());
                                        }
                                    }
                                    localWasSent = wasSent;
                                    localTries = tries;
                                    localDocId = docId;
                                }
                                catch (Exception ex)
                                {
                                    worker.CancelAsync();
                                    MessageDispatcher.Show(Language.Translate(30397) + ": " + ex, _send_message_error, MessageButton.OK, MessageImage.Error, MessageResult.OK);
                                }
                            };

                            worker.RunWorkerAsync();
                            worker.RunWorkerCompleted += (object a, SystemComponentModel.RunWorkerCompletedEventArgs b) =>
                            {
                                if (localTries == 3 && !localWasSent)
                                {
                                    MessageDispatcher.Show(Language.Translate(36267, localDocId), Language.Translate(36268), MessageButton.OK, MessageImage.Error, MessageResult.OK);
                                }
                                else
                                {
                                    MessageDispatcher.ViewMessage(Language.Translate(36269), Language.Translate(36270));
                                }
                            };
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38339), SolroMex.GetActiveProtectionRestrictionMessage(null));
                        }
                    }
                    // Same save-then-delete handling as the ServiceOrder overload, whatever folder
                    // the PDF went to.
                    if (option.PrintToPdf)
                    {
                        FileChooserEventArgs e = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Save);
                        e.Filter = String.Format("{0} (.pdf)|" + "*.pdf|" + "All Files (*.*)|" + "*.*", Language.Translate(31817));
                        e.Filename = SystemIO.Path.GetFileName(fileName);
                        e.Title = Language.Translate(31818);
                        MainWindowViewModel.ShowFileChooserDialog(null, e);
                        if (e.Handled)
                        {
                            //tenta sobrepor ficheiro caso exista 
                            try
                            {
                                SystemIO.File.Copy(fileName, e.Filename, true);
                            }
                            catch (Exception ex)
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36271), Language.Translate(36272) + ex.Message);
                            }
                        }

                        try
                        {
                            SystemIO.File.Delete(fileName);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDispatcher.Show(_send_message_error + ": " + ex.Message, _send_message_error, MessageButton.OK, MessageImage.Error, MessageResult.OK);
            }
        }

        /// <summary>
        /// Exports a voucher and mails it with the Documents mail configuration. It follows the
        /// ProductionOrder flow, with a default file prefix and a KeepPDF check taken from the
        /// voucher's document type.
        /// </summary>
        public static void EmailOrExportDocument(this Voucher doc, PrintLayoutOpt option, String filePath = null, List<string> listEmailsToSend = null, String pdfPrefix = null, bool notify = true)
        {
            String[] fileNames;
            String defaultFilePath = "tmpVouchers";
            String _send_message_error = Language.Translate(30394);

            HtmlMailingEngine htmlEngine = null;
            var sendEmail = option.SendToMail;
            if (sendEmail)
            {
                htmlEngine = new HtmlMailingEngine(FunctionsMailling.Documents);
                if (!htmlEngine.IsEmailConfigured())
                {
                    sendEmail = false;
                    if (notify)
                    {
                        MessageDispatcher.Show(Language.Translate(36265), Language.Translate(36266), MessageButton.OK, MessageImage.Error, MessageResult.OK);
                    }

                    if (!option.PrintToPdf) return;
                }
            }

            if (String.IsNullOrEmpty(filePath))
                filePath = defaultFilePath;
            // Example: no prefix and identifier "VL A/3" give Voucher_VL_A-3.pdf inside
            // tmpVouchers.
            if (String.IsNullOrEmpty(pdfPrefix))
                pdfPrefix = "Voucher_";
            if (!SystemIO.Directory.Exists(filePath))
                SystemIO.Directory.CreateDirectory(filePath);

            String fileName = SystemIO.Path.Combine(filePath, pdfPrefix + doc.DocumentIdentifier.StringIdentifier.Replace('/', '-').Replace(' ', '_') + ".pdf");

            try
            {
                Layout layout = option.Layout;
                PrintingSetting settings = option.ToSettings(PrintingMode.Export, fileName);

                // Per-instance export as in the other overloads: instances 1 and 2 give
                // Voucher_VL_A-3_1.pdf and Voucher_VL_A-3_2.pdf.
                if (layout.MultipleJobPrinting && settings.ChekedInstancesList != null && settings.ChekedInstancesList.Count > 0)
                {
                    fileNames = new String[settings.ChekedInstancesList.Count];
                    for (int i = 0; i < settings.ChekedInstancesList.Count; i++)
                    {
                        settings.LayoutName = SystemIO.Path.Combine(filePath, pdfPrefix + doc.DocumentIdentifier.StringIdentifier.Replace('/', '-').Replace(' ', '_') + "_" + settings.ChekedInstancesList[i] + ".pdf");
                        settings.CopyNumber = 1;
                        settings.IssueNumber = settings.ChekedInstancesList[i];

                        fileNames[i] = settings.LayoutName;
                        PrintEngine.Export(doc, layout, settings);
                    }
                }
                else
                {
                    fileNames = new String[] { fileName };
                    PrintEngine.Export(doc, layout, settings);
                }

                bool localWasSent = false;
                int localTries = 0;
                String localDocId = Language.Translate(30395);

                if ((listEmailsToSend != null && listEmailsToSend.Count > 0) || listEmailsToSend == null)
                {
                    if (sendEmail)
                    {
                        if (!SolroMex.IsActiveProtectionExpired)
                        {
                            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                            worker.WorkerSupportsCancellation = true;

                            worker.DoWork += (object a, SystemComponentModel.DoWorkEventArgs b) =>
                            {
                                // The voucher's string identifier is taken at the start of the
                                // work and used in the failure message.
                                String docId = String.Copy(doc.DocumentIdentifier.StringIdentifier);

                                try
                                {
                                    LayoutPresenter localPresenter = new LayoutPresenter();

                                    int tries = 0;
                                    bool wasSent = false;
                                    EngineLayout layoutCustom = null;

                                    EmailConfigurationUsage config = htmlEngine.GetCurrentConfigUsage();
                                    if (option.HtmlLayout != null && option.HtmlLayout.Guid != Guid.Empty)
                                    {
                                        if (option.HtmlLayout.Content == null)
                                        {
                                            Layout layoutAux = option.HtmlLayout;
                                            localPresenter.FillContent(ref layoutAux);
                                        }
                                        var layouts = Engine.Process<Voucher>(doc, option.HtmlLayout);
                                        if (layouts != null && layouts.Count > 0)
                                            layoutCustom = layouts[doc];
                                    }
                                    else
                                    {
                                        // No placeholder replacement is done for vouchers.
                                        layoutCustom = config.Layout.Clone();
                                    }

                                    var to_bcc = new List<string>();
                                    if (config.Recipients != null)
                                    {
                                        foreach (var item in config.Recipients)
                                        {
                                            if (!string.IsNullOrEmpty(item))
                                                to_bcc.AddRange(item.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                        }
                                    }

                                    while ((!wasSent) && (tries < 3))      // tenta enviar 3 vezes o e-mail
                                    {
                                        // A null or empty list sends with an empty recipient array
                                        // plus the to_bcc list; each failure is logged with its
                                        // 1-based attempt number.
                                        if (listEmailsToSend != null && listEmailsToSend.Count > 0)
                                        {
                                            wasSent = htmlEngine.Send(layoutCustom, listEmailsToSend.ToArray(), fileNames, to_bcc.ToArray());
                                        }
                                        else
                                        {
                                            wasSent = htmlEngine.Send(layoutCustom, new string[0], fileNames, to_bcc.ToArray());
                                        }

                                        if (!wasSent)
                                            RalnoRa.Utils.Log.Write(Language.Translate(44961, (tries + 1).ToString()) + "\n" + string.Join("\n", htmlEngine.GetLog()));

                                        tries += 1;
                                    }

                                    localWasSent = wasSent;
                                    localTries = tries;
                                    localDocId = docId;
                                }
                                catch (Exception ex)
                                {
                                    worker.CancelAsync();
                                    if (notify)
                                    {
                                        MessageDispatcher.Show(Language.Translate(30397) + ": " + ex, _send_message_error, MessageButton.OK, MessageImage.Error, MessageResult.OK);
                                    }
                                    else
                                    {
                                        throw ex;
                                    }
                                }
                            };

                            worker.RunWorkerCompleted += (object a, SystemComponentModel.RunWorkerCompletedEventArgs b) =>
                            {
                                if (notify)
                                {
                                    if (localTries == 3 && !localWasSent)
                                    {
                                        MessageDispatcher.Show(Language.Translate(36267, localDocId), Language.Translate(36268), MessageButton.OK, MessageImage.Error, MessageResult.OK);
                                    }
                                    else
                                    {
                                        MessageDispatcher.ViewMessage(Language.Translate(36269), Language.Translate(36270));
                                    }
                                }

                                // caso o filePath esteja vazio, o PrintEngine vai gerar um pdf temporário para fazer os emails
                                // mas caso opt.PrintToPdf = true, teremos que mover o pdf para o caminho definido pelo utilizador
                                // a partir do filedialog
                                if (option.PrintToPdf && filePath == defaultFilePath)
                                {
                                    for (int i = 0; i < fileNames.Length; i++)
                                    {
                                        FileChooserEventArgs e = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Save);
                                        e.Filter = String.Format("{0} (.pdf)|" + "*.pdf|" + "All Files (*.*)|" + "*.*", Language.Translate(31817));
                                        e.Filename = SystemIO.Path.GetFileName(fileNames[i]);
                                        e.Title = Language.Translate(31818);
                                        // Save dialogs for vouchers receive null as view model.
                                        MainWindowViewModel.ShowFileChooserDialog(null, e);
                                        if (e.Handled)
                                        {
                                            try
                                            {
                                                SystemIO.File.Copy(fileNames[i], e.Filename);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Write(ex);
                                                if (notify)
                                                {
                                                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36271), Language.Translate(36272) + ex.Message);
                                                }
                                            }
                                        }

                                        // KeepPDF comes from the voucher's own document type.
                                        if (!doc.TypeEntity.KeepPDF)
                                        {
                                            try
                                            {
                                                SystemIO.File.Delete(fileNames[i]);
                                            }
                                            catch { }
                                        }
                                    }
                                }
                            };
                            worker.RunWorkerAsync();
                        }
                        else
                        {
                            if (notify)
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38339), SolroMex.GetActiveProtectionRestrictionMessage(null));
                            }
                        }
                    }
                }

                // Save path without mail: it overwrites targets and then applies the same KeepPDF
                // rule.
                if ((option.PrintToPdf == true) && (!option.SendToMail) && (filePath == defaultFilePath))
                {
                    // caso o filePath esteja vazio, o PrintEngine vai gerar um pdf temporário para fazer os emails
                    // mas caso opt.PrintToPdf = true, teremos que mover o pdf para o caminho definido pelo utilizador
                    // a partir do filedialog
                    for (int i = 0; i < fileNames.Length; i++)
                    {
                        FileChooserEventArgs e = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Save);
                        e.Filter = String.Format("{0} (.pdf)|" + "*.pdf|" + "All Files (*.*)|" + "*.*", Language.Translate(31817));
                        e.Filename = SystemIO.Path.GetFileName(fileNames[i]);
                        e.Title = Language.Translate(31818);
                        MainWindowViewModel.ShowFileChooserDialog(null, e);
                        if (e.Handled)
                        {
                            //tenta sobrepor ficheiro caso exista 
                            try
                            {
                                SystemIO.File.Copy(fileNames[i], e.Filename, true);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(ex);
                                if (notify)
                                {
                                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36271), Language.Translate(36272) + ex.Message);
                                }
                            }
                        }

                        if (!doc.TypeEntity.KeepPDF)
                        {
                            try
                            {
                                SystemIO.File.Delete(fileNames[i]);
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (notify)
                {
                    MessageDispatcher.Show(_send_message_error + ": " + ex.Message, _send_message_error, MessageButton.OK, MessageImage.Error, MessageResult.OK);
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Exports a bank receipt and mails it like the Document overload, with RB_ as a fixed file
        /// prefix. Placeholders, KeepPDF and the CRM entry come from the underlying document's
        /// account and type. No communication log entry is written.
        /// </summary>
        public static void EmailOrExportDocument(this BankReceipt doc, PrintLayoutOpt option, ViewModelBase vm, String filePath = null, List<string> listEmailsToSend = null, bool notify = true)
        {
            String[] fileNames;
            String pdfPrefix = "RB" + "_";
            String _send_message_error = Language.Translate(30394);

            HtmlMailingEngine htmlEngine = null;
            var sendEmail = option.SendToMail;
            if (sendEmail)
            {
                // Here mail readiness is judged by whether the engine can be constructed. An
                // exception is logged and treated as mail not configured; IsEmailConfigured is not
                // called.
                try
                {
                    htmlEngine = new HtmlMailingEngine(FunctionsMailling.Documents);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    sendEmail = false;
                    if (notify)
                    {
                        MessageDispatcher.Show(Language.Translate(36265), Language.Translate(36266), MessageButton.OK, MessageImage.Error, MessageResult.OK);
                    }

                    if (!option.PrintToPdf) return;
                }
            }

            String defaultFilePath = "tmpBankReceipts";
            if (String.IsNullOrEmpty(filePath))
                filePath = defaultFilePath;
            if (!SystemIO.Directory.Exists(filePath))
                SystemIO.Directory.CreateDirectory(filePath);

            // Example: identifier holder "BR 3/9" gives RB_BR_3-9.pdf inside tmpBankReceipts.
            String fileName = SystemIO.Path.Combine(filePath, pdfPrefix + doc.DocumentIdentifierHolder.Replace('/', '-').Replace(' ', '_') + ".pdf");

            try
            {
                Layout layout = option.Layout;
                PrintingSetting settings = option.ToSettings(PrintingMode.Export, fileName);

                if (layout.MultipleJobPrinting && settings.ChekedInstancesList != null && settings.ChekedInstancesList.Count > 0)
                {
                    fileNames = new String[settings.ChekedInstancesList.Count];
                    for (int i = 0; i < settings.ChekedInstancesList.Count; i++)
                    {
                        settings.LayoutName = SystemIO.Path.Combine(filePath, pdfPrefix + doc.DocumentIdentifierHolder.Replace('/', '-').Replace(' ', '_') + "_" + settings.ChekedInstancesList[i] + ".pdf");
                        settings.CopyNumber = 1;
                        settings.IssueNumber = settings.ChekedInstancesList[i];

                        fileNames[i] = settings.LayoutName;
                        PrintEngine.Export(doc, layout, settings);
                    }
                }
                else
                {
                    fileNames = new String[] { fileName };
                    PrintEngine.Export(doc, layout, settings);
                }

                bool localWasSent = false;
                int localTries = 0;
                String localDocId = Language.Translate(30395);

                if ((listEmailsToSend != null && listEmailsToSend.Count > 0) || listEmailsToSend == null)
                {
                    if (sendEmail)
                    {
                        if (!SolroMex.IsActiveProtectionExpired)
                        {
                            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                            worker.WorkerSupportsCancellation = true;

                            worker.DoWork += (object a, SystemComponentModel.DoWorkEventArgs b) =>
                            {
                                String docId = String.Copy(doc.DocumentIdentifierHolder);

                                try
                                {
                                    LayoutPresenter localPresenter = new LayoutPresenter();

                                    int tries = 0;
                                    bool wasSent = false;
                                    EngineLayout layoutCustom = null;

                                    EmailConfigurationUsage config = htmlEngine.GetCurrentConfigUsage();
                                    if (option.HtmlLayout != null && option.HtmlLayout.Guid != Guid.Empty)
                                    {
                                        if (option.HtmlLayout.Content == null)
                                        {
                                            Layout layoutAux = option.HtmlLayout;
                                            localPresenter.FillContent(ref layoutAux);
                                        }
                                        var layouts = Engine.Process<BankReceipt>(doc, option.HtmlLayout);
                                        if (layouts != null && layouts.Count > 0)
                                            layoutCustom = layouts[doc];
                                    }
                                    else
                                    {
                                        layoutCustom = config.Layout.Clone();

                                        if (layoutCustom.Subject != null)
                                        {
                                            // Placeholders use the account and type of
                                            // doc.Document, which must be a Document or the cast
                                            // throws.
                                            layoutCustom.Subject = layoutCustom.Subject.Replace("[CUSTOMER_NAME]", ((Document)doc.Document).Account.Name);
                                            layoutCustom.Subject = layoutCustom.Subject.Replace("[CUSTOMERNAME]", ((Document)doc.Document).Account.Name);
                                            layoutCustom.Subject = layoutCustom.Subject.Replace("[DOCUMENT_DESCRIPTION]", ((Document)doc.Document).TypeEntity.Description);
                                        }
                                        if (layoutCustom.Content != null)
                                        {
                                            layoutCustom.Content = layoutCustom.Content.Replace("[CUSTOMER_NAME]", ((Document)doc.Document).Account.Name);
                                            layoutCustom.Content = layoutCustom.Content.Replace("[CUSTOMERNAME]", ((Document)doc.Document).Account.Name);
                                            layoutCustom.Content = layoutCustom.Content.Replace("[DOCUMENT_DESCRIPTION]", ((Document)doc.Document).TypeEntity.Description);
                                        }
                                    }

                                    var to_bcc = new List<string>();
                                    if (config.Recipients != null)
                                    {
                                        foreach (var item in config.Recipients)
                                        {
                                            if (!string.IsNullOrEmpty(item))
                                                to_bcc.AddRange(item.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                        }
                                    }

                                    while ((!wasSent) && (tries < 3))      // tenta enviar 3 vezes o e-mail
                                    {
                                        if (listEmailsToSend != null && listEmailsToSend.Count > 0)
                                        {
                                            wasSent = htmlEngine.Send(layoutCustom, listEmailsToSend.ToArray(), fileNames, to_bcc.ToArray());
                                        }
                                        else
                                        {
                                            wasSent = htmlEngine.Send(layoutCustom, new string[0], fileNames, to_bcc.ToArray());
                                        }

                                        if (!wasSent)
                                            RalnoRa.Utils.Log.Write(Language.Translate(44961, (tries + 1).ToString()) + "\n" + string.Join("\n", htmlEngine.GetLog()));

                                        tries += 1;
                                    }

                                    try
                                    {
                                        // The CRM entry needs a successful send plus the same
                                        // configuration switches as in the Document overload. Its
                                        // note carries docId, the receipt's identifier holder.
                                        if (wasSent &&
                                            RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.IncludeSentDocumentsInCrm &&
                                            RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.PriorityId != 0 &&
                                            RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.StateId != 0 &&
                                            RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.TaskId != 0)
                                        {
                                            var crmDal = new CrmProvider();
                                            var crmEntry = new CRM_HistoryBE
                                            {
                                                CustomerKeyId = ((Document)doc.Document).Account.KeyId,
                                                CustomerName = ((Document)doc.Document).Account.Name,
                                                Date = DateTime.Now,
                                                EndDate = DateTime.Now,
                                                InChargeUserId = RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber,
                                                InChargeUserName = RalnoRa.Utils.GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber)?.Name,
                                                Obs = Language.Translate(30396) + docId,
                                                PriorityId = RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.PriorityId,
                                                StateId = RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.StateId,
                                                Task_Id = RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.TaskId,
                                                User = RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber,
                                                UserName = RalnoRa.Utils.GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber)?.Name,
                                                Verified = true
                                            };
                                            crmDal.Save(crmEntry, true);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Write(ex);
                                    }

                                    localWasSent = wasSent;
                                    localTries = tries;
                                    localDocId = docId;
                                }
                                catch (Exception ex)
                                {
                                    worker.CancelAsync();
                                    if (notify)
                                    {
                                        MessageDispatcher.Show(Language.Translate(30397) + ": " + ex, _send_message_error, MessageButton.OK, MessageImage.Error, MessageResult.OK);
                                    }
                                    else
                                    {
                                        throw ex;
                                    }
                                }
                            };

                            worker.RunWorkerCompleted += (object a, SystemComponentModel.RunWorkerCompletedEventArgs b) =>
                            {
                                if (notify)
                                {
                                    if (localTries == 3 && !localWasSent)
                                    {
                                        MessageDispatcher.Show(Language.Translate(36267, localDocId), Language.Translate(36268), MessageButton.OK, MessageImage.Error, MessageResult.OK);
                                    }
                                    else
                                    {
                                        MessageDispatcher.ViewMessage(Language.Translate(36269), Language.Translate(36270));
                                    }
                                }

                                // caso o filePath esteja vazio, o PrintEngine vai gerar um pdf temporário para fazer os emails
                                // mas caso opt.PrintToPdf = true, teremos que mover o pdf para o caminho definido pelo utilizador
                                // a partir do filedialog
                                if (option.PrintToPdf && filePath == defaultFilePath)
                                {
                                    for (int i = 0; i < fileNames.Length; i++)
                                    {
                                        FileChooserEventArgs e = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Save);
                                        e.Filter = String.Format("{0} (.pdf)|" + "*.pdf|" + "All Files (*.*)|" + "*.*", Language.Translate(31817));
                                        e.Filename = SystemIO.Path.GetFileName(fileNames[i]);
                                        e.Title = Language.Translate(31818);
                                        MainWindowViewModel.ShowFileChooserDialog(vm, e);
                                        if (e.Handled)
                                        {
                                            try
                                            {
                                                SystemIO.File.Copy(fileNames[i], e.Filename);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Write(ex);
                                                if (notify)
                                                {
                                                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36271), Language.Translate(36272) + ex.Message);
                                                }
                                            }
                                        }

                                        // KeepPDF is read from the underlying document's type.
                                        if (!((Document)doc.Document).TypeEntity.KeepPDF)
                                        {
                                            try
                                            {
                                                SystemIO.File.Delete(fileNames[i]);
                                            }
                                            catch { }
                                        }
                                    }
                                }
                            };

                            worker.RunWorkerAsync();
                        }
                        else
                        {
                            if (notify)
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38339), SolroMex.GetActiveProtectionRestrictionMessage(null));
                            }
                        }
                    }
                }

                // Save path without mail, with the same KeepPDF rule as the mail path.
                if ((option.PrintToPdf == true) && (!option.SendToMail) && (filePath == defaultFilePath))
                {
                    // caso o filePath esteja vazio, o PrintEngine vai gerar um pdf temporário para fazer os emails
                    // mas caso opt.PrintToPdf = true, teremos que mover o pdf para o caminho definido pelo utilizador
                    // a partir do filedialog
                    for (int i = 0; i < fileNames.Length; i++)
                    {
                        FileChooserEventArgs e = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Save);
                        e.Filter = String.Format("{0} (.pdf)|" + "*.pdf|" + "All Files (*.*)|" + "*.*", Language.Translate(31817));
                        e.Filename = SystemIO.Path.GetFileName(fileNames[i]);
                        e.Title = Language.Translate(31818);
                        MainWindowViewModel.ShowFileChooserDialog(vm, e);
                        if (e.Handled)
                        {
                            //tenta sobrepor ficheiro caso exista 
                            try
                            {
                                SystemIO.File.Copy(fileNames[i], e.Filename, true);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(ex);
                                if (notify)
                                {
                                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36271), Language.Translate(36272) + ex.Message);
                                }
                            }
                        }

                        if (!((Document)doc.Document).TypeEntity.KeepPDF)
                        {
                            try
                            {
                                SystemIO.File.Delete(fileNames[i]);
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (notify)
                {
                    MessageDispatcher.Show(_send_message_error + ": " + ex.Message, _send_message_error, MessageButton.OK, MessageImage.Error, MessageResult.OK);
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Exports a report or list from a ReportViewModel to a single PDF named after its layout,
        /// and mails it with the Mailing configuration. exampleData and parameters go straight to
        /// PrintEngine.Export.
        /// </summary>
        public static void EmailOrExportList(this ReportViewModel viewModel, PrintLayoutOpt option, List<string> listEmailsToSend, object exampleData, List<RalnoRa.Utils.Printing.ReportPrintParameter> parameters)
        {
            String defaultFilePath = "tmpEntityLists";
            // The error caption uses message 30393 by default and switches to 30394 when mail is
            // requested.
            String _send_message_error = Language.Translate(30393);

            HtmlMailingEngine htmlEngine = null;
            if (option.SendToMail)
            {
                _send_message_error = Language.Translate(30394);
                htmlEngine = new HtmlMailingEngine(FunctionsMailling.Mailing);
                if (!htmlEngine.IsEmailConfigured())
                {
                    MessageDispatcher.Show(Language.Translate(36265), Language.Translate(36266), MessageButton.OK, MessageImage.Error, MessageResult.OK);

                    if (!option.PrintToPdf) return;
                }
            }

            if (!SystemIO.Directory.Exists(defaultFilePath))
                SystemIO.Directory.CreateDirectory(defaultFilePath);
            // The file is named after the layout, cleaned by RemoveInvalidFileNameAndPathChars,
            // inside tmpEntityLists, so exports that share a layout name reuse one path.
            String name = option.Layout.Name.RemoveInvalidFileNameAndPathChars();
            String fileName = SystemIO.Path.Combine(defaultFilePath, name + ".pdf");

            try
            {
                if (option.Layout != null)
                {
                    Layout layout = option.Layout;
                    PrintingSetting settings = option.ToSettings(PrintingMode.Export, fileName);
                    // LabelOffset from the option is carried into the export settings, since
                    // ToSettings does not copy it.
                    settings.LabelOffset = option.LabelOffset;

                    PrintEngine.Export(exampleData, layout, settings, parameters);
                }

                bool localWasSent = false;
                int localTries = 0;
                String localDocId = Language.Translate(30395);

                if ((listEmailsToSend != null && listEmailsToSend.Count > 0) || listEmailsToSend == null)
                {
                    if (option.SendToMail)
                    {
                        if (!SolroMex.IsActiveProtectionExpired)
                        {
                            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                            worker.WorkerSupportsCancellation = true;

                            worker.DoWork += (object a, SystemComponentModel.DoWorkEventArgs b) =>
                            {
                                try
                                {
                                    LayoutPresenter localPresenter = new LayoutPresenter();

                                    // At most two attempts: tries runs 1 and 2 and ends at 3 after
                                    // two failures, the value the completion handler checks.
                                    // Failures are not logged in this overload.
                                    int tries = 1;
                                    bool wasSent = false;
                                    while ((!wasSent) && (tries < 3))
                                    {
                                        EngineLayout layoutCustom = null;

                                        EmailConfigurationUsage config = htmlEngine.GetCurrentConfigUsage();
                                        if (option.HtmlLayout != null && option.HtmlLayout.Guid != Guid.Empty)
                                        {
                                            if (option.HtmlLayout.Content == null)
                                            {
                                                Layout layoutAux = option.HtmlLayout;
                                                localPresenter.FillContent(ref layoutAux);
                                            }
                                            // The HTML layout is rendered against the view model
                                            // itself, which is also the lookup key.
                                            var layouts = Engine.Process<ReportViewModel>(viewModel, option.HtmlLayout);
                                            if (layouts != null && layouts.Count > 0)
                                                layoutCustom = layouts[viewModel];
                                        }
                                        else
                                        {
                                            layoutCustom = config.Layout.Clone();
                                        }

                                        var to_bcc = new List<string>();
                                        if (config.Recipients != null)
                                        {
                                            foreach (var item in config.Recipients)
                                            {
                                                if (!string.IsNullOrEmpty(item))
                                                    to_bcc.AddRange(item.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                            }
                                        }

                                        if (option.Layout != null)
                                        {
                                            wasSent = htmlEngine.Send(layoutCustom, listEmailsToSend.ToArray(), new string[] { fileName }, to_bcc.ToArray());
                                        }
                                        else
                                        {
                                            wasSent = htmlEngine.Send(layoutCustom, listEmailsToSend.ToArray(), new string[0], to_bcc.ToArray());
                                        }

                                        tries += 1;
                                    }

                                    localWasSent = wasSent;
                                    localTries = tries;
                                }
                                catch (Exception ex)
                                {
                                    worker.CancelAsync();
                                    MessageDispatcher.Show(Language.Translate(30397) + ": " + ex, _send_message_error, MessageButton.OK, MessageImage.Error, MessageResult.OK);
                                }
                            };

                            worker.RunWorkerAsync();
                            // The failure message uses localDocId, which this overload leaves at
                            // its initial text.
                            worker.RunWorkerCompleted += (object a, SystemComponentModel.RunWorkerCompletedEventArgs b) =>
                            {
                                if (localTries == 3 && !localWasSent)
                                {
                                    MessageDispatcher.Show(Language.Translate(36267, localDocId), Language.Translate(36268), MessageButton.OK, MessageImage.Error, MessageResult.OK);
                                }
                                else
                                {
                                    MessageDispatcher.ViewMessage(Language.Translate(36269), Language.Translate(36270));
                                }
                            };
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38339), SolroMex.GetActiveProtectionRestrictionMessage(null));
                        }
                    }
                    // The save dialog follows directly on the calling thread, and the exported
                    // file is then deleted whether or not it was saved.
                    if (option.PrintToPdf)
                    {
                        FileChooserEventArgs e = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Save);
                        e.Filter = String.Format("{0} (.pdf)|" + "*.pdf|" + "All Files (*.*)|" + "*.*", Language.Translate(31817));
                        e.Filename = SystemIO.Path.GetFileName(fileName);
                        e.Title = Language.Translate(31818);
                        MainWindowViewModel.ShowFileChooserDialog(null, e);
                        if (e.Handled)
                        {
                            //tenta sobrepor ficheiro caso exista 
                            try
                            {
                                SystemIO.File.Copy(fileName, e.Filename, true);
                            }
                            catch (Exception ex)
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36271), Language.Translate(36272) + ex.Message);
                            }
                        }

                        try
                        {
                            SystemIO.File.Delete(fileName);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDispatcher.Show(_send_message_error + ": " + ex.Message, _send_message_error, MessageButton.OK, MessageImage.Error, MessageResult.OK);
            }
        }

        /// <summary>
        /// Builds print settings from a print option, taking copies, printer and layout name from
        /// it. The checked instances are carried over only when both the caller and the option
        /// allow instances and the list is non-empty. Returns null for a null option.
        /// </summary>
        public static PrintingSetting ToSettings(this PrintLayoutOpt opt, bool showPrintDialog = true, bool allowExport = true, bool allowInstances = true)
        {
            if (opt == null)
                return null;

            var settings = new PrintingSetting
            {
                CopyNumber = opt.Instances,
                PrinterName = opt.Printer,
                LayoutName = opt.Layout.Name,
                ShowPrintDialog = showPrintDialog,
                AllowExport = allowExport
            };

            if (allowInstances && opt.AllowInstances)
            {
                if (opt.ChekedInstances != null && opt.ChekedInstancesList.Count > 0)
                {
                    settings.ChekedInstancesList = opt.ChekedInstancesList;
                }
            }
            return settings;
        }

        /// <summary>
        /// Export form used by the EmailOrExport methods. It always allows the print dialog, export
        /// and instances, then sets the print mode. It also overwrites LayoutName with the given
        /// value, which those callers use as the output file path.
        /// </summary>
        public static PrintingSetting ToSettings(this PrintLayoutOpt opt, RalnoRa.Utils.Printing.PrintingMode printMode, string layoutName)
        {
            if (opt == null)
                return null;

            var settings = opt.ToSettings(true, true, true);
            settings.PrintMode = printMode;
            settings.LayoutName = layoutName;
            return settings;
        }

        /// <summary>
        /// Maps a chart series type to its preview image, with related series kinds sharing one
        /// image. Donut uses charts/Pie.png and CandleStick uses charts/RangeArea.png. Any type not
        /// listed falls to charts/Bar.png.
        /// </summary>
        public static string GetSuggestedChartImage(this RalnoRa.Framework.Charts.SeriesType seriesType)
        {
            switch (seriesType)
            {
                case RalnoRa.Framework.Charts.SeriesType.Pie:
                case RalnoRa.Framework.Charts.SeriesType.Donut:
                    return "charts/Pie.png";
                case RalnoRa.Framework.Charts.SeriesType.Area:
                case RalnoRa.Framework.Charts.SeriesType.StepArea:
                    return "charts/Area.png";
                case RalnoRa.Framework.Charts.SeriesType.StackedArea:
                case RalnoRa.Framework.Charts.SeriesType.FullStackedArea:
                    return "charts/StackedArea.png";
                case RalnoRa.Framework.Charts.SeriesType.Bubble:
                case RalnoRa.Framework.Charts.SeriesType.Point:
                    return "charts/Bubble.png";
                case RalnoRa.Framework.Charts.SeriesType.RangeArea:
                case RalnoRa.Framework.Charts.SeriesType.Stock:
                case RalnoRa.Framework.Charts.SeriesType.CandleStick:
                    return "charts/RangeArea.png";
                case RalnoRa.Framework.Charts.SeriesType.StackedBar:
                case RalnoRa.Framework.Charts.SeriesType.FullStackedBar:
                case RalnoRa.Framework.Charts.SeriesType.SideBySideStackedBar:
                case RalnoRa.Framework.Charts.SeriesType.SideBySideFullStackedBar:
                    return "charts/StackedBar.png";
                case RalnoRa.Framework.Charts.SeriesType.Line:
                case RalnoRa.Framework.Charts.SeriesType.StackedLine:
                case RalnoRa.Framework.Charts.SeriesType.FullStackedLine:
                case RalnoRa.Framework.Charts.SeriesType.StepLine:
                case RalnoRa.Framework.Charts.SeriesType.ScatterLine:
                    return "charts/Line.png";
                default:
                    return "charts/Bar.png";
            }
        }
    }
}
