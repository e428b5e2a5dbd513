using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Métodos estáticos para acesso ao banco de dados. Essa classe chama os médotos da instância do banco de dados
    /// guardada em CurrentDatabase.    
    /// </summary>
    public static partial class Db
    {
        /// <summary>
        /// Retorna a lista de items de uma entrega
        /// </summary>
        /// <returns>Lista de items</returns>
        public static List<DeliveryItemBE> DeliveryItemSelectAll(string strSelect, string strWhere)
        {
            try
            {
                // On any exception the caller gets null, not an empty list, so callers must test
                // for null before iterating; an empty result from the database and a failed query
                // are told apart only this way.
                return CurrentDatabase.DeliveryItemSelectAll(strSelect, strWhere);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Insere um status de uma entrega
        /// </summary>
        /// <param name="entity">entidade a ser inserido no banco</param>
        /// <returns>0 for successfull</returns>
        public static int DeliveryStatusInsert(DeliveryStatusBE entity, DbUniversal _currentDb = null)
        {
            try
            {
                // The call has no return value to check; success is reported solely by reaching
                // the next line without an exception, so any failure the database layer swallows
                // still returns 0 here.
                CurrentDatabase.DeliveryStatusInsert(entity, _currentDb);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                // DbException.ErrorCode is an HRESULT-style int, often negative, so the 9000
                // offset is not a separate range: a code of -2146232060 gives -2146223060, and a
                // code of -8999 would give 1, colliding with the generic-failure value. Callers
                // can only rely on 0 meaning success.
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                // Catch order matters: DbException derives from Exception, so this generic handler
                // must stay after it or the 9000-based codes are never produced.
                Log.Write(e);
                // 1 marks a non-database failure, such as a null entity or a missing
                // CurrentDatabase instance, as opposed to the 9000-based database codes.
                return 1;
            }
        }

        /// <summary>
        /// Atualiza um status da entrega
        /// </summary>
        /// <param name="entity">entidade a ser alterado (atualizado) no banco</param>
        /// <returns>0 for successfull</returns>
        public static int DeliveryStatusUpdate(DeliveryStatusBE entity, DbUniversal _currentDb = null)
        {
            try
            {
                // The optional _currentDb is passed through unchanged, so a caller can make this
                // update on a connection it already holds, for example inside its own transaction;
                // null leaves the choice to CurrentDatabase.
                CurrentDatabase.DeliveryStatusUpdate(entity, _currentDb);
                return 0; 
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Deleta um status na entrega
        /// </summary>
        /// <param name="entity">a ser deletado na tabela.</param>
        /// <returns>0 for successfull</returns>
        public static int DeliveryStatusDelete(DeliveryStatusBE entity)
        {
            try
            {
                CurrentDatabase.DeliveryStatusDelete(entity);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Busca um status em específico
        /// </summary>
        /// <param name="entityId">Id do status</param>
        /// <returns>status especificado</returns>
        public static DeliveryStatusBE DeliveryStatusSelect(int entityId)
        {
            try
            {
                return CurrentDatabase.DeliveryStatusSelect(entityId);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Retorna todos os status do banco.
        /// </summary>
        /// <param name="strWhere">Once condition of SQL Where statement</param>
        /// <param name="strOrder">SQL order directive</param>
        /// <returns>Lista de status</returns>
        public static List<DeliveryStatusBE> DeliveryStatusSelectAll(string strWhere, string strOrder, DbUniversal _currentDb = null)
        {
            try
            {
                // strWhere and strOrder are handed to the database layer as SQL fragments, so
                // callers must build them with valid syntax for the active database.
                return CurrentDatabase.DeliveryStatusSelectAll(strWhere, strOrder, _currentDb);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }



        /// <summary>
        /// Insere uma região de uma entrega
        /// </summary>
        /// <param name="entity">entidade a ser inserido no banco</param>
        /// <returns>0 for successfull</returns>
        public static int DeliveryRegionInsert(DeliveryRegionBE entity)
        {
            try
            {
                CurrentDatabase.DeliveryRegionInsert(entity);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Atualiza uma região da entrega
        /// </summary>
        /// <param name="entity">entidade a ser alterado (atualizado) no banco</param>
        /// <returns>0 for successfull</returns>
        public static int DeliveryRegionUpdate(DeliveryRegionBE entity)
        {
            try
            {
                CurrentDatabase.DeliveryRegionUpdate(entity);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Deleta uma região na entrega
        /// </summary>
        /// <param name="entity">a ser deletado na tabela.</param>
        /// <returns>0 for successfull</returns>
        public static int DeliveryRegionDelete(DeliveryRegionBE entity)
        {
            try
            {
                CurrentDatabase.DeliveryRegionDelete(entity);
                return 0;
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 9000 + Convert.ToInt32(e.ErrorCode);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 1;
            }
        }

        /// <summary>
        /// Busca uma região em específico
        /// </summary>
        /// <param name="entityId">Id da região</param>
        /// <returns>região especificado</returns>
        public static DeliveryRegionBE DeliveryRegionSelect(int entityId)
        {
            try
            {
                return CurrentDatabase.DeliveryRegionSelect(entityId);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Retorna todas as regiões do banco.
        /// </summary>        
        /// <returns>Lista de regiões</returns>
        public static List< DeliveryRegionBE> DeliveryRegionSelectAll()
        {
            try
            {
                // The call takes no filter, so the whole region table is loaded on every call.
                return CurrentDatabase.DeliveryRegionSelectAll();
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }


        /// <summary>
        /// Insere uma pessoa do blacklist na base de dados
        /// </summary>
        /// <param name="entity">a pessoa a ser inserida</param>
        /// <returns>0 for successfull</returns>
        public static int DeliveryBlackListInsert(DeliveryBlackListBE entity)
        {
            try
            { CurrentDatabase.DeliveryBlackListInsert(entity); return 0; }
            catch (System.Data.Common.DbException e) { Log.Write(e); return 9000 + Convert.ToInt32(e.ErrorCode); }
            catch (Exception e) { Log.Write(e); return 1; }
        }

        /// <summary>
        /// Atualiza os dados de uma pessoa do blacklist
        /// </summary>
        /// <param name="entity">a pessoa a ser atualizada na base de dados</param>
        /// <returns>0 for successfull</returns>
        public static int DeliveryBlackListUpdate(DeliveryBlackListBE entity)
        {
            try
            { CurrentDatabase.DeliveryBlackListUpdate(entity); return 0; }
            catch (System.Data.Common.DbException e) { Log.Write(e); return 9000 + Convert.ToInt32(e.ErrorCode); }
            catch (Exception e) { Log.Write(e); return 1; }
        }

        /// <summary>
        /// Deleta uma pessoa do blacklist da base de dados
        /// </summary>
        /// <param name="entity">a pessoa a ser deletada da base de dados</param>     
        /// <returns>0 for successfull</returns>
        public static int DeliveryBlackListDelete(DeliveryBlackListBE entity)
        {
            try
            { CurrentDatabase.DeliveryBlackListDelete(entity); return 0; }
            catch (System.Data.Common.DbException e) { Log.Write(e); return 9000 + Convert.ToInt32(e.ErrorCode); }
            catch (Exception e) { Log.Write(e); return 1; }
        }

        /// <summary>
        /// Get all datas from blacklist table by phone number.
        /// </summary>
        /// <param name="phoneNumber">the phone to be retrieved.</param>
        /// <returns>List of retrieved people.</returns>
        public static List<DeliveryBlackListBE> DeliveryBlackListSelectAll(string phoneNumber)
        {
            // phoneNumber is passed through as given; any trimming or formatting must be done by
            // the caller so that it matches the stored numbers.
            try { return CurrentDatabase.DeliveryBlackListSelectAll(phoneNumber); }
            catch (Exception e) { Log.Write(e); return null; }
        }



        /// <summary>
        /// Insere uma localização do cliente na base de dados
        /// </summary>
        /// <param name="entity">a localizacao do cliente a ser inserida</param>
        /// <returns>0 for successfull</returns>
        public static int CustomerAddressInsert(CustomerAddressBE entity)
        {
            try
            { CurrentDatabase.CustomerAddressInsert(entity); return 0; }
            catch (System.Data.Common.DbException e) { Log.Write(e); return 9000 + Convert.ToInt32(e.ErrorCode); }
            catch (Exception e) { Log.Write(e); return 1; }
        }

        /// <summary>
        /// Atualiza os dados de uma localizacao do cliente
        /// </summary>
        /// <param name="entity">a localizacao do cliente a ser atualizada na base de dados</param>
        /// <returns>0 for successfull</returns>
        public static int CustomerAddressUpdate(CustomerAddressBE entity)
        {
            try
            { CurrentDatabase.CustomerAddressUpdate(entity); return 0; }
            catch (System.Data.Common.DbException e) { Log.Write(e); return 9000 + Convert.ToInt32(e.ErrorCode); }
            catch (Exception e) { Log.Write(e); return 1; }
        }

        /// <summary>
        /// Deleta uma localizacao do cliente da base de dados
        /// </summary>
        /// <param name="entity">a localizacao do cliente a ser deletada da base de dados</param>     
        /// <returns>0 for successfull</returns>
        public static int CustomerAddressDelete(CustomerAddressBE entity)
        {
            try
            { CurrentDatabase.CustomerAddressDelete(entity); return 0; }
            catch (System.Data.Common.DbException e) { Log.Write(e); return 9000 + Convert.ToInt32(e.ErrorCode); }
            catch (Exception e) { Log.Write(e); return 1; }
        }

        /// <summary>
        /// obtem uma localizacao do cliente da base de dados pelo Id
        /// </summary>
        /// <param name="entityId">o Id da localizacao do cliente a ser retornada</param>
        /// <returns>A localizacao do cliente</returns>
        public static CustomerAddressBE CustomerAddressSelect(int entityId)
        {
            try
            { return CurrentDatabase.CustomerAddressSelect(entityId); }
            catch (Exception e) { Log.Write(e); return null; }
        }

        /// <summary>
        /// obtem todas as localizacaos dos clientes da base de dados
        /// </summary>
        /// <returns>A lista de localizacaos de clientes</returns>
        public static List<CustomerAddressBE> CustomerAddressSelectAll(string WHERE)
        {
            // WHERE is a raw condition fragment forwarded to the database layer, with the same
            // null-on-failure rule as the other entity lists.
            try { return CurrentDatabase.CustomerAddressSelectAll(WHERE);}
            catch (Exception e) { Log.Write(e); return null; }
        }


        /// <summary>
        /// Busca um endereço pelo CEP na tabela de CEPs
        /// </summary>
        /// <param name="CEP"> o CEP que vai ser buscado</param>
        /// <returns>O resultado da busca, 0 em caso de erro</returns>
        public static int FindByCep(int CEP, ref string tipo, ref string logradouro, ref string bairro, ref string cidade)
        {
            // The ref outputs keep whatever values the caller passed in if the lookup throws
            // before assigning them, so after a 0 result they must not be read as a found address.
            try { return CurrentDatabase.FindByCep(CEP, ref tipo, ref logradouro, ref bairro, ref cidade); }
            catch (Exception e) { Log.Write(e); return 0; }
        }



        /// <summary>
        /// Insere uma configuração do sistema de entrega
        /// </summary>
        /// <param name="entity">a configuração do sistema de entrega a ser inserida</param>
        /// <returns>0 for successfull</returns>
        public static int DeliveryConfigInsert(DeliveryConfigBE entity)
        {
            try
            { CurrentDatabase.DeliveryConfigInsert(entity); return 0; }
            catch (System.Data.Common.DbException e) { Log.Write(e); return 9000 + Convert.ToInt32(e.ErrorCode); }
            catch (Exception e) { Log.Write(e); return 1; }
        }

        /// <summary>
        /// Atualiza os dados configurações do sistema de entrega
        /// </summary>
        /// <param name="entity">as configurações a serem atualizada </param>
        /// <returns>0 for successfull</returns>
        public static int DeliveryConfigUpdate(DeliveryConfigBE entity)
        {
            try
            { CurrentDatabase.DeliveryConfigUpdate(entity); return 0; }
            catch (System.Data.Common.DbException e) { Log.Write(e); return 9000 + Convert.ToInt32(e.ErrorCode); }
            catch (Exception e) { Log.Write(e); return 1; }
        }

        /// <summary>
        /// Obtem as configurações do sistema de entrega do banco de dados
        /// </summary>       
        /// <returns>Retorns as configurações do sistema de entrega</returns>
        public static DeliveryConfigBE DeliveryConfigSelect(int entityId)
        {
            // entityId selects which configuration row to load; null means either no row or a
            // failure, since both reach the caller the same way.
            try
            { return CurrentDatabase.DeliveryConfigSelect(entityId); }
            catch (Exception e) { Log.Write(e); return null; }
        }

        /// <summary>
        /// Unlike the entity selects above, this returns an empty list on failure, never null, so
        /// callers can iterate without a null check but cannot tell an error from no matching
        /// taxes.
        /// </summary>
        public static List<FiscalTaxesBrazilBE> FiscalTaxesBrazilSelect(string strWhere)
        {
            try
            {
                return CurrentDatabase.FiscalTaxesBrazilSelect(strWhere);
            }
            catch (System.Data.Common.DbException e)
            {
                // Both handlers act the same; the separate DbException branch only keeps the shape
                // shared with the insert and update wrappers.
                Log.Write(e);
                return new List<FiscalTaxesBrazilBE>();
            }
            catch (Exception e)
            {
                Log.Write(e);
                return new List<FiscalTaxesBrazilBE>();
            }
        }

        /// <summary>
        /// Retorna o primeiro registro na seguinte ordem de prioridade:(Exato do item -> Exato da categoria do item -> Genérico)
        /// </summary>
        /// <param name="position">Prioridade das condições da cláusula WHERE</param>
        /// <param name="whereCriteria">coluna na qual será utilizada como condição para prioridade da busca dos impostos</param>
        /// <returns>Primeiro registro da seguinte ordem de prioridade: (Exato do item -> Exato da categoria do item -> Genérico)</returns>
        public static FiscalTaxesBrazilBE FiscalTaxesBrazilGet(int position, string whereCriteria)
        {
            try
            {
                // position picks which priority level to return (exact item, exact item category,
                // or generic) and whereCriteria names the column used for that level; both are
                // interpreted by the database layer.
                return CurrentDatabase.FiscalTaxesBrazilGet(position, whereCriteria);
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                // On failure this returns a default FiscalTaxesBrazilBE instead of null, so
                // callers get an object whose fields hold their defaults and must not assume the
                // values came from the database.
                return new FiscalTaxesBrazilBE();
            }
            catch (Exception e)
            {
                Log.Write(e);
                return new FiscalTaxesBrazilBE();
            }
        }

        /// <summary>
        /// Insere dados fiscais de uma venda
        /// </summary>
        /// <param name="entity">entidade a ser inserida na tabela</param>
        /// <returns>Resultado da operação, 0 em caso de erro</returns>
        public static int InsertOrUpdateSalesSat(SalesSatBE entity)
        {
            try
            {
                // The value from the database layer is passed back as is; 0 is also what both
                // error paths return, so a 0 from the database itself cannot be told apart from a
                // failure.
                return CurrentDatabase.InsertOrUpdateSalesSat(entity);
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return 0;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return 0;
            }
        }

        /// <summary>
        /// Like FiscalTaxesBrazilSelect, this returns an empty list on any failure rather than
        /// null.
        /// </summary>
        public static List<SalesSatBE> SelectListSalesSat(string strWhere)
        {
            try
            {
                return CurrentDatabase.SelectListSalesSat(strWhere);
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return new List<SalesSatBE>();
            }
            catch (Exception e)
            {
                Log.Write(e);
                return new List<SalesSatBE>();
            }
        }

        /// <summary>
        /// Recupera a lista de colunas de uma tabela
        /// </summary>
        /// <param name="tableName">Nome da tabela que se deseja recuperar as colunas</param>
        /// <returns>List of columns</returns>
        public static List<string> GetTableColumns(string tableName)
        {
            try
            {
                // An empty list here can mean either a table with no columns found or a failed
                // query; callers that compare columns before writing should treat empty as
                // unknown.
                return CurrentDatabase.GetTableColumns(tableName);
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Write(e);
                return new List<string>();
            }
            catch (Exception e)
            {
                Log.Write(e);
                return new List<string>();
            }
        }
    }
}
