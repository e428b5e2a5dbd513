/*
 * Sets SystemArchive from 1 to 0 on every DigitalArchive row whose HashTag contains woocommerce
 * anywhere, using the same SQL on MySQL and SQLite. Rows already at 0 are not touched, and any
 * error is logged with its details and rethrown.
 */
using RalnoRa.Utils;

namespace RalnoRa.Data.UpdateScript
{
    internal class UpdateScript439 : IUpdateScript
    {
        public int Version => 439;
        
        public void ExecuteMySQL(MySqlDA mySqlDA)
        {
            UpdateWooCommerceImagesSystemArchive(mySqlDA);
        }
        
        public void ExecuteSQLite(SqliteDA sqliteDA)
        {
            UpdateWooCommerceImagesSystemArchive(sqliteDA);
        }
        
        private static void UpdateWooCommerceImagesSystemArchive(ISqlDA database)
        {
            try
            {
                string sql = @"
                UPDATE DigitalArchive
                SET SystemArchive = 0
                WHERE HashTag LIKE '%woocommerce%'
                  AND SystemArchive = 1;
                ";

                database.ExecuteCommand(sql);
            }
            catch (System.Exception e)
            {
                Log.Write($"Unexpected error updating SystemArchive for WooCommerce images: {e}.");
                throw;
            }
        }
    }
}
