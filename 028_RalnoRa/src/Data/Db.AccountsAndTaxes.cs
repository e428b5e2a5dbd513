using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public static partial class Db
    {
        #region ItemGroup

        /// <summary>
        /// The argument is an int id even though it is named like an entity. The sibling method
        /// below takes the ItemGroupBE object itself.
        /// </summary>
        public static List<ItemBE> GetAllItemGroupComplement (int itemGroupBE)
        {
            try
            {
                // Any exception from the engine is logged and becomes null, so a null result means
                // either a failed query or whatever the engine itself returns for no data. The two
                // cases cannot be told apart here.
                return CurrentDatabase.GetAllItemGroupComplement (itemGroupBE);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                // Callers must check for null before using the list, because a failed query
                // returns null rather than an empty list.
                return null;
            }
        }

        public static List<ItemBE> GetAvaiableItemGroupComplement (ItemGroupBE itemGroupBE)
        {
            try
            {
                return CurrentDatabase.GetAvaiableItemGroupComplement (itemGroupBE);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return null;
            }
        }

        /// <summary>
        /// Copies complement rows from one item group id to another. The result is true only when
        /// the engine reports success and nothing throws.
        /// </summary>
        public static bool ItemGroupComplementCopy (int fromItemGroupId, int toItemGroupId)
        {
            try
            {
                return CurrentDatabase.ItemGroupComplementCopy (fromItemGroupId, toItemGroupId);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                // A failed copy is logged and reported as false. How much was copied before the
                // failure depends on the engine.
                return false;
            }
        }

        #endregion

        #region CloakRoom

        /// <summary>
        /// Insere um Registo de Cacifo na Base de Dados.
        /// </summary>
        /// <param name="cloakroom">Registo de Cacifo</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int CloakRoomInsert (CloakRoomBE cloakroom)
        {
            // This wrapper never throws. Callers must read the returned code, because an exception
            // from the engine is logged and then converted.
            try
            {
                // This call is the only step. Nothing is changed in this class before or after it,
                // so a failure leaves no partial state here.
                CurrentDatabase.CloakRoomInsert (cloakroom);
                // 0 means the engine call returned without throwing. The engine's own result, if
                // it has one, is not passed on.
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                // A DbException is turned into 9000 plus the provider's ErrorCode so callers can
                // tell database failures from other failures, which return 1. For example, an
                // ErrorCode of 42 gives 9042. ErrorCode is an int and can be negative, so the
                // result is not always 9000 or more. For example, -100 gives 8900. The addition is
                // unchecked, so a very negative code stays negative.
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                // 1 is the code for any failure that did not come from the database provider, such
                // as a null argument rejected inside the engine.
                return 1;
            }
        }

        /// <summary>
        /// Actualiza um Registo de Cacifo na Base de Dados.
        /// </summary>
        /// <param name="cloakroom">Registo de Cacifo</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int CloakRoomUpdate (CloakRoomBE cloakroom)
        {
            try
            {
                CurrentDatabase.CloakRoomUpdate (cloakroom);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Elimina um Registo de Cacifo da Base de Dados.
        /// </summary>
        /// <param name="cloakroom">Registo de Cacifo</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int CloakRoomDelete (CloakRoomBE cloakroom)
        {
            try
            {
                CurrentDatabase.CloakRoomDelete (cloakroom);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Devolve o registo do Cacifo de acordo com o ID passado como argumento.
        /// </summary>
        /// <param name="cloakroomId">ID do Cacifo</param>
        /// <returns>Objecto com o CloakRoom ou NULL caso nao exista</returns>
        public static CloakRoomBE CloakRoomSelect (int cloakroomId)
        {
            try
            {
                // Null covers both a missing locker and a failed query.
                return CurrentDatabase.CloakRoomSelect (cloakroomId);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return null;
            }
        }

        /// <summary>
        /// Obtem a lista de todos os cacifos de uma funcionario.
        /// </summary>
        /// <param name="cardNumber">ID da funcionaria</param>
        /// <returns>Lista de Registo de Cacifo</returns>
        public static List <CloakRoomBE> CloakRoomSelectAll (int cardNumber)
        {
            try
            {
                // The parameter is a card number. A failure gives null, not an empty list.
                return CurrentDatabase.CloakRoomSelectAll (cardNumber);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return null;
            }
        }

        #endregion

        #region ItemComposition

        /// <summary>
        /// Insere um Registo de Composicao na Base de Dados.
        /// </summary>
        /// <param name="itemComposition">Registo de Composicao</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int ItemCompositionInsert (ItemCompositionBE itemComposition)
        {
            try
            {
                // Same result mapping as the locker wrappers.
                CurrentDatabase.ItemCompositionInsert (itemComposition);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Actualiza um Registo de Composicao na Base de Dados.
        /// </summary>
        /// <param name="itemComposition">Registo de Composicao</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int ItemCompositionUpdate (ItemCompositionBE itemComposition)
        {
            try
            {
                CurrentDatabase.ItemCompositionUpdate (itemComposition);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Elimina um Registo de Composicao da Base de Dados.
        /// </summary>
        /// <param name="itemComposition">Registo de Composicao</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int ItemCompositionDelete (ItemCompositionBE itemComposition)
        {
            try
            {
                CurrentDatabase.ItemCompositionDelete (itemComposition);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Obtem um Registo de Composicao de acordo com o Id do item e o Id da composicao.
        /// </summary>
        /// <param name="itemKeyId">Id do item</param>
        /// <param name="compositionKeyId">Id da composicao</param>
        /// <returns>Registo de Composicao ou a referencia nula</returns>
        public static ItemCompositionBE ItemCompositionSelect (string itemKeyId, string compositionKeyId)
        {
            try
            {
                // Both key ids are strings passed through unchanged. A failure gives null.
                return CurrentDatabase.ItemCompositionSelect (itemKeyId, compositionKeyId);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return null;
            }
        }

        /// <summary>
        /// Obtem a lista de todas as composicoes associadas ao ID do item em questao.
        /// </summary>
        /// <param name="itemKeyId">ID do item</param>
        public static List <ItemCompositionBE> ItemCompositionSelectAll (string itemKeyId)
        {
            try
            {
                // A failure gives null rather than an empty list.
                return CurrentDatabase.ItemCompositionSelectAll (itemKeyId);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return null;
            }
        }

        /// <summary>
        /// Obtem a lista de todas as composicoes associadas independentemente do item associado a esta.
        /// </summary>
        /// <returns>Lista de Composicoes</returns>
        public static List <ItemCompositionBE> ItemCompositionSelectAll ()
        {
            try
            {
                // This overload has no item filter and returns every composition. A failure gives
                // null.
                return CurrentDatabase.ItemCompositionSelectAll ();
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return null;
            }
        }


        /// <summary>
        /// Elimina um Item da Tabela ItemComposition de acordo com o item Id passado como argumento
        /// </summary>
        ///<param name="itemKeyId">ID do Item</param>
        /// <returns>0 caso tenha sucesso ou codigo de erro</returns>
        public static int DeleteAll (string itemKeyId)
        {
            try
            {
                // Removes every composition row for this item id. The return code follows the same
                // 0, 9000 plus ErrorCode, or 1 mapping.
                CurrentDatabase.DeleteAll (itemKeyId);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        #endregion

        #region Inventory

        public static void ApplyStock (int documentTypeId, int serieId, int number)
        {
            try
            {
                // Stock application returns nothing, so a failure is only written to the log. The
                // caller cannot tell whether the stock was updated.
                CurrentDatabase.ApplyStock (documentTypeId, serieId, number);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
            }
        }

        public static void ApplyStock (string itemKeyId, DateTime fromDate)
        {
            try
            {
                // Recomputes stock for one item from fromDate. A failure is only logged, so the
                // stock may be left unapplied without the caller knowing.
                CurrentDatabase.ApplyStock (itemKeyId, fromDate);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
            }
        }

        public static void ApplyStock (DateTime fromDate)
        {
            try
            {
                // Applies stock from fromDate for all items. Errors are logged and swallowed.
                CurrentDatabase.ApplyStock (fromDate);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
            }
        }


        public static decimal GetCurrentStock (string itemKeyId)
        {
            try
            {
                // A failure returns 0, which cannot be told apart from a real stock of zero.
                return CurrentDatabase.GetCurrentStock (itemKeyId);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                // 0 here is a fallback value and does not mean the stock was read.
                return 0;
            }
        }

        public static DataTable GetInventoryCheckList (DateTime endDate, int warehouseId)
        {
            try
            {
                // Builds the check list up to endDate for one warehouse. A failure gives null.
                return CurrentDatabase.GetInventoryCheckList (endDate, warehouseId);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return null;
            }
        }

        #endregion

        #region DocumentBodyBE

        public static List <DocumentBodyBE> GetBodiesStockMovements (string itemKeyId)
        {
            try
            {
                // A failure gives null, not an empty movement list.
                return CurrentDatabase.GetBodiesStockMovements (itemKeyId);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return null;
            }
        }

        #endregion

        #region Tax Type Template

        /// <summary>
        /// Insere um Registo de Tax type na Base de Dados.
        /// </summary>
        /// <param name="taxType">Registo de Tax type</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int XConfigTaxTypeInsert (XConfigTaxTypeBE taxType)
        {
            try
            {
                CurrentDatabase.XConfigTaxTypeInsert (taxType);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Actualiza um Registo de Tax type na Base de Dados.
        /// </summary>
        /// <param name="taxType">Registo de Tax type</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int XConfigTaxTypeUpdate (XConfigTaxTypeBE taxType)
        {
            try
            {
                CurrentDatabase.XConfigTaxTypeUpdate (taxType);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Elimina um Registo de Tax type da Base de Dados.
        /// </summary>
        /// <param name="taxType">Registo de Tax type</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int XConfigTaxTypeDelete (XConfigTaxTypeBE taxType)
        {
            try
            {
                CurrentDatabase.XConfigTaxTypeDelete (taxType);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Obtem um Registo de Tax type de acordo com o ID passado como argumento.
        /// </summary>
        /// <param name="taxTypeKeyId">ID do Tax Type</param>
        /// <returns>Registo de Tax type ou null caso nao exista</returns>
        public static XConfigTaxTypeBE XConfigTaxTypeSelect (string taxTypeKeyId)
        {
            try
            {
                // The key is a string id. A failure is logged and becomes null.
                return CurrentDatabase.XConfigTaxTypeSelect (taxTypeKeyId);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return null;
            }
        }

        #endregion

        #region Country

        /// <summary>
        /// Insere um Registo de Pais na Base de Dados.
        /// </summary>
        /// <param name="country">Registo de Pais</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int XConfigCountryInsert (XConfigCountryBE country)
        {
            try
            {
                CurrentDatabase.XConfigCountryInsert (country);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Actualiza um Registo de Pais na Base de Dados.
        /// </summary>
        /// <param name="country">Registo de Pais</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int XConfigCountryUpdate (XConfigCountryBE country)
        {
            try
            {
                CurrentDatabase.XConfigCountryUpdate (country);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Elimina um Registo de Pais da Base de Dados.
        /// </summary>
        /// <param name="country">Registo de Pais</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int XConfigCountryDelete (XConfigCountryBE country)
        {
            try
            {
                CurrentDatabase.XConfigCountryDelete (country);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Obtem um Registo de Pais de acordo com o ID passado como argumento.
        /// </summary>
        /// <param name="countryId">ID do Pais</param>
        /// <returns>Registo de Pais ou null caso nao exista</returns>
        public static XConfigCountryBE XConfigCountrySelect (int countryId)
        {
            try
            {
                // A failure is logged and becomes null.
                return CurrentDatabase.XConfigCountrySelect (countryId);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return null;
            }
        }

        #endregion

        #region Region Template

        /// <summary>
        /// Insere um Registo de Regiao na Base de Dados.
        /// </summary>
        /// <param name="region">Registo de Regiao</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int XConfigRegionInsert (XConfigRegionBE region)
        {
            try
            {
                CurrentDatabase.XConfigRegionInsert (region);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Actualiza um Registo de Regiao na Base de Dados.
        /// </summary>
        /// <param name="region">Registo de Regiao</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int XConfigRegionUpdate (XConfigRegionBE region)
        {
            try
            {
                CurrentDatabase.XConfigRegionUpdate (region);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Elimina um Registo de Regiao da Base de Dados.
        /// </summary>
        /// <param name="region"> Registo de Regiao</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int XConfigRegionDelete (XConfigRegionBE region)
        {
            try
            {
                CurrentDatabase.XConfigRegionDelete (region);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Obtem um Registo de Regiao de acordo com o ID passado como argumento.
        /// </summary>
        /// <param name="keyId">ID da Regiao</param>
        /// <param name="countryId">ID do Pais</param>
        /// <returns>Registo de Regiao</returns>
        public static XConfigRegionBE XConfigRegionSelect (string keyId, int countryId)
        {
            try
            {
                // The region is looked up by its key together with the country id, so the same key
                // under another country is a different record.
                return CurrentDatabase.XConfigRegionSelect (keyId, countryId);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return null;
            }
        }

        #endregion

        #region Tax Exemption Code Template

        /// <summary>
        /// Insere um Registo de Codigo de isencao de IVA na Base de Dados.
        /// </summary>
        /// <param name="taxExemption">Registo de Codigo de isencao de IVA</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int XConfigTaxExemptionInsert (XConfigTaxExemptionBE taxExemption)
        {
            try
            {
                CurrentDatabase.XConfigTaxExemptionInsert (taxExemption);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Actualiza um Registo de Codigo de isencao de IVA na Base de Dados.
        /// </summary>
        /// <param name="taxExemption">Registo de Codigo de isencao de IVA</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int XConfigTaxExemptionUpdate (XConfigTaxExemptionBE taxExemption)
        {
            try
            {
                CurrentDatabase.XConfigTaxExemptionUpdate (taxExemption);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Elimina um Registo de Codigo de isencao de IVA da Base de Dados.
        /// </summary>
        /// <param name="taxExemption">Registo de Codigo de isencao de IVA</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int XConfigTaxExemptionDelete (XConfigTaxExemptionBE taxExemption)
        {
            try
            {
                CurrentDatabase.XConfigTaxExemptionDelete (taxExemption);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Obtem um Registo de Codigo de isencao de IVA de acordo com o ID passado como argumento.
        /// </summary>
        /// <param name="taxExemptionKeyId">ID do Codigo de isencao</param>
        /// <returns>Registo de Codigo de isencao de IVA ou null caso nao exista</returns>
        public static XConfigTaxExemptionBE XConfigTaxExemptionSelect (string taxExemptionKeyId)
        {
            try
            {
                // A failure is logged and becomes null.
                return CurrentDatabase.XConfigTaxExemptionSelect (taxExemptionKeyId);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return null;
            }
        }

        #endregion

        #region Inbox

        public static int InboxInsert (InboxBE inbox)
        {
            try
            {
                // The engine's int is returned as is. There is no DbException branch, so every
                // failure, database or not, is logged and becomes 1.
                return CurrentDatabase.InboxInsert (inbox);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                // 1 is the fallback for any exception in the inbox wrappers.
                return 1;
            }
        }

        public static int InboxUpdate (InboxBE inbox)
        {
            try
            {
                // The engine's return value is passed through. Any exception becomes 1 after
                // logging.
                return CurrentDatabase.InboxUpdate (inbox);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        public static int InboxDelete (InboxBE inbox)
        {
            try
            {
                // The engine's return value is passed through. Any exception becomes 1 after
                // logging.
                return CurrentDatabase.InboxDelete (inbox);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        public static InboxBE InboxSelect (int inboxId)
        {
            try
            {
                // An exception is logged and becomes null, the same value a caller sees when
                // nothing is found.
                return CurrentDatabase.InboxSelect (inboxId);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return null;
            }
        }

        public static List <InboxBE> InboxSelectMessages (string receiver, InboxBE.InboxMessageType messageType)
        {
            try
            {
                // A failure becomes null rather than an empty list, so callers must null-check
                // before iterating.
                return CurrentDatabase.InboxSelectMessages (receiver, messageType);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return null;
            }
        }

        #endregion

        #region DocumentReference

        public static int DocumentReferenceInsert (DocumentReferenceBE doc)
        {
            try
            {
                // As with the inbox, the engine's int is returned directly and every exception
                // maps to 1, with no 9000-based database code.
                return CurrentDatabase.DocumentReferenceInsert (doc);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        public static int DocumentReferenceUpdate (DocumentReferenceBE doc)
        {
            try
            {
                // The engine's value is passed through. Any exception becomes 1.
                return CurrentDatabase.DocumentReferenceUpdate (doc);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        public static int DocumentReferenceDelete (DocumentReferenceBE doc)
        {
            try
            {
                // The engine's value is passed through. Any exception becomes 1.
                return CurrentDatabase.DocumentReferenceDelete (doc);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        public static List <DocumentReferenceBE> DocumentReferenceSelect (Guid originDocumentGuid, DocumentRelationType relationType)
        {
            try
            {
                // Finds references by origin document guid and relation type. A failure returns
                // null, not an empty list.
                return CurrentDatabase.DocumentReferenceSelect (originDocumentGuid, relationType);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return null;
            }
        }

        #endregion


        #region Business Accounts

        public static int BusinessAccountInsert (BusinessAccount account)
        {
            try
            {
                // The engine's result is ignored, and 0 is reported whenever no exception occurs.
                CurrentDatabase.BusinessAccountInsert (account);
                return 0;
            }
            catch (DbException err)
            {
                RalnoRa.Utils.Log.Write (err);
                // Same database error mapping as the other CRUD wrappers: 9000 plus the provider
                // ErrorCode, for example 7 gives 9007.
                return (9000 + Convert.ToInt32 (err.ErrorCode));
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return 1;
            }
        }

        public static int BusinessAccountUpdate (BusinessAccount account)
        {
            try
            {
                CurrentDatabase.BusinessAccountUpdate (account);
                return 0;
            }
            catch (DbException err)
            {
                RalnoRa.Utils.Log.Write (err);
                return (9000 + Convert.ToInt32 (err.ErrorCode));
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return 1;
            }
        }

        public static int BusinessAccountDelete (BusinessAccount account)
        {
            try
            {
                CurrentDatabase.BusinessAccountDelete (account);
                return 0;
            }
            catch (DbException err)
            {
                RalnoRa.Utils.Log.Write (err);
                return (9000 + Convert.ToInt32 (err.ErrorCode));
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return 1;
            }
        }

        public static BusinessAccount BusinessAccountSelect (int accountId)
        {
            try
            {
                // Null can mean either a missing account or a failed query, and the failure is
                // only visible in the log.
                return CurrentDatabase.BusinessAccountSelect (accountId);
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return null;
            }
        }

        public static DataTable BusinessAccountSelectAll ()
        {
            try
            {
                // A failed query returns null rather than an empty DataTable.
                return CurrentDatabase.BusinessAccountSelectAll ();
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return null;
            }
        }

        public static List <BusinessAccount> BusinessAccountSelectAllByType (int type)
        {
            try
            {
                // The type value is passed to the engine unchanged. A failure yields null.
                return CurrentDatabase.BusinessAccountSelectAllByType (type);
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return null;
            }
        }

        public static DataRow GetNextFreeBusinessAccountId ()
        {
            try
            {
                // The row comes straight from the engine. Null means the query failed. The id it
                // holds is not reserved by this call.
                return CurrentDatabase.GetNextFreeBusinessAccountId ();
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return null;
            }
        }

        public static bool BusinessAccountAlreadyExists (int userId)
        {
            try
            {
                // A true result comes only from the engine. Every exception is turned into false.
                return CurrentDatabase.BusinessAccountAlreadyExists (userId);
            }
            catch (Exception)
            {
                // This catch does not log, unlike the others. A database failure looks exactly
                // like "does not exist", so false cannot be taken as proof that the id is free.
                return false;
            }
        }

        #endregion

        #region Account Heading

        public static int AccountHeadingInsert (AccountHeadingBE accountHeading)
        {
            try
            {
                // Same pattern as the other CRUD wrappers: 0 on success, 9000 plus ErrorCode for a
                // database error, 1 otherwise.
                CurrentDatabase.AccountHeadingInsert (accountHeading);
                return 0;
            }
            catch (DbException err)
            {
                RalnoRa.Utils.Log.Write (err);
                return (9000 + Convert.ToInt32 (err.ErrorCode));
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return 1;
            }
        }

        public static int AccountHeadingUpdate (AccountHeadingBE accountHeading)
        {
            try
            {
                CurrentDatabase.AccountHeadingUpdate (accountHeading);
                return 0;
            }
            catch (DbException err)
            {
                RalnoRa.Utils.Log.Write (err);
                return (9000 + Convert.ToInt32 (err.ErrorCode));
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return 1;
            }
        }

        public static int AccountHeadingDelete (AccountHeadingBE accountHeading)
        {
            try
            {
                CurrentDatabase.AccountHeadingDelete (accountHeading);
                return 0;
            }
            catch (DbException err)
            {
                RalnoRa.Utils.Log.Write (err);
                return (9000 + Convert.ToInt32 (err.ErrorCode));
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return 1;
            }
        }

        public static AccountHeadingBE AccountHeadingSelect (int accountHeading)
        {
            try
            {
                // Null on failure. The parameter is an id despite its name.
                return CurrentDatabase.AccountHeadingSelect (accountHeading);
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return null;
            }
        }

        public static DataTable AccountHeadingSelectAll ()
        {
            try
            {
                // A failure yields null, not an empty table.
                return CurrentDatabase.AccountHeadingSelectAll ();
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return null;
            }
        }

        #endregion

        #region Account Categorie

        public static int AccountCategorieInsert (AccountCategoriesBE accountCategorie)
        {
            try
            {
                // Same 0, 9000-based, or 1 result mapping as the other CRUD wrappers.
                CurrentDatabase.AccountCategorieInsert (accountCategorie);
                return 0;
            }
            catch (DbException err)
            {
                RalnoRa.Utils.Log.Write (err);
                return (9000 + Convert.ToInt32 (err.ErrorCode));
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return 1;
            }
        }

        public static int AccountCategorieUpdate (AccountCategoriesBE accountCategorie)
        {
            try
            {
                CurrentDatabase.AccountCategorieUpdate (accountCategorie);
                return 0;
            }
            catch (DbException err)
            {
                RalnoRa.Utils.Log.Write (err);
                return (9000 + Convert.ToInt32 (err.ErrorCode));
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return 1;
            }
        }

        public static int AccountCategorieDelete (AccountCategoriesBE accountCategorie)
        {
            try
            {
                CurrentDatabase.AccountCategorieDelete (accountCategorie);
                return 0;
            }
            catch (DbException err)
            {
                RalnoRa.Utils.Log.Write (err);
                return (9000 + Convert.ToInt32 (err.ErrorCode));
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return 1;
            }
        }

        public static AccountCategoriesBE AccountCategorieSelect (int accountCategorieId)
        {
            try
            {
                // A failure is logged and becomes null.
                return CurrentDatabase.AccountCategorieSelect (accountCategorieId);
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return null;
            }
        }

        public static List <AccountCategoriesBE> GetAllAccountCategories ()
        {
            // Unlike most wrappers, the account category helpers from here down have no try/catch.
            // Exceptions from the engine reach the caller instead of being logged and turned into
            // a default.
            return CurrentDatabase.GetAllAccountCategories ();
        }


        /// <summary>
        /// Exceptions from the engine pass straight through to the caller.
        /// </summary>
        public static ArrayList GetAccountCategoriesArrayList ()
        {
            return CurrentDatabase.GetAccountCategoriesArrayList ();
        }

        /// <summary>
        /// Exceptions from the engine pass straight through. The caller chooses which parentGroup
        /// the tree starts from.
        /// </summary>
        public static DataTable GetAccountCategoriesTreeList (int parentGroup)
        {
            return CurrentDatabase.GetAccountCategoriesTreeList (parentGroup);
        }

        /// <summary>
        /// The returned id is a suggestion taken when this is called. Nothing here reserves it, so
        /// a later insert may still find it taken.
        /// </summary>
        public static int GetAccountCategoriesNextSugestedId ()
        {
            return CurrentDatabase.GetAccountCategoriesNextSugestedId ();
        }

        /// <summary>
        /// This returns the engine's check for moving a category from originalGroup to
        /// destinationGroup. Engine errors are not caught.
        /// </summary>
        public static bool CheckIfAccountCategorieIsPossible (int originalGroup, int destinationGroup)
        {
            return CurrentDatabase.CheckIfAccountCategorieIsPossible (originalGroup, destinationGroup);
        }

        /// <summary>
        /// Exceptions pass through, so a database failure surfaces as an exception, not as false.
        /// </summary>
        public static bool CanDeleteAccountCategorie (int accountCategorie)
        {
            return CurrentDatabase.CanDeleteAccountCategorie (accountCategorie);
        }

        public static DataTable GetAllTopLevelAccountCategories (bool order)
        {
            // This forwards to the engine method named GetAllTopLevelAccountCategorie, which is
            // singular, unlike this method's name. The order flag is passed on unchanged.
            return CurrentDatabase.GetAllTopLevelAccountCategorie (order);
        }

        public static DataTable GetSubCategoriesForId (int parentId, bool order)
        {
            // The order flag is passed to the engine unchanged. Exceptions are not caught.
            return CurrentDatabase.GetSubCategoriesForId (parentId, order);
        }

        #endregion

        #region PaymentBankDetail

        public static int PaymentBankDetailInsert (PaymentBankDetail bankDetail)
        {
            try
            {
                // This returns the engine's own int on success, not a fixed 0, so the success
                // values depend on the engine. Failures use 9000 plus ErrorCode, or 1.
                return CurrentDatabase.PaymentBankDetailInsert (bankDetail);
            }
            catch (DbException err)
            {
                RalnoRa.Utils.Log.Write (err);
                return (9000 + Convert.ToInt32 (err.ErrorCode));
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return 1;
            }
        }

        public static int PaymentBankDetailUpdate (PaymentBankDetail bankDetail)
        {
            try
            {
                // Same mapping as the insert: the engine's value on success, 9000 plus ErrorCode
                // for a DbException, and 1 otherwise.
                return CurrentDatabase.PaymentBankDetailUpdate (bankDetail);
            }
            catch (DbException err)
            {
                RalnoRa.Utils.Log.Write (err);
                return (9000 + Convert.ToInt32 (err.ErrorCode));
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return 1;
            }
        }

        public static int PaymentBankDetailDelete (PaymentBankDetail bankDetail)
        {
            try
            {
                // Same mapping as the insert. The value passed through on success comes from the
                // engine.
                return CurrentDatabase.PaymentBankDetailDelete (bankDetail);
            }
            catch (DbException err)
            {
                RalnoRa.Utils.Log.Write (err);
                return (9000 + Convert.ToInt32 (err.ErrorCode));
            }
            catch (Exception err)
            {
                RalnoRa.Utils.Log.Write (err);
                return 1;
            }
        }

        public static PaymentBankDetail PaymentBankDetailSelect (Guid guid)
        {
            try
            {
                // Only DbException is caught here. Any other exception thrown by the engine,
                // including one from a bad argument, reaches the caller.
                return CurrentDatabase.PaymentBankDetailSelect (guid);
            }
            catch (DbException err)
            {
                RalnoRa.Utils.Log.Write (err);
                // A database failure is logged and becomes null, the same value used when no
                // record is found.
                return null;
            }
        }

        #endregion

        #region DeliveryItem

        /// <summary>
        /// Insere um Registo de Prazo na Base de Dados.
        /// </summary>
        /// <param name="entity">Registo de Prazo</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int DeliveryItemInsert (DeliveryItemBE entity)
        {
            try
            {
                // Same result mapping as the other CRUD wrappers: 0, 9000 plus ErrorCode, or 1.
                CurrentDatabase.DeliveryItemInsert (entity);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Actualiza um Registo de Prazo na Base de Dados.
        /// </summary>
        /// <param name="entity">Registo de Prazo</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int DeliveryItemUpdate (DeliveryItemBE entity)
        {
            try
            {
                CurrentDatabase.DeliveryItemUpdate (entity);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Elimina um Registo de Prazo da Base de Dados.
        /// </summary>
        /// <param name="entity">Registo de Prazo</param>
        /// <returns>O 0 caso tenha sucesso ou 1 caso contrario</returns>
        public static int DeliveryItemDelete (DeliveryItemBE entity)
        {
            try
            {
                CurrentDatabase.DeliveryItemDelete (entity);
                return 0;
            }
            catch (DbException err)
            {
                Utils.Log.Write (err);
                return (9000 + (System.Convert.ToInt32 (err.ErrorCode)));
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return 1;
            }
        }

        /// <summary>
        /// Obtem um Registo de Prazo de acordo com o ID passado como
        /// argumento.
        /// </summary>
        /// <param name="entityId">ID do Prazo</param>
        /// <returns>Registo de Prazo</returns>
        public static DeliveryItemBE DeliveryItemSelect (string entityId)
        {
            try
            {
                // The id is a string. A failure is logged and becomes null.
                return CurrentDatabase.DeliveryItemSelect (entityId);
            }
            catch (Exception err)
            {
                Utils.Log.Write (err);
                return null;
            }
        }

        #endregion
    }
}
