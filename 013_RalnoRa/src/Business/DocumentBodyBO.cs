using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Work on the lines of open tables and of the terminal's current order (DocumentBodyBE): their
    /// totals, the menu lines that hang under a menu, the service tax, and storing them in the
    /// temporary tables (TmpDocumentsBodys + terminal for the order being taken, TmpDocumentsTables
    /// for what was sent to the tables).
    /// </summary>
    public partial class DocumentBodyBO
    {
        private static DocumentBodyBO _instance;

        private readonly DbUniversal _currentDb;
        private readonly SalesDocumentProvider _salesDocumentProvider;

        public DocumentBodyBO() : this(Db.CurrentDatabase)
        {
        }

        public DocumentBodyBO(DbUniversal dbContext)
        {
            _currentDb = dbContext;
            _salesDocumentProvider = new SalesDocumentProvider(dbContext);
        }

        /// <summary>
        /// The shared instance, on the application's database.
        /// </summary>
        public static DocumentBodyBO GetInstance()
        {
            if (_instance == null || _instance._currentDb != Db.CurrentDatabase)
            {
                _instance = new DocumentBodyBO();
            }

            return _instance;
        }

        public DbUniversal CurrentDb
        {
            get { return _currentDb; }
        }

        #region Calculation

        /// <summary>
        /// Works out the line's totals (discounts, taxes, net and gross) from its quantity, price,
        /// discount and tax rates. A cancelled line keeps its totals unless bOverride is set.
        /// </summary>
        public void CalculateBody(DocumentBodyBE body, bool bOverride = false)
        {
            if (body == null || (body.Deleted && !bOverride))
            {
                return;
            }

            _salesDocumentProvider.CalculateBody(body);
        }

        /// <summary>
        /// Works out the totals of the line's menu lines and then of the line itself.
        /// </summary>
        public void RecalculateBody(DocumentBodyBE body)
        {
            if (body == null)
            {
                return;
            }

            if (body.ChildrenMenu != null)
            {
                foreach (DocumentBodyBE child in body.ChildrenMenu)
                {
                    CalculateBody(child, true);
                }
            }

            CalculateBody(body, true);
        }

        /// <summary>
        /// The service tax of the lines, when the installation charges it and the licence is Brazil's
        /// (GlobalVars.GlobalIsBrazil; see SalesDocumentProvider.GetServiceTaxOnList for which lines are taxed).
        /// </summary>
        public decimal CalculateServiceTax(List<DocumentBodyBE> bodys, bool withDishes = false, bool withAlchool = false, bool fromIva = false)
        {
            if (bodys == null || bodys.Count == 0 || !GlobalVars.GlobalIsBrazil || GlobalVars.GlobalXConfigBE == null || !GlobalVars.GlobalXConfigBE.UsingServiceTax)
            {
                return decimal.Zero;
            }

            List<string> keyIds = new List<string>();
            return _salesDocumentProvider.GetServiceTaxOnList(bodys, GlobalVars.GlobalServiceTax, false, ref keyIds, fromIva);
        }

        /// <summary>
        /// Applies the current header discount (GlobalVars.GlobalDiscountPercentage) to every line of
        /// the table and stores them again.
        /// </summary>
        public void UpdateDiscounts(int tableNumber)
        {
            foreach (DocumentBodyBE body in GetAllTableDocuments("TmpDocumentsTables", tableNumber))
            {
                body.DiscountValue = GlobalVars.GlobalDiscountPercentage;
                CalculateBody(body, true);
                DbUpdate(body, "TmpDocumentsTables");
            }
        }

        /// <summary>
        /// As UpdateDiscounts(int), recording on each line the part of that percentage that a
        /// split of the bill added (paymentDivisionDiscount; 0 clears it).
        /// </summary>
        public void UpdateDiscounts(int tableNumber, decimal paymentDivisionDiscount)
        {
            foreach (DocumentBodyBE body in GetAllTableDocuments("TmpDocumentsTables", tableNumber))
            {
                body.DiscountValue = GlobalVars.GlobalDiscountPercentage;
                body.PaymentDivisionDiscount = paymentDivisionDiscount;
                CalculateBody(body, true);
                DbUpdate(body, "TmpDocumentsTables");
            }
        }

        /// <summary>
        /// What the table owes now: the sum of its lines after discounts.
        /// </summary>
        public decimal GetCurrentTotal(int tableNumber)
        {
            return GetAllTableDocuments("TmpDocumentsTables", tableNumber).Sum(x => x.TotalAmount);
        }

        #endregion

        #region Building lines

        /// <summary>
        /// A new line of the table for an item, at the given quantity and unit price, with the
        /// item's tax and the user who took it.
        /// </summary>
        public DocumentBodyBE GetDocumentBody(int tableNumber, ItemBE item, decimal quantity, decimal price, int employeeId)
        {
            DocumentBodyBE body = new DocumentBodyBE
            {
                Guid = Guid.NewGuid(),
                SaleZoneAreaObjectId = tableNumber,
                ItemKeyId = item.KeyId,
                ItemDescription = item.Description,
                ItemGroupId = item.GroupId,
                ItemType = item.ItemType,
                Quantity = quantity,
                RetailPrice = price,
                CreationUserId = employeeId,
                CreationDate = DateTime.Now,
                Terminal = IniFile.Terminal,
                SortKey = StringUtils.GetUniqueId(false)
            };

            XConfigTaxesBE tax = new TaxCodeProvider(_currentDb).GetPrimaryTax(item.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
            if (tax != null)
            {
                body.TaxId = tax.Id;
                body.TaxValue = tax.Tax;
                body.TaxCode = tax.TaxCode;
            }

            CalculateBody(body, true);
            return body;
        }

        /// <summary>
        /// Hangs the lines under a parent line (the options of a delivery order item): they take
        /// its place in the order and are kept in its ChildrenMenu.
        /// </summary>
        public void ProcessSubItems(List<DocumentBodyBE> subItems, DocumentBodyBE parent)
        {
            if (subItems == null || parent == null)
            {
                return;
            }

            if (parent.ChildrenMenu == null)
            {
                parent.ChildrenMenu = new List<DocumentBodyBE>();
            }

            foreach (DocumentBodyBE subItem in subItems.Where(x => x.ParentGuid == Guid.Empty))
            {
                subItem.ParentGuid = parent.Guid;
                subItem.Parent = parent;
                subItem.SortLevel = parent.SortLevel;
                subItem.SortNumber = parent.SortNumber;
                parent.ChildrenMenu.Add(subItem);
            }
        }

        /// <summary>
        /// Works out the lines of a pizza made of parts: each part is charged for its share of the
        /// pizza (its quantity), and the whole pizza line then carries the parts' total.
        /// </summary>
        public void ProcessPizzaDocumentBodys(List<DocumentBodyBE> bodys)
        {
            ProcessParentsWithChildren(bodys);
        }

        /// <summary>
        /// Works out the lines of a menu whose lines carry their original price (see
        /// MenuAuxiliaryDataProvider.AssignOriginalPrice).
        /// </summary>
        public void ProcessMenuDocumentBodys(List<DocumentBodyBE> bodys)
        {
            ProcessParentsWithChildren(bodys);
        }

        private void ProcessParentsWithChildren(List<DocumentBodyBE> bodys)
        {
            if (bodys == null)
            {
                return;
            }

            foreach (DocumentBodyBE body in bodys.Where(x => x.ParentGuid != Guid.Empty))
            {
                CalculateBody(body, true);
            }

            foreach (DocumentBodyBE body in bodys.Where(x => x.ParentGuid == Guid.Empty))
            {
                CalculateBody(body, true);
            }
        }

        /// <summary>
        /// Puts each menu line under its menu (by ParentGuid) and returns the lines that have no
        /// parent in the list, in their order.
        /// </summary>
        public List<DocumentBodyBE> GetDocumentsBodyMountList(List<DocumentBodyBE> bodys)
        {
            if (bodys == null)
            {
                return new List<DocumentBodyBE>();
            }

            Dictionary<Guid, DocumentBodyBE> byGuid = new Dictionary<Guid, DocumentBodyBE>();
            foreach (DocumentBodyBE body in bodys)
            {
                if (!byGuid.ContainsKey(body.Guid))
                {
                    byGuid.Add(body.Guid, body);
                }

                body.ChildrenMenu = new List<DocumentBodyBE>();
            }

            List<DocumentBodyBE> result = new List<DocumentBodyBE>();
            foreach (DocumentBodyBE body in bodys)
            {
                DocumentBodyBE parent;
                if (body.ParentGuid != Guid.Empty && body.ParentGuid != body.Guid && byGuid.TryGetValue(body.ParentGuid, out parent))
                {
                    body.Parent = parent;
                    parent.ChildrenMenu.Add(body);
                }
                else
                {
                    result.Add(body);
                }
            }

            return result;
        }

        #endregion

        #region Storing lines

        public int DbInsert(DocumentBodyBE body, string tableName)
        {
            return _salesDocumentProvider.DocumentBodyInsert(body, tableName);
        }

        public int DbUpdate(DocumentBodyBE body, string tableName)
        {
            return _salesDocumentProvider.DocumentBodyUpdate(body, tableName);
        }

        public int DbUpdateByGuid(DocumentBodyBE body, string tableName)
        {
            return _salesDocumentProvider.DocumentBodyUpdateByGuid(body, tableName);
        }

        public int DbDelete(DocumentBodyBE body, string tableName)
        {
            return _salesDocumentProvider.DocumentBodyDelete(body, tableName);
        }

        /// <summary>
        /// Removes from the table every line of the menu placed at sortLevel.
        /// </summary>
        public void DeleteMenu(string tableName, int sortLevel)
        {
            if (sortLevel <= 0)
            {
                return;
            }

            _currentDb.ExecuteCommand($"DELETE FROM {tableName} WHERE SortLevel = @p_sortLevel",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_sortLevel", sortLevel) });
        }

        public List<DocumentBodyBE> GetAllTableDocuments(string tableName, int tableNumber)
        {
            return _salesDocumentProvider.GetAllTableDocuments(tableName, tableNumber) ?? new List<DocumentBodyBE>();
        }

        public List<DocumentBodyBE> GetAllDocumentBodyOf(int documentTypeId, int serieId, int number, string tableName)
        {
            return _salesDocumentProvider.GetAllDocumentBodyOf(documentTypeId, serieId, number, tableName);
        }

        public void GetHeaderAndBodysFromTable(int table, int documentTypeId, int serieId, ref DocumentHeaderBE docHeader, out List<DocumentBodyBE> docBodys,
            string documentsTable, List<DocumentBodyBE> listCashMovements, List<DocumentBodyBE> bodysToPrintInKitchen)
        {
            new DocumentBodyProvider(_currentDb).GetHeaderAndBodysFromTable(table, documentTypeId, serieId, ref docHeader, out docBodys, documentsTable, listCashMovements, bodysToPrintInKitchen);
        }

        /// <summary>
        /// The open lines of a table (TmpDocumentsTables) and the header totals they make.
        /// </summary>
        public void GetHeaderAndBodysFromTable(int table, int documentTypeId, int serieId, ref DocumentHeaderBE docHeader, out List<DocumentBodyBE> docBodys,
            List<DocumentBodyBE> listCashMovements = null, List<DocumentBodyBE> bodysToPrintInKitchen = null)
        {
            GetHeaderAndBodysFromTable(table, documentTypeId, serieId, ref docHeader, out docBodys, "TmpDocumentsTables", listCashMovements, bodysToPrintInKitchen);
        }

        /// <summary>
        /// Clears from the terminal's order the lines that already belong to a numbered document
        /// (left there when the program stopped while the document was being closed).
        /// </summary>
        public void VerifyDamagedBodiesByCounter()
        {
            string tmpTable = "TmpDocumentsBodys" + IniFile.Terminal;
            _currentDb.ExecuteCommand($"DELETE FROM {tmpTable} WHERE Guid IN (SELECT Guid FROM DocumentsBodys)");
        }

        #endregion

        #region Menu lines already sent

        /// <summary>
        /// Cancels, in the terminal's order, every line sent to the kitchen for the menu at sortLevel.
        /// </summary>
        public void CancelSentMenuItems(int sortLevel, int terminal)
        {
            foreach (DocumentBodyBE sent in GetSentMenuItems(sortLevel))
            {
                AddCancellation(sent, sent.Quantity, terminal);
            }
        }

        /// <summary>
        /// Cancels the sent lines of the menu at sortLevel for the given number of menus (negative
        /// or positive, the size counts): each line is cancelled by its quantity per menu times that.
        /// </summary>
        public void CancelSentMenuItemsByQuantity(int sortLevel, int terminal, decimal quantity)
        {
            foreach (DocumentBodyBE sent in GetSentMenuItems(sortLevel))
            {
                AddCancellation(sent, QuantityPerMenu(sent, sortLevel) * Math.Abs(quantity), terminal);
            }
        }

        /// <summary>
        /// Brings the sent lines of the menu at sortLevel from oldQuantity menus to quantity menus:
        /// fewer menus cancel the difference.
        /// </summary>
        public void UpdateSentMenuItemsByQuantity(int sortLevel, int terminal, decimal quantity, decimal oldQuantity)
        {
            if (quantity >= oldQuantity)
            {
                return;
            }

            CancelSentMenuItemsByQuantity(sortLevel, terminal, oldQuantity - quantity);
        }

        private List<DocumentBodyBE> GetSentMenuItems(int sortLevel)
        {
            return GetAllTableDocuments("TmpDocumentsTables", GlobalVars.GlobalBoardNumber)
                .Where(x => x.SortLevel == sortLevel && x.ParentGuid != Guid.Empty && x.Quantity > 0 && !x.Deleted)
                .ToList();
        }

        private decimal QuantityPerMenu(DocumentBodyBE sent, int sortLevel)
        {
            DocumentBodyBE menu = GetAllTableDocuments("TmpDocumentsTables", GlobalVars.GlobalBoardNumber)
                .FirstOrDefault(x => x.Guid == sent.ParentGuid);
            if (menu == null || menu.Quantity == 0)
            {
                return sent.Quantity;
            }

            return sent.Quantity / menu.Quantity;
        }

        private void AddCancellation(DocumentBodyBE sent, decimal quantity, int terminal)
        {
            if (quantity == 0)
            {
                return;
            }

            DocumentBodyBE cancellation = sent.Clone(true);
            cancellation.Id = 0;
            cancellation.Quantity = -quantity;
            cancellation.Terminal = terminal;
            cancellation.CreationDate = DateTime.Now;
            CalculateBody(cancellation, true);
            DbInsert(cancellation, "TmpDocumentsBodys" + terminal);
        }

        #endregion
    }
}
