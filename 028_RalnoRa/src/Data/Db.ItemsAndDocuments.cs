using System;
using System.Data;
using System.Data.Common;
using RalnoRa.Utils;
using RalnoRa.Entities;
using System.Collections;
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public static partial class Db
    {
        #region Database

        /// <summary>
        /// Retorna os dados gerais da área de venda de acordo com o id passado por parâmetro
        /// </summary>
        /// <param name="saleZoneAreaId"></param>
        public static SaleZoneAreaBE SaleZoneAreaSelect(int saleZoneAreaId)
        {
            // Stays null when the lookup throws, so a logged failure and an empty result look the
            // same to the caller.
            SaleZoneAreaBE saleZoneArea = null;

            try
            {
                // Any exception here is logged and swallowed; this lookup never throws to the
                // caller.
                saleZoneArea = CurrentDatabase.SaleZoneAreaSelect(saleZoneAreaId);

              
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return saleZoneArea;
        }

        #endregion

        /// <summary>
        /// The status of a write on a given database context, as the write wrappers below report it:
        /// 0 done, 9000 plus the provider error code for a DbException, 1 for any other failure.
        /// </summary>
        public static int WriteStatus(Action write)
        {
            try
            {
                write();
                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return 1;
        }

        /// <summary>
        /// The result of a read on a given database context, or null when it fails (the failure is
        /// logged), as the select wrappers below give it.
        /// </summary>
        public static T ReadOrNull<T>(Func<T> read) where T : class
        {
            try
            {
                return read();
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return null;
        }

        #region SaleZoneAreaObject

        /// <summary>
        /// Insere um objeto na base de dados.
        /// </summary>
        public static int SaleZoneAreaObjectInsert(SaleZoneAreaObjectBE saleZoneAreaObject)
        {
            // Status codes shared by every write in this class: 0 means success, 9000 plus the
            // provider error code means a DbException, and 1 means any other failure. For example,
            // a DbException with ErrorCode 5 gives 9005.
            try
            {
                CurrentDatabase.SaleZoneAreaObjectInsert(saleZoneAreaObject);

                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                // ErrorCode is already an int, so the conversion does not change it. A negative
                // provider code gives a value below 9000, so callers should not assume every
                // database error is 9000 or higher.
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            // Reached only when a non-database exception was logged above.
            return 1;
        }

        /// <summary>
        /// Atualiza os dados de um objeto na base de dados.
        /// </summary>
        public static int SaleZoneAreaObjectUpdate(SaleZoneAreaObjectBE saleZoneAreaObject)
        {
            // Uses the same status codes as SaleZoneAreaObjectInsert: 0, 9000 plus the error code,
            // or 1.
            try
            {
                CurrentDatabase.SaleZoneAreaObjectUpdate(saleZoneAreaObject);
                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            return 1;
        }

        /// <summary>
        /// Apaga um objeto na base de dados.
        /// </summary>
        public static int SaleZoneAreaObjectDelete(SaleZoneAreaObjectBE saleZoneAreaObject)
        {
            // Uses the same status codes as SaleZoneAreaObjectInsert: 0, 9000 plus the error code,
            // or 1.
            try
            {
                CurrentDatabase.SaleZoneAreaObjectDelete(saleZoneAreaObject);
                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            return 1;
        }

        /// <summary>
        /// Carrega os dados de um objeto na base de dados
        /// </summary>
        /// <param name="saleZoneAreaObjectId"></param>
        public static SaleZoneAreaObjectBE SaleZoneAreaObjectSelect(int saleZoneAreaObjectId)
        {
            // Returns null when the lookup fails. The failure is only visible in the log.
            SaleZoneAreaObjectBE item = null;

            try
            {
                item = CurrentDatabase.SaleZoneAreaObjectSelect(saleZoneAreaObjectId);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return item;
        }

        /// <summary>
        /// Remove todos os elementos da área de venda ou apaga os objectos cujo SALEZONEAREA está a null.
        /// </summary>
        public static int SaleZoneAreaObjectDeleteOrClear()
        {
            // Takes no arguments, so whatever it removes is decided entirely by the active
            // database. It uses the usual 0, 9000 plus error code, or 1 result.
            try
            {
                CurrentDatabase.SaleZoneAreaObjectDeleteOrClear();
                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            return 1;
        }

        #endregion

        #region SaleZoneAreaObjectConfig

        /// <summary>
        /// Insere uma configuração de um objeto na base de dados.
        /// </summary>
        public static int SaleZoneAreaObjectConfigInsert(SaleZoneAreaObjectConfigBE saleZoneAreaObjectConfig)
        {
            // Uses the same status codes as the other writes: 0 on success, 9000 plus the error
            // code on DbException, 1 otherwise.
            try
            {
                CurrentDatabase.SaleZoneAreaObjectConfigInsert(saleZoneAreaObjectConfig);
                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return 1;
        }

        /// <summary>
        /// Atualiza os dados de uma configuração de um objeto na base de dados.
        /// </summary>
        public static int SaleZoneAreaObjectConfigUpdate(SaleZoneAreaObjectConfigBE saleZoneAreaObjectConfig)
        {
            try
            {
                CurrentDatabase.SaleZoneAreaObjectConfigUpdate(saleZoneAreaObjectConfig);
                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return 1;
        }

        /// <summary>
        /// Apaga uma configuração de um objeto na base de dados.
        /// </summary>
        public static int SaleZoneAreaObjectConfigDelete(SaleZoneAreaObjectConfigBE saleZoneAreaObjectConfig)
        {
            try
            {
                CurrentDatabase.SaleZoneAreaObjectConfigDelete(saleZoneAreaObjectConfig);
                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return 1;
        }

        /// <summary>
        /// Carrega os dados de uma configuração de um objeto na base de dados
        /// </summary>
        /// <param name="saleZoneAreaObjectId"></param>
        public static SaleZoneAreaObjectConfigBE SaleZoneAreaObjectConfigSelect(int saleZoneAreaObjectId)
        {
            // The lookup takes the object id, not a configuration id. It returns null on failure.
            SaleZoneAreaObjectConfigBE config = null;

            try
            {
                config = CurrentDatabase.SaleZoneAreaObjectConfigSelect(saleZoneAreaObjectId);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            return config;
        }
        #endregion

        #region ItemsGroups

        /// <summary>
        /// Método que insere um grupo de itens na base de dados.
        /// </summary>
        /// <param name="itemGroup">Grupo de Itens que pretendo que seja inserido na base de dados.</param>
        public static int ItemGroupInsert(ItemGroupBE itemGroup)
        {
            // Uses the same status codes as the other writes: 0, 9000 plus the error code, or 1.
            try
            {
                CurrentDatabase.ItemGroupInsert(itemGroup);

                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return 1;
        }

        /// <summary>
        /// Método que atualizas os dados de um determinado grupo na base de dados.
        /// </summary>
        /// <param name="itemGroup">Grupo de Itens que pretendo atualizar na base de dados.</param>
        public static int ItemGroupUpdate(ItemGroupBE itemGroup)
        {
            try
            {
                CurrentDatabase.ItemGroupUpdate(itemGroup);
                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            return 1;
        }

        /// <summary>
        /// Apaga um grupo de itens da base de dados.
        /// </summary>
        /// <param name="itemGroup"> Grupo de Itens que pretendo que seja apagado na base de dados.</param>
        public static int ItemGroupDelete(ItemGroupBE itemGroup)
        {
            try
            {
                CurrentDatabase.ItemGroupDelete(itemGroup);// Apaga o grupo de itens da base de dados
                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            return 1;
        }

        /// <summary>
        /// Retorna um grupo de itens da base de dados com base no código passado por parâmetro.
        /// </summary>
        /// <param name="itemGroupId"></param>
        public static ItemGroupBE ItemGroupSelect(int itemGroupId)
        {
            ItemGroupBE item = null;

            try
            {
                item = CurrentDatabase.ItemGroupSelect(itemGroupId);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return item;
        }

        /// <summary>
        /// The pass-throughs from here to the end of the region have no try block. Unlike the
        /// lookups above, any database exception reaches the caller unlogged.
        /// </summary>
        public static List<ItemGroupBE> GetAllItemsGroup()
        {
            return CurrentDatabase.GetAllItemsGroup();
        }

        public static ArrayList GetItemsGroupsArrayList()
        {
            return CurrentDatabase.GetItemsGroupsArrayList();
        }

        public static DataTable GetItemsGroupsTreeList(int parentGroup)
        {
            return CurrentDatabase.GetItemsGroupsTreeList(parentGroup);
        }

        /// <summary>
        /// This overload takes no parent group and returns the next suggested group id, not a tree.
        /// </summary>
        public static int GetItemsGroupsTreeList()
        {
            return CurrentDatabase.GetItemsGroupsNextSugestedId();
        }

        /// <summary>
        /// The answer comes straight from the database. A failure throws rather than returning
        /// false.
        /// </summary>
        public static bool CheckIfItemGroupIsPossible(int originalGroup, int destinationGroup)
        {
            return CurrentDatabase.CheckIfItemGroupIsPossible(originalGroup, destinationGroup);
        }

        /// <summary>
        /// Throws on failure instead of answering false, so a caller cannot confuse an error with
        /// "cannot delete".
        /// </summary>
        public static bool CanDeleteItemGroup(int itemGroup)
        {
            return CurrentDatabase.CanDeleteItemGroup(itemGroup);
        }

        public static DataTable GetDataTableOfAllGroupsWithProducts()
        {
            return CurrentDatabase.GetDataTableOfAllGroupsWithProducts();
        }
        #endregion

        #region Items

        /// <summary>
        /// Insere um artigo na base de dados.
        /// </summary>
        public static int ItemInsert(ItemBE item)
        {
            // Uses the same status codes as the other writes: 0, 9000 plus the error code, or 1.
            try
            {
                CurrentDatabase.ItemInsert(item);

                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return 1;
        }

        /// <summary>
        /// Atualiza os dados de um artigo na base de dados.
        /// </summary>
        public static int ItemUpdate(ItemBE item)
        {
            try
            {
                CurrentDatabase.ItemUpdate(item);

                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return 1;
        }

        /// <summary>
        /// Apaga um artigo na base de dados.
        /// </summary>
        public static int ItemDelete(ItemBE item)
        {
            try
            {
                CurrentDatabase.ItemDelete(item);

                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            return 1;
        }

        /// <summary>
        /// Carrega os dados de um artigo na base de dados
        /// </summary>
        /// <param name="itemId"></param>
        public static ItemBE ItemSelect(int itemId)
        {
            // Returns null when the lookup fails.
            ItemBE item = null;

            try
            {
                item = CurrentDatabase.ItemSelect(itemId);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return item;
        }

        /// <summary>
        /// Carrega os dados de um artigo na base de dados
        /// </summary>
        /// <param name="itemKeyId"></param>
        /// <param name="isBarcode"></param>
        public static ItemBE ItemSelect(string itemKeyId, bool isBarcode)
        {
            // The isBarcode flag is passed on unchanged. This layer does not decide how itemKeyId
            // is matched.
            ItemBE item = null;

            try
            {
                item = CurrentDatabase.ItemSelect(itemKeyId, isBarcode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return item;
        }

        /// <summary>
        /// Retorna todos os artigos
        /// </summary>
        public static List<ItemBE> GetAllItems()
        {
            // Returns null on failure, not an empty list, so callers must check for null before
            // iterating.
            List<ItemBE> itemsResults = null;
            try
            {
                itemsResults = CurrentDatabase.GetAllItems();
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            return itemsResults;
        }

        /// <summary>
        /// Retorna todos os artigos de acordo com um critério de pesquisa
        /// </summary>
        /// <param name="searchCriteria"></param>
        public static List<ItemBE> GetItemsSearchList(string searchCriteria)
        {
            // Returns null on failure, not an empty list.
            List<ItemBE> itemsBEResult = null;
            try
            {
                itemsBEResult = CurrentDatabase.GetItemsSearchList(searchCriteria);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            return itemsBEResult;
        }

        public static string GetNewSugestedKeyId()
        {
            // Returns null when no key could be produced. The failure is logged.
            string newId = null;
            try
            {
                newId = CurrentDatabase.GetNewSugestedKeyId();
               
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return newId;
        }

        public static ItemBE GetAlternativeBarcodes(string barcode)
        {
            // Returns null on failure. The lookup key is the barcode passed in.
            ItemBE itemBE = null;
            try
            {
                itemBE = CurrentDatabase.GetAlternativeBarcodes(barcode);
      
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return itemBE;
        }

        public static string GetNewSugestedKeyIdGenericItem()
        {
            // Calls the same database method as GetNewSugestedKeyId, so both return the same
            // suggestion.
            string newId = null;
            try
            {
                newId = CurrentDatabase.GetNewSugestedKeyId();
               
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return newId;
        }

        #endregion

        #region DocumentsHeaders

        /// <summary>
        /// Insere cabeçalhos de um documento na base de dados.
        /// </summary>
        public static int DocumentHeaderInsert(DocumentHeaderBE documentHeader, string dataTable)
        {
            // dataTable names the target table and is passed through unchanged. The status codes
            // are the usual 0, 9000 plus the error code, or 1.
            try
            {
                CurrentDatabase.DocumentHeaderInsert(documentHeader, dataTable);
                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return 1;
        }

        /// <summary>
        /// Atualiza os cabeçalhos de um documento na base de dados.
        /// </summary>
        public static int DocumentHeaderUpdate(DocumentHeaderBE documentHeader, string dataTable)
        {
            try
            {
                CurrentDatabase.DocumentHeaderUpdate(documentHeader, dataTable);
                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return 1;
        }
        /// <summary>
        /// Atualiza o Nº de cópias provisórias de um documento na base de dados.
        /// </summary>
        /// <param name="documentHeader"></param>
        /// <param name="dataTable"></param>
        public static int DocumentHeaderUpdateNumberCopies(DocumentHeaderBE documentHeader, string dataTable)
        {
            // Uses the same status codes as the other writes. Only the copy count is meant to
            // change, and this layer passes the whole header.
            try
            {
                CurrentDatabase.DocumentHeaderUpdateNumberCopies(documentHeader, dataTable);
                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            return 1;
        }

        /// <summary>
        /// Apaga cabeçalhos de um documento na base de dados.
        /// </summary>
        public static int DocumentHeaderDelete(DocumentHeaderBE documentHeader, string dataTable)
        {
            try
            {
                CurrentDatabase.DocumentHeaderDelete(documentHeader, dataTable);
                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return 1;
        }

        /// <summary>
        /// Carrega os cabeçalhos de um documento na base de dados
        /// </summary>
        /// <param name="documentHeaderId"></param>
        /// <param name="dataTable"></param>
        public static DocumentHeaderBE DocumentHeaderSelect(int documentHeaderId, string dataTable)
        {
            // Returns null on failure. The lookup happens in the table named by dataTable.
            DocumentHeaderBE documentHeader = null;

            try
            {
                documentHeader = CurrentDatabase.DocumentHeaderSelect(documentHeaderId, dataTable);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return documentHeader;
        }
        /// <summary>
        /// Carrega os cabeçalhos de um documento na base de dados segundo o Guid
        /// </summary>
        /// <param name="documentGuid"></param>
        /// <param name="dataTable"></param>
        public static DocumentHeaderBE DocumentHeaderSelect(Guid documentGuid, string dataTable)
        {
            // Looks the header up by Guid instead of numeric id. It returns null on failure.
            DocumentHeaderBE documentHeader = null;

            try
            {
                documentHeader = CurrentDatabase.DocumentHeaderSelect(documentGuid, dataTable);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return documentHeader;
        }

        /// <summary>
        /// Retorna todos os cabeçalhos de documentos da tabela escolhida como parâmetro
        /// </summary>
        /// <param name="dataTable"></param>
        public static List<DocumentHeaderBE> GetAllDocumentHeader(string dataTable)
        {
            // Returns null on failure, not an empty list.
            List<DocumentHeaderBE> headerBEList = null;

            try
            {
                headerBEList = CurrentDatabase.GetAllDocumentHeader(dataTable);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return headerBEList;
        }

        /// <summary>
        /// Retorna todos os cabeçalhos de documentos
        /// </summary>
        public static List<DocumentHeaderBE> GetAllHeaders(DateTime initialDate, DateTime finalDate, int documentTypeId, int serieId, string entityKeyId)
        {
            // All filters are passed to the database as given. This layer applies no defaults for
            // zero ids or a null entityKeyId.
            List<DocumentHeaderBE> headerBEList = null;

            try
            {
                headerBEList = CurrentDatabase.GetAllHeaders(initialDate, finalDate, documentTypeId, serieId, entityKeyId);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return headerBEList;
        }

        /// <summary>
        /// filterDate is forwarded as is. The date range is only meaningful if the database honours
        /// that flag.
        /// </summary>
        public static List<DocumentHeaderBE> GetAllHeaders(DateTime initialDate, DateTime finalDate, bool filterDate)
        {
            List<DocumentHeaderBE> headerBEList = null;

            try
            {
                headerBEList = CurrentDatabase.GetAllHeaders(initialDate, finalDate, filterDate);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return headerBEList;
        }

        /// <summary>
        /// Retorna todos os cabeçalhos de documentos
        /// </summary>
        public static List<DocumentHeaderBE> GetDayDocumentHeader(string tableName, XConfigBE xconf)
        {
            // Returns null on failure, not an empty list.
            List<DocumentHeaderBE> headerBEList = null;

            try
            {
                headerBEList = CurrentDatabase.GetDayDocumentHeader(tableName, xconf);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return headerBEList;
        }

        /// <summary>
        /// Retorna o Cabeçalho de um documento atráves do numero da factura, série e tipo de documento
        /// </summary>
        /// <param name="invoiceNumber"></param>
        /// <param name="serieId"></param>
        /// <param name="docTypeId"></param>
        /// <param name="tabelName"></param>
        public static DocumentHeaderBE DbSelect(int invoiceNumber, int serieId, int docTypeId, string tabelName)
        {
            // Finds a header by the document number, series and type triple in the given table. It
            // returns null on failure.
            DocumentHeaderBE documentHeader = null;

            try
            {
                documentHeader = CurrentDatabase.DocumentHeaderSelect(invoiceNumber, serieId, docTypeId, tabelName);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return documentHeader;
        }

        /// <summary>
        /// Unlike the lookups above, a failure here is rethrown without being logged. A caller
        /// never gets false as a sign of an error.
        /// </summary>
        public static bool DocumentAlreadyExistsInDatabase(int documentTypeid, int serieId, int number, string tableName)
        {
            bool documentExists = false;
            try
            {
                documentExists = CurrentDatabase.DocumentAlreadyExistsInDatabase(documentTypeid, serieId, number, tableName);
            }
            catch (Exception e)
            {
                throw e;
            }

            return documentExists;
        }
        #endregion

        #region DocumentsBodys

        /// <summary>
        /// Insere corpos de um documento na base de dados.
        /// </summary>
        public static int DocumentBodyInsert(DocumentBodyBE documentBody, string dataTable)
        {
            // dataTable names the target table. The status codes are the usual 0, 9000 plus the
            // error code, or 1.
            try
            {
                CurrentDatabase.DocumentBodyInsert(documentBody, dataTable);
                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return 1;
        }

        /// <summary>
        /// Atualiza os corpos de um documento na base de dados.
        /// </summary>
        public static int DocumentBodyUpdate(DocumentBodyBE documentBody, string dataTable)
        {
            try
            {
                CurrentDatabase.DocumentBodyUpdate(documentBody, dataTable);
                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            return 1;
        }

        /// <summary>
        /// Apaga corpos de um documento na base de dados.
        /// </summary>
        public static int DocumentBodyDelete(DocumentBodyBE documentBody, string dataTable)
        {
            try
            {
                CurrentDatabase.DocumentBodyDelete(documentBody, dataTable);
                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            return 1;
        }

        /// <summary>
        /// Carrega os corpos de um documento na base de dados
        /// </summary>
        /// <param name="documentBodyId"></param>
        /// <param name="dataTable"></param>
        public static DocumentBodyBE DocumentBodySelect(int documentBodyId, string dataTable)
        {
            DocumentBodyBE documentBody = null;

            try
            {
                // Delegates to the filtered overload with no filter. That overload already logs
                // and returns null, so this catch is rarely reached.
                documentBody = DocumentBodySelect(documentBodyId, dataTable, null);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return documentBody;
        }

        /// <summary>
        /// Carrega os corpos de um documento na base de dados
        /// </summary>
        /// <param name="documentBodyId"></param>
        /// <param name="dataTable"></param>
        /// <param name="bodyFilter"></param>
        public static DocumentBodyBE DocumentBodySelect(int documentBodyId, string dataTable, DocumentBodyBE bodyFilter)
        {
            DocumentBodyBE documentBody = null;

            try
            {
                // bodyFilter may be null, as the overload above passes it.
                documentBody = CurrentDatabase.DocumentBodySelect(documentBodyId, dataTable, bodyFilter);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return documentBody;
        }
        public static DocumentBodyBE DocumentBodySelect(Guid documentBodyGuid, string table)
        {
            // Looks the line up by Guid. It returns null on failure.
            DocumentBodyBE documentBody = null;

            try
            {
                documentBody = CurrentDatabase.DocumentBodySelect(documentBodyGuid, table);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return documentBody;
        }

        /// <summary>
        /// Retorna todos os corpos de documentos
        /// </summary>
        public static List<DocumentBodyBE> GetAllDocumentBody(string dataTable, int boardNumber)
        {
            // Returns null on failure, not an empty list.
            List<DocumentBodyBE> bodyBEList = null;

            try
            {
                bodyBEList = CurrentDatabase.GetAllDocumentBody(dataTable, boardNumber);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return bodyBEList;
        }

        /// <summary>
        /// Retorna todos os corpos de documentos
        /// </summary>
        public static List<DocumentBodyBE> GetAllTableDocuments(string dataTable, int table, bool withoutComplements)
        {
            // Returns null on failure, not an empty list.
            List<DocumentBodyBE> bodyBEList = null;

            try
            {
                bodyBEList = CurrentDatabase.GetAllTableDocuments(dataTable, table, withoutComplements);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return bodyBEList;
        }

        /// <summary>
        /// No try block. Database exceptions propagate, and docBodys is only assigned if the call
        /// returns normally.
        /// </summary>
        public static void GetHeaderAndBodysFromTable(int table, int documentTypeId, int serieId, ref DocumentHeaderBE docHeader, out List<DocumentBodyBE> docBodys, string documentsTable, bool groupOnAccount, List<DocumentBodyBE> listCashMovements)
        {
            CurrentDatabase.GetHeaderAndBodysFromTable(table, documentTypeId, serieId, ref docHeader, out docBodys, documentsTable, groupOnAccount, listCashMovements);
        }

        public static DocumentBodyBE GetItemDocument(string dataTable, int table, string itemKeyId)
        {
            // Returns null on failure.
            DocumentBodyBE documentBody = null;

            try
            {
                documentBody = CurrentDatabase.GetItemDocument(dataTable, table, itemKeyId);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return documentBody;
        }

        public static int GetItemSortkey(int tableNumber, int userId, int bar, string itemKeyId, decimal retailPrice, string discount, string tableName)
        {
            // Returns 0 when the lookup fails, so callers cannot tell a failure apart from a real
            // sort key of 0.
            int sortKey = 0;

            try
            {
                sortKey = CurrentDatabase.GetItemSortkey(tableNumber, userId, bar, itemKeyId, retailPrice, discount, tableName);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            return sortKey;
        }

        public static List<DocumentBodyBE> GetAllDocumentBodyOf(int documentType, int serieId, int Number, string dataTable)
        {
            // Returns null on failure, not an empty list.
            List<DocumentBodyBE> bodyBEList = null;

            try
            {
                bodyBEList = CurrentDatabase.GetAllDocumentBodyOf(documentType, serieId, Number, dataTable);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return bodyBEList;
        }
        /// <summary>
        /// Devolve a lista de artigos vendidos de acordo com os critérios passados por parâmetros
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="criteria"></param>
        public static List<DocumentBodyBE> GetAllDayDocumentBody(string dataTable, DocumentSelectionCriteria criteria)
        {
            // Returns null on failure, not an empty list.
            List<DocumentBodyBE> bodyBEList = null;

            try
            {
                bodyBEList = CurrentDatabase.GetAllDayDocumentBody(dataTable, criteria);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return bodyBEList;
        }

        public static List<DocumentBodyBE> GetKitchenWeightDocumentBody(DateTime currentDate, string familiesFilter )
        {
            // Returns null on failure, not an empty list.
            List<DocumentBodyBE> bodyBEList = null;

            try
            {
                bodyBEList = CurrentDatabase.GetKitchenWeightDocumentBody(currentDate, familiesFilter);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return bodyBEList;
        }

        public static DataTable ENVIA(int boardNumber, int userId, string entityKeyId, ref XConfigBE xconf, int terminal)
        {
            // Returns null on failure. xconf may also have been replaced by the database call,
            // because it is passed by reference.
            DataTable bodyBEList = null;
            try
            {
                bodyBEList = CurrentDatabase.ENVIA(boardNumber, userId, entityKeyId, ref xconf, terminal);
            }
            catch (Exception e)
            {
                // On failure the caller's configuration is reloaded for IniFile.ConfigID. This
                // means a half-updated xconf from the failed call is not handed back through the
                // ref parameter.
                XConfigProvider provider = new XConfigProvider();
                Log.Write(e);
                xconf = provider.Get(IniFile.ConfigID);

            }
            return bodyBEList;
        }

        public static void MoveBodysToFinalTable(DocumentHeaderBE doc, string destinationTable, XConfigBE xconfig, XConfigDocumentsTypesBE docType)
        {
            try
            {
                // Failures are logged and rethrown, so a caller learns that the lines were not
                // moved.
                CurrentDatabase.MoveBodysToFinalTable(doc, destinationTable, xconfig, docType);
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Responsavel por efetivar os docs em fechado
        /// </summary>
        /// <param name="header"></param>
        /// <param name="taxValueList"></param>
        /// <param name="tableName"></param>
        public static bool AdjustMatchDocumentBody(DocumentHeaderBE header, List<TaxValue> taxValueList, string tableName)
        {
            // Rethrows instead of logging, so the caller sees failures as exceptions. false only
            // comes from the database call itself.
            bool retVal = false;
            try
            {
                retVal = CurrentDatabase.AdjustMatchDocumentBody(header, taxValueList, tableName);
            }
            catch (Exception e)
            {
                throw e;
            }

            return retVal;
        }

        /// <summary>
        /// Responsavel por mover todas as linhas de um documento da tabela fechadas para outra tabela
        /// </summary>
        /// <param name="fromTableName"></param>
        /// <param name="doc"></param>
        /// <param name="toTableName"></param>
        /// <returns>True or False dependendo se a operaçao correr bem ou nao </returns>
        public static bool RollBackDocumentsBodys(string fromTableName, DocumentHeaderBE doc, string toTableName)
        {
            // Rethrows on failure. A normal return carries the database's own true or false.
            bool retVal = false;
            try
            {
                retVal = CurrentDatabase.RollBackDocumentsBodys(fromTableName, doc, toTableName);
            }
            catch (Exception e)
            {
                throw e;
            }

            return retVal;
        }

        public static void MoveToDocumentsBodysOpen()
        {
            // Failures are logged and swallowed, so the caller gets no signal that nothing was
            // moved.
            try
            {
                CurrentDatabase.MoveToDocumentsBodysOpen();
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        public static void MoveFromTablesToTmp(int terminal)
        {
            // Failures are logged and swallowed, just like MoveToDocumentsBodysOpen.
            try
            {
                CurrentDatabase.MoveFromTablesToTmp(terminal);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }
        #endregion

        #region Customers

        /// <summary>
        /// Insere um cliente na base de dados.
        /// </summary>
        public static int CustomerInsert(Entity customer)
        {
            // Uses the same status codes as the other writes: 0, 9000 plus the error code, or 1.
            try
            {
                CurrentDatabase.CustomerInsert(customer);

                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return 1;
        }

        /// <summary>
        /// Atualiza os dados de um cliente na base de dados.
        /// </summary>
        public static int CustomerUpdate(Entity customer)
        {
            try
            {
                CurrentDatabase.CustomerUpdate(customer);

                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return 1;
        }

        /// <summary>
        /// Apaga um cliente na base de dados.
        /// </summary>
        public static int CustomerDelete(Entity customer)
        {
            try
            {
                CurrentDatabase.CustomerDelete(customer);

                return 0;
            }
            catch (DbException dbException)
            {
                Log.Write(dbException);
                return 9000 + Convert.ToInt32(dbException.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            return 1;
        }

        /// <summary>
        /// Retorna os dados de um cliente indicado na base de dados com base no número interno
        /// </summary>
        /// <param name="customerId"></param>
        public static Entity CustomerSelect(int customerId)
        {
            // Looks the customer up by internal number. It returns null on failure.
            Entity entity = null;

            try
            {
                entity = CurrentDatabase.CustomerSelect(customerId);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return entity;
        }

        /// <summary>
        /// Retorna os dados de um cliente indicado na base de dados com base no código identificador
        /// </summary>
        /// <param name="customerKeyId"></param>
        public static Entity CustomerSelect(string customerKeyId)
        {
            // Looks the customer up by key code. It returns null on failure.
            Entity entity = null;

            try
            {
                entity = CurrentDatabase.CustomerSelect(customerKeyId);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return entity;
        }

        /// <summary>
        /// Método que retorna todos os clientes da base de dados
        /// </summary>
        public static List<Entity> CustomerSelectAll()
        {
            // Returns null on failure, not an empty list.
            List<Entity> entity = null;

            try
            {
                entity = CurrentDatabase.CustomerSelectAll();
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return entity;
        }

        public static string GetNextFreeCustomerId()
        {
            // Returns null when no id could be obtained. The failure is logged.
            string newId = null;

            try
            {
                newId = CurrentDatabase.GetNextFreeCustomerId();

            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return newId;
        }
        /// <summary>
        /// Responsável por devolver um cliente com todte os seus débitos
        /// </summary>
        /// <param name="customerKeyId"></param>
        /// <param name="inicialDate"></param>
        /// <param name="finalDate"></param>
        /// <param name="notOverDueDocuments"></param>
        public static DataTable GetCustomerOverDueDocuments(string customerKeyId, string inicialDate, string finalDate, bool notOverDueDocuments)
        {
            // The dates are passed through as strings, with no parsing or validation here. It
            // returns null on failure.
            DataTable customerDocuments = null;

            try
            {
                customerDocuments = CurrentDatabase.GetCustomerOverDueDocuments(customerKeyId, inicialDate, finalDate, notOverDueDocuments);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            return customerDocuments;
        }
        #endregion

        #region PrinterManager



        /// <summary>
        /// The printer methods below rethrow instead of logging. The int returned here is the
        /// database's own result, not the status code used elsewhere in this class.
        /// </summary>
        public static int PrinterManagerInsertOrUpdate(PrinterManagerBE printer)
        {
            int result = 0; 
            try
            {
                result = CurrentDatabase.PrinterManagerInsertOrUpdate(printer);
            }
            catch (Exception e)
            {
                throw e;
            }

            return result;
        }


        /// <summary>
        /// The result comes directly from the database. Failures propagate as exceptions.
        /// </summary>
        public static int PrinterManagerDelete(PrinterManagerBE printer)
        {
            int result = 0;
            try
            {
                result = CurrentDatabase.PrinterManagerDelete(printer);
            }
            catch (Exception e)
            {
                throw e;
            }

            return result;
        }


        public static PrinterManagerBE PrinterManagerSelect(Int32 printerId, Int32 configId)
        {
            // Throws on failure, so null can only come from the database lookup itself.
            PrinterManagerBE printer = null;
            try
            {
                printer = CurrentDatabase.PrinterManagerSelect(printerId, configId);
            }
            catch (Exception e)
            {
                throw e;
            }

            return printer;
            
        }


        public static DataTable PrinterManagerSelectTerminalPrinters(Int32 terminalId, Int32 configId)
        {
            // Throws on failure instead of returning null.
            DataTable printers = null;
            try
            {
                printers = CurrentDatabase.PrinterManagerSelectTerminalPrinters(terminalId, configId);
            }
            catch (Exception e)
            {
                throw e;
            }

            return printers;

        }


        public static String PrinterManagerSelectPrinterName(Int32 printerId, Int32 configId)
        {
            // Throws on failure. A null name can only come from the database.
            String printer = null;
            try
            {
                printer = CurrentDatabase.PrinterManagerSelectPrinterName(printerId, configId);
            }
            catch (Exception e)
            {
                throw e;
            }

            return printer;
        }


        public static DataTable PrinterManagerGetActivePrinterOrders(Int32 printerId)
        {
            // Throws on failure instead of returning null.
            DataTable orders = null;
            try
            {
                orders = CurrentDatabase.PrinterManagerGetActivePrinterOrders(printerId);
            }
            catch (Exception e)
            {
                throw e;
            }

            return orders;
        }



        #endregion


    }
}
