/*
 * Copies the address rows that GetAllAddress returns for a party into EntityAddress records linked
 * to the given entity key. Each record is saved only when the provider's Exists check returns -1.
 * A pending cancel stops the loop between rows, and errors from checking or saving one address are
 * swallowed.
 */
using System;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;


namespace GardeRel.Data
{
    public partial class SageProvider
    {
        private void InsertEntityAddress(string partyId, string entityKeyId)
        {
            try
            {
                DataTable dt = GetAllAddress(partyId);

                // A null table inserts nothing and returns normally.
                if (dt != null)
                {                    
                    EntityAddress ea;
                    EntityAddressProvider eap = new EntityAddressProvider(_currentDb);
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        if (_cancelPending) 
                            break;
                        
                        DataRow dr = dt.Rows[i];

                        ea = new EntityAddress();
                        ea.EntityKeyId = entityKeyId;
                        // A non-numeric AddressID or AddressTypeCode throws here, reaches the
                        // outer catch and aborts the remaining rows.
                        ea.Id = Convert.ToInt32(dr["AddressID"].ToString());
                        ea.AddressLine1 = dr["AddressLine1"].ToString();
                        ea.AddressLine2 = dr["AddressLine2"].ToString();
                        ea.Country = RalnoRa.Utils.Localization.ConvertToISOAplha2(dr["CountryID"].ToString());
                        // The postal code field holds the code and the city separated by spaces:
                        // "1234-567 Town" gives PostalCode "1234-567" and City "Town". Only the
                        // second token becomes the city.
                        string[] postcode = dr["Postalcode"].ToString().Split(' ');    
                        if (postcode.Length > 0)
                            ea.PostalCode = postcode[0].Trim();
                        else
                            ea.PostalCode = "0000-000";
                        if (postcode.Length > 1)
                            ea.City = postcode[1];
                        ea.AddressType = Convert.ToInt32(dr["AddressTypeCode"].ToString());

                        try
                        {
                            int exists = eap.Exists(ea);
                            // Any value other than -1 leaves the address unsaved.
                            if (exists == -1)
                            {
                                eap.Save(ea, true);
                            }
                        }
                        catch (Exception){}
                    }
                }    

            }
            catch(Exception e1)
            {
                RalnoRa.Utils.Log.Write(e1);
                throw e1;                 
            }

        }
    }
}
