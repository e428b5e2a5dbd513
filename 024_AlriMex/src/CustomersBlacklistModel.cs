/*
 * Contract for listing blacklisted customers, either through a cache or directly, and for banning
 * or unbanning one customer.
 */
using System.Collections.Generic;
using AlriMex;

namespace AlriMex {
    public interface CustomersBlacklistModel
    {
        List<CustomerBlacklistBE> GetCache();
        List<CustomerBlacklistBE> GetAllBlacklistedCustomers(bool viaCache);
        void BanCustomer(CustomerBlacklistBE customerBanned);
        void UnBanCustomer(CustomerBlacklistBE customerBanned);
    }
}
