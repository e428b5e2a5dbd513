/*
 * Builds and runs read-only SQL queries that pull customers, suppliers, other contacts, bank
 * accounts, open ledger balances, warehouses and stock figures out of the source database,
 * returning each result as a DataTable. Most methods branch on the configured connection type: one
 * branch holds MySQL syntax and the other holds Jet/Access-style syntax (bracketed joins, Switch,
 * True, #date# literals). Each finished query text then goes to the shared GetDataTable helper.
 * Settings read from the shared _config decide whether inactive parties are included and from
 * which sync day other contacts are taken. GetAllUsers alone opens its own SQL Server connection
 * to a named company database instead of going through GetDataTable.
 */
namespace GardeRel.Data {
    using MySql.Data.MySqlClient;
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.OleDb;
    using System.Globalization;
    using RalnoRa.Entities;
    using RalnoRa.Utils;
    using GardeRel.Entities;

    public partial class SageProvider {
        /// <summary>
        /// Returns every customer with its address and locality name. The address filter keeps rows
        /// whose address id is 0. Because both joins are LEFT joins, it also keeps customers that
        /// have no address row at all, where addressid comes back null.
        /// </summary>
        private DataTable GetAllCustomers() {
            String query = String.Empty;
            // Both branches select the same columns in the same order, so a caller can read either
            // result by column name. They differ only in join bracketing and in how the active
            // flag is compared.
            if (_config.ExtConnection.ConnType == ExtConnType.MySQL) {
                query = @"SELECT Customer.PartyID, 
                            CustomerID, 
                            CreateDate, 
                            OrganizationName, 
                            FederalTaxID, 
                            Telephone1, 
                            Telephone2, 
                            Telephone3, 
                            Telephone4, 
                            MobileTelephone1, 
                            MobileTelephone2, 
                            Fax, 
                            WebAddress, 
                            EmailAddress, 
                            PriceLineID, 
                            PartyAddress.CountryId, 
                            AddressLine1, 
                            AddressLine2, 
                            PartyAddress.PostalCode, 
                            PaymentID, 
                            SalesmanID, 
                            CustomerPicturePath, 
                            Locality.LocalityName, 
                            PersonalIDNumber, 
                            LimitType, 
                            LimitPurchaseDays, 
                            LimitPurchaseValue, 
                            DirectDiscount, 
                            GlobalDiscount,
                            Comments,
                            AplyRetentionTax, 
                            RetentionTax, 
                            CardID, 
                            ActiveParty, 
                            Locked, 
                            TaxablePersonType
                         FROM CUSTOMER LEFT JOIN PartyAddress AS PartyAddress ON Customer.PartyID = PartyAddress.PartyID 
                            LEFT JOIN LocalityCodes AS Locality ON PartyAddress.LocalityID = Locality.LocalityID AND PartyAddress.ProvinceID = Locality.ProvinceID 
                         <<WHERE>>";

                // The <<WHERE>> placeholder is replaced with the final condition. With
                // ImportInactiveClients set, only the address filter applies; otherwise
                // ActiveParty must also equal 1.
                if (_config.ImportInactiveClients)
                    query = query.Replace("<<WHERE>>", "WHERE (PartyAddress.addressid = 0 or PartyAddress.addressid is null)");
                else
                    query = query.Replace("<<WHERE>>", "WHERE (PartyAddress.addressid = 0 or PartyAddress.addressid is null) AND ActiveParty = 1");
            } else {
                // Jet-style SQL needs the first join wrapped in parentheses when a second join
                // follows it, hence FROM(CUSTOMER LEFT JOIN ...).
                query = @"SELECT Customer.PartyID, 
                                CustomerID, 
                                CreateDate,
                                OrganizationName, 
                                FederalTaxID, 
                                Telephone1, 
                                Telephone2, 
                                Telephone3, 
                                Telephone4, 
                                MobileTelephone1, 
                                MobileTelephone2, 
                                Fax, 
                                WebAddress,
                                EmailAddress, 
                                PriceLineID, 
                                PartyAddress.CountryId, 
                                AddressLine1, 
                                AddressLine2,
                                PartyAddress.PostalCode, 
                                PaymentID, 
                                SalesmanID, 
                                CustomerPicturePath, 
                                Locality.LocalityName, 
                                PersonalIDNumber,
                                LimitType, 
                                LimitPurchaseDays, 
                                LimitPurchaseValue, 
                                DirectDiscount, 
                                GlobalDiscount,
                                Comments,
                                AplyRetentionTax, 
                                RetentionTax, 
                                CardID, 
                                ActiveParty, 
                                Locked, 
                                TaxablePersonType
                           FROM(CUSTOMER LEFT JOIN PartyAddress AS PartyAddress ON Customer.PartyID = PartyAddress.PartyID)
                                LEFT JOIN LocalityCodes AS Locality ON PartyAddress.LocalityID = Locality.LocalityID AND PartyAddress.ProvinceID = Locality.ProvinceID 
                       <<WHERE>>";

                // Same placeholder swap as in the MySQL branch, but the active flag is compared
                // with the boolean literal true instead of 1.
                if (_config.ImportInactiveClients)
                    query = query.Replace("<<WHERE>>", "WHERE (PartyAddress.addressid = 0 or PartyAddress.addressid is null)");
                else
                    query = query.Replace("<<WHERE>>", "WHERE (PartyAddress.addressid = 0 or PartyAddress.addressid is null) AND ActiveParty = true");
            }

            // No parameters are passed because every value the query needs is already part of its
            // text.
            return this.GetDataTable(query, null);
        }

        /// <summary>
        /// Fetches one customer by PartyID with the same columns and joins as GetAllCustomers, but
        /// without the address-id or active filter. A customer with several address rows therefore
        /// comes back as several rows.
        /// </summary>
        private DataTable GetCustomer(String partyId) {
            // Parsing through Int64 and formatting back means only a plain integer reaches the
            // query text. For example, "0042" becomes "42". Non-numeric input such as "12a" throws
            // FormatException, and a null argument throws ArgumentNullException, before any query
            // is built.
            partyId = Int64.Parse(partyId, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            String query = String.Empty;
            // The id is written into the text with String.Format rather than bound as a parameter,
            // which is why the integer round-trip above comes first.
            if (_config.ExtConnection.ConnType == ExtConnType.MySQL) {
                query = String.Format(@"SELECT Customer.PartyID, 
                                              CustomerID, 
                                              CreateDate, 
                                              OrganizationName, 
                                              FederalTaxID, 
                                              Telephone1, 
                                              Telephone2, 
                                              Telephone3, 
                                              Telephone4, 
                                              MobileTelephone1, 
                                              MobileTelephone2, 
                                              Fax, 
                                              WebAddress, 
                                              EmailAddress, 
                                              PriceLineID, 
                                              PartyAddress.CountryId, 
                                              AddressLine1, 
                                              AddressLine2, 
                                              PartyAddress.PostalCode, 
                                              PaymentID, 
                                              SalesmanID, 
                                              CustomerPicturePath, 
                                              Locality.LocalityName, 
                                              PersonalIDNumber, 
                                              LimitType, 
                                              LimitPurchaseDays, 
                                              LimitPurchaseValue, 
                                              DirectDiscount, 
                                              GlobalDiscount,
                                              Comments,
                                              AplyRetentionTax, 
                                              RetentionTax, 
                                              CardID, 
                                              ActiveParty, 
                                              Locked, 
                                              TaxablePersonType
                                           FROM CUSTOMER LEFT JOIN PartyAddress AS PartyAddress ON Customer.PartyID = PartyAddress.PartyID 
                                              LEFT JOIN LocalityCodes AS Locality ON PartyAddress.LocalityID = Locality.LocalityID AND PartyAddress.ProvinceID = Locality.ProvinceID 
                                           WHERE Customer.PartyID = {0} ", partyId);
            } else {
                // Jet-style form of the same single-customer query, with the first join bracketed.
                query = String.Format(@"SELECT Customer.PartyID, 
                                              CustomerID, 
                                              CreateDate, 
                                              OrganizationName, 
                                              FederalTaxID, 
                                              Telephone1, 
                                              Telephone2, 
                                              Telephone3, 
                                              Telephone4, 
                                              MobileTelephone1, 
                                              MobileTelephone2, 
                                              Fax, 
                                              WebAddress, 
                                              EmailAddress, 
                                              PriceLineID, 
                                              PartyAddress.CountryId, 
                                              AddressLine1, 
                                              AddressLine2, 
                                              PartyAddress.PostalCode, 
                                              PaymentID, 
                                              SalesmanID, 
                                              CustomerPicturePath, 
                                              Locality.LocalityName, 
                                              PersonalIDNumber, 
                                              LimitType, 
                                              LimitPurchaseDays, 
                                              LimitPurchaseValue, 
                                              DirectDiscount, 
                                              GlobalDiscount,
                                              Comments,
                                              AplyRetentionTax, 
                                              RetentionTax, 
                                              CardID, 
                                              ActiveParty, 
                                              Locked, 
                                              TaxablePersonType,
                                              ActiveParty
                                           FROM(CUSTOMER LEFT JOIN PartyAddress AS PartyAddress ON Customer.PartyID = PartyAddress.PartyID)
                                                LEFT JOIN LocalityCodes AS Locality ON PartyAddress.LocalityID = Locality.LocalityID AND PartyAddress.ProvinceID = Locality.ProvinceID  
                                           WHERE Customer.PartyID = {0} ", partyId);
            }

            return this.GetDataTable(query, null);
        }

        /// <summary>
        /// Reads every warehouse with its address columns. The text uses no dialect-specific
        /// syntax, so one query serves every connection type.
        /// </summary>
        private DataTable GetAllWarehouses() {
            String query = @"SELECT WarehouseID, Description, AddressLine1, AddressLine2, CountryID, Postalcode FROM Warehouse";
            return this.GetDataTable(query, null);
        }

        /// <summary>
        /// Mirrors GetAllCustomers for suppliers: one join to PartyAddress, the same address-id
        /// 0-or-null rule, and the same ImportInactiveClients switch, which here decides whether
        /// inactive suppliers are read.
        /// </summary>
        private DataTable GetAllSuppliers() {
            String query = String.Empty;
            if (_config.ExtConnection.ConnType == ExtConnType.MySQL) {
                query = @"SELECT Supplier.PartyID, 
                                SupplierID, 
                                OrganizationName, 
                                FederalTaxID, 
                                Telephone1, 
                                Telephone2, 
                                Telephone3, 
                                Telephone4, 
                                MobileTelephone1, 
                                MobileTelephone2, 
                                Fax, 
                                WebAddress, 
                                EmailAddress, 
                                countryId, 
                                AddressLine1, 
                                AddressLine2, 
                                PostalCode, 
                                PaymentID, 
                                AplyRetentionTax, 
                                RetentionTax,
                                Comments,
                                ActiveParty, 
                                Locked, 
                                TaxablePersonType
                           FROM SUPPLIER LEFT JOIN PartyAddress ON Supplier.PartyID = PartyAddress.PartyID 
                           <<WHERE>>";

                // Placeholder replaced as in the customer query, with ActiveParty compared against
                // 1.
                if (_config.ImportInactiveClients)
                    query = query.Replace("<<WHERE>>", "WHERE (PartyAddress.addressid = 0 or PartyAddress.addressid is null)");
                else
                    query = query.Replace("<<WHERE>>", "WHERE (PartyAddress.addressid = 0 or PartyAddress.addressid is null) AND ActiveParty = 1");
            } else {
                // Same text as the MySQL branch; only the active-flag literal chosen below
                // differs.
                query = @"SELECT Supplier.PartyID, 
                                SupplierID, 
                                OrganizationName, 
                                FederalTaxID, 
                                Telephone1, 
                                Telephone2, 
                                Telephone3, 
                                Telephone4, 
                                MobileTelephone1, 
                                MobileTelephone2, 
                                Fax, 
                                WebAddress, 
                                EmailAddress, 
                                countryId, 
                                AddressLine1, 
                                AddressLine2, 
                                PostalCode, 
                                PaymentID, 
                                AplyRetentionTax, 
                                RetentionTax,
                                Comments,
                                ActiveParty, 
                                Locked, 
                                TaxablePersonType
                           FROM SUPPLIER LEFT JOIN PartyAddress ON Supplier.PartyID = PartyAddress.PartyID 
                           <<WHERE>>";

                if (_config.ImportInactiveClients)
                    query = query.Replace("<<WHERE>>", "WHERE (PartyAddress.addressid = 0 or PartyAddress.addressid is null)");
                else
                    query = query.Replace("<<WHERE>>", "WHERE (PartyAddress.addressid = 0 or PartyAddress.addressid is null) AND ActiveParty = true");
            }
            
            // The finished supplier query is run without parameters, as for customers.
            return this.GetDataTable(query, null);
        }

        /// <summary>
        /// Returns the supplier rows whose SupplierID equals the given value, joined with all of
        /// that supplier's address rows. There is no address-id or active filter.
        /// </summary>
        private DataTable GetSupplier(String partyId) {
            // Same integer round-trip as in GetCustomer: "007" is matched as 7, and non-numeric
            // input throws before the query text exists.
            partyId = Int64.Parse(partyId, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            String query = String.Format(@"SELECT Supplier.PartyID, 
                                                  SupplierID, 
                                                  OrganizationName, 
                                                  FederalTaxID, 
                                                  Telephone1, 
                                                  Telephone2, 
                                                  Telephone3, 
                                                  Telephone4, 
                                                  MobileTelephone1, 
                                                  MobileTelephone2, 
                                                  Fax, 
                                                  WebAddress, 
                                                  EmailAddress, 
                                                  countryId, 
                                                  AddressLine1, 
                                                  AddressLine2, 
                                                  PostalCode, 
                                                  PaymentID, 
                                                  AplyRetentionTax, 
                                                  RetentionTax,
                                                  Comments,
                                                  ActiveParty, 
                                                  Locked, 
                                                  TaxablePersonType
                                             FROM SUPPLIER LEFT JOIN PartyAddress ON Supplier.PartyID = PartyAddress.PartyID 
                                             WHERE Supplier.SupplierID = {0} ", partyId);
            // The value is already formatted into the text, so no parameters are passed.
            return this.GetDataTable(query, null);
        }

        /// <summary>
        /// Returns other contacts changed since the last sync, each joined with its address,
        /// telephone and email rows. A contact with two telephone rows and two email rows therefore
        /// yields four result rows.
        /// </summary>
        private DataTable GetOtherEntities() {
            String query = String.Empty;

            // Only the date part of LastSync is used, formatted yyyy-MM-dd, so with >= every
            // contact changed on the sync day itself is read again. MySQL casts the quoted string
            // to a date, while the other branch writes a #...# date literal.
            if (_config.ExtConnection.ConnType == ExtConnType.MySQL)
                query = @"SELECT OtherContactID, OtherContactName, FederalTaxID, TelephoneNumber, EmailAddress, countryId, AddressLine1, AddressLine2, PostalCode FROM ((OtherContact LEFT JOIN PartyAddress ON OtherContact.PartyID = PartyAddress.PartyID) LEFT JOIN Telephone ON OtherContact.PartyID = Telephone.PartyID)LEFT JOIN EmailAddress ON OtherContact.PartyID = EmailAddress.PartyID WHERE OtherContact.DTALT >= CAST('" + _config.LastSync.ToString("yyyy-MM-dd") + "' as date)";
            else
                query = @"SELECT OtherContactID, OtherContactName, FederalTaxID, TelephoneNumber, EmailAddress, countryId, AddressLine1, AddressLine2, PostalCode FROM ((OtherContact LEFT JOIN PartyAddress ON OtherContact.PartyID = PartyAddress.PartyID) LEFT JOIN Telephone ON OtherContact.PartyID = Telephone.PartyID)LEFT JOIN EmailAddress ON OtherContact.PartyID = EmailAddress.PartyID WHERE OtherContact.DTALT >= #" + _config.LastSync.ToString("yyyy-MM-dd") + "#";

            return this.GetDataTable(query, null);
        }

        /// <summary>
        /// Returns party bank accounts with BankId = 0 for the party kinds selected by the three
        /// flags, each with a computed EntityKeyId.
        /// </summary>
        private DataTable GetAllEntitiesBankAccounts(Boolean importClient, Boolean importSupplier, Boolean importOtherEntities) {
            String query = String.Empty;

            if (_config.ExtConnection.ConnType == ExtConnType.MySQL) {
                // EntityKeyId turns the numeric PartyID back into a key according to party type.
                // Type 0 keeps the id. Type 1 subtracts 1000000000 and prefixes F, so PartyID
                // 1000000042 becomes F42. Type 2 subtracts 2000000000 and prefixes O. Because the
                // CASE has no ELSE, any other type gives null.
                query = @"SELECT (CASE p.PartyTypeCode
                                    WHEN 0 THEN Cast(pba.PartyID as varchar)
                                    WHEN 1 THEN ('F' + Cast(pba.PartyID - 1000000000 as varchar))
                                    WHEN 2 THEN ('O' + Cast(pba.PartyID - 2000000000 as varchar))
                                 END) as EntityKeyId,
                                 Description,
                                 CountryId,
                                 BankCode,
                                 BranchCode,
                                 AccountNumber,
                                 AccountCheckDigit,
                                 FormattedIBAN,
                                 BankName,
                                 BankSwift
                          FROM PartyBankAccount pba LEFT JOIN Party p on pba.PartyId = p.PartyId
                          WHERE pba.BankId = 0 AND ( <<WHERE>> )";
            } else {
                // Same mapping written with Switch and & concatenation: a type 2 row with PartyID
                // 2000000007 becomes O7. Switch returns Null when none of its conditions holds.
                query = @"SELECT Switch 
                                    (p.PartyTypeCode = 0, pba.PartyID, 
                                     p.PartyTypeCode = 1, 'F' & (pba.PartyID - 1000000000), 
                                     p.PartyTypeCode = 2, 'O' & (pba.PartyID - 2000000000)) as EntityKeyId,
                                 Description,
                                 CountryId,
                                 BankCode,
                                 BranchCode,
                                 AccountNumber,
                                 AccountCheckDigit,
                                 FormattedIBAN,
                                 BankName,
                                 BankSwift
                          FROM PartyBankAccount pba LEFT JOIN Party p on pba.PartyId = p.PartyId
                          WHERE pba.BankId = 0 AND ( <<WHERE>> )";
            }

            // Each selected kind appends one condition ending in OR; the trailing OR is cut off
            // further down.
            String partyFilter = "";
            if (importClient)
                partyFilter += " p.PartyTypeCode = 0 OR";
            if (importSupplier)
                partyFilter += " p.PartyTypeCode = 1 OR";
            if (importOtherEntities)
                partyFilter += " p.PartyTypeCode = 2 OR";

            // Cuts the last two characters, the final OR. With clients and suppliers selected, "
            // p.PartyTypeCode = 0 OR p.PartyTypeCode = 1 OR" becomes " p.PartyTypeCode = 0 OR
            // p.PartyTypeCode = 1 ". With no flag set, the string is empty and Substring throws
            // ArgumentOutOfRangeException, so at least one flag must be true.
            partyFilter = partyFilter.Substring(0, partyFilter.Length - 2);
            // The filter lands inside the parentheses after "pba.BankId = 0 AND", so its ORs stay
            // grouped and every row must still have BankId 0.
            query = query.Replace("<<WHERE>>", partyFilter);

            return this.GetDataTable(query, null);
        }

        /// <summary>
        /// Returns the bank accounts of parties of type 3, together with the Bank row each account
        /// points to through BankID.
        /// </summary>
        private DataTable GetAllBanks() {
            String query = String.Empty;
            if (_config.ExtConnection.ConnType == ExtConnType.MySQL) {
                // The WHERE tests p.PartyTypeCode, so accounts whose PartyId has no Party row are
                // dropped despite the LEFT JOIN. Bank columns stay null when BankID matches no
                // bank.
                query = @"SELECT 
                              b.BankId AS BankId,
                              b.Name AS Name,
                              pba.Description,
                              pba.CountryId,
                              pba.BankCode,
                              pba.BranchCode,
                              pba.AccountNumber,
                              pba.AccountCheckDigit,
                              pba.FormattedIBAN,
                              pba.BankName,
                              pba.BankSwift
                          FROM
                              PartyBankAccount pba
                                  LEFT JOIN
                              Party p ON pba.PartyId = p.PartyId
                                  LEFT JOIN
                              Bank b ON pba.BankID = b.BankID
                          WHERE
                              p.PartyTypeCode = 3 ";
            } else {
                // Jet-style form of the same query, with the first join bracketed.
                query = @"SELECT 
                              b.BankId AS BankId,
                              b.Name AS Name,
                              pba.Description,
                              pba.CountryId,
                              pba.BankCode,
                              pba.BranchCode,
                              pba.AccountNumber,
                              pba.AccountCheckDigit,
                              pba.FormattedIBAN,
                              pba.BankName,
                              pba.BankSwift
                          FROM
                              (PartyBankAccount pba
                                  LEFT JOIN
                              Party p ON pba.PartyId = p.PartyId)
                                  LEFT JOIN
                              Bank b ON pba.BankID = b.BankID
                          WHERE
                              p.PartyTypeCode = 3 ";
            }

            return this.GetDataTable(query, null);
        }

        /// <summary>
        /// Returns one row per open customer document. Ledger lines are grouped by document, party,
        /// salesman and currency, amounts are summed and converted, and groups whose pending amount
        /// rounds to zero are dropped. Only lines whose account type has AffectsBalanceAmount set
        /// are counted.
        /// </summary>
        private DataTable GetCustomerBalance() {
            String query = String.Empty;
            // CurrencyID is in the GROUP BY so the CASE can test it outside an aggregate. EUR sums
            // are kept as they are; other currencies are divided by CurrencyFactor line by line
            // before summing, so lines of 100 and 50 at factor 1.25 give 80 + 40 = 120. Results
            // are rounded to 6 decimals. HAVING repeats the whole pending expression because it
            // cannot refer to the SELECT alias.
            if (_config.ExtConnection.ConnType == ExtConnType.MySQL) {
                query = @"SELECT CLA.TransDocument, 
                          	   CLA.TransSerial, 
                          	   CLA.TransDocNumber, 
                          	   CLA.CreateDate, 
                          	   CLA.ContractReferenceNumber, 
                          	   CLA.TotalAccountSign, 
                          	   CLA.PartyId,
                               CLA.SalesmanID,
                          	   MAX(CLA.DeferredPaymentDate) as DeferredPaymentDate,
							   ROUND(CASE
										WHEN CLA.CurrencyID = 'EUR' THEN SUM(CLA.TotalAmount)
										ELSE SUM(CLA.TotalAmount/CLA.CurrencyFactor)
									 END, 6) AS TotalAmount,
							   ROUND(CASE
										WHEN CLA.CurrencyID = 'EUR' THEN SUM(CLA.TotalPendingAmount)
										ELSE SUM(CLA.TotalPendingAmount/CLA.CurrencyFactor)
									 END, 6) AS TotalPendingAmount,
							   ROUND(CASE
										WHEN CLA.CurrencyID = 'EUR' THEN SUM(CLA.RetentionPendingAmount)
										ELSE SUM(CLA.RetentionPendingAmount/CLA.CurrencyFactor)
									 END, 6) AS RetentionPendingAmount
                          FROM AccountTypes 
                          	 INNER JOIN CustomerLedgerAccount AS CLA 
                          	 ON AccountTypes.AccountTypeID = CLA.PartyAccountTypeID 
                          WHERE AccountTypes.AffectsBalanceAmount = 1 
                          GROUP BY CLA.TransDocument, CLA.TransSerial, CLA.TransDocNumber, CLA.CreateDate, CLA.ContractReferenceNumber, CLA.TotalAccountSign, CLA.PartyId, CLA.SalesmanID, CLA.CurrencyID 
						  HAVING ROUND(CASE
										    WHEN CLA.CurrencyID = 'EUR' THEN SUM(CLA.TotalPendingAmount)
										    ELSE SUM(CLA.TotalPendingAmount/CLA.CurrencyFactor)
									   END, 6) <> 0";
            } else {
                // Jet-style equivalent in which Switch with a final True condition acts as the
                // ELSE, and the same pending-amount test is repeated in HAVING.
                query = @"SELECT CLA.TransDocument, CLA.TransSerial, CLA.TransDocNumber, CLA.CreateDate, CLA.ContractReferenceNumber, CLA.TotalAccountSign, CLA.PartyId, CLA.SalesmanID, MAX (CLA.DeferredPaymentDate) as DeferredPaymentDate,
                            ROUND(Switch
                               (CLA.CurrencyID = 'EUR', SUM(CLA.TotalAmount),
                               True , SUM(CLA.TotalAmount/ CLA.CurrencyFactor)), 6)
                            AS TotalAmount,
                            ROUND(Switch
                               (CLA.CurrencyID = 'EUR', SUM(CLA.TotalPendingAmount),
                               True, SUM(CLA.TotalPendingAmount/ CLA.CurrencyFactor)), 6)
                            AS TotalPendingAmount,
                            ROUND(Switch
                               (CLA.CurrencyID = 'EUR', SUM(CLA.RetentionPendingAmount),
                               True, SUM(CLA.RetentionPendingAmount/ CLA.CurrencyFactor)), 6)
                            AS RetentionPendingAmount
                            FROM AccountTypes INNER JOIN CustomerLedgerAccount AS CLA ON AccountTypes.AccountTypeID = CLA.PartyAccountTypeID 
                            WHERE AccountTypes.AffectsBalanceAmount = True 
                            GROUP BY CLA.CurrencyID, CLA.TransDocument, CLA.TransSerial, CLA.TransDocNumber,CLA.CreateDate, CLA.ContractReferenceNumber, CLA.TotalAccountSign, CLA.PartyId, CLA.SalesmanID
                            HAVING ROUND(Switch
                                        (CLA.CurrencyID = 'EUR', SUM(CLA.TotalPendingAmount),
                                        True, SUM(CLA.TotalPendingAmount/ CLA.CurrencyFactor)), 6) <> 0";
            }
            
            return this.GetDataTable(query, null);
        }

        /// <summary>
        /// Same open-item query as GetCustomerBalance, run against SupplierLedgerAccount. Its
        /// result has no RetentionPendingAmount column, so code reading both balances must not
        /// expect one here.
        /// </summary>
        private DataTable GetSupplierBalance() {
            String query = String.Empty;
            // Grouping, currency conversion, 6-decimal rounding and the nonzero pending filter
            // follow the customer version.
            if (_config.ExtConnection.ConnType == ExtConnType.MySQL) {
                query = @"SELECT CLA.TransDocument, 
                          	   CLA.TransSerial, 
                          	   CLA.TransDocNumber, 
                          	   CLA.CreateDate, 
                          	   CLA.ContractReferenceNumber, 
                          	   CLA.TotalAccountSign,
                          	   CLA.PartyId,
                               CLA.SalesmanID,
                          	   MAX (CLA.DeferredPaymentDate) as DeferredPaymentDate,
							   ROUND(CASE
										WHEN CLA.CurrencyID = 'EUR' THEN SUM(CLA.TotalAmount)
										ELSE SUM(CLA.TotalAmount/CLA.CurrencyFactor)
									 END, 6) AS TotalAmount,
							   ROUND(CASE
										WHEN CLA.CurrencyID = 'EUR' THEN SUM(CLA.TotalPendingAmount)
										ELSE SUM(CLA.TotalPendingAmount/CLA.CurrencyFactor)
									 END, 6) AS TotalPendingAmount
                          FROM AccountTypes 
                          	 INNER JOIN SupplierLedgerAccount AS CLA 
                          	 ON AccountTypes.AccountTypeID = CLA.PartyAccountTypeID 
                          WHERE AccountTypes.AffectsBalanceAmount = 1 
                          GROUP BY CLA.TransDocument, CLA.TransSerial, CLA.TransDocNumber,CLA.CreateDate, CLA.ContractReferenceNumber, CLA.TotalAccountSign, CLA.PartyId, CLA.SalesmanID, CLA.CurrencyID
                          HAVING ROUND(CASE
										    WHEN CLA.CurrencyID = 'EUR' THEN SUM(CLA.TotalPendingAmount)
										    ELSE SUM(CLA.TotalPendingAmount/CLA.CurrencyFactor)
									   END, 6) <> 0";
            } else {
                // Jet-style text, with Switch and True as the fallback branch.
                query = @"SELECT CLA.TransDocument, CLA.TransSerial, CLA.TransDocNumber, CLA.CreateDate, CLA.ContractReferenceNumber, CLA.TotalAccountSign, CLA.PartyId, CLA.SalesmanID, MAX (CLA.DeferredPaymentDate) as DeferredPaymentDate,
                            ROUND(Switch
                               (CLA.CurrencyID = 'EUR', SUM(CLA.TotalAmount),
                               True , SUM(CLA.TotalAmount/ CLA.CurrencyFactor)), 6)
                            AS TotalAmount,
                            ROUND(Switch
                               (CLA.CurrencyID = 'EUR', SUM(CLA.TotalPendingAmount),
                               True, SUM(CLA.TotalPendingAmount/ CLA.CurrencyFactor)), 6)
                            AS TotalPendingAmount
                        FROM AccountTypes INNER JOIN SupplierLedgerAccount AS CLA ON AccountTypes.AccountTypeID = CLA.PartyAccountTypeID 
                        WHERE AccountTypes.AffectsBalanceAmount = True 
                        GROUP BY CLA.CurrencyID, CLA.TransDocument, CLA.TransSerial, CLA.TransDocNumber,CLA.CreateDate, CLA.ContractReferenceNumber, CLA.TotalAccountSign, CLA.PartyId, CLA.SalesmanID
                        HAVING ROUND(Switch
                               (CLA.CurrencyID = 'EUR', SUM(CLA.TotalPendingAmount),
                               True, SUM(CLA.TotalPendingAmount/ CLA.CurrencyFactor)), 6) <> 0";
            }
            return this.GetDataTable(query, null);
        }

        /// <summary>
        /// Returns current stock per item, color, size, warehouse and bin location, summing
        /// quantity, reorder point and restock level. The sums are aliased with a trailing 2, so
        /// callers read PhysicalQty2, ReorderPoint2 and RestockLevel2.
        /// </summary>
        private DataTable GetItemStock() {
            String query = String.Empty;
            // Both branches hold the same text. The WHERE removes zero-quantity rows before
            // grouping, so their reorder point and restock level are left out of the sums as well.
            if (_config.ExtConnection.ConnType == ExtConnType.MySQL)
                query = @"SELECT ItemID, ColorID, SizeID, WarehouseID, Sum(PhysicalQty) AS PhysicalQty2, Sum(ReorderPoint) AS ReorderPoint2, Sum(RestockLevel) AS RestockLevel2, BinLocation FROM Stock WHERE PhysicalQty <> 0 GROUP BY ItemID, ColorID, SizeID, WarehouseID, BinLocation";
            else
                query = @"SELECT ItemID, ColorID, SizeID, WarehouseID, Sum(PhysicalQty) AS PhysicalQty2, Sum(ReorderPoint) AS ReorderPoint2, Sum(RestockLevel) AS RestockLevel2, BinLocation FROM Stock WHERE PhysicalQty <> 0 GROUP BY ItemID, ColorID, SizeID, WarehouseID, BinLocation";

            return this.GetDataTable(query, null);
        }

        /// <summary>
        /// Returns the stock rows that have a bin location, with no summing or grouping.
        /// </summary>
        private DataTable GetItemStockInfo() {
            String query = String.Empty;
            // Both branches are identical. The filter needs both tests because <> '' alone does
            // not exclude null values.
            if (_config.ExtConnection.ConnType == ExtConnType.MySQL)
                query = @"SELECT ItemID, ColorID, SizeID, WarehouseID, BinLocation FROM Stock WHERE BinLocation <> '' AND BinLocation IS NOT NULL";
            else
                query = @"SELECT ItemID, ColorID, SizeID, WarehouseID, BinLocation FROM Stock WHERE BinLocation <> '' AND BinLocation IS NOT NULL";

            return this.GetDataTable(query, null);
        }

        /// <summary>
        /// Returns stock movements of one warehouse between the start of the given year and
        /// maxDate, netted per item, color, size, rule and delivery date.
        /// </summary>
        private DataTable GetItemStockHistory(Int32 year, Int32 warehouse, DateTime maxDate) {
            // Rows with PhysicalQtyRule 2 count as positive and every other rule counts as
            // negative. Since PhysicalQtyRule is also grouped, each result row holds movements of
            // one rule only.
            String count = String.Empty;
            if (_config.ExtConnection.ConnType == ExtConnType.SQLServer) {
                // The SQL Server branch uses IIF with a quoted alias, while MySQL and the
                // remaining engine get the standard CASE form.
                count = "SUM(IIF(PhysicalQtyRule = 2, Quantity, -Quantity)) AS 'Quantity'";
            } else {
                count = "SUM(CASE WHEN PhysicalQtyRule = 2 THEN Quantity ELSE -Quantity END) AS Quantity";
            }
            // The dates go as parameters of the source's own provider, so no engine reads them as
            // arithmetic or by its language's date order.
            DbParameter[] param = new DbParameter[2];
            // OleDb binds parameters by position, not by name, so param[0] must stay the one the
            // query uses first (@p_maxDate) and param[1] the second. maxDate.Date drops the time:
            // a maxDate at 14:00 becomes midnight of that day, and with the strict < every
            // movement from that day is left out. The lower bound is strict too, so a movement
            // stamped exactly at midnight on the year's first day is excluded.
            if (_config.ExtConnection.ConnType == ExtConnType.MySQL) {
                param[0] = new MySqlParameter("@p_maxDate", maxDate.Date);
                param[1] = new MySqlParameter("@p_yearStart", new DateTime(year, 1, 1));
            } else if (_config.ExtConnection.ConnType == ExtConnType.SQLServer) {
                param[0] = new System.Data.SqlClient.SqlParameter("@p_maxDate", maxDate.Date);
                param[1] = new System.Data.SqlClient.SqlParameter("@p_yearStart", new DateTime(year, 1, 1));
            } else {
                param[0] = new OleDbParameter("@p_maxDate", maxDate.Date);
                param[1] = new OleDbParameter("@p_yearStart", new DateTime(year, 1, 1));
            }

            // {0} receives the signed-sum expression and {1} the warehouse id, an Int32 that
            // formats as plain digits. Quantity <> 0 discards empty movements before grouping.
            String query = String.Format(@"SELECT
                                               ItemID,
                                               ColorID,
                                               SizeID,
                                               WarehouseID,
                                               PhysicalQtyRule,
                                               ActualDeliveryDate,
                                               {0}
                                           FROM StockHistory
                                           WHERE CreateDate < @p_maxDate AND CreateDate > @p_yearStart and Quantity <> 0 AND WarehouseID = {1} 
                                           GROUP BY ItemID, ColorID, SizeID, WarehouseID, PhysicalQtyRule, ActualDeliveryDate",
                                              count, warehouse);

            return this.GetDataTable(query, param);
        }

        /// <summary>
        /// Returns the StockHistory rows of one warehouse with PhysicalQtyRule 4 or 5 whose
        /// ActualDeliveryDate falls in a year earlier than the given one.
        /// </summary>
        private DataTable GetItemStockHistoryInventory(Int32 year, Int32 warehouseId) {
            // Every selected column is grouped, so each group holds identical rows: duplicates
            // collapse into one, and the group's max values are its own. ORDER BY
            // ActualDeliveryDate DESC puts the most recent rows first. YEAR() compares whole
            // years, so the given year itself is excluded entirely.
            String query = String.Format(@"SELECT
                                               ItemId,
                                               ColorID,
                                               SizeID,
                                               WarehouseID,
                                               Quantity,
                                               ActualDeliveryDate,
                                               StockCounter
                                           FROM StockHistory
                                           WHERE YEAR(ActualDeliveryDate) < {0} AND (PhysicalQtyRule = 5 OR PhysicalQtyRule = 4) AND WarehouseID = {1} 
                                           GROUP BY ItemId, ColorID, SizeID, Quantity, ActualDeliveryDate, WarehouseID, StockCounter
                                           HAVING ActualDeliveryDate = max(ActualDeliveryDate) AND StockCounter=Max(StockCounter)
                                           ORDER BY ActualDeliveryDate DESC", year, warehouseId);
            return GetDataTable(query, null);
        }

        /// <summary>
        /// Returns the UserId and Name of every system user linked to companyId, read from the
        /// companyDB database over a SQL Server connection of its own rather than the provider's
        /// source connection.
        /// </summary>
        private DataTable GetAllUsers(String companyDB, String companyId) {
            // A new config object is used with only DbName and ConnType set; its other settings
            // stay as the new instance holds them.
            ExternalConnectionConfig ext = new ExternalConnectionConfig();
            ext.DbName = companyDB;
            ext.ConnType = ExtConnType.SQLServer;

            // The connection and command come from that config, so this query never touches the
            // connection used by GetDataTable.
            DbConnection conn = ext.CreateConnection();
            DbCommand command = conn.CreateCommand();
            command.CommandText = "SELECT UserId, Name from SystemUser INNER JOIN CompanyUsers AS C1 ON C1.SystemUserGuid = SystemUser.SystemUserGuid WHERE CompanyId = @companyId";
            DbParameter companyIdParam = command.CreateParameter();
            companyIdParam.ParameterName = "@companyId";
            // A null companyId is sent as an empty string, because SqlClient rejects a parameter
            // whose Value is a C# null as not supplied.
            companyIdParam.Value = companyId ?? String.Empty;
            command.Parameters.Add(companyIdParam);
            // Open, execute and load all run inside the try, so the connection is closed on the
            // success path and on the failure path.
            try {
                conn.Open();
                DbDataReader reader = command.ExecuteReader();
                DataTable usersDt = new DataTable();
                // Load reads the reader to its end, so every row is in memory before the
                // connection is closed on the next line.
                usersDt.Load(reader);
                conn.Close();
                return usersDt;
            } catch (Exception ex) {
                conn.Close();
                throw ex;
            }
        }
    }
}
