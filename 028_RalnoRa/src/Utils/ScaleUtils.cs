/*
 * Pushes configuration and master data to the scale and pulls tickets and display readings back
 * from it. Each Send method builds a list of JSON strings from global settings or cached lists and
 * wraps it in a scale function object. It runs that object through a new ScaleManager built from
 * GlobalVars.GlobalScaleConfiguration and returns that object's HandleResponse result. Ticket
 * lookup reads the database first; on a miss it pulls all tickets from the scale, stores the new
 * ones and retries once. Reset reads and saves tickets before resetting the scale, then clears the
 * stored tickets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Business;
using RalnoRa.Business.Maxima;
using RalnoRa.Data.Providers;
using Newtonsoft.Json;

namespace RalnoRa.Utils
{
    public static class ScaleUtils
    {
        /// <summary>
        /// Sends one header entry for the section. The entry holds four top lines and two bottom
        /// lines taken from the global configuration, each stripped of diacritics before
        /// serialising.
        /// </summary>
        public static bool SendTicketHeaderConfiguration(string sectionNumber)
        {
            List<string> listTicketHeadersJson = new List<string>();
            MaximaHeader ticketHeader = new MaximaHeader();
            ticketHeader.Section = sectionNumber;
            ticketHeader.HeaderTopLine1 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.TicketHeader1);
            ticketHeader.HeaderTopLine2 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.TicketHeader2);
            ticketHeader.HeaderTopLine3 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.TicketHeader3);
            ticketHeader.HeaderTopLine4 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.TicketHeader4);
            ticketHeader.HeaderBottomLine1 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.TicketFooter1);
            ticketHeader.HeaderBottomLine2 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.TicketFooter2);
            listTicketHeadersJson.Add(JsonConvert.SerializeObject(ticketHeader));

            // Each upload builds its own ScaleManager from the global configuration, and no
            // manager instance is kept between calls.
            ScaleManager scaleManager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleSaveTicketHeaders functionSaveTicketHeaders = new ScaleSaveTicketHeaders(listTicketHeadersJson);
            ScaleResponse response = scaleManager.Execute(functionSaveTicketHeaders.Function);
            // The boolean result is whatever the save function's HandleResponse decides about the
            // reply.
            if(functionSaveTicketHeaders.HandleResponse(response))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Follows the same flow as the header upload, with one entry holding four advertising
        /// lines for the section, each stripped of diacritics.
        /// </summary>
        public static bool SendAdvertisingConfiguration(string sectionNumber)
        {
            List<string> listTicketAdvertisingJson = new List<string>();
            MaximaAdvertising ticketAdvertising = new MaximaAdvertising();
            ticketAdvertising.Section = sectionNumber;
            ticketAdvertising.AdvertisingLine1 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.AdvertisingLine1);
            ticketAdvertising.AdvertisingLine2 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.AdvertisingLine2);
            ticketAdvertising.AdvertisingLine3 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.AdvertisingLine3);
            ticketAdvertising.AdvertisingLine4 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.AdvertisingLine4);
            listTicketAdvertisingJson.Add(JsonConvert.SerializeObject(ticketAdvertising));

            ScaleManager scaleManager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleSaveAdvertising functionSaveTicketAdvertising = new ScaleSaveAdvertising(listTicketAdvertisingJson);
            ScaleResponse response = scaleManager.Execute(functionSaveTicketAdvertising.Function);
            if (functionSaveTicketAdvertising.HandleResponse(response))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends one barcode format entry for the section, numbered "00", with the configured
        /// format string unchanged. GetTicket later cuts terminal, ticket and section digits out of
        /// scanned barcodes using the letter positions of this same string, so the two must stay in
        /// step.
        /// </summary>
        public static bool SendBarcodeConfiguration(string sectionNumber)
        {
            List<string> listBarcodeFormatJson = new List<string>();
            MaximaBarcode barcode = new MaximaBarcode();
            barcode.Section = sectionNumber;
            barcode.Number = "00";
            barcode.Barcode = GlobalVars.GlobalScaleConfiguration.BarcodeFormat;
            listBarcodeFormatJson.Add(JsonConvert.SerializeObject(barcode));

            ScaleManager scaleManager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleSaveBarcodeFormat functionSaveBarcode = new ScaleSaveBarcodeFormat(listBarcodeFormatJson);
            ScaleResponse response = scaleManager.Execute(functionSaveBarcode.Function);
            if (functionSaveBarcode.HandleResponse(response))
            {
                return true;
            }
            return false;
        }
        
        public static bool SendTaxesTable(string sectionNumber)
        {
            List<string> listTaxesGroupsJson = new List<string>();
            // Builds one entry per cached tax, numbered by the tax Id.
            foreach (XConfigTaxesBE item in GlobalVars.GlobalListTaxes)
            {
                MaximaTaxGroup taxGroup = new MaximaTaxGroup();
                taxGroup.Section = sectionNumber;
                taxGroup.Number = item.Id.ToString();
                // The rate is scaled by 100 and zero-padded to four digits: a tax of 23 gives
                // "2300" and a tax of 6.5 gives "0650".
                taxGroup.Value = (100 * item.Tax).ToString("0000");
                // Only the first three taxes reach the list. Later taxes are still built in the
                // loop but dropped, so the list order of GlobalListTaxes decides which three are
                // sent.
                if (listTaxesGroupsJson.Count < 3)
                {
                    listTaxesGroupsJson.Add(JsonConvert.SerializeObject(taxGroup));
                }
            }

            ScaleManager scaleManager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleSaveTaxGroup functionSaveTaxGroup = new ScaleSaveTaxGroup(listTaxesGroupsJson);
            ScaleResponse response = scaleManager.Execute(functionSaveTaxGroup.Function);
            if(functionSaveTaxGroup.HandleResponse(response))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends one family entry per cached item group, numbered by group Id and named by its
        /// description without diacritics. There is no cap on the count.
        /// </summary>
        public static bool SendFamiliesTable(string sectionNumber)
        {
            List<string> listFamiliesJson = new List<string>();
            foreach (ItemGroupBE item in GlobalVars.GlobalListItemGroups)
            {
                MaximaFamily family = new MaximaFamily();
                family.Section = sectionNumber;
                family.Number = item.Id.ToString();
                family.Name = Utils.RemoveDiacritics(item.Description);
                listFamiliesJson.Add(JsonConvert.SerializeObject(family));
            }

            ScaleManager scaleManager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleSaveFamilies functionSaveFamilies = new ScaleSaveFamilies(listFamiliesJson);
            ScaleResponse response = scaleManager.Execute(functionSaveFamilies.Function);
            if(functionSaveFamilies.HandleResponse(response))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always sends exactly 30 salesman slots, numbered 0 to 29. A slot with no matching
        /// employee is still sent, with an empty name.
        /// </summary>
        public static bool SendSellersTable(string sectionNumber)
        {
            List<string> listSellersJson = new List<string>();
            for (int i = 0; i <= 29; i++)
            {
                // Slot i holds the employee whose Id is i + 1, so employee 1 fills slot 0 and
                // employee 30 fills slot 29. Employees with an Id below 1 or above 30 are never
                // sent. If two employees share an Id, the first in the list wins.
                UserBE user = GlobalVars.GlobalListEmployee.FirstOrDefault(f => f.Id - 1 == i);
                if (user != null)
                {
                    MaximaSalesman salesman = new MaximaSalesman();
                    salesman.Section = sectionNumber;
                    salesman.Number = i.ToString();
                    salesman.Name = Utils.RemoveDiacritics(user.Name);
                    listSellersJson.Add(JsonConvert.SerializeObject(salesman));
                }
                else
                {
                    MaximaSalesman salesman = new MaximaSalesman();
                    salesman.Section = sectionNumber;
                    salesman.Number = i.ToString();
                    salesman.Name = "";
                    listSellersJson.Add(JsonConvert.SerializeObject(salesman));
                }
            }

            ScaleManager scaleManager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleSaveSalesman functionSaveSalesman = new ScaleSaveSalesman(listSellersJson);
            ScaleResponse response = scaleManager.Execute(functionSaveSalesman.Function);
            if (functionSaveSalesman.HandleResponse(response))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends one PLU entry for each number from 1 to the section's PlusLimit, looked up by the
        /// item's PLU. useOfferPrice comes back true only when the upload succeeded and at least
        /// one found item had a positive campaign value. On failure it is false.
        /// </summary>
        public static bool SendItemsTable(ScaleSection selectedSection, out bool useOfferPrice)
        {
            List<string> listItemsJson = new List<string>();
            TaxCodeProvider taxCodeProvider = new TaxCodeProvider();
            bool existOffers = false;
            for (int i = 1; i <= selectedSection.PlusLimit; i++)
            {
                // If several items share a PLU, the first one in GlobalListItemBE is used.
                ItemBE item = GlobalVars.GlobalListItemBE.FirstOrDefault(f => f.PLU == i);
                if (item != null)
                {
                    // An item whose primary tax for the current region is not found adds no entry
                    // at all, so the list can be shorter than PlusLimit.
                    XConfigTaxesBE tax = taxCodeProvider.GetPrimaryTax(item.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
                    // The offer check runs before the tax check, so an item left out for lack of a
                    // tax still sets existOffers when it has a campaign value.
                    decimal valueOffer = VerifyItemPromo(item);
                    if (valueOffer > 0)
                    {
                        existOffers = true;
                    }
                    if (tax != null)
                    {
                        // ToMaximaPLU receives the section number, the price field the section
                        // uses, the tax Id and the offer value.
                        listItemsJson.Add(JsonConvert.SerializeObject(item.ToMaximaPLU(selectedSection.SectionNumber, selectedSection.UsedPrice, tax.Id, valueOffer)));
                    }
                }
                else
                {
                    // A PLU number with no item is still sent, as a blank entry with an empty
                    // name.
                    MaximaPLU emptyItem = new MaximaPLU();
                    emptyItem.SectionDest = selectedSection.SectionNumber.ToString();
                    emptyItem.Number = i.ToString();
                    emptyItem.Name = "";
                    listItemsJson.Add(JsonConvert.SerializeObject(emptyItem));
                }
            }

            ScaleManager scaleManager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleSavePLU functionSavePLU = new ScaleSavePLU(listItemsJson);
            ScaleResponse response = scaleManager.Execute(functionSavePLU.Function);
            if (functionSavePLU.HandleResponse(response))
            {
                useOfferPrice = existOffers;
                return true;
            }
            useOfferPrice = false;
            return false;
        }

        /// <summary>
        /// Returns the campaign value that SetDiscountCampaign reports for the item on today's
        /// date, or 0 when it reports none. A new SalesDocumentManager over the current database is
        /// created on every call, so SendItemsTable makes one for each PLU that has an item.
        /// </summary>
        private static decimal VerifyItemPromo(ItemBE item)
        {
            //Buscar promoção ativa
            SalesDocumentManager manager = new SalesDocumentManager(Db.CurrentDatabase, EDocumentType.Sales);
            SalesDocumentDetailManager manDetail = manager.DetailManager;
            if (manDetail.SetDiscountCampaign(DateTime.Now.Date, item, out decimal value, false))
            {
                return value;
            }
            return 0;
        }

        /// <summary>
        /// Always sends the full 128-key table for the section.
        /// </summary>
        public static bool SendTableKeysItem(ScaleSection selectedSection)
        {
            List<string> listItemsKeyBoardJson = new List<string>();
            // Starts from 128 blank keys numbered 1 to 128, which the section's configured keys
            // then overwrite in place.
            for (int i = 1; i <= 128; i++)
            {
                MaximaPLUKey key = new MaximaPLUKey();
                key.Section = selectedSection.SectionNumber.ToString();
                key.Key = i.ToString();
                key.Description = "";
                listItemsKeyBoardJson.Add(JsonConvert.SerializeObject(key));
            }
            foreach (KeyValuePair<int, MaximaPLUKey> key in selectedSection.KeyboardKeys)
            {
                // Dictionary key k replaces list index k - 1, so key 1 goes to index 0 and key 128
                // goes to index 127.
                if (listItemsKeyBoardJson.Count >= key.Key - 1)
                {
                    listItemsKeyBoardJson[key.Key - 1] = JsonConvert.SerializeObject(key.Value);
                }
            }

            ScaleManager scaleManager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleSavePLUKeys functionSavePLUKeys = new ScaleSavePLUKeys(listItemsKeyBoardJson);
            ScaleResponse response = scaleManager.Execute(functionSavePLUKeys.Function);
            if (functionSavePLUKeys.HandleResponse(response))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resolves a scanned barcode to a stored scale ticket. It handles only barcodes that start
        /// with "299" and are longer than 12 characters, and only when a scale configuration
        /// exists. Anything else returns null.
        /// </summary>
        public static MaximaTicket GetTicket(string barcode)
        {
            if (GlobalVars.HasScaleConfiguration && barcode.StartsWith("299") && barcode.Length > 12)
            {
                int indexOfStringFormat, lastIndexOfStringFormat;
                
                // In the configured barcode format, each field is marked by a run of one letter: A
                // for terminal, B for ticket number and E for section.
                char terminalFormatChar = 'A';
                char ticketNumberFormatChar = 'B';
                char sectionFormatChar = 'E';

                // These defaults apply when a letter is missing from the format: terminal and
                // ticket number stay -1 and section stays 0.
                int terminal = -1;
                int ticketNumber = -1;
                int section = 0;

                string barCodeFormat = GlobalVars.GlobalScaleConfiguration.BarcodeFormat;
                indexOfStringFormat = barCodeFormat.IndexOf(terminalFormatChar);
                lastIndexOfStringFormat = barCodeFormat.LastIndexOf(terminalFormatChar);
                if (indexOfStringFormat > -1 && lastIndexOfStringFormat > -1)
                {
                    // A field spans from the first to the last position of its letter and is read
                    // at the same positions in the barcode. For example, B at format positions 7
                    // to 11 reads barcode.Substring(7, 5). Non-digit characters there make
                    // Convert.ToInt32 throw, and a barcode shorter than the span makes Substring
                    // throw. Neither exception is caught here.
                    terminal = Convert.ToInt32(barcode.Substring(indexOfStringFormat, lastIndexOfStringFormat - indexOfStringFormat + 1));
                }
                indexOfStringFormat = barCodeFormat.IndexOf(ticketNumberFormatChar);
                lastIndexOfStringFormat = barCodeFormat.LastIndexOf(ticketNumberFormatChar);
                if (indexOfStringFormat > -1 && lastIndexOfStringFormat > -1)
                {
                    ticketNumber = Convert.ToInt32(barcode.Substring(indexOfStringFormat, lastIndexOfStringFormat - indexOfStringFormat + 1));
                }
                indexOfStringFormat = barCodeFormat.IndexOf(sectionFormatChar);
                lastIndexOfStringFormat = barCodeFormat.LastIndexOf(sectionFormatChar);
                if (indexOfStringFormat > -1 && lastIndexOfStringFormat > -1)
                {
                    section = Convert.ToInt32(barcode.Substring(indexOfStringFormat, lastIndexOfStringFormat - indexOfStringFormat + 1));
                }

                // Checks the database first; a miss triggers a full read of the scale.
                MaximaTicket ticket = GetTicketFromDataBase(terminal, section, ticketNumber);
                if (ticket == null)
                {
                    //não encontrou na base de dados! Vou ao terminal ler os tickets e depois tento novamente
                    if (ReadTicketsFromScaleAndSave())
                    {
                        // The single retry after saving may still return null if the scale held no
                        // matching ticket. If the read itself fails, control falls through to the
                        // final return null.
                        ticket = GetTicketFromDataBase(terminal, section, ticketNumber);
                        return ticket;
                    }
                }
                else
                {
                    return ticket;
                }                                
            }
            return null;
        }

        /// <summary>
        /// Queries only by section and ticket number, and terminal only decides whether the first
        /// branch is taken. A lookup needs ticketNumber above 0 and either terminal or section at 0
        /// or more. Both branches run the same query, and any other input gives null.
        /// </summary>
        private static MaximaTicket GetTicketFromDataBase(int terminal, int section, int ticketNumber)
        {
            ScaleTicketProvider ticketProvider = new ScaleTicketProvider();
            MaximaTicket result = null;
            if (terminal > -1 && ticketNumber > 0)
            {
                result = ticketProvider.GetTicket(section, ticketNumber);
            }
            else if (section > -1 && ticketNumber > 0)
            {
                result = ticketProvider.GetTicket(section, ticketNumber);
            }
            return result;
        }

        private static MaximaTicket FindTicket(List<MaximaTicket> listTickets, int terminal, int section, int ticketNumber)
        {
            MaximaTicket result = null;
            if (listTickets != null && listTickets.Count > 0)
            {
                if (terminal > -1 && ticketNumber > 0)
                {
                    result = listTickets.FirstOrDefault(x => x.Header.Section == section && x.Header.CorrelativeNumber == ticketNumber);
                }
                if (section > -1 && ticketNumber > 0)
                {
                    result = listTickets.FirstOrDefault(x => x.Header.Section == section && x.Header.CorrelativeNumber == ticketNumber);
                }
            }
            return result;
        }

        /// <summary>
        /// Asks the scale for all its tickets and stores each one that is not already in the
        /// database. Returns true whenever the read succeeds, even with no tickets. Returns false
        /// only when HandleResponse rejects the reply.
        /// </summary>
        private static bool ReadTicketsFromScaleAndSave()
        {
            ScaleManager scaleManager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleReadTickets functionReadTickets = new ScaleReadTickets();
            ScaleResponse response = scaleManager.Execute(functionReadTickets.Function);
            if (functionReadTickets.HandleResponse(response))
            {
                // Saving goes through a provider built on a clone of the current database rather
                // than on the provider's default constructor.
                ScaleTicketProvider provider = new ScaleTicketProvider(Db.CurrentDatabase.Clone());
                List<MaximaTicket> lst = functionReadTickets.ListTickets;
                if(lst != null && lst.Count > 0)
                {
                    foreach (MaximaTicket ticket in lst)
                    {
                        // Tickets for which Exist returns true are not saved again, so repeated
                        // reads store each recognised ticket once.
                        if (!provider.Exist(ticket))
                        {
                            provider.Save(ticket);
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads and stores the scale's tickets, captures the unprocessed ones, then resets the
        /// scale. listTickets starts as an empty list and stays empty if the ticket read fails; the
        /// reset is attempted anyway.
        /// </summary>
        public static bool ResetScales(out List<MaximaTicket> listTickets)
        {
            listTickets = new List<MaximaTicket>();
            try
            {
                //Processa os tickets existentes antes do reset
                if (ReadTicketsFromScaleAndSave())
                {
                    // The list is taken before DeleteAll runs, so after a successful reset it is
                    // the caller's only copy of those unprocessed tickets.
                    listTickets = GetAllTicketsNotProcessedFromDataBase();
                }

                ScaleManager scaleManager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
                ScaleReset functionReset = new ScaleReset();
                ScaleResponse response = scaleManager.Execute(functionReset.Function);
                if(functionReset.HandleResponse(response))
                {
                    ScaleTicketProvider provider = new ScaleTicketProvider(Db.CurrentDatabase.Clone());
                    // Stored tickets are cleared only after the scale confirms the reset, so a
                    // failed reset leaves them in place.
                    provider.DeleteAll();
                    return true;
                }
                // With a null response there is no message to log, and the method returns false
                // without logging.
                if (response != null)
                {
                    //Envio a mensagem de erro do terminal para registo.
                    Log.Write(response.ReturnMessage);
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any exception from the read, reset or delete steps is logged with this prefix
                // and reported as false. listTickets may already hold tickets at that point.
                Log.Write("Maxima RESET - " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// What counts as unprocessed is decided by ScaleTicketProvider.GetAllTicketsNotProcessed.
        /// Here the provider uses its parameterless constructor, not a database clone.
        /// </summary>
        private static List<MaximaTicket> GetAllTicketsNotProcessedFromDataBase()
        {
            ScaleTicketProvider ticketProvider = new ScaleTicketProvider();
            List<MaximaTicket> result = ticketProvider.GetAllTicketsNotProcessed();
            return result;
        }

        /// <summary>
        /// Reads the scale display and returns its four values as a new MaximaDisplay, or null when
        /// HandleResponse rejects the reply. The handler is created fresh, so a reply whose JSON
        /// deserialises to null yields a display with all four fields null rather than a null
        /// result.
        /// </summary>
        public static MaximaDisplay ReadDisplay()
        {
            ScaleManager scaleManager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleReadDisplay functionReadDisplay = new ScaleReadDisplay();
            ScaleResponse response = scaleManager.Execute(functionReadDisplay.Function);
            if (functionReadDisplay.HandleResponse(response))
            {
                MaximaDisplay display = new MaximaDisplay();
                display.Weight = functionReadDisplay.Weight;
                display.Price = functionReadDisplay.Price;
                display.Import = functionReadDisplay.Import;
                display.Plu = functionReadDisplay.Plu;
                return display;
            }
            return null;
        }
    }
}
