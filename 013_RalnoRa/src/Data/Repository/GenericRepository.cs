/*
 * Implements entity CRUD in both sync and async form by calling Dapper.Contrib extension methods
 * on the connection that the ISqlDA hands out. Every method ends with the same close check before
 * it returns. Derived repositories pass their ISqlDA to the protected constructor. They reach it
 * through InternalSqlDA for their own SQL.
 */
using Dapper.Contrib.Extensions;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace RalnoRa.Data.Repository
{
    /// <summary>
    /// Dapper.Contrib CRUD over the data access object. After each call the connection is closed
    /// unless a transaction is active, so work inside a transaction keeps sharing one open
    /// connection, or it is SQLite's, the program's one connection.
    /// </summary>
    public abstract class GenericRepository<TEntity, TPrimaryKey> :
        IEntityProvider<TEntity, TPrimaryKey>,
        IRepository<TEntity, TPrimaryKey>
        where TEntity : class
    {
        protected GenericRepository(ISqlDA da)
        {
            InternalSqlDA = da;
        }

        /// <summary>
        /// Set once in the constructor. Derived repositories in this assembly use it to run raw
        /// queries on the same data access object.
        /// </summary>
        internal ISqlDA InternalSqlDA { get; }

        public async Task<bool> CreateAsync(TEntity entity)
        {
            // Dapper.Contrib's insert result, the generated key, is discarded, so this method
            // reports true whenever the insert does not throw.
            await InternalSqlDA.CurrentConnection().InsertAsync(entity);
            if (!InternalSqlDA.HasActiveTransactions() && InternalSqlDA.DatabaseType != DatabaseType.SQLite)
                InternalSqlDA.Close();
            return true;
        }

        public async Task<bool> DeleteAsync(TEntity entity)
        {
            // True when Dapper.Contrib removed a row matching the entity's key.
            var result = await InternalSqlDA.CurrentConnection().DeleteAsync(entity);
            if (!InternalSqlDA.HasActiveTransactions() && InternalSqlDA.DatabaseType != DatabaseType.SQLite)
                InternalSqlDA.Close();
            return result;
        }

        public async Task<IQueryable<TEntity>> FindAllAsync()
        {
            var result = await InternalSqlDA.CurrentConnection().GetAllAsync<TEntity>();
            if (!InternalSqlDA.HasActiveTransactions() && InternalSqlDA.DatabaseType != DatabaseType.SQLite)
                InternalSqlDA.Close();
            // Every row is loaded into memory first. AsQueryable only wraps that result, so any
            // later filtering happens in memory, not in SQL.
            return result.AsQueryable();
        }

        public async Task<TEntity> FindByIdAsync(TPrimaryKey id)
        {
            // Dapper.Contrib yields null when no row has this key, and the null is passed straight
            // back.
            var result = await InternalSqlDA.CurrentConnection().GetAsync<TEntity>(id);
            if (!InternalSqlDA.HasActiveTransactions() && InternalSqlDA.DatabaseType != DatabaseType.SQLite)
                InternalSqlDA.Close();
            return result;
        }

        public async Task<bool> UpdateAsync(TEntity entity)
        {
            // False when no row matched the entity's key, so nothing was updated.
            var result = await InternalSqlDA.CurrentConnection().UpdateAsync(entity);
            if (!InternalSqlDA.HasActiveTransactions() && InternalSqlDA.DatabaseType != DatabaseType.SQLite)
                InternalSqlDA.Close();
            return result;
        }

        public TEntity Get(TPrimaryKey primaryKey)
        {
            var result = InternalSqlDA.CurrentConnection().Get<TEntity>(primaryKey);
            if (!InternalSqlDA.HasActiveTransactions() && InternalSqlDA.DatabaseType != DatabaseType.SQLite)
                InternalSqlDA.Close();
            return result;
        }

        public  List<TEntity> GetAll()
        {
            // Reads the whole table with no filter.
            var result = InternalSqlDA.CurrentConnection().GetAll<TEntity>();
            if (!InternalSqlDA.HasActiveTransactions() && InternalSqlDA.DatabaseType != DatabaseType.SQLite)
                InternalSqlDA.Close();

            return result.ToList();
        }
        public bool Delete(TEntity entity)
        {
            var result = InternalSqlDA.CurrentConnection().Delete(entity);
            if (!InternalSqlDA.HasActiveTransactions() && InternalSqlDA.DatabaseType != DatabaseType.SQLite)
                InternalSqlDA.Close();
            return result;
        }

        /// <summary>
        /// isNew alone chooses insert over update. The key is never checked against existing rows,
        /// so the caller must know which case applies.
        /// </summary>
        public bool Save(TEntity entity, bool isNew)
        {
            if (isNew)
            {
                // As in CreateAsync, the generated key is not returned and the result is always
                // true.
                InternalSqlDA.CurrentConnection().Insert(entity);
                if (!InternalSqlDA.HasActiveTransactions() && InternalSqlDA.DatabaseType != DatabaseType.SQLite)
                    InternalSqlDA.Close();
                return true;
            }
            else
            {
                var result = InternalSqlDA.CurrentConnection().Update(entity);
                if (!InternalSqlDA.HasActiveTransactions() && InternalSqlDA.DatabaseType != DatabaseType.SQLite)
                    InternalSqlDA.Close();
                return result;
            }
        }
    }
}
