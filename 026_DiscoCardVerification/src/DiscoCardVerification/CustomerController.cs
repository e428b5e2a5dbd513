/*
 * Looks up one customer in the entities table by card number and maps the row to a CustomerBE, or
 * returns null when nothing matches.
 */
using System;

namespace DiscoCardVerification
{
    public class CustomerController
    {
        private Database database;

        public CustomerController(Database database)
        {
            this.database = database;
        }

        public CustomerBE SelectCustomer(int cardNumber, bool searchByCustomerCard = false)
        {
            this.database.OpenConnection();
            string selectEntity = "select keyid,name,customercardexpirationdate,balance,picturepath from entities where <<FIELD>> = " + cardNumber.ToString();
            // The <<FIELD>> placeholder picks the column: CustomerCard when searchByCustomerCard
            // is true, otherwise CustomerCardNumber. For card 1050 the default query ends in
            // CustomerCardNumber = 1050.
            if (searchByCustomerCard)
            {
                selectEntity = selectEntity.Replace("<<FIELD>>", "CustomerCard");
            }
            else
            {
                selectEntity = selectEntity.Replace("<<FIELD>>", "CustomerCardNumber");
            }
            System.Data.DataTable table = this.database.GetDataTable(selectEntity);
            CustomerBE customer;

            if (table != null && table.Rows.Count > 0)
            {
                // When several rows match, the last one is used; the date and the balance are
                // parsed from text with the current culture.
                int i = table.Rows.Count - 1;
                customer = new CustomerBE();
                customer.KeyId = table.Rows[i][0].ToString();
                customer.Name = table.Rows[i][1].ToString();
                customer.CustomerCardExpirationDate = Convert.ToDateTime(table.Rows[i][2].ToString());
                customer.Balance = Convert.ToDecimal(table.Rows[i][3].ToString());
                customer.PicturePath = table.Rows[i][4].ToString();
            }
            else
            {
                customer = null;
            }

            this.database.CloseConnection();
            return customer;
        }
    }
}
