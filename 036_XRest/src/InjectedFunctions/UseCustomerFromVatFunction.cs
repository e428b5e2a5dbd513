/*
 * Sets the current customer from a VAT number. Customers in the global list with exactly that VAT
 * are collected; several lead to a quick-search pick, and a single one is used directly. With
 * none, a new entity is built in memory, optionally filled from an online VAT lookup, and shown in
 * the main window under its name or, if that is blank, a VAT label. The method returns false only
 * when the user cancels the pick among duplicates.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Linq;
using RalnoRa.Framework;

namespace XRest.InjectedFunctions
{
    public class UseCustomerFromVatFunction : IUseCustomerFromVatFunction
    {
        #region IUseCustomerFromVatFunction members

        /// <summary>
        /// Selects a customer in the global customer list by VAT
        /// </summary>
        /// <param name="customerVat">VAT for the customer</param>
        /// <returns>True if ok, otherwise false</returns>
        public bool UseCustomerFromVat(string customerVat)
        {
            // Exact string equality, so a VAT stored with different spacing or formatting does not
            // match.
            var custList = GlobalVars.GlobalListEntity.Where(duplicateCustLocal => duplicateCustLocal.Vat == customerVat).ToList();

            Entity tmpCust;

            if (custList != null)
            {
                if (custList.Count > 1)
                {
                    // The pick is offered only among the duplicates. A null selection returns
                    // false and leaves the current customer untouched.
                    QuickListSearchUI<Entity> selectQuickSearch = new QuickListSearchUI<Entity>(ItemsSelectionWT.GetInstance().mainWindow, custList, QuickSearchTypes.Customers);
                    tmpCust = selectQuickSearch.GetSelectedItem();
                    if (tmpCust == null)
                    {
                        return false;
                    }
                }
                else if (custList.Count == 1)
                {
                    tmpCust = custList[0];
                }
                else
                {
                    tmpCust = null;
                }
            }
            else
            {
                tmpCust = null;
            }

            if (tmpCust == null)
            {
                string customerName = "";
                string customerAddress = "";
                string customerPostalCode = "";
                string customerState = "";

                // The lookup runs only when the terminal setting is on; otherwise name, address,
                // postal code and state stay empty.
                if (IniFile.TerminalConfiguration.OnlineVat)
                {
                    try
                    {
                        // The lookup always uses country code PT, while the Country field below
                        // comes from the client country.
                        var client = new VATCheck("PT", customerVat);
                        bool clientResponse = client.getData();

                        Console.WriteLine("Got client? " + clientResponse);

                        if (clientResponse)
                        {
                            customerName = client.Name;
                            // The returned address is split into lines. The first line becomes the
                            // address, and the last line is split on spaces into a postal code and
                            // the remaining words.
                            var splitAddress = client.Address.Split('\n');
                            customerAddress = splitAddress[0];
                            var changedActivityCode = splitAddress[splitAddress.Length - 1].Split(' ');
                            customerPostalCode = changedActivityCode[0];
                            var wholeCity = "";
                            // Every word after the first is appended with a trailing space. For
                            // example, a last line "1234-567 CITY NAME" gives postal code
                            // "1234-567" and state "CITY NAME ", while a single-word last line
                            // gives an empty state.
                            for (int i = 1; i < changedActivityCode.Length; i++)
                            {
                                wholeCity += changedActivityCode[i] + " ";
                            }
                            customerState = wholeCity;
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed lookup or parse is only logged; the customer is still created
                        // with whichever fields were set before the failure.
                        Log.Write(e);
                    }
                }

                // City stays empty, because the parsed city text goes into State.
                tmpCust = new Entity
                {
                    Address = customerAddress,
                    Name = customerName,
                    Balance = 0,
                    BankCardNumber = "",
                    BankIBAN = "",
                    BankIdentifierCode = "",
                    BankName = "",
                    City = "",
                    ContactEmail = "",
                    ContactName = "",
                    ContactPhone = "",
                    Country = Localization.GetCountryCode(SolroMex.ClientCountryCode),
                    DateOfBirth = new DateTime(),
                    PostalCode = customerPostalCode,
                    State = customerState,
                    Discount = 0,
                    Vat = customerVat,
                    KeyId = "0",
                    DefaultPaymentType = 1,
                    DefaultPaymentMode = 1
                };

                GlobalVars.GlobalCustomer = tmpCust;
                MainWindow.SetCustomer(tmpCust);

                // An empty name, after no lookup or a failed one, makes the label show the fixed
                // prefix followed by the VAT.
                if (tmpCust.Name == "")
                {
                    MainWindow.SetCustomerLabel("Contribuinte: " + tmpCust.Vat);
                }
                else
                {
                    MainWindow.SetCustomerLabel(tmpCust.Name);
                }
            }
            else
            {
                // A customer found in the list is set without changing the label here.
                GlobalVars.GlobalCustomer = tmpCust;
                MainWindow.SetCustomer(tmpCust);
            }
            return true;
        }

        #endregion
    }
}
