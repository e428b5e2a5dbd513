/*
 * Writes rows into the CheckingAccountCustomers table and computes the next internal number for a
 * new movement, both through the shared Database object. Each public method opens the connection
 * itself and closes it before returning, so callers do not manage it. A caller that needs a fresh
 * InternalNumber calls SelectMovementInternalNumber first and puts the result into the entity it
 * then passes to InsertMinimumConsumption.
 */
using System;
using System.Globalization;

namespace DiscoCardVerification
{
    public class CheckingAccountCustomersController
    {
        #region Attributes

        /// <summary>
        /// Database wrapper given by the constructor; each method opens and closes its connection
        /// around a single command.
        /// </summary>
        private Database database;

        #endregion

        #region Constructor

        public CheckingAccountCustomersController(Database database)
        {
            this.database = database;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds the insert as one statement. Text fields are passed as parameters (null as an
        /// empty text), dates use a fixed yyyy-MM-dd HH:mm:ss form, whole numbers use their default
        /// ToString and the two decimals the invariant culture. Returns the row count from
        /// ExecuteCommand.
        /// </summary>
        public int InsertMinimumConsumption(CheckingAccountCustomersBE cheackingAccountCustomerBE)
        {
            // Values that are not parameters become part of the SQL text. A Total of 1234.5 is
            // written as 1234.5 even where the machine culture would give 1234,5, which would
            // otherwise split into two values in the list.
            string sqlInsertCheckinAccountCustomer = @"Insert into CheckingAccountCustomers(
                             CustomerKeyId, 
                             CustomerName, 
                             RegisterDate, 
                             ExpirationDate, 
                             SerieId, 
                             DocNumber, 
                             InternalNumber, 
                             Description, 
                             Total, 
                             Type, 
                             CurrencyId, 
                             DocumentTypeId, 
                             CurrencyRate, 
                             SyncStamp
                            )
                        values(
                             @p_customerKeyId, 
                             @p_customerName, 
                             '" + cheackingAccountCustomerBE.RegisterDate.ToString("yyyy-MM-dd HH:mm:ss") + @"', 
                             '" + cheackingAccountCustomerBE.ExpirationDate.ToString("yyyy-MM-dd HH:mm:ss") + @"', 
                             " + cheackingAccountCustomerBE.SerieId.ToString() + @", 
                             " + cheackingAccountCustomerBE.DocNumber.ToString() + @", 
                             " + cheackingAccountCustomerBE.InternalNumber.ToString() + @", 
                             @p_description, 
                             " + cheackingAccountCustomerBE.Total.ToString(CultureInfo.InvariantCulture) + @", 
                             @p_type, 
                             " + cheackingAccountCustomerBE.CurrencyId.ToString() + @", 
                             " + cheackingAccountCustomerBE.DocumentTypeId.ToString() + @", 
                             " + cheackingAccountCustomerBE.CurrencyRate.ToString(CultureInfo.InvariantCulture) + @", 
                             '" + cheackingAccountCustomerBE.SyncStamp.ToString("yyyy-MM-dd HH:mm:ss") + @"');";
            this.database.OpenConnection();
            int result = this.database.ExecuteCommand(sqlInsertCheckinAccountCustomer,
                this.database.CreateParameter("@p_customerKeyId", cheackingAccountCustomerBE.CustomerKeyId ?? string.Empty),
                this.database.CreateParameter("@p_customerName", cheackingAccountCustomerBE.CustomerName ?? string.Empty),
                this.database.CreateParameter("@p_description", cheackingAccountCustomerBE.Description ?? string.Empty),
                this.database.CreateParameter("@p_type", cheackingAccountCustomerBE.Type ?? string.Empty));
            this.database.CloseConnection();

            return result;
        }

        /// <summary>
        /// Returns the largest InternalNumber in the table plus one, for example 42 when the
        /// maximum is 41. On an empty table ifnull turns the missing maximum into 0, so the result
        /// is 1. Returns -1 when no table or no row comes back.
        /// </summary>
        public int SelectMovementInternalNumber()
        {
            int result = -1;
            string sqlSelectInternalNumber = "select ifnull(max(internalnumber), 0) + 1 as internalnumber from checkingaccountcustomers;";

            this.database.OpenConnection();
            System.Data.DataTable table = this.database.GetDataTable(sqlSelectInternalNumber);
            this.database.CloseConnection();

            if (table != null && table.Rows.Count > 0)
            {
                // Reads the first column of the last row; if that text does not parse as an int,
                // TryParse leaves result at 0.
                int.TryParse(table.Rows[table.Rows.Count - 1][0].ToString(), out result);
            }
            else
            {
                result = -1;
            }

            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Doubles each single quote, so it's becomes it''s; a null value becomes an empty string
        /// through Convert.ToString.
        /// </summary>
        private static string EscapeText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        #endregion
    }
}
