/*
 * Changes EmailConfigurationUsage.Layout to LONGTEXT on both databases, each inside a transaction
 * that rolls back and rethrows on failure. MySQL does it with a single MODIFY COLUMN. SQLite gets
 * a new table with the wanted layout, every row is copied across, the old table is dropped, and
 * the new one is renamed into place.
 */
using MySqlConnector;
using System;

namespace RalnoRa.Data.UpdateScript
{
    /// <summary>
    /// Modifica coluna Layout da tabela EmailConfigurationUsage para verificar bug. Colocando como LONGTEXT invés de VARCHAR(255)
    /// </summary>
    class UpdateScript418 : IUpdateScript
    {
        public int Version => 418;

        public void ExecuteMySQL(MySqlDA mySqlDA)
        {
            ChangeColumnTypeInMysql(mySqlDA);
        }

        public void ExecuteSQLite(SqliteDA sqliteDA)
        {
            ChangeColumnTypeInSQLite(sqliteDA);
        }

        /// <summary>
        /// MODIFY COLUMN restates the whole column definition, so any NOT NULL, default or comment
        /// on Layout that is not repeated here is dropped.
        /// </summary>
        public void ChangeColumnTypeInMysql(ISqlDA context)
        {
            try
            {
                context.StartTransaction();

                context.ExecuteCommand("ALTER TABLE `EmailConfigurationUsage` MODIFY COLUMN `Layout` LONGTEXT;");

                context.CommitTransaction();

            }
            catch
            {
                context.RollbackTransaction();
                throw;
            }
        }

        private void ChangeColumnTypeInSQLite(ISqlDA context)
        {
            try
            {
                context.StartTransaction();

                //SQLite não suporta modificar column type, por isso tem que reescrever a tabela inteira  
                context.ExecuteCommand(@"
                CREATE TABLE EmailConfigurationUsage_New (
                        EntityTypeId 				INT 		 NOT NULL,
 	                    EntityId 					VARCHAR(50)	 NOT NULL,	 
 	                    FunctionId 					INT 		 NOT NULL,	
 	                    EmailConfigurationId 		VARCHAR(36)	 NOT NULL,		
 	                    Layout						LONGTEXT     DEFAULT NULL,	
                        Recipients					VARCHAR(255) DEFAULT NULL,	
 	                    PRIMARY KEY (EntityTypeId, EntityId, FunctionId)
                );
            ");

                // Columns are named on both sides, so the copy does not depend on the column order
                // of the old table.
                context.ExecuteCommand(@"
                INSERT INTO EmailConfigurationUsage_New (EntityTypeId, EntityId, FunctionId, EmailConfigurationId, Layout,Recipients)
                SELECT EntityTypeId, EntityId, FunctionId, EmailConfigurationId, Layout,Recipients FROM EmailConfigurationUsage;
            ");

                // The drop must come after the copy and before the rename, since otherwise the
                // target name would still be taken.
                context.ExecuteCommand("DROP TABLE EmailConfigurationUsage;");
                context.ExecuteCommand("ALTER TABLE EmailConfigurationUsage_New RENAME TO EmailConfigurationUsage;");

                context.CommitTransaction();
            }
            catch
            {
                context.RollbackTransaction();
                throw;
            }
        }
    }
}
